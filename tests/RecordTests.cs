/*
 * Exercises record writes and reads through files. The Insert and Fetch helpers wrap fields or a
 * fetch query in XML, hand the file to Update or Fetch, and read the results back. Fields carry a
 * type attribute on insert and update, while Setstate and Setparty take untyped elements keyed by
 * the primary key. Failures are reported through the ref errcode and errmsg fields as well as
 * through GetErrorMessage.
 */
using System;
using System.IO;
using BriviLor;
using Xunit;

public class RecordTests
{
	/// <summary>
	/// xUnit builds a new RecordTests for each test, so every test gets its own freshly connected
	/// instance and empty ref fields.
	/// </summary>
	VelteZaComObjImpl crm = StandIn.Connect();
	String ownerid = "", errcode = "", errmsg = "";

	String Insert(String entity, String fields)
	{
		Assert.True(crm.Update(entity, StandIn.TempFile("<" + entity + ">" + fields + "</" + entity + ">"), "insert",
			ref ownerid, ref errcode, ref errmsg), crm.GetErrorMessage());
		// Update puts the new id into ownerid in braces with uppercase hex, while Fetch prints ids
		// in lowercase without braces, so this returns the id in the form used for filters and
		// comparisons.
		return ownerid.Trim('{', '}').ToLower();
	}

	String Fetch(String entity, String key, String id)
	{
		String file = StandIn.TempFile("<fetch mapping=\"logical\"><entity name=\"" + entity + "\"><all-attributes />" +
			"<filter><condition attribute=\"" + key + "\" operator=\"eq\" value=\"" + id + "\" /></filter></entity></fetch>");
		// Fetch replaces the query in the file with a resultset element, which is read back from
		// the same path.
		Assert.True(crm.Fetch(file), crm.GetErrorMessage());
		return File.ReadAllText(file);
	}

	[Fact]
	public void InsertReturnsTheIdAndFetchShowsTheFields()
	{
		Insert("account", "<name type=\"String\">Contoso</name><revenue type=\"Money\">1250</revenue>" +
			"<primarycontactid type=\"Lookup\">contact.{8F1C2B6E-3D4A-4E5F-9A0B-1C2D3E4F5A6B}</primarycontactid>" +
			"<creditonhold type=\"Boolean\">true</creditonhold><industrycode type=\"Picklist\">2</industrycode>" +
			"<numberofemployees type=\"Integer\" nil=\"true\"></numberofemployees>");
		Assert.Matches("^{[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}}$", ownerid);
		// Traces the conversions: the nil Integer field is left out, the Lookup becomes a type
		// attribute naming the entity plus a bare lowercase GUID, and the primary key accountid is
		// added last.
		Assert.Equal("<resultset morerecords=\"0\"><result><name>Contoso</name><revenue>1250</revenue>" +
			"<primarycontactid type=\"contact\">8f1c2b6e-3d4a-4e5f-9a0b-1c2d3e4f5a6b</primarycontactid>" +
			"<creditonhold>true</creditonhold><industrycode>2</industrycode><accountid>" + ownerid.Trim('{', '}').ToLower() +
			"</accountid></result></resultset>", Fetch("account", "accountid", ownerid));
	}

	[Fact]
	public void UpdateChangesAField()
	{
		String id = Insert("account", "<name type=\"String\">Contoso</name>");
		// An update finds the record by the element typed PrimaryKey.
		Assert.True(crm.Update("account", StandIn.TempFile("<account><accountid type=\"PrimaryKey\">" + id +
			"</accountid><name type=\"String\">Fabrikam</name></account>"), "update", ref ownerid, ref errcode, ref errmsg));
		Assert.Contains("<name>Fabrikam</name>", Fetch("account", "accountid", id));

		id = Insert("email", "<subject type=\"String\">Offer</subject>");
		Assert.True(crm.Update("email", StandIn.TempFile("<email><activityid type=\"PrimaryKey\">" + id + "</activityid>" +
			"<to type=\"PartyList\">contact.{8F1C2B6E-3D4A-4E5F-9A0B-1C2D3E4F5A6B}</to></email>"), "update",
			ref ownerid, ref errcode, ref errmsg), crm.GetErrorMessage());
		Assert.Contains("<to type=\"contact\">8f1c2b6e-3d4a-4e5f-9a0b-1c2d3e4f5a6b</to>", Fetch("email", "activityid", id));
	}

	[Fact]
	public void SetstateSetsAnAccountInactiveAndWinsAnOpportunity()
	{
		String id = Insert("account", "<name type=\"String\">Contoso</name>");
		Assert.True(crm.Setstate("account", StandIn.TempFile("<account><accountid>" + id +
			"</accountid><statecode>Inactive</statecode><statuscode>2</statuscode></account>"), ref errcode, ref errmsg));
		Assert.Contains("<statecode>Inactive</statecode><statuscode>2</statuscode>", Fetch("account", "accountid", id));

		id = Insert("opportunity", "<name type=\"String\">Big deal</name>");
		// Entity and state names are not case-sensitive: Opportunity and WON are accepted, and the
		// state comes back as Won.
		Assert.True(crm.Setstate("Opportunity", StandIn.TempFile("<opportunity><opportunityid>" + id +
			"</opportunityid><statecode>WON</statecode><statuscode>3</statuscode></opportunity>"), ref errcode, ref errmsg));
		Assert.Contains("<statecode>Won</statecode><statuscode>3</statuscode>", Fetch("opportunity", "opportunityid", id));
	}

	[Fact]
	public void SetpartySetsTheRecipientOfAnEmail()
	{
		String id = Insert("email", "<subject type=\"String\">Offer</subject>");
		Assert.True(crm.Setparty("email", StandIn.TempFile("<email><activityid>" + id +
			"</activityid><to>contact.{8F1C2B6E-3D4A-4E5F-9A0B-1C2D3E4F5A6B}</to></email>"), ref errcode, ref errmsg));
		Assert.Contains("<to type=\"contact\">8f1c2b6e-3d4a-4e5f-9a0b-1c2d3e4f5a6b</to>", Fetch("email", "activityid", id));

		// Email accepts a party but task is refused, and the message names the entity.
		Assert.False(crm.Setparty("task", StandIn.TempFile("<task><activityid>" + id +
			"</activityid><to>" + id + "</to></task>"), ref errcode, ref errmsg));
		Assert.Equal("Cannot set party for entity: task", crm.GetErrorMessage());
	}

	[Fact]
	public void DeleteRemovesTheRecordAndReportsAnUnknownOne()
	{
		String id = Insert("contact", "<lastname type=\"String\">Smith</lastname>");
		Assert.True(crm.Delete("contact", id, ref errcode, ref errmsg));
		Assert.Equal("<resultset morerecords=\"0\"></resultset>", Fetch("contact", "contactid", id));

		// A second delete of the same id fails with the server's error code and a message built
		// from the entity and the lowercase id.
		Assert.False(crm.Delete("contact", id, ref errcode, ref errmsg));
		Assert.Equal("0x80040217", errcode);
		Assert.Equal("contact With Id = " + id + " Does Not Exist", errmsg);
	}

	[Fact]
	public void UpdateReportsABadGuid()
	{
		// A lookup without a valid GUID fails with errcode N/A, and errmsg holds the same text as
		// GetErrorMessage.
		Assert.False(crm.Update("account", StandIn.TempFile("<account><primarycontactid type=\"Lookup\">contact.nothing" +
			"</primarycontactid></account>"), "insert", ref ownerid, ref errcode, ref errmsg));
		Assert.Equal("N/A", errcode);
		Assert.Equal(errmsg, crm.GetErrorMessage());
	}

	[Fact]
	public void RecordCallsNeedAConnection()
	{
		// Replacing the field with a failed instance shows that record calls need a working
		// connection.
		crm = StandIn.Failed();
		Assert.False(crm.Update("account", StandIn.TempFile("<account />"), "insert", ref ownerid, ref errcode, ref errmsg));
		Assert.Equal("No connection to server established.", crm.GetErrorMessage());
	}
}
