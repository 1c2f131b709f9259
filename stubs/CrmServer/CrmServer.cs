// Stand-in for the CRM server (a host that can't be had here): a small HTTP server on localhost
// that speaks the discovery, CRM and metadata web services (SOAP 1.1) and keeps the records of
// each organization in memory. Its metadata comes from metadata.xml beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace CrmServer
{
	/// <summary>
	/// Start as: CrmServer port org[,org...] [user:password]. With a user, the On-Premise calls
	/// need those HTTP Basic credentials; the Passport calls and those with a CRM ticket don't.
	/// </summary>
	public class CrmServer
	{
		const String XSI = "http://www.w3.org/2001/XMLSchema-instance";

		HttpListener listener = new HttpListener();
		String root;
		String[] orgs;
		String basicAuth;
		XmlDocument metadata = new XmlDocument();
		// CRM ticket -> organization
		Dictionary<String, String> tickets = new Dictionary<String, String>();
		// "org/entity" -> id -> field -> { value, type }
		Dictionary<String, Dictionary<Guid, Dictionary<String, String[]>>> store =
			new Dictionary<String, Dictionary<Guid, Dictionary<String, String[]>>>();

		/// A SOAP fault with the code and description that go into its detail.
		class Fault : Exception
		{
			public String Code;
			public Fault(String code, String description) : base(description) { Code = code; }
		}

		static void Main(String[] args)
		{
			CrmServer server = new CrmServer(int.Parse(args[0]), args[1].Split(','),
				args.Length > 2 ? args[2] : null);
			server.Start();
			Console.WriteLine("CRM stand-in listening on " + server.root);
			Thread.Sleep(Timeout.Infinite);
		}

		public CrmServer(int port, String[] orgs, String userPassword)
		{
			root = "http://localhost:" + port + "/";
			this.orgs = orgs;
			if (userPassword != null)
				basicAuth = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userPassword));
			metadata.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "metadata.xml"));
			listener.Prefixes.Add(root);
		}

		public void Start()
		{
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Close();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					Handle(context);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine(e);
				}
				context.Response.Close();
			}
		}

		////
		// Reads the envelope, checks the caller and answers by path.
		////
		void Handle(HttpListenerContext context)
		{
			String path = context.Request.Url.AbsolutePath.ToLowerInvariant();
			XmlDocument request = new XmlDocument();
			request.XmlResolver = null;
			request.Load(context.Request.InputStream);
			XmlElement call = null;
			XmlElement token = null;
			foreach (XmlElement part in request.DocumentElement.ChildNodes)
			{
				if (part.LocalName == "Body")
					call = FirstElement(part);
				else if (part.LocalName == "Header")
					token = FirstElement(part);
			}
			String answer;
			try
			{
				bool passport = path == "/mscrmservices/2007/passport/crmdiscoveryservice.asmx" ||
					(token != null && Text(token, "AuthenticationType") == "1");
				if (basicAuth != null && !passport && context.Request.Headers["Authorization"] != basicAuth)
				{
					context.Response.StatusCode = 401;
					context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"CRM\"");
					return;
				}
				if (path == "/mscrmservices/2007/ad/crmdiscoveryservice.asmx")
					answer = Discover(call, false);
				else if (path == "/mscrmservices/2007/passport/crmdiscoveryservice.asmx")
					answer = Discover(call, true);
				else if (path == "/mscrmservices/2007/crmservice.asmx")
					answer = Crm(Organization(token), call);
				else if (path == "/mscrmservices/2007/metadataservice.asmx")
				{
					Organization(token);
					answer = Metadata(call);
				}
				else
				{
					context.Response.StatusCode = 404;
					return;
				}
				answer = "<" + call.LocalName + "Response xmlns=\"" + call.NamespaceURI + "\">" + answer +
					"</" + call.LocalName + "Response>";
			}
			catch (Exception e)
			{
				// A Fault carries its code; anything else, such as a query that can't be read, is
				// an unexpected error.
				context.Response.StatusCode = 500;
				answer = "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + Escape(e.Message) +
					"</faultstring><detail><error><code>" + (e is Fault ? Escape(((Fault)e).Code) : "0x80040216") +
					"</code><description>" + Escape(e.Message) + "</description></error></detail></soap:Fault>";
			}
			byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
				"<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"" + XSI +
				"\"><soap:Body>" + answer + "</soap:Body></soap:Envelope>");
			context.Response.ContentType = "text/xml; charset=utf-8";
			context.Response.OutputStream.Write(body, 0, body.Length);
		}

		////
		// The organization that a CrmAuthenticationToken names: type 0 by its name, type 1 by a
		// CRM ticket that this server issued.
		////
		String Organization(XmlElement token)
		{
			if (token != null && Text(token, "AuthenticationType") == "0" &&
				Array.IndexOf(orgs, Text(token, "OrganizationName")) >= 0)
				return Text(token, "OrganizationName");
			if (token != null && Text(token, "AuthenticationType") == "1" &&
				tickets.ContainsKey(Text(token, "CrmTicket")))
				return tickets[Text(token, "CrmTicket")];
			throw new Fault("0x80040220", "The authentication token is not valid.");
		}

		////
		// Discovery service: organizations, and for Passport the policy and CRM tickets.
		////
		String Discover(XmlElement call, bool passport)
		{
			XmlElement request = Child(call, "Request");
			String type = XsiType(request);
			if (passport && type == "RetrievePolicyRequest")
				return Response(type, "<Policy>MBI</Policy>");
			if (passport && Text(request, "PassportTicket") == "")
				throw new Fault("0x80044153", "A Passport ticket is required.");
			if (type == "RetrieveOrganizationsRequest")
			{
				StringBuilder details = new StringBuilder("<OrganizationDetails>");
				foreach (String org in orgs)
					details.Append(OrganizationDetail(org));
				return Response(type, details.Append("</OrganizationDetails>").ToString());
			}
			if (passport && type == "RetrieveCrmTicketRequest")
			{
				String org = Text(request, "OrganizationName");
				if (Array.IndexOf(orgs, org) < 0)
					throw new Fault("0x8004A101", "The organization " + org + " does not exist.");
				String ticket = Guid.NewGuid().ToString();
				tickets[ticket] = org;
				return Response(type, OrganizationDetail(org) +
					"<CrmTicket>" + ticket + "</CrmTicket>");
			}
			throw new Fault("0x80040203", "Unknown request " + type + ".");
		}

		String OrganizationDetail(String org)
		{
			return "<OrganizationDetail><OrganizationName>" + Escape(org) + "</OrganizationName><CrmServiceUrl>" +
				root + "mscrmservices/2007/crmservice.asmx</CrmServiceUrl><CrmMetadataServiceUrl>" +
				root + "mscrmservices/2007/metadataservice.asmx</CrmMetadataServiceUrl></OrganizationDetail>";
		}

		////
		// CRM service: Create, Update, Delete, Fetch and Execute on the organization's records.
		////
		String Crm(String org, XmlElement call)
		{
			String entity;
			String key;
			Dictionary<String, String[]> fields;
			switch (call.LocalName)
			{
				case "Create":
					fields = ReadEntity(Child(call, "entity"), out entity, out key);
					Guid id = Guid.NewGuid();
					fields[PrimaryKey(entity)] = new String[] { id.ToString(), "" };
					Records(org, entity)[id] = fields;
					return "<CreateResult>" + id + "</CreateResult>";
				case "Update":
					fields = ReadEntity(Child(call, "entity"), out entity, out key);
					Dictionary<String, String[]> record = Record(org, entity, fields.ContainsKey(key) ? fields[key][0] : "");
					foreach (KeyValuePair<String, String[]> field in fields)
						record[field.Key] = field.Value;
					return "";
				case "Delete":
					entity = Text(call, "entityName");
					Record(org, entity, Text(call, "id"));
					Records(org, entity).Remove(new Guid(Text(call, "id")));
					return "";
				case "Fetch":
					return "<FetchResult>" + Escape(Fetch(org, Text(call, "fetchXml"))) + "</FetchResult>";
				case "Execute":
					XmlElement request = Child(call, "Request");
					String type = XsiType(request);
					if (type == "SetStateDynamicEntityRequest")
					{
						XmlElement moniker = Child(request, "Entity");
						record = Record(org, Text(moniker, "Name"), Text(moniker, "Id"));
						record["statecode"] = new String[] { Text(request, "State"), "" };
					}
					else if (type == "WinOpportunityRequest" || type == "LoseOpportunityRequest")
					{
						record = Record(org, "opportunity", Text(Child(request, "OpportunityClose"), "opportunityid"));
						record["statecode"] = new String[] { type == "WinOpportunityRequest" ? "Won" : "Lost", "" };
					}
					else
						throw new Fault("0x80040203", "Unknown request " + type + ".");
					record["statuscode"] = new String[] { Text(request, "Status"), "" };
					return Response(type, "");
			}
			throw new Fault("0x80040203", "Unknown call " + call.LocalName + ".");
		}

		////
		// Reads a DynamicEntity's properties, or the fields of a typed entity such as email, into
		// field -> { value, type }; a party list keeps its first party. key is the name of its key
		// field: the KeyProperty, or activityid.
		////
		Dictionary<String, String[]> ReadEntity(XmlElement element, out String entity, out String key)
		{
			Dictionary<String, String[]> fields = new Dictionary<String, String[]>();
			key = "activityid";
			if (XsiType(element) == "DynamicEntity")
			{
				entity = element.GetAttribute("Name");
				foreach (XmlElement property in Child(element, "Properties").ChildNodes)
				{
					if (XsiType(property) == "KeyProperty")
						key = property.GetAttribute("Name");
					XmlElement value = Child(property, "Value");
					XmlElement party = value != null ? Child(value, "DynamicEntity") : null;
					fields[property.GetAttribute("Name")] =
						Value(party != null ? Child(Child(Child(party, "Properties"), "Property"), "Value") : value);
				}
			}
			else
			{
				entity = XsiType(element);
				foreach (XmlElement field in element.ChildNodes)
				{
					XmlElement party = Child(field, "activityparty");
					fields[field.LocalName] = Value(party != null ? Child(party, "partyid") : field);
				}
			}
			return fields;
		}

		static String[] Value(XmlElement value)
		{
			if (value == null || value.GetAttribute("IsNull") == "true")
				return new String[] { "", "" };
			return new String[] { value.InnerText, value.GetAttribute("type") };
		}

		Dictionary<Guid, Dictionary<String, String[]>> Records(String org, String entity)
		{
			if (!store.ContainsKey(org + "/" + entity))
				store[org + "/" + entity] = new Dictionary<Guid, Dictionary<String, String[]>>();
			return store[org + "/" + entity];
		}

		Dictionary<String, String[]> Record(String org, String entity, String id)
		{
			Guid guid;
			if (!Guid.TryParse(id, out guid) || !Records(org, entity).ContainsKey(guid))
				throw new Fault("0x80040217", entity + " With Id = " + id + " Does Not Exist");
			return Records(org, entity)[guid];
		}

		/// The key field of an entity: from the metadata, else the entity name and "id".
		String PrimaryKey(String entity)
		{
			XmlElement metadataEntity = MetadataEntity(entity);
			return metadataEntity != null ? metadataEntity.GetAttribute("PrimaryKey") : entity + "id";
		}

		////
		// Runs a fetch query: one entity, its attributes or all-attributes, and a filter of "eq"
		// conditions that must all hold. The key field is always in the result.
		////
		String Fetch(String org, String fetchXml)
		{
			XmlDocument fetch = new XmlDocument();
			fetch.XmlResolver = null;
			fetch.LoadXml(fetchXml);
			XmlElement query = (XmlElement)fetch.SelectSingleNode("fetch/entity");
			String entity = query.GetAttribute("name");
			List<String> names = new List<String>();
			names.Add(PrimaryKey(entity));
			foreach (XmlElement attribute in query.SelectNodes("attribute"))
				names.Add(attribute.GetAttribute("name"));
			bool all = query.SelectSingleNode("all-attributes") != null;
			XmlNodeList conditions = query.SelectNodes("filter/condition");
			// morerecords is fixed at 0 and every match comes back in one answer, whereas a real
			// fetch pages its results.
			StringBuilder result = new StringBuilder("<resultset morerecords=\"0\">");
			foreach (Dictionary<String, String[]> record in Records(org, entity).Values)
			{
				bool match = true;
				foreach (XmlElement condition in conditions)
				{
					String[] field;
					record.TryGetValue(condition.GetAttribute("attribute"), out field);
					// Every condition must hold, and any operator other than eq fails the match.
					// Real FetchXML also honours filter type="or" and operators such as ne or
					// like.
					match &= condition.GetAttribute("operator") == "eq" && field != null &&
						Same(field[0], condition.GetAttribute("value"));
				}
				if (!match)
					continue;
				result.Append("<result>");
				foreach (KeyValuePair<String, String[]> field in record)
				{
					if (field.Value[0] != "" && (all || names.Contains(field.Key)))
					{
						result.Append("<" + field.Key + (field.Value[1] != "" ? " type=\"" + Escape(field.Value[1]) + "\"" : "") +
							">" + Escape(field.Value[0]) + "</" + field.Key + ">");
					}
				}
				result.Append("</result>");
			}
			return result.Append("</resultset>").ToString();
		}

		/// Ids match in any Guid form, other values case-insensitively.
		static bool Same(String value, String wanted)
		{
			Guid a, b;
			if (Guid.TryParse(value, out a) && Guid.TryParse(wanted, out b))
				return a == b;
			return String.Equals(value, wanted, StringComparison.OrdinalIgnoreCase);
		}

		////
		// Metadata service: all entities without attributes, or one entity with its attributes.
		////
		String Metadata(XmlElement call)
		{
			XmlElement request = Child(call, "Request");
			String type = XsiType(request);
			if (type == "RetrieveAllEntitiesRequest")
			{
				StringBuilder entities = new StringBuilder("<CrmMetadata>");
				foreach (XmlElement entity in metadata.DocumentElement.SelectNodes("entity"))
					entities.Append("<CrmMetadata xsi:type=\"EntityMetadata\">" + Fields(entity) + "</CrmMetadata>");
				return Response(type, entities.Append("</CrmMetadata>").ToString());
			}
			if (type == "RetrieveEntityRequest")
			{
				XmlElement entity = MetadataEntity(Text(request, "LogicalName"));
				if (entity == null)
					throw new Fault("0x80040217", "Could not find entity " + Text(request, "LogicalName") + ".");
				StringBuilder attributes = new StringBuilder("<EntityMetadata>" + Fields(entity) + "<Attributes>");
				foreach (XmlElement attribute in entity.ChildNodes)
				{
					attributes.Append("<AttributeMetadata xsi:type=\"" + attribute.GetAttribute("type") + "\">" + Fields(attribute));
					if (attribute.HasChildNodes)
					{
						attributes.Append("<Options>");
						foreach (XmlElement option in attribute.ChildNodes)
							attributes.Append("<Option>" + Fields(option) + "</Option>");
						attributes.Append("</Options>");
					}
					attributes.Append("</AttributeMetadata>");
				}
				return Response(type, attributes.Append("</Attributes></EntityMetadata>").ToString());
			}
			throw new Fault("0x80040203", "Unknown request " + type + ".");
		}

		XmlElement MetadataEntity(String entity)
		{
			foreach (XmlElement metadataEntity in metadata.DocumentElement.SelectNodes("entity"))
			{
				if (metadataEntity.GetAttribute("LogicalName") == entity)
					return metadataEntity;
			}
			return null;
		}

		/// Each XML attribute of the data file as the element of the same name; labels go into
		/// UserLocLabel.
		static String Fields(XmlElement data)
		{
			StringBuilder fields = new StringBuilder();
			foreach (XmlAttribute field in data.Attributes)
			{
				String value = Escape(field.Value);
				if (field.Name == "Description" || field.Name == "Label")
					value = "<UserLocLabel><Label>" + value + "</Label></UserLocLabel>";
				if (field.Name != "type")
					fields.Append("<" + field.Name + ">" + value + "</" + field.Name + ">");
			}
			return fields.ToString();
		}

		////
		// Helpers
		////
		static String Response(String type, String content)
		{
			return "<Response xsi:type=\"" + type.Replace("Request", "Response") + "\">" + content + "</Response>";
		}

		static String XsiType(XmlElement element)
		{
			String type = element.GetAttribute("type", XSI);
			return type.Substring(type.IndexOf(':') + 1);
		}

		static XmlElement FirstElement(XmlNode node)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child is XmlElement)
					return (XmlElement)child;
			}
			return null;
		}

		static XmlElement Child(XmlElement element, String name)
		{
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child.LocalName == name && child is XmlElement)
					return (XmlElement)child;
			}
			return null;
		}

		static String Text(XmlElement element, String name)
		{
			XmlElement child = Child(element, name);
			return child != null ? child.InnerText : "";
		}

		static String Escape(String text)
		{
			return SecurityElement.Escape(text);
		}
	}
}
