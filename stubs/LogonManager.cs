// Stand-in for the Passport sign-in sample (a sign-in service that is not rebuilt here): Logon
// makes a ticket from its arguments without asking any service, so the Online branches run.
using System;

namespace Microsoft.Crm.Passport.Sample
{
	public class LogonManager : IDisposable
	{
		public String Logon(String username, String password, String partner, String policy, String environment)
		{
			return partner + "/" + username + "/" + environment;
		}

		public void Dispose()
		{
		}
	}
}
