/*
 * Checks the metadata XML that Describe writes. With an empty entity name it lists every entity
 * with its primary field and key inside a Metadata element; with a name it lists that entity's
 * attributes. Each instance comes from StandIn.Connect, except where StandIn.Failed supplies one
 * whose last GetOrgName failed.
 */
using System;
using System.IO;
using BriviLor;
using Xunit;

public class DescribeTests
{
	[Fact]
	public void DescribeListsTheEntities()
	{
		VelteZaComObjImpl crm = StandIn.Connect();
		String file = Path.GetTempFileName();
		Assert.True(crm.Describe("", file), crm.GetErrorMessage());
		// The joined string requires the contact entry to follow account directly.
		Assert.Contains("<Entity><Name>account</Name><PrimaryField>name</PrimaryField><PrimaryKey>accountid</PrimaryKey></Entity>" +
			"<Entity><Name>contact</Name>", File.ReadAllText(file));
		// Email must be the last entity, right before the closing Metadata tag.
		Assert.Contains("<Entity><Name>email</Name><PrimaryField>subject</PrimaryField><PrimaryKey>activityid</PrimaryKey></Entity>" +
			"</Metadata>", File.ReadAllText(file));
	}

	[Fact]
	public void DescribeListsTheAttributesOfAnEntity()
	{
		VelteZaComObjImpl crm = StandIn.Connect();
		String file = Path.GetTempFileName();
		Assert.True(crm.Describe("account", file), crm.GetErrorMessage());
		String metadata = File.ReadAllText(file);
		// String attributes carry MaxLength after the three ValidFor flags.
		Assert.Contains("<Attribute><Name>name</Name><Type>String</Type><Description>Name of the account.</Description>" +
			"<ValidForCreate>True</ValidForCreate><ValidForRead>True</ValidForRead><ValidForUpdate>True</ValidForUpdate>" +
			"<MaxLength>160</MaxLength></Attribute>", metadata);
		// Money attributes carry MinValue, MaxValue and Precision instead, here 0 to 1000000000000
		// with 2 decimals.
		Assert.Contains("<Type>Money</Type><Description>Annual revenue of the account.</Description><ValidForCreate>True</ValidForCreate>" +
			"<ValidForRead>True</ValidForRead><ValidForUpdate>True</ValidForUpdate><MinValue>0</MinValue>" +
			"<MaxValue>1000000000000</MaxValue><Precision>2</Precision></Attribute>", metadata);
		Assert.Contains("<Type>Float</Type>", metadata);
		Assert.Contains("<MinValue>-90</MinValue><MaxValue>90</MaxValue><Precision>5</Precision>", metadata);
		// A Picklist attribute ends right after its flags, with no length or range element.
		Assert.Contains("<Attribute><Name>industrycode</Name><Type>Picklist</Type><Description>Industry of the account.</Description>" +
			"<ValidForCreate>True</ValidForCreate><ValidForRead>True</ValidForRead><ValidForUpdate>True</ValidForUpdate></Attribute>", metadata);

		// The same file is passed again, and the assertion only needs the opportunity attributes
		// to appear in it.
		Assert.True(crm.Describe("opportunity", file), crm.GetErrorMessage());
		Assert.Contains("<Type>Decimal</Type><Description>Discount in percent.</Description><ValidForCreate>True</ValidForCreate>" +
			"<ValidForRead>True</ValidForRead><ValidForUpdate>True</ValidForUpdate><MinValue>0</MinValue><MaxValue>100</MaxValue>" +
			"<Precision>2</Precision>", File.ReadAllText(file));
	}

	[Fact]
	public void DescribeReportsAnUnknownEntity()
	{
		VelteZaComObjImpl crm = StandIn.Connect();
		Assert.False(crm.Describe("nothing", Path.GetTempFileName()));
		Assert.Contains("Could not find entity nothing.", crm.GetErrorMessage());
	}

	[Fact]
	public void DescribeNeedsAConnection()
	{
		VelteZaComObjImpl crm = StandIn.Failed();
		Assert.False(crm.Describe("", Path.GetTempFileName()));
		// Equal, not StartsWith: unlike GetOrgName, Describe reports the bare message with no
		// added reason.
		Assert.Equal("No connection to server established.", crm.GetErrorMessage());
	}
}
