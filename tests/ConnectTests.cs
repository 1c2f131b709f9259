/*
 * Runs the connection calls against StandIn.Server, which knows the organizations OrgOne and
 * OrgTwo and the credentials admin:secret. GetOrgName writes the organization list as XML to the
 * given file for both On-Premise and Online, and it fails on a wrong password. SetConnectionInfo
 * connects to a known organization and also restores an instance that a failed GetOrgName left
 * without a connection.
 */
using System;
using System.IO;
using BriviLor;
using Xunit;

public class ConnectTests
{
	[Fact]
	public void GetOrgNameListsTheOrganizationsOnPremiseAndOnline()
	{
		foreach (String version in new String[] { "On-Premise", "Online" })
		{
			String file = Path.GetTempFileName();
			VelteZaComObjImpl crm = new VelteZaComObjImpl();
			// Putting the version in the message shows which of the two loop passes failed.
			Assert.True(crm.GetOrgName(StandIn.Server, "admin", "secret", "Basic", version, file), version + crm.GetErrorMessage());
			Assert.Contains("<orgnames><name>OrgOne</name><name>OrgTwo</name></orgnames>", File.ReadAllText(file));
		}
	}

	[Fact]
	public void GetOrgNameWithAWrongPasswordFails()
	{
		VelteZaComObjImpl crm = new VelteZaComObjImpl();
		Assert.False(crm.GetOrgName(StandIn.Server, "admin", "wrong", "Basic", "On-Premise", Path.GetTempFileName()));
		Assert.StartsWith("No connection to server established.", crm.GetErrorMessage());
	}

	[Fact]
	public void SetConnectionInfoConnectsOnPremiseAndOnline()
	{
		Assert.True(new VelteZaComObjImpl().SetConnectionInfo("OrgTwo", StandIn.Server, "admin", "secret", "Basic", "On-Premise"));
		Assert.True(new VelteZaComObjImpl().SetConnectionInfo("OrgTwo", StandIn.Server, "admin", "secret", "", "Online"));
	}

	[Fact]
	public void SetConnectionInfoRefusesAnUnknownOrganization()
	{
		// Assert.Throws matches the exact type, so SetConnectionInfo must throw a plain Exception;
		// lowercase orgone is refused even though OrgOne exists.
		Exception e = Assert.Throws<Exception>(() =>
			new VelteZaComObjImpl().SetConnectionInfo("orgone", StandIn.Server, "admin", "secret", "Basic", "On-Premise"));
		Assert.Equal("The organization name is invalid.", e.Message);
	}

	[Fact]
	public void SetConnectionInfoSucceedsAfterAFailedGetOrgName()
	{
		VelteZaComObjImpl crm = StandIn.Failed();
		Assert.True(crm.SetConnectionInfo("OrgOne", StandIn.Server, "admin", "secret", "Basic", "On-Premise"));
		Assert.True(crm.Describe("", Path.GetTempFileName()), crm.GetErrorMessage());
	}
}
