/*
 * Declares the typed SOAP client of the CRM service and the classes that map its records, property
 * values and Execute messages. Fetch takes a query as a string and returns the result set as a
 * string. Create returns the new record's Guid, Update and Delete return nothing, and Execute
 * carries one of three state-changing requests. A record goes out either as a DynamicEntity, which
 * is a named list of typed Property objects, or as one of the typed activity classes whose fields
 * are party lists. XmlSerializer tells these apart by xsi:type, using the XmlInclude lists on the
 * abstract bases.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace LanneTix.CrmSdk
{
	/// <summary>
	/// Client proxy of the CRM service (SOAP 1.1, document/literal). Every call carries
	/// CrmAuthenticationTokenValue as a SOAP header. Execute takes any Request and returns the
	/// matching Response; each concrete type goes out with its xsi:type.
	/// </summary>
	[WebServiceBinding(Name = "CrmServiceSoap", Namespace = CrmService.NS)]
	public class CrmService : SoapHttpClientProtocol
	{
		public const String NS = "http://schemas.microsoft.com/crm/2007/WebServices";

		/// <summary>
		/// This field is read at each call and sent as the CrmAuthenticationToken header of every
		/// method below. Changing it between calls changes the organization or ticket that the next
		/// call uses.
		/// </summary>
		public CrmAuthenticationToken CrmAuthenticationTokenValue;

		[SoapHeader("CrmAuthenticationTokenValue")]
		[SoapDocumentMethod(NS + "/Fetch", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public String Fetch(String fetchXml)
		{
			// The result comes back as plain text, so the caller gets XML that still has to be
			// parsed. Invoke's output array holds the return value at index 0.
			return (String)Invoke("Fetch", new object[] { fetchXml })[0];
		}

		[SoapHeader("CrmAuthenticationTokenValue")]
		[SoapDocumentMethod(NS + "/Create", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public Guid Create(BusinessEntity entity)
		{
			// Unboxes the Guid that the server returned for the new record.
			return (Guid)Invoke("Create", new object[] { entity })[0];
		}

		[SoapHeader("CrmAuthenticationTokenValue")]
		[SoapDocumentMethod(NS + "/Update", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void Update(BusinessEntity entity)
		{
			Invoke("Update", new object[] { entity });
		}

		[SoapHeader("CrmAuthenticationTokenValue")]
		[SoapDocumentMethod(NS + "/Delete", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		public void Delete(String entityName, Guid id)
		{
			// Both arguments travel as elements named after the parameters, entityName and id, and
			// the Guid is written in its hyphenated form.
			Invoke("Delete", new object[] { entityName, id });
		}

		[SoapHeader("CrmAuthenticationTokenValue")]
		[SoapDocumentMethod(NS + "/Execute", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("Response")]
		public Response Execute(Request Request)
		{
			return (Response)Invoke("Execute", new object[] { Request })[0];
		}
	}

	/// AuthenticationType 0 is Active Directory (OrganizationName only), 1 is a CRM ticket.
	[XmlRoot(Namespace = CrmService.NS)]
	public class CrmAuthenticationToken : SoapHeader
	{
		public int AuthenticationType;
		public String OrganizationName;
		public String CrmTicket;
	}

	/// <summary>
	/// Member names are sent exactly as written, lowercase included.
	/// </summary>
	public enum EntityName
	{
		opportunity,
		systemuser,
	}

	////
	// Entities
	////
	[XmlInclude(typeof(DynamicEntity))]
	[XmlInclude(typeof(appointment))]
	[XmlInclude(typeof(campaignactivity))]
	[XmlInclude(typeof(campaignresponse))]
	[XmlInclude(typeof(email))]
	[XmlInclude(typeof(fax))]
	[XmlInclude(typeof(letter))]
	[XmlInclude(typeof(phonecall))]
	[XmlInclude(typeof(serviceappointment))]
	public abstract class BusinessEntity
	{
	}

	/// <summary>
	/// Serialized as a BusinessEntity element with xsi:type="DynamicEntity" and a Name attribute
	/// such as Name="account". That element holds a Properties element with one Property element
	/// per entry.
	/// </summary>
	public class DynamicEntity : BusinessEntity
	{
		[XmlAttribute]
		public String Name;
		public Property[] Properties;
	}

	public class opportunityclose
	{
		/// <summary>
		/// The opportunity is referenced through a Lookup, so its Guid goes in the element text and
		/// the type attribute names its entity.
		/// </summary>
		public Lookup opportunityid;
	}

	public class activityparty
	{
		public Lookup partyid;
	}

	public class appointment : BusinessEntity
	{
		public Key activityid;
		/// <summary>
		/// Each party list becomes a wrapper named after the field, holding activityparty items,
		/// for example &lt;to&gt;&lt;activityparty&gt;&lt;partyid
		/// type="contact"&gt;guid&lt;/partyid&gt;&lt;/activityparty&gt;&lt;/to&gt;. A null array is
		/// left out.
		/// </summary>
		public activityparty[] optionalattendees;
		public activityparty[] organizer;
		public activityparty[] requiredattendees;
	}

	public class campaignactivity : BusinessEntity
	{
		public Key activityid;
		public activityparty[] from;
		public activityparty[] partners;
	}

	public class campaignresponse : BusinessEntity
	{
		public Key activityid;
		public activityparty[] customer;
		public activityparty[] from;
		public activityparty[] partner;
	}

	public class email : BusinessEntity
	{
		public Key activityid;
		public activityparty[] bcc;
		public activityparty[] cc;
		public activityparty[] from;
		public activityparty[] to;
	}

	public class fax : BusinessEntity
	{
		public Key activityid;
		public activityparty[] from;
		public activityparty[] to;
	}

	public class letter : BusinessEntity
	{
		public Key activityid;
		public activityparty[] bcc;
		public activityparty[] cc;
		public activityparty[] from;
		public activityparty[] to;
	}

	public class phonecall : BusinessEntity
	{
		public Key activityid;
		public activityparty[] from;
		public activityparty[] to;
	}

	public class serviceappointment : BusinessEntity
	{
		public Key activityid;
		public activityparty[] customers;
		public activityparty[] resources;
	}

	////
	// Properties of a DynamicEntity
	////
	[XmlInclude(typeof(CrmBooleanProperty))]
	[XmlInclude(typeof(CustomerProperty))]
	[XmlInclude(typeof(CrmDateTimeProperty))]
	[XmlInclude(typeof(CrmDecimalProperty))]
	[XmlInclude(typeof(EntityNameReferenceProperty))]
	[XmlInclude(typeof(CrmFloatProperty))]
	[XmlInclude(typeof(CrmNumberProperty))]
	[XmlInclude(typeof(LookupProperty))]
	[XmlInclude(typeof(CrmMoneyProperty))]
	[XmlInclude(typeof(OwnerProperty))]
	[XmlInclude(typeof(PicklistProperty))]
	[XmlInclude(typeof(KeyProperty))]
	[XmlInclude(typeof(StateProperty))]
	[XmlInclude(typeof(StatusProperty))]
	[XmlInclude(typeof(StringProperty))]
	[XmlInclude(typeof(UniqueIdentifierProperty))]
	[XmlInclude(typeof(DynamicEntityArrayProperty))]
	public abstract class Property
	{
		/// <summary>
		/// Name is an attribute on each Property element. The subclass's xsi:type tells the reader
		/// how to read that property's Value element.
		/// </summary>
		[XmlAttribute]
		public String Name;
	}

	public class CrmBooleanProperty : Property { public CrmBoolean Value; }
	public class CustomerProperty : Property { public Customer Value; }
	public class CrmDateTimeProperty : Property { public CrmDateTime Value; }
	public class CrmDecimalProperty : Property { public CrmDecimal Value; }
	public class EntityNameReferenceProperty : Property { public EntityNameReference Value; }
	public class CrmFloatProperty : Property { public CrmFloat Value; }
	public class CrmNumberProperty : Property { public CrmNumber Value; }
	public class LookupProperty : Property { public Lookup Value; }
	public class CrmMoneyProperty : Property { public CrmMoney Value; }
	public class OwnerProperty : Property { public Owner Value; }
	public class PicklistProperty : Property { public Picklist Value; }
	public class KeyProperty : Property { public Key Value; }
	/// <summary>
	/// The state is carried as text here, while StatusProperty carries a numeric Status.
	/// </summary>
	public class StateProperty : Property { public String Value; }
	public class StatusProperty : Property { public Status Value; }
	public class StringProperty : Property { public String Value; }
	public class UniqueIdentifierProperty : Property { public UniqueIdentifier Value; }
	public class DynamicEntityArrayProperty : Property { public DynamicEntity[] Value; }

	////
	// Values: the text is the value; IsNull="true" marks a null one, and a reference names its
	// entity in type.
	////
	public class CrmBoolean
	{
		[XmlAttribute] public bool IsNull;
		/// <summary>
		/// This follows the XmlSerializer Specified convention: IsNull is written only when this
		/// flag is true, and on reading the flag becomes true when the IsNull attribute is present.
		/// XmlIgnore keeps the flag itself off the wire. For example, IsNull=true with
		/// IsNullSpecified=false sends no IsNull attribute.
		/// </summary>
		[XmlIgnore] public bool IsNullSpecified;
		/// <summary>
		/// A value type in the element text is always written. So a null value still sends its
		/// default text, false here or 0 in the numeric classes, beside IsNull="true".
		/// </summary>
		[XmlText] public bool Value;
	}

	public class CrmDateTime
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		/// <summary>
		/// The date stays a string, so its format is whatever the caller sets or the server sends;
		/// nothing here parses it.
		/// </summary>
		[XmlText] public String Value;
	}

	public class CrmDecimal
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public decimal Value;
	}

	public class EntityNameReference
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public String Value;
	}

	public class CrmFloat
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public double Value;
	}

	public class CrmNumber
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public int Value;
	}

	public class CrmMoney
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public decimal Value;
	}

	public class Picklist
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public int Value;
	}

	public class Status
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public int Value;
	}

	public class UniqueIdentifier
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlText] public Guid Value;
	}

	public class Customer
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		/// <summary>
		/// Names the entity of the referenced record. When this is null, the attribute is omitted.
		/// </summary>
		[XmlAttribute] public String type;
		[XmlText] public Guid Value;
	}

	public class Lookup
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlAttribute] public String type;
		[XmlText] public Guid Value;
	}

	public class Owner
	{
		[XmlAttribute] public bool IsNull;
		[XmlIgnore] public bool IsNullSpecified;
		[XmlAttribute] public String type;
		[XmlText] public Guid Value;
	}

	/// <summary>
	/// Key has no IsNull, so a key always carries a Guid.
	/// </summary>
	public class Key
	{
		[XmlText] public Guid Value;
	}

	////
	// Requests and responses of Execute
	////
	[XmlInclude(typeof(WinOpportunityRequest))]
	[XmlInclude(typeof(LoseOpportunityRequest))]
	[XmlInclude(typeof(SetStateDynamicEntityRequest))]
	public abstract class Request
	{
	}

	[XmlInclude(typeof(WinOpportunityResponse))]
	[XmlInclude(typeof(LoseOpportunityResponse))]
	[XmlInclude(typeof(SetStateDynamicEntityResponse))]
	public abstract class Response
	{
	}

	public class WinOpportunityRequest : Request
	{
		public opportunityclose OpportunityClose;
		/// <summary>
		/// Status is an int and is always serialized, so 0 is sent when it is not set.
		/// </summary>
		public int Status;
	}

	public class LoseOpportunityRequest : Request
	{
		public opportunityclose OpportunityClose;
		public int Status;
	}

	/// Names the record to set by entity name and id.
	public class Moniker
	{
		public String Name;
		/// <summary>
		/// Serialized as the Guid's hyphenated text in an Id element beside Name.
		/// </summary>
		public Guid Id;
	}

	public class SetStateDynamicEntityRequest : Request
	{
		public Moniker Entity;
		/// <summary>
		/// State goes as text and Status as a number, matching StateProperty and StatusProperty.
		/// </summary>
		public String State;
		public int Status;
	}

	/// <summary>
	/// These carry no data. Their XmlInclude entries on Response let a returned xsi:type
	/// deserialize into a class.
	/// </summary>
	public class WinOpportunityResponse : Response { }
	public class LoseOpportunityResponse : Response { }
	public class SetStateDynamicEntityResponse : Response { }
}
