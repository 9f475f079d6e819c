/*
 * Maps text-named fields of an Exchange Web Services Appointment to and from strings, and saves,
 * sends, responds to or deletes those appointments. A caller names a field such as "All Day
 * Event". SetField and GetField normalize that name and route it through a switch to a typed
 * property, an extended MAPI property or an error. Unsupported, read-only or unknown fields record
 * a message in the shared EDError and make the method return false or "!!ERROR!!". SetField also
 * keeps a pending meeting response and meeting status in instance fields that Save reads later, so
 * those must be set on the same handler before Save. Custom fields live in one fixed property set
 * keyed by name, and a caller-given type string chooses their MAPI type and the value conversion.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;

namespace LandaLio
{
    /// <summary>
    /// State persists across calls. A handler reused for several appointments carries responseType
    /// and MeetingStatus from earlier SetField calls into later Save calls unless they are set
    /// again.
    /// </summary>
    class CalendarHandler
    {
        /// <summary>
        /// Stored by SetField("MeetingResponse", ...) and consumed by Save with "ApptResponse",
        /// which turns it into Accept, Decline or AcceptTentatively. An invalid value leaves
        /// whatever was stored before in place.
        /// </summary>
        MeetingResponseType responseType;
        /// <summary>
        /// Numeric status written by SetField: 0 NonMeeting, 1 Meeting, 3 Received, 5 Canceled.
        /// Save checks for 5 or 7 and then cancels the meeting instead of updating it. As an int
        /// field it starts at 0.
        /// </summary>
        int MeetingStatus;
        /// <summary>
        /// Assigned only through ExchService. DeleteByID binds with it, so it must be set before
        /// that call; the other methods act on the Appointment passed in.
        /// </summary>
        private ExchangeService service;
        /// <summary>
        /// Single error holder shared by every method. Each failure path overwrites it with a
        /// message, a code and the method name. SetField clears it at the start, but the other
        /// methods do not, so an older error can still be reported after a later successful call.
        /// </summary>
        private EDError calError = new EDError();

        /// <summary>
        /// Property-set GUID strings, parsed with new Guid at each use to build extended property
        /// definitions.
        /// </summary>
        private static string PSETID_Common = "{00062008-0000-0000-C000-000000000046}";
        private static string PSETID_Address = "{00062004-0000-0000-C000-000000000046}";
        private static string PSETID_Appointment = "{00062002-0000-0000-C000-000000000046}";
        /// <summary>
        /// Namespace for every custom field. CreateCustomField, SetCustomField and GetCustomField
        /// identify a field by this GUID plus the caller's field name.
        /// </summary>
        private static string PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        /// <summary>
        /// Leaves service unset; assign ExchService before calling DeleteByID.
        /// </summary>
        public CalendarHandler()
        { }

        /// <summary>
        /// Returns the text of the most recent failure written to calError.
        /// </summary>
        public string GetLastError()
        {
            return calError.GetError();
        }

        /// <summary>
        /// Write-only; there is no getter, so callers keep their own reference to the service.
        /// </summary>
        public ExchangeService ExchService
        {
            set { service = value; }
        }

        /// <summary>
        /// Exposes the shared error object itself, so callers see updates made by later calls.
        /// </summary>
        public EDError ErrorObj
        {
            get { return calError; }
        }

        /// <summary>
        /// Returns true when the value was applied, or when the field is "id", which is ignored.
        /// Returns false with calError set for read-only, unsupported or unknown names and for an
        /// invalid meeting response. Conversion failures such as Convert.ToBoolean("yes") or an
        /// unparsable date come back as exceptions. Nothing is sent to the server here; Save does
        /// that.
        /// </summary>
        public bool SetField(Appointment evt, String field, String value)
        {
            bool retVal = true;
            // Cleared first so GetLastError after a true result does not report an earlier
            // failure.
            calError.ClearError();
            try
            {
                // Spaces are removed and the name is lowercased, so "Busy Status", "busystatus"
                // and "BUSYSTATUS" all reach the same case. A null field throws here, and the
                // exception propagates to the caller.
                String fieldname = field.Replace(" ", "");
                switch (fieldname.ToLower())
                {
                    case "alldayevent":
                        evt.IsAllDayEvent = Convert.ToBoolean(value);
                        break;
                    case "billinginformation":
                        // Billing information goes into an extended string property in the
                        // PSETID_Common set with id 34101. GetField builds the same definition to
                        // find it again.
                        ExtendedPropertyDefinition billingInfo = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 34101, MapiPropertyType.String);
                        evt.SetExtendedProperty(billingInfo, value);
                        break;
                    case "body":
                        evt.Body = value;
                        break;
                    case "busystatus":
                        // The value is matched case-insensitively. Anything unrecognized,
                        // including "", becomes NoData, and GetField reports NoData as "".
                        LegacyFreeBusyStatus status;
                        if (value.ToLower() == "busy")
                            status = LegacyFreeBusyStatus.Busy;
                        else if (value.ToLower() == "free")
                            status = LegacyFreeBusyStatus.Free;
                        else if (value.ToLower() == "outofoffice")
                            status = LegacyFreeBusyStatus.OOF;
                        else if (value.ToLower() == "tentative")
                            status = LegacyFreeBusyStatus.Tentative;
                        else
                            status = LegacyFreeBusyStatus.NoData;
                        evt.LegacyFreeBusyStatus = status;
                        break;
                    case "categories":
                        // Adds one category per call, so several calls build up a list. Empty
                        // strings and categories already present are skipped; for example "Red",
                        // "Blue", "Red" leaves two entries.
                        if ((value != "") && (!evt.Categories.Contains(value)))
                            evt.Categories.Add(value);
                        break;
                    case "contacts":
                        // Unsupported and read-only fields return false and record a code; the
                        // value argument is not used.
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "duration":
                        calError.SetError("The " + field + " field is read-only.", (int)ReturnCode.FieldROnly, "SetField");
                        retVal = false;
                        break;
                    case "end":
                        // Convert.ToDateTime parses using the current culture, and a string it
                        // cannot parse throws FormatException.
                        evt.End = Convert.ToDateTime(value);
                        break;
                    case "formname":
                        // Stored as the untagged extended string property with id 26. GetField's
                        // formname case reads back the same definition.
                        ExtendedPropertyDefinition formType = new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                        evt.SetExtendedProperty(formType, value);
                        break;
                    case "importance":
                        // Accepts full names or single letters, case-insensitively. Any other
                        // value leaves Importance unchanged and still returns true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                evt.Importance = Microsoft.Exchange.WebServices.Data.Importance.High;
                                break;
                            case "normal":
                            case "n":
                                evt.Importance = Microsoft.Exchange.WebServices.Data.Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                evt.Importance = Microsoft.Exchange.WebServices.Data.Importance.Low;
                                break;
                        }
                        break;
                    case "isrecurring":
                        calError.SetError("The " + field + " field is read-only.", (int)ReturnCode.FieldROnly, "SetField");
                        retVal = false;
                        break;
                    case "location":
                        evt.Location = value;
                        break;
                    case "meetingresponse":
                        // The comparison is exact and case-sensitive, so only "Accepted",
                        // "Tentative" and "Declined" are accepted; "accepted" fails with -1089.
                        // The value is only remembered here and is sent by Save with
                        // "ApptResponse".
                        if (value == "Accepted")
                            responseType = MeetingResponseType.Accept;
                        else
                        {
                            if (value == "Tentative")
                                responseType = MeetingResponseType.Tentative;
                            else
                            {
                                if (value == "Declined")
                                    responseType = MeetingResponseType.Decline;
                                else
                                {
                                    calError.SetError("Invalid value provided for " + field, -1089, "SetField");
                                    retVal = false;
                                }
                            }
                        }
                        break;
                    case "meetingstatus":
                        // The comparison is case-sensitive, and both "Canceled" and "Cancelled"
                        // give 5. Any other string silently becomes 0 and still returns true. Only
                        // Save reads this value.
                        if (value == "NonMeeting")
                            MeetingStatus = 0;
                        else
                        {
                            if (value == "Meeting")
                                MeetingStatus = 1;
                            else
                            {
                                if (value == "Received")
                                    MeetingStatus = 3;
                                else
                                {
                                    if (value == "Canceled" || value == "Cancelled")
                                        MeetingStatus = 5;
                                    else
                                        MeetingStatus = 0;
                                }
                            }
                        }
                        break;
                    case "messageclass":
                        // Written as the untagged extended string property with id 26.
                        ExtendedPropertyDefinition msgClass = new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                        evt.SetExtendedProperty(msgClass, value);
                        break;
                    case "mileage":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "modify":
                        calError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        retVal = false;
                        break;
                    case "netmeetingautostart":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "netmeetingofficedocument":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "netmeetingorganizeralias":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "netmeetingserver":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "netmeetingtype":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "netshowurl":
                        evt.NetShowUrl = value;
                        break;
                    case "optionalattendees":
                        // Each call adds one attendee by address and ignores "". Nothing checks
                        // whether the address is already present, so two calls with the same
                        // address add it twice. The same applies to required attendees and
                        // resources below.
                        if (value != "")
                            evt.OptionalAttendees.Add(new Attendee(value));
                        break;
                    case "organizer":
                        calError.SetError("The " + field + " field is read-only.", (int)ReturnCode.FieldROnly, "SetField");
                        retVal = false;
                        break;
                    case "remindbeforehand":
                        // The value is a whole number of minutes, so "15" sets 15. A non-numeric
                        // string throws.
                        evt.ReminderMinutesBeforeStart = Convert.ToInt32(value);
                        break;
                    case "reminder":
                        // Convert.ToBoolean accepts "true" or "false" in any letter case; other
                        // text throws FormatException.
                        evt.IsReminderSet = Convert.ToBoolean(value);
                        break;
                    case "reminderoverridedefault":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "remindersound":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "remindersoundfile":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        retVal = false;
                        break;
                    case "requiredattendees":
                        if (value != "")
                            evt.RequiredAttendees.Add(new Attendee(value));
                        break;
                    case "resources":
                        if (value != "")
                            evt.Resources.Add(new Attendee(value));
                        break;
                    case "responserequested":
                        evt.IsResponseRequested = Convert.ToBoolean(value);
                        break;
                    case "sensitivity":
                        // An unknown value falls back to Normal instead of recording an error.
                        switch (value.ToLower())
                        {
                            case "confidential":
                                evt.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Confidential;
                                break;
                            case "normal":
                                evt.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Normal;
                                break;
                            case "personal":
                                evt.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Personal;
                                break;
                            case "private":
                                evt.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Private;
                                break;
                            default:
                                evt.Sensitivity = Microsoft.Exchange.WebServices.Data.Sensitivity.Normal;
                                break;
                        }
                        break;
                    case "size":
                        calError.SetError("The " + field + " field is read-only.", (int)ReturnCode.FieldROnly, "SetField");
                        retVal = false;
                        break;
                    case "start":
                        evt.Start = Convert.ToDateTime(value);
                        break;
                    case "subject":
                        evt.Subject = value;
                        break;
                    // The id comes from the server when the item is saved, so a supplied value is
                    // ignored and true is returned.
                    case "id":
                        break;
                    default:
                        // Uses the caller's original field text in the message, not the normalized
                        // name.
                        calError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "SetField");
                        retVal = false;
                        break;
                }
            }
            catch (Exception x)
            {
                throw x;
            }
            return retVal;
        }

        /// <summary>
        /// Uses the same name normalization as SetField and always returns a string: "" for empty
        /// or unreadable values, and "!!ERROR!!" with calError set for unsupported or unknown
        /// names. Multi-valued fields come back joined with "\n". Unlike SetField, it does not
        /// clear calError first. KeyNotFoundException and PropertyException are turned into "",
        /// while other exceptions are rethrown.
        /// </summary>
        public string GetField(Appointment evt, String field)
        {
            String retVal;
            retVal = "";
            try
            {
                String fieldname = field.Replace(" ", "");
                switch (fieldname.ToLower())
                {
                    case "alldayevent":
                        if (evt.IsAllDayEvent == true)
                            retVal = "true";
                        else
                            retVal = "false";
                        break;
                    case "billinginformation":
                        // Scans only when the item carries extended properties. It returns "" if
                        // none equals the PSETID_Common/34101 definition, for example when the
                        // item was loaded without it.
                        if (evt.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition billingInfo = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 34101, MapiPropertyType.String);
                            foreach (ExtendedProperty extProp in evt.ExtendedProperties)
                                if (extProp.PropertyDefinition == billingInfo)
                                {
                                    retVal = extProp.Value.ToString();
                                    break;
                                }
                        }
                        break;
                    case "body":
                        // A null Body gives "" instead of throwing on .Text.
                        if (evt.Body == null)
                            retVal = "";
                        else
                            retVal = evt.Body.Text;
                        break;
                    case "busystatus":
                        // NoData, and any status not listed here, maps to "". The names match the
                        // strings SetField accepts, so output can be passed back in.
                        if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.Busy)
                            retVal = "Busy";
                        else if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.Free)
                            retVal = "Free";
                        else if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.OOF)
                            retVal = "OutOfOffice";
                        else if (evt.LegacyFreeBusyStatus == LegacyFreeBusyStatus.Tentative)
                            retVal = "Tentative";
                        else
                            retVal = "";
                        break;
                    case "categories":
                        // Joins with "\n": categories Red and Blue give "Red\nBlue", and no
                        // categories give "". This relies on retVal starting as "".
                        foreach (string category in evt.Categories)
                        {
                            if (retVal == "")
                                retVal = category;
                            else
                                retVal = retVal + "\n" + category;
                        }
                        break;
                    case "contacts":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "duration":
                        // TimeSpan text, for example "01:30:00" for a 90-minute appointment.
                        retVal = evt.Duration.ToString();
                        break;
                    case "end":
                        // DateTime.ToString uses the current culture, the same culture
                        // Convert.ToDateTime in SetField parses with.
                        retVal = evt.End.ToString();
                        break;
                    case "formname":
                        // Scans for the untagged id 26 definition that SetField's formname case
                        // writes, and returns "" when it is absent.
                        if (evt.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition formType = new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                            foreach (ExtendedProperty extProp in evt.ExtendedProperties)
                                if (extProp.PropertyDefinition == formType)
                                {
                                    retVal = extProp.Value.ToString();
                                    break;
                                }
                        }
                        break;
                    case "id":
                        // An unsaved item has a null Id, so this throws; the exception is rethrown
                        // to the caller.
                        retVal = evt.Id.UniqueId; 
                        break;
                    case "importance":
                        // Any value that is neither Normal nor High is reported as Low.
                        if (evt.Importance == Microsoft.Exchange.WebServices.Data.Importance.Normal)
                            retVal = "Normal";
                        else if (evt.Importance == Microsoft.Exchange.WebServices.Data.Importance.High)
                            retVal = "High";
                        else
                            retVal = "Low";
                        break;
                    case "isrecurring":
                        retVal = evt.IsRecurring.ToString();
                        break;
                    case "location":
                        retVal = evt.Location;
                        break;
                    case "meetingresponse":
                        // Reads an integer extended property (PSETID_Appointment, id 33304) and
                        // returns its number as text, not the "Accepted"/"Tentative"/"Declined"
                        // words SetField takes. SetField's meetingresponse case does not write
                        // this property.
                        if (evt.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition mtgResponse = new ExtendedPropertyDefinition(new Guid(PSETID_Appointment), 33304, MapiPropertyType.Integer);
                            foreach (ExtendedProperty extProp in evt.ExtendedProperties)
                                if (extProp.PropertyDefinition == mtgResponse)
                                {
                                    retVal = extProp.Value.ToString();
                                    break;
                                }
                        }
                        break;
                    case "meetingstatus":
                        // States 2 and 3 both read as Received, and 5 and 7 as Canceled; anything
                        // else reads as NonMeeting. The strings are ones SetField accepts, but a
                        // round trip of a state-2 item comes back as status 3.
                        switch (evt.AppointmentState)
                        {
                            case 0:
                                retVal = "NonMeeting";
                                break;
                            case 1:
                                retVal = "Meeting";
                                break;
                            case 2:
                            case 3:
                                retVal = "Received";
                                break;
                            case 5:
                            case 7:
                                retVal = "Canceled";
                                break;
                            default:
                                retVal = "NonMeeting";
                                break;
                        }
                        break;
                    case "messageclass":
                        // Reads the item class directly rather than the id 26 extended property
                        // SetField writes for this name.
                        retVal = evt.ItemClass;
                        break;
                    case "mileage":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "modify":
                        // LastModifiedTime is reported with the current culture's DateTime format.
                        retVal = evt.LastModifiedTime.ToString();
                        break;
                    case "netmeetingautostart":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "netmeetingofficedocument":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "netmeetingorganizeralias":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "netmeetingserver":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "netmeetingtype":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "netshowurl":
                        retVal = evt.NetShowUrl;
                        break;
                    case "optionalattendees":
                        // Returns the addresses joined with "\n" in collection order, for example
                        // "a@x\nb@x"; an empty list gives "".
                        foreach (Attendee attendee in evt.OptionalAttendees)
                        {
                            if (retVal == "")
                                retVal = attendee.Address;
                            else
                                retVal = retVal + "\n" + attendee.Address;
                        }
                        break;
                    case "organizer":
                        // If Organizer is null, the NullReferenceException is rethrown to the
                        // caller.
                        retVal = evt.Organizer.Address;
                        break;
                    case "remindbeforehand":
                        retVal = evt.ReminderMinutesBeforeStart.ToString();
                        break;
                    case "reminder":
                        retVal = evt.IsReminderSet.ToString();
                        break;
                    case "reminderoverridedefault":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "remindersound":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "remindersoundfile":
                        calError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "requiredattendees":
                        foreach (Attendee attendee in evt.RequiredAttendees)
                        {
                            if (retVal == "")
                                retVal = attendee.Address;
                            else
                                retVal = retVal + "\n" + attendee.Address;
                        }
                        break;
                    case "resources":
                        foreach (Attendee attendee in evt.Resources)
                        {
                            if (retVal == "")
                                retVal = attendee.Address;
                            else
                                retVal = retVal + "\n" + attendee.Address;
                        }
                        break;
                    case "responserequested":
                        retVal = evt.IsResponseRequested.ToString();
                        break;
                    case "sensitivity":
                        // Any value other than Normal, Personal or Private is reported as
                        // Confidential.
                        if (evt.Sensitivity == Microsoft.Exchange.WebServices.Data.Sensitivity.Normal)
                            retVal = "Normal";
                        else
                        {
                            if (evt.Sensitivity == Microsoft.Exchange.WebServices.Data.Sensitivity.Personal)
                                retVal = "Personal";
                            else
                            {
                                if (evt.Sensitivity == Microsoft.Exchange.WebServices.Data.Sensitivity.Private)
                                    retVal = "Private";
                                else
                                    retVal = "Confidential";
                            }
                        }
                        break;
                    case "size":
                        retVal = evt.Size.ToString();
                        break;
                    case "start":
                        retVal = evt.Start.ToString();
                        break;
                    case "subject":
                        retVal = evt.Subject;
                        break;
                    default:
                        calError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException kfnf)
            {
                // Reading a property the item lacks yields "" rather than an error, and calError
                // is left untouched.
                retVal = "";
            }
            catch (PropertyException pe)
            {
                retVal = "";
            }
            catch (Exception x)
            {
                throw x;
            }
            return retVal;
        }

        /// <summary>
        /// Binds the item by its id string through service and deletes it with the given mode.
        /// Returns true when the item is deleted or when the server reports ErrorItemNotFound, so
        /// deleting an already-removed item counts as success. Other failures record cse_OtherError
        /// and return false rather than throwing.
        /// </summary>
        public bool DeleteByID(string recID, DeleteMode deleteMode)
        {
            bool retVal = false;
            try
            {
                Appointment evt = Appointment.Bind(service, new ItemId(recID));
                if (evt == null) return true;
                evt.Delete(deleteMode);
                retVal = true;
            }
            catch (Exception e)
            {
                // The ?. yields null for any other exception type, so only a
                // ServiceResponseException with ErrorItemNotFound takes this early success path.
                if ((e as ServiceResponseException)?.ErrorCode == ServiceError.ErrorItemNotFound) return true;
                calError.SetError("Error deleting event: " + e.Message, (int)ReturnCode.cse_OtherError, "DeleteByID");
                return false;
            }
            return retVal;
        }

        /// <summary>
        /// optParam picks the mode. "" saves without sending updates. "Send" or "Appointment" saves
        /// or updates and notifies every attendee. "ApptResponse" saves and then sends the stored
        /// responseType. Returns the item's UniqueId, "0" after a cancel or decline, or "!!ERROR!!"
        /// with calError set. Server exceptions are rethrown.
        /// </summary>
        public string Save(Appointment evt, string optParam)
        {
            string retVal = "";
            try
            {
                // A null optParam passes this test and then throws at optParam.Equals; the
                // exception is rethrown.
                if (optParam != "")
                {
                    if (optParam.Equals("Send") || optParam.Equals("Appointment"))
                    {
                        // An existing item is updated, overwriting server-side changes and sending
                        // updates to all attendees. A new item is saved with invitations sent to
                        // all attendees and a copy kept.
                        if (evt.Id != null)
                        {
                            // Status 5 or 7 from SetField cancels the meeting instead of updating
                            // it. This branch is reached only for items that already have an Id.
                            if (MeetingStatus == 5 || MeetingStatus == 7)
                                evt.CancelMeeting();
                            else
                                evt.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToAllAndSaveCopy);
                        }
                        else
                            evt.Save(SendInvitationsMode.SendToAllAndSaveCopy);

                        // The same status check makes a cancellation return "0", since the caller
                        // has no live item id to keep.
                        if (MeetingStatus == 5 || MeetingStatus == 7)
                            retVal = "0";
                        else
                            retVal = evt.Id.UniqueId;
                    }
                    else if (optParam.Equals("ApptResponse"))
                    {
                        // The item is first written without notifying anyone, so it exists on the
                        // server before the response is sent.
                        if (evt.Id != null)
                        {
                            evt.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                        }
                        else
                            evt.Save();

                        CalendarActionResults actions = null;
                        // Each response method is passed true, which sends the response. A
                        // responseType other than the three handled values stops here with -1201.
                        if (responseType == MeetingResponseType.Accept)
                            actions = evt.Accept(true);
                        else
                        {
                            if (responseType == MeetingResponseType.Decline)
                                actions = evt.Decline(true);
                            else if (responseType == MeetingResponseType.Tentative)
                                actions = evt.AcceptTentatively(true);
                            else
                            {
                                calError.SetError("No meeting response type has been specified.", -1201, "Save");
                                return "!!ERROR!!";
                            }
                        }
                        // A null result is treated as a failed response, with the same -1201 code.
                        if (actions == null)
                        {
                            calError.SetError("Error responding to the request.", -1201, "Save");
                            return "!!ERROR!!";
                        }

                        // A decline returns "0"; accept and tentative return the item's id.
                        if (responseType == MeetingResponseType.Decline)
                            retVal = "0";
                        else
                            retVal = evt.Id.UniqueId;
                    }
                    else
                    {
                        // The match is exact and case-sensitive, so "send" or "apptresponse" end
                        // up here.
                        calError.SetError("Invalid parameter specified for the Save command", (int)ReturnCode.InvalidParameter, "Save");
                        return "!!ERROR!!";
                    }
                }
                else
                {
                    // Plain save with no optParam. Updates of existing items notify no one.
                    if (evt.Id != null)
                    {
                        evt.Update(ConflictResolutionMode.AlwaysOverwrite, SendInvitationsOrCancellationsMode.SendToNone);
                    }
                    else
                    {
                        // A new item that has attendees or resources uses Save() with the
                        // library's default invitation mode; one without them explicitly sends
                        // nothing.
                        if (evt.RequiredAttendees.Count > 0 || evt.OptionalAttendees.Count > 0 || evt.Resources.Count > 0)
                            evt.Save();
                        else
                            evt.Save(SendInvitationsMode.SendToNone);

                    }
                    // Id is filled in by the Update or Save call above.
                    retVal = evt.Id.UniqueId;
                }
            }
            catch (Exception x)
            {
                throw x;
            }
            return retVal;
        }

        /// <summary>
        /// Declares a named custom field by writing null under PSETID_Custom with the MAPI type
        /// chosen by type. Date, time and datetime are stored as String, duration and number as
        /// Integer, percent as Double, and yesno/boolean as Boolean. Returns true for a known type;
        /// an unknown type sets InvalidParameter and returns false. The change reaches the server
        /// only when the item is saved.
        /// </summary>
        public bool CreateCustomField(Appointment evt, String field, String type)
        {
            bool retVal = false;
            try
            {
                ExtendedPropertyDefinition cfd = null;
                switch (type.ToLower())
                {
                    case "currency":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "duration":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "keywords":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "number":
                    case "integer":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "percent":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;
                    case "text":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "yesno":
                    case "boolean":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;
                    default:
                        calError.SetError("Invalid custom field type specified", (int)ReturnCode.InvalidParameter, "CreateCustomField");
                        break;
                }
                // cfd stays null only on the default branch, which makes this check the success
                // test.
                if (cfd != null)
                {
                    evt.SetExtendedProperty(cfd, null);
                    retVal = true;
                }
            }
            catch (Exception x)
            {
                retVal = false;
                throw x;
            }
            return retVal;
        }

        /// <summary>
        /// Builds the same definition as CreateCustomField for the given type and converts the text
        /// value to match. For example, currency "12.5" becomes decimal 12.5, percent "0.25"
        /// becomes double 0.25, and yesno "true" becomes true. Conversion failures are rethrown. An
        /// unknown type sets InvalidParameter and returns false without writing.
        /// </summary>
        public bool SetCustomField(Appointment evt, String field, String value, String type)
        {
            bool retVal = false;
            try
            {
                ExtendedPropertyDefinition cfd = null;
                switch (type.ToLower())
                {
                    case "currency":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        evt.SetExtendedProperty(cfd, Convert.ToDecimal(value));
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        // Date and time values are stored as the caller's text, unparsed, which
                        // matches the String type used at creation.
                        evt.SetExtendedProperty(cfd, value);
                        break;
                    case "duration":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        evt.SetExtendedProperty(cfd, Convert.ToInt32(value));
                        break;
                    case "keywords":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        evt.SetExtendedProperty(cfd, value);
                        break;
                    case "number":
                    case "integer":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        evt.SetExtendedProperty(cfd, Convert.ToInt32(value));
                        break;
                    case "percent":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        evt.SetExtendedProperty(cfd, Convert.ToDouble(value));
                        break;
                    case "text":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        evt.SetExtendedProperty(cfd, value);
                        break;
                    case "yesno":
                    case "boolean":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        evt.SetExtendedProperty(cfd, Convert.ToBoolean(value));
                        break;
                    default:
                        calError.SetError("Invalid field type specified", (int)ReturnCode.InvalidParameter, "SetCustomField");
                        break;
                }

                // Every known type both builds cfd and writes the value, so a non-null cfd means
                // the value was set.
                if (cfd != null)
                    retVal = true;
            }
            catch (Exception)
            {
                retVal = false;
                throw;
            }
            return retVal;
        }

        /// <summary>
        /// Builds the definition for the given type. Unlike CreateCustomField and SetCustomField,
        /// an unknown type falls back to String instead of failing. Returns the value as text, ""
        /// when no property with that name is loaded, or rethrows any exception.
        /// </summary>
        public string GetCustomField(Appointment evt, String field, String type)
        {
            string retVal = "!!ERROR!!";
            try
            {
                bool breakVar = false;
                ExtendedPropertyDefinition cfd = null;
                switch (type.ToLower())
                {
                    case "currency":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "duration":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "keywords":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "number":
                    case "integer":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "percent":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;
                    case "text":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "yesno":
                    case "boolean":
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;
                    default:
                        cfd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                }
                // Loads the item with only its Id plus this one extended property. This call goes
                // to the server, so the item must already be saved.
                evt.Load(new PropertySet(BasePropertySet.IdOnly, cfd));
                // Matches on name only, case-insensitively, across every loaded extended property.
                // There is no break, so if several match, the last one wins; breakVar records
                // whether any matched.
                foreach (ExtendedProperty extProp in evt.ExtendedProperties)
                {
                    // Properties defined by numeric id rather than name have a null Name and are
                    // skipped.
                    if (extProp.PropertyDefinition.Name != null)
                    {
                        if (extProp.PropertyDefinition.Name.ToLower() == field.ToLower())
                        {
                            // Convert.ToString turns a null value, such as a field just declared
                            // by CreateCustomField, into "".
                            retVal = Convert.ToString(extProp.Value);
                            breakVar = true;
                        }
                    }
                }
                if (breakVar == false)
                    retVal = "";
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
