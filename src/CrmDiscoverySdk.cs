/*
 * Declares the typed SOAP client of the discovery service and the request and response classes
 * that its one Execute call carries. A caller builds one of the three concrete requests, sets the
 * proxy's Url and calls Execute. It then casts the returned Response to the matching subclass,
 * such as RetrieveCrmTicketResponse for a RetrieveCrmTicketRequest.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace LanneTix.CrmDiscoverySdk
{
	/// <summary>
	/// Client proxy of the CRM discovery service (SOAP 1.1, document/literal). Execute takes any
	/// Request and returns the matching Response; each concrete type goes out with its xsi:type.
	/// </summary>
	[WebServiceBinding(Name = "CrmDiscoveryServiceSoap", Namespace = CrmDiscoveryService.NS)]
	public class CrmDiscoveryService : SoapHttpClientProtocol
	{
		public const String NS = "http://schemas.microsoft.com/crm/2007/CrmDiscoveryService";

		/// <summary>
		/// Wrapped style puts the argument inside an Execute element and names it after the
		/// parameter, so renaming Request changes the element that is sent. The result is read from
		/// the Response element of ExecuteResponse.
		/// </summary>
		[SoapDocumentMethod(NS + "/Execute", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("Response")]
		public Response Execute(Request Request)
		{
			return (Response)Invoke("Execute", new object[] { Request })[0];
		}
	}

	/// <summary>
	/// A request class that is missing from this list can't be serialized, because XmlSerializer
	/// throws on the unexpected derived type.
	/// </summary>
	[XmlInclude(typeof(RetrieveOrganizationsRequest))]
	[XmlInclude(typeof(RetrievePolicyRequest))]
	[XmlInclude(typeof(RetrieveCrmTicketRequest))]
	public abstract class Request
	{
	}

	[XmlInclude(typeof(RetrieveOrganizationsResponse))]
	[XmlInclude(typeof(RetrievePolicyResponse))]
	[XmlInclude(typeof(RetrieveCrmTicketResponse))]
	public abstract class Response
	{
	}

	public class RetrieveOrganizationsRequest : Request
	{
		public String PassportTicket;
	}

	public class RetrieveOrganizationsResponse : Response
	{
		public OrganizationDetail[] OrganizationDetails;
	}

	public class RetrievePolicyRequest : Request
	{
	}

	public class RetrievePolicyResponse : Response
	{
		public String Policy;
	}

	public class RetrieveCrmTicketRequest : Request
	{
		/// <summary>
		/// XmlSerializer writes public fields as elements in declaration order, so reordering these
		/// fields changes the element order on the wire.
		/// </summary>
		public String OrganizationName;
		public String PassportTicket;
	}

	public class RetrieveCrmTicketResponse : Response
	{
		public OrganizationDetail OrganizationDetail;
		public String CrmTicket;
	}

	public class OrganizationDetail
	{
		public String OrganizationName;
		public String CrmServiceUrl;
		public String CrmMetadataServiceUrl;
	}
}
