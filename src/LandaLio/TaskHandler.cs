/*
 * Reads and writes Exchange Web Services task items through case-insensitive text field names, so
 * callers work with plain strings instead of typed properties. SetField and GetField turn each
 * name into a built-in Task property or into an extended MAPI property defined by a property-set
 * GUID, an id and a type, converting text to and from that type. Custom fields live in one private
 * property set and are addressed by name. CreateCustomField, SetCustomField and GetCustomField
 * share the same table of type names. Failures that are not exceptions go into one shared EDError
 * object, read through GetLastError or ErrorObj; Save persists edits and DeleteByID removes an
 * item by id through the assigned ExchangeService.
 */
using System;
using System.Collections.Generic;
using Microsoft.Exchange.WebServices.Data;


namespace LandaLio
{
    /// <summary>
    /// Keeps no per-task state: every operation takes the Task it works on, so one instance can
    /// serve many items while the error holder and the service are shared across calls.
    /// </summary>
    class TaskHandler
    {
        /// <summary>
        /// Property-set GUIDs are kept as strings and parsed with new Guid on every use. SetField
        /// and GetField each build their own definitions from them, so the set, id and MAPI type
        /// used to write a property must match those used to read it back.
        /// </summary>
        private static string PSETID_Common = "{00062008-0000-0000-C000-000000000046}";
        private static string PSETID_Address = "{00062004-0000-0000-C000-000000000046}";
        private static string PSETID_Task = "{00062003-0000-0000-C000-000000000046}";
        /// <summary>
        /// Set that holds every custom field; within it, properties are keyed by field name rather
        /// than by numeric id, so changing this value would hide fields already written under it.
        /// </summary>
        private static string PSETID_Custom = "{2742AC92-CDE9-4F98-8694-BED9F9E0F4EB}";

        /// <summary>
        /// Read only by DeleteByID to bind the item; the other methods act through the Task they
        /// are given. It must be assigned through ExchService before DeleteByID is called.
        /// </summary>
        private ExchangeService service;
        /// <summary>
        /// Last-error record shared by all methods. Each recorded failure overwrites it and
        /// successful calls never clear it, so its message only means something right after a call
        /// has reported failure.
        /// </summary>
        private EDError taskError;

        /// <summary>
        /// Initializes a new instance of the TaskHandler class.
        /// </summary>
        public TaskHandler()
        {
            // The error holder is created here so every method can record errors without null
            // checks; the service stays unset until ExchService is assigned.
            taskError = new EDError();
        }

        /// <summary>
        /// Get the string description of the last error
        /// </summary>
        public string GetLastError()
        {
            // Returns whatever the most recent failing call stored, even if later calls succeeded.
            return taskError.GetError();
        }

        /// <summary>
        /// Write-only: the service can be assigned but not read back through this class.
        /// </summary>
        public ExchangeService ExchService
        {
            set { service = value; }
        }

        /// <summary>
        /// Exposes the same EDError instance that GetLastError reads from.
        /// </summary>
        public EDError ErrorObj
        {
            get { return taskError; }
        }

        /// <summary>
        /// Set a field on Task object
        /// </summary>
        /// <param name="theTask">Task to set the identified field within</param>
        /// <param name="field">The name of the field to set</param>
        /// <param name="value">The value to set.</param>
        public bool SetField(Task theTask, string field, string value)
        {
            // Starts true; only the read-only, unsupported, invalid-status and unknown-field
            // branches set it to false, and each records an error first.
            bool success = true;
            // Conversion and EWS exceptions are not turned into a false return; they are rethrown.
            // Callers therefore see true, false with an error recorded, or an exception.
            try
            {
                // Field names match in any letter case; a null field throws NullReferenceException
                // here, which the catch rethrows.
                switch (field.ToLower())
                {
                    case "% complete":
                        theTask.PercentComplete = Convert.ToDouble(value);
                        break;
                    case "actual work":
                        // Whole numbers only: "2.5" makes Convert.ToInt32 throw FormatException
                        // instead of rounding.
                        theTask.ActualWork = Convert.ToInt32(value);
                        break;
                    case "billing information":
                        // Stored as a string extended property with id 34101 in the common set;
                        // GetField rebuilds the same definition to find it again.
                        ExtendedPropertyDefinition billPropDef =
                            new ExtendedPropertyDefinition(new Guid(PSETID_Common), 34101, MapiPropertyType.String);
                        theTask.SetExtendedProperty(billPropDef, value);
                        break;
                    case "body":
                        theTask.Body = value;
                        break;
                    case "categories":
                        // Collections are only ever added to: a value already present is skipped,
                        // so setting "A" twice leaves one entry, and no branch removes entries.
                        if (theTask.Categories.Contains(value) == false)
                        {
                            theTask.Categories.Add(value);
                        }
                        break;
                    case "company":
                        if (theTask.Companies.Contains(value) == false)
                        {
                            theTask.Companies.Add(value);
                        }
                        break;
                    case "complete":
                        // Convert.ToBoolean accepts "true" or "false" in any case; text such as
                        // "yes" throws FormatException.
                        if (Convert.ToBoolean(value) == true)
                        {
                            theTask.Status = TaskStatus.Completed;
                        }
                        else
                        {
                            // When marking not complete, the status comes from the percent already
                            // on the item: 50 gives InProgress and 0 gives NotStarted. If
                            // PercentComplete is not loaded, TryGetProperty returns false and
                            // NotStarted is used.
                            double theValue = 0.00;
                            bool isProperty = theTask.TryGetProperty(TaskSchema.PercentComplete, out theValue);
                            if (isProperty == true)
                            {
                                if (theValue > 0.00)
                                {
                                    theTask.Status = TaskStatus.InProgress;
                                }
                                else
                                {
                                    theTask.Status = TaskStatus.NotStarted;
                                }
                            }
                            else
                            {
                                theTask.Status = TaskStatus.NotStarted;
                            }
                        }
                        break;
                    case "contacts":
                        if (theTask.Contacts.Contains(value) == false)
                        {
                            theTask.Contacts.Add(value);
                        }
                        break;
                    case "date completed":
                        // An empty string clears the date by assigning null. Any other text must
                        // parse as a date in the current culture or FormatException is thrown.
                        if (value == "")
                        {
                            theTask.CompleteDate = null;
                        }
                        else
                        {
                            theTask.CompleteDate = Convert.ToDateTime(value);
                        }
                        break;
                    case "due date":
                        // Same rule as date completed: "" clears the due date, anything else must
                        // parse.
                        if (value == "")
                        {
                            theTask.DueDate = null;
                        }
                        else
                        {
                            theTask.DueDate = Convert.ToDateTime(value);
                        }
                        break;
                    case "form name":
                        ExtendedPropertyDefinition formName =
                            new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                        theTask.SetExtendedProperty(formName, value);
                        break;
                    case "importance":
                        // Accepts the full name or its first letter in any case. An unrecognised
                        // value such as "urgent" matches nothing, leaves Importance unchanged and
                        // still returns true.
                        switch (value.ToLower())
                        {
                            case "high":
                            case "h":
                                theTask.Importance = Importance.High;
                                break;
                            case "normal":
                            case "n":
                                theTask.Importance = Importance.Normal;
                                break;
                            case "low":
                            case "l":
                                theTask.Importance = Importance.Low;
                                break;
                        }
                        break;
                    case "message class":
                        ExtendedPropertyDefinition messageClass =
                            new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                        theTask.SetExtendedProperty(messageClass, value);
                        break;
                    case "mileage":
                        // Mileage is free text, stored without any parsing.
                        theTask.Mileage = value;
                        break;
                    case "owner":
                        // Owner can be read through GetField but not written; this records
                        // FieldROnly and returns false without touching the task.
                        taskError.SetError("The " + field + " field is read only.", (int)ReturnCode.FieldROnly, "SetField");
                        success = false;
                        break;
                    case "reminder":
                        theTask.IsReminderSet = Convert.ToBoolean(value);
                        break;
                    case "reminder override default":
                        // Unsupported fields are recognised by name, so they report
                        // FieldUnsupported instead of falling through to the unknown-field error.
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "reminder sound":
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "reminder sound file":
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "reminder time":
                        // No empty-string case here: "" throws FormatException instead of clearing
                        // the reminder time, unlike the date fields.
                        theTask.ReminderDueBy = Convert.ToDateTime(value);
                        break;
                    case "role":
                        ExtendedPropertyDefinition roleDef =
                            new ExtendedPropertyDefinition(new Guid(PSETID_Task), 33063, MapiPropertyType.Long);
                        theTask.SetExtendedProperty(roleDef, Convert.ToInt32(value));
                        break;
                    case "schedule + priority":
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "SetField");
                        success = false;
                        break;
                    case "sensitivity":
                        // Unlike importance, an unrecognised sensitivity does not leave the value
                        // alone; it falls back to Normal.
                        switch (value.ToLower())
                        {
                            case "confidential":
                                theTask.Sensitivity = Sensitivity.Confidential;
                                break;
                            case "normal":
                                theTask.Sensitivity = Sensitivity.Normal;
                                break;
                            case "personal":
                                theTask.Sensitivity = Sensitivity.Personal;
                                break;
                            case "private":
                                theTask.Sensitivity = Sensitivity.Private;
                                break;
                            default:
                                theTask.Sensitivity = Sensitivity.Normal;
                                break;
                        }
                        break;
                    case "start date":
                        // Same empty-clears rule as the other dates, written as a conditional; the
                        // cast lets null and a DateTime share one expression type.
                        theTask.StartDate = (value == "") ? (DateTime?)null : Convert.ToDateTime(value);
                        break;
                    case "status":
                        // Only these five names are accepted, in any case and with the spaces
                        // shown. Anything else, such as "done", records InvalidParameter and
                        // returns false without changing the status.
                        if (value.ToLower() == "completed")
                        {
                            theTask.Status = TaskStatus.Completed;
                        }
                        else if (value.ToLower() == "deferred")
                        {
                            theTask.Status = TaskStatus.Deferred;
                        }
                        else if (value.ToLower() == "in progress")
                        {
                            theTask.Status = TaskStatus.InProgress;
                        }
                        else if (value.ToLower() == "not started")
                        {
                            theTask.Status = TaskStatus.NotStarted;
                        }
                        else if (value.ToLower() == "waiting on others")
                        {
                            theTask.Status = TaskStatus.WaitingOnOthers;
                        }
                        else
                        {
                            taskError.SetError("Invalid field value passed.", (int)ReturnCode.InvalidParameter, "SetField");
                            success = false;
                        }
                        break;
                    case "subject":
                        theTask.Subject = value;
                        break;
                    case "team task":
                        ExtendedPropertyDefinition teamTaskDef =
                            new ExtendedPropertyDefinition(new Guid(PSETID_Task), 33027, MapiPropertyType.Boolean);
                        theTask.SetExtendedProperty(teamTaskDef, Convert.ToBoolean(value));
                        break;
                    case "total work":
                        theTask.TotalWork = Convert.ToInt32(value);
                        break;
                    default:
                        // Unknown names record ObjectNotFound and return false instead of
                        // throwing.
                        taskError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "SetField");
                        success = false;
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions are rethrown without being recorded in taskError, so GetLastError
                // will not describe them.
                success = false;
                throw e;
            }
            return success;
        }

        /// <summary>
        /// Get the value of the identified field on a Task object
        /// </summary>
        /// <param name="theTask">Task to retrieve the identified field within</param>
        /// <param name="field">The name of the field to retrieve</param>
        /// <returns>Value of the identified field or a blank string if the field is empty.</returns>
        public string GetField(Task theTask, string field)
        {
            // Defaults to "", so a property that is absent, null or not among the loaded extended
            // properties reads as empty. "!!ERROR!!" is kept for unsupported or unknown field
            // names.
            string retVal = "";

            try
            {
                switch (field.ToLower())
                {
                    case "% complete":
                        // Formatted with double.ToString in the current culture; 50 gives "50".
                        retVal = theTask.PercentComplete.ToString();
                        break;
                    case "actual work":
                        retVal = (theTask.ActualWork == null ? "" : theTask.ActualWork.ToString());
                        break;
                    case "billing information":
                        // Only extended properties already loaded on the item are searched. If the
                        // task was fetched without this definition, nothing matches and "" is
                        // returned even if the server holds a value.
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition billPropDef =
                                new ExtendedPropertyDefinition(new Guid(PSETID_Common), 34101, MapiPropertyType.String);
                            // Compares each loaded property's definition with one rebuilt from the
                            // same set, id and type, and stops at the first match.
                            foreach (ExtendedProperty extendedProperty in theTask.ExtendedProperties)
                            {
                                if (extendedProperty.PropertyDefinition == billPropDef)
                                {
                                    retVal = extendedProperty.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "body":
                        // Returns Body.Text, the body content as held on the item, in whatever
                        // format it has.
                        retVal = (theTask.Body == null ? "" : theTask.Body.Text);
                        break;
                    case "categories":
                        // Multi-valued fields are joined with a newline: categories "A" and "B"
                        // give "A\nB", and an empty list gives "".
                        foreach (string theCategory in theTask.Categories)
                        {
                            if (retVal == "")
                            {
                                retVal = theCategory;
                            }
                            else
                            {
                                retVal = retVal + "\n" + theCategory;
                            }
                        }
                        break;
                    case "company":
                        foreach (string theCompany in theTask.Companies)
                        {
                            if (retVal == "")
                            {
                                retVal = theCompany;
                            }
                            else
                            {
                                retVal = retVal + "\n" + theCompany;
                            }
                        }
                        break;
                    case "complete":
                        // Reads IsComplete from the item rather than Status, and always answers
                        // "True" or "False".
                        if (theTask.IsComplete == true)
                        {
                            retVal = "True";
                        }
                        else
                        {
                            retVal = "False";
                        }
                        break;
                    case "contacts":
                        foreach (string theContact in theTask.Contacts)
                        {
                            if (retVal == "")
                            {
                                retVal = theContact;
                            }
                            else
                            {
                                retVal = retVal + "\n" + theContact;
                            }
                        }
                        break;
                    case "date completed":
                        // A null date gives ""; otherwise the value is formatted in the current
                        // culture.
                        retVal = (theTask.CompleteDate == null ? "" : theTask.CompleteDate.ToString());
                        break;
                    case "due date":
                        retVal = (theTask.DueDate == null ? "" : theTask.DueDate.ToString());
                        break;
                    case "form name":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition formName =
                                new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                            foreach (ExtendedProperty extendedProperty in theTask.ExtendedProperties)
                            {
                                if (extendedProperty.PropertyDefinition == formName)
                                {
                                    retVal = extendedProperty.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "importance":
                        // Any importance other than High or Normal is reported as "Low".
                        if (theTask.Importance == Importance.High)
                        {
                            retVal = "High";
                        }
                        else if (theTask.Importance == Importance.Normal)
                        {
                            retVal = "Normal";
                        }
                        else
                        {
                            retVal = "Low";
                        }
                        break;
                    case "message class":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition messageClass =
                                new ExtendedPropertyDefinition(26, MapiPropertyType.String);
                            foreach (ExtendedProperty extendedProperty in theTask.ExtendedProperties)
                            {
                                if (extendedProperty.PropertyDefinition == messageClass)
                                {
                                    retVal = extendedProperty.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "mileage":
                        retVal = (theTask.Mileage == null ? "" : theTask.Mileage.ToString());
                        break;
                    case "owner":
                        // Readable here although SetField refuses to write it.
                        retVal = (theTask.Owner == null ? "" : theTask.Owner.ToString());
                        break;
                    case "reminder":
                        retVal = (theTask.IsReminderSet == true ? "True" : "False");
                        break;
                    case "reminder override default":
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        // Unsupported fields return the "!!ERROR!!" marker and record
                        // FieldUnsupported, so the caller can tell them apart from an empty value.
                        retVal = "!!ERROR!!";
                        break;
                    case "reminder sound":
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "reminder sound file":
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "reminder time":
                        // ReminderDueBy is formatted directly, with no empty-value case.
                        retVal = theTask.ReminderDueBy.ToString();
                        break;
                    case "role":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition roleDef =
                                new ExtendedPropertyDefinition(new Guid(PSETID_Task), 33063, MapiPropertyType.Long);
                            foreach (ExtendedProperty extendedProperty in theTask.ExtendedProperties)
                            {
                                if (extendedProperty.PropertyDefinition == roleDef)
                                {
                                    retVal = extendedProperty.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "schedule + priority":
                        taskError.SetError("The " + field + " field is unsupported.", (int)ReturnCode.FieldUnsupported, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                    case "sensitivity":
                        // Anything other than Confidential, Personal or Private reads as "Normal",
                        // matching SetField's fallback.
                        if (theTask.Sensitivity == Sensitivity.Confidential)
                        {
                            retVal = "Confidential";
                        }
                        else if (theTask.Sensitivity == Sensitivity.Personal)
                        {
                            retVal = "Personal";
                        }
                        else if (theTask.Sensitivity == Sensitivity.Private)
                        {
                            retVal = "Private";
                        }
                        else
                        {
                            retVal = "Normal";
                        }
                        break;
                    case "start date":
                        retVal = (theTask.StartDate == null ? "" : theTask.StartDate.ToString());
                        break;
                    case "status":
                        // These names mirror the ones SetField accepts, so a value read here can
                        // be written back unchanged; a status outside these five leaves "".
                        if (theTask.Status == TaskStatus.Completed)
                        {
                            retVal = "Completed";
                        }
                        else if (theTask.Status == TaskStatus.Deferred)
                        {
                            retVal = "Deferred";
                        }
                        else if (theTask.Status == TaskStatus.InProgress)
                        {
                            retVal = "In Progress";
                        }
                        else if (theTask.Status == TaskStatus.NotStarted)
                        {
                            retVal = "Not Started";
                        }
                        else if (theTask.Status == TaskStatus.WaitingOnOthers)
                        {
                            retVal = "Waiting On Others";
                        }
                        break;
                    case "subject":
                        retVal = (theTask.Subject == null ? "" : theTask.Subject.ToString());
                        break;
                    case "team task":
                        if (theTask.ExtendedProperties.Count > 0)
                        {
                            ExtendedPropertyDefinition teamTaskDef =
                                new ExtendedPropertyDefinition(new Guid(PSETID_Task), 33027, MapiPropertyType.Boolean);
                            foreach (ExtendedProperty extendedProperty in theTask.ExtendedProperties)
                            {
                                if (extendedProperty.PropertyDefinition == teamTaskDef)
                                {
                                    retVal = extendedProperty.Value.ToString();
                                    break;
                                }
                            }
                        }
                        break;
                    case "total work":
                        retVal = (theTask.TotalWork == null ? "" : theTask.TotalWork.ToString());
                        break;
                    default:
                        // Unknown names record ObjectNotFound and return "!!ERROR!!" instead of
                        // throwing.
                        taskError.SetError("No field found with the name " + field, (int)ReturnCode.ObjectNotFound, "GetField");
                        retVal = "!!ERROR!!";
                        break;
                }
            }
            catch (KeyNotFoundException)
            {
                // Either of these exceptions during a read yields "" instead of reaching the
                // caller or being recorded.
                retVal = "";
            }
            catch (PropertyException)
            {
                retVal = "";
            }
            catch (Exception e)
            {
                // Any other exception is rethrown without anything being recorded in taskError.
                throw e;
            }

            return retVal;
        }

        public bool DeleteByID(string recID, DeleteMode deleteMode)
        {
            bool success = false;

            try
            {
                // Binding uses the service field, so ExchService must be assigned first; recID is
                // an EWS item id, such as the one Save returns.
                Task taskDelete = Microsoft.Exchange.WebServices.Data.Task.Bind(service, new ItemId(recID));


                // A null result is treated like a missing item: nothing to delete counts as
                // success.
                if (taskDelete == null)
                {
                    return true; // Item not found, so consider this a success
                }
                else
                {
                    // deleteMode is passed straight to EWS and decides how the server removes the
                    // item.
                    taskDelete.Delete(deleteMode);
                    success = true;
                }
            }
            catch (Exception e)
            {
                // An ErrorItemNotFound response also returns true, so deleting an id that is
                // already gone succeeds and repeated calls with the same id cause no error. Any
                // other failure, including a non-service exception where the cast yields null, is
                // rethrown.
                if ((e as ServiceResponseException)?.ErrorCode == ServiceError.ErrorItemNotFound) return true;
                throw e;
            }

            return success;
        }

        /// <summary>
        /// Save the passed task
        /// </summary>
        /// <param name="theTask">Task  to save</param>
        /// <param name="optParam">Reserved for future use</param>
        /// <returns>String entryID of saved item.</returns>
        /// <remarks>
        /// optParam currently has no function. Reserved for future use.
        /// </remarks>
        public string Save(Task theTask, string optParam)
        {
            string newTaskID = "";

            try
            {
                // An item with an Id already exists on the server and is updated; one without has
                // never been saved and is created.
                if (theTask.Id != null)
                {
                    // AlwaysOverwrite writes the local changes over the server copy instead of
                    // failing on a version conflict.
                    theTask.Update(ConflictResolutionMode.AlwaysOverwrite);
                }
                else
                {
                    // Save with no folder argument creates the item in the mailbox's default
                    // folder for its item type.
                    theTask.Save();
                }
                // After either call the item has an Id, so this reads the id of a new or existing
                // item; it is the string DeleteByID accepts.
                newTaskID = theTask.Id.UniqueId;
            }
            catch (Exception e)
            {
                throw e;
            }

            return (newTaskID);
        }

        public bool CreateCustomField(Task theTask, string field, string type)
        {
            bool success = false;
            try
            {
                ExtendedPropertyDefinition extPropDef = null;

                // The type names map to MAPI types shared with SetCustomField and GetCustomField:
                // date, time and datetime are stored as strings, while duration, number and
                // integer are stored as integers.
                switch (type.ToLower())
                {
                    case "currency":
                        // A named property in the custom set keyed by the field text, so the same
                        // name with a different MAPI type gives a different definition.
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "duration":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "keywords":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "number":
                    case "integer":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        break;
                    case "percent":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        break;
                    case "text":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        break;
                    case "yesno":
                    case "boolean":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        break;

                    default:
                        // An unknown type records InvalidParameter and leaves extPropDef null, so
                        // the method returns false without touching the task.
                        taskError.SetError("Invalid Custom Field type specified", (int)ReturnCode.InvalidParameter, "CreateCustomField");
                        break;
                }

                if (extPropDef != null)
                {
                    // Attaches the property to the local item with a null value; Save is what
                    // sends item changes to the server.
                    theTask.SetExtendedProperty(extPropDef, null);
                    success = true;
                }
            }
            catch (Exception e)
            {
                success = false;
                throw e;
            }

            return (success);
        }

        public bool SetCustomField(Task theTask, string field, string value, string type)
        {
            bool success = false;
            try
            {
                ExtendedPropertyDefinition extPropDef = null;

                switch (type.ToLower())
                {
                    case "currency":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Currency);
                        theTask.SetExtendedProperty(extPropDef, Convert.ToDecimal(value));
                        break;
                    case "date":
                    case "time":
                    case "datetime":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        theTask.SetExtendedProperty(extPropDef, value);
                        break;
                    case "duration":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        theTask.SetExtendedProperty(extPropDef, Convert.ToInt32(value));
                        break;
                    case "keywords":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        theTask.SetExtendedProperty(extPropDef, value);
                        break;
                    case "number":
                    case "integer":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Integer);
                        theTask.SetExtendedProperty(extPropDef, Convert.ToInt32(value));
                        break;
                    case "percent":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Double);
                        theTask.SetExtendedProperty(extPropDef, Convert.ToDouble(value));
                        break;
                    case "text":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.String);
                        theTask.SetExtendedProperty(extPropDef, value);
                        break;
                    case "yesno":
                    case "boolean":
                        extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, MapiPropertyType.Boolean);
                        theTask.SetExtendedProperty(extPropDef, Convert.ToBoolean(value));
                        break;

                    default:
                        // Unknown types record InvalidParameter and return false; no property is
                        // written.
                        taskError.SetError("Invalid field type specified", (int)ReturnCode.InvalidParameter, "SetCustomField");
                        break;
                }

                // Success depends only on a definition having been built, because the value was
                // already stored inside the matching case.
                if (extPropDef != null)
                {
                    success = true;
                }
            }

            catch (Exception)
            {
                success = false;
                // Exceptions from conversion or SetExtendedProperty reach the caller without being
                // recorded in taskError.
                throw;
            }

            return (success);
        }

        public string GetCustomField(Task theTask, string field, string type)
        {
            // Starts as the error marker, but every path that returns normally replaces it.
            // Callers get the value, "" when the property is absent, or an exception.
            string retVal = "!!ERROR!!";
            try
            {
                bool found = false;

                MapiPropertyType mapiType;
                // Unlike Create and Set, an unknown type does not fail: it falls back to String. A
                // wrong type name can then build a definition that does not match the stored
                // property.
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

                ExtendedPropertyDefinition extPropDef = new ExtendedPropertyDefinition(new Guid(PSETID_Custom), field, mapiType);
                // Load fetches the id plus this one property from the server, so the task must
                // already have been saved and have an Id.
                theTask.Load(new PropertySet(BasePropertySet.IdOnly, extPropDef));
                // Matching is by name in any letter case, and the loop has no break, so the last
                // matching property wins. Id-tagged properties have a null Name, which the null
                // check skips.
                foreach (ExtendedProperty extendedProperty in theTask.ExtendedProperties)
                {
                    string xfield = extendedProperty.PropertyDefinition.Name;
                    if (xfield != null && xfield.ToLower() == field.ToLower())
                    {
                        // Convert.ToString turns a null value into "" and formats numbers in the
                        // current culture, so a decimal 12.5 may give "12.5" or "12,5".
                        retVal = Convert.ToString(extendedProperty.Value);
                        found = true;
                    }
                }
                // No matching property means the field was never set on this item, and that reads
                // as "" rather than the error marker.
                if (!found)
                {
                    retVal = "";
                }
            }
            catch (Exception)
            {
                retVal = "!!ERROR!!";
                throw;
            }
            return (retVal);
        }

    }
}
