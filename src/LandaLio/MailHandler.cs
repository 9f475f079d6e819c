/*
 * Maps a fixed set of case-insensitive field names onto Exchange Web Services item properties, so
 * callers can read and write messages by name using plain strings. SetField writes values into an
 * EmailMessage, and three GetField overloads render EmailMessage, MeetingRequest and
 * MeetingResponse fields back as text; custom fields are named extended properties under one GUID
 * property set. Save, DeleteByID and AtomicCopy work against the server through the
 * ExchangeService assigned via ExchService, which must be set before they run. Most methods clear
 * the shared error object on entry and record failures there, returning false or the "!!ERROR!!"
 * marker, so GetLastError describes the latest such call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Resources;

namespace LandaLio
{
    // This class handles all the mail related tasks
    public class MailHandler
    {
        #region Member Variables

        /// <summary>
        /// Shared by every method of the handler. The methods that call ClearError on entry reset
        /// it, so an error left over from an earlier call is not reported against the current one;
        /// callers read it through ErrorObj or GetLastError.
        /// </summary>
        private EDError mailError;
        /// <summary>
        /// Stays null until ExchService is assigned. DeleteByID, Save, AtomicCopy and the "expires"
        /// branches of SetField and GetField dereference it, so it has to be set before any of them
        /// run.
        /// </summary>
        private ExchangeService service;
        /// <summary>
        /// These property-set GUID strings are parsed with new Guid at each use. This one scopes
        /// the numeric tags used for "billing information" and "remote status", so SetField and
        /// GetField must build identical definitions for a written value to be found again on read.
        /// </summary>
        private static string PSETID_Common = "{00062008-0000-0000-C000-000000000046}";
        private static string PSETID_Address = "{00062004-0000-0000-C000-000000000046}";
        /// <summary>
        /// Scopes the named "SentMessageTag" property that AtomicCopy stamps on copied messages and
        /// that Save later searches the Sent Items folder for.
        /// </summary>
        private static string PSETID_SentMessage = "{D536DEB3-C2FD-4015-B74E-180A3E17041C}";
        /// <summary>
        /// Scopes every custom field handled by CreateCustomField, SetCustomField and
        /// GetCustomField; a custom field is identified by this set plus its name and MAPI type.
        /// </summary>
        private static string PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        #endregion
        
        /// <summary>
        /// Initialize the Email Handler
        /// </summary>
        public MailHandler()
        {
            // Created once per handler and never replaced, so a reference obtained from ErrorObj
            // keeps seeing the errors recorded by later calls.
            mailError = new EDError();
        }

        /// <summary>
        /// A pointer to the Exchange Service object created by the Exchange Connector
        /// </summary>
        public ExchangeService ExchService { set { service = value; } }

        /// <summary>
        /// A pointer to the mailHandler's error object
        /// </summary>
        public EDError ErrorObj { get { return mailError; } }

        /// <summary>
        /// Returns the cause of the last error from a help built-in function
        /// </summary>
        /// <remarks>GetLastError is a HELP built-in function</remarks>
        /// <example>string error = GetLastError()</example>
        /// <returns>A string containing the details of the last error.</returns>
        public string GetLastError()
        {
            // Returns whatever the most recent failing call recorded; among the methods that clear
            // the error on entry, only the latest call's outcome is reflected.
            return mailError.GetError();
        }

        /// <summary>
        /// Sets the a property inside an outgoing email message.
        /// </summary>
        /// <param name="msg">The message to have the property set</param>
        /// <param name="field">The property to be set</param>
        /// <param name="value">The value to set the property to</param>
        /// <remarks>SetField is a help built-in function</remarks>
        /// <example>success = SetField(mail, "BCC", Data.Field["SendTo"])</example>
        /// <returns>true if success, false if not</returns>
        public bool SetField(EmailMessage msg, string field, string value)
        {
            // Reports failure through the return value and the error object only for names it
            // rejects: unsupported fields, read-only fields and unknown names. Every other name
            // either changes msg and returns true, or throws; exceptions from value conversion or
            // from the message object are rethrown to the caller instead of being turned into
            // false.
            bool success = true;
            this.mailError.ClearError();

            try
            {
                // Field names are matched after ToLower, so "BCC", "Bcc" and "bcc" reach the same
                // case; a null field name throws here and the exception is rethrown by the catch
                // below.
                switch (field.ToLower())
                {
                    // Adding a supported field means adding a case here and the matching case in
                    // each of the three GetField overloads, since the name lists are kept
                    // separately in each method.
                    case "auto forwarded":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "bcc":
                        EmailAddress addr = new EmailAddress();
                        addr.Address = value;
                        msg.BccRecipients.Add(addr);
                        break;
                    case "billing information":
                        // The set and numeric tag must stay identical to the definition GetField
                        // builds for "billing information", or a value written here will not be
                        // found when read back.
                        ExtendedPropertyDefinition epd_bil = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8535, MapiPropertyType.String);
                        msg.SetExtendedProperty(epd_bil, value);
                        break;
                    case "body":
                        msg.Body = value;
                        // Assigning a string relies on MessageBody's implicit conversion from
                        // string. Returning here instead of breaking gives the same true result
                        // the shared return would.
                        return true;
                    case "body format":
                        // Only "html" or "rich text", in any case, select HTML; every other value,
                        // such as "plain text" or a typo, selects Text. The body must already
                        // exist, because the type is set on the current Body object and a null
                        // Body throws.
                        if (value.ToLower() == "html" || value.ToLower() == "rich text")
                            msg.Body.BodyType = BodyType.HTML;
                        else
                            msg.Body.BodyType = BodyType.Text;
                        break;
                    case "categories":
                        // Adds one category per call; the GetField overloads later join all
                        // categories with newlines.
                        msg.Categories.Add(value);
                        break;
                    case "cc":
                        EmailAddress ccAddr = new EmailAddress();
                        ccAddr.Address = value;
                        msg.CcRecipients.Add(ccAddr);
                        break;
                    case "conversation index":
                        // Read-only names fail with FieldROnly while unsupported ones use
                        // FieldUnsupported, so callers can tell the two kinds of rejection apart
                        // by error code.
                        this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;
                    case "conversation topic":
                        this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;
                    case "created":
                        this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;
                    case "defer until":
                        // Convert.ToDateTime parses the text with the current culture, so a date
                        // string that culture cannot parse throws FormatException out of SetField
                        // rather than returning false.
                        ExtendedPropertyDefinition epd_defer = new ExtendedPropertyDefinition(0x000F, MapiPropertyType.SystemTime);
                        msg.SetExtendedProperty(epd_defer, Convert.ToDateTime(value));
                        break;
                    case "expires":
                        // Both branches fail; the requested server version only decides which code
                        // is recorded, FieldROnly from Exchange2013 onward and FieldUnsupported
                        // before it. The check dereferences service, so it must already be
                        // assigned.
                        if (service.RequestedServerVersion >= ExchangeVersion.Exchange2013)
                        {
                            this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                            success = false;
                        }
                        else
                        {
                            this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                            success = false;
                        }
                        break;
                    case "flag status":
                        // A message without a flag gets a new Flag object first so that the status
                        // below has somewhere to go.
                        if (msg.Flag == null)
                            msg.Flag = new Flag();
                        // Status names are matched case-insensitively; "complete" and "marked" are
                        // the only values that leave the message flagged or finished.
                        switch (value.ToLower())
                        {
                            case "none":
                                msg.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                                break;
                            case "complete":
                                msg.Flag.FlagStatus = ItemFlagStatus.Complete;
                                // Marking complete also stamps the completion date with the local
                                // clock at the moment of the call, not a date supplied by the
                                // caller.
                                msg.Flag.CompleteDate = DateTime.Now;
                                break;
                            case "marked":
                                msg.Flag.FlagStatus = ItemFlagStatus.Flagged;
                                break;
                            // Any unrecognised status clears the flag, exactly as "none" does, and
                            // the call still returns true.
                            default:
                                msg.Flag.FlagStatus = ItemFlagStatus.NotFlagged;
                                break;
                        }
                        break;
                    case "flag icon":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "form name":
                        // Written as a string under a numeric tag with no property set; GetField's
                        // "form name" builds the same tag and type to find it again.
                        ExtendedPropertyDefinition epd_form = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                        msg.SetExtendedProperty(epd_form, value);
                        break;
                    case "from":
                    case "from1":
                    case "from2":
                        // The three "from" spellings are aliases; each replaces the single From
                        // address rather than adding another.
                        EmailAddress fromAddr = new EmailAddress(value);
                        msg.From = fromAddr;
                        break;
                    case "html body":
                        msg.Body = value;
                        // The text is assigned first and then marked HTML, overriding any "body
                        // format" set earlier, so the order of SetField calls decides the final
                        // body type.
                        msg.Body.BodyType = BodyType.HTML;
                        break;
                    case "is marked as task":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "importance":
                        // Full words or single letters are accepted in any case; a value outside
                        // these six leaves Importance unchanged and the call still returns true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                msg.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                msg.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                msg.Importance = Importance.Low;
                                break;
                        }
                        break;
                    case "mileage":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "message class":
                        // Writes a string under a numeric tag with no property set, while GetField
                        // answers "message class" from ItemClass rather than from an extended
                        // property.
                        ExtendedPropertyDefinition epd_msgcl = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                        msg.SetExtendedProperty(epd_msgcl, value);
                        break;
                    case "modify":
                        this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;
                    case "originator delivery requested":
                        // Only the text "true", in any case, turns the delivery receipt on; "yes",
                        // "1" or an empty string turn it off.
                        if (value.ToLower() == "true")
                            msg.IsDeliveryReceiptRequested = true;
                        else
                            msg.IsDeliveryReceiptRequested = false;
                        break;
                    case "receipt requested":
                        // Same rule as the delivery receipt: "TRUE" or "True" request a read
                        // receipt and anything else clears the request.
                        if (value.ToLower() == "true")
                            msg.IsReadReceiptRequested = true;
                        else
                            msg.IsReadReceiptRequested = false;
                        break;
                    case "received time":
                        success = false;
                        break;
                    case "remote status":
                        // Example: "Marked for Copy" lowercases to "marked for copy" and stores 3,
                        // which GetField maps back to "Marked for Copy"; unknown text stores 0,
                        // which reads back as "None".
                        long flags = 0;
                        switch (value.ToLower())
                        {
                            case "none":
                                flags = 0;
                                break;
                            case "unmarked":
                                flags = 1;
                                break;
                            case "marked for download":
                                flags = 2;
                                break;
                            case "marked for copy":
                                flags = 3;
                                break;
                            case "marked for delete":
                                flags = 4;
                                break;
                            default:
                                flags = 0;
                                break;
                        }

                        // Typed Long under the common set; GetField casts the stored value to
                        // long, so both sides must keep the same set, tag and type.
                        ExtendedPropertyDefinition epd_remstat = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8511, MapiPropertyType.Long);

                        // flags is declared long so that its type matches the Long MAPI type of
                        // the definition it is stored under.
                        msg.SetExtendedProperty(epd_remstat, flags);
                        break;
                    case "rtf body":
                        // The value becomes a Text body, not an RTF one; GetField's "rtf body"
                        // returns the body only when its type is Text, which makes this the
                        // matching write.
                        msg.Body = value;
                        msg.Body.BodyType = BodyType.Text;
                        break;
                    case "sensitivity":
                        // Unrecognised values, including misspellings, set Normal rather than
                        // failing.
                        switch (value.ToLower())
                        {
                            case "confidential":
                                msg.Sensitivity = Sensitivity.Confidential;
                                break;
                            case "normal":
                                msg.Sensitivity = Sensitivity.Normal;
                                break;
                            case "private":
                                msg.Sensitivity = Sensitivity.Private;
                                break;
                            case "personal":
                                msg.Sensitivity = Sensitivity.Personal;
                                break;
                            default:
                                msg.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                        break;
                    case "sentmessagetag":
                        // Lets a caller supply its own tag on a message that has never been saved,
                        // because AtomicCopy stamps one only on messages that already carry an Id;
                        // Save searches Sent Items for this tag after sending.
                        ExtendedPropertyDefinition epd_sentmessagetag = new ExtendedPropertyDefinition(new Guid(PSETID_SentMessage), "SentMessageTag", MapiPropertyType.String);
                        msg.SetExtendedProperty(epd_sentmessagetag, value);
                        break;
                    case "sent on":
                        this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;
                    case "send on behalf of":
                        // Sets Sender, which is separate from the From address set by the "from"
                        // cases.
                        msg.Sender = new EmailAddress(value);
                        break;
                    case "size":
                        this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;

                    case "subject":
                        // GetField turns a null subject back into an empty string when it is read.
                        msg.Subject = value;
                        break;
                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        // All task-related names share one case and are rejected as unsupported.
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "to":
                        // Uses the string overload of Add, unlike "bcc" and "cc", which build an
                        // EmailAddress first; each call appends another recipient.
                        msg.ToRecipients.Add(value);
                        break;
                    case "unread":
                        // Example: "True" gives 1 and marks the message read; "false", "no" or an
                        // empty string give 0 and mark it unread.
                        int unread;
                        if (value.ToLower() == "true")
                            unread = 1;
                        else
                            unread = 0;
                        msg.IsRead = (unread != 0);
                        break;
                    case "voting response":
                        this.mailError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;
                    default:
                        // Unknown names are recorded with ObjectNotFound, and the name is echoed
                        // in the text so a misspelled field shows up in GetLastError.
                        mailError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "SetField");
                        success = false;
                        break;
                }
            }
            catch (System.Exception e)
            {
                // Because the exception is rethrown, callers see the exception itself and never
                // receive this false value.
                success = false;
                throw e;
            }
            
            return success;
        }

        /// <summary>
        /// Gets the specified field from an email message
        /// </summary>
        /// <param name="msg">The message to get the field from</param>
        /// <param name="field">the field to get</param>
        /// <remarks>GetField is a HELP built-in function</remarks>
        /// <example>sendto = GetField(newmail, To)</example>
        /// <returns>A string containing the contents of the field requested.</returns>
        public string GetField(EmailMessage msg, string field)
        {
            // Every field is rendered as a string: multi-valued fields are joined with "\n", enums
            // and flags become fixed words, and dates use the current culture. Rejected names and
            // unexpected failures give "!!ERROR!!" with the reason in the error object, while a
            // property access that throws KeyNotFoundException or PropertyException gives ""
            // without an error.
            string returnVal = "";
            this.mailError.ClearError();

            try
            {
                switch (field.ToLower())
                {
                    case "auto forwarded":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        // Unsupported names return the "!!ERROR!!" marker rather than an empty
                        // string, so callers can tell them apart from a field that is merely
                        // blank.
                        returnVal = "!!ERROR!!";
                        break;

                    case "bcc":
                        foreach (EmailAddress bccAddr in msg.BccRecipients)
                        {
                            if (returnVal == "")
                                returnVal = bccAddr.Address;
                            else
                                returnVal += "\n" + bccAddr.Address;
                        }
                        break;

                    case "billing information":
                        // The scan only covers extended properties already present on msg, so a
                        // message fetched without this definition reports "" even when the server
                        // holds a value.
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            // Rebuilt with the same set, tag and type that SetField writes; the
                            // loop stops at the first property whose definition compares equal to
                            // it.
                            ExtendedPropertyDefinition billEPD = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8535, MapiPropertyType.String);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == billEPD)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "body":
                        // A null Body makes the Text access throw, which the general handler turns
                        // into "!!ERROR!!", whereas "body format" checks for null and returns "".
                        returnVal = msg.Body.Text;
                        break;

                    case "body format":
                        if (msg.Body != null)
                        {
                            // Maps the body type to "HTML", "Plain Text" or "Unspecified". Only
                            // "HTML" lowercases to a value that SetField's "body format"
                            // recognises as HTML; the other two select Text when written back.
                            BodyType retVal = msg.Body.BodyType;
                            if (retVal == BodyType.HTML)
                                returnVal = "HTML";
                            else
                                if (retVal == BodyType.Text)
                                    returnVal = "Plain Text";
                                else
                                    returnVal = "Unspecified";
                        }
                        break;

                    case "categories":
                        // Categories are joined in collection order with "\n", e.g. "Red" and
                        // "Blue" give "Red\nBlue".
                        foreach (string category in msg.Categories)
                        {
                            if (returnVal == "")
                                returnVal = category;
                            else
                                returnVal += "\n" + category;

                        }
                        break;

                    case "cc":
                        // Same joining rule as BCC: one address per line with no trailing newline.
                        foreach (EmailAddress ccAddr in msg.CcRecipients)
                        {
                            if (returnVal == "")
                                returnVal = ccAddr.Address;
                            else
                                returnVal += "\n" + ccAddr.Address;
                        }
                        break;

                    case "conversation index":
                        // Convert.ToHexString gives two uppercase hex digits per byte, so bytes
                        // 0x01 and 0xAB become "01AB"; a null index gives "".
                        returnVal = msg.ConversationIndex == null ? "" : Convert.ToHexString(msg.ConversationIndex);
                        break;

                    case "conversation topic":
                        // A null topic is returned as "" so callers never receive null for this
                        // field.
                        returnVal = msg.ConversationTopic == null ? "" : msg.ConversationTopic;
                        break;

                    case "created":
                        DateTime t_created = msg.DateTimeCreated;
                        // Convert.ToString formats the date with the current culture, so the same
                        // item can produce different text on machines with different regional
                        // settings.
                        returnVal = Convert.ToString(msg.DateTimeCreated);
                        break;

                    case "defer until":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            // Rebuilt with the same numeric tag and SystemTime type SetField
                            // writes; the matching value is formatted through ToString with the
                            // current culture.
                            ExtendedPropertyDefinition epdDefer = new ExtendedPropertyDefinition(0x000F, MapiPropertyType.SystemTime);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == epdDefer)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "expires":
                        // Below Exchange2013 the answer is the word "Unsupported", not the
                        // "!!ERROR!!" marker, and no error is recorded. The check dereferences
                        // service, so an unassigned service ends in the general handler with the
                        // marker.
                        if (service.RequestedServerVersion < ExchangeVersion.Exchange2013)
                        {
                            returnVal = "Unsupported";
                            break;
                        }
                        // RetentionDate is nullable: null becomes "" and a date is formatted with
                        // the current culture.
                        returnVal = msg.RetentionDate == null ? "" : Convert.ToString(msg.RetentionDate);
                        break;

                    case "flag status":
                        if (msg.Flag != null)
                        {
                            // Four outcomes: "Complete", "Flagged", "Not Flagged", or "Undefined"
                            // for any other status; a message with no Flag gives "". SetField's
                            // "marked" reads back here as "Flagged".
                            ItemFlagStatus retVal = msg.Flag.FlagStatus;
                            if (retVal == ItemFlagStatus.Complete)
                                returnVal = "Complete";
                            else
                                if (retVal == ItemFlagStatus.Flagged)
                                    returnVal = "Flagged";
                                else
                                    if (retVal == ItemFlagStatus.NotFlagged)
                                        returnVal = "Not Flagged";
                                    else
                                        returnVal = "Undefined";
                        }
                        break;

                    case "flag icon":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "form name":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            // Matches the string definition built from the same numeric tag that
                            // SetField's "form name" writes.
                            ExtendedPropertyDefinition epdForm = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == epdForm)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "from":
                    case "from1":
                    case "from2":
                        // All three aliases read the single From address; a null From gives "".
                        returnVal = msg.From == null ? "" : msg.From.Address;
                        break;

                    case "header":
                        // Each header becomes "Name: Value" followed by CRLF, so any non-empty
                        // result ends with "\r\n", e.g. "Subject: Hi\r\nX-Tag: 1\r\n".
                        foreach (InternetMessageHeader header in msg.InternetMessageHeaders)
                        {
                            returnVal += header.Name + ": " + header.Value + "\r\n";
                        }
                        break;

                    case "html body":
                        // Returns the body only when it is HTML; a plain-text body gives "", so
                        // "html body" and "rtf body" never both return text for the same message.
                        if (msg.Body.BodyType == BodyType.HTML)
                            returnVal = msg.Body.Text;
                        break;

                    case "is marked as task":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "importance":
                        // Only High and Low get their own words; every other importance value
                        // reports "Normal".
                        if (msg.Importance == Importance.High)
                            returnVal = "High";
                        else
                            if (msg.Importance == Importance.Low)
                                returnVal = "Low";
                            else
                                returnVal = "Normal";
                        break;

                    case "mileage":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "message class":
                        // Read straight from ItemClass without a null check, so a null class is
                        // returned as null.
                        returnVal = msg.ItemClass;
                        break;

                    case "modify":
                        DateTime t_mod = msg.LastModifiedTime;
                        // Formatted with the current culture, the same way as "created".
                        returnVal = Convert.ToString(msg.LastModifiedTime);
                        break;

                    case "originator delivery requested":
                        // Booleans render as "True" or "False", which SetField accepts back
                        // through its case-insensitive "true" test.
                        returnVal = msg.IsDeliveryReceiptRequested ? "True" : "False";
                        break;

                    case "receipt requested":
                        returnVal = msg.IsReadReceiptRequested ? "True" : "False";
                        break;

                    case "received time":
                    case "received":
                        DateTime t_received;
                        // TryGetProperty reports a missing value through its result instead of
                        // throwing, so an absent receive time gives "". The alias "received"
                        // exists on this read side only.
                        bool received = msg.TryGetProperty<DateTime>(ItemSchema.DateTimeReceived, out t_received);
                        if (received)
                            returnVal = t_received.ToString();
                        else
                            returnVal = "";
                        break;

                    case "remote status":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition remStatus = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8511, MapiPropertyType.Long);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == remStatus)
                                {
                                    // The stored value is cast to long, matching the Long type
                                    // SetField writes. Values outside 0 to 4 read back as "None",
                                    // the same text as 0.
                                    long status = (long)ep.Value;
                                    switch (status)
                                    {
                                        case 0:
                                            returnVal = "None";
                                            break;
                                        case 1:
                                            returnVal = "Unmarked";
                                            break;
                                        case 2:
                                            returnVal = "Marked for Download";
                                            break;
                                        case 3:
                                            returnVal = "Marked for Copy";
                                            break;
                                        case 4:
                                            returnVal = "Marked for Delete";
                                            break;
                                        default:
                                            returnVal = "None";
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;

                    case "rtf body":
                        // Returns the body only when its type is Text, mirroring SetField's "rtf
                        // body", which writes a Text body.
                        if (msg.Body.BodyType == BodyType.Text)
                            returnVal = msg.Body.Text;
                        break;

                    case "sensitivity":
                        Sensitivity retSens = msg.Sensitivity;
                        // Any value other than the four named ones falls back to "Normal".
                        switch (msg.Sensitivity)
                        {
                            case Sensitivity.Normal:
                                returnVal = "Normal";
                                break;
                            case Sensitivity.Personal:
                                returnVal = "Personal";
                                break;
                            case Sensitivity.Private:
                                returnVal = "Private";
                                break;
                            case Sensitivity.Confidential:
                                returnVal = "Confidential";
                                break;
                            default:
                                returnVal = "Normal";
                                break;
                        }
                        break;

                    case "sent on":
                    case "sent":
                        DateTime t_sent = msg.DateTimeSent;
                        // Formatted with the current culture, like "created" and "modify"; "sent"
                        // is accepted as an alias.
                        returnVal = Convert.ToString(msg.DateTimeSent);
                        break;

                    case "size":
                        // Size is written as a plain integer string, e.g. 2048 becomes "2048".
                        returnVal = Convert.ToString(msg.Size);
                        break;

                    case "subject":
                        returnVal = msg.Subject == null ? "" : msg.Subject;
                        break;

                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "to":
                        foreach (EmailAddress toAddr in msg.ToRecipients)
                        {
                            if (returnVal == "")
                                returnVal = toAddr.Address;
                            else
                                returnVal += "\n" + toAddr.Address;
                        }
                        break;

                    case "unread":
                        returnVal = msg.IsRead ? "True" : "False";
                        break;

                    case "voting response":
                        if (msg.VotingInformation != null)
                            returnVal = msg.VotingInformation.VotingResponse == null ? "" : msg.VotingInformation.VotingResponse;
                        break;

                    default:
                        // Unlike SetField, the message does not echo the field name, so
                        // GetLastError shows only that the name was invalid.
                        this.mailError.SetError("Invalid field name specified", (int)ReturnCode.ObjectNotFound, "GetField");
                        returnVal = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)
            {
                // The field reads as "" and no error is recorded; the error object keeps the
                // cleared state from the start of the call.
                returnVal = "";
            }
            catch (PropertyException)
            {
                // Same treatment for PropertyException, so a property that cannot be read looks to
                // callers like an empty one.
                returnVal = "";
            }
            catch (Exception ex1)
            {
                // Every other failure records the exception text under cse_OtherError and returns
                // the marker directly, bypassing returnVal.
                this.mailError.SetError("Error getting field value: " + ex1.Message, (int)ReturnCode.cse_OtherError, ex1.Source);
                return "!!ERROR!!";
            }
            return returnVal;

        }

        /// <summary>
        /// Gets the specified field from a meeting request
        /// </summary>
        /// <param name="msg">The message to get the field from</param>
        /// <param name="field">the field to get</param>
        /// <remarks>GetField is a HELP built-in function</remarks>
        /// <returns>A string containing the contents of the field requested.</returns>
        public string GetField(MeetingRequest msg, string field)
        {
            // Accepts the same field names and produces the same output formats as the
            // EmailMessage overload, so meeting requests and ordinary mail can be read alike. A
            // change to one overload's mapping needs the same change in the other two to keep
            // their results consistent.
            string returnVal = "";
            this.mailError.ClearError();

            try
            {
                switch (field.ToLower())
                {
                    case "auto forwarded":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "bcc":
                        // Meeting requests expose the same recipient collections, so BCC joins
                        // with newlines exactly as it does for mail.
                        foreach (EmailAddress bccAddr in msg.BccRecipients)
                        {
                            if (returnVal == "")
                                returnVal = bccAddr.Address;
                            else
                                returnVal += "\n" + bccAddr.Address;
                        }
                        break;

                    case "billing information":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition billEPD = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8535, MapiPropertyType.String);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == billEPD)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "body":
                        // As in the mail overload, a null Body here ends in the general handler
                        // and returns "!!ERROR!!".
                        returnVal = msg.Body.Text;
                        break;

                    case "body format":
                        if (msg.Body != null)
                        {
                            BodyType retVal = msg.Body.BodyType;
                            if (retVal == BodyType.HTML)
                                returnVal = "HTML";
                            else
                                if (retVal == BodyType.Text)
                                    returnVal = "Plain Text";
                                else
                                    returnVal = "Unspecified";
                        }
                        break;

                    case "categories":
                        foreach (string category in msg.Categories)
                        {
                            if (returnVal == "")
                                returnVal = category;
                            else
                                returnVal += "\n" + category;

                        }
                        break;

                    case "cc":
                        foreach (EmailAddress ccAddr in msg.CcRecipients)
                        {
                            if (returnVal == "")
                                returnVal = ccAddr.Address;
                            else
                                returnVal += "\n" + ccAddr.Address;
                        }
                        break;

                    case "conversation index":
                        // Converted to uppercase hex two digits per byte, with "" for a null
                        // index.
                        returnVal = msg.ConversationIndex == null ? "" : Convert.ToHexString(msg.ConversationIndex);
                        break;

                    case "conversation topic":
                        returnVal = msg.ConversationTopic == null ? "" : msg.ConversationTopic;
                        break;

                    case "created":
                        DateTime t_created = msg.DateTimeCreated;
                        returnVal = Convert.ToString(msg.DateTimeCreated);
                        break;

                    case "defer until":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition epdDefer = new ExtendedPropertyDefinition(0x000F, MapiPropertyType.SystemTime);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == epdDefer)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "expires":
                        // Also depends on service being assigned; older requested versions give
                        // "Unsupported" rather than the error marker.
                        if (service.RequestedServerVersion < ExchangeVersion.Exchange2013)
                        {
                            returnVal = "Unsupported";
                            break;
                        }
                        returnVal = msg.RetentionDate == null ? "" : Convert.ToString(msg.RetentionDate);
                        break;

                    case "flag status":
                        if (msg.Flag != null)
                        {
                            ItemFlagStatus retVal = msg.Flag.FlagStatus;
                            if (retVal == ItemFlagStatus.Complete)
                                returnVal = "Complete";
                            else
                                if (retVal == ItemFlagStatus.Flagged)
                                    returnVal = "Flagged";
                                else
                                    if (retVal == ItemFlagStatus.NotFlagged)
                                        returnVal = "Not Flagged";
                                    else
                                        returnVal = "Undefined";
                        }
                        break;

                    case "flag icon":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "form name":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition epdForm = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == epdForm)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "from":
                    case "from1":
                    case "from2":
                        returnVal = msg.From == null ? "" : msg.From.Address;
                        break;

                    case "header":
                        // Each header line ends in CRLF, so a request with headers returns text
                        // ending in "\r\n".
                        foreach (InternetMessageHeader header in msg.InternetMessageHeaders)
                        {
                            returnVal += header.Name + ": " + header.Value + "\r\n";
                        }
                        break;

                    case "html body":
                        if (msg.Body.BodyType == BodyType.HTML)
                            returnVal = msg.Body.Text;
                        break;

                    case "is marked as task":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "importance":
                        if (msg.Importance == Importance.High)
                            returnVal = "High";
                        else
                            if (msg.Importance == Importance.Low)
                                returnVal = "Low";
                            else
                                returnVal = "Normal";
                        break;

                    case "mileage":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "message class":
                        returnVal = msg.ItemClass;
                        break;

                    case "modify":
                        DateTime t_mod = msg.LastModifiedTime;
                        returnVal = Convert.ToString(msg.LastModifiedTime);
                        break;

                    case "originator delivery requested":
                        returnVal = msg.IsDeliveryReceiptRequested ? "True" : "False";
                        break;

                    case "receipt requested":
                        returnVal = msg.IsReadReceiptRequested ? "True" : "False";
                        break;

                    case "received time":
                    case "received":
                        DateTime t_received;
                        // A missing receive time gives "" instead of throwing, through
                        // TryGetProperty.
                        bool received = msg.TryGetProperty<DateTime>(ItemSchema.DateTimeReceived, out t_received);
                        if (received)
                            returnVal = t_received.ToString();
                        else
                            returnVal = "";
                        break;

                    case "remote status":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition remStatus = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8511, MapiPropertyType.Long);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == remStatus)
                                {
                                    // Same 0 to 4 mapping as for mail; other stored numbers read
                                    // as "None".
                                    long status = (long)ep.Value;
                                    switch (status)
                                    {
                                        case 0:
                                            returnVal = "None";
                                            break;
                                        case 1:
                                            returnVal = "Unmarked";
                                            break;
                                        case 2:
                                            returnVal = "Marked for Download";
                                            break;
                                        case 3:
                                            returnVal = "Marked for Copy";
                                            break;
                                        case 4:
                                            returnVal = "Marked for Delete";
                                            break;
                                        default:
                                            returnVal = "None";
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;

                    case "rtf body":
                        if (msg.Body.BodyType == BodyType.Text)
                            returnVal = msg.Body.Text;
                        break;

                    case "sensitivity":
                        Sensitivity retSens = msg.Sensitivity;
                        switch (msg.Sensitivity)
                        {
                            case Sensitivity.Normal:
                                returnVal = "Normal";
                                break;
                            case Sensitivity.Personal:
                                returnVal = "Personal";
                                break;
                            case Sensitivity.Private:
                                returnVal = "Private";
                                break;
                            case Sensitivity.Confidential:
                                returnVal = "Confidential";
                                break;
                            default:
                                returnVal = "Normal";
                                break;
                        }
                        break;

                    case "sent on":
                    case "sent":
                        DateTime t_sent = msg.DateTimeSent;
                        returnVal = Convert.ToString(msg.DateTimeSent);
                        break;

                    case "size":
                        returnVal = Convert.ToString(msg.Size);
                        break;

                    case "subject":
                        returnVal = msg.Subject == null ? "" : msg.Subject;
                        break;

                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "to":
                        foreach (EmailAddress toAddr in msg.ToRecipients)
                        {
                            if (returnVal == "")
                                returnVal = toAddr.Address;
                            else
                                returnVal += "\n" + toAddr.Address;
                        }
                        break;

                    case "unread":
                        returnVal = msg.IsRead ? "True" : "False";
                        break;

                    case "voting response":
                        if (msg.VotingInformation != null)
                            returnVal = msg.VotingInformation.VotingResponse == null ? "" : msg.VotingInformation.VotingResponse;
                        break;

                    default:
                        // Unknown names give the marker together with ObjectNotFound in the error
                        // object.
                        this.mailError.SetError("Invalid field name specified", (int)ReturnCode.ObjectNotFound, "GetField");
                        returnVal = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)
            {
                // Missing keys give "" with no error recorded, matching the mail overload.
                returnVal = "";
            }
            catch (PropertyException)
            {
                returnVal = "";
            }
            catch (Exception ex1)
            {
                // Unexpected failures return the marker immediately, with the exception text kept
                // for GetLastError.
                this.mailError.SetError("Error getting field value: " + ex1.Message, (int)ReturnCode.cse_OtherError, ex1.Source);
                return "!!ERROR!!";
            }
            return returnVal;

        }

        /// <summary>
        /// Gets the specified field from a meeting response
        /// </summary>
        /// <param name="msg">The message to get the field from</param>
        /// <param name="field">the field to get</param>
        /// <remarks>GetField is a HELP built-in function</remarks>
        /// <returns>A string containing the contents of the field requested.</returns>
        public string GetField(MeetingResponse msg, string field)
        {
            // Third copy of the same field mapping, here for meeting responses; the cases and
            // their outputs match the other two overloads, so edits to one need the same edit
            // here.
            string returnVal = "";
            this.mailError.ClearError();

            try
            {
                switch (field.ToLower())
                {
                    case "auto forwarded":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "bcc":
                        // BCC addresses are joined one per line, as in the other overloads.
                        foreach (EmailAddress bccAddr in msg.BccRecipients)
                        {
                            if (returnVal == "")
                                returnVal = bccAddr.Address;
                            else
                                returnVal += "\n" + bccAddr.Address;
                        }
                        break;

                    case "billing information":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition billEPD = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8535, MapiPropertyType.String);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == billEPD)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "body":
                        // Reads the body text without a null check; a null Body ends in the
                        // general handler.
                        returnVal = msg.Body.Text;
                        break;

                    case "body format":
                        if (msg.Body != null)
                        {
                            BodyType retVal = msg.Body.BodyType;
                            if (retVal == BodyType.HTML)
                                returnVal = "HTML";
                            else
                                if (retVal == BodyType.Text)
                                    returnVal = "Plain Text";
                                else
                                    returnVal = "Unspecified";
                        }
                        break;

                    case "categories":
                        foreach (string category in msg.Categories)
                        {
                            if (returnVal == "")
                                returnVal = category;
                            else
                                returnVal += "\n" + category;

                        }
                        break;

                    case "cc":
                        foreach (EmailAddress ccAddr in msg.CcRecipients)
                        {
                            if (returnVal == "")
                                returnVal = ccAddr.Address;
                            else
                                returnVal += "\n" + ccAddr.Address;
                        }
                        break;

                    case "conversation index":
                        returnVal = msg.ConversationIndex == null ? "" : Convert.ToHexString(msg.ConversationIndex);
                        break;

                    case "conversation topic":
                        returnVal = msg.ConversationTopic == null ? "" : msg.ConversationTopic;
                        break;

                    case "created":
                        DateTime t_created = msg.DateTimeCreated;
                        returnVal = Convert.ToString(msg.DateTimeCreated);
                        break;

                    case "defer until":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition epdDefer = new ExtendedPropertyDefinition(0x000F, MapiPropertyType.SystemTime);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == epdDefer)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "expires":
                        // The version test reads service, which must have been assigned through
                        // ExchService before this call.
                        if (service.RequestedServerVersion < ExchangeVersion.Exchange2013)
                        {
                            returnVal = "Unsupported";
                            break;
                        }
                        returnVal = msg.RetentionDate == null ? "" : Convert.ToString(msg.RetentionDate);
                        break;

                    case "flag status":
                        if (msg.Flag != null)
                        {
                            ItemFlagStatus retVal = msg.Flag.FlagStatus;
                            if (retVal == ItemFlagStatus.Complete)
                                returnVal = "Complete";
                            else
                                if (retVal == ItemFlagStatus.Flagged)
                                    returnVal = "Flagged";
                                else
                                    if (retVal == ItemFlagStatus.NotFlagged)
                                        returnVal = "Not Flagged";
                                    else
                                        returnVal = "Undefined";
                        }
                        break;

                    case "flag icon":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "form name":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition epdForm = new ExtendedPropertyDefinition(0x001A, MapiPropertyType.String);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == epdForm)
                                {
                                    returnVal = ep.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;

                    case "from":
                    case "from1":
                    case "from2":
                        returnVal = msg.From == null ? "" : msg.From.Address;
                        break;

                    case "header":
                        // Headers are concatenated as "Name: Value\r\n" in the order the
                        // collection returns them.
                        foreach (InternetMessageHeader header in msg.InternetMessageHeaders)
                        {
                            returnVal += header.Name + ": " + header.Value + "\r\n";
                        }
                        break;

                    case "html body":
                        if (msg.Body.BodyType == BodyType.HTML)
                            returnVal = msg.Body.Text;
                        break;

                    case "is marked as task":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "importance":
                        if (msg.Importance == Importance.High)
                            returnVal = "High";
                        else
                            if (msg.Importance == Importance.Low)
                                returnVal = "Low";
                            else
                                returnVal = "Normal";
                        break;

                    case "mileage":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "message class":
                        returnVal = msg.ItemClass;
                        break;

                    case "modify":
                        DateTime t_mod = msg.LastModifiedTime;
                        returnVal = Convert.ToString(msg.LastModifiedTime);
                        break;

                    case "originator delivery requested":
                        returnVal = msg.IsDeliveryReceiptRequested ? "True" : "False";
                        break;

                    case "receipt requested":
                        returnVal = msg.IsReadReceiptRequested ? "True" : "False";
                        break;

                    case "received time":
                    case "received":
                        DateTime t_received;
                        // A response with no receive time reads as "" rather than failing.
                        bool received = msg.TryGetProperty<DateTime>(ItemSchema.DateTimeReceived, out t_received);
                        if (received)
                            returnVal = t_received.ToString();
                        else
                            returnVal = "";
                        break;

                    case "remote status":
                        if (msg.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition remStatus = new ExtendedPropertyDefinition(new Guid(PSETID_Common), 0x8511, MapiPropertyType.Long);
                            foreach (ExtendedProperty ep in msg.ExtendedProperties)
                            {
                                if (ep.PropertyDefinition == remStatus)
                                {
                                    // The stored long is mapped back to the same words SetField
                                    // accepts for "remote status".
                                    long status = (long)ep.Value;
                                    switch (status)
                                    {
                                        case 0:
                                            returnVal = "None";
                                            break;
                                        case 1:
                                            returnVal = "Unmarked";
                                            break;
                                        case 2:
                                            returnVal = "Marked for Download";
                                            break;
                                        case 3:
                                            returnVal = "Marked for Copy";
                                            break;
                                        case 4:
                                            returnVal = "Marked for Delete";
                                            break;
                                        default:
                                            returnVal = "None";
                                            break;
                                    }
                                    break;
                                }
                            }
                        }
                        break;

                    case "rtf body":
                        if (msg.Body.BodyType == BodyType.Text)
                            returnVal = msg.Body.Text;
                        break;

                    case "sensitivity":
                        // Switches on the sensitivity directly; unlisted values report "Normal".
                        switch (msg.Sensitivity)
                        {
                            case Sensitivity.Normal:
                                returnVal = "Normal";
                                break;
                            case Sensitivity.Personal:
                                returnVal = "Personal";
                                break;
                            case Sensitivity.Private:
                                returnVal = "Private";
                                break;
                            case Sensitivity.Confidential:
                                returnVal = "Confidential";
                                break;
                            default:
                                returnVal = "Normal";
                                break;
                        }
                        break;

                    case "sent on":
                    case "sent":
                        DateTime t_sent = msg.DateTimeSent;
                        returnVal = Convert.ToString(msg.DateTimeSent);
                        break;

                    case "size":
                        returnVal = Convert.ToString(msg.Size);
                        break;

                    case "subject":
                        returnVal = msg.Subject == null ? "" : msg.Subject;
                        break;

                    case "task completed date":
                    case "task due date":
                    case "task start date":
                    case "task subject":
                    case "to do task ordinal":
                        this.mailError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        returnVal = "!!ERROR!!";
                        break;

                    case "to":
                        foreach (EmailAddress toAddr in msg.ToRecipients)
                        {
                            if (returnVal == "")
                                returnVal = toAddr.Address;
                            else
                                returnVal += "\n" + toAddr.Address;
                        }
                        break;

                    case "unread":
                        returnVal = msg.IsRead ? "True" : "False";
                        break;

                    case "voting response":
                        if (msg.VotingInformation != null)
                            returnVal = msg.VotingInformation.VotingResponse == null ? "" : msg.VotingInformation.VotingResponse;
                        break;

                    default:
                        // Unrecognised names return the marker with ObjectNotFound recorded.
                        this.mailError.SetError("Invalid field name specified", (int)ReturnCode.ObjectNotFound, "GetField");
                        returnVal = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)
            {
                // A KeyNotFoundException yields an empty result and leaves the error object
                // cleared.
                returnVal = "";
            }
            catch (PropertyException)
            {
                // A PropertyException likewise yields "", indistinguishable from an empty field.
                returnVal = "";
            }
            catch (Exception ex1)
            {
                // Other exceptions are recorded under cse_OtherError with the exception's Source
                // as the location.
                this.mailError.SetError("Error getting field value: " + ex1.Message, (int)ReturnCode.cse_OtherError, ex1.Source);
                return "!!ERROR!!";
            }
            return returnVal;

        }

        /// <summary>
        /// Deletes a mail message belonging to a specific mail folder
        /// </summary>
        /// <param name="recID">The unique ID of the record to delete</param>
        /// <param name="deleteMode">The delete option to use during the record deletion</param>
        /// <remarks>DeleteByID is an internal helper function</remarks>
        /// <returns>True if successful, false if not</returns>
        public bool DeleteByID(string recID, DeleteMode deleteMode)
        {
            // Binds the item by its unique ID and deletes it with the given mode. An item that no
            // longer exists counts as success, so deleting the same ID twice returns true both
            // times; any other failure returns false with the reason recorded.
            bool returnVal = false;
            this.mailError.ClearError();

            try
            {
                // Bind fetches the item from the server through service, which must already be
                // assigned; failures here go to the handler below.
                EmailMessage mailMessage = EmailMessage.Bind(service, new ItemId(recID));
                // A null result is treated the same as an item that is already gone.
                if (mailMessage == null)
                    return true;

                mailMessage.Delete(deleteMode);
                returnVal = true;
            }
            catch (Exception ex1)
            {
                // The as-cast with ?. yields null for any exception that is not a
                // ServiceResponseException, so only an ErrorItemNotFound response is treated as
                // success and every other failure takes the error path.
                if ((ex1 as ServiceResponseException)?.ErrorCode == ServiceError.ErrorItemNotFound) return true;
                this.mailError.SetError("Error deleting specific email: " + ex1.Message, (int)ReturnCode.cse_OtherError, ex1.Source);
                return false;
            }
            return returnVal;
        }

        /// <summary>
        /// Save a mail message
        /// </summary>
        /// <param name="msg">The mail message to save</param>
        /// <param name="optParam">Additional parameters. ("DontSend")</param>
        /// <remarks>Save is a HELP built-in function</remarks>
        /// <returns>The unique ID of the saved record (of its Sent Items copy when sent, "" if that copy isn't found), or "!!ERROR!!" if there was an error.</returns>
        public string Save(EmailMessage msg, string optParam)
        {
            // Works on a copy when msg already exists on the server, saves it, and unless told not
            // to, sends it and looks up its Sent Items copy by the SentMessageTag. The returned ID
            // is the saved message's own ID only in the DontSend case; after sending it is the
            // Sent Items item's ID, or "" when that item is not found in time.
            string returnVal = "";
            this.mailError.ClearError();

            try
            {       
                bool SendMessage = true;
                // An Id means msg was saved before; AtomicCopy builds a new unsaved message with
                // the same content and a fresh tag, and msg is rebound to it, so the caller's
                // object is left untouched and a separate item is saved and sent.
                if (msg.Id != null)
                    msg = AtomicCopy(msg);

                // Saving first gives the message an Id, which the DontSend branch returns and
                // which the send below works from.
                msg.Save();

                // A null optParam passes this test but equals neither spelling, so it sends, as
                // does any text other than the two DontSend spellings.
                if (optParam != "")
                {
                    // optParm has values DontSend or Dont Send
                    // Set this to define if the e-mail is to be sent after saving, or just save the e-mail
                    if (string.Equals(optParam, "DontSend", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(optParam, "Dont Send", StringComparison.OrdinalIgnoreCase))
                        SendMessage = false;
                }

                if (SendMessage)
                {
                    string sentMessageTag = "";
                    ExtendedPropertyDefinition propDef = new ExtendedPropertyDefinition(new Guid(PSETID_SentMessage), "SentMessageTag", MapiPropertyType.String);
                    // Matches by name only, ignoring the property set; if several properties
                    // match, the last one wins. A message with no tag from AtomicCopy or from
                    // SetField's "sentmessagetag" leaves sentMessageTag as "".
                    foreach (ExtendedProperty prop in msg.ExtendedProperties)
                    {
                        if (prop.PropertyDefinition.Name == "SentMessageTag")
                        {
                            sentMessageTag = prop.Value.ToString();
                        }
                    }

                    // Sends the message and keeps a copy in Sent Items; that copy has its own ID,
                    // which is why the search below is needed to return it.
                    msg.SendAndSaveCopy();

                    // Wait for Sent Items copy to be created
                    System.Threading.Thread.Sleep(1500);

                    // Get the version of the message in the Sent Items folder and return its id
                    ItemView view = new ItemView(5);
                    // Finds items whose tag equals the one read above; the view caps results at
                    // five and asks only for IDs plus the tag. The fixed 1500 ms sleep is the only
                    // wait, so a copy that appears later is missed and "" is returned without an
                    // error.
                    SearchFilter filter = new SearchFilter.IsEqualTo(propDef, sentMessageTag);
                    view.PropertySet = new PropertySet(BasePropertySet.IdOnly, propDef);
                    // Only the well-known Sent Items folder is searched.
                    FindItemsResults<Item> findResults = service.FindItems(WellKnownFolderName.SentItems, filter, view);

                    if (findResults != null)
                    {
                        // With several matches, whichever the server lists first is returned.
                        Item emailSent = findResults.Items.FirstOrDefault();
                        returnVal = (emailSent == null) ? "" : emailSent.Id.UniqueId;
                    }
                }
                else
                  returnVal = msg.Id.UniqueId;
            }
            catch (Exception ex1)
            {
                // Any failure, whether in saving, sending or searching, returns "!!ERROR!!" with
                // ItemSaveFailed, even when the message had already been sent before the search
                // failed.
                this.mailError.SetError("Error saving the record: " + ex1.Message, (int)ReturnCode.ItemSaveFailed, ex1.Source);
                return "!!ERROR!!";
            }
            return returnVal;

        }

        /// <summary>
        /// Saves the mail to a file in the EML format
        /// </summary>
        /// <param name="msg">The message to be saved</param>
        /// <param name="filePath">The full path of the file to save</param>
        /// <returns>True if successful, false if not</returns>
        public bool SaveAsEml(EmailMessage msg, string filePath)
        {
            // Writes the server's MIME content of msg to the given file after checking its
            // extension; it returns false with the error recorded on a bad extension or on any
            // load or write failure.
            this.mailError.ClearError();
            
            // make sure the file is the proper type
            if (filePath.Substring((filePath.Length - 4)).ToLower() != ".eml")
            {
                // The check compares the last four characters in lower case, so "Mail.EML" passes
                // while "mail.msg" fails here before anything is fetched from the server.
                this.mailError.SetError("Error saving the mail message: The file type must be a .EML file.", (int)ReturnCode.ItemSaveFailed, "SaveAsEML");
                return false;
            }

            // try saving the file and log any errors that occur
            try
            {
                 // Load msg to obtain the MimeContent
                msg.Load(new PropertySet(ItemSchema.MimeContent));

                // Write to disk
                MimeContent mimeContent = msg.MimeContent;
                // FileMode.Create replaces an existing file of the same name, so a repeated save
                // overwrites it; the using block disposes the stream even if Write throws.
                using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    // The whole MIME byte array is written in one call, from offset 0 for its full
                    // length.
                    fileStream.Write(mimeContent.Content, 0, mimeContent.Content.Length);
                    fileStream.Flush();
                    fileStream.Close();
                }
            }
            catch (Exception ex1)
            {
                // if something goes wrong then log the error and return the associated value.
                this.mailError.SetError("Error saving the mail message: " + ex1.Message, (int)ReturnCode.cse_OtherError, ex1.Source);
                // Load and file errors are recorded under cse_OtherError, distinct from the
                // ItemSaveFailed code used for a wrong extension.
                return false;
            }
        
            // if everything works then return true.
            return true;
        }

        /// <summary>
        /// Creates a custom field in an outgoing email message
        /// </summary>
        /// <param name="msg">The mail message that need the custom field</param>
        /// <param name="field">The name of the field to create</param>
        /// <param name="type">The type of the field to create</param>
        /// <remarks>CreateCustom is an internal helper function.</remarks>
        /// <returns>True if successful, false if not.</returns>
        public bool CreateCustomField(EmailMessage msg, string field, string type)
        {
            // Maps the type name to a MAPI type and adds a named property with a null value under
            // the custom set. Unknown types record InvalidParameter and return false without
            // throwing; other exceptions are rethrown. It does not clear the error object on
            // entry, so an earlier error stays in place after a successful call.
            bool returnVal = false;
            try
            {
                ExtendedPropertyDefinition EPD = null;
                switch (type.ToLower())
                {
                    case "currency":
                        // Currency fields use the Currency MAPI type; SetCustomField converts
                        // their values to decimal to match.
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        // Dates and times are stored as strings, so SetCustomField writes the
                        // caller's text unparsed and GetCustomField returns it unchanged.
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "duration":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "keywords":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "number":
                    case "integer":
                        // "number" and "integer" share the Integer type with "duration", so all
                        // three read and write Int32 values.
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "percent":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;
                    case "text":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "yesno":
                    case "boolean":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;
                    default:
                        this.mailError.SetError("Invalid custom field type specified", (int)ReturnCode.InvalidParameter, "CreateCustomField");
                        // Leaves EPD null, which is what makes the method return false below.
                        break;
                }

                if (EPD != null)
                {
                    // The property is added with a null value; SetCustomField supplies the real
                    // value later through the same set, name and type mapping.
                    msg.SetExtendedProperty(EPD, null);
                    returnVal = true;
                }
            }
            catch (Exception)
            {
                returnVal = false;
                // The exception goes on to the caller, so the false assigned just before is never
                // returned.
                throw;
            }
            return returnVal;
        }

        /// <summary>
        /// Sets the value of a custom field in an email message
        /// </summary>
        /// <param name="mail">The message that contains the field</param>
        /// <param name="field">The field to be set</param>
        /// <param name="value">The value to use for the field</param>
        /// <param name="type">The type of the field</param>
        /// <remarks>SetCustom is an internal helper function.</remarks>
        /// <returns>The result flag of the operation.</returns>
        public bool SetCustomField(EmailMessage mail, string field, string value, string type)
        {
            // Converts value to the CLR type that matches the field type and stores it under the
            // custom set. Example: "percent" with "12.5" stores the double 12.5 and "yesno" with
            // "True" stores true. Number parsing uses the current culture, text that cannot be
            // parsed throws, and such exceptions are rethrown to the caller.
            bool returnVal = false;
            try
            {
                ExtendedPropertyDefinition EPD = null;
                switch (type.ToLower())
                {
                    case "currency":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        // Currency values are passed as decimal; "12.50" becomes 12.50 where the
                        // current culture uses "." as the decimal separator.
                        mail.SetExtendedProperty(EPD, Convert.ToDecimal(value));
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        mail.SetExtendedProperty(EPD, value);
                        break;
                    case "duration":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        // Duration and number values become Int32, so "1.5" or a value beyond the
                        // Int32 range throws instead of being truncated.
                        mail.SetExtendedProperty(EPD, Convert.ToInt32(value));
                        break;
                    case "keywords":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        mail.SetExtendedProperty(EPD, value);
                        break;
                    case "number":
                    case "integer":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        mail.SetExtendedProperty(EPD, Convert.ToInt32(value));
                        break;
                    case "percent":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        // Percent values are stored as double without scaling, so "50" stores 50,
                        // not 0.5.
                        mail.SetExtendedProperty(EPD, Convert.ToDouble(value));
                        break;
                    case "text":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        mail.SetExtendedProperty(EPD, value);
                        break;
                    case "yesno":
                    case "boolean":
                        EPD = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        // Convert.ToBoolean accepts only "True" or "False" in any case; "yes" or
                        // "1" throws FormatException.
                        mail.SetExtendedProperty(EPD, Convert.ToBoolean(value));
                        break;
                    default:
                        this.mailError.SetError("Invalid field type specified", (int)ReturnCode.InvalidParameter, "SetCustomField");
                        break;
                }

                // A recognised type both builds EPD and writes the value, so a non-null EPD means
                // the write happened; an unknown type records InvalidParameter and returns false.
                if (EPD != null)
                    returnVal = true;
            }
            catch (Exception)
            {
                returnVal = false;
                throw;
            }
            return returnVal;

        }

        /// <summary>
        /// Gets the value of a custom field
        /// </summary>
        /// <param name="mail">The message that contains the field</param>
        /// <param name="field">The field to get</param>
        /// <param name="type">The field type</param>
        /// <remarks>GetCustom is an internal helper function.</remarks>
        /// <returns>The value of the field.</returns>
        public string GetCustomField(EmailMessage mail, string field, string type)
        {
            // Loads just the named custom property from the server and returns its value as text,
            // or "" when the message has no such property; failures are rethrown. Unknown type
            // names fall back to String here without recording an error, unlike the create and set
            // methods, which reject them.
            string returnVal = "!!ERROR!!";
            try
            {
                bool found = false;
                MapiPropertyType propType;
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

                // The definition must match the set, name and type the field was created with; a
                // field created as "percent" (Double) and read as "number" (Integer) produces a
                // different definition.
                ExtendedPropertyDefinition epd = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, propType);

                // Load fetches the Id plus this one property from the server, so mail must already
                // exist there.
                mail.Load(new PropertySet(BasePropertySet.IdOnly, epd));
                foreach (ExtendedProperty ep in mail.ExtendedProperties)
                {
                    string name = ep.PropertyDefinition.Name;
                    // Names compare case-insensitively and properties without a name are skipped;
                    // if several match, the last value wins.
                    if (name != null && name.ToLower() == field.ToLower())
                    {
                        // Convert.ToString formats numbers and dates with the current culture and
                        // turns null into "", so a field created but never set reads back as "".
                        returnVal = Convert.ToString(ep.Value);
                        found = true;
                    }
                }
                // Without a matching property the result is "" rather than the "!!ERROR!!" it
                // started as.
                if (!found)
                    returnVal = "";
            }
            catch (Exception)
            {
                // The marker is assigned, but the rethrow means the caller receives the exception,
                // not this value.
                returnVal = "!!ERROR!!";
                throw;
            }
            return returnVal;
        }

        /// <summary>
        /// Builds a new, unsaved message on service carrying the properties assigned below, the
        /// recipients and every extended property present on msg, then stamps a fresh random
        /// SentMessageTag. Save uses it so that a message which already has an Id is saved and sent
        /// as a new item that can be found again in Sent Items.
        /// </summary>
        public EmailMessage AtomicCopy(EmailMessage msg)
        {
            // Requires service to be assigned; the new message has no Id until it is saved.
            EmailMessage newMsg = new EmailMessage(service);
            newMsg.ArchiveTag = msg.ArchiveTag;
            newMsg.Body = msg.Body;
            newMsg.Categories = msg.Categories;
            newMsg.Culture = msg.Culture;
            newMsg.Flag = msg.Flag;
            newMsg.Importance = msg.Importance;
            newMsg.ItemClass = msg.ItemClass;
            newMsg.PolicyTag = msg.PolicyTag;
            newMsg.Sensitivity = msg.Sensitivity;
            newMsg.Subject = msg.Subject;
            newMsg.From = msg.From;
            newMsg.IsAssociated = msg.IsAssociated;
            newMsg.IsDeliveryReceiptRequested = msg.IsDeliveryReceiptRequested;
            newMsg.IsRead = msg.IsRead;
            newMsg.IsReadReceiptRequested = msg.IsReadReceiptRequested;
            newMsg.References = msg.References;
            newMsg.Sender = msg.Sender;

            foreach (EmailAddress newToRecipient in msg.ToRecipients)
            {
                // Skips an address the new To list already contains, so To entries that Contains
                // treats as equal end up only once.
                if (!newMsg.ToRecipients.Contains(newToRecipient))
                {
                    newMsg.ToRecipients.Add(newToRecipient);
                }
            }

            foreach (EmailAddress newCcRecipient in msg.CcRecipients)
            {
                if (!newMsg.ToRecipients.Contains(newCcRecipient))
                {
                    newMsg.CcRecipients.Add(newCcRecipient);
                }
            }

            foreach (EmailAddress newBccRecipient in msg.BccRecipients)
            {
                if (!newMsg.ToRecipients.Contains(newBccRecipient))
                {
                    newMsg.BccRecipients.Add(newBccRecipient);
                }
            }

            // Copies each extended property by its definition and value, so custom fields and any
            // earlier tag carry over; this runs before the new tag below, which then replaces any
            // copied SentMessageTag.
            foreach (ExtendedProperty exProp in msg.ExtendedProperties)
            {              
                newMsg.SetExtendedProperty(exProp.PropertyDefinition, exProp.Value);
            }

            // Used by Save to find the version of the message in the Sent Items folder
            ExtendedPropertyDefinition propDef = new ExtendedPropertyDefinition(new Guid(PSETID_SentMessage), "SentMessageTag", MapiPropertyType.String);
            // Random.Next with these bounds returns a value from Int32.MinValue up to
            // Int32.MaxValue minus one, giving tags such as "SentMessage:-1532" or
            // "SentMessage:20451".
            newMsg.SetExtendedProperty(propDef, "SentMessage:" + new Random().Next(Int32.MinValue, Int32.MaxValue));

            return newMsg;
        }



    }
}
