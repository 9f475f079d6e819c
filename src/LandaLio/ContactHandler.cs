/*
 * Reads and writes fields of Exchange Web Services contacts by text field name, and also deletes
 * and saves contacts and manages custom named properties kept under one fixed property-set GUID. A
 * caller passes a name such as "Business Address City". Spaces are stripped and the name
 * lower-cased, then a switch maps it to a typed Contact property, an entry in the phone, email, IM
 * or address dictionaries, or an extended MAPI property. GetField can only find extended values
 * that LoadExtendedProperties loaded beforehand. Changes from SetField or the custom-field setters
 * reach the server only when Save runs. Failures that do not throw are recorded in one shared
 * EDError object.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace LandaLio
{
    /// <summary>
    /// Holds no contact of its own: every field method works on the Contact passed in. One instance
    /// can therefore serve many contacts, and the only state those calls share is the service
    /// reference and the error object.
    /// </summary>
    class ContactHandler
    {
        /// <summary>
        /// GUID used with numeric id 34101 for the billing information field. SetField, GetField
        /// and LoadExtendedProperties each build a new Guid from this string on every use, so the
        /// text must stay in valid GUID format or each of those calls throws a FormatException.
        /// </summary>
        private static string PSETID_Common = "{00062008-0000-0000-C000-000000000046}";
        /// <summary>
        /// GUID for the named extended properties built from numeric ids in this class: the
        /// business, home and other address strings, the email type and display-as values, journal,
        /// the user fields and the web page. Each id paired with it in SetField must equal the one
        /// in GetField and LoadExtendedProperties, or a value written under one id is never read
        /// back.
        /// </summary>
        private static string PSETID_Address = "{00062004-0000-0000-C000-000000000046}";
        /// <summary>
        /// GUID under which the three custom-field methods create, set and read properties by
        /// string name rather than numeric id. Changing it would hide every custom field already
        /// written under the old value, since lookups build their definitions from this GUID.
        /// </summary>
        private static string PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        /// <summary>
        /// Exchange connection assigned through ExchService. Only DeleteByID reads it, for its Bind
        /// call, and it stays null until that setter has run, so set it before deleting anything.
        /// </summary>
        private ExchangeService service;
        /// <summary>
        /// Records failures that are reported through return values rather than exceptions:
        /// unsupported or unknown field names, invalid custom-field types and delete errors.
        /// Nothing in this class clears it after a later success, so its message may come from an
        /// earlier call.
        /// </summary>
        private EDError contactError;

        /// <summary>
        /// Initializes a new instance of the ContactHandler class.
        /// </summary>
        public ContactHandler()
        {
            // Creating the error holder here means GetLastError and ErrorObj never dereference
            // null, even when called before any field method has failed.
            contactError = new EDError();
        }

        /// <summary>
        /// Returns whatever text the shared EDError holds. Check it after SetField returns false,
        /// after GetField or GetCustomField returns the "!!ERROR!!" marker, or after DeleteByID
        /// returns false.
        /// </summary>
        public string GetLastError()
        {
            return contactError.GetError();
        }

        /// <summary>
        /// Write-only: there is no getter, so assignment is the only way to hand the handler its
        /// service, and DeleteByID's Bind call is the only reader.
        /// </summary>
        public ExchangeService ExchService
        {   
            set{service = value;}
        }

        /// <summary>
        /// Exposes the same EDError instance that GetLastError reads. Anything a caller changes
        /// through it is seen by later GetLastError calls and by every method of this handler.
        /// </summary>
        public EDError ErrorObj
        {
            get { return contactError; }
        }

        /// <summary>
        /// Gets all extended properties for contact
        /// </summary>
        /// <param name="cntct">Contact to get properties for</param>
        public void LoadExtendedProperties(Contact cntct)
        {
            // Combines first-class contact properties with the extended definitions GetField
            // searches, so one Load call fetches everything GetField can read. Each extended
            // definition must use the same GUID or tag, id and MAPI type as its counterpart in
            // GetField, because GetField finds values by comparing definitions. An entry built
            // with, say, Integer instead of String would never match, and that field would always
            // read as empty.
            PropertySet contact_properties = new PropertySet(BasePropertySet.FirstClassProperties,
                                                       new ExtendedPropertyDefinition(0x3A00, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Common), 34101, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32795, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32842, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A49, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A4A, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32898, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32914, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32930, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32896, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32912, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32928, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A4C, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A4D, MapiPropertyType.Short),
                                                       new ExtendedPropertyDefinition(0x3A07, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32794, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A5E, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x6848, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A2D, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32805, MapiPropertyType.Boolean),
                                                       new ExtendedPropertyDefinition(0x3A0C, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A15, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A10, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32796, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A64, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A47, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(0x3A05, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32847, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32848, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32849, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32850, MapiPropertyType.String),
                                                       new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32811, MapiPropertyType.String),
                                                       ContactSchema.WeddingAnniversary,
                                                       ContactSchema.AssistantName,
                                                       ContactSchema.PhoneNumbers,
                                                       ContactSchema.Birthday,
                                                       ItemSchema.Body,
                                                       ContactSchema.PhysicalAddresses,
                                                       ContactSchema.BusinessHomePage,
                                                       ItemSchema.Categories,
                                                       ContactSchema.Children,
                                                       ContactSchema.CompanyName,
                                                       ContactSchema.EmailAddresses,
                                                       ContactSchema.FileAs,
                                                       ContactSchema.GivenName,
                                                       ContactSchema.DisplayName,
                                                       ContactSchema.ImAddresses,
                                                       ItemSchema.Importance,
                                                       ContactSchema.JobTitle,
                                                       ContactSchema.Surname,
                                                       ContactSchema.OfficeLocation,
                                                       ContactSchema.Manager,
                                                       ContactSchema.MiddleName,
                                                       ContactSchema.Mileage,
                                                       ContactSchema.NickName,
                                                       ContactSchema.Profession,
                                                       ContactSchema.PostalAddressIndex,
                                                       ContactSchema.SpouseName,
                                                       ItemSchema.Subject,
                                                       ContactSchema.Alias,
                                                       ItemSchema.AllowedResponseActions,
                                                       ItemSchema.ArchiveTag,
                                                       ContactSchema.AssistantPhone,
                                                       ItemSchema.Attachments,
                                                       ContactSchema.BusinessAddressCity,
                                                       ContactSchema.BusinessAddressCountryOrRegion,
                                                       ContactSchema.BusinessAddressPostalCode,
                                                       ContactSchema.BusinessAddressState,
                                                       ContactSchema.BusinessAddressStreet,
                                                       ContactSchema.BusinessFax,
                                                       ContactSchema.BusinessPhone,
                                                       ContactSchema.BusinessPhone2,
                                                       ContactSchema.Callback,
                                                       ContactSchema.CarPhone,
                                                       ContactSchema.Companies,
                                                       ContactSchema.CompanyMainPhone,
                                                       ContactSchema.CompleteName,
                                                       ContactSchema.ContactSource,
                                                       ItemSchema.ConversationId,
                                                       ItemSchema.Culture,
                                                       ItemSchema.DateTimeCreated,
                                                       ItemSchema.DateTimeReceived,
                                                       ItemSchema.DateTimeSent,
                                                       ContactSchema.Department,
                                                       ContactSchema.DirectoryId,
                                                       ContactSchema.DirectReports,
                                                       ItemSchema.DisplayCc,
                                                       ContactSchema.DisplayName,
                                                       ItemSchema.DisplayTo,
                                                       ItemSchema.EffectiveRights,
                                                       ContactSchema.EmailAddress1,
                                                       ContactSchema.EmailAddress2,
                                                       ContactSchema.EmailAddress3,
                                                       ItemSchema.EntityExtractionResult,
                                                       ServiceObjectSchema.ExtendedProperties,
                                                       ContactSchema.FileAs,
                                                       ContactSchema.FileAsMapping,
                                                       ItemSchema.Flag,
                                                       ContactSchema.Generation,
                                                       ContactSchema.HasPicture,
                                                       ContactSchema.HomeAddressCity,
                                                       ContactSchema.HomeAddressCountryOrRegion,
                                                       ContactSchema.HomeAddressPostalCode,
                                                       ContactSchema.HomeAddressState,
                                                       ContactSchema.HomeAddressStreet,
                                                       ContactSchema.HomeFax,
                                                       ContactSchema.HomePhone,
                                                       ContactSchema.HomePhone2,
                                                       ItemSchema.IconIndex,
                                                       ItemSchema.Id,
                                                       ContactSchema.ImAddress1,
                                                       ContactSchema.ImAddress2,
                                                       ContactSchema.ImAddress3,
                                                       ContactSchema.Initials,
                                                       ItemSchema.InstanceKey,
                                                       ItemSchema.InternetMessageHeaders);
            // Asks the server for the body as plain text, so GetField's body case returns
            // Body.Text without markup. Without this request the body could come back as HTML.
            contact_properties.RequestedBodyType = BodyType.Text;
            // Load contacts the server with the set built above. The contact must already have
            // been saved or bound, since a new item has no Id to load by. Nothing is caught here,
            // so service errors reach the caller directly.
            cntct.Load(contact_properties);
        }

        /// <summary>
        /// Sets a contact field
        /// </summary>
        /// <param name="cntct">Contact to set the field on</param>
        /// <param name="field">Field to set</param>
        /// <param name="value">Value to set the field to</param>
        /// <returns>True if successful; False otherwise</returns>
        public bool SetField(Contact cntct, string field, string value)
        {
            // Starts true, so every recognised field returns true. Only the unsupported and
            // unknown-name branches turn it false, and an exception leaves the method without
            // returning at all.
            bool success = true;
            try
            {
                PhysicalAddressEntry pae = null;

                // A contact with no Id has never been saved. This flag drives the early exit below
                // and decides how the email cases assign their values.
                bool isExisting = (cntct.Id != null);
                // For a new contact, a null or empty value returns true before the field name is
                // looked at. An unknown name with an empty value on a new contact therefore also
                // returns true and records no error. For a saved contact, empty values go on into
                // the switch, where most cases use them to clear the field.
                if (!isExisting && (value == null || value == "")) return true;      //If the item is new, don't try any setting if we're just setting to ""

                //Normalize and set the field
                string normField = field.Replace(" ", "");
                // Names are matched without spaces and ignoring case, so "Business Address City"
                // and "businessaddresscity" reach the same case. Other punctuation is kept:
                // "Assistant's Name" needs its apostrophe and "E-mail" its hyphen, which is why
                // some cases list both hyphenated and plain spellings.
                switch (normField.ToLower())
                {   //Set the new value on the item
                    // Extended-property cases like this one write only non-empty text. An empty
                    // value on a saved contact leaves the stored property as it was instead of
                    // clearing it, unlike the typed and dictionary cases.
                    case "account":
                        if (value != "")
                        {
                            // The tag and String type here must match the account definition in
                            // GetField and LoadExtendedProperties, since GetField locates the
                            // stored value by comparing definitions.
                            ExtendedPropertyDefinition accountProp = new ExtendedPropertyDefinition(0x3A00, MapiPropertyType.String);
                            cntct.SetExtendedProperty(accountProp, value);
                        }
                        break;
                    case "anniversary":
                        // An empty string clears the anniversary by assigning null. Other text
                        // goes through DateTime.Parse with the current culture, so day and month
                        // order depends on the machine's settings. Unparseable text throws
                        // FormatException, which the catch at the end rethrows.
                        cntct.WeddingAnniversary = (value == "") ? (DateTime?)null : DateTime.Parse(value);
                        break;
                    case "assistant'sname":
                        // Typed string properties like this take the value as given, so on a saved
                        // contact an empty string is assigned as empty text rather than being
                        // skipped.
                        cntct.AssistantName = value;
                        break;
                    case "assistant'sphone":
                        // Phone numbers live in a dictionary keyed by PhoneNumberKey. An empty
                        // value assigns null to clear that slot, and any other text is stored as
                        // is, without any format check. Every phone case below follows this
                        // pattern and differs only in its key.
                        PhoneNumberDictionary pnd = cntct.PhoneNumbers;
                        PhoneNumberKey pnk = PhoneNumberKey.AssistantPhone;
                        pnd[pnk] = (value == "") ? null : value;
                        break;
                    case "billinginformation":
                        if (value != "")
                        {
                            // Uses the PSETID_Common GUID with id 34101, the same definition
                            // LoadExtendedProperties loads and GetField searches for the billing
                            // information field.
                            ExtendedPropertyDefinition billingProp = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 34101, MapiPropertyType.String);
                            cntct.SetExtendedProperty(billingProp, value);
                        }
                        break;
                    case "birthday":
                        // Same rule as the anniversary: empty text clears the birthday, and other
                        // text is parsed with the current culture, with parse failures propagating
                        // to the caller.
                        cntct.Birthday = (value == "") ? (DateTime?)null : DateTime.Parse(value);
                        break;
                    case "body":
                        // The string converts implicitly to a message body. GetField reads it back
                        // through Body.Text, which after LoadExtendedProperties is plain text.
                        cntct.Body = value;
                        break;
                    case "businessaddress":
                        if (value != "")
                        {
                            // Writes the whole business address as one extended string, separate
                            // from the structured Business entry that the city, country, postal
                            // code, state and street cases edit. Nothing here keeps the two in
                            // step.
                            ExtendedPropertyDefinition businessAddressProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32795, MapiPropertyType.String);
                            cntct.SetExtendedProperty(businessAddressProp, value);
                        }
                        break;
                    case "businessaddresscity":
                        // Address parts are edited on the existing Business entry when there is
                        // one, so setting the city keeps a street set earlier. Otherwise a fresh
                        // entry is created. On a contact with no business address, setting
                        // "businessaddresscity" to "Oslo" produces an entry holding only City.
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Business];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        // Empty text becomes null, so the part is cleared rather than stored as an
                        // empty string.
                        pae.City = (value == "") ? null : value;
                        // Storing the entry back under its key is what attaches a newly created
                        // entry to the contact. For an entry that already existed, it stores the
                        // same object again.
                        cntct.PhysicalAddresses[PhysicalAddressKey.Business] = pae;
                        break;
                    case "businessaddresscountry":
                        // Same fetch-or-create pattern as the city case; only CountryOrRegion
                        // changes, and the other parts of an existing entry are kept.
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Business];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.CountryOrRegion = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Business] = pae;
                        break;
                    case "businessaddresspobox":
                        if (value != "")
                        {
                            // The PO box is an extended string under PSETID_Address with id 32842.
                            // The structured address entry has no PO box part, so this value sits
                            // beside it.
                            ExtendedPropertyDefinition businessAddressPOBoxProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32842, MapiPropertyType.String);
                            cntct.SetExtendedProperty(businessAddressPOBoxProp, value);
                        }
                        break;
                    case "businessaddresspostalcode":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Business];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.PostalCode = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Business] = pae;
                        break;
                    case "businessaddressstate":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Business];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.State = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Business] = pae;
                        break;
                    case "businessaddressstreet":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Business];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.Street = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Business] = pae;
                        break;
                    case "businessfax":
                        PhoneNumberDictionary pnd2 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk2 = PhoneNumberKey.BusinessFax;
                        pnd2[pnk2] = (value == "") ? null : value;
                        break;
                    case "businesshomepage":
                        cntct.BusinessHomePage = value;
                        break;
                    case "businessphone":
                        PhoneNumberDictionary pnd3 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk3 = PhoneNumberKey.BusinessPhone;
                        pnd3[pnk3] = (value == "") ? null : value;
                        break;
                    case "businessphone2":
                        PhoneNumberDictionary pnd4 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk4 = PhoneNumberKey.BusinessPhone2;
                        pnd4[pnk4] = (value == "") ? null : value;
                        break;
                    case "callback":
                        PhoneNumberDictionary pnd5 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk5 = PhoneNumberKey.Callback;
                        pnd5[pnk5] = (value == "") ? null : value;
                        break;
                    case "carphone":
                        PhoneNumberDictionary pnd6 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk6 = PhoneNumberKey.CarPhone;
                        pnd6[pnk6] = (value == "") ? null : value;
                        break;
                    case "categories":
                        // Adds one entry per call and skips values already present, so repeating a
                        // value leaves a single copy. Nothing is removed here, and no splitting
                        // happens: a newline-joined string taken from GetField would be added as
                        // one entry.
                        if (cntct.Categories.Contains(value))
                            break;
                        cntct.Categories.Add(value);
                        break;
                    case "children":
                        // Works like categories: one child name is added per call, duplicates are
                        // skipped, and existing names are never removed.
                        if (cntct.Children.Contains(value))
                            break;
                        cntct.Children.Add(value);
                        break;
                    case "company":
                        cntct.CompanyName = value;
                        break;
                    case "companymainphone":
                        PhoneNumberDictionary pnd7 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk7 = PhoneNumberKey.CompanyMainPhone;
                        pnd7[pnk7] = (value == "") ? null : value;
                        break;
                    case "computernetworkname":
                        if (value != "")
                        {
                            // Stored under tag 0x3A49 as a String, matching the computer network
                            // name definition in GetField and LoadExtendedProperties.
                            ExtendedPropertyDefinition computerNetworkNameProp = new ExtendedPropertyDefinition(0x3A49, MapiPropertyType.String);
                            cntct.SetExtendedProperty(computerNetworkNameProp, value);
                        }
                        break;
                    case "customerid":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition customerIDProp = new ExtendedPropertyDefinition(0x3A4A, MapiPropertyType.String);
                            cntct.SetExtendedProperty(customerIDProp, value);
                        }
                        break;
                    case "department":
                        cntct.Department = value;
                        break;
                    case "displayname":
                        cntct.DisplayName = value;
                        break;
                    case "e-mail":
                    case "e-mailaddress":
                    case "email":
                    case "emailaddress":
                        // For a saved contact, the address is wrapped in an EmailAddress object,
                        // and an empty value assigns null to clear slot 1. For a new contact, the
                        // string is assigned directly and empty text skips the assignment. The
                        // early exit above already returns for empty values on new contacts.
                        if (isExisting)
                        {
                            EmailAddressDictionary ead = cntct.EmailAddresses;
                            EmailAddressKey eak = EmailAddressKey.EmailAddress1;
                            EmailAddress em = (value == "") ? null : new EmailAddress(value);
                            ead[eak] = em;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(value)) break;
                            cntct.EmailAddresses[EmailAddressKey.EmailAddress1] = value;
                        }
                        break;
                    case "e-mail2":
                    case "e-mailaddress2":
                    case "email2":
                    case "emailaddress2":
                        // Same two paths as the first address, writing slot 2 of the email
                        // dictionary.
                        if (isExisting)
                        {
                            EmailAddressDictionary ead = cntct.EmailAddresses;
                            EmailAddressKey eak = EmailAddressKey.EmailAddress2;
                            EmailAddress em = (value == "") ? null : new EmailAddress(value);
                            ead[eak] = em;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(value)) break;
                            cntct.EmailAddresses[EmailAddressKey.EmailAddress2] = value;
                        }
                        break;
                    case "e-mail3":
                    case "e-mailaddress3":
                    case "email3":
                    case "emailaddress3":
                        // Same two paths as the first address, writing slot 3 of the email
                        // dictionary.
                        if (isExisting)
                        {
                            EmailAddressDictionary ead = cntct.EmailAddresses;
                            EmailAddressKey eak = EmailAddressKey.EmailAddress3;
                            EmailAddress em = (value == "") ? null : new EmailAddress(value);
                            ead[eak] = em;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(value)) break;
                            cntct.EmailAddresses[EmailAddressKey.EmailAddress3] = value;
                        }
                        break;
                    case "e-mailaddresstype":
                    case "emailaddresstype":
                        if (value != "")
                        {
                                // The three address-type cases differ only in id: 32898, 32914 and
                                // 32930 for slots one to three. The display-as cases below use
                                // 32896, 32912 and 32928 in the same order, and all six ids appear
                                // in LoadExtendedProperties.
                                ExtendedPropertyDefinition emailAddressTypeProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32898, MapiPropertyType.String);
                                cntct.SetExtendedProperty(emailAddressTypeProp, value);
                        }
                        break;
                    case "e-mail2addresstype":
                    case "email2addresstype":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition email2AddressTypeProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32914, MapiPropertyType.String);
                                cntct.SetExtendedProperty(email2AddressTypeProp, value);
                        }
                        break;
                    case "e-mail3addresstype":
                    case "email3addresstype":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition email3AddressTypeProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32930, MapiPropertyType.String);
                                cntct.SetExtendedProperty(email3AddressTypeProp, value);
                        }
                        break;
                    case "e-maildisplayas":
                    case "emaildisplayas":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition emailDisplayAsProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32896, MapiPropertyType.String);
                                cntct.SetExtendedProperty(emailDisplayAsProp, value);
                        }
                        break;
                    case "e-mail2displayas":
                    case "email2displayas":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition email2DisplayAsProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32912, MapiPropertyType.String);
                                cntct.SetExtendedProperty(email2DisplayAsProp, value);
                        }
                        break;
                    case "e-mail3displayas":
                    case "email3displayas":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition email3DisplayAsProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32928, MapiPropertyType.String);
                                cntct.SetExtendedProperty(email3DisplayAsProp, value);
                        }
                        break;
                    case "fileas":
                        cntct.FileAs = value;
                        break;
                    case "firstname":
                        cntct.GivenName = value;
                        break;
                    case "formname":
                        if (value != "")
                        {
                            // This is the same tag and type that the messageclass case writes, so
                            // setting either field replaces the value written by the other.
                            // GetField reads form name from this extended property.
                            ExtendedPropertyDefinition formNameProp = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                            cntct.SetExtendedProperty(formNameProp, value);
                        }
                        break;
                    case "ftpsite":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition ftpSiteProp = new ExtendedPropertyDefinition(0x3A4C, MapiPropertyType.String);
                            cntct.SetExtendedProperty(ftpSiteProp, value);
                        }
                        break;
                    case "fullname":
                        // Full name and display name both write DisplayName, so whichever is set
                        // last wins, and GetField returns the same text for both names.
                        cntct.DisplayName = value;
                        break;
                    case "gender":
                        // Empty text returns without writing. Otherwise the comparison ignores
                        // case: "Male" stores 2, "FEMALE" stores 1, and any other text, such as
                        // "unknown", stores 3. The Short type must match the definition in
                        // GetField, which casts the stored value to short.
                        if (value == "") break;
                        ExtendedPropertyDefinition genderProp = new ExtendedPropertyDefinition(0x3A4D, MapiPropertyType.Short);
                        if (value.ToLower() == "male")
                            cntct.SetExtendedProperty(genderProp, 0x2);
                        else if (value.ToLower() == "female")
                            cntct.SetExtendedProperty(genderProp, 0x1);
                        else
                            cntct.SetExtendedProperty(genderProp, 0x3);
                        break;
                    case "governmentidnumber":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition governmentIDNumberProp = new ExtendedPropertyDefinition(0x3A07, MapiPropertyType.String);
                            cntct.SetExtendedProperty(governmentIDNumberProp, value);
                        }
                        break;
                    case "hobbies":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition hobbiesProp = new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String);
                            cntct.SetExtendedProperty(hobbiesProp, value);
                        }
                        break;
                    case "homeaddress":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition homeAddressProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32794, MapiPropertyType.String);
                            cntct.SetExtendedProperty(homeAddressProp, value);
                        }
                        break;
                    case "homeaddresscity":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Home];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.City = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Home] = pae;
                        break;
                    case "homeaddresscountry":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Home];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.CountryOrRegion = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Home] = pae;
                        break;
                    case "homeaddresspobox":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition homeAddressPOBoxProp = new ExtendedPropertyDefinition(0x3A5E, MapiPropertyType.String);
                            cntct.SetExtendedProperty(homeAddressPOBoxProp, value);
                        }
                        break;
                    case "homeaddresspostalcode":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Home];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.PostalCode = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Home] = pae;
                        break;
                    case "homeaddressstate":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Home];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.State = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Home] = pae;
                        break;
                    case "homeaddressstreet":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Home];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.Street = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Home] = pae;
                        break;
                    case "homefax":
                        PhoneNumberDictionary pnd8 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk8 = PhoneNumberKey.HomeFax;
                        pnd8[pnk8] = (value == "") ? null : value;
                        break;
                    case "homephone":
                        PhoneNumberDictionary pnd9 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk9 = PhoneNumberKey.HomePhone;
                        pnd9[pnk9] = (value == "") ? null : value;
                        break;
                    case "homephone2":
                        PhoneNumberDictionary pnd10 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk10 = PhoneNumberKey.HomePhone2;
                        pnd10[pnk10] = (value == "") ? null : value;
                        break;
                    case "imaddress":
                        ImAddressDictionary imd = cntct.ImAddresses;
                        ImAddressKey imk = ImAddressKey.ImAddress1;
                        imd[imk] = (value == "") ? null : value;
                        break;
                    case "importance":
                        // Compared ignoring case, and single letters are accepted: "H" gives High
                        // and "normal" gives Normal. Any other text, including an empty string on
                        // a saved contact, leaves the current importance unchanged and still
                        // returns true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                cntct.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                cntct.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                cntct.Importance = Importance.Low;
                                break;
                        }
                        break;
                    case "internetfree/busyaddress":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition internetFreeBusyAddressProp = new ExtendedPropertyDefinition(0x6848, MapiPropertyType.String);
                            cntct.SetExtendedProperty(internetFreeBusyAddressProp, value);
                        }
                        break;
                    case "isdn":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition isdnProp = new ExtendedPropertyDefinition(0x3A2D, MapiPropertyType.String);
                            cntct.SetExtendedProperty(isdnProp, value);
                        }
                        break;
                    case "jobtitle":
                        cntct.JobTitle = value;
                        break;
                    case "journal":
                        if (value != "")
                        {
                            // Any value whose upper-case form contains the letter T is stored as
                            // true, and everything else as false. "true" and "t" give true,
                            // "false" and "no" give false, and "yes" gives false because it has no
                            // T.
                            ExtendedPropertyDefinition journalProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32805, MapiPropertyType.Boolean);
                            if (value.ToUpper().Contains("T"))
                                cntct.SetExtendedProperty(journalProp, true);
                            else
                                cntct.SetExtendedProperty(journalProp, false);
                        }
                        break;
                    case "language":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition languageProp = new ExtendedPropertyDefinition(0x3A0C, MapiPropertyType.String);
                            cntct.SetExtendedProperty(languageProp, value);
                        }
                        break;
                    case "lastname":
                        cntct.Surname = value;
                        break;
                    case "location":
                        cntct.OfficeLocation = value;
                        break;
                    case "mailingaddress":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition mailingAddressProp = new ExtendedPropertyDefinition(0x3A15, MapiPropertyType.String);
                            cntct.SetExtendedProperty(mailingAddressProp, value);
                        }
                        break;
                    case "mailingaddresscity":
                    case "mailingaddresscountry":
                    case "mailingaddresspobox":
                    case "mailingaddresspostalcode":
                    case "mailingaddressstate":
                    case "mailingaddressstreet":
                        // These names are recognised but not written: the failure is recorded with
                        // FieldUnsupported, the method returns false, and the contact is left
                        // unchanged.
                        contactError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");     //not yet supported
                        success = false;
                        break;
                    case "markastask":
                        contactError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");      //not yet supported
                        success = false;
                        break;
                    case "manager'sname":
                        cntct.Manager = value;
                        break;
                    case "messageclass":
                        if (value != "")
                        {
                            // Writes the same tag as formname. GetField does not read this
                            // property for messageclass; it returns the item's ItemClass instead,
                            // so writing and reading this name use different sources.
                            ExtendedPropertyDefinition messageClassProp = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                            cntct.SetExtendedProperty(messageClassProp, value);
                        }
                        break;
                    case "middlename":
                        cntct.MiddleName = value;
                        break;
                    case "mileage":
                        cntct.Mileage = value;
                        break;
                    case "mobilephone":
                        PhoneNumberDictionary pnd11 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk11 = PhoneNumberKey.MobilePhone;
                        pnd11[pnk11] = (value == "") ? null : value;
                        break;
                    case "nickname":
                        cntct.NickName = value;
                        break;
                    case "officelocation":
                        // Office location and location both write OfficeLocation, and GetField
                        // returns the same text for both names.
                        cntct.OfficeLocation = value;
                        break;
                    case "organizationalidnumber":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition organizationalIDNumberProp = new ExtendedPropertyDefinition(0x3A10, MapiPropertyType.String);
                            cntct.SetExtendedProperty(organizationalIDNumberProp, value);
                        }
                        break;
                    case "otheraddress":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition otherAddressProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32796, MapiPropertyType.String);
                            cntct.SetExtendedProperty(otherAddressProp, value);
                        }
                        break;
                    case "otheraddresscity":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Other];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.City = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Other] = pae;
                        break;
                    case "otheraddresscountry":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Other];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.CountryOrRegion = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Other] = pae;
                        break;
                    case "otheraddresspobox":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition otherAddressPOBoxProp = new ExtendedPropertyDefinition(0x3A64, MapiPropertyType.String);
                            cntct.SetExtendedProperty(otherAddressPOBoxProp, value);
                        }
                        break;
                    case "otheraddresspostalcode":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Other];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.PostalCode = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Other] = pae;
                        break;
                    case "otheraddressstate":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                        {
                            pae = cntct.PhysicalAddresses[PhysicalAddressKey.Other];
                        }
                        else
                        {
                            pae = new PhysicalAddressEntry();
                        }
                        pae.State = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Other] = pae;
                        break;
                    case "otheraddressstreet":
                        // Same fetch-or-create result as the other address cases, written as a
                        // conditional expression: a missing Other entry yields null and is
                        // replaced by a new entry.
                        pae = cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other) ? cntct.PhysicalAddresses[PhysicalAddressKey.Other] : null;
                        if (pae == null)
                            pae = new PhysicalAddressEntry();

                        pae.Street = (value == "") ? null : value;
                        cntct.PhysicalAddresses[PhysicalAddressKey.Other] = pae;
                        break;
                    case "otherfax":
                        PhoneNumberDictionary pnd12 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk12 = PhoneNumberKey.OtherFax;
                        pnd12[pnk12] = (value == "") ? null : value;
                        break;
                    case "otherphone":
                        PhoneNumberDictionary pnd13 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk13 = PhoneNumberKey.OtherTelephone;
                        pnd13[pnk13] = (value == "") ? null : value;
                        break;
                    case "pager":
                        PhoneNumberDictionary pnd14 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk14 = PhoneNumberKey.Pager;
                        pnd14[pnk14] = (value == "") ? null : value;
                        break;
                    case "personalhomepage":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition personalHomePageProp = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String);
                            cntct.SetExtendedProperty(personalHomePageProp, value);
                        }
                        break;
                    case "primaryphone":
                        PhoneNumberDictionary pnd15 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk15 = PhoneNumberKey.PrimaryPhone;
                        pnd15[pnk15] = (value == "") ? null : value;
                        break;
                    case "profession":
                        cntct.Profession = value;
                        break;
                    case "radiophone":
                        PhoneNumberDictionary pnd16 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk16 = PhoneNumberKey.RadioPhone;
                        pnd16[pnk16] = (value == "") ? null : value;
                        break;
                    case "referredby":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition referredByProp = new ExtendedPropertyDefinition(0x3A47, MapiPropertyType.String);
                            cntct.SetExtendedProperty(referredByProp, value);
                        }
                        break;
                    case "selectedmailingaddress":
                        // Compared ignoring case: "home", "business" and "other" select the
                        // matching index, and any other text, including an empty string on a saved
                        // contact, sets None. These are the same names GetField returns.
                        if (value.ToLower() == "home")
                            cntct.PostalAddressIndex = PhysicalAddressIndex.HomeAddress;
                        else
                            if (value.ToLower() == "business")
                                cntct.PostalAddressIndex = PhysicalAddressIndex.BusinessAddress;
                            else
                                if (value.ToLower() == "other")
                                    cntct.PostalAddressIndex = PhysicalAddressIndex.OtherAddress;
                                else   //none
                                    cntct.PostalAddressIndex = PhysicalAddressIndex.None;
                        break;
                    case "sensitivity":
                        // Unrecognised text, including an empty string on a saved contact, falls
                        // through to Normal. An existing sensitivity is therefore reset rather
                        // than kept, which is the opposite of how importance treats unknown text.
                        switch (value.ToLower())
                        {
                            case "normal":
                                cntct.Sensitivity = Sensitivity.Normal;
                                break;
                            case "personal":
                                cntct.Sensitivity = Sensitivity.Personal;
                                break;
                            case "private":
                                cntct.Sensitivity = Sensitivity.Private;
                                break;
                            case "confidential":
                                cntct.Sensitivity = Sensitivity.Confidential;
                                break;
                            default:    //Normal is default
                                cntct.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                        break;
                    case "spouse":
                        cntct.SpouseName = value;
                        break;
                    case "subject":
                        cntct.Subject = value;
                        break;
                    case "suffix":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition suffixProp = new ExtendedPropertyDefinition(0x3A05, MapiPropertyType.String);
                            cntct.SetExtendedProperty(suffixProp, value);
                        }
                        break;
                    case "tasksubject":
                    case "taskstartdate":
                    case "taskduedate":
                    case "todotaskordinal":     // Task items are not supported
                        // Task-related names are rejected the same way as the mailing-address
                        // parts: FieldUnsupported is recorded and false is returned.
                        contactError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");      //not yet supported
                        success = false;
                        break;
                    case "telex":
                        PhoneNumberDictionary pnd17 = cntct.PhoneNumbers;
                        PhoneNumberKey pnk17 = PhoneNumberKey.Telex;
                        pnd17[pnk17] = (value == "") ? null : value;
                        break;
                    case "title":
                        // Title and job title both write JobTitle, so the last one set wins.
                        cntct.JobTitle = value;
                        break;
                    case "tty/ttdphone":
                        PhoneNumberDictionary pnd18 = cntct.PhoneNumbers;
                        // After spaces are removed, the name must read "tty/ttdphone" exactly; it
                        // maps to the TtyTddPhone key.
                        PhoneNumberKey pnk18 = PhoneNumberKey.TtyTddPhone;
                        pnd18[pnk18] = (value == "") ? null : value;
                        break;
                    case "userfield1":
                        if (value != "")
                        {
                            // The four user fields differ only in id, 32847 to 32850 under
                            // PSETID_Address, and those ids must match GetField and
                            // LoadExtendedProperties.
                            ExtendedPropertyDefinition userField1Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32847, MapiPropertyType.String);
                            cntct.SetExtendedProperty(userField1Prop, value);
                        }
                        break;
                    case "userfield2":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition userField2Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32848, MapiPropertyType.String);
                            cntct.SetExtendedProperty(userField2Prop, value);
                        }
                        break;
                    case "userfield3":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition userField3Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32849, MapiPropertyType.String);
                            cntct.SetExtendedProperty(userField3Prop, value);
                        }
                        break;
                    case "userfield4":
                        if (value != "")
                        {
                            ExtendedPropertyDefinition userField4Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32850, MapiPropertyType.String);
                            cntct.SetExtendedProperty(userField4Prop, value);
                        }
                        break;
                    case "webpage":
                        if (value != "")
                        {
                            // The web page is an extended string with id 32811, stored apart from
                            // both the typed BusinessHomePage property and the personal home page
                            // tag.
                            ExtendedPropertyDefinition webpageProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32811, MapiPropertyType.String);
                            cntct.SetExtendedProperty(webpageProp, value);
                        }
                        break;
                    default:
                        // An unknown name reaches here on a saved contact, or on a new contact
                        // with a non-empty value. It records ObjectNotFound and returns false
                        // without touching the contact.
                        contactError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "SetField");          //field not found
                        success = false;
                        break;
                }               
            }               
            catch (Exception e)
            {
                success = false;
                // The exception is rethrown, so callers receive it instead of false; the false set
                // above is never returned.
                throw e;
            }
            return success;
        }

        /// <summary>
        /// Gets a field from the contact. Used to automate fields
        /// </summary>
        /// <param name="cntct">contact to get the field from</param>
        /// <param name="field">Field to get</param>
        /// <returns>String value of the field. Empty string if it doesn't exist. "!!ERROR!!" if the field isn't recognized</returns>
        public string GetField(Contact cntct, string field)
        {
            // Starts empty, so a field that is absent, unset or not found in the loaded properties
            // reads as an empty string. Only unsupported and unknown names return the "!!ERROR!!"
            // marker.
            string retVal = "";
            try
            {
                string normField = field.Replace(" ", "");	//Remove any whitespace
                // Uses the same space removal and lower-casing as SetField, so any name SetField
                // accepts reaches the case of the same name here.
                switch (normField.ToLower())
                {
                    case "account":
                        // Extended values are found only among properties already loaded on this
                        // object, normally by LoadExtendedProperties. The loop compares each
                        // loaded definition with one rebuilt here and stops at the first match. If
                        // nothing was loaded, the count is zero and the field reads as empty.
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition accProp = new ExtendedPropertyDefinition(0x3A00, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == accProp)
                                {
                                    // A stored null becomes an empty string, and any other value
                                    // is turned into text with ToString.
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "anniversary":
                        if (cntct.WeddingAnniversary != null)
                            retVal = cntct.WeddingAnniversary.ToString();
                        break;
                    case "assistant'sname":
                        retVal = (cntct.AssistantName == null) ? "" : cntct.AssistantName.ToString();
                        break;
                    case "assistant'sphone":
                        // Contains is checked first because reading a missing key would throw
                        // KeyNotFoundException. The catch below would also turn that into an empty
                        // string. A missing number reads as empty either way.
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.AssistantPhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.AssistantPhone];
                        break;
                    case "billinginformation":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition billingProp = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 34101, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == billingProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "birthday":
                        retVal = (cntct.Birthday == null) ? "" : cntct.Birthday.ToString();
                        break;
                    case "body":
                        // Returns the body's text. After LoadExtendedProperties requested plain
                        // text, this contains no markup.
                        retVal = (cntct.Body == null) ? "" : cntct.Body.Text;
                        break;
                    case "businessaddress":
                        {
                            // This case has no count check, unlike its neighbours. The result is
                            // the same, because the loop does not run over an empty collection.
                            ExtendedPropertyDefinition businessAddressProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32795, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == businessAddressProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "businessaddresscity":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Business].City;
                        break;
                    case "businessaddresscountry":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Business].CountryOrRegion;
                        break;
                    case "businessaddresspobox":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition businessAddressPOBoxProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32842, MapiPropertyType.String);
                            // This case alone goes back to the server before searching, loading
                            // first-class properties plus the PO box definition, and only when
                            // some extended property was already loaded. Each call therefore costs
                            // a round trip.
                            cntct.Load(new PropertySet(BasePropertySet.FirstClassProperties, businessAddressPOBoxProp));
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == businessAddressPOBoxProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "businessaddresspostalcode":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Business].PostalCode;
                        break;
                    case "businessaddressstate":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Business].State;
                        break;
                    case "businessaddressstreet":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Business))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Business].Street;
                        break;
                    case "businessfax":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.BusinessFax))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.BusinessFax];
                        break;
                    case "businesshomepage":
                        retVal = (cntct.BusinessHomePage == null) ? "" : cntct.BusinessHomePage;
                        break;
                    case "businessphone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.BusinessPhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.BusinessPhone];
                        break;
                    case "businessphone2":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.BusinessPhone2))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.BusinessPhone2];
                        break;
                    case "callback":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.Callback))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.Callback];
                        break;
                    case "carphone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.CarPhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.CarPhone];
                        break;
                    case "categories":
                        // Entries are joined with a newline between them and no trailing
                        // separator. Categories "Red" and "Blue" give the two names on separate
                        // lines, and an empty list gives an empty string.
                        foreach (string cat in cntct.Categories)
                        {
                            if (retVal == "")
                                retVal = cat;
                            else
                                retVal = retVal + "\n" + cat;
                        }
                        break;
                    case "children":
                        // Children are joined exactly like categories, one name per line.
                        foreach (string child in cntct.Children)
                        {
                            if (retVal == "")
                                retVal = child;
                            else
                                retVal = retVal + "\n" + child;
                        }
                        break;
                    case "company":
                        retVal = (cntct.CompanyName == null) ? "" : cntct.CompanyName;
                        break;
                    case "companymainphone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.CompanyMainPhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.CompanyMainPhone];
                        break;
                    case "computernetworkname":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition compNameProp = new ExtendedPropertyDefinition(0x3A49, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == compNameProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "customerid":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition customerIDProp = new ExtendedPropertyDefinition(0x3A4A, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == customerIDProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "department":
                        retVal = (cntct.Department == null) ? "" : cntct.Department;
                        break;
                    case "displayname":
                        retVal = (cntct.DisplayName == null) ? "" : cntct.DisplayName;
                        break;
                    case "e-mail":
                    case "e-mailaddress":
                    case "email":
                    case "emailaddress":
                        if (cntct.EmailAddresses.Contains(EmailAddressKey.EmailAddress1))
                            retVal = cntct.EmailAddresses[EmailAddressKey.EmailAddress1].Address;
                        break;
                    case "e-mail2":
                    case "e-mailaddress2":
                    case "email2":
                    case "emailaddress2":
                        if (cntct.EmailAddresses.Contains(EmailAddressKey.EmailAddress2))
                            retVal = cntct.EmailAddresses[EmailAddressKey.EmailAddress2].Address;
                        break;
                    case "e-mail3":
                    case "e-mailaddress3":
                    case "email3":
                    case "emailaddress3":
                        if (cntct.EmailAddresses.Contains(EmailAddressKey.EmailAddress3))
                            retVal = cntct.EmailAddresses[EmailAddressKey.EmailAddress3].Address;
                        break;
                    case "e-mailaddresstype":
                    case "emailaddresstype":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            // Searches for the same definition, id 32898 as String, that SetField
                            // writes for the first address type.
                            ExtendedPropertyDefinition emailAddressTypeProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32898, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == emailAddressTypeProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "e-mail2addresstype":
                    case "email2addresstype":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition email2AddressTypeProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32914, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == email2AddressTypeProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "e-mail3addresstype":
                    case "email3addresstype":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition email3AddressTypeProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32930, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == email3AddressTypeProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "e-maildisplayas":
                    case "emaildisplayas":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition emailDisplayAsProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32896, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == emailDisplayAsProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "e-mail2displayas":
                    case "email2displayas":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition email2DisplayAsProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32912, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == email2DisplayAsProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "e-mail3displayas":
                    case "email3displayas":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition email3DisplayAsProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32928, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == email3DisplayAsProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "fileas":
                        retVal = (cntct.FileAs == null) ? "" : cntct.FileAs;
                        break;
                    case "firstname":
                        retVal = (cntct.GivenName == null) ? "" : cntct.GivenName;
                        break;
                    case "formname":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            // Same definition as SetField's formname and messageclass cases. This
                            // reader returns the extended value, while the messageclass reader
                            // returns ItemClass.
                            ExtendedPropertyDefinition formNameProp = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == formNameProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "ftpsite":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition ftpSiteProp = new ExtendedPropertyDefinition(0x3A4C, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == ftpSiteProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "fullname":
                        retVal = (cntct.DisplayName == null) ? "" : cntct.DisplayName;
                        break;
                    case "gender":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition genderProp = new ExtendedPropertyDefinition(0x3A4D, MapiPropertyType.Short);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == genderProp)
                                {
                                    if (exProp.Value == null)
                                    {
                                        retVal = "";
                                        break;
                                    }
                                    // The stored value is cast to short, matching the Short type
                                    // used when writing. 1 reads as Female, 2 as Male, and any
                                    // other number, including the 3 that SetField writes for other
                                    // text, reads as Undefined. A stored null reads as empty.
                                    short genderValue = (short)exProp.Value;
                                    switch (genderValue)
                                    {
                                        case 0x1:
                                            retVal = "Female";
                                            break;
                                        case 0x2:
                                            retVal = "Male";
                                            break;
                                        default:
                                            retVal = "Undefined";
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;
                    case "governmentidnumber":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition govIDProp = new ExtendedPropertyDefinition(0x3A07, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == govIDProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "hobbies":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition hobbiesProp = new ExtendedPropertyDefinition(0x3A43, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == hobbiesProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "homeaddress":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition homeAddressProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32794, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == homeAddressProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "homeaddresscity":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Home].City;
                        break;
                    case "homeaddresscountry":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Home].CountryOrRegion;
                        break;
                    case "homeaddresspobox":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition homeAddressPOBoxProp = new ExtendedPropertyDefinition(0x3A5E, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == homeAddressPOBoxProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "homeaddresspostalcode":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Home].PostalCode;
                        break;
                    case "homeaddressstate":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Home].State;
                        break;
                    case "homeaddressstreet":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Home))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Home].Street;
                        break;
                    case "homefax":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.HomeFax))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.HomeFax];
                        break;
                    case "homephone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.HomePhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.HomePhone];
                        break;
                    case "homephone2":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.HomePhone2))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.HomePhone2];
                        break;
                    case "imaddress":
                        if (cntct.ImAddresses.Contains(ImAddressKey.ImAddress1))
                            retVal = cntct.ImAddresses[ImAddressKey.ImAddress1];
                        break;
                    case "importance":
                        // Only High and Low are named; every other importance reads as Normal.
                        if (cntct.Importance == Importance.High)
                            retVal = "High";
                        else
                            if (cntct.Importance == Importance.Low)
                                retVal = "Low";
                            else
                                retVal = "Normal";
                        break;
                    case "internetfree/busyaddress":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition internetFreeBusyAddressProp = new ExtendedPropertyDefinition(0x6848, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == internetFreeBusyAddressProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "isdn":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition isdnProp = new ExtendedPropertyDefinition(0x3A2D, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == isdnProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "jobtitle":
                        retVal = (cntct.JobTitle == null) ? "" : cntct.JobTitle;
                        break;
                    case "journal":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition journalProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32805, MapiPropertyType.Boolean);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == journalProp)
                                {
                                    // The stored value is cast straight to bool and returned as
                                    // "True" or "False". These are texts SetField maps back to the
                                    // same values, since only "True" contains a T.
                                    if ((bool)exProp.Value)
                                        retVal = "True";
                                    else
                                        retVal = "False";
                                    break;
                                }
                            }
                        }
                        break;
                    case "language":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition languageProp = new ExtendedPropertyDefinition(0x3A0C, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == languageProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "lastname":
                        retVal = (cntct.Surname == null) ? "" : cntct.Surname;
                        break;
                    case "location":
                        retVal = (cntct.OfficeLocation == null) ? "" : cntct.OfficeLocation;
                        break;
                    case "mailingaddress":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition mailingAddressProp = new ExtendedPropertyDefinition(0x3A15, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == mailingAddressProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "mailingaddresscity":
                    case "mailingaddresscountry":
                    case "mailingaddresspobox":
                    case "mailingaddresspostalcode":
                    case "mailingaddressstate":
                    case "mailingaddressstreet":
                        // Recognised but unsupported names record FieldUnsupported and return the
                        // error marker instead of a value.
                        contactError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");     //not yet supported
                        retVal = "!!ERROR!!";
                        break;
                    case "markastask":
                        contactError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");      //not yet supported
                        retVal = "!!ERROR!!";
                        break;
                    case "manager'sname":
                        retVal = (cntct.Manager == null) ? "" : cntct.Manager;
                        break;
                    case "messageclass":
                        // Reads the item class property directly, not the extended definition
                        // SetField writes under this name. The value is returned without the
                        // null-to-empty conversion other cases use.
                        retVal = cntct.ItemClass;
                        break;
                    case "middlename":
                        retVal = (cntct.MiddleName == null) ? "" : cntct.MiddleName;
                        break;
                    case "mileage":
                        retVal = (cntct.Mileage == null) ? "" : cntct.Mileage;
                        break;
                    case "mobilephone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.MobilePhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.MobilePhone];
                        break;
                    case "nickname":
                        retVal = (cntct.NickName == null) ? "" : cntct.NickName;
                        break;
                    case "officelocation":
                        retVal = (cntct.OfficeLocation == null) ? "" : cntct.OfficeLocation;
                        break;
                    case "organizationalidnumber":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition organizationalIDProp = new ExtendedPropertyDefinition(0x3A10, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == organizationalIDProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "otheraddress":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition otherAddressProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32796, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == otherAddressProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "otheraddresscity":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Other].City;
                        break;
                    case "otheraddresscountry":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Other].CountryOrRegion;
                        break;
                    case "otheraddresspobox":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition otherAddressPOBoxProp = new ExtendedPropertyDefinition(0x3A64, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == otherAddressPOBoxProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "otheraddresspostalcode":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Other].PostalCode;
                        break;
                    case "otheraddressstate":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Other].State;
                        break;
                    case "otheraddressstreet":
                        if (cntct.PhysicalAddresses.Contains(PhysicalAddressKey.Other))
                            retVal = cntct.PhysicalAddresses[PhysicalAddressKey.Other].Street;
                        break;
                    case "otherfax":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.OtherFax))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.OtherFax];
                        break;
                    case "otherphone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.OtherTelephone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.OtherTelephone];
                        break;
                    case "pager":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.Pager))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.Pager];
                        break;
                    case "personalhomepage":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition personalHomePageProp = new ExtendedPropertyDefinition(0x3A50, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == personalHomePageProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "primaryphone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.PrimaryPhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.PrimaryPhone];
                        break;
                    case "profession":
                        retVal = (cntct.Profession == null) ? "" : cntct.Profession;
                        break;
                    case "radiophone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.RadioPhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.RadioPhone];
                        break;
                    case "referredby":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition referredByProp = new ExtendedPropertyDefinition(0x3A47, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == referredByProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "selectedmailingaddress":
                        // A null index reads as empty. Home, Business and Other are named, and any
                        // other index reads as None, matching the names SetField accepts.
                        if (cntct.PostalAddressIndex == null)
                            retVal = "";
                        else
                            if (cntct.PostalAddressIndex == PhysicalAddressIndex.HomeAddress)
                                retVal = "Home";
                        else 
                            if (cntct.PostalAddressIndex == PhysicalAddressIndex.BusinessAddress)
                                retVal = "Business";
                        else
                            if (cntct.PostalAddressIndex == PhysicalAddressIndex.OtherAddress)
                                retVal = "Other";
                        else        //none
                            retVal = "None";
                        break;
                    case "sensitivity":
                        // Confidential, Normal, Personal and Private are named. Any other value
                        // falls back to Normal, the same default SetField uses for unknown text.
                        if (cntct.Sensitivity == Sensitivity.Confidential)
                            retVal = "Confidential";
                        else
                            if (cntct.Sensitivity == Sensitivity.Normal)
                                retVal = "Normal";
                            else
                                if (cntct.Sensitivity == Sensitivity.Personal)
                                    retVal = "Personal";
                                else
                                    if (cntct.Sensitivity == Sensitivity.Private)
                                        retVal = "Private";
                                    else
                                        retVal = "Normal";
                            break;
                    case "spouse":
                        retVal = (cntct.SpouseName == null) ? "" : cntct.SpouseName;
                        break;
                    case "subject":
                        retVal = (cntct.Subject == null) ? "" : cntct.Subject;
                        break;
                    case "suffix":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition suffixProp = new ExtendedPropertyDefinition(0x3A05, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == suffixProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "tasksubject":
                    case "taskstartdate":
                    case "taskduedate":
                    case "todotaskordinal":     // Task items are not supported
                        contactError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");      //not yet supported
                        retVal = "!!ERROR!!";
                        break;
                    case "telex":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.Telex))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.Telex];
                        break;
                    case "title":
                        retVal = (cntct.JobTitle == null) ? "" : cntct.JobTitle;
                        break;
                    case "tty/ttdphone":
                        if (cntct.PhoneNumbers.Contains(PhoneNumberKey.TtyTddPhone))
                            retVal = cntct.PhoneNumbers[PhoneNumberKey.TtyTddPhone];
                        break;
                    case "userfield1":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition userField1Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32847, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == userField1Prop)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "userfield2":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition userField2Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32848, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == userField2Prop)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "userfield3":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition userField3Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32849, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == userField3Prop)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "userfield4":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition userField4Prop = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32850, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == userField4Prop)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "webpage":
                        if (cntct.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition webpageProp = new ExtendedPropertyDefinition(new Guid(PSETID_Address), 32811, MapiPropertyType.String);
                            foreach (ExtendedProperty exProp in cntct.ExtendedProperties)
                            {
                                if (exProp.PropertyDefinition == webpageProp)
                                {
                                    retVal = (exProp.Value == null) ? "" : exProp.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    default:
                        // Unknown names record ObjectNotFound, as SetField does though with a
                        // different message, and return the "!!ERROR!!" marker.
                        contactError.SetError("Invalid field name specified", (int)ReturnCode.ObjectNotFound, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException )
            {
                // A missing dictionary key reads as an empty string instead of failing the call.
                retVal = "";
            }
            catch (PropertyException)
            {
                // PropertyException covers properties the library reports as unavailable on this
                // object, such as one that was never loaded. The field then reads as empty.
                retVal = "";
            }
            catch (Exception e)
            {
                // Any other exception is rethrown to the caller unchanged in type.
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Deletes a contact by its ID.
        /// </summary>
        /// <param name="recID">EWS UniqueId to find the contact by</param>
        /// <param name="deleteMode">Mode to use when deleting the contact (HardDelete, MoveToDeletedItems, or SoftDelete)</param>
        /// <returns>True, if successfully deleted or not found. False if there was an error</returns>
        public bool DeleteByID(string recID, DeleteMode deleteMode)
        {
            bool retVal = false;
            try
            {
                // Bind fetches the contact from the server through the stored service, so
                // ExchService must have been set first. An id that matches no item raises a
                // ServiceResponseException, which the catch below handles.
                Contact cnt = Microsoft.Exchange.WebServices.Data.Contact.Bind(service, new ItemId(recID));
                // A null result is treated as already deleted and reported as success.
                if (cnt == null) return true;       //return true if no item found

                // The delete is sent to the server at once; the mode passed in decides whether the
                // item is removed outright or moved.
                cnt.Delete(deleteMode);
                retVal = true;
            }
            catch (System.Exception e)
            {
                // An item-not-found response counts as success, so deleting the same id twice
                // returns true both times. For any other exception type the as-cast yields null,
                // the comparison is false, and the error path below runs.
                if ((e as ServiceResponseException)?.ErrorCode == ServiceError.ErrorItemNotFound) return true;
                // Every other failure is recorded with cse_OtherError and returned as false rather
                // than thrown.
                contactError.SetError("Error deleting contact: " + e.Message, (int)ReturnCode.cse_OtherError, "DeleteByID");
                return false;
            }
            return retVal;
        }

        /// <summary>
        /// Saves an Item.
        /// </summary>
        /// <param name="cntct">The contact to save.</param>
        /// <param name="optParam"></param>
        /// <returns>Returns the UniqueId of the newly saved item if successful; Empty string otherwise. Test with string.empty</returns>
        public string Save(Microsoft.Exchange.WebServices.Data.Contact cntct, string optParam)
        {
            string retVal = "";
            try
            {
                 // A contact with an Id is updated and overwrites any conflicting changes made on
                 // the server since it was loaded. A contact without one is created by Save in the
                 // default folder for its item type, which gives it an Id.
                 if (cntct.Id != null)                     // Existing Contact, just save it
                    cntct.Update(ConflictResolutionMode.AlwaysOverwrite);
                else
                    cntct.Save();         //Save a new object
             
                // Returns the server-assigned UniqueId; for an existing contact, this is the id it
                // already had.
                retVal = cntct.Id.UniqueId;       //Return the new ID
            }
            catch (System.Exception e)
            {
                // Errors are rethrown, so a failed save raises an exception rather than returning
                // the empty string.
                throw e;
            }

            return retVal;
        }

        //############ Custom Field Handling ########################

        public bool CreateCustomField(Contact cntct, string field, string type)
        {
            // Becomes true only when a definition was built, which means the type name was
            // recognised.
            bool retVal = false;
            try
            {
                ExtendedPropertyDefinition propDef = null;

                // Type names are matched ignoring case. Each type creates the property with a
                // neutral starting value: zero for currency, duration, number and percent, false
                // for yes/no, and an empty string for text, keywords and the date types. Dates and
                // times are kept as strings, not as MAPI date values.
                switch (type.ToLower())
                {
                    case "currency":
                        // A custom property is identified by the PSETID_Custom GUID plus the field
                        // name and MAPI type. SetCustomField and GetCustomField must therefore be
                        // given a type that maps to the same MAPI type, or they address a
                        // different definition.
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        cntct.SetExtendedProperty(propDef, 0M);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        cntct.SetExtendedProperty(propDef, "");
                        break;
                    case "duration":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        cntct.SetExtendedProperty(propDef, 0);
                        break;
                    case "keywords":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        cntct.SetExtendedProperty(propDef, "");
                        break;
                    case "number":
                    case "integer":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        cntct.SetExtendedProperty(propDef, 0);
                        break;
                    case "percent":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        cntct.SetExtendedProperty(propDef, 0D);
                        break;
                    case "text":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        cntct.SetExtendedProperty(propDef, "");
                        break;
                    case "yesno":
                    case "boolean":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        cntct.SetExtendedProperty(propDef, false);
                        break;
                    default:
                        // An unknown type records InvalidParameter and returns false, leaving the
                        // contact unchanged.
                        contactError.SetError("Invalid field type specified", (int)ReturnCode.InvalidParameter, "CreateCustomField");
                        break;
                }

                if (propDef != null)
                    retVal = true;
            }
            catch (System.Exception)
            {
                retVal = false;
                // The exception is rethrown with its original stack, so the false set first is
                // never returned.
                throw;
            }
            return retVal;
        }

        public bool SetCustomField(Contact cntct, string field, string value, string type)
        {
            bool retVal = false;
            try
            {
                ExtendedPropertyDefinition propDef = null;

                // Uses the same type-to-MAPI mapping as CreateCustomField, so a field must be set
                // with a type name that maps to the same MAPI type it was created with.
                switch (type.ToLower())
                {
                    case "currency":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        // Convert.ToDecimal parses with the current culture. Under en-US, "1,5"
                        // reads the comma as a group separator and gives 15. Text it cannot parse
                        // throws FormatException, which is rethrown.
                        cntct.SetExtendedProperty(propDef, Convert.ToDecimal(value));
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        // Dates and times are stored as the text given, with no parsing or
                        // validation.
                        cntct.SetExtendedProperty(propDef, value);
                        break;
                    case "duration":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        // Convert.ToInt32 rejects fractions such as "2.5" with FormatException,
                        // and values outside the 32-bit range with OverflowException. Both
                        // propagate.
                        cntct.SetExtendedProperty(propDef, Convert.ToInt32(value));
                        break;
                    case "keywords":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        cntct.SetExtendedProperty(propDef, value);
                        break;
                    case "number":
                    case "integer":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        cntct.SetExtendedProperty(propDef, Convert.ToInt32(value));
                        break;
                    case "percent":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        // Stored as given, so "50" becomes 50.0, not 0.5. Parsing follows the
                        // current culture's decimal separator.
                        cntct.SetExtendedProperty(propDef, Convert.ToDouble(value));
                        break;
                    case "text":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        cntct.SetExtendedProperty(propDef, value);
                        break;
                    case "yesno":
                    case "boolean":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        // Convert.ToBoolean accepts only "True" or "False", in any case and with
                        // surrounding spaces. Text such as "yes" or "1" throws FormatException.
                        cntct.SetExtendedProperty(propDef, Convert.ToBoolean(value));
                        break;
                    default:
                        // An unknown type records InvalidParameter, leaves the contact unchanged
                        // and returns false.
                        contactError.SetError("Invalid field type specified", (int)ReturnCode.InvalidParameter, "SetCustomField");
                        break;
                }

                if (propDef != null)
                    retVal = true;
            }
            catch (System.Exception)
            {
                retVal = false;
                throw;
            }
            return retVal;
        }

        public string GetCustomField(Contact cntct, string field, string type)
        {
            // Starts as the error marker, but each path that completes replaces it: a match sets
            // the stored value, and no match sets an empty string.
            string response = "!!ERROR!!";
            try
            {
                bool found = false;
                MapiPropertyType mapiType;
                // Unlike the create and set methods, an unknown type is not an error here; it
                // falls back to a String definition.
                switch (type.ToLower())
                {
                    case "currency":
                        mapiType = MapiPropertyType.Currency;
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        mapiType = MapiPropertyType.String;
                        break;
                    case "duration":
                        mapiType = MapiPropertyType.Integer;
                        break;
                    case "keywords":
                        mapiType = MapiPropertyType.String;
                        break;
                    case "number":
                    case "integer":
                        mapiType = MapiPropertyType.Integer;
                        break;
                    case "percent":
                        mapiType = MapiPropertyType.Double;
                        break;
                    case "text":
                        mapiType = MapiPropertyType.String;
                        break;
                    case "yesno":
                    case "boolean":
                        mapiType = MapiPropertyType.Boolean;
                        break;
                    default:
                        mapiType = MapiPropertyType.String;
                        break;
                }
                // The definition must match the one used when writing, including the MAPI type.
                // Otherwise the server holds no value for this definition.
                ExtendedPropertyDefinition propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, mapiType);
                // Loads from the server with this definition added, so it works without
                // LoadExtendedProperties but costs a round trip on each call.
                cntct.Load(new PropertySet(propDef));
                // Scans every loaded extended property and matches names ignoring case. Properties
                // defined by numeric id have no name and are skipped by the null check. If several
                // match, the last one read wins.
                foreach (ExtendedProperty prop in cntct.ExtendedProperties)
                {
                    string name = prop.PropertyDefinition.Name;
                    if (name != null)
                    {
                        if (name.ToLower() == field.ToLower())
                        {
                            // Convert.ToString gives an empty string for a null value and formats
                            // numbers with the current culture, so a currency of 1.5 may come back
                            // as "1,5".
                            response = Convert.ToString(prop.Value);
                            found = true;
                        }
                    }
                }
                // No match gives an empty string, so callers cannot tell an absent field from one
                // holding empty text.
                if (!found)
                    response = "";
            }
            catch (System.Exception e)
            {
                response = "!!ERROR!!";
                // The exception is rethrown, so the error marker set just above is never returned.
                throw e;
            }
            return response;
        }
    }
}
