using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using System.Runtime.InteropServices;
using System.Xml;
using CrmDiscoverySdk = LanneTix.CrmDiscoverySdk;
using CrmMetadataSdk = LanneTix.CrmMetadataSdk;
using CrmSdk = LanneTix.CrmSdk;
using Microsoft.Crm.Passport.Sample;

namespace BriviLor
{
	/// <summary>
	/// COM-facing bridge class. The fixed Guid is the COM class identity, so changing it breaks
	/// clients registered against it. One instance holds one connection: the discovery, CRM and
	/// metadata proxies that SetConnectionInfo sets up. Every public method reports failure by
	/// returning false and leaving the text for GetErrorMessage. The record calls also fill errcode
	/// and errmsg from the SOAP fault.
	/// </summary>
	[Guid("807B35F6-20CD-4531-B6AF-1E8E7D31400B")]
	public class VelteZaComObjImpl : TelreNex_IF
	{
		////
		// Error message constants
		////
		const string ERR_MSG_NO_CONNECTION = "No connection to server established.";
		const string ERR_MSG_NO_TMP_FILE = "Internal error: No tmp file defined.";
		const string ERR_MSG_NO_ENTITY_VALUE = "Internal error: The entity name was not supplied.";

		// The Online discovery service, unless the host program's config file names another in
		// its appSettings key "OnlineDiscoveryServiceUrl". Read once, when the class is first used.
		static readonly string ONLINE_DISCOVERY_URL = ConfigurationManager.AppSettings["OnlineDiscoveryServiceUrl"] ??
			"https://dev.crm.dynamics.com/MSCRMServices/2007/Passport/CrmDiscoveryService.asmx";


		////
		// Member variables
		////
		String m_strExceptionMsg;		// Last exception thrown or error message returned.
		/// <summary>
		/// Connection state shared by every call. It starts true, is set to false when a discovery
		/// or logon call fails, and back to true by a successful SetConnectionInfo. IsConnected and
		/// Describe refuse work while it is false.
		/// </summary>
		bool success = true;			// Success flag

		/// The Web service proxy
		CrmSdk.CrmService service = null;
		CrmMetadataSdk.MetadataService metaservice = null;
		CrmDiscoverySdk.CrmDiscoveryService discoveryService = null;

		/// the Passport Ticket to authenticate with
		String passportTicket;

		// temporary file i/o
		StreamReader m_strmReader;
		StreamWriter m_strmWriter;


		////
		//
		// Detail: Retrieve the organization names available on the Dynamics CRM server
		//    and write them to a temporary xml file.
		//
		// In parameters:
		//    string server: The server to connect to
		//    string username: The username to use to connect
		//    string password: The user's password
		//    string authentication: The type of authentication
		//        Note: only used for On-premise
		//    string version: On-premise, or Online
		//    string tmpFile: The file the organization names are written to
		//
		// Return value: whether the connection was successful.
		////
		public bool GetOrgName(String server,
			String username,
			String password,
			String authentication,
			String version,
			String tmpFile) // In paramters
		{
			try
			{
				if (version.Equals("On-Premise"))
				{
					String discoveryServicePath = "mscrmservices/2007/AD/CrmDiscoveryService.asmx";
					// All service paths below are appended directly to server, so it must end with
					// "/". Otherwise the path would run straight into the host part.
					if (server.EndsWith("/") == false)
						server += "/";

					discoveryService = new CrmDiscoverySdk.CrmDiscoveryService();
					// Only these three names get explicit credentials. The same string is passed
					// to CredentialCache as the authentication type, so it must match exactly. Any
					// other value, including an empty one, falls to the process's Windows
					// identity.
					if (authentication.Equals("Basic") ||
						authentication.Equals("NTLM") ||
						authentication.Equals("Digest"))
					{
						discoveryService.UseDefaultCredentials = false;
						CredentialCache credCache = new CredentialCache();
						// The entry is keyed on the "mscrmservices" prefix, and CredentialCache
						// matches by URI prefix. The same credentials therefore apply to the
						// discovery, CRM and metadata paths beneath it.
						credCache.Add(new Uri(server + "mscrmservices"),
							authentication, // AuthType
							new NetworkCredential(username, password, ""));
						discoveryService.Credentials = credCache;
					}
					else
					{	// AuthType == NTLM and UseDefaultCredentials = true
						discoveryService.UseDefaultCredentials = true;
					}
					discoveryService.Url = server + discoveryServicePath;


					CrmDiscoverySdk.RetrieveOrganizationsRequest retrieveOrganizationsRequest =
						new CrmDiscoverySdk.RetrieveOrganizationsRequest();
					CrmDiscoverySdk.RetrieveOrganizationsResponse retrieveOrganizationsResponse =
						(CrmDiscoverySdk.RetrieveOrganizationsResponse)discoveryService.Execute(
						retrieveOrganizationsRequest);

					using(StreamWriter strmWriter = new StreamWriter(tmpFile))
					{
						XmlTextWriter writer = new XmlTextWriter(strmWriter);
						writer.WriteStartDocument();
						writer.WriteStartElement("orgnames");
						foreach (CrmDiscoverySdk.OrganizationDetail od in
							retrieveOrganizationsResponse.OrganizationDetails)
						{
							// An empty organization list still produces a well-formed document
							// with an empty orgnames element.
							writer.WriteElementString("name", od.OrganizationName.ToString());
						}
						// Close also writes the end tag of the still-open orgnames element and
						// flushes, before the using block disposes the stream.
						writer.Close();
					}
				}
				else // "Online"
				{
					discoveryService = new CrmDiscoverySdk.CrmDiscoveryService();
					discoveryService.Url = ONLINE_DISCOVERY_URL;

					// The policy must be fetched first because Logon needs it. The Passport ticket
					// that Logon returns is then required by the organization request.
					CrmDiscoverySdk.RetrievePolicyRequest prequest = new CrmDiscoverySdk.RetrievePolicyRequest();
					CrmDiscoverySdk.RetrievePolicyResponse presponse =
						(CrmDiscoverySdk.RetrievePolicyResponse)discoveryService.Execute(prequest);

					// 0. Logon
					LogonManager logonManager = new LogonManager();
					try
					{
						passportTicket = logonManager.Logon(username, password, "crm.dynamics.com", presponse.Policy, "");
					}
					finally
					{
						logonManager.Dispose();
					}

					// 2. Retrieve available organizations
					CrmDiscoverySdk.RetrieveOrganizationsRequest orequest =
						new CrmDiscoverySdk.RetrieveOrganizationsRequest();
					orequest.PassportTicket = passportTicket;
					CrmDiscoverySdk.RetrieveOrganizationsResponse oresponse =
						(CrmDiscoverySdk.RetrieveOrganizationsResponse)discoveryService.Execute(orequest);

					using(StreamWriter strmWriter = new StreamWriter(tmpFile))
					{
						XmlTextWriter writer = new XmlTextWriter(strmWriter);
						writer.WriteStartDocument();
						writer.WriteStartElement("orgnames");
						foreach (CrmDiscoverySdk.OrganizationDetail od in oresponse.OrganizationDetails)
						{
							writer.WriteElementString("name", od.OrganizationName.ToString());
						}
						writer.Close();
					}
				}
			}
			catch (WebException e)
			{
				success = false;
				// Any failure here also clears the shared success flag, so record calls on this
				// instance refuse to run until SetConnectionInfo succeeds.
				m_strExceptionMsg = "No connection to server established." + "\n" + e.Message;
				return false;
			}
			catch (SoapException e)
			{
				success = false;
				m_strExceptionMsg = "No connection to server established." + "\n" +
					e.Detail.InnerText;
				return false;
			}

			return true;
		}	// GetOrgName()


		////
		//
		// Detail: Initializes the Microsoft CRM Services with the Connection Information to the server.
		//    This method acknowledges the success or failure of the connection and returns the 
		//    status via the success variable.
		//
		// In parameters:
		//    string orgname: The organization to connect to.
		//    string server: The server to connect to.
		//    string username: The username to use to connect
		//    string password: The user's password
		//    string authentication: The type of authentication
		//    string version: On-premise, or Online
		// Return value: whether the connection was successful.
		////

		public bool SetConnectionInfo(String orgname,
			String server,
			String username,
			String password,
			String authentication,
			String version)
		{
			try
			{
				if (version.Equals("On-Premise"))
				{
					String discoveryServicePath = "mscrmservices/2007/AD/CrmDiscoveryService.asmx";
					String crmServicePath = "mscrmservices/2007/crmservice.asmx";
					String metaservicePath = "mscrmservices/2007/metadataservice.asmx";

					if (server.EndsWith("/") == false)
						server += "/";

					discoveryService = new CrmDiscoverySdk.CrmDiscoveryService();
					service = new CrmSdk.CrmService();
					metaservice = new CrmMetadataSdk.MetadataService();

					if (authentication.Equals("Basic") ||
						authentication.Equals("NTLM") ||
						authentication.Equals("Digest"))
					{
						discoveryService.UseDefaultCredentials = false;
						CredentialCache credCache = new CredentialCache();
						credCache.Add(new Uri(server + "mscrmservices"),
							authentication, // AuthType
							new NetworkCredential(username, password, ""));
						discoveryService.Credentials = credCache;
						service.Credentials = credCache;
						metaservice.Credentials = credCache;
					}
					else
					{	// AuthType == NTLM and UseDefaultCredentials = true
						discoveryService.UseDefaultCredentials = true;
						service.UseDefaultCredentials = true;
						metaservice.UseDefaultCredentials = true;
					}
					discoveryService.Url = server + discoveryServicePath;


					CrmDiscoverySdk.RetrieveOrganizationsRequest retrieveOrganizationsRequest =
						new CrmDiscoverySdk.RetrieveOrganizationsRequest();
					CrmDiscoverySdk.RetrieveOrganizationsResponse retrieveOrganizationsResponse =
						(CrmDiscoverySdk.RetrieveOrganizationsResponse)discoveryService.Execute(
						retrieveOrganizationsRequest);

					CrmDiscoverySdk.OrganizationDetail organization = null;
					foreach (CrmDiscoverySdk.OrganizationDetail od in retrieveOrganizationsResponse.OrganizationDetails)
					{
						// Organization names are matched case-sensitively, and the first match
						// wins. No match throws a plain Exception, which neither catch below
						// handles, so it propagates out of this method.
						if (od.OrganizationName.Equals(orgname))
						{
							organization = od;
							break;
						}
					}
					if (organization == null)
						throw new Exception("The organization name is invalid.");

					// Specify the authentication token in the SOAP header
					// Authenticate using Integrated-Security (NTLM/Kerberos).
					// In this authentication type, the user's Windows credentials
					// are passed to the Microsoft CrmService.
					CrmSdk.CrmAuthenticationToken token = new CrmSdk.CrmAuthenticationToken();
					token.AuthenticationType = 0; // enum AuthenticationType.AD = 0
					token.OrganizationName = orgname;

					service.Url = server + crmServicePath;
					service.CrmAuthenticationTokenValue = token;
					// PreAuthenticate sends the credentials with the first request instead of
					// waiting for the server's 401 challenge.
					service.PreAuthenticate = true;

					CrmMetadataSdk.CrmAuthenticationToken mtoken = new CrmMetadataSdk.CrmAuthenticationToken();
					mtoken.AuthenticationType = 0; // enum AuthenticationType.AD = 0
					mtoken.OrganizationName = orgname;

					metaservice.Url = server + metaservicePath;
					metaservice.CrmAuthenticationTokenValue = mtoken;
					metaservice.PreAuthenticate = true;
				}
				else // "Online"
				{
					discoveryService = new CrmDiscoverySdk.CrmDiscoveryService();
					discoveryService.Url = ONLINE_DISCOVERY_URL;

					CrmDiscoverySdk.RetrievePolicyRequest prequest = new CrmDiscoverySdk.RetrievePolicyRequest();
					CrmDiscoverySdk.RetrievePolicyResponse presponse =
						(CrmDiscoverySdk.RetrievePolicyResponse)discoveryService.Execute(prequest);

					// 0. Logon
					LogonManager logonManager = new LogonManager();
					try
					{
						passportTicket = logonManager.Logon(username, password, "crm.dynamics.com", presponse.Policy, "");
					}
					finally
					{
						logonManager.Dispose();
					}

					// 2. Retrieve the CRM ticket for the organization
					CrmDiscoverySdk.RetrieveCrmTicketRequest orequest = new CrmDiscoverySdk.RetrieveCrmTicketRequest();
					orequest.OrganizationName = orgname;
					orequest.PassportTicket = passportTicket;
					CrmDiscoverySdk.RetrieveCrmTicketResponse oresponse =
						(CrmDiscoverySdk.RetrieveCrmTicketResponse)discoveryService.Execute(orequest);

					// 3. create and prepare the crm service and meta service

					CrmSdk.CrmAuthenticationToken token = new CrmSdk.CrmAuthenticationToken();
					// The value 1 is paired with the CrmTicket from RetrieveCrmTicket; the
					// on-premise path sets 0 and no ticket. The organization name and both service
					// URLs come from the discovery response, not from the orgname argument.
					token.AuthenticationType = 1;
					token.CrmTicket = oresponse.CrmTicket;
					token.OrganizationName = oresponse.OrganizationDetail.OrganizationName;

					service = new CrmSdk.CrmService();
					service.Url = oresponse.OrganizationDetail.CrmServiceUrl;
					service.CrmAuthenticationTokenValue = token;

					CrmMetadataSdk.CrmAuthenticationToken mtoken = new CrmMetadataSdk.CrmAuthenticationToken();
					mtoken.AuthenticationType = 1;
					mtoken.CrmTicket = oresponse.CrmTicket;
					mtoken.OrganizationName = oresponse.OrganizationDetail.OrganizationName;

					metaservice = new CrmMetadataSdk.MetadataService();
					metaservice.Url = oresponse.OrganizationDetail.CrmMetadataServiceUrl;
					metaservice.CrmAuthenticationTokenValue = mtoken;
				}
			}
			catch (WebException e)
			{
				success = false;
				m_strExceptionMsg = "No connection to server established." + "\n" + e.Message;
				return false;
			}
			catch (SoapException e)
			{
				success = false;
				m_strExceptionMsg = "No connection to server established." + "\n" +
					e.Detail.InnerText;
				return false;
			}

			success = true;
			return success;
		}	//  SetConnectionInfo()


		////
		//
		// Detail: Gets the last error/exception message.
		//
		// Return value: m_strExceptionMsg- the last error/exception message.
		// Communicates error/exception messages to callers via this method.
		////
		public String GetErrorMessage()
		{
			return m_strExceptionMsg;	// return the exception message
		}	// GetErrorMessage()


		////
		//
		// Detail: Run a fetch query read from the temp file and write the result back to it.
		//
		// In parameters:
		//    string strtmpFile
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		public bool Fetch(String strtmpFile)
		{
			// Check for connection
			if (!IsConnected())
				return false;

			String strValue = String.Empty;
			String response = String.Empty;
			// Read in the query from the temp file
			Boolean bRetVal = ReadTmpFile(strtmpFile, ref strValue, true);
			// strValue holds the whole file content, passed unchanged to the server as the query
			// text.
			if (bRetVal == false)
				return bRetVal;
			try
			{
				// Fetch the entity from the server
				response = service.Fetch(strValue);

			}
			catch (SoapException ex)
			{
				m_strExceptionMsg = ex.Message + "." + ex.Detail.InnerText
					+ " Source: " + ex.Source;

				bRetVal = false;
			}
			catch (Exception ex)
			{
				m_strExceptionMsg = ex.Message;
				// Returns False if an exception
				bRetVal = false;
			}

			// An exception above leaves response empty, so this branch also covers the failure
			// case. An empty server response returns false without setting a message. On success,
			// the query file is overwritten with the result.
			if (response.Length == 0)
			{
				bRetVal = false;
			}
			else
			{
				bRetVal = WriteTmpFile(strtmpFile, response, true);
			}
			return bRetVal;
		}

		////
		//
		// Detail: Update an entity.
		//
		// In parameters:
		//    string entity: entity type
		//    string tmpfile: xml file generated by Microsoft Dynamics CRM talktous enabler
		//    string mode: "update" or "insert", current mode
		// In/Out parameter:
		//    string ownerid: the corresponding Microsoft Dynamics CRM id.
		// Out parameters: Error and exceptions
		//    string errcode
		//    string errmsg
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		public bool Update(String entity,
			String tmpFile,
			String mode, // "update" or "insert"
			ref String ownerid,
			ref String errcode,
			ref String errmsg)
		{
			if (!IsConnected())
			{
				m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
				return false;
			}

			// Reset the message
			m_strExceptionMsg = "";
			CrmSdk.DynamicEntity ent = new CrmSdk.DynamicEntity();

			ArrayList arrayOfProp = new ArrayList();
			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(tmpFile);
				// With no resolver, DTDs or external entities named in the file are not fetched
				// while it is read.
				reader.XmlResolver = null;

				while (reader.Read())
				{
					XmlNodeType nType = reader.NodeType;
					// Fields are the direct children of the root element. The root is at depth 0
					// and the field text nodes at depth 2, so only field elements pass this test.
					// The nil and type attributes must be read here, before the Read below moves
					// off the element, because GetAttribute reads the current node.
					if (nType == XmlNodeType.Element && reader.Depth == 1)
					{
						String name = reader.Name;
						String nil = reader.GetAttribute("nil");
						String type = reader.GetAttribute("type");
						// Moves onto the element's text node, so reader.Value below is the field
						// value rather than the element's own empty value.
						reader.Read();

						// A missing or unrecognised type attribute becomes a string property,
						// because a switch on a null string takes the default branch.
						CrmSdk.Property p = getProperty(name, type, nil, reader.Value);
						if (p != null)
							arrayOfProp.Add(p);
					}
				}
				// Set up the entity for the create and update calls
				ent.Name = entity;
				ent.Properties = (CrmSdk.Property[])arrayOfProp.ToArray(typeof(CrmSdk.Property));

				// mode is compared case-sensitively. Only the exact strings "insert" and "update"
				// reach the server; anything else returns false after the file was already parsed.
				if( mode.Equals( "insert" ) )
				{
					Guid id = service.Create( ent );
					// The new id goes back upper case and in braces. For example, a Guid whose
					// ToString is "3f2504e0-4f89-11d3-9a0c-0305e82c3301" is returned as
					// "{3F2504E0-4F89-11D3-9A0C-0305E82C3301}".
					ownerid = "{" ;
					ownerid += id.ToString().ToUpper();
					ownerid += "}" ;
				}
				else if( mode.Equals( "update" ) )
				{
					service.Update( ent );
				}
				else
				{
					m_strExceptionMsg = "Invalid record update mode.";
					return false;
				}
			}
			catch (SoapException ex)
			{
				// errcode and errmsg are only written on failure; on success they keep whatever
				// the caller passed in.
				String code = string.Empty;
				String msg = string.Empty;
				getErrCodeMsg(ex.Detail.InnerXml,out code,out msg);
				errcode = code;
				errmsg = msg;
				m_strExceptionMsg = ex.Message + ex.Detail.InnerText;
				return false;
			}
			catch (System.FormatException ex)
			{
				errcode = "N/A";
				errmsg = ex.Message;
				m_strExceptionMsg = ex.Message;
				return false;
			}
			catch (Exception ex)
			{
				errcode = "N/A";
				errmsg = ex.Message;
				m_strExceptionMsg = ex.Message;
				return false;
			}
			finally
			{
				reader.Close();
			}
			return true;
		}	//  Update()
		

		////
		//
		// Detail: Sets the entity active or inactive. Based on the xml file produced by Microsoft Dynamics CRM SDK.
		//
		// In parameters: 
		//    string entity: entity type
		//    string tmpfile: xml file generated by Microsoft Dynamics CRM talktous enabler
		// Out parameters: Errors and exceptions
		//    string errcode
		//    string errmsg
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		public bool Setstate(String entity, String tmpFile, ref String errcode, ref String errmsg)
		{
			if (!IsConnected())
			{
				m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
				return false;
			}

			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(tmpFile);
				reader.XmlResolver = null;
				String key = "";
				String st = "";
				int status = 0;

				while (reader.Read())
				{
					XmlNodeType nType = reader.NodeType;
					if (nType == XmlNodeType.Element && reader.Depth == 1)
					{
						String name = reader.Name;
						// Element names decide the meaning. statecode and statuscode are read by
						// name, and the text of any other depth-1 element becomes the record id,
						// so with several such elements the last one wins.
						if (name.Equals("statecode"))
						{
							reader.Read();
							st = reader.Value;
						}
						else if (name.Equals("statuscode"))
						{
							reader.Read();
							// statuscode must be an integer; when the element is absent, status
							// stays 0.
							status = int.Parse(reader.Value);
						}
						else
						{
							reader.Read();
							key = reader.Value;
						}
					}
				}
				// Entity and state names match case-insensitively here. Opportunities need the
				// dedicated win or lose requests: "won" wins, and "lost" or "dropped" loses. Any
				// other opportunity state sends no request and still returns true.
				if (entity.ToLower().Equals("opportunity"))
				{
					if (st.ToLower().Equals("won"))
					{
						CrmSdk.WinOpportunityRequest win = new CrmSdk.WinOpportunityRequest();
						CrmSdk.opportunityclose close = new CrmSdk.opportunityclose();
						CrmSdk.Lookup lookup = new CrmSdk.Lookup();
						// The close record carries only the opportunity lookup. The key must be
						// Guid text, or new Guid throws FormatException.
						lookup.Value = new System.Guid(key);
						lookup.type = CrmSdk.EntityName.opportunity.ToString();
						close.opportunityid = lookup;
						win.OpportunityClose = close;
						win.Status = status;
						CrmSdk.WinOpportunityResponse res = (CrmSdk.WinOpportunityResponse)service.Execute(win);
					}
					else if ((st.ToLower().Equals("lost")) || (st.ToLower().Equals("dropped")))
					{
						CrmSdk.LoseOpportunityRequest lose = new CrmSdk.LoseOpportunityRequest();
						CrmSdk.opportunityclose close = new CrmSdk.opportunityclose();
						CrmSdk.Lookup lookup = new CrmSdk.Lookup();
						lookup.Value = new System.Guid(key);
						lookup.type = CrmSdk.EntityName.opportunity.ToString();
						close.opportunityid = lookup;
						lose.OpportunityClose = close;
						lose.Status = status;

						CrmSdk.LoseOpportunityResponse res = (CrmSdk.LoseOpportunityResponse)service.Execute(lose);
					}
				}
				else
				{
					// For every other entity, the state text is passed through as read and the
					// entity name is used as given.
					CrmSdk.SetStateDynamicEntityRequest request = new CrmSdk.SetStateDynamicEntityRequest();
					request.State = st;
					request.Status = status;

					CrmSdk.Moniker target = new CrmSdk.Moniker();
					target.Name = entity;
					target.Id = new Guid(key);
					request.Entity = target;

					CrmSdk.SetStateDynamicEntityResponse response = (CrmSdk.SetStateDynamicEntityResponse)service.Execute(request);
				}
			}
			catch (SoapException ex)
			{
				String code = string.Empty;
				String msg = string.Empty;
				getErrCodeMsg(ex.Detail.InnerXml,out code,out msg);
				errcode = code;
				errmsg = msg;
				m_strExceptionMsg = ex.Message + ex.Detail.InnerText;
				return false;
			}
			catch (System.FormatException ex)
			{
				errcode = "N/A";
				errmsg = ex.Message;
				m_strExceptionMsg = ex.Message;
				return false;
			}
			finally
			{
				reader.Close();
			}
			return true;
		}	// Setstate()

		////
		//
		// Detail: Sets the associated party.
		//
		// In parameters: 
		//     string entity: entity type
		//     string tmpfile: xml file generated by Microsoft Dynamics CRM talktous enabler
		// Out parameters: Errors and exceptions
		//    string errcode
		//    string errmsg
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		public bool Setparty(String entity, String tmpFile, ref String errcode, ref String errmsg)
		{
			if (!IsConnected())
			{
				m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
				return false;
			}

			XmlTextReader reader = null;
			try
			{
				reader = new XmlTextReader(tmpFile);
				reader.XmlResolver = null;
				String field = "";
				String type = "";
				String key = "";
				String actid = "";

				while (reader.Read())
				{
					XmlNodeType nType = reader.NodeType;
					if (nType == XmlNodeType.Element && reader.Depth == 1)
					{
						String name = reader.Name;
						// activityid names the activity being changed. Every other depth-1 element
						// is a party field, and when several appear, only the last field and its
						// party are used.
						if (name.Equals("activityid"))
						{
							reader.Read();
							actid = reader.Value;
						}
						else
						{
							field = reader.Name;
							reader.Read();

							String partyParts = reader.Value;
							// Same "type.guid" convention as the lookup properties: a bare Guid is
							// a system user, otherwise the first part is the entity type. For
							// example, "contact.{guid}" gives type "contact" and a lower-cased
							// Guid.
							string[] splitParty = partyParts.Split('.');
							if (splitParty.Length == 1)
							{
								key = partyParts;
								type = CrmSdk.EntityName.systemuser.ToString();
							}
							else
							{
								key = splitParty[1].ToLower().Trim();
								type = splitParty[0].Trim();
							}
						}
					}
				}
				CrmSdk.activityparty party = new CrmSdk.activityparty();
				party.partyid = new CrmSdk.Lookup();
				party.partyid.type = type;

				party.partyid.Value = new System.Guid(key);

				// This switch is case-sensitive, whereas the field names below are compared in
				// lower case. Each branch sends an update carrying only the activity id and an
				// array holding just this one party.
				switch (entity)
				{
					case "appointment":
						{
							CrmSdk.appointment app = new CrmSdk.appointment();
							app.activityid = new CrmSdk.Key();
							app.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("optionalattendees"))
							{
								app.optionalattendees = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("organizer"))
							{
								app.organizer = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("requiredattendees"))
							{
								app.requiredattendees = new CrmSdk.activityparty[] { party };
							}
							service.Update(app);
						}
						break;
					case "campaignactivity":
						{
							CrmSdk.campaignactivity campactivity = new CrmSdk.campaignactivity();
							campactivity.activityid = new CrmSdk.Key();
							campactivity.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("from"))
							{
								campactivity.from = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("partners"))
							{
								campactivity.partners = new CrmSdk.activityparty[] { party };
							}
							service.Update(campactivity);
						}
						break;
					case "campaignresponse":
						{
							CrmSdk.campaignresponse campresponse = new CrmSdk.campaignresponse();
							campresponse.activityid = new CrmSdk.Key();
							campresponse.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("customer"))
							{
								campresponse.customer = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("from"))
							{
								campresponse.from = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("partner"))
							{
								campresponse.partner = new CrmSdk.activityparty[] { party };
							}
							service.Update(campresponse);
						}
						break;
					case "email":
						{
							CrmSdk.email email = new CrmSdk.email();
							email.activityid = new CrmSdk.Key();
							email.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("bcc"))
							{
								email.bcc = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("cc"))
							{
								email.cc = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("from"))
							{
								email.from = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("to"))
							{
								email.to = new CrmSdk.activityparty[] { party };
							}
							service.Update(email);
						}
						break;
					case "fax":
						{
							CrmSdk.fax fax = new CrmSdk.fax();
							fax.activityid = new CrmSdk.Key();
							fax.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("from"))
							{
								fax.from = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("to"))
							{
								fax.to = new CrmSdk.activityparty[] { party };
							}
							service.Update(fax);
						}
						break;
					case "letter":
						{
							CrmSdk.letter letter = new CrmSdk.letter();
							letter.activityid = new CrmSdk.Key();
							letter.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("bcc"))
							{
								letter.bcc = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("cc"))
							{
								letter.cc = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("from"))
							{
								letter.from = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("to"))
							{
								letter.to = new CrmSdk.activityparty[] { party };
							}
							service.Update(letter);
						}
						break;
					case "phonecall":
						{
							CrmSdk.phonecall phone = new CrmSdk.phonecall();
							phone.activityid = new CrmSdk.Key();
							phone.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("from"))
							{
								phone.from = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("to"))
							{
								phone.to = new CrmSdk.activityparty[] { party };
							}
							service.Update(phone);
						}
						break;
					case "serviceappointment":
						{
							CrmSdk.serviceappointment servicea = new CrmSdk.serviceappointment();
							servicea.activityid = new CrmSdk.Key();
							servicea.activityid.Value = new Guid(actid);

							if (field.ToLower().Equals("customers"))
							{
								servicea.customers = new CrmSdk.activityparty[] { party };
							}
							else if (field.ToLower().Equals("resources"))
							{
								servicea.resources = new CrmSdk.activityparty[] { party };
							}
							service.Update(servicea);
						}
						break;
					// Unsupported entity types return false before any server call, after the file
					// was already parsed.
					default:
						errcode = "N/A";
						errmsg = "Cannot set party for entity: " + entity;
						m_strExceptionMsg = "Cannot set party for entity: " + entity;
						return false;
				}
			}
			catch (SoapException ex)
			{
				String code = string.Empty;
				String msg = string.Empty;
				getErrCodeMsg(ex.Detail.InnerXml,out code,out msg);
				errcode = code;
				errmsg = msg;
				m_strExceptionMsg = ex.Message + ex.Detail.InnerText;
				return false;
			}
			catch (System.FormatException ex)
			{
				errcode = "N/A";
				errmsg = ex.Message;
				m_strExceptionMsg = ex.Message;
				return false;
			}
			finally
			{
				reader.Close();
			}
			return true;
		}	// Setparty()


		////
		//
		// Detail: Deletes an entity.
		//
		// In parameters: 
		//     string entity: entity type
		//     string primaryKey: primary key
		// Out parameters: Errors and exceptions
		//    string errcode
		//    string errmsg
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		public bool Delete( String entity ,
							String primaryKey ,
							ref String errcode ,
							ref String errmsg )
		{
			// Null or empty arguments return false without setting the error message, so
			// GetErrorMessage still returns the previous one.
			if( entity == null || entity.Length == 0) 
			{
				return false;
			}
			if( primaryKey == null || primaryKey.Length == 0 )
			{
				return false;
			}

			if( !IsConnected())
			{
				m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
				return false;
			}

			try 
			{
				// Delete the entity from the server
				service.Delete( entity ,
								new System.Guid(primaryKey) );
			}
			catch( SoapException ex )
			{
				String code = string.Empty;
				String msg = string.Empty;
				getErrCodeMsg( ex.Detail.InnerXml ,
								out code ,
								out msg );
				errcode = code;
				errmsg = msg;
				m_strExceptionMsg = ex.Message + "." + ex.Detail.InnerText;
				return false;
			}
			catch (System.FormatException ex)
			{
				errcode = "N/A";
				errmsg = ex.Message;
				m_strExceptionMsg = ex.Message;
				return false;
			}
			return true;
		}	// Delete()
		


		////
		//
		// Detail: Provides the description of an entity.
		//
		// In parameters: 
		//     string strEntityName
		// Out parameter
		//    string strOutFile
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		public bool Describe(String strEntityName,
			String strOutFile)
		{
			// Gated on the shared flag directly, with ERR_MSG_NO_CONNECTION as the message.
			if (!success)
			{
				m_strExceptionMsg = ERR_MSG_NO_CONNECTION;
				return false;
			}

			XmlTextWriter writer = null;
			try
			{
				// For more metadata options see the CRM SDK
				// The SDK Solution also provides code that will create
				// and update entities in the Server as well as more metadata
				// explorer functions.

				if (strEntityName.Length == 0)
				{
					CrmMetadataSdk.RetrieveAllEntitiesRequest metaRequest = new CrmMetadataSdk.RetrieveAllEntitiesRequest();

					// EntitiesOnly leaves out attributes. The cast below relies on every returned
					// item being EntityMetadata.
					metaRequest.MetadataItems = CrmMetadataSdk.MetadataItems.EntitiesOnly;
					// false reads the published definitions, not pending customizations.
					metaRequest.RetrieveAsIfPublished = false;

					CrmMetadataSdk.RetrieveAllEntitiesResponse metaResponse =
						(CrmMetadataSdk.RetrieveAllEntitiesResponse)metaservice.Execute(metaRequest);

					using(StreamWriter strmWriter = new StreamWriter(strOutFile))
					{
						// Write the HEADER of the entities
						writer = new XmlTextWriter(strmWriter);
						writer.WriteStartDocument();
						writer.WriteStartElement("Metadata");

						foreach (CrmMetadataSdk.CrmMetadata entityMetaData in metaResponse.CrmMetadata)
						{
							CrmMetadataSdk.EntityMetadata entity = (CrmMetadataSdk.EntityMetadata)entityMetaData;

							writer.WriteStartElement("Entity");
							writer.WriteElementString("Name", entity.LogicalName);
							writer.WriteElementString("PrimaryField", entity.PrimaryField);
							writer.WriteElementString("PrimaryKey", entity.PrimaryKey);
							writer.WriteEndElement();
						}
						writer.WriteEndElement();
						writer.WriteEndDocument();
					}
				}
				else
				{
					// Request Info on an entity
					CrmMetadataSdk.RetrieveEntityRequest request = new CrmMetadataSdk.RetrieveEntityRequest();
					// Include the attributes of the entity
					request.EntityItems = CrmMetadataSdk.EntityItems.IncludeAttributes;

					request.RetrieveAsIfPublished = false;

					request.LogicalName = strEntityName;
					CrmMetadataSdk.RetrieveEntityResponse retrieved =
						(CrmMetadataSdk.RetrieveEntityResponse)metaservice.Execute(request);

					using(StreamWriter strmWriter = new StreamWriter(strOutFile))
					{
						writer = new XmlTextWriter(strmWriter);
						writer.WriteStartDocument();
						writer.WriteStartElement("Metadata");
						writer.WriteStartElement("Entity");
						// Name repeats the argument as given, not a name returned by the server.
						writer.WriteElementString("Name", strEntityName);
						writer.WriteStartElement("Attributes");

						// Retrieve the results as an enumerable collection of
						// AttributeMetadata.
						foreach (CrmMetadataSdk.AttributeMetadata attribute in
							retrieved.EntityMetadata.Attributes)
						{
							writer.WriteStartElement("Attribute");
							writer.WriteElementString("Name", attribute.LogicalName);
							writer.WriteElementString("Type", attribute.AttributeType.Value.ToString());
							// The description element is written only when both the description
							// and its user-localized label are present.
							if (attribute.Description != null && attribute.Description.UserLocLabel != null)
							{
								writer.WriteElementString("Description", attribute.Description.UserLocLabel.Label);
							}
							writer.WriteElementString("ValidForCreate", attribute.ValidForCreate.Value.ToString());
							writer.WriteElementString("ValidForRead", attribute.ValidForRead.Value.ToString());
							writer.WriteElementString("ValidForUpdate", attribute.ValidForUpdate.Value.ToString());
							Type attType = attribute.GetType();
							// Exact type comparison is used, so only these four metadata classes
							// get the extra range, precision or length elements. All other
							// attributes get only the common ones.
							if (attType == typeof(CrmMetadataSdk.DecimalAttributeMetadata))
							{
								writeDecimalAttribute((CrmMetadataSdk.DecimalAttributeMetadata)attribute, writer);
							}
							else if (attType == typeof(CrmMetadataSdk.FloatAttributeMetadata))
							{
								writeFloatAttribute((CrmMetadataSdk.FloatAttributeMetadata)attribute, writer);
							} else if (attType == typeof(CrmMetadataSdk.MoneyAttributeMetadata))
							{
								writeMoneyAttribute((CrmMetadataSdk.MoneyAttributeMetadata)attribute, writer);
							} else if (attType == typeof(CrmMetadataSdk.StringAttributeMetadata))
							{
								writeStringAttribute((CrmMetadataSdk.StringAttributeMetadata)attribute, writer);
							}
							writer.WriteEndElement(); // end of Attribute
						}
						writer.WriteEndElement(); // end of Attributes
						writer.WriteEndElement(); // end of Entity
						writer.WriteEndElement(); // end of Metadata
						writer.WriteEndDocument();

					}
				}
			}
			catch (SoapException ex)
			{
				m_strExceptionMsg = ex.Message + "." + ex.Detail.InnerText
					+ " Source: " + ex.Source;
				return false;
			}
			catch (Exception ex)
			{
				m_strExceptionMsg = ex.Message;
				return false;
			}
			finally
			{
				// writer is still null when the metadata call fails before the output file is
				// opened, and the file is then left untouched.
				if (writer != null)
					writer.Close();
			}

			return true;
		}	// Describe()

		////
		//
		// DETAIL: Gets the properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.Property
		////
		CrmSdk.Property getProperty(String name,
			String type,
			String nil,
			String val)
		{
			CrmSdk.Property property;
			try
			{
				switch (type)
				{
					case "Boolean":
						property =
							CreateCrmBooleanProperty(name, nil, val);
						break;
					case "Customer":
						property =
							CreateCustomerProperty(name, nil, val);
						break;
					case "DateTime":
						property =
							CreateCrmDateTimeProperty(name, nil, val);
						break;
					case "Decimal":
						property =
							CreateCrmDecimalProperty(name, nil, val);
						break;
					case "EntityNameReference":
						property =
							CreateEntityNameReferenceProperty(name, nil, val);
						break;
					case "Float":
						property =
							CreateCrmFloatProperty(name, nil, val);
						break;
					case "Integer":
						property =
							CreateCrmNumberProperty(name, nil, val);
						break;
					case "Lookup":
						property =
							CreateLookupProperty(name, nil, val);
						break;
					case "Memo":
						property =
							CreateStringProperty(name, nil, val);
						break;
					case "Money":
						property =
							CreateCrmMoneyProperty(name, nil, val);
						break;
					case "Owner":
						property =
							CreateOwnerProperty(name, nil, val);
						break;
					case "PartyList":
						property =
							CreatePartyListProperty(name, nil, val);
						break;
					case "Picklist":
						property =
							CreatePicklistProperty(name, nil, val);
						break;
					case "PrimaryKey":
						property =
							CreateKeyProperty(name, nil, val);
						break;
					case "State":
						property =
							CreateStateProperty(name, nil, val);
						break;
					case "Status":
						property =
							CreateStatusProperty(name, nil, val);
						break;
					case "String":
						property =
							CreateStringProperty(name, nil, val);
						break;
					case "UniqueIdentifier":
						property =
							CreateUniqueIdentifierProperty(name, nil, val);
						break;
					default:
						property =
							CreateStringProperty(name, nil, val);
						break;
				}
			}
			catch (FormatException)
			{
				// Rethrown unchanged so that Update's FormatException handler reports it with
				// errcode "N/A".
				throw;
			}

			return property;
		} // getProperty


		////
		//
	    // DETAIL: Gets the entity name reference properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.EntityNameReferenceProperty
		//
		////
		static CrmSdk.EntityNameReferenceProperty CreateEntityNameReferenceProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.EntityNameReferenceProperty result = new
				CrmSdk.EntityNameReferenceProperty();
			result.Name = name;
			CrmSdk.EntityNameReference reference = new
				CrmSdk.EntityNameReference();

			// Only the exact string "true" marks the value as null. "True" or "1" fall through,
			// and the text is then used as the value. Every Create helper below repeats this same
			// test.
			if (nil != null && nil.Equals("true"))
			{
				reference.IsNull = true;
				reference.IsNullSpecified = true;
			}
			else
			{
				reference.Value = val;
			}

			result.Value = reference;
			return result;
		} // CreateEntityNameReferenceProperty

		////
		//
	    // DETAIL: Gets the CRM boolean properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.CrmBooleanProperty
		//
		////
		static CrmSdk.CrmBooleanProperty CreateCrmBooleanProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.CrmBooleanProperty result = new
				CrmSdk.CrmBooleanProperty();
			result.Name = name;
			CrmSdk.CrmBoolean b = new CrmSdk.CrmBoolean();
			if (nil != null && nil.Equals("true"))
			{
				b.IsNull = true;
				b.IsNullSpecified = true;
			}
			else if (val.Equals("true"))
			{
				b.Value = true;
			}
			else
			{
				b.Value = false;
			}
			result.Value = b;
			return result;
		} // CreateCrmBooleanProperty


		////
		//
		// DETAIL: Gets the customer properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.CustomerProperty
		//
		////
		static CrmSdk.CustomerProperty CreateCustomerProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.CustomerProperty result = new
				CrmSdk.CustomerProperty();
			result.Name = name;
			CrmSdk.Customer prop = new CrmSdk.Customer();
			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{

				// A bare Guid is taken as a system user, while "type.guid" names the entity type
				// first. For example, "account.{guid}" gives type "account" and the Guid from the
				// second part. Only the first two dot-separated parts are read, and text that new
				// Guid cannot parse throws FormatException.
				String[] splitParty = val.Split('.');
				try
				{
					if (splitParty.Length == 1)
					{
						prop.Value = new System.Guid(val);
						prop.type = CrmSdk.EntityName.systemuser.ToString();
						
					}
					else
					{
						prop.Value = new System.Guid(splitParty[1].ToLower().Trim());
						prop.type = splitParty[0].Trim();
					}
				}
				catch (FormatException)
				{
					throw;
				}
			}
			result.Value = prop;
			return result;
		} // CreateCustomerProperty

		////
		//
	    // DETAIL: Gets the date/time CRM properties.
		//
		// In parameters: 
		//     string name: entity name
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.CrmDateTimeProperty
		//
		////
		static CrmSdk.CrmDateTimeProperty CreateCrmDateTimeProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.CrmDateTimeProperty result = new
				CrmSdk.CrmDateTimeProperty();
			result.Name = name;
			CrmSdk.CrmDateTime prop = new CrmSdk.CrmDateTime();
			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{

				prop.Value = val;
			}
			result.Value = prop;
			return result;

		} // CreateCrmDateTimeProperty



		////
		//
	    // DETAIL: Gets the decimal CRM properties.
		//
		// In parameters: 
		//     string name: entity name
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.CrmDecimalProperty
		//
		////
		static CrmSdk.CrmDecimalProperty CreateCrmDecimalProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.CrmDecimalProperty result = new
				CrmSdk.CrmDecimalProperty();
			result.Name = name;
			CrmSdk.CrmDecimal prop = new CrmSdk.CrmDecimal();
			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{

				// decimal.Parse uses the current thread culture, so the decimal separator in the
				// file must match it. The same text, such as "1,5", is read differently under
				// different cultures. The float and money helpers behave the same way.
				prop.Value = decimal.Parse(val);
			}
			result.Value = prop;
			return result;
		} // CreateCrmDecimalProperty


		////
		//
	    // DETAIL: Gets the float CRM properties.
		//
		// In parameters: 
		//     string name: entity name
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.CrmFloatProperty
		//
		////
		static CrmSdk.CrmFloatProperty CreateCrmFloatProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.CrmFloatProperty result = new
				CrmSdk.CrmFloatProperty();
			result.Name = name;
			CrmSdk.CrmFloat prop = new CrmSdk.CrmFloat();
			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{

				prop.Value = float.Parse(val);
			}
			result.Value = prop;
			return result;
		} // CreateCrmFloatProperty


		////
		//
	    // DETAIL: Gets the lookup CRM properties.
		//
		// In parameters: 
		//     string name: entity name
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.LookupProperty
		//
		////
		static CrmSdk.LookupProperty CreateLookupProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.LookupProperty result = new
				CrmSdk.LookupProperty();
			result.Name = name;
			CrmSdk.Lookup prop = new CrmSdk.Lookup();
			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{
				string[] splitParty = val.Split('.');
				try
				{
					if (splitParty.Length == 1)
					{
						prop.Value = new System.Guid(val);
						prop.type = CrmSdk.EntityName.systemuser.ToString();
						
					}
					else
					{
						prop.Value = new System.Guid(splitParty[1].ToLower().Trim());
						prop.type = splitParty[0].Trim();
					}
				}
				catch (FormatException)
				{
					throw;
				}
			}
			result.Value = prop;
			return result;
		} // CreateLookupProperty

		////
		//
	    // DETAIL: Gets the string properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.StringProperty
		//
		////
		static CrmSdk.StringProperty CreateStringProperty(string name,
			String nil,
			String val)
		{
			CrmSdk.StringProperty result = new
				CrmSdk.StringProperty();

			result.Name = name;


			if (nil != null && nil.Equals("true"))
			{
				// Ugly, but NULL/NIL doesn't seem to show up on strings
				result.Value = "";
			}
			else
			{
				// Rember to add the value element to the element properties
				// with attribute nil="false"
				result.Value = val;
			}
			return result;
		} // CreateStringProperty


		////
		//
	    // DETAIL: Gets the Microsoft CRM money properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.CrmMoneyProperty
		//
		////
		static CrmSdk.CrmMoneyProperty CreateCrmMoneyProperty(
			string name ,
			String nil ,
			String val )
		{
			CrmSdk.CrmMoneyProperty result = new
				CrmSdk.CrmMoneyProperty();
			result.Name = name;
			CrmSdk.CrmMoney prop = new CrmSdk.CrmMoney();
			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{
				prop.Value = decimal.Parse(val);
			}
			result.Value = prop;
			return result;
		} // CreateCrmMoneyProperty


		////
		//
	    // DETAIL: Gets the owner properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.OwnerProperty
		//
		////
		static CrmSdk.OwnerProperty CreateOwnerProperty( string name,
			String nil,
			String val )
		{
			CrmSdk.OwnerProperty result = new
				CrmSdk.OwnerProperty();
			result.Name = name;
			CrmSdk.Owner owner = new CrmSdk.Owner();

			if (nil != null && nil.Equals("true"))
			{
				owner.IsNull = true;
				owner.IsNullSpecified = true;
			}
			else
			{
				string[] parts = val.Split('.');
				try
				{
					if (parts.Length == 1)
					{
						owner.Value = new System.Guid(val);
						owner.type = CrmSdk.EntityName.systemuser.ToString();
					}
					else
					{
						owner.Value = new System.Guid(parts[1].ToLower().Trim());
						owner.type = parts[0].Trim();
					}
				}
				catch (FormatException)
				{
					throw;
				}
			}
			result.Value = owner;
			return result;
		} // CreateOwnerProperty


		////
		//
	    // DETAIL: Gets the CRM picklist properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.PicklistProperty
		//
		////
		static CrmSdk.PicklistProperty CreatePicklistProperty(String name,
			String nil,
			String val)
		{
			CrmSdk.PicklistProperty result = new
				CrmSdk.PicklistProperty();
			result.Name = name;
			CrmSdk.Picklist prop = new CrmSdk.Picklist();

			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{
				// int.Parse throws FormatException on non-numeric text and OverflowException
				// beyond the Int32 range. In Update, the overflow is reported through the general
				// Exception handler, also with errcode "N/A".
				prop.Value = int.Parse(val);
			}
			result.Value = prop;
			return result;
		} // CreatePicklistProperty


		////
		//
	    // DETAIL: Gets the party list properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val: one party, in the lookup form "type.guid" or a bare system user Guid
		//
		// Return value: CrmSdk.DynamicEntityArrayProperty holding one activityparty, or none when nil
		//
		////
		static CrmSdk.DynamicEntityArrayProperty CreatePartyListProperty(String name,
			String nil,
			String val)
		{
			CrmSdk.DynamicEntityArrayProperty result = new
				CrmSdk.DynamicEntityArrayProperty();
			result.Name = name;
			if (nil != null && nil.Equals("true"))
			{
				result.Value = new CrmSdk.DynamicEntity[0];
			}
			else
			{
				CrmSdk.DynamicEntity party = new CrmSdk.DynamicEntity();
				party.Name = "activityparty";
				party.Properties = new CrmSdk.Property[] { CreateLookupProperty("partyid", nil, val) };
				result.Value = new CrmSdk.DynamicEntity[] { party };
			}
			return result;
		} // CreatePartyListProperty


		////
		//
	    // DETAIL: Gets the state properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.StateProperty
		//
		////
		static CrmSdk.StateProperty CreateStateProperty(
			string name ,
			String nil ,
			String val )
		{
			CrmSdk.StateProperty result = new
				CrmSdk.StateProperty();
			result.Name = name;

			if (nil != null && nil.Equals("true"))
			{ // Ugly, but NULL/NIL doesn't seem to show up on strings
				result.Value = "";
			}
			else
			{
				// Rember to add the value element to the element properties
				// with attribute nil="false"
				result.Value = val;
			}
			return result;
		} // CreateStateProperty


		////
		//
	    // DETAIL: Gets the status properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.StatusProperty
		//
		////
		static CrmSdk.StatusProperty CreateStatusProperty(String name,
			String nil,
			String val)
		{
			CrmSdk.StatusProperty result = new
				CrmSdk.StatusProperty();
			result.Name = name;
			CrmSdk.Status prop = new CrmSdk.Status();

			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{
				prop.Value = int.Parse(val);
			}
			result.Value = prop;
			return result;
		} // CreateStatusProperty


		////
		//
		// DETAIL: Gets the unique identifier CRM properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.UniqueIdentifierProperty
		//
		////
		static CrmSdk.UniqueIdentifierProperty CreateUniqueIdentifierProperty(
			string name ,
			String nil ,
			String val )
		{
			CrmSdk.UniqueIdentifierProperty result = new
				CrmSdk.UniqueIdentifierProperty();
			result.Name = name;
			CrmSdk.UniqueIdentifier prop = new CrmSdk.UniqueIdentifier();

			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{
				prop.Value = new System.Guid(val);
			}
			result.Value = prop;
			return result;
		} // CreateUniqueIdentifierProperty


		////
		//
	    // DETAIL: Gets the primary key properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.KeyProperty
		//
		////
		private static CrmSdk.KeyProperty CreateKeyProperty(string name ,
			String nil ,
			String val)
		{
			CrmSdk.KeyProperty result = new
				CrmSdk.KeyProperty();
			result.Name = name;
			CrmSdk.Key prop = new CrmSdk.Key();

			// Unlike the other helpers, a nil key is not flagged as null; the Key is sent without
			// a Value being assigned.
			if (nil == null || !nil.Equals("true"))
			{
				prop.Value = new System.Guid(val);
			}
			result.Value = prop;
			return result;
		} // CreateKeyProperty


		////
		//
	    // DETAIL: Gets the CRM number properties.
		//
		// In parameters: 
		//     string name: entity type
		//     string nil
		//     string val
		//
		// Return value: CrmSdk.CrmNumberProperty
		//
		////
		static CrmSdk.CrmNumberProperty CreateCrmNumberProperty(
			string name ,
			String nil ,
			String val )
		{
			CrmSdk.CrmNumberProperty result = new
				CrmSdk.CrmNumberProperty();
			result.Name = name;
			CrmSdk.CrmNumber prop = new CrmSdk.CrmNumber();

			if (nil != null && nil.Equals("true"))
			{
				prop.IsNull = true;
				prop.IsNullSpecified = true;
			}
			else
			{
				prop.Value = int.Parse(val);
			}
			result.Value = prop;
			return result;
		} // CreateCrmNumberProperty


		////
		//
		// DETAIL: Open for input.
		//
		// In parameters:
		//    string tmpfile
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		private bool OpenTmpFileForRead(String tmpfile)
		{
			try
			{
				// The reader stays in the field until CloseTmpFile closes it; ReadTmpFile calls
				// that only when bCloseFile is true.
				m_strmReader = new StreamReader(tmpfile);
			}
			catch (Exception ex)
			{
				m_strExceptionMsg = ex.Message;
				return false;
			}
			return true;
		}	// OpenTmpFileForRead()


		////
		//
		// DETAIL: Open for output
		//
		// In parameters: 
		//    string tmpfile
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		private bool OpenTmpFileForWrite(String tmpfile)
		{
			try
			{
				// new StreamWriter(path) creates the file or overwrites it, writing UTF-8.
				m_strmWriter = new StreamWriter(tmpfile);
			}
			catch (Exception ex)
			{
				m_strExceptionMsg = ex.Message;
				return false;
			}
			return true;
		}	// OpenTmpFileForWrite()


		////
		//
		// DETAIL: Close a temporary file.
		//
		// In parameters: 
		//    string tmpfile
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		private bool CloseTmpFile(String tmpfile)
		{
			try
			{
				m_strmReader.Close();
				m_strmWriter.Close();
			}
			catch (Exception ex)
			{
				m_strExceptionMsg = ex.Message;
				return false;
			}
			return true;
		}	// CloseTmpFile()


		////
		//
		// Detail: Reads the error code and description from the SOAP fault detail.
		//
		// In parameters: 
		//    string errxml
		// Out parameters:
		//    string errcode
		//    string errmsg
		//
		// Return value: None
		////
		private void getErrCodeMsg(String errxml,
			out String errcode,
			out String errmsg)
		{
			errcode = string.Empty;
			errmsg = string.Empty;
			StringReader stream_reader = new StringReader(errxml);
			XmlTextReader reader = new XmlTextReader(stream_reader);
			reader.XmlResolver = null;
			while (reader.Read())
			{
				XmlNodeType nType = reader.NodeType;
				// The fault detail is read as a root element whose children carry code and
				// description. Only depth-1 elements are considered, and a repeated name
				// overwrites the earlier value. Both outputs stay empty when neither element
				// appears.
				if (nType == XmlNodeType.Element && reader.Depth == 1)
				{
					String name = reader.Name;
					reader.Read();
					if (name.Equals("code"))
					{
						errcode = reader.Value;
					}
					else if (name.Equals("description"))
					{
						errmsg = reader.Value;
					}
				}
			}
			reader.Close();
		}	// getErrCodeMsg()


		////
		//
		// DETAIL: Reads the whole content of a temporary file.
		//
		// In parameters: 
		//    string tempfile
		//    string strReturn
		//    bool bCloseFile
		//
		// INPUT/OUTPUT PARAMETERS:
		//    string strReturn
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		private bool ReadTmpFile(String tempfile,
			ref String strReturn,
			bool bCloseFile)
		{
			bool succ = true;
			if (!OpenTmpFileForRead(tempfile))
			{
				return false;
			}
			try
			{
				// If the read throws, strReturn keeps the value the caller passed in, and false is
				// returned after the optional close.
				strReturn = m_strmReader.ReadToEnd();
			}
			catch (Exception ex)
			{
				m_strExceptionMsg = ex.Message;
				succ = false;
			}
			if (bCloseFile)
			{
				CloseTmpFile(tempfile);
			}
			return succ;
		}	// ReadTmpFile()


		////
		//
		// Detail: Writes a string to a temporary file.
		//
		// In parameters:
		//    string tmpfile
		//    string strInput
		//    bool bCloseFile
		//
		// Return value: If successful, returns TRUE and m_strExceptionMsg is an empty string.
		//               If not successful, returns FALSE and the error message is in m_strExceptionMsg 
		////
		private bool WriteTmpFile(String tmpfile,
			String strInput,
			bool bCloseFile)
		{
			bool succ = true;
			if (!OpenTmpFileForWrite(tmpfile))
			{
				return false;
			}
			try
			{
				m_strmWriter.Write(strInput);
			}
			catch (Exception ex)
			{
				m_strExceptionMsg = ex.Message;
				succ = false;
			}
			if (bCloseFile)
			{
				CloseTmpFile(tmpfile);
			}
			return succ;
		}	// WriteTmpFile()


		////
		//
		// Detail:  Check if opened a connection to Microsoft CRM server.
		//
		// Returns success, a m_strExceptionMsg is set.
		////
		private Boolean IsConnected()
		{
			// Update, Setstate, Setparty and Delete replace this message with
			// ERR_MSG_NO_CONNECTION; Fetch keeps it.
			if (!success)
			{
				m_strExceptionMsg = "CRM server connection information is not valid.";
			}
			return success;
		}	// IsConnected()


		////
		//
		// Detail: Writes the decimal attribute metadata.
		//
		// In parameters:
		//    CrmMetadataSdk.DecimalAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writeDecimalAttribute(CrmMetadataSdk.DecimalAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteElementString("MinValue", attribute.MinValue.Value.ToString());
			writer.WriteElementString("MaxValue", attribute.MaxValue.Value.ToString());
			writer.WriteElementString("Precision", attribute.Precision.Value.ToString());
		} // writeDecimalAttribute

		////
		//
		// Detail: Writes the float attribute metadata.
		//
		// In parameters:
		//    CrmMetadataSdk.FloatAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writeFloatAttribute(CrmMetadataSdk.FloatAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteElementString("MinValue", attribute.MinValue.Value.ToString());
			writer.WriteElementString("MaxValue", attribute.MaxValue.Value.ToString());
			writer.WriteElementString("Precision", attribute.Precision.Value.ToString());
		} // writeFloatAttribute


		////
		//
		// Detail: Writes the integer attribute metadata.
		//    CrmMetadataSdk.IntegerAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writeIntegerAttribute(CrmMetadataSdk.IntegerAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteElementString("MinValue", attribute.MinValue.Value.ToString());
			writer.WriteElementString("MaxValue", attribute.MaxValue.Value.ToString());
		} // writeIntegerAttribute



		////
		//
		// Detail: Writes the money attribute metadata.
		//
		// In parameters:
		//    CrmMetadataSdk.MoneyAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writeMoneyAttribute(CrmMetadataSdk.MoneyAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteElementString("MinValue", attribute.MinValue.Value.ToString());
			writer.WriteElementString("MaxValue", attribute.MaxValue.Value.ToString());
			writer.WriteElementString("Precision", attribute.Precision.Value.ToString());
		} // writeMoneyAttribute



		////
		//
		// Detail: Writes the picklist attribute metadata.
		//
		// In parameters:
		//    CrmMetadataSdk.PicklistAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writePicklistAttribute(CrmMetadataSdk.PicklistAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteElementString("MinValue", attribute.DefaultValue.ToString());
			writer.WriteStartElement("Options");
			foreach (CrmMetadataSdk.Option option in attribute.Options)
			{
				writer.WriteStartElement("Option");
				writer.WriteElementString("OptionValue", option.Value.Value.ToString());
				if (option.Label != null && option.Label.UserLocLabel != null)
				{
					writer.WriteElementString("Description", option.Label.UserLocLabel.Label);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		} // writePicklistAttribute

		////
		//
		// Detail: Writes the state attribute metadata.
		//
		// In parameters:
		//    CrmMetadataSdk.StateAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writeStateAttribute(CrmMetadataSdk.StateAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteStartElement("Options");
			foreach (CrmMetadataSdk.Option option in attribute.Options)
			{
				writer.WriteStartElement("Option");
				writer.WriteElementString("OptionValue", option.Value.Value.ToString());
				if (option.Label != null && option.Label.UserLocLabel != null)
				{
					writer.WriteElementString("Description", option.Label.UserLocLabel.Label);
				}
				writer.WriteElementString("DefaultStatus", option.Value.Value.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		} // writeStateAttribute



		////
		//
		// Detail: Writes the status attribute metadata.
		//
		// In parameters:
		//    CrmMetadataSdk.StatusAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writeStatusAttribute(CrmMetadataSdk.StatusAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteElementString("MinValue", attribute.DefaultValue.ToString());
			writer.WriteStartElement("Options");
			foreach (CrmMetadataSdk.Option option in attribute.Options)
			{
				writer.WriteStartElement("Option");
				writer.WriteElementString("OptionValue", option.Value.Value.ToString());
				if (option.Label != null && option.Label.UserLocLabel != null)
				{
					writer.WriteElementString("Description", option.Label.UserLocLabel.Label);
				}
				writer.WriteElementString("State", option.Value.Value.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		} // writeStatusAttribute


		////
		//
		// Detail: Writes the string attribute metadata.
		//
		// In parameters:
		//    CrmMetadataSdk.StringAttributeMetadata attribute
		//    XmlTextWriter writer
		//
		// Return value: None
		////
		private static void writeStringAttribute(CrmMetadataSdk.StringAttributeMetadata attribute,
			XmlTextWriter writer)
		{
			writer.WriteElementString("MaxLength", attribute.MaxLength.Value.ToString());
		} // writeStringAttribute

	} // public class VelteZaComObjImpl
} // namespace BriviLor
