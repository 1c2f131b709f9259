/*
 * Declares the typed SOAP client of the metadata service and the classes that map its XML: two
 * requests, their responses and a tree of metadata types. RetrieveAllEntitiesResponse gives an
 * array of CrmMetadata whose items deserialize by xsi:type into EntityMetadata.
 * RetrieveEntityResponse gives one EntityMetadata whose Attributes array holds AttributeMetadata
 * or one of its typed subclasses. Bounds, flags and numbers arrive wrapped in small classes that
 * hold only the element text.
 */
using System;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace LanneTix.CrmMetadataSdk
{
	/// <summary>
	/// Client proxy of the CRM metadata service (SOAP 1.1, document/literal). Every call carries
	/// CrmAuthenticationTokenValue as a SOAP header. Execute takes any Request and returns the
	/// matching Response; each concrete type goes out with its xsi:type.
	/// </summary>
	[WebServiceBinding(Name = "MetadataServiceSoap", Namespace = MetadataService.NS)]
	public class MetadataService : SoapHttpClientProtocol
	{
		public const String NS = "http://schemas.microsoft.com/crm/2007/WebServices";

		/// <summary>
		/// Set this before calling Execute. The serializer writes its current value as the
		/// CrmAuthenticationToken header element of each call, in the namespace that XmlRoot gives
		/// below.
		/// </summary>
		public CrmAuthenticationToken CrmAuthenticationTokenValue;

		[SoapHeader("CrmAuthenticationTokenValue")]
		[SoapDocumentMethod(NS + "/Execute", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
		[return: XmlElement("Response")]
		public Response Execute(Request Request)
		{
			return (Response)Invoke("Execute", new object[] { Request })[0];
		}
	}

	/// AuthenticationType 0 is Active Directory (OrganizationName only), 1 is a CRM ticket.
	[XmlRoot(Namespace = MetadataService.NS)]
	public class CrmAuthenticationToken : SoapHeader
	{
		public int AuthenticationType;
		public String OrganizationName;
		public String CrmTicket;
	}

	/// <summary>
	/// Enum members go on the wire as their names, so EntitiesOnly is sent as that text. With only
	/// one member, the field's default value 0 already selects it.
	/// </summary>
	public enum MetadataItems
	{
		EntitiesOnly,
	}

	public enum EntityItems
	{
		IncludeAttributes,
	}

	////
	// Requests and responses of Execute
	////
	[XmlInclude(typeof(RetrieveAllEntitiesRequest))]
	[XmlInclude(typeof(RetrieveEntityRequest))]
	public abstract class Request
	{
	}

	[XmlInclude(typeof(RetrieveAllEntitiesResponse))]
	[XmlInclude(typeof(RetrieveEntityResponse))]
	public abstract class Response
	{
	}

	public class RetrieveAllEntitiesRequest : Request
	{
		public MetadataItems MetadataItems;
		/// <summary>
		/// A bool field is always written, so false is sent too rather than left out.
		/// </summary>
		public bool RetrieveAsIfPublished;
	}

	public class RetrieveAllEntitiesResponse : Response
	{
		/// <summary>
		/// With no XmlArray attributes, the array becomes a CrmMetadata wrapper element whose items
		/// are also named CrmMetadata, each with its own xsi:type.
		/// </summary>
		public CrmMetadata[] CrmMetadata;
	}

	public class RetrieveEntityRequest : Request
	{
		public EntityItems EntityItems;
		public String LogicalName;
		public bool RetrieveAsIfPublished;
	}

	public class RetrieveEntityResponse : Response
	{
		public EntityMetadata EntityMetadata;
	}

	////
	// Metadata
	////
	[XmlInclude(typeof(EntityMetadata))]
	[XmlInclude(typeof(AttributeMetadata))]
	[XmlInclude(typeof(DecimalAttributeMetadata))]
	[XmlInclude(typeof(FloatAttributeMetadata))]
	[XmlInclude(typeof(IntegerAttributeMetadata))]
	[XmlInclude(typeof(MoneyAttributeMetadata))]
	[XmlInclude(typeof(PicklistAttributeMetadata))]
	[XmlInclude(typeof(StateAttributeMetadata))]
	[XmlInclude(typeof(StatusAttributeMetadata))]
	[XmlInclude(typeof(StringAttributeMetadata))]
	public abstract class CrmMetadata
	{
	}

	public class EntityMetadata : CrmMetadata
	{
		public String LogicalName;
		public String PrimaryField;
		public String PrimaryKey;
		/// <summary>
		/// Items are read from AttributeMetadata elements, and the xsi:type on each one picks the
		/// subclass. An xsi:type that is not in CrmMetadata's include list makes deserialization
		/// throw.
		/// </summary>
		public AttributeMetadata[] Attributes;
	}

	public class AttributeMetadata : CrmMetadata
	{
		public String LogicalName;
		/// <summary>
		/// The element text parses into AttributeType by member name, so "Picklist" gives
		/// AttributeType.Picklist. Text that names no member makes deserialization throw.
		/// </summary>
		public CrmAttributeType AttributeType;
		/// <summary>
		/// The readable text is at Description.UserLocLabel.Label, and each step is null when its
		/// element is absent.
		/// </summary>
		public CrmLabel Description;
		public CrmBoolean ValidForCreate;
		public CrmBoolean ValidForRead;
		public CrmBoolean ValidForUpdate;
	}

	public class DecimalAttributeMetadata : AttributeMetadata
	{
		public CrmDecimal MinValue;
		public CrmDecimal MaxValue;
		public CrmNumber Precision;
	}

	public class FloatAttributeMetadata : AttributeMetadata
	{
		public CrmFloat MinValue;
		public CrmFloat MaxValue;
		public CrmNumber Precision;
	}

	public class IntegerAttributeMetadata : AttributeMetadata
	{
		public CrmNumber MinValue;
		public CrmNumber MaxValue;
	}

	public class MoneyAttributeMetadata : AttributeMetadata
	{
		public CrmFloat MinValue;
		public CrmFloat MaxValue;
		public CrmNumber Precision;
	}

	public class PicklistAttributeMetadata : AttributeMetadata
	{
		public CrmNumber DefaultValue;
		/// <summary>
		/// Read as Option items inside an Options wrapper element, each pairing a number with its
		/// label.
		/// </summary>
		public Option[] Options;
	}

	public class StateAttributeMetadata : AttributeMetadata
	{
		public Option[] Options;
	}

	public class StatusAttributeMetadata : AttributeMetadata
	{
		public CrmNumber DefaultValue;
		public Option[] Options;
	}

	public class StringAttributeMetadata : AttributeMetadata
	{
		public CrmNumber MaxLength;
	}

	public class Option
	{
		public CrmNumber Value;
		public CrmLabel Label;
	}

	/// A label with the text in the user's language.
	public class CrmLabel
	{
		public LocLabel UserLocLabel;
	}

	public class LocLabel
	{
		public String Label;
	}

	public enum AttributeType
	{
		Boolean,
		DateTime,
		Decimal,
		Float,
		Integer,
		Lookup,
		Money,
		Picklist,
		PrimaryKey,
		String,
	}

	////
	// Values
	////
	public class CrmAttributeType { [XmlText] public AttributeType Value; }
	/// <summary>
	/// Unlike the CrmSdk value classes of the same names, these have no IsNull attribute: only the
	/// element text maps to Value.
	/// </summary>
	public class CrmBoolean { [XmlText] public bool Value; }
	public class CrmDecimal { [XmlText] public decimal Value; }
	public class CrmFloat { [XmlText] public double Value; }
	public class CrmNumber { [XmlText] public int Value; }
}
