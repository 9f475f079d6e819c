// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which the package registry does not serve:
// property definitions, property sets, extended properties and the schemas that LandaLio names.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class PropertyDefinitionBase
    {
        //The value this property holds on a stored object, or null where it holds none
        internal abstract object ValueOf(ServiceObject owner);
    }

    //A typed property, stored under its name
    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal override object ValueOf(ServiceObject owner)
        {
            object value;
            return owner.Values.TryGetValue(Name, out value) ? value : null;
        }
    }

    //A MAPI property: a tag, or an id or name within a property set. Two definitions are equal when all of these are.
    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        /// <summary>
        /// This stub puts no range check on the tag, whereas the EWS Managed API throws
        /// ArgumentOutOfRangeException for a tag outside 0 to 65535.
        /// </summary>
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(Guid propertySetId, int id, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Id = id;
            MapiType = mapiType;
        }

        public ExtendedPropertyDefinition(Guid propertySetId, string name, MapiPropertyType mapiType)
        {
            PropertySetId = propertySetId;
            Name = name;
            MapiType = mapiType;
        }

        /// <summary>
        /// Tag, Id and PropertySetId are private here and MapiType is internal, whereas the EWS
        /// Managed API exposes all four publicly.
        /// </summary>
        private int? Tag { get; set; }
        private int? Id { get; set; }
        public string Name { get; private set; }
        private Guid? PropertySetId { get; set; }
        internal MapiPropertyType MapiType { get; private set; }

        internal override object ValueOf(ServiceObject owner)
        {
            // Only items are searched, so on a folder this gives null, although in EWS folders
            // carry extended properties too.
            Item item = owner as Item;
            ExtendedProperty property = item == null ? null : item.ExtendedProperties.Find(this);
            return property == null ? null : property.Value;
        }

        public override bool Equals(object obj)
        {
            ExtendedPropertyDefinition other = obj as ExtendedPropertyDefinition;
            return other != null && Tag == other.Tag && Id == other.Id && Name == other.Name
                && PropertySetId == other.PropertySetId && MapiType == other.MapiType;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Tag, Id, Name, PropertySetId, MapiType);
        }

        public static bool operator ==(ExtendedPropertyDefinition a, ExtendedPropertyDefinition b)
        {
            return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
        }

        public static bool operator !=(ExtendedPropertyDefinition a, ExtendedPropertyDefinition b)
        {
            return !(a == b);
        }
    }

    public sealed class ExtendedProperty : IServerCopy
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            PropertyDefinition = definition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }
        public object Value { get; internal set; }

        object IServerCopy.Copy()
        {
            return new ExtendedProperty(PropertyDefinition, Value);
        }
    }

    public sealed class ExtendedPropertyCollection : ComplexPropertyCollection<ExtendedProperty>
    {
        internal ExtendedProperty Find(ExtendedPropertyDefinition definition)
        {
            return Items.FirstOrDefault(p => p.PropertyDefinition == definition);
        }

        //As the service does, a value is kept as the .NET type of its MAPI type
        private static readonly Dictionary<MapiPropertyType, Type> ValueTypes = new Dictionary<MapiPropertyType, Type>
        {
            { MapiPropertyType.Short, typeof(short) }, { MapiPropertyType.Integer, typeof(int) }, { MapiPropertyType.Long, typeof(long) },
            { MapiPropertyType.Double, typeof(double) }, { MapiPropertyType.Boolean, typeof(bool) }
        };

        internal void Set(ExtendedPropertyDefinition definition, object value)
        {
            Type valueType;
            if (value != null && ValueTypes.TryGetValue(definition.MapiType, out valueType))
            {
                value = Convert.ChangeType(value, valueType);
            }
            ExtendedProperty property = Find(definition);
            if (property == null)
            {
                Items.Add(new ExtendedProperty(definition, value));
            }
            else
            {
                property.Value = value;
            }
        }
    }

    //The properties a Load or a view asks for
    public sealed class PropertySet
    {
        private readonly List<PropertyDefinitionBase> properties;

        //The stand-in hands out all of an item's properties, whatever the base set
        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            properties = new List<PropertyDefinitionBase>(additionalProperties);
        }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties)
            : this(BasePropertySet.IdOnly, additionalProperties)
        {
        }

        public BodyType? RequestedBodyType { get; set; }

        public void Add(PropertyDefinitionBase property)
        {
            properties.Add(property);
        }

        internal bool Contains(PropertyDefinitionBase property)
        {
            return properties.Contains(property);
        }
    }

    public static class ServiceObjectSchema
    {
        public static readonly PropertyDefinition ExtendedProperties = new PropertyDefinition("ExtendedProperties");
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
        public static readonly PropertyDefinition Permissions = new PropertyDefinition("Permissions");
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition AllowedResponseActions = new PropertyDefinition("AllowedResponseActions");
        public static readonly PropertyDefinition ArchiveTag = new PropertyDefinition("ArchiveTag");
        public static readonly PropertyDefinition Attachments = new PropertyDefinition("Attachments");
        public static readonly PropertyDefinition Body = new PropertyDefinition("Body");
        public static readonly PropertyDefinition Categories = new PropertyDefinition("Categories");
        public static readonly PropertyDefinition ConversationId = new PropertyDefinition("ConversationId");
        public static readonly PropertyDefinition Culture = new PropertyDefinition("Culture");
        public static readonly PropertyDefinition DateTimeCreated = new PropertyDefinition("DateTimeCreated");
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived");
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("DateTimeSent");
        public static readonly PropertyDefinition DisplayCc = new PropertyDefinition("DisplayCc");
        public static readonly PropertyDefinition DisplayTo = new PropertyDefinition("DisplayTo");
        public static readonly PropertyDefinition EffectiveRights = new PropertyDefinition("EffectiveRights");
        public static readonly PropertyDefinition EntityExtractionResult = new PropertyDefinition("EntityExtractionResult");
        public static readonly PropertyDefinition Flag = new PropertyDefinition("Flag");
        public static readonly PropertyDefinition IconIndex = new PropertyDefinition("IconIndex");
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id");
        public static readonly PropertyDefinition Importance = new PropertyDefinition("Importance");
        public static readonly PropertyDefinition InstanceKey = new PropertyDefinition("InstanceKey");
        public static readonly PropertyDefinition InternetMessageHeaders = new PropertyDefinition("InternetMessageHeaders");
        public static readonly PropertyDefinition LastModifiedTime = new PropertyDefinition("LastModifiedTime");
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent");
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject");
    }

    public static class TaskSchema
    {
        public static readonly PropertyDefinition PercentComplete = new PropertyDefinition("PercentComplete");
    }

    //Contact properties; those the stand-in keeps inside a dictionary (addresses, phones) are named for property sets only
    public static class ContactSchema
    {
        public static readonly PropertyDefinition Alias = new PropertyDefinition("Alias");
        public static readonly PropertyDefinition AssistantName = new PropertyDefinition("AssistantName");
        public static readonly PropertyDefinition AssistantPhone = new PropertyDefinition("AssistantPhone");
        public static readonly PropertyDefinition Birthday = new PropertyDefinition("Birthday");
        public static readonly PropertyDefinition BusinessAddressCity = new PropertyDefinition("BusinessAddressCity");
        public static readonly PropertyDefinition BusinessAddressCountryOrRegion = new PropertyDefinition("BusinessAddressCountryOrRegion");
        public static readonly PropertyDefinition BusinessAddressPostalCode = new PropertyDefinition("BusinessAddressPostalCode");
        public static readonly PropertyDefinition BusinessAddressState = new PropertyDefinition("BusinessAddressState");
        public static readonly PropertyDefinition BusinessAddressStreet = new PropertyDefinition("BusinessAddressStreet");
        public static readonly PropertyDefinition BusinessFax = new PropertyDefinition("BusinessFax");
        public static readonly PropertyDefinition BusinessHomePage = new PropertyDefinition("BusinessHomePage");
        public static readonly PropertyDefinition BusinessPhone = new PropertyDefinition("BusinessPhone");
        public static readonly PropertyDefinition BusinessPhone2 = new PropertyDefinition("BusinessPhone2");
        public static readonly PropertyDefinition Callback = new PropertyDefinition("Callback");
        public static readonly PropertyDefinition CarPhone = new PropertyDefinition("CarPhone");
        public static readonly PropertyDefinition Children = new PropertyDefinition("Children");
        public static readonly PropertyDefinition Companies = new PropertyDefinition("Companies");
        public static readonly PropertyDefinition CompanyMainPhone = new PropertyDefinition("CompanyMainPhone");
        public static readonly PropertyDefinition CompanyName = new PropertyDefinition("CompanyName");
        public static readonly PropertyDefinition CompleteName = new PropertyDefinition("CompleteName");
        public static readonly PropertyDefinition ContactSource = new PropertyDefinition("ContactSource");
        public static readonly PropertyDefinition Department = new PropertyDefinition("Department");
        public static readonly PropertyDefinition DirectReports = new PropertyDefinition("DirectReports");
        public static readonly PropertyDefinition DirectoryId = new PropertyDefinition("DirectoryId");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName");
        public static readonly PropertyDefinition EmailAddress1 = new PropertyDefinition("EmailAddress1");
        public static readonly PropertyDefinition EmailAddress2 = new PropertyDefinition("EmailAddress2");
        public static readonly PropertyDefinition EmailAddress3 = new PropertyDefinition("EmailAddress3");
        public static readonly PropertyDefinition EmailAddresses = new PropertyDefinition("EmailAddresses");
        public static readonly PropertyDefinition FileAs = new PropertyDefinition("FileAs");
        public static readonly PropertyDefinition FileAsMapping = new PropertyDefinition("FileAsMapping");
        public static readonly PropertyDefinition Generation = new PropertyDefinition("Generation");
        public static readonly PropertyDefinition GivenName = new PropertyDefinition("GivenName");
        public static readonly PropertyDefinition HasPicture = new PropertyDefinition("HasPicture");
        public static readonly PropertyDefinition HomeAddressCity = new PropertyDefinition("HomeAddressCity");
        public static readonly PropertyDefinition HomeAddressCountryOrRegion = new PropertyDefinition("HomeAddressCountryOrRegion");
        public static readonly PropertyDefinition HomeAddressPostalCode = new PropertyDefinition("HomeAddressPostalCode");
        public static readonly PropertyDefinition HomeAddressState = new PropertyDefinition("HomeAddressState");
        public static readonly PropertyDefinition HomeAddressStreet = new PropertyDefinition("HomeAddressStreet");
        public static readonly PropertyDefinition HomeFax = new PropertyDefinition("HomeFax");
        public static readonly PropertyDefinition HomePhone = new PropertyDefinition("HomePhone");
        public static readonly PropertyDefinition HomePhone2 = new PropertyDefinition("HomePhone2");
        public static readonly PropertyDefinition ImAddress1 = new PropertyDefinition("ImAddress1");
        public static readonly PropertyDefinition ImAddress2 = new PropertyDefinition("ImAddress2");
        public static readonly PropertyDefinition ImAddress3 = new PropertyDefinition("ImAddress3");
        public static readonly PropertyDefinition ImAddresses = new PropertyDefinition("ImAddresses");
        public static readonly PropertyDefinition Initials = new PropertyDefinition("Initials");
        public static readonly PropertyDefinition JobTitle = new PropertyDefinition("JobTitle");
        public static readonly PropertyDefinition Manager = new PropertyDefinition("Manager");
        public static readonly PropertyDefinition MiddleName = new PropertyDefinition("MiddleName");
        public static readonly PropertyDefinition Mileage = new PropertyDefinition("Mileage");
        public static readonly PropertyDefinition NickName = new PropertyDefinition("NickName");
        public static readonly PropertyDefinition OfficeLocation = new PropertyDefinition("OfficeLocation");
        public static readonly PropertyDefinition PhoneNumbers = new PropertyDefinition("PhoneNumbers");
        public static readonly PropertyDefinition PhysicalAddresses = new PropertyDefinition("PhysicalAddresses");
        public static readonly PropertyDefinition PostalAddressIndex = new PropertyDefinition("PostalAddressIndex");
        public static readonly PropertyDefinition Profession = new PropertyDefinition("Profession");
        public static readonly PropertyDefinition SpouseName = new PropertyDefinition("SpouseName");
        public static readonly PropertyDefinition Surname = new PropertyDefinition("Surname");
        public static readonly PropertyDefinition WeddingAnniversary = new PropertyDefinition("WeddingAnniversary");
    }
}
