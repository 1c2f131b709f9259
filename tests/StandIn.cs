using System;
using System.IO;
using BriviLor;

/// <summary>
/// The stand-in CRM server on port 5556, started once for all tests (App.config points the Online
/// discovery service at it), and the helpers the tests share.
/// </summary>
static class StandIn
{
	public static readonly String Server = "http://localhost:5556/";

	static StandIn()
	{
		new CrmServer.CrmServer(5556, new String[] { "OrgOne", "OrgTwo" }, "admin:secret").Start();
	}

	/// A new instance connected On-Premise to OrgOne.
	public static VelteZaComObjImpl Connect()
	{
		VelteZaComObjImpl crm = new VelteZaComObjImpl();
		if (!crm.SetConnectionInfo("OrgOne", Server, "admin", "secret", "Basic", "On-Premise"))
			throw new Exception(crm.GetErrorMessage());
		return crm;
	}

	/// A new instance whose connection failed.
	public static VelteZaComObjImpl Failed()
	{
		VelteZaComObjImpl crm = Connect();
		crm.GetOrgName(Server, "admin", "wrong", "Basic", "On-Premise", Path.GetTempFileName());
		return crm;
	}

	public static String TempFile(String content)
	{
		String file = Path.GetTempFileName();
		File.WriteAllText(file, content);
		return file;
	}
}
