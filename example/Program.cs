using System;
using BriviLor;

namespace Example
{
	/// <summary>
	/// Plays the COM client: one VelteZaComObjImpl, connected with the command line's values,
	/// then one call.
	///    Example server user password authentication version orgnames outFile
	///    Example server user password authentication version org call args...
	/// call: fetch file | update entity file mode [ownerid] | setstate entity file
	///    | setparty entity file | delete entity id | describe entity outFile
	/// </summary>
	class Program
	{
		static int Main(String[] args)
		{
			VelteZaComObjImpl crm = new VelteZaComObjImpl();
			String ownerid = args.Length > 10 ? args[10] : "";
			String errcode = "";
			String errmsg = "";
			bool result;

			if (args[5].Equals("orgnames"))
			{
				result = crm.GetOrgName(args[0], args[1], args[2], args[3], args[4], args[6]);
			}
			else if (!crm.SetConnectionInfo(args[5], args[0], args[1], args[2], args[3], args[4]))
			{
				result = false;
			}
			else
			{
				switch (args[6])
				{
					case "fetch":
						result = crm.Fetch(args[7]);
						break;
					case "update":
						result = crm.Update(args[7], args[8], args[9], ref ownerid, ref errcode, ref errmsg);
						break;
					case "setstate":
						result = crm.Setstate(args[7], args[8], ref errcode, ref errmsg);
						break;
					case "setparty":
						result = crm.Setparty(args[7], args[8], ref errcode, ref errmsg);
						break;
					case "delete":
						result = crm.Delete(args[7], args[8], ref errcode, ref errmsg);
						break;
					default:
						result = crm.Describe(args[7], args[8]);
						break;
				}
			}

			Console.WriteLine("result: " + result);
			Console.WriteLine("ownerid: " + ownerid);
			Console.WriteLine("errcode: " + errcode);
			Console.WriteLine("errmsg: " + errmsg);
			if (!result)
				Console.WriteLine("error: " + crm.GetErrorMessage());
			return result ? 0 : 1;
		}
	}
}
