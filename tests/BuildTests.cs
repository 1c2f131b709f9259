/*
 * Checks the failure paths of VelteZaComObjImpl that need no reachable server: a refused
 * GetOrgName, an unknown update mode and an empty entity name on Delete, each on a fresh instance
 * that never connected.
 */
using System;
using System.IO;
using BriviLor;
using Xunit;

public class BuildTests
{
	[Fact]
	public void GetOrgNameWithNothingListeningReportsTheReason()
	{
		VelteZaComObjImpl crm = new VelteZaComObjImpl();
		Assert.False(crm.GetOrgName("http://localhost:5559", "admin", "secret", "Basic", "On-Premise", Path.GetTempFileName()));
		Assert.StartsWith("No connection to server established.\n", crm.GetErrorMessage());
		// The length check proves that GetOrgName adds a reason after the newline, unlike the bare
		// message Describe gives on a failed instance.
		Assert.True(crm.GetErrorMessage().Length > "No connection to server established.\n".Length);
	}

	[Fact]
	public void UpdateRefusesAnUnknownMode()
	{
		String file = Path.GetTempFileName();
		File.WriteAllText(file, "<account><name type=\"String\">Contoso</name></account>");
		String ownerid = "", errcode = "", errmsg = "";
		VelteZaComObjImpl crm = new VelteZaComObjImpl();
		Assert.False(crm.Update("account", file, "Insert", ref ownerid, ref errcode, ref errmsg));
		Assert.Equal("Invalid record update mode.", crm.GetErrorMessage());
	}

	[Fact]
	public void DeleteRefusesAnEmptyEntity()
	{
		String errcode = "", errmsg = "";
		Assert.False(new VelteZaComObjImpl().Delete("", Guid.NewGuid().ToString(), ref errcode, ref errmsg));
	}
}
