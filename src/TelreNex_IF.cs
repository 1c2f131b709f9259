/*
 * Declares the COM-visible calls of the component. Program.cs calls GetOrgName on its own, or
 * calls SetConnectionInfo first and makes a data call only after that succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace BriviLor
{
	/// <summary>
	/// COM interface of VelteZaComObjImpl: the calls a COM client makes on it.
	/// </summary>
	[ComVisible(true)]
	public interface TelreNex_IF
	{
		/// <summary>
		/// COM clients bind to these methods by position and dispatch id, so reordering or
		/// inserting methods breaks compiled clients. The ref strings are passed both in and out.
		/// </summary>
		bool GetOrgName(String server, String username, String password,
			String authentication, String version, String tmpFile);
		bool SetConnectionInfo(String orgname, String server, String username,
			String password, String authentication, String version);
		String GetErrorMessage();
		bool Fetch(String strtmpFile);
		bool Update(String entity, String tmpFile, String mode,
			ref String ownerid, ref String errcode, ref String errmsg);
		bool Setstate(String entity, String tmpFile, ref String errcode, ref String errmsg);
		bool Setparty(String entity, String tmpFile, ref String errcode, ref String errmsg);
		bool Delete(String entity, String primaryKey, ref String errcode, ref String errmsg);
		bool Describe(String strEntityName, String strOutFile);
	}	// interface TelreNex_IF
} // namespace BriviLor
