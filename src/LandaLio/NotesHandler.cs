/*
 * Reads and writes the fields of Exchange sticky-note items, held as EmailMessage objects through
 * the EWS Managed API, and also creates defaults for, saves and deletes them. Callers pass a field
 * name, which SetField and GetField match case-insensitively to a built-in item property or to an
 * integer named property in the note property set. Custom fields are named properties in a second
 * property set, keyed by the field's own name. Problems the code detects itself, such as an
 * unknown field name or custom type, are recorded in the shared error object and reported through
 * a false or sentinel return value. Library and conversion exceptions propagate to the caller.
 * LoadExtendedProps is the method here that requests the note's colour, size and position from the
 * server, and DeleteByID needs ExchService to be set first.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace LandaLio
{
    class NotesHandler
    {
        /// <summary>
        /// Text form of the property set GUID for the note's colour, size and position properties.
        /// It is parsed into a Guid at each use, and LoadExtendedProps and SetDefaultNoteProperties
        /// repeat the same literal locally, so all copies must stay identical or reads and writes
        /// will address different properties.
        /// </summary>
        private static String PSETID_Note = "{0006200E-0000-0000-C000-000000000046}";
        /// <summary>
        /// Property set for every custom field made by CreateCustomField, SetCustomField and
        /// GetCustomField. A custom field is identified by this GUID, its name and its MAPI type.
        /// </summary>
        private static String PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        /// <summary>
        /// Only DeleteByID uses this, to bind by id. It starts null and can only be assigned
        /// through the write-only ExchService property.
        /// </summary>
        private ExchangeService service;
        /// <summary>
        /// One error record shared by all methods: each detected failure overwrites it, and both
        /// GetLastError and ErrorObj read it back.
        /// </summary>
        private EDError noteError;

        public NotesHandler()
        {
            // Created once per handler, so ErrorObj always returns the same instance for the
            // handler's lifetime.
            noteError = new EDError();
        }

        /// <summary>
        /// Returns the details of the last error.
        /// </summary>
        /// <returns></returns>
        public String GetLastError()
        {
            // Returns whatever the most recent SetError call stored; successful calls do not clear
            // it, so check it only after a false or sentinel return.
            return noteError.GetError();
        }

        /// <summary>
        /// Write-only, so the connection cannot be read back from the handler. It must be assigned
        /// before DeleteByID binds items.
        /// </summary>
        public ExchangeService ExchService
        {
            set { service = value; }
        }

        /// <summary>
        /// Exposes the same object that GetLastError reads, so callers can inspect it directly.
        /// </summary>
        public EDError ErrorObj
        {
            get { return noteError; }
        }

        /// <summary>
        /// Sets a specific field on an Note in the database.
        /// </summary>
        /// <param name="note">Note to set the field on</param>
        /// <param name="field">Field name</param>
        /// <param name="value">Value to apply</param>
        /// <returns>True for success, false for failure.</returns>
        public Boolean SetField(EmailMessage note, String field, String value)
        {
            // Stays true unless a read-only or unknown field is named. Known field names with
            // unmatched values, such as an unrecognised importance, still return true.
            Boolean retVal = true;

            try
            {
                // The field name is lowercased, so "Subject" and "SUBJECT" pick the same case. The
                // value is compared case-insensitively only inside the importance, colour and body
                // format branches.
                switch (field.ToLower())
                {
                    case "body":
                        // The string is assigned to Body first and the type is set afterwards, so
                        // a plain "body" write always ends up as Text even if the note was HTML
                        // before.
                        note.Body = value;
                        note.Body.BodyType = BodyType.Text;
                        break;
                    case "body format":
                        // "html" and "rich text" both select HTML; any other value, including
                        // "plain text", selects Text. The body object is the one already on the
                        // note, so this changes only the format, not the content.
                        if (value.ToLower() == "html" || value.ToLower() == "rich text")
                            note.Body.BodyType = BodyType.HTML;
                        else
                            note.Body.BodyType = BodyType.Text;
                        break;
                    case "categories":
                        // Appends rather than replaces, so each call adds one category; repeated
                        // calls with the same value are passed to the collection unchanged.
                        note.Categories.Add(value);
                        break;
                    case "created":
                        // Creation time is server-assigned, so the request is refused with a
                        // FieldROnly code and false instead of touching the item.
                        noteError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        retVal = false;
                        break;
                    case "form name":
                        // Built from the numeric tag and string type, so GetField's "form name"
                        // branch must build an identical definition to find this value again.
                        ExtendedPropertyDefinition PidTagMessageClass = new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                        note.SetExtendedProperty(PidTagMessageClass, value);
                        break;
                    case "html body":
                        note.Body = value;
                        note.Body.BodyType = BodyType.HTML;
                        break;
                    case "importance":
                        // Accepts full words or their first letter, for example "H" or "high". Any
                        // other value leaves importance unchanged and the method still returns
                        // true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                note.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                note.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                note.Importance = Importance.Low;
                                break;
                        }
                        break;
                    case "message class":
                        // Writes the item class directly; SetDefaultNoteProperties uses the same
                        // property to mark a new item as a sticky note.
                        note.ItemClass = value;
                        break;
                    case "modify":
                        // Last-modified time is read-only here, in the same way as "created".
                        noteError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        retVal = false;
                        break;
                    case "subject":
                        note.Subject = value;
                        break;
                    case "color":
                    case "colour":
                        // Named colours map to 0 through 4. Anything else must be an integer
                        // string: "3" gives 3, the same as "yellow", while "red" is not in the
                        // list and makes Convert.ToInt32 throw a FormatException, which propagates
                        // to the caller.
                        int clrVal = 0;

                        switch (value.ToLower())
                        {
                            case "blue":
                                clrVal = 0;
                                break;
                            case "green":
                                clrVal = 1;
                                break;
                            case "pink":
                                clrVal = 2;
                                break;
                            case "yellow":
                                clrVal = 3;
                                break;
                            case "white":
                                clrVal = 4;
                                break;
                            default:
                                clrVal = Convert.ToInt32(value);
                                break;
                        }

                        // Stored as an integer named property in the note set; GetField reads it
                        // back as the number, not the colour name, so setting "pink" reads back as
                        // "2".
                        ExtendedPropertyDefinition PidLidNoteColor = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b00, MapiPropertyType.Integer);
                        note.SetExtendedProperty(PidLidNoteColor, clrVal);
                        break;
                    case "width":
                        ExtendedPropertyDefinition PidLidNoteWidth = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b02, MapiPropertyType.Integer);
                        // Width, height, left and top all take integer strings. Non-numeric text
                        // throws FormatException, and null becomes 0 through Convert.ToInt32.
                        note.SetExtendedProperty(PidLidNoteWidth, Convert.ToInt32(value));
                        break;
                    case "height":
                        ExtendedPropertyDefinition PidLidNoteHeight = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b03, MapiPropertyType.Integer);
                        note.SetExtendedProperty(PidLidNoteHeight, Convert.ToInt32(value));
                        break;
                    case "left":
                        ExtendedPropertyDefinition PidLidNoteX = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b04, MapiPropertyType.Integer);
                        note.SetExtendedProperty(PidLidNoteX, Convert.ToInt32(value));
                        break;
                    case "top":
                        ExtendedPropertyDefinition PidLidNoteY = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b05, MapiPropertyType.Integer);
                        note.SetExtendedProperty(PidLidNoteY, Convert.ToInt32(value));
                        break;
                    default:
                        // An unknown field name is reported through the error object and a false
                        // return, not an exception.
                        noteError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "SetField");
                        retVal = false;
                        break;
                }
            }
            catch (Exception e)
            {
                // Setting false here has no effect on callers, because the exception is rethrown
                // and no value is returned.
                retVal = false;
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Retrieves a specific field from an Note
        /// </summary>
        /// <param name="note">Note item to retrieve the field from</param>
        /// <param name="field">Field name</param>
        /// <returns>Requested field</returns>
        public String GetField(EmailMessage note, String field)
        {
            // Empty string is the result for fields that exist but are unset, or that cannot be
            // read; the unknown-field case alone returns the "!!ERROR!!" sentinel.
            String retVal = "";

            try
            {
                // TryGetProperty lets the body and subject branches avoid an exception when the
                // property was not loaded. In that case hadProperty is false and retVal stays
                // empty.
                MessageBody bodyTest = null;
                Boolean hadProperty = false;

                switch (field.ToLower())
                {
                    case "body":
                        hadProperty = note.TryGetProperty(ItemSchema.Body, out bodyTest);
                        if (hadProperty)
                        {
                            // A loaded but null body reads as empty. Otherwise the text is taken
                            // from note.Body, in whatever format the note was loaded with;
                            // LoadExtendedProps requests Text.
                            if (bodyTest == null)
                                retVal = "";
                            else
                                retVal = note.Body.Text;
                        }
                        break;
                    case "body format":
                        hadProperty = note.TryGetProperty(ItemSchema.Body, out bodyTest);
                        if (hadProperty)
                        {
                            if (bodyTest == null)
                                retVal = "";
                            else
                            {
                                // Maps the library enum to the same words SetField's "body format"
                                // accepts, except that Text comes back as "Plain Text" and any
                                // other value as "Unspecified".
                                BodyType bType = bodyTest.BodyType;
                                if (bType == BodyType.HTML)
                                    retVal = "HTML";
                                else if (bType == BodyType.Text)
                                    retVal = "Plain Text";
                                else
                                    retVal = "Unspecified";
                            }
                        }
                        break;
                    case "categories":
                        // Joins categories with newlines: ["Work", "Home"] gives "Work\nHome", and
                        // a note with no categories gives "".
                        foreach (String cat in note.Categories)
                        {
                            if (retVal == "")
                                retVal = cat;
                            else
                                retVal += "\n" + cat;
                        }
                        break;
                    case "created":
                        DateTime localTest = note.DateTimeCreated;
                        // Converted with Convert.ToString, so the text uses the current culture's
                        // date format. The earlier read into a local means an unloaded property
                        // throws before conversion, and the catch blocks below turn that into "".
                        retVal = Convert.ToString(note.DateTimeCreated);
                        break;
                    case "form name":
                        // Scans the note's loaded extended properties for one equal to a
                        // definition built the same way SetField builds it. If none matches, or
                        // none are loaded, the result is "".
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition PidTagMessageClass = new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                            foreach (ExtendedProperty exTest in note.ExtendedProperties)
                            {
                                if (exTest.PropertyDefinition == PidTagMessageClass)
                                {
                                    retVal = exTest.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "html body":
                        // Returns the body only when it is currently HTML; a plain-text body gives
                        // "" here.
                        if (note.Body.BodyType == BodyType.HTML)
                            retVal = note.Body.Text;
                        break;
                    case "message class":
                        retVal = note.ItemClass;
                        break;
                    case "modify":
                        DateTime localTest2 = note.LastModifiedTime;
                        retVal = Convert.ToString(note.LastModifiedTime);
                        break;
                    case "rtf body":
                        // Despite the field name, this returns the body only when its type is
                        // Text, mirroring the "html body" branch.
                        if (note.Body.BodyType == BodyType.Text)
                            retVal = note.Body.Text;
                        break;
                    case "subject":
                        String testVal = "";
                        // Missing or unloaded subject leaves testVal as set by TryGetProperty
                        // rather than throwing.
                        hadProperty = note.TryGetProperty(ItemSchema.Subject, out testVal);
                        retVal = testVal;
                        break;
                    case "color":
                    case "colour":
                        // Returns the stored integer as text, for example "1", not a colour name.
                        // Until the property is loaded or set on this object, the loop finds
                        // nothing and the result is "".
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition PidLidNoteColor = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b00, MapiPropertyType.Integer);
                            foreach (ExtendedProperty exTest in note.ExtendedProperties)
                            {
                                if (exTest.PropertyDefinition == PidLidNoteColor)
                                {
                                    retVal = exTest.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "width":
                        // Width, height, left and top follow the same lookup as colour, each
                        // matching its own property id in the note set.
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition PidLidNoteWidth = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b02, MapiPropertyType.Integer);
                            foreach (ExtendedProperty exTest in note.ExtendedProperties)
                            {
                                if (exTest.PropertyDefinition == PidLidNoteWidth)
                                {
                                    retVal = exTest.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "height":
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition PidLidNoteHeight = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b03, MapiPropertyType.Integer);
                            foreach (ExtendedProperty exTest in note.ExtendedProperties)
                            {
                                if (exTest.PropertyDefinition == PidLidNoteHeight)
                                {
                                    retVal = exTest.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "left":
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition PidLidNoteX = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b04, MapiPropertyType.Integer);
                            foreach (ExtendedProperty exTest in note.ExtendedProperties)
                            {
                                if (exTest.PropertyDefinition == PidLidNoteX)
                                {
                                    retVal = exTest.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "top":
                        if (note.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition PidLidNoteY = new ExtendedPropertyDefinition(new Guid(PSETID_Note), 0x8b05, MapiPropertyType.Integer);
                            foreach (ExtendedProperty exTest in note.ExtendedProperties)
                            {
                                if (exTest.PropertyDefinition == PidLidNoteY)
                                {
                                    retVal = exTest.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    default:
                        // An unknown field name records ObjectNotFound and returns the "!!ERROR!!"
                        // sentinel, so callers can tell it apart from an empty value.
                        noteError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "SetField");
                        retVal = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)
            {
                // Missing-key and property errors while reading a field are treated as an empty
                // value rather than a failure; any other exception is rethrown.
                retVal = "";
            }
            catch (Microsoft.Exchange.WebServices.Data.PropertyException)
            {
                retVal = "";
            }
            catch (Exception e)
            {
                throw e;
            }
            
            return retVal;
        }

        /// <summary>
        /// Loads note properties that are not pre-cached by the library.
        /// </summary>
        /// <param name="note"></param>
        public void LoadExtendedProps(EmailMessage note)
        {
            // Starts from the first-class properties and adds the five note named properties,
            // because a plain property load does not include extended properties. GetField's
            // colour, width, height, left and top branches find values only after such a load.
            PropertySet propSet = new PropertySet(BasePropertySet.FirstClassProperties);

            // Local Guid with the same text as the class field PSETID_Note; it hides that field
            // inside this method.
            Guid PSETID_Note = new Guid("{0006200E-0000-0000-C000-000000000046}");
            ExtendedPropertyDefinition PidLidNoteColor = new ExtendedPropertyDefinition(PSETID_Note, 0x8B00, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteWidth = new ExtendedPropertyDefinition(PSETID_Note, 0x8B02, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteHeight = new ExtendedPropertyDefinition(PSETID_Note, 0x8B03, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteX = new ExtendedPropertyDefinition(PSETID_Note, 0x8B04, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteY = new ExtendedPropertyDefinition(PSETID_Note, 0x8B05, MapiPropertyType.Integer);

            propSet.Add(PidLidNoteColor);
            propSet.Add(PidLidNoteWidth);
            propSet.Add(PidLidNoteHeight);
            propSet.Add(PidLidNoteX);
            propSet.Add(PidLidNoteY);

            // Asks the server for the body as plain text, so after this load GetField's "body
            // format" reports "Plain Text" and "html body" returns "" even for an HTML note.
            propSet.RequestedBodyType = BodyType.Text;
            // Load fetches from the server, so the note must already have been saved or bound and
            // carry an id.
            note.Load(propSet);
        }

        /// <summary>
        /// Sets a new item's default properties
        /// </summary>
        /// <param name="note">Note item to apply default properties to</param>
        public void SetDefaultNoteProperties(EmailMessage note)
        {
            Guid PSETID_Note = new Guid("{0006200E-0000-0000-C000-000000000046}");
            ExtendedPropertyDefinition PidLidNoteColor = new ExtendedPropertyDefinition(PSETID_Note, 0x8B00, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteWidth = new ExtendedPropertyDefinition(PSETID_Note, 0x8B02, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteHeight = new ExtendedPropertyDefinition(PSETID_Note, 0x8B03, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteX = new ExtendedPropertyDefinition(PSETID_Note, 0x8B04, MapiPropertyType.Integer);
            ExtendedPropertyDefinition PidLidNoteY = new ExtendedPropertyDefinition(PSETID_Note, 0x8B05, MapiPropertyType.Integer);

            // Gives a new item the sticky-note class and default geometry. Colour 1 is "green" in
            // SetField's mapping, the box is 200 by 166, and it sits at left 200, top 200. Nothing
            // is sent to the server until Save is called.
            note.ItemClass = "IPM.StickyNote";
            note.SetExtendedProperty(PidLidNoteColor, 1);
            note.SetExtendedProperty(PidLidNoteWidth, 200);
            note.SetExtendedProperty(PidLidNoteHeight, 166);
            note.SetExtendedProperty(PidLidNoteX, 200);
            note.SetExtendedProperty(PidLidNoteY, 200);
        }

        /// <summary>
        /// Deletes a note based on its recID field.
        /// </summary>
        /// <param name="recID">ID of the Note in the database</param>
        /// <param name="deleteMode">Deletion mode (hard/soft)</param>
        /// <returns>True for success, false for failure</returns>
        public Boolean DeleteByID(String recID, DeleteMode deleteMode)
        {
            // Becomes true once the delete succeeds; the early returns below also report true when
            // there was nothing to delete.
            Boolean retVal = false;

            try
            {
                // Binds by id through the service set with ExchService, so that property must be
                // assigned first.
                EmailMessage note = Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(service, new ItemId(recID));
                if (note == null) return true;

                note.Delete(deleteMode);
                retVal = true;
            }
            catch (Exception e)
            {
                // An item that no longer exists counts as deleted, so deleting the same id twice
                // returns true both times. Every other failure, including other service errors, is
                // rethrown.
                if ((e as ServiceResponseException)?.ErrorCode == ServiceError.ErrorItemNotFound) return true;
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Saves an Note object to the Database. Use this method for all newly created objects.
        /// </summary>
        /// <param name="note">Note to save.</param>
        /// <param name="optParam">Optional parameter. Unused here</param>
        /// <returns>Success returns the record ID of the Note object on the Database. 
        /// Failure returns an empty string.</returns>
        public String Save(EmailMessage note, String optParam, FolderId whereToSave)
        {
            String retVal = "";

            try
            {
                // An item that already has an id is updated in place, overwriting server-side
                // changes. A new item is created in whereToSave, and the folder argument is
                // ignored for existing items.
                if (note.Id != null) note.Update(ConflictResolutionMode.AlwaysOverwrite);
                else note.Save(whereToSave);

                // Either branch leaves the note with an id, so this returns the server's unique id
                // for both new and existing items.
                retVal = note.Id.UniqueId;
            }
            catch (Exception e)
            {
                throw e;
            }

            return retVal;
        }

        /// <summary>
        /// Creates a custom field on a note
        /// </summary>
        /// <param name="note">note object to create the field on</param>
        /// <param name="field">Name of the field to create</param>
        /// <param name="type">Type of field to create</param>
        /// <returns>True for success, false for failure. Use the GetLastError method for error details.</returns>
        public Boolean CreateCustomField(EmailMessage note, String field, String type)
        {
            Boolean retVal = false;
            try
            {
                // Stays null for an unrecognised type, which is how the method ends with false and
                // no change to the note.
                ExtendedPropertyDefinition value = null;

                switch (type.ToLower())
                {
                    case "currency":
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        // Date and time types are stored as strings, so SetCustomField keeps
                        // whatever text it is given without parsing it.
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "duration":
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "keywords":
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "number":
                    case "integer":
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "percent":
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;
                    case "text":
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "yesno":
                    case "boolean":
                        value = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;
                    default:
                        // Records InvalidParameter and returns false without throwing, unlike
                        // SetCustomField conversion failures, which throw.
                        noteError.SetError("Invalid Custom Field type specified", (int)ReturnCode.InvalidParameter, "CreateCustomField");
                        break;
                }

                if (value != null)
                {
                    // Attaches the property with a null value, so the field exists under its name
                    // and type before any value is given.
                    note.SetExtendedProperty(value, null);
                    retVal = true;
                }
            }
            catch (Exception e)
            {
                retVal = false;
                throw e;
            }
            return retVal;
        }


        /// <summary>
        /// Sets a value to a custom field on a note
        /// </summary>
        /// <param name="note">note object to set the field on</param>
        /// <param name="field">Name of the field to set</param>
        /// <param name="value">value of the field to set</param>
        /// <param name="type">Type of the field</param>
        /// <returns>True for success, false for failure. Use the GetLastError method for error details.</returns>
        public Boolean SetCustomField(EmailMessage note, String field, String value, String type)
        {
            Boolean retVal = false;
            try
            {
                ExtendedPropertyDefinition propDef = null;

                switch (type.ToLower())
                {
                    case "currency":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        // Convert.ToDecimal and the other Convert calls below parse with the
                        // current culture. Unparseable text throws, and the catch rethrows it
                        // unchanged instead of returning false.
                        note.SetExtendedProperty(propDef, Convert.ToDecimal(value));
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        note.SetExtendedProperty(propDef, value);
                        break;
                    case "duration":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        note.SetExtendedProperty(propDef, Convert.ToInt32(value));
                        break;
                    case "keywords":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        note.SetExtendedProperty(propDef, value);
                        break;
                    case "number":
                    case "integer":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        note.SetExtendedProperty(propDef, Convert.ToInt32(value));
                        break;
                    case "percent":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        note.SetExtendedProperty(propDef, Convert.ToDouble(value));
                        break;
                    case "text":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        note.SetExtendedProperty(propDef, value);
                        break;
                    case "yesno":
                    case "boolean":
                        propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        // Convert.ToBoolean accepts only "true" or "false" in any letter case, so
                        // "yes" throws FormatException even though the type is "yesno".
                        note.SetExtendedProperty(propDef, Convert.ToBoolean(value));
                        break;
                    default:
                        noteError.SetError("Invalid field type specified", (int)ReturnCode.InvalidParameter, "SetCustomField");
                        break;
                }

                // Any recognised type both writes the value and makes propDef non-null; an unknown
                // type only records the error and returns false.
                if (propDef != null) retVal = true;
            }
            catch (Exception)
            {
                retVal = false;
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Retrieves the value of a set custom field
        /// </summary>
        /// <param name="note">note item record object to retrieve the custom field from</param>
        /// <param name="field">The name of the custom field to retrieve</param>
        /// <param name="type">The type of the custom field</param>
        /// <returns>The value of the field</returns>
        public String GetCustomField(EmailMessage note, String field, String type)
        {
            // Keeps the sentinel only on the exception path, which rethrows anyway. Normal
            // completion replaces it with either the value or "".
            String retVal = "!!ERROR!!";

            try
            {
                Boolean foundIt = false;
                MapiPropertyType propType;

                // Picks the same MAPI type SetCustomField uses for each type name, so a field must
                // be read with the type it was written with. An unknown type falls back to String
                // here instead of being rejected.
                switch (type.ToLower())
                {
                    case "currency":
                        propType = MapiPropertyType.Currency;
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        propType = MapiPropertyType.String;
                        break;
                    case "duration":
                        propType = MapiPropertyType.Integer;
                        break;
                    case "keywords":
                        propType = MapiPropertyType.String;
                        break;
                    case "number":
                    case "integer":
                        propType = MapiPropertyType.Integer;
                        break;
                    case "percent":
                        propType = MapiPropertyType.Double;
                        break;
                    case "text":
                        propType = MapiPropertyType.String;
                        break;
                    case "yesno":
                    case "boolean":
                        propType = MapiPropertyType.Boolean;
                        break;
                    default:
                        propType = MapiPropertyType.String;
                        break;
                }

                // Requests only the id plus this one custom property from the server. The note
                // must therefore already have an id, so a field set on an unsaved note cannot be
                // read back this way.
                ExtendedPropertyDefinition propDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, propType);
                note.Load(new PropertySet(BasePropertySet.IdOnly, propDef));

                // Matches by property name case-insensitively, without checking the property set
                // or type. The loop does not stop at the first match, so the last matching entry
                // wins.
                foreach (ExtendedProperty extProp in note.ExtendedProperties)
                {
                    String extPropName = extProp.PropertyDefinition.Name;
                    if (extPropName != null)
                    {
                        if (extPropName.ToLower() == field.ToLower())
                        {
                            retVal = Convert.ToString(extProp.Value);
                            foundIt = true;
                        }
                    }
                }

                // A field that is absent on the note reads as "", the same as an empty value.
                if (!foundIt) retVal = "";
            }
            catch (Exception)
            {
                retVal = "!!ERROR!!";
                throw;
            }

            return retVal;
        }
    }
}
