/*
 * Runs one Exchange mailbox session through the EWS managed API as a stateful object. Authenticate
 * creates the ExchangeService, gives it to the per-type handlers and loads the root folder's
 * permissions. Callers then open a folder: by path, as a shared folder, as a mailbox root, or by
 * walking subfolders with GetFirstFolder and GetNextFolder. They also open a record: a new one,
 * one by id, or by walking items with GetFirstRecord and GetNextRecord. Field, attachment and save
 * calls act on that single open record by dispatching on the ExchRecordType string. Most public
 * methods clear edError first and report failure through it, plus a sentinel return that
 * GetLastError explains.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Data;
using LandaLio.Authentication;

namespace LandaLio
{
    /// <summary>
    /// All state lives in instance fields, so callers must work through one instance in order.
    /// Authenticate comes first, then folder calls, then record calls. Each call reads what earlier
    /// calls left in ExchFolder, ExchRecord, searchFilter and the paging fields.
    /// </summary>
    public class ExchangeDirect
    {
        //EDOps enum used for quicker permissions checking
        private enum EDOps
        {
            /// <summary>
            /// HasSufficientPerms checks each member against one flag of authUserPerms. Create
            /// needs CanCreateItems, read needs FullDetails read access, delete and modify need
            /// scope All, and folder create needs CanCreateSubFolders.
            /// </summary>
            opCreate,
            opRead,
            opDelete,
            opModify,
            opFolderCreate
        }

        //Variable defines the number of records retrieved at a time from the server
        private const int searchPageSize = 100;

        //Field and item handlers
        private MailHandler mail;
        /// <summary>
        /// The handlers hold the type-specific field, custom-field and save logic. They are built
        /// empty in the constructor, and contacts, tasks, mail and events get ExchService in
        /// Authenticate.
        /// </summary>
        private ContactHandler contacts;
        private CalendarHandler events;
        private TaskHandler tasks;
        /// <summary>
        /// Unlike the other four handlers, this one is not given ExchService in Authenticate. Every
        /// call here passes it the EmailMessage that holds the note.
        /// </summary>
        private NotesHandler notes;

        //Exchange service
        private ExchangeService service;

        //Last known error
        private EDError edError;

        //Exchange variables
        private object ExchRecord;
        /// <summary>
        /// Holds one of "Contact", "Mail", "Event", "Task", "Note", "MtgRequest", "MtgResponse",
        /// "TaskRequest" or "Journal", or "" when nothing is open. The dispatch switches compare
        /// against these exact spellings, so a new type must be added here and in every switch.
        /// </summary>
        private String ExchRecordType;
        /// <summary>
        /// The currently open folder. Authenticate and OpenRootFolder point it at the mailbox root,
        /// and GetFirstFolder and GetNextFolder move it through the subtree. OpenFolder sets it to
        /// null when the path is not found.
        /// </summary>
        private Folder ExchFolder;
        /// <summary>
        /// Set to "Calendar", "Contacts", "Mail", "Journal", "Tasks", "Notes" or "" by the
        /// folder-opening methods. NewRecord matches substrings of it, for example "Contacts"
        /// contains "Contact" and "Tasks" contains "Task".
        /// </summary>
        private String ExchFolderType;
        /// <summary>
        /// The message-folder root of the authenticated or most recently opened mailbox.
        /// GetFullFolderPath stops climbing at its display name, and GetFolderByPath starts from it
        /// when a path begins with "/".
        /// </summary>
        private Folder RootFolder;
        /// <summary>
        /// The base folder for GetFirstFolder's deep search. GetNextFolder requests further pages
        /// from it, so it stays fixed while ExchFolder moves from one subfolder to the next.
        /// </summary>
        private Folder ParentFolder;
        /// <summary>
        /// Set by FilterByLastModified and applied by GetFirstRecord, by GetNextRecord when it
        /// fetches a later page, and by GetRecordCount. GetFirstFolder, GetNextFolder, OpenFolder
        /// and OpenRootFolder clear it.
        /// </summary>
        private Microsoft.Exchange.WebServices.Data.SearchFilter.IsGreaterThanOrEqualTo searchFilter;

        //Permissions variables
        public FolderPermissionCollection folderPerms;              //All Exchange folderpermissions for the user folderperm retrieved during authentication
        /// <summary>
        /// Found in Authenticate and OpenRootFolder by StandardUser.Default, or in GetDefaultPerms
        /// by display name. It is null when the collection has no such entry.
        /// </summary>
        public FolderPermission defaultPerms;                       //Returns the Exchange permissions for the default user
        /// <summary>
        /// The entry whose primary SMTP address matches AuthenticatedUser, ignoring case, or else
        /// defaultPerms. HasSufficientPerms reads it only when RootFolderUser differs from
        /// AuthenticatedUser.
        /// </summary>
        public FolderPermission authUserPerms;                      //Returns the Exchange permissions for the authenticated user
        /// <summary>
        /// Set to the email passed to Authenticate. OpenRootFolder compares against it when it
        /// looks up permissions in another mailbox.
        /// </summary>
        public string AuthenticatedUser;
        /// <summary>
        /// The mailbox whose root is open. Authenticate makes it equal to AuthenticatedUser, so
        /// every permission check passes, and OpenRootFolder changes it. SendMail also uses it as
        /// the From address.
        /// </summary>
        public string RootFolderUser;

        //For pagination purposes- we store the list of requested folders
        private FindFoldersResults folderList;
        /// <summary>
        /// The current page of items, of at most searchPageSize entries. GetNextRecord replaces it
        /// with the next page when the index runs off the end.
        /// </summary>
        private FindItemsResults<Item> itemList;
        /// <summary>
        /// The position of the folder just returned: 0 after GetFirstFolder. GetNextFolder
        /// pre-increments it before reading, and it is reset to -1 after a new page so the next
        /// read lands on 0.
        /// </summary>
        private int folderListIndex;
        /// <summary>
        /// The position of the next item to return, not the one just returned: 1 after
        /// GetFirstRecord. GetNextRecord post-increments it, and it is reset to 0 after a new page.
        /// </summary>
        private int itemListIndex;
        /// <summary>
        /// Kept between calls so GetNextFolder can advance its Offset by searchPageSize and repeat
        /// the same deep, id-only search.
        /// </summary>
        FolderView glblFolderView;
        /// <summary>
        /// Kept between calls so GetNextRecord can set its Offset to the server's NextPageOffset
        /// and request the next page of the same size.
        /// </summary>
        ItemView glblItemView;
        /// <summary>
        /// Set true once the last folder of the last page has been returned; GetNextFolder then
        /// answers "End".
        /// </summary>
        bool AtEndOfFolderList;
        /// <summary>
        /// Set true once no further item pages exist or the last item has been handed out;
        /// GetNextRecord then answers "End".
        /// </summary>
        bool AtEndOfItemList;

        // Exchange direct constructor- initializes internal values and objects
        public ExchangeDirect()
        {
            // The handlers are created without a service; Authenticate wires the service into them
            // later.
            mail = new MailHandler();
            contacts = new ContactHandler();
            events = new CalendarHandler();
            tasks = new TaskHandler();
            notes = new NotesHandler();

            edError = new EDError();
            edError.ClearError();

            ClearOpStates();

            // These starting values make HasOpenedRecord and HasOpenedFolder false until
            // Authenticate points ExchFolder at the root. They match what ResetState restores.
            ExchRecord = null;
            ExchRecordType = "";
            ExchFolder = null;
            ExchFolderType = "";
            folderList = null;
            // -1 means no folder page has been read yet; GetFirstFolder sets it to 0.
            folderListIndex = -1;
            AtEndOfFolderList = false;
            itemList = null;
            itemListIndex = -1;
            AtEndOfItemList = false;
            searchFilter = null;
            folderPerms = null;
        }

        /**
         * Helper functions
         */
        //Checks to see if the service has been created
        //Return value - true or false
        private bool IsAuthenticated
        {
            // Every public method except Authenticate, GetLastError and GetFolderByPath checks
            // this first. It only inspects the locally held service and makes no server call.
            get { if (service == null || service.Url.AbsolutePath == "") { return false; } return true; }
        }

        //Checks to see if an Exchange record is currently open.
        //Return value - true or false
        private bool HasOpenedRecord
        {
            // Both parts must be set. NewRecord with an invalid type leaves them as they were, and
            // a "Journal" record counts as open even though most dispatchers reject that type.
            get { if (ExchRecord == null || ExchRecordType == "") { return false; } return true; }
        }

        //Checks to see if an Exchange folder is currently open
        // Return value - true or false
        private bool HasOpenedFolder
        {
            // This is true right after Authenticate, because Authenticate opens the mailbox root
            // as the current folder.
            get { if (ExchFolder == null) { return false; } return true; }
        }

        //Clears all known operation states.
        private void ClearOpStates()
        {
        }

        //Retrieves the default folder permissions for the authentication
        //Out - the list of default permissions for the selected folder
        private void GetDefaultPerms(FolderPermissionCollection permset)
        {
            // Scans the whole collection without breaking, so the last entry named exactly
            // "Default" or "default" wins. The result stays null if no entry has either name.
            defaultPerms = null;
            foreach (FolderPermission iter in permset)
            {
                if (iter.UserId.DisplayName == "Default" || iter.UserId.DisplayName == "default")
                {
                    defaultPerms = iter as FolderPermission;
                }
            }
        }

        //Returns the well known folder name for the respective shared folder number
        //In - the number of the shared folder
        //Out - a WellKnown folder name enum constant of the folder type
        private WellKnownFolderName GetSharedFolderName(Int32 num)
        {
            // Root is the fallback, so any number not listed, for example 7, yields the mailbox
            // root. For example, 9 gives Calendar and 23 gives JunkEmail. This numbering differs
            // from GetDefaultFolderName's, where 9 means Tasks.
            WellKnownFolderName fldrType = WellKnownFolderName.Root;
            switch (num)
            {
                case 6:
                    fldrType = WellKnownFolderName.Inbox;
                    break;
                case 9:
                    fldrType = WellKnownFolderName.Calendar;
                    break;
                case 10:
                    fldrType = WellKnownFolderName.Contacts;
                    break;
                case 11:
                    fldrType = WellKnownFolderName.Journal;
                    break;
                case 12:
                    fldrType = WellKnownFolderName.Notes;
                    break;
                case 13:
                    fldrType = WellKnownFolderName.Tasks;
                    break;
                case 16:
                    fldrType = WellKnownFolderName.Drafts;
                    break;
                case 19:
                    fldrType = WellKnownFolderName.Conflicts;
                    break;
                case 20:
                    fldrType = WellKnownFolderName.SyncIssues;
                    break;
                case 21:
                    fldrType = WellKnownFolderName.LocalFailures;
                    break;
                case 22:
                    fldrType = WellKnownFolderName.ServerFailures;
                    break;
                case 23:
                    fldrType = WellKnownFolderName.JunkEmail;
                    break;
            }
            return fldrType;
        }

        //Retrieves the latest error message
        //Out - last known execution error
        public string GetLastError()
        {
            // Public methods clear the error on entry, so this reports only the most recent call's
            // failure. After a successful call the error is empty.
            return edError.GetError();
        }

        //Retrieves the ful path of the current folder
        //In - the current exchange folder
        //Out - the entire path of the folder including each parent directory
        private string GetFullFolderPath(Folder fldr)
        {
            // Builds the path by recursion, binding each ancestor with a separate server call. For
            // folder B under A, directly under the root: binding A finds its parent is the root,
            // so A's level yields "/A" and B's level yields "/A/B". RootFolder must already be set
            // by Authenticate or OpenRootFolder.
            string retstr = "";
            var name = fldr.DisplayName;
            // A missing parent, or a folder that is its own parent, ends the climb and yields just
            // "/" plus this folder's name.
            if (fldr.ParentFolderId != null && fldr.ParentFolderId != fldr.Id)
            {
                Folder pfldr = Folder.Bind(service, fldr.ParentFolderId);
                // A parent with no name, or with the root's name, stops the recursion, so the
                // returned path never includes the root's own name.
                if (pfldr.DisplayName == null || pfldr.DisplayName == String.Empty || pfldr.DisplayName == RootFolder.DisplayName)
                {
                    retstr = "";
                }
                else
                {
                    retstr = GetFullFolderPath(pfldr);
                }
            }
            retstr += "/" + fldr.DisplayName;
            return retstr;
        }

        //verify that the user has sufficient permissions for the desried operation (is owner or has service admin access)
        private bool HasSufficientPerms(EDOps operation)
        {
            // Defaults to deny; only a matching permission flag, or working in one's own mailbox,
            // turns it to true.
            bool retval = false;
            // In the authenticated user's own mailbox, the check is skipped and every operation is
            // allowed. Only after OpenRootFolder opens a different address is authUserPerms
            // consulted.
            if (RootFolderUser != AuthenticatedUser)
            {
                switch (operation)
                {
                    case (EDOps.opCreate):
                        if (authUserPerms.CanCreateItems)
                        {
                            retval = true;
                        }
                        break;
                    case (EDOps.opDelete):
                        // Deletion requires scope All; permission to delete only one's own items
                        // is not enough.
                        if (authUserPerms.DeleteItems == PermissionScope.All)
                        {
                            retval = true;
                        }
                        break;
                    case (EDOps.opFolderCreate):
                        if (authUserPerms.CanCreateSubFolders)
                        {
                            retval = true;
                        }
                        break;
                    case (EDOps.opModify):
                        if (authUserPerms.EditItems == PermissionScope.All)
                        {
                            retval = true;
                        }
                        break;
                    case (EDOps.opRead):
                        // Reading requires FullDetails; time-only or no read access fails every
                        // read operation.
                        if (authUserPerms.ReadItems == FolderPermissionReadAccess.FullDetails)
                        {
                            retval = true;
                        }
                        break;
                    default:
                        retval = false;
                        break;
                }
            }
            else { retval = true; }
            return retval;
        }

        //Clears the current object state
        private void ResetState()
        {
            // Returns the record, folder, paging and filter fields to their constructor values. It
            // leaves the service, the permissions and RootFolder untouched.
            ExchRecord = null;
            ExchRecordType = "";
            ExchFolder = null;
            ExchFolderType = "";
            folderList = null;
            folderListIndex = -1;
            AtEndOfFolderList = false;
            itemList = null;
            itemListIndex = -1;
            AtEndOfItemList = false;
            searchFilter = null;
        }

        //Retrieves a folder from Exchange given its full path
        //In - the folder path
        //Out - the exchange folder object for the requested path
        private Folder GetFolderWithPath(string path)
        {
            // Walks from the default mailbox's message root one segment at a time, with one server
            // search per segment. For example, "Inbox/Projects" first finds "Inbox" under the
            // root, then "Projects" under Inbox.
            Folder retfolder = null;
            Folder parentFolder = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot);
            Folder currentFolder = parentFolder;

            string[] folders = path.Split('/');
            foreach (string folder in folders)
            {
                // The display-name filter plus a one-entry view means only the first match at each
                // level is followed when siblings share a name.
                FindFoldersResults findFolderResults = service.FindFolders(currentFolder.Id, new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(FolderSchema.DisplayName, folder), new FolderView(1) { });

                // The first segment with no match returns null; later segments are not searched.
                if (findFolderResults.TotalCount == 0)
                {
                    return null;
                }
                // Descends into the match, so the next segment is searched under it.
                currentFolder = findFolderResults.Folders[0];
            }
            retfolder = currentFolder;
            return retfolder;
        }

        /*--------------- EXCHANGE DIRECT ----------------*/

        //Creates the Exchange service and connects to the Exchange server
        //In - email sddress, username (Domain/username), password
        //Out - true or false if authentication succeeds or fails
        public bool Authenticate(string username, string password, string email, string domain)
        {
            // The order matters: credentials are checked, the service is created, handlers are
            // wired, and then the root and its permissions are loaded. A throw at any later step
            // lands in the catch with code -400.
            edError.ClearError();
            try
            {
                // Only an empty email is rejected here; username, password and domain are passed
                // through unchecked.
                if (email == "")
                {
                    edError.SetError("Email address value is empty. This parameter is required.", -15008, "Authenticate");
                    return false;
                }
                // Loads the credentials into UserData and reads them back. A null result means
                // they were rejected.
                UserData.LoadUserData(email, username, password, domain);
                if (UserData.GetUserData() == null)
                {
                    edError.SetError("User data is invalid. Please verify that the email, username, or password is accurate.", -15009, "Authenticate");
                    return false;
                }
                // A null service means the connection could not be built, and it is reported with
                // the same code as bad user data.
                service = Authentication.Authentication.ConnectToService(UserData.GetUserData(), null);
                if (service == null)
                {
                    edError.SetError("Exchange Service could not be created. Please verify that the user connection data is accurate.", -15009, "Authenticate");
                    return false;
                }

                // The handlers need the service to bind and save items of their own types.
                contacts.ExchService = service; 
                tasks.ExchService = service;
                mail.ExchService = service;
                events.ExchService = service;

                //Get permissions - will fail if default folder has been moved (generating an error on all operations)
                PropertySet permProps = new PropertySet(BasePropertySet.FirstClassProperties, FolderSchema.Permissions);
                // The Permissions property is requested in addition to the first-class properties,
                // so that RootFolder.Permissions can be read on the next lines.
                RootFolder = Folder.Bind(service, WellKnownFolderName.MsgFolderRoot, permProps); //Get the folder's ID 
                // Starting ParentFolder and ExchFolder at the root lets folder and record calls
                // work right after authentication, without an explicit open.
                ParentFolder = RootFolder;
                ExchFolder = ParentFolder;                                                       //Default the open folder to the root folder
                folderPerms = RootFolder.Permissions;

                //Find the default permissions for the folder(useful for service accounts)
                defaultPerms = folderPerms.FirstOrDefault<FolderPermission>(item => item.UserId.StandardUser == StandardUser.Default);

                //Find the authorized user's permissions (returns default if there is none)
                FolderPermission perm = folderPerms.FirstOrDefault<FolderPermission>(item => String.Compare(item.UserId.PrimarySmtpAddress, AuthenticatedUser, StringComparison.InvariantCultureIgnoreCase) == 0);
                // With no entry for this user, the default entry stands in. It may be null if the
                // folder has no default entry either.
                if (perm != null)
                {
                    authUserPerms = perm;
                }
                else
                {
                    authUserPerms = defaultPerms;
                }

                // Setting both to the same email makes HasSufficientPerms allow every operation
                // until OpenRootFolder opens another mailbox.
                RootFolderUser = AuthenticatedUser = email;
                return true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered: " + eex.Message, -400, "Authenticate");
                return false;
            }
        }

        //Creates a new empty record of the appropriate type
        //In - the type of record to create (Contact, Mail, Event, Task, Note, Journal, MtgRequest)
        //Out - true or false if the record type is valid or not
        public bool NewRecord(string type)
        {
            // Starts true; only the invalid-type branch and the catch turn it false.
            bool retval = true;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "NewRecord");
                return false;
            }
            // This runs before the type is known, so the same create permission governs every
            // record type.
            if (!HasSufficientPerms(EDOps.opCreate))
            {
                edError.SetError("Authenticated user has insufficient permissions to create records.", -15004, "Newrecord");
                return false;
            }
            try
            {
                //If the record type is empty, and we have opened a default folder (not from OSF), we can copy that folder type
                if (type == "")
                {
                    // An empty type can only be inferred from a folder. HasOpenedFolder is true
                    // after Authenticate, but ExchFolderType may still be "" there.
                    if (!HasOpenedFolder)
                    {
                        edError.SetError("No default folder currently opened or created.", -15007, "NewRecord");
                        return false;
                    }
                    else
                    {
                        // Substring tests are checked in this order: "Contacts" becomes Contact,
                        // "Calendar" becomes Event, "Tasks" becomes Task and "Notes" becomes Note.
                        // "Journal" or "" matches nothing, so type stays "" and the switch below
                        // reports an invalid type.
                        if (ExchFolderType.Contains("Contact"))
                        {
                            type = "Contact";
                        }
                        else if (ExchFolderType.Contains("Mail") || ExchFolderType.Contains("Post"))
                        {
                            type = "Mail";
                        }
                        else if (ExchFolderType.Contains("Appointment") || ExchFolderType.Contains("Calendar"))
                        {
                            type = "Event";
                        }
                        else if (ExchFolderType.Contains("Task"))
                        {
                            type = "Task";
                        }
                        else if (ExchFolderType.Contains("Note"))
                        {
                            type = "Note";
                        }
                    }
                }

                // Upper-casing makes the aliases case-insensitive; for example, "contacts",
                // "Contact" and "CONTACT" all create a Contact.
                switch (type.ToUpper())
                {
                    case "CONTACT":
                    case "CONTACTS":
                        // The new item lives only in memory until SaveRecord. Any previously open
                        // record is dropped without being saved.
                        ExchRecord = new Contact(service);
                        ExchRecordType = "Contact";
                        break;
                    case "MAIL":
                    case "EMAIL":
                        ExchRecord = new EmailMessage(service);
                        ExchRecordType = "Mail";
                        // Each new mail gets a SentMessageTag field set to "SentMessage:" plus a
                        // random int from Int32.MinValue up to Int32.MaxValue - 1. The number can
                        // be negative, giving for example "SentMessage:-42".
                        mail.SetField((EmailMessage)ExchRecord, "SentMessageTag", "SentMessage:" + new Random().Next(Int32.MinValue, Int32.MaxValue));
                        break;
                    case "EVENT":
                    case "MEETING":
                    case "APPOINTMENT":
                    case "CALENDAR":
                    case "CALENDARS":
                        ExchRecord = new Appointment(service);
                        ExchRecordType = "Event";
                        break;
                    case "TASK":
                    case "TASKS":
                        ExchRecord = new Task(service);
                        ExchRecordType = "Task";
                        break;
                    case "NOTE":
                    case "NOTES":
                        // A note is an EmailMessage to which the notes handler applies its default
                        // properties. ExchRecordType is what tells it apart from mail later.
                        ExchRecord = new EmailMessage(service);
                        notes.SetDefaultNoteProperties((EmailMessage)ExchRecord);
                        ExchRecordType = "Note";
                        break;
                    default:
                        // ExchRecord and ExchRecordType keep their previous values when the type
                        // is invalid.
                        edError.SetError("Invalid record type specified", -15011, "NewRecord");
                        retval = false;
                        break;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered: " + eex.Message, -400, "NewRecord");
                retval = false;
            }
            return retval;
        }
        
        //Set field data in the open record
        //In - the field identifier (name), the data to set to that identifier
        //Out - true or false if the call succeeds
        public bool SetField(string field, string data)
        {
            // Checks run in order: service, open record, modify permission. The first failure sets
            // the error and returns false.
            bool retval = true;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "SetFieldData");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "SetFieldData");
                return false;
            }
            if (!HasSufficientPerms(EDOps.opModify))
            {
                edError.SetError("Authenticated user has insufficient permissions to modify record data.", -15004, "SetFieldData");
                return false;
            }
            try
            {
                // Only the five creatable types are dispatched. Meeting, task-request and journal
                // records fall to the invalid-type branch.
                switch (ExchRecordType)
                {
                    case "Contact":
                        retval = contacts.SetField((Contact)ExchRecord, field, data);
                        if (!retval)
                        {
                            // Copies the handler's own error object, so GetLastError reports the
                            // handler's message rather than a generic one.
                            edError.SetError(contacts.ErrorObj);
                        }
                        break;
                    case "Mail":
                        retval = mail.SetField((EmailMessage)ExchRecord, field, data);
                        if (!retval)
                        {
                            edError.SetError(mail.ErrorObj);
                        }
                        break;
                    case "Event":
                        retval = events.SetField((Appointment)ExchRecord, field, data);
                        if (!retval)
                        {
                            edError.SetError(events.ErrorObj);
                        }
                        break;
                    case "Task":
                        retval = tasks.SetField((Task)ExchRecord, field, data);
                        if (!retval)
                        {
                            edError.SetError(tasks.ErrorObj);
                        }
                        break;
                    case "Note":
                        retval = notes.SetField((EmailMessage)ExchRecord, field, data);
                        if (!retval)
                        {
                            edError.SetError(notes.ErrorObj);
                        }
                        break;
                    default:
                        edError.SetError("Invalid record type specified", -15011, "SetFieldData");
                        retval = false;
                        break;
                }
            }
            catch (Exception eex)
            {
                // Handler exceptions that escape the handler are reported here with code -400.
                edError.SetError("Exception encountered when setting field data: " + eex.Message, -400, "SetFieldData");
                retval = false;
            }
            return retval;
        }
        
        //Retrieves field data from the current open record
        //In - the field to retrieve from the open record
        //Out - the data for the requested field
        public string GetField(string field)
        { 
            // "!!ERROR!!" is the failure sentinel that every error path returns. A real field
            // holding that exact text cannot be told apart from a failure.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetFieldData");
                return "!!ERROR!!";
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "GetFieldData");
                return "!!ERROR!!";
            }
            if (!HasSufficientPerms(EDOps.opRead))
            {
                edError.SetError("Authenticated user has insufficient permissions to read record data.", -15004, "GetFieldData");
                return "!!ERROR!!";
            }
            try
            {
                //These fields need to be checked- generic fields such as "SentTime" are not inherited from the email object,
                //thus the compiler will throw errors when attempting shared access on this value.
                switch (field.ToLower())
                {
                    // These generic names are matched case-insensitively and answered from the
                    // Item base class for any record type, before the type dispatch. For example,
                    // "Entry ID" and "outlookid" both return the item's unique id.
                    case "id":
                    case "outlookid":
                    case "outlook id":
                    case "entryid":
                    case "entry id":
                        retstr = ((Item)ExchRecord).Id.UniqueId;
                        return retstr;
                    case "modify":
                    case "modified":
                        var tstamp = ((Item)ExchRecord).LastModifiedTime;
                        // DateTime.ToString uses the current culture, so the text format depends
                        // on the machine's regional settings.
                        retstr = tstamp.ToString();
                        return retstr;
                    case "create":
                    case "created":
                        var cstamp = ((Item)ExchRecord).DateTimeCreated;
                        retstr = cstamp.ToString();
                        return retstr;
                    case "message class":
                    case "messageclass":
                        retstr = ((Item)ExchRecord).ItemClass;
                        return retstr;
                    default:
                        break;
                }

                // Unlike SetField, this dispatch also handles meeting requests, meeting responses
                // and task requests through the mail handler. Only "Journal" and unknown types
                // fall to the error branch.
                switch (ExchRecordType)
                {
                    case "Contact":
                        retstr = contacts.GetField((Contact)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(contacts.ErrorObj);
                        }
                        break;
                    case "Mail":
                        retstr = mail.GetField((EmailMessage)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(mail.ErrorObj);
                        }
                        break;
                    case "MtgRequest":
                        // Casts to MeetingRequest so the mail handler's overload for that type is
                        // used. A record typed "MtgRequest" is always loaded from an item of that
                        // class.
                        retstr = mail.GetField((MeetingRequest)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(mail.ErrorObj);
                        }
                        break;
                    case "MtgResponse":
                        retstr = mail.GetField((MeetingResponse)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(mail.ErrorObj);
                        }
                        break;
                    case "TaskRequest":
                        // Task requests are read as plain email messages through the mail handler.
                        retstr = mail.GetField((EmailMessage)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(mail.ErrorObj);
                        }
                        break;
                    case "Event":
                        retstr = events.GetField((Appointment)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(events.ErrorObj);
                        }
                        break;
                    case "Task":
                        retstr = tasks.GetField((Task)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(tasks.ErrorObj);
                        }
                        break;
                    case "Note":
                        retstr = notes.GetField((EmailMessage)ExchRecord, field);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(notes.ErrorObj);
                        }
                        break;
                    default:
                        // retstr still holds "!!ERROR!!" here, so the sentinel is returned
                        // together with the error.
                        edError.SetError("Invalid record type specified", -15011, "GetFieldData");
                        break;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting field data: " + eex.Message, -400, "GetFieldData");
            }
            return retstr;
        }
        
        
        //Deletes a record given a record ID
        //In - the record ID to delete
        //Out - true or false if the call succeeds
        public bool DeleteRecord(string recordID, bool permDelete)
        {
            // Needs no open record or folder, because the item is bound directly by its id. The
            // open record is left as is, even if it is the one deleted.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "DeleteRecord");
                return false;
            }
            if (!HasSufficientPerms(EDOps.opDelete))
            {
                edError.SetError("Authenticated user has insufficient permissions to delete records.", -15004, "DeleteRecord");
                return false;
            }
            try
            {
                // The default soft delete moves the item to Deleted Items; permDelete switches to
                // HardDelete, which removes it permanently.
                DeleteMode mode = DeleteMode.MoveToDeletedItems;
                if (permDelete)
                {
                    mode = DeleteMode.HardDelete;
                }
                // This binding costs a server call before the delete; an unknown or malformed id
                // ends in the catch with code -400.
                Item itm = Item.Bind(service, new ItemId(recordID));
                if (itm == null)
                {
                    return true;
                }
                itm.Delete(mode);
                retval = true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when deleting a record: " + eex.Message, -400, "DeleteRecord");
                return false;
            }
            return retval;
        }


        //Deletes the current open record
        //In - bool value of hardDelete or soft delete
        //Out - true or false if the call succeeds
        public bool DeleteCurrentRecord(bool permDelete)
        {
            // Uses the item already held in ExchRecord, so no bind is needed. An unsaved new
            // record has nothing on the server to delete.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "DeleteCurrentRecord");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "DeleteCurrentRecord");
                return false;
            } 
            if (!HasSufficientPerms(EDOps.opDelete))
            {
                edError.SetError("Authenticated user has insufficient permissions to delete records.", -15004, "DeleteCurrentRecord");
                return false;
            }
            try
            {
                DeleteMode mode = DeleteMode.MoveToDeletedItems;
                if (permDelete)
                {
                    mode = DeleteMode.HardDelete;
                }
                ((Item)ExchRecord).Delete(mode);
                // ExchRecord and ExchRecordType are left unchanged, so HasOpenedRecord stays true
                // after the delete.
                retval = true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when deleting a record: " + eex.Message, -400, "DeleteCurrentRecord");
                return false;
            }
            return retval;
        }
        
        //Saves the open record
        //In - the optional param (rule name to be set for contacts, MIME data for Mail/appointments, cd
        //Out - the ID of the new item, or !!ERROR!!
        public string SaveRecord(string optParam)
        {
            // Needs only a service and an open record. Each handler returns the new item's id or
            // "!!ERROR!!", and that value is passed straight through.
            string retstr = "";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "SaveRecord");
                return "!!ERROR!!";
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "SaveRecord");
                return "!!ERROR!!";
            }
            try
            {
                switch (ExchRecordType)
                {
                    case "Contact":
                        retstr = contacts.Save((Contact)ExchRecord, optParam);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(contacts.ErrorObj);
                        }
                        break;
                    case "Mail":
                        retstr = mail.Save((EmailMessage)ExchRecord, optParam);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(mail.ErrorObj);
                        }
                        break;
                    case "Event":
                        retstr = events.Save((Appointment)ExchRecord, optParam);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(events.ErrorObj);
                        }
                        break;
                    case "Task":
                        retstr = tasks.Save((Task)ExchRecord, optParam);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(tasks.ErrorObj);
                        }
                        break;
                    case "Note":
                        // Notes are saved into the currently open folder, so ExchFolder must be
                        // set when a note is saved.
                        retstr = notes.Save((EmailMessage)ExchRecord, optParam, ExchFolder.Id);
                        if (retstr == "!!ERROR!!")
                        {
                            edError.SetError(notes.ErrorObj);
                        }
                        break;
                    default:
                        // Meeting, task-request and journal records cannot be saved through this
                        // method; note that this branch uses code -15007, not -15011.
                        edError.SetError("Unsuported Exchange record type specified.", -15007, "SaveRecord");
                        retstr = "!!ERROR!!";
                        break;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when saving a record: " + eex.Message, -400, "SaveRecord");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Save the current record as an .eml at the path specified
        //In - file name (path) for the new eml file
        //Out - true or false if the save works
        public bool SaveRecordAsMsg(string path)
        {
            // Only records typed "Mail" qualify; meeting and task-request messages are refused
            // even though they are email-based.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "SaveRecordAsMsg");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "SaveRecordAsMsg");
                return false;
            }
            if (ExchRecordType != "Mail")
            {
                edError.SetError("Current record is not an email.", -15011, "SaveRecordAsMsg");
                return false;
            }
            try
            {
                // The path must start with a drive letter and colon, or with a backslash. For
                // example, "C:\out\m.eml" matches, while "C:/out/m.eml" and the relative
                // "out\m.eml" do not. The trailing character class allows further backslashes, so
                // one segment can cover the rest of a deep path.
                Regex exp = new Regex(@"^(([a-zA-Z]\:)|(\\))(\\{1}|((\\{1})[^\\]([^/:*?<>""|]*))+)$");
                if (!exp.IsMatch(path))
                {
                    edError.SetError("Path is not a valid file path.", -15012, "SaveRecordAsMsg");
                    return false;
                }
                // The mail handler writes the file, and its error object is copied on failure.
                retval = mail.SaveAsEml((EmailMessage)ExchRecord, path);
                if (!retval)
                {
                    edError.SetError(mail.ErrorObj);
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when saving a record as a message: " + eex.Message, -400, "SaveRecordAsMsg");
                return false;
            }
            return retval;
        }
        
        //Sets the last modified time for the search query in GetNext[Folder/Record]
        //In - a timestamp ("YYYY-MM-DD hh:mm:ss" format)
        //Out - true or false if the call succeeds
        public bool FilterByLastModified(string timestamp)
        {
            // Requires an open folder, though the filter is kept on the instance rather than on
            // that folder.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "FilterByLastModified");
                return false;
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "FilterByLastModified");
                return false;
            }
            try
            {
                // An empty timestamp removes the filter, so later item searches return everything
                // in the folder.
                if (timestamp == "")
                {
                    searchFilter = null;
                }
                else
                {
                    // Convert.ToDateTime parses with the current culture. Unparsable text throws
                    // into the catch and leaves the previous filter in place. The filter keeps
                    // items whose LastModifiedTime is at or after the value, and it applies from
                    // the next GetFirstRecord or GetRecordCount call.
                    searchFilter = new Microsoft.Exchange.WebServices.Data.SearchFilter.IsGreaterThanOrEqualTo(ItemSchema.LastModifiedTime, Convert.ToDateTime(timestamp));
                }
                retval = true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when filtering by last modified: " + eex.Message, -400, "FilterByLastModified");
                return false;
            }

            return retval;
        }
        
        //Sets the filter query used for the GetNext[Folder/Record]
        //In - the filter query string (search string)
        //Out - true or false if the call succeeds
        public bool FilterByFilterString(string filterString)
        {
            // After the service and folder checks, this always reports code -15006 and returns
            // false; no filter is stored.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "FilterByFilterString");
                return false;
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "FilterByFilterString");
                return false;
            }
            try
            {
                edError.SetError("Filtering by filter string is not supported.", -15006, "FilterByFilterString");
                retval = false;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when filtering by filter string: " + eex.Message, -400, "FilterByFilterString");
                return false;
            }
            return retval;
        }
        
        //Gets the data for a custom field
        //In - the custom field and the type of data (String, Boolean, Double, Integer, Long, Time)
        //Out - the value of the custom field
        public string GetCustomFieldData(string field, string type)
        {
            // There is no permission check here, unlike SetField and GetField.
            string retstr = "";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetCustomFieldData");
                return "!!ERROR!!";
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "GetCustomFieldData");
                return "!!ERROR!!";
            }
            try
            {
                if (ExchRecordType == "Contact")
                {
                    // Each branch re-binds the record from the server by its Id, so the value read
                    // is the saved one, not one set locally since the last save. A record that was
                    // never saved has no Id to bind.
                    Contact tempCont = Contact.Bind(service, ((Contact)ExchRecord).Id);
                    retstr = contacts.GetCustomField(tempCont, field, type);
                }
                else if (ExchRecordType == "Mail")
                {
                    EmailMessage tempEmail = EmailMessage.Bind(service, ((EmailMessage)ExchRecord).Id);
                    retstr = mail.GetCustomField(tempEmail, field, type);
                }
                else if (ExchRecordType == "Event")
                {
                    Appointment tempEvent = Appointment.Bind(service, ((Appointment)ExchRecord).Id);
                    retstr = events.GetCustomField(tempEvent, field, type);
                }
                else if (ExchRecordType == "Task")
                {
                    Task tempTask = Task.Bind(service, ((Task)ExchRecord).Id);
                    retstr = tasks.GetCustomField(tempTask, field, type);
                }
                else if (ExchRecordType == "Note")
                {
                    EmailMessage tempNote = EmailMessage.Bind(service, ((EmailMessage)ExchRecord).Id);
                    retstr = notes.GetCustomField(tempNote, field, type);
                }
                else //Currently only supports contact, mail, event, task, note
                {
                    edError.SetError("Invalid record type specified", -15011, "GetCustomFieldData");
                    return "!!ERROR!!";
                }

                // A handler failure is replaced by this generic message; the handler's own error
                // object is not copied, unlike in SetCustomFieldData.
                if (retstr == "!!ERROR!!")
                {
                    edError.SetError("Unable to get custom field data.", -15007, "GetCustomFieldData");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting custom field data: " + eex.Message, -400, "GetCustomFieldData");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Sets the data for a custom field
        //In - the custom field name and value, and the data type (String, Boolean, Double, Integer, Long, Time)
        //Out -true or false if the call succeeds
        public bool SetCustomFieldData(string field, string value, string type)
        {
            // Works on the in-memory record, not a re-bound copy, so the value stays local until
            // the record is saved.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "SetCustomFieldData");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "SetCustomFieldData");
                return false;
            }
            if (!HasSufficientPerms(EDOps.opModify))
            {
                edError.SetError("Authenticated user has insufficient permissions to modify record data.", -15004, "SetCustomFieldData");
                return false;
            }
            try
            {
                if (ExchRecordType == "Contact")
                {
                    // Each branch copies its handler's error object on failure, so the specific
                    // reason reaches GetLastError.
                    retval = contacts.SetCustomField((Contact)ExchRecord, field, value, type);
                    if (!retval)
                    {
                        edError.SetError(contacts.ErrorObj);
                    }
                }
                else if (ExchRecordType == "Mail")
                {
                    retval = mail.SetCustomField((EmailMessage)ExchRecord, field, value, type);
                    if (!retval)
                    {
                        edError.SetError(mail.ErrorObj);
                    }
                }
                else if (ExchRecordType == "Event")
                {
                    retval = events.SetCustomField((Appointment)ExchRecord, field, value, type);
                    if (!retval)
                    {
                        edError.SetError(events.ErrorObj);
                    }
                }
                else if (ExchRecordType == "Task")
                {
                    retval = tasks.SetCustomField((Task)ExchRecord, field, value, type);
                    if (!retval)
                    {
                        edError.SetError(tasks.ErrorObj);
                    }
                }
                else if (ExchRecordType == "Note")
                {
                    retval = notes.SetCustomField((EmailMessage)ExchRecord, field, value, type);
                    if (!retval)
                    {
                        edError.SetError(notes.ErrorObj);
                    }
                }
                else //Currently only supports contact, mail, event, task, note
                {
                    edError.SetError("Invalid record type specified", -15011, "SetCustomFieldData");
                    return false;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when setting custom field data: " + eex.Message, -400, "SetCustomFieldData");
                return false;
            }
            return retval;
        }
        
        //Creates a custom field
        //In - the custom field name and the data type (String, Boolean, Double, Integer, Long, Time)
        //Out -true or false if the call succeeds
        public bool CreateCustomField(string field, string type) 
        {
            // There is no permission check here. The handler defines the field on the open record,
            // with type one of the names listed above.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "CreateCustomField");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "CreateCustomField");
                return false;
            }
            try
            {
                if (ExchRecordType == "Contact")
                {
                    retval = contacts.CreateCustomField((Contact)ExchRecord, field, type);
                }
                else if (ExchRecordType == "Mail")
                {
                    retval = mail.CreateCustomField((EmailMessage)ExchRecord, field, type);
                }
                else if (ExchRecordType == "Event")
                {
                    retval = events.CreateCustomField((Appointment)ExchRecord, field, type);
                }
                else if (ExchRecordType == "Task")
                {
                    retval = tasks.CreateCustomField((Task)ExchRecord, field, type);
                }
                else if (ExchRecordType == "Note")
                {
                    retval = notes.CreateCustomField((EmailMessage)ExchRecord, field, type);
                }
                else //Currently only supports contact, mail, event, task, note
                {
                    edError.SetError("Invalid record type specified", -15011, "CreateCustomField");
                    return false;
                }
                // Handler failures are reported with this generic message and code -15007 rather
                // than the handler's own error.
                if (!retval)
                {
                    edError.SetError("Unable to create custom field.", -15007, "CreateCustomField");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when creating a custom field: " + eex.Message, -400, "CreateCustomField");
                return false;
            }
            return retval;
        }
        
        //Sends an email message
        //In - the recipients, subject, body, attachments (list, delimited by commas) and the use HTML options from the caller
        //Out - true or false if the call succeeds
        public bool SendMail(string to, string cc, string bcc, string subject, string body, string attachments, bool optUseHTML)
        {
            // Independent of any open folder or record; it builds, saves and sends a fresh message
            // and leaves ExchRecord untouched.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "SendMail");
                return false;
            }
            try
            {               
                EmailMessage mm = new EmailMessage(service);
                // Splits on ";" and drops empty entries. For example, "a;;b;" gives two
                // recipients, and an empty string adds none. Surrounding spaces are kept as part
                // of each entry.
                string[] ato = to.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                string[] acc = cc.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                string[] abcc = bcc.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string s in ato)
                {
                    mm.ToRecipients.Add(new EmailAddress(s));
                }
                foreach (string s in acc)
                {
                    mm.CcRecipients.Add(new EmailAddress(s));
                }
                foreach (string s in abcc)
                {
                    mm.BccRecipients.Add(new EmailAddress(s));
                }
                // From is the open root mailbox, which after OpenRootFolder may differ from the
                // authenticated user.
                mm.From = new EmailAddress(RootFolderUser);
                mm.Subject = subject;
                // The string converts implicitly to a message body, whose type is set on the next
                // lines.
                mm.Body = body;
                if (optUseHTML)
                {
                    mm.Body.BodyType = BodyType.HTML;
                }
                else
                {
                    mm.Body.BodyType = BodyType.Text;
                }
                // Attachments are comma-separated file paths read from disk. Spaces are not
                // trimmed, so "a.txt, b.txt" yields a second path of " b.txt".
                if (attachments != null && attachments != "")
                {
                    string[] atts = attachments.Split(',');
                    foreach (string s in atts)
                    {
                        mm.Attachments.AddFileAttachment(s);
                    }
                }
                // The message is first saved as a draft; SendAndSaveCopy then sends it and keeps a
                // copy in Sent Items.
                mm.Save();
                mm.SendAndSaveCopy();
                retval = true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when sending email: " + eex.Message, -400, "SendMail");
                return false;
            }
            return retval;
        }
        
        //Verifies data in the currently opened record
        //In - the field to verify, the data to verify that field contains
        //Out - true or false if the field data matches the data to verify field
        public bool VerifyFieldData(string field, string dataToVerify)
        { 
            // Compares the handler's text for the field with dataToVerify using exact,
            // case-sensitive string equality. The generic fields that GetField answers itself
            // ("id", "modified" and so on) go to the handler here instead.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "VerifyFieldData");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "VerifyFieldData");
                return false;
            }
            try
            {
                string data = "";
                if (ExchRecordType == "Contact")
                {
                    data = contacts.GetField((Contact)ExchRecord, field);
                    // "!!ERROR!!" from the handler is treated as a failure, not as a mismatch, and
                    // the handler's last error text is copied with code -15003.
                    if (data != "!!ERROR!!")
                    {
                        if (data == dataToVerify)
                        {
                            retval = true;
                        }
                        else
                        {
                            retval = false;
                        }
                    }
                    else
                    {
                        edError.SetError(contacts.GetLastError(), -15003, "VerifyFieldData");
                        retval = false;
                    }
                }
                else if (ExchRecordType == "Mail")
                {
                    data = mail.GetField((EmailMessage)ExchRecord, field);
                    if (data != "!!ERROR!!")
                    {
                        if (data == dataToVerify)
                        {
                            retval = true;
                        }
                        else
                        {
                            retval = false;
                        }
                    }
                    else
                    {
                        edError.SetError(mail.GetLastError(), -15003, "VerifyFieldData");
                        retval = false;
                    }
                }
                else if (ExchRecordType == "Event")
                {
                    data = events.GetField((Appointment)ExchRecord, field);
                    if (data != "!!ERROR!!")
                    {
                        if (data == dataToVerify)
                        {
                            retval = true;
                        }
                        else
                        {
                            retval = false;
                        }
                    }
                    else
                    {
                        edError.SetError(events.GetLastError(), -15003, "VerifyFieldData");
                        retval = false;
                    }
                }
                else if (ExchRecordType == "Task")
                {
                    data = tasks.GetField((Task)ExchRecord, field);
                    if (data != "!!ERROR!!")
                    {
                        if (data == dataToVerify)
                        {
                            retval = true;
                        }
                        else
                        {
                            retval = false;
                        }
                    }
                    else
                    {
                        edError.SetError(tasks.GetLastError(), -15003, "VerifyFieldData");
                        retval = false;
                    }
                }
                else if (ExchRecordType == "Note")
                {
                    data = notes.GetField((EmailMessage)ExchRecord, field);
                    if (data != "!!ERROR!!")
                    {
                        if (data == dataToVerify)
                        {
                            retval = true;
                        }
                        else
                        {
                            retval = false;
                        }
                    }
                    else
                    {
                        edError.SetError(notes.GetLastError(), -15003, "VerifyFieldData");
                        retval = false;
                    }
                }
                else
                {
                    // Meeting, task-request and journal records end here, because only the five
                    // handler-backed types can be verified.
                    edError.SetError("Current folder is not a supported record type.", -15011, "VerifyFieldData");
                    retval = false;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when verifying field data: " + eex.Message, -400, "VerifyFieldData");
                return false;
            }
            return retval;
        }
        
        //Moves an open record to a different folder
        //In - the destination folder path
        //Out - the new record ID or !!ERROR!!
        public string MoveRecord(string folderPath)
        {
            // Moves the item on the server. The new id is returned, but ExchRecord still holds the
            // item object from before the move.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "MoveRecord");
                return "!!ERROR!!";
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "MoveRecord");
                return "!!ERROR!!";
            }
            if (!HasSufficientPerms(EDOps.opModify))
            {
                edError.SetError("Authenticated user has insufficient permissions to modify record information.", -15004, "MoveRecord");
                return "!!ERROR!!";
            }
            try
            {
                string[] folders = folderPath.Split('/');
                // A leading "/" is stripped, so "/Inbox/Archive" and "Inbox/Archive" both resolve
                // from the default mailbox's message root through GetFolderWithPath. An empty path
                // throws on ElementAt(0) and lands in the catch.
                if (folderPath.ElementAt(0) != '/')
                {
                    Folder fol = GetFolderWithPath(folderPath);
                    // Move returns the item in its new location, which carries a new id.
                    Item mvIt = ((Item)ExchRecord).Move(fol.Id);
                    retstr = mvIt.Id.UniqueId;
                }
                else
                {
                    string newfldpath = folderPath.Substring(1);
                    Folder fol = GetFolderWithPath(newfldpath);
                    Item mvIt = ((Item)ExchRecord).Move(fol.Id);
                    retstr = mvIt.Id.UniqueId;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when moving the record: " + eex.Message, -400, "MoveRecord");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Adds an attachment to the current record
        //In - the full file path, and the attachment name (no path information)
        //Out - true or false if the call succeeds
        public bool AddAttachment(string filePath, string fileName)
        {
            // Only "Mail" records accept attachments. fileName is the name shown in the message,
            // and filePath is read from disk.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "AddAttachment");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "AddAttachment");
                return false;
            }
            try
            {
                if (ExchRecordType == "Mail")
                {
                    // The attachment is added to the in-memory message; saving or sending the
                    // record is what uploads it.
                    FileAttachment atcht = ((EmailMessage)ExchRecord).Attachments.AddFileAttachment(fileName, filePath);
                    if (atcht != null)
                    {
                        retval = true;
                    }
                    else
                    {
                        edError.SetError("Could not attach the file to the email message. Please confirm the file path and try again.", -15003, "AddAttachment");
                        retval = false;
                    }
                }
                else //Currently only supports email messages
                {
                    // retval is still false on this branch, so a non-mail record yields false with
                    // code -15011.
                    edError.SetError("This record is not a Mail-type record, and cannot have attachments.", -15011, "AddAttachment");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when adding an attachment: " + eex.Message, -400, "AddAttachment");
                return false;
            }
            return retval;
        }

        //Gets the number of attachments for the open record
        //Out - the number of attachments
        public int GetAttachmentCount()
        {
            // -1 is the failure value, and 0 is a valid count for a message without attachments.
            int retint = -1;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetAttachmentCount");
                return -1;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "GetAttachmentCount");
                return -1;
            }
            try
            {
                // The three meeting and task-request types are email messages too, so the cast
                // below is valid for all four types.
                if (ExchRecordType == "Mail" || ExchRecordType == "MtgRequest" || ExchRecordType == "MtgResponse" || ExchRecordType == "TaskRequest")
                {
                    EmailMessage msg = (EmailMessage)ExchRecord;
                    // When HasAttachments is false, the count is reported as 0 without reading the
                    // collection.
                    if (msg.HasAttachments)
                    {
                        retint = msg.Attachments.Count;
                    }
                    else
                    {
                        retint = 0;
                    }
                }
                else //Currently only supports email messages
                {
                    edError.SetError("This record is not a Mail-type record, and cannot have attachments.", -15011, "GetAttachmentCount");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the attachment count: " + eex.Message, -400, "GetAttachmentCount");
                return -1;
            }
            return retint;
        }
        
        //Gets the name of an attachment given the index (relative 1)
        //In - the index of the attachment, whether or not the name is truncated
        //Out - the name of the attachment
        public string GetAttachmentName(int index, bool optTruncated)
        {
            // The index is 1-based: with three attachments, index 3 reads atts[2], and index 0 or
            // 4 fails with code -4.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetAttachmentName");
                return "!!ERROR!!";
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "GetAttachmentName");
                return "!!ERROR!!";
            }
            try
            {
                if (ExchRecordType == "Mail" || ExchRecordType == "MtgRequest" || ExchRecordType == "MtgResponse" || ExchRecordType == "TaskRequest")
                {
                    AttachmentCollection atts = ((EmailMessage)ExchRecord).Attachments;
                    // Rejects indexes below 1 or above the count; retstr then stays "!!ERROR!!".
                    if (index < 1 || atts.Count < index)
                    {
                        edError.SetError("Unable to get attachment name. Index is out of bounds.", -4, "GetAttachmentName");
                    }
                    else
                    {
                        Attachment att = atts[index-1];
                        retstr = att.Name;
                    }
                }
                else //Currently only supports email messages
                {
                    edError.SetError("This record is not a Mail-type record, and cannot have attachments.", -15011, "GetAttachmentName");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the attachment name: " + eex.Message, -400, "GetAttachmentName");
                return "!!ERROR!!";
            }
            return retstr;
        }

        //Gets the content ID value of an attachment
        //In - the index of the attachment
        //Out - the content ID of the attachment
        public string GetAttachmentCID(int index)
        {
            // Uses the same 1-based indexing and type rules as GetAttachmentName. It returns the
            // attachment's content id, which inline images refer to.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetAttachmentCID");
                return "!!ERROR!!";
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "GetAttachmentCID");
                return "!!ERROR!!";
            }
            try
            {
                if (ExchRecordType == "Mail" || ExchRecordType == "MtgRequest" || ExchRecordType == "MtgResponse" || ExchRecordType == "TaskRequest")
                {
                    AttachmentCollection atts = ((EmailMessage)ExchRecord).Attachments;
                    if (index < 1 || atts.Count < index)
                    {
                        edError.SetError("Unable to get attachment content ID. Index is out of bounds.", -4, "GetAttachmentCID");
                    }
                    else
                    {
                        Attachment att = atts[index - 1];
                        retstr = att.ContentId;
                    }
                }
                else //Currently only supports email messages
                {
                    edError.SetError("This record is not a Mail-type record, and cannot have attachments.", -15011, "GetAttachmentCID");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the attachment name: " + eex.Message, -400, "GetAttachmentCID");
                return "!!ERROR!!";
            }
            return retstr;
        }

        //Gets the size of an attachment given the index (relative 1)
        //In - the index of the attachment
        //Out - the size of the attachment
        public int GetAttachmentSize(int index)
        {
            // -1 is returned for every failure. Size is the value reported by the server for the
            // attachment at the 1-based index.
            int retsz = -1;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetAttachmentSize");
                return retsz;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "GetAttachmentSize");
                return retsz;
            }
            try
            {
                if (ExchRecordType == "Mail" || ExchRecordType == "MtgRequest" || ExchRecordType == "MtgResponse" || ExchRecordType == "TaskRequest")
                {
                    AttachmentCollection atts = ((EmailMessage)ExchRecord).Attachments;
                    if (index < 1 || atts.Count < index)
                    {
                        edError.SetError("Unable to get attachment name. Index is out of bounds.", -4, "GetAttachmentSize");
                    }
                    else
                    {
                        Attachment att = atts[index - 1];
                        retsz = att.Size;
                    }
                }
                else //Currently only supports email messages
                {
                    edError.SetError("This record is not a Mail-type record, and cannot have attachments.", -15011, "GetAttachmentSize");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the attachment size: " + eex.Message, -400, "GetAttachmentSize");
                return retsz;
            }
            return retsz;
        }

        //Save an attachment locally
        //In - the full file path, and the attachment index
        //Out - true or false if the save succeeds
        public bool SaveAttachment(string filePath, int index)
        {
            // This guard checks for an open folder rather than an open record. The type test below
            // is what requires a mail-type record.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "SaveAttachment");
                return false;
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "SaveAttachment");
                return false;
            }
            try
            {
                if (ExchRecordType == "Mail" || ExchRecordType == "MtgRequest" || ExchRecordType == "MtgResponse" || ExchRecordType == "TaskRequest")
                {
                    AttachmentCollection atts = ((EmailMessage)ExchRecord).Attachments;
                    if (index < 1 || atts.Count < index)
                    {
                        edError.SetError("Unable to get attachment name. Index is out of bounds.", -4, "SaveAttachment");
                    }
                    else
                    {
                        Attachment att = atts[index - 1];
                        if (att != null)
                        {
                            // File attachments are loaded to fetch their bytes and written as is.
                            // FileMode.Create overwrites any existing file at filePath.
                            if (att is FileAttachment)
                            {
                                FileAttachment fileAtt = att as FileAttachment;
                                fileAtt.Load();
                                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                                {
                                    using (BinaryWriter br = new BinaryWriter(fs))
                                    {
                                        br.Write(fileAtt.Content);
                                    }
                                }
                            }
                            else
                            {
                                // Anything not a file attachment is treated as an item attachment:
                                // it is loaded with its MIME content, and those bytes are written.
                                ItemAttachment itmAtt = att as ItemAttachment;
                                itmAtt.Load(ItemSchema.MimeContent);
                                // Contains matches anywhere in the path, not only at the end.
                                // "C:\out\att" becomes "C:\out\att.eml", while "C:\out\att.msg" is
                                // kept, though the content written is MIME either way.
                                if (!filePath.Contains(".msg") && !filePath.Contains(".eml"))
                                {
                                    filePath += ".eml";
                                }
                                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                                {
                                    using (BinaryWriter br = new BinaryWriter(fs))
                                    {
                                        br.Write(itmAtt.Item.MimeContent.Content);
                                    }
                                }
                            }
                            retval = true;
                        }
                        else
                        {
                            edError.SetError("Could not get the attachment at this index.", -15003, "SaveAttachment");
                        }
                    }
                }
                else //Currently only supports email messages
                {
                    edError.SetError("This record is not a Mail-type record, and cannot have attachments.", -15011, "SaveAttachment");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when saving an attachment: " + eex.Message, -400, "SaveAttachment");
                return false;
            }
            return retval;
        }

        //Retrieve the contact image for the open record
        //Out - the binary data of the contact image
        public byte[] GetContactImage()
        {
            // null is returned both for errors and when the contact has no picture. GetLastError
            // distinguishes them, with "No Image" at code 0.
            byte[] retdata = null;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetContactImage");
                return null;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "GetContactImage");
                return null;
            }
            try
            {
                if (ExchRecordType != "Contact")
                {
                    edError.SetError("Current record is not a contact.", -15011, "GetContactImage");
                    return null;
                }
                Contact cont = ExchRecord as Contact;
                if (cont.HasPicture)
                {
                    FileAttachment attach = cont.GetContactPictureAttachment();
                    // The picture attachment must be loaded before its Content holds the bytes.
                    attach.Load();
                    retdata = attach.Content;
                }
                else
                {
                    edError.SetError("No Image", 0, "GetContactImage");
                    retdata = null;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when setting contact image: " + eex.Message, -400, "GetContactImage");
                return null;
            }
            return retdata;
        }

        //Sets the contact picture for the current record
        //In - the data (bytes) of the image to set
        //Out - true or false if the call succeeds
        public bool SetContactImage(byte[] data)
        {
            // The picture is set on the in-memory contact; it reaches the server when the record
            // is saved.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "SetContactImage");
                return false;
            }
            if (!HasOpenedRecord)
            {
                edError.SetError("No record currently opened or created.", -15007, "SetContactImage");
                return false;
            }
            try
            {
                if (ExchRecordType != "Contact")
                {
                    edError.SetError("Current record is not a contact.", -15011, "SetContactImage");
                    return false;
                }
                Contact cont = ExchRecord as Contact;
                cont.SetContactPicture(data);
                retval = true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when setting contact image: " + eex.Message, -400, "SetContactImage");
                return false;
            }
            return retval;
        }
        
        //Opens the root folder for the specified user
        //In - the email of the shared mailbox to open
        //Out - true or false if the call succeeds
        public bool OpenRootFolder(string rootFolder)
        {
            // Repeats Authenticate's root and permission setup against another mailbox, given by
            // its address. The current folder moves to that mailbox's root.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "OpenMailbox");
                return false;
            }
            try
            {
                PropertySet permProps = new PropertySet(BasePropertySet.FirstClassProperties, FolderSchema.Permissions);
                Mailbox fldrMbx = new Mailbox(rootFolder);
                // A FolderId with an explicit mailbox addresses that mailbox's message root
                // instead of the authenticated user's own.
                FolderId fid = new FolderId(WellKnownFolderName.MsgFolderRoot, fldrMbx);
                RootFolder = Folder.Bind(service, fid, permProps); //Get the folder's ID 
                ParentFolder = RootFolder;
                ExchFolder = ParentFolder;                                                       //Default the open folder to the root folder
                folderPerms = RootFolder.Permissions;

                //Find the default permissions for the folder(useful for service accounts)
                defaultPerms = folderPerms.FirstOrDefault<FolderPermission>(item => item.UserId.StandardUser == StandardUser.Default);

                //Find the authorized user's permissions (returns default if there is none)
                FolderPermission perm = folderPerms.FirstOrDefault<FolderPermission>(item => String.Compare(item.UserId.PrimarySmtpAddress, AuthenticatedUser, StringComparison.InvariantCultureIgnoreCase) == 0);
                if (perm != null)
                {
                    authUserPerms = perm;
                }
                else
                {
                    authUserPerms = defaultPerms;
                }

                // Once RootFolderUser differs from AuthenticatedUser, HasSufficientPerms starts
                // enforcing authUserPerms. The comparison there is case-sensitive, so addresses
                // that differ only in letter case count as different mailboxes.
                RootFolderUser = rootFolder;
                // The filter is cleared, but the folder and item paging state from earlier walks
                // is left as it was.
                searchFilter = null;
                retval = true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when opening the mailbox: " + eex.Message, -400, "OpenMailbox");
                return false;
            }
            return retval;
        }

        //Deletes all records in the currently opened folder
        //In - whether or not to exclude the record types on a case-basis
        //Out - true or false if the call succeeds
        public bool DeleteAllRecords(bool excludePrivate, bool excludeDistList)
        {
            // Hard-deletes the matching items of the open folder in one batch; they bypass Deleted
            // Items.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "DeleteAllRecords");
                return false;
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "DeleteAllRecords");
                return false;
            }
            if (!HasSufficientPerms(EDOps.opDelete))
            {
                edError.SetError("Authenticated user has insufficient permissions to delete records.", -15004, "DeleteAllRecords");
                return false;
            }
            try
            {
                Collection<ItemId> rgIds = new Collection<ItemId>();
                // An empty folder skips everything and returns false without setting an error.
                if (ExchFolder.TotalCount > 0)
                {
                    // Only folder classes whose text contains "Mail" or "Post" turn off the
                    // private exclusion. For example, "IPF.Post" does, while "IPF.Note" contains
                    // neither and keeps the caller's flag.
                    if (ExchFolder.FolderClass.Contains("Mail") || ExchFolder.FolderClass.Contains("Post"))
                    {
                        excludePrivate = false;
                    }
                    // Distribution lists exist only in contact folders, so that exclusion is
                    // turned off everywhere else.
                    if (!ExchFolder.FolderClass.Contains("Contact"))
                    {
                        excludeDistList = false;
                    }  
                    // The page size asks for everything, but the server hands back limited pages,
                    // so the loop below follows NextPageOffset.
                    ItemView view = new ItemView(Int32.MaxValue);
                    FindItemsResults<Item> findResults = service.FindItems(ExchFolder.Id, view);
                    List<Item> foundItems = findResults.ToList();
                    while (findResults.NextPageOffset != null)                         //The server hands out a page at a time: gather every page
                    {
                        view.Offset = findResults.NextPageOffset.Value;
                        findResults = service.FindItems(ExchFolder.Id, view);
                        foundItems.AddRange(findResults);
                    }
                    foreach (Item itm in foundItems)
                    {
                        bool addmsg = true;
                        if (excludePrivate)
                        {
                            if (itm.Sensitivity == Sensitivity.Private)
                            {
                                addmsg = false;
                            }
                        }
                        if (excludeDistList)
                        {
                            // Only the exact class "IPM.DistList" is excluded.
                            if (itm.ItemClass == "IPM.DistList")
                            {
                                addmsg = false;
                            }                            
                        }
                        if (addmsg)
                        {
                            rgIds.Add(itm.Id);
                        }
                    }
                    // The two nulls leave the meeting-cancellation and task-occurrence options
                    // unset.
                    ServiceResponseCollection<ServiceResponse> response = service.DeleteItems(rgIds, DeleteMode.HardDelete, null, null); 
                    // OverallResult is not Success if any single item failed. Other items in the
                    // batch may still have been deleted when false is returned.
                    if (response.OverallResult == ServiceResult.Success)
                    {
                        retval = true;
                    }
                    else
                    {
                        edError.SetError("One or more record could not be deleted successfully", -15003, "DeleteAllRecords");
                        retval = false;
                    }
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when deleting all records: " + eex.Message, -400, "DeleteAllRecords");
                return false;
            }
            return retval;
        }

        //Empties the deleted items folder
        public bool EmptyAllDeletedItems()
        {
            // Binds the authenticated user's own Deleted Items, not that of a mailbox opened with
            // OpenRootFolder.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "EmptyAllDeletedItems");
                return false;
            }
            try
            {
                Folder delFolder = Folder.Bind(service, WellKnownFolderName.DeletedItems);
                if (delFolder != null)
                {
                    // An already empty folder skips the server call but still counts as success.
                    // The second argument to Empty also removes subfolders.
                    if (delFolder.TotalCount > 0)
                    {
                        delFolder.Empty(DeleteMode.HardDelete, true);
                    }
                    retval = true;
                }
                else
                {
                    edError.SetError("Failed to acquire the Deleted Items folder.", -15003, "EmptyAllDeletedItems");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when emptying all deleted items: " + eex.Message, -400, "EmptyAllDeletedItems");
                return false;
            }
            return retval;
        }

        //Gets the name of the current folder
        //Out - the current folder name
        public string GetCurrentFolderName()
        {
            // Returns the display name cached on ExchFolder; no server call is made.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetCurrentFolderName");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetCurrentFolderName");
                return "!!ERROR!!";
            }
            try
            {
                retstr = ExchFolder.DisplayName;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the current folder name: " + eex.Message, -400, "GetCurrentFolderName");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets the first folder in the currently open folder
        //Out - full path of the first subfolder of the currently opened folder
        public string GetFirstFolder()
        {
            // Starts a deep walk of every folder below the currently open folder. It records the
            // first page of results for GetNextFolder and moves ExchFolder to the first result.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetFirstFolder");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)                                               
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetFirstFolder");
                return "!!ERROR!!";
            }
            try
            {
                if (ExchFolder != null)
                {
                    // The base of the walk is whatever folder is open now. Calling this again
                    // after GetNextFolder therefore walks below the folder the previous walk
                    // reached.
                    ParentFolder = ExchFolder;
                }
                glblFolderView = new FolderView(searchPageSize);                                           //Define the number of records returned
                glblFolderView.Traversal = FolderTraversal.Deep;                                           //Set the traversal- includes all children folders not just direct children
                // Only ids are returned, so each folder must be loaded before its class or name
                // can be read.
                glblFolderView.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                glblFolderView.Offset = 0;
                FindFoldersResults findResultsFolders = null;
                findResultsFolders = ParentFolder.FindFolders(glblFolderView);       //Attempt to acquire the folders up to the page count- or all if the count is smaller than the page
                // TotalCount is the server's total over all pages, not the size of this page.
                if (findResultsFolders != null && findResultsFolders.TotalCount > 0)                                    //If we acquired any folders, return the path of the first one, otherwise done
                {
                    ExchFolder = findResultsFolders.ElementAt(0);
                    ExchFolder.Load();
                    // Note that "IPF.Post" is not listed here and falls to the default branch.
                    // GetNextFolder maps the same class to "Mail".
                    switch (ExchFolder.FolderClass)
                    {
                        case "IPF.Appointment":
                            ExchFolderType = "Calendar";
                            break;
                        case "IPF.Contact":
                        case "IPF.Contact.MOC":
                        case "IPF.Contact.MOC.QuickContacts":
                        case "IPF.Contact.GalContacts":
                        case "IPF.Contact.RecipientCache":
                            ExchFolderType = "Contacts";
                            break;
                        case "IPF.Note":
                        case "IPF.Configuration":
                            ExchFolderType = "Mail";
                            break;
                        case "IPF.Journal":
                            ExchFolderType = "Journal";
                            break;
                        case "IPF.Task":
                            ExchFolderType = "Tasks";
                            break;
                        case "IPF.StickyNote":
                            ExchFolderType = "Notes";
                            break;
                        default:
                            // The test is case-sensitive: only names containing "Spam", or equal
                            // to "Working Set", count as mail. Any other unknown class gets "".
                            if (ExchFolder.DisplayName.Contains("Spam") || ExchFolder.DisplayName == "Working Set")
                            {
                                ExchFolderType = "Mail";
                            }
                            else
                            {
                                ExchFolderType = "";
                            }
                            break;
                    }
                    retstr = GetFullFolderPath(ExchFolder);                          //Get the path of the first folder (page 1, index 0)
                    folderList = findResultsFolders;                                 //Store the list of folders for iteration
                    folderListIndex = 0;
                    AtEndOfFolderList = (findResultsFolders.TotalCount == 1);        //We are at the end of the folder list only if it holds this one folder; otherwise GetNextFolder marks the end
                    searchFilter = null;
                }
                else
                {
                    // With no subfolders, ExchFolder stays where it was and no error text is set.
                    retstr = "!!ERROR!!";
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the first folder: " + eex.Message, -400, "GetFirstFolder");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets the first record in the currently open folder
        //Out - the record ID of the first record in the currently opened folder
        public string GetFirstRecord()
        {
            // Runs the first search of the open folder, with searchFilter applied if one is set.
            // It loads the first item as the open record and keeps the page for GetNextRecord.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetFirstRecord");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)                                                               
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetFirstRecord");
                return "!!ERROR!!";
            }
            try
            {
                // Holds searchPageSize items per page; this view object is reused and advanced by
                // GetNextRecord.
                glblItemView = new ItemView(searchPageSize);    //Define the number of records returned
                FindItemsResults<Item> findResults = null;
                if (searchFilter != null)                                                               //If there is a search filter, use it!
                {
                    findResults = ExchFolder.FindItems(searchFilter, glblItemView);
                }
                else
                {
                    findResults = ExchFolder.FindItems(glblItemView);   //Fetch the items in the folder
                }

                // If the folder or filter yields nothing, the method returns "End", and ExchRecord
                // and itemList keep their old values.
                if (findResults != null && findResults.TotalCount > 0)
                {
                    ExchRecord = findResults.ElementAt(0);
                    retstr = findResults.ElementAt(0).Id.UniqueId;
                    itemList = findResults;                                                        //Store the list of items for iteration
                    // With a page of one item, GetNextRecord finds Items.Count equal to
                    // itemListIndex (1 == 1) and answers "End" at once.
                    itemListIndex = 1;                                                             //Finding the first record: we're actively on index 0 (1 displayed, but we're internal)
                    AtEndOfItemList = false;                                                       //We are not at the end of the record list. We just retrieved a collection, if it's smaller than the requested size, then we're at the end
                    string ItemType = ((Item)ExchRecord).ItemClass;
                    // Each class decides what is loaded and which ExchRecordType is set. Contacts
                    // and sticky notes use their handlers' loaders, and appointments and tasks
                    // load a plain-text body. Journal entries load nothing extra, and unknown
                    // classes are treated as "Mail".
                    switch (ItemType)
                    {
                        case "IPM.Contact":
                            // The cast depends on the search returning a typed Contact for this
                            // class.
                            contacts.LoadExtendedProperties((Contact)ExchRecord);
                            ExchRecordType = "Contact";
                            break;
                        case "IPM.Post":
                        case "IPM.Note":
                        case "IPM.Note.Secure":
                        case "IPM.Note.Secure.Sign":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties)); 
                            ExchRecordType = "Mail";
                            break;
                        case "IPM.StickyNote":
                            notes.LoadExtendedProps((EmailMessage)ExchRecord);
                            ExchRecordType = "Note";
                            break;
                        case "IPM.Appointment":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties) { RequestedBodyType = BodyType.Text });
                            ExchRecordType = "Event";
                            break;
                        case "IPM.Schedule.Meeting.Request":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "MtgRequest";
                            break;
                        case "IPM.Schedule.Meeting.Canceled":
                        case "IPM.Schedule.Meeting.Resp.Neg":
                        case "IPM.Schedule.Meeting.Resp.Pos":
                        case "IPM.Schedule.Meeting.Resp.Tent":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "MtgResponse";
                            break;
                        case "IPM.Task":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties) { RequestedBodyType = BodyType.Text });
                            ExchRecordType = "Task";
                            break;
                        case "IPM.TaskRequest":
                        case "IPM.TaskRequest.Accept":
                        case "IPM.TaskRequest.Decline":
                        case "IPM.TaskRequest.Update":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "TaskRequest";
                            break;
                        case "IPM.Journal":
                        case "IPM.Activity":
                            // Nothing is loaded for journal entries, and most field and save
                            // methods reject the "Journal" type.
                            ExchRecordType = "Journal";
                            break;
                        default:
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            // Unlisted classes are handled as mail, so later calls cast them to
                            // EmailMessage.
                            ExchRecordType = "Mail";
                            break;
                    }
                }
                else
                {
                    retstr = "End";
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the first record: " + eex.Message, -400, "GetFirstRecord");
                return "!!ERROR!!";
            }
            return retstr;
        }

        //Gets the name of the specified default folder
        //In - the well known folder name
        //Out - the requested well known folder name
        public string GetDefaultFolderName(string itemType)
        {
            // Only maps a name or number to the enum's identifier text; it does not contact the
            // server. For example, "inbox" or "4" gives "Inbox", and "sent mail" or "3" gives
            // "SentItems".
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetDefaultFolderName");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetDefaultFolderName");
                return "!!ERROR!!";
            }
            try
            {
                // Lower-casing makes names case-insensitive. The numbers are matched as strings,
                // so " 4" with a space does not match.
                switch (itemType.ToLower())
                {
                    case "deleted items":
                    case "1":
                        retstr = WellKnownFolderName.DeletedItems.ToString();
                        break;
                    case "outbox":
                    case "2":
                        retstr = WellKnownFolderName.Outbox.ToString();
                        break;
                    case "sent mail":
                    case "3":
                        retstr = WellKnownFolderName.SentItems.ToString();
                        break;
                    case "inbox":
                    case "4":
                        retstr = WellKnownFolderName.Inbox.ToString();
                        break;
                    case "calendar":
                    case "5":
                        retstr = WellKnownFolderName.Calendar.ToString();
                        break;
                    case "contacts":
                    case "6":
                        retstr = WellKnownFolderName.Contacts.ToString();
                        break;
                    case "journal":
                    case "7":
                        retstr = WellKnownFolderName.Journal.ToString();
                        break;
                    case "notes":
                    case "8":
                        retstr = WellKnownFolderName.Notes.ToString();
                        break;
                    case "tasks":
                    case "9":
                        retstr = WellKnownFolderName.Tasks.ToString();
                        break;
                    case "drafts":
                    case "10":
                        retstr = WellKnownFolderName.Drafts.ToString();
                        break;
                    case "all public folders":
                    case "11":
                        retstr = WellKnownFolderName.PublicFoldersRoot.ToString();
                        break;
                    case "junk":
                    case "12":
                        retstr = WellKnownFolderName.JunkEmail.ToString();
                        break;
                    case "root":
                    case "13":
                        retstr = WellKnownFolderName.Root.ToString();
                        break;
                    default:
                        retstr = "!!ERROR!!";
                        edError.SetError("Invalid folder type specified", -15011, "GetDefaultFolderName");
                        break;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the default folder name: " + eex.Message, -400, "GetDefaultFolderName");
                return "!!ERROR!!";
            }
            return retstr;

        }

        //Gets the current folder ID
        //Out - the current folder ID
        public string GetFolderID()
        {
            // Returns the id cached on ExchFolder; no server call is made.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetFolderID");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetFolderID");
                return "!!ERROR!!";
            }
            try
            {
                retstr = ExchFolder.Id.UniqueId;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the folder ID: " + eex.Message, -400, "GetFolderID");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets the current folder type
        //Out - the current folder type
        public string GetFolderType()
        {
            // Authenticate and OpenRootFolder move ExchFolder to the root without setting this
            // field. After them it reports the value from the last folder-opening call, or "" if
            // there was none.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetFolderType");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetFolderType");
                return "!!ERROR!!";
            }
            try
            {
                retstr = ExchFolderType;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the folder type: " + eex.Message, -400, "GetFolderType");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets the next folder in the subfolder tree
        //Out - the full path of the next subfolder, or "End" if there are no subfolders left
        public string GetNextFolder()
        {
            // Depends on folderList, glblFolderView and ParentFolder as left by GetFirstFolder, so
            // that must be called on this instance first.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetNextFolder");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder previously acquired, must have called TALVITIA_GetFirstFolder or TALVITIA_GetNextFolder first.", -15007, "GetNextFolder");
                return "!!ERROR!!";
            }
            try
            {
                if (!AtEndOfFolderList)                                  //Shouldn't have a problem with this- we return end when at the end of the list
                {
                    // The pre-increment moves from the folder returned last time. After
                    // GetFirstFolder (index 0), this reads entry 1.
                    Folder fldr = folderList.ElementAt(++folderListIndex);             //Get the next folder in the list, increment the folder index
                    // The walk requested ids only, so the folder is loaded before its class and
                    // name are read.
                    fldr.Load();                                         //Load the folder for full acquisition
                    retstr = GetFullFolderPath(fldr);                    //Get the folder path for this folder
                    ExchFolder = fldr;                                           //Copy the folder to the internal representation
                    // Unlike GetFirstFolder and OpenFolder, this map lists "IPF.Post" and sends
                    // every unknown class to "Mail" rather than "".
                    switch (ExchFolder.FolderClass)
                    {
                        case "IPF.Appointment":
                            ExchFolderType = "Calendar";
                            break;
                        case "IPF.Contact":
                        case "IPF.Contact.MOC":
                        case "IPF.Contact.MOC.QuickContacts":
                        case "IPF.Contact.GalContacts":
                        case "IPF.Contact.RecipientCache":
                            ExchFolderType = "Contacts";
                            break;
                        case "IPF.Note":
                        case "IPF.Post":
                        case "IPF.Configuration":
                            ExchFolderType = "Mail";
                            break;
                        case "IPF.Journal":
                            ExchFolderType = "Journal";
                            break;
                        case "IPF.Task":
                            ExchFolderType = "Tasks";
                            break;
                        case "IPF.StickyNote":
                            ExchFolderType = "Notes";
                            break;
                        default:
                            ExchFolderType = "Mail";
                            break;
                    }
                    searchFilter = null;
                    //Pagination- get more folders if we're at the end of the list (the last index of a full page, or of the page we have)
                    if (folderListIndex == searchPageSize - 1 || folderListIndex == (folderList.Folders.Count - 1))
                    {
                        // With two folders in total: GetFirstFolder returns entry 0, and this call
                        // returns entry 1, which is the last of a page of 2. Since 2 < 100, the
                        // walk is marked ended and the next call answers "End". A full page of 100
                        // instead triggers a fetch at offset 100.
                        if (folderList.Folders.Count < searchPageSize)
                        {
                            AtEndOfFolderList = true;
                        }
                        else
                        {
                            // Each fetch moves the window forward by a full page, from entries
                            // 0–99 to 100–199.
                            glblFolderView.Offset += searchPageSize;                                             //Update the offset to retrieve the previous page (index 0, size n)
                            FindFoldersResults findResultsFolders = ParentFolder.FindFolders(glblFolderView);  //Request the folders - the folder list will give us any new folders

                            if (findResultsFolders != null && findResultsFolders.Folders.Count > 0)                                    //If we acquired any folders, replace the current list and reset the index
                            {
                                folderList = findResultsFolders;
                                // -1 lets the next pre-increment land on entry 0 of the new page.
                                folderListIndex = -1;
                            }
                            else
                            {                                                                                //Otherwise, we're at the end of the list
                                AtEndOfFolderList = true;                                                    //We are at the end of the folder list- mark it as so (we just retrieved less than the page size)
                            }
                        }
                    }
                }
                else
                {
                    // ExchFolder stays on the last folder returned.
                    retstr = "End";
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the next folder: " + eex.Message, -400, "GetNextFolder");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets the next record in the currently opened folder
        //Out - the record ID of the next record, or "End" if there are no records left
        public string GetNextRecord()
        {
            // Returns the item at itemListIndex, loads it and sets its type the same way
            // GetFirstRecord does. It fetches the next page when the current one is used up.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetNextRecord");
                return "!!ERROR!!";
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetNextRecord");
                return "!!ERROR!!";
            }
            try
            {
                // The second test stops at the end of a page whose follow-up fetch did not happen.
                if (!AtEndOfItemList && !(itemList.Items.Count == itemListIndex))
                {
                    // The post-increment means the index again points at the following item once
                    // this one is taken.
                    ExchRecord = itemList.ElementAt<Item>(itemListIndex++);                       //Get the item at the current index, then increment the item index
                    ((Item)ExchRecord).Load();                                  //Load the item for full acquisition.
                    retstr = ((Item)ExchRecord).Id.UniqueId;                              //Get the record ID
                    string ItemType = ((Item)ExchRecord).ItemClass;
                    switch (ItemType)
                    {
                        case "IPM.Contact":
                            contacts.LoadExtendedProperties((Contact)ExchRecord);
                            ExchRecordType = "Contact";
                            break;
                        case "IPM.Post":
                        case "IPM.Note":
                        case "IPM.Note.Secure":
                        case "IPM.Note.Secure.Sign":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "Mail";
                            break;
                        case "IPM.StickyNote":
                            notes.LoadExtendedProps((EmailMessage)ExchRecord);
                            ExchRecordType = "Note";
                            break;
                        case "IPM.Appointment":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties) { RequestedBodyType = BodyType.Text });
                            ExchRecordType = "Event";
                            break;
                        case "IPM.Schedule.Meeting.Request":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "MtgRequest";
                            break;
                        case "IPM.Schedule.Meeting.Canceled":
                        case "IPM.Schedule.Meeting.Resp.Neg":
                        case "IPM.Schedule.Meeting.Resp.Pos":
                        case "IPM.Schedule.Meeting.Resp.Tent":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "MtgResponse";
                            break;
                        case "IPM.Task":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties) { RequestedBodyType = BodyType.Text });
                            ExchRecordType = "Task";
                            break;
                        case "IPM.TaskRequest":
                        case "IPM.TaskRequest.Accept":
                        case "IPM.TaskRequest.Decline":
                        case "IPM.TaskRequest.Update":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "TaskRequest";
                            break;
                        case "IPM.Journal":
                        case "IPM.Activity":
                            ExchRecordType = "Journal";
                            break;
                        default:
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "Mail";
                            break;
                    }
                    //Pagination- get more items if we're at the end of the list (index == pagesize or complete total folder count)
                    if (itemListIndex == searchPageSize || itemListIndex == itemList.Items.Count)
                    {
                        // A page shorter than searchPageSize is the last one. For example, a page
                        // of 37 ends the walk after its item at position 36 is returned.
                        if (itemList.Items.Count < searchPageSize)
                        {
                            AtEndOfItemList = true;
                        }
                        else
                        {
                            //Break here if no more iterations can be completed
                            if (itemList.NextPageOffset == null)
                            {
                                // A null NextPageOffset means the server has no further items for
                                // this search.
                                AtEndOfItemList = true;
                            }
                            else
                            {
                                // The server's offset is used instead of adding the page size, so
                                // the next page starts exactly after the items already seen.
                                glblItemView.Offset = itemList.NextPageOffset.Value;                   //Set the preset offset 
                                FindItemsResults<Item> findResultsItems = null;
                                // searchFilter is read again here, so a filter changed after
                                // GetFirstRecord applies only to later pages.
                                if (searchFilter != null)                                                               //If there is a search filter, use it!
                                {
                                    findResultsItems = ExchFolder.FindItems(searchFilter, glblItemView);
                                }
                                else
                                {
                                    findResultsItems = ExchFolder.FindItems(glblItemView);   //Fetch the items in the folder
                                }
                                if (findResultsItems != null && findResultsItems.Items.Count > 0)                                  //If we acquired any items, replace the current list and reset the index
                                {
                                    itemList = findResultsItems;
                                    // 0, not -1, because the post-increment above reads first and
                                    // increments afterwards.
                                    itemListIndex = 0;
                                }
                                else
                                {                                                                                //Otherwise, we're at the end of the list
                                    AtEndOfItemList = true;                                                    //We are at the end of the folder list- mark it as so (we just retrieved less than the page size)
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Reaching here also marks the list as ended, so repeated calls keep answering
                    // "End".
                    AtEndOfItemList = true;
                    retstr = "End";
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the next record: " + eex.Message, -400, "GetNextRecord");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets the number of records in the open folder
        //Out - the total number of records in the currently open folder
        public int GetRecordCount()
        {
            // Only the server's TotalCount is used, which counts every matching item regardless of
            // how many the view returns. The current searchFilter narrows the count.
            int retint = -1;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetRecordCount");
                return -1;
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "GetRecordCount");
                return -1;
            }
            try
            {
                ItemView view = new ItemView(Int32.MaxValue);
                FindItemsResults<Item> findResults = null;
                if (searchFilter != null)                                                               //If there is a search filter, use it!
                {
                    findResults = ExchFolder.FindItems(searchFilter, view);
                }
                else
                {
                    findResults = ExchFolder.FindItems(view);   //Fetch the items in the folder
                }
                retint = findResults.TotalCount;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the record count: " + eex.Message, -400, "GetRecordCount");
                return -1;
            }
            return retint;
        }

        //Creates a new non-default folder
        //In - the name of the folder, and the (non-default) type of folder
        //Out - true or false if the call succeeds
        public bool NewFolder(string folderName, string folderType)
        {
            // Creates a subfolder of the open folder; ExchFolder itself does not change.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "NewFolder");
                return false;
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "NewFolder");
                return false;
            }
            try
            {
                // The subfolder permission is checked inside the try, after the service and folder
                // checks.
                if (!HasSufficientPerms(EDOps.opFolderCreate))
                {
                    edError.SetError("The authenticated user has insufficient permissions to create subfolders.", -15004, "NewFolder");
                    return false;
                }
                Folder newFldr = new Folder(service);
                newFldr.DisplayName = folderName;
                // Names and numbers map to folder classes: "1" is contact, "2" and "4" are mail,
                // "3" is calendar, "5" is task, "6" is sticky note and "7" is journal. Matching is
                // case-insensitive for names.
                switch (folderType.ToLower())
                {
                    case "contact":
                    case "1":
                        newFldr.FolderClass = "IPF.Contact";
                        break;
                    case "task":
                    case "5":
                        newFldr.FolderClass = "IPF.Task";
                        break;
                    case "calendar":
                    case "3":
                        newFldr.FolderClass = "IPF.Appointment";
                        break;
                    case "note":
                    case "6":
                        newFldr.FolderClass = "IPF.StickyNote";
                        break;
                    case "post":
                    case "mail":
                    case "2":
                    case "4":
                        newFldr.FolderClass = "IPF.Note";
                        break;
                    case "journal":
                    case "7":
                        newFldr.FolderClass = "IPF.Journal";
                        break;
                    default: //Create a folder inheriting from the parent
                        // Any other text, including "", copies the open folder's class, so a new
                        // folder under a calendar is a calendar.
                        newFldr.FolderClass = ExchFolder.FolderClass;
                        break;
                }
                // Saving under the open folder's id creates it on the server; a name already used
                // under that parent makes Save throw into the catch.
                newFldr.Save(ExchFolder.Id);
                retval = true;
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when creating a new folder: " + eex.Message, -400, "NewFolder");
                return false;
            }
            return retval;

        }
        
        //Opens a specific record in the currently opened folder
        //In - the record ID to open
        //Out - the item type, or !!ERROR!!
        public string OpenRecord(string recordId)
        {
            // Binds the item by id from anywhere the service can reach and makes it the open
            // record. On success it returns "0"; the resolved type is kept in ExchRecordType.
            string retstr = "!!ERROR!!";
            edError.ClearError();

            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "OpenRecord");
                return "!!ERROR!!";
            }
            ////WARNING: Does NOT check if a folder has been opened- "global" open
            if (!HasSufficientPerms(EDOps.opRead))
            {
                edError.SetError("Authenticated user has insufficient permissions to view record data.", -15004, "OpenRecord");
                return "!!ERROR!!";
            }
            try
            {
                Item open = null;
                // An unknown or malformed id throws into the catch with code -400.
                open = Item.Bind(service, new ItemId(recordId));
                if (open != null)
                {
                    // Replaces the open record without saving any previous unsaved one.
                    ExchRecord = open;
                    // Uses the same class-to-type table as GetFirstRecord and GetNextRecord; keep
                    // the three tables in step when adding a class.
                    switch (open.ItemClass)
                    {
                        case "IPM.Contact":
                            contacts.LoadExtendedProperties((Contact)ExchRecord);
                            ExchRecordType = "Contact";
                            break;
                        case "IPM.Post":
                        case "IPM.Note":
                        case "IPM.Note.Secure":
                        case "IPM.Note.Secure.Sign":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "Mail";
                            break;
                        case "IPM.StickyNote":
                            notes.LoadExtendedProps((EmailMessage)ExchRecord);
                            ExchRecordType = "Note";
                            break;
                        case "IPM.Appointment":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties) { RequestedBodyType = BodyType.Text });
                            ExchRecordType = "Event";
                            break;
                        case "IPM.Schedule.Meeting.Request":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "MtgRequest";
                            break;
                        case "IPM.Schedule.Meeting.Canceled":
                        case "IPM.Schedule.Meeting.Resp.Neg":
                        case "IPM.Schedule.Meeting.Resp.Pos":
                        case "IPM.Schedule.Meeting.Resp.Tent":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "MtgResponse";
                            break;
                        case "IPM.Task":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties) { RequestedBodyType = BodyType.Text });
                            ExchRecordType = "Task";
                            break;
                        case "IPM.TaskRequest":
                        case "IPM.TaskRequest.Accept":
                        case "IPM.TaskRequest.Decline":
                        case "IPM.TaskRequest.Update":
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "TaskRequest";
                            break;
                        case "IPM.Journal":
                        case "IPM.Activity":
                            ExchRecordType = "Journal";
                            break;
                        default:
                            ((Item)ExchRecord).Load(new PropertySet(BasePropertySet.FirstClassProperties));
                            ExchRecordType = "Mail";
                            break;
                    }
                    retstr = "0";
                }
                else
                {
                    edError.SetError("Could not open the specified record.", -15003, "OpenRecord");
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when opening a record: " + eex.Message, -400, "OpenRecord");
                return "!!ERROR!!";
            }
            return retstr;

        }
        
        //Open a specific folder in the root folder
        //In - the path of the folder to open
        //Out - the folder ID of the requested folder, or !!ERROR!!
        public string OpenFolder(string folderPath)
        {
            // On success it returns the folder's unique id, makes the folder current and clears
            // searchFilter; the paging state is left as it was.
            string retstr = "!!ERROR!!"; //Error message return

            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "OpenFolder");
                return "!!ERROR!!";
            }
            try
            {
                // ExchFolder is overwritten before the null test, so a path that is not found
                // leaves no folder open and HasOpenedFolder becomes false.
                ExchFolder = GetFolderByPath(service, folderPath);
                if (ExchFolder == null)
                {
                    edError.SetError("Invalid folder path specified.", -15012, "OpenFolder");
                }
                else
                {
                    // Loading fetches the folder's class and name, which the type mapping needs.
                    ExchFolder.Load();
                    switch (ExchFolder.FolderClass)
                    {
                        case "IPF.Appointment":
                            ExchFolderType = "Calendar";
                            break;
                        case "IPF.Contact":
                        case "IPF.Contact.MOC":
                        case "IPF.Contact.MOC.QuickContacts":
                        case "IPF.Contact.GalContacts":
                        case "IPF.Contact.RecipientCache":
                            ExchFolderType = "Contacts";
                            break;
                        case "IPF.Note":
                        case "IPF.Configuration":
                            ExchFolderType = "Mail";
                            break;
                        case "IPF.Journal":
                            ExchFolderType = "Journal";
                            break;
                        case "IPF.Task":
                            ExchFolderType = "Tasks";
                            break;
                        case "IPF.StickyNote":
                            ExchFolderType = "Notes";
                            break;
                        default:
                            if (ExchFolder.DisplayName.Contains("Spam") || ExchFolder.DisplayName == "Working Set")
                            {
                                ExchFolderType = "Mail";
                            }
                            else
                            {
                                ExchFolderType = "";
                            }
                            break;
                    }
                    retstr = ExchFolder.Id.UniqueId;  //Get the ID of the folder
                    searchFilter = null;
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when opening the folder: " + eex.Message, -400, "OpenFolder");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets a folder using a string path
        public Folder GetFolderByPath(ExchangeService service, String ewsFolderPath)
        {
            // Splitting "/Inbox/Projects" gives "", "Inbox" and "Projects": the empty first part
            // starts at RootFolder, and each later part is looked up under the previous match.
            // "Inbox/Projects" instead starts by searching the default mailbox's top-level folders
            // for "Inbox".
            var folderPath = ewsFolderPath.Split('/');

            Folder folderFound = null;
            Folder rootFolder = null;

            for (var i = 0; i < folderPath.Count(); i++)
            {
                if (i == 0)
                {
                    if (folderPath[i] == String.Empty)
                    {
                        rootFolder = RootFolder;
                    }
                    else
                    {
                        rootFolder = GetTopLevelFolder(service, folderPath[i]);
                    }
                    folderFound = rootFolder;
                }
                else
                {
                    // A part with no match yields null. If it is the last part, null is returned;
                    // otherwise the next pass reads Id from null and throws, which OpenFolder
                    // reports as an exception.
                    folderFound = GetFolder(service, rootFolder.Id, folderPath[i]);
                    rootFolder = folderFound;
                }
            }
            return folderFound;
        }

        /// <summary>
        /// Searches only the direct children of the default mailbox's message root, comparing
        /// display names case-insensitively. It returns the first match, or null if none matches.
        /// </summary>
        private Folder GetTopLevelFolder(ExchangeService service, String folderName)
        {
            var view = new FolderView(Int32.MaxValue);
            var folderResults = service.FindFolders(WellKnownFolderName.MsgFolderRoot, view);
            return (from aa in folderResults
                              where folderName.Equals(aa.DisplayName, StringComparison.InvariantCultureIgnoreCase)
                              select aa).FirstOrDefault();
        }

        /// <summary>
        /// Does the same search as GetTopLevelFolder but under the given parent folder. Both ask
        /// for as many results as the view allows in one request.
        /// </summary>
        private Folder GetFolder(ExchangeService service, FolderId parentFolderId, String folderName)
        {
            var view = new FolderView(Int32.MaxValue);
            var folderResults = service.FindFolders(parentFolderId, view);
            return (from aa in folderResults
                   where folderName.Equals(aa.DisplayName, StringComparison.InvariantCultureIgnoreCase)
                    select aa).FirstOrDefault();
        }


        //Get the first folder in the root. This function is currently unsupported.
        //In - none
        //Out - !!ERROR!!
        public string GetFirstRootFolder()
        {
            // After the service check, this always sets code -15006 and returns "!!ERROR!!".
            string retstr = "!!ERROR!!"; //Error message return
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetFirstRootFolder");
                return "!!ERROR!!";
            }
            try
            {
                edError.SetError("This function is not supported.", -15006, "GetFirstRootFolder");
                retstr = "!!ERROR!!";
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the first root folder: " + eex.Message, -400, "GetFirstRootFolder");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Gets the next root folder in the root database. This function is currently unsupported.
        //Out - !!ERROR!!
        public string GetNextRootFolder()
        {
            // Like GetFirstRootFolder, this always fails with code -15006 once the service exists.
            string retstr = "!!ERROR!!";
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "GetNextRootFolder");
                return "!!ERROR!!";
            }
            try
            {
                edError.SetError("This function is not supported.", -15006, "GetFirstRootFolder");
                retstr = "!!ERROR!!";
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when getting the next root folder: " + eex.Message, -400, "GetNextRootFolder");
                return "!!ERROR!!";
            }
            return retstr;
        }
        
        //Opens a shared folder based on the specified user and the index of the shared folder
        //In - the contact name, and the well known folder type
        //Out - true or false if the call succeeds
        public bool OpenSharedFolder(string contactName, int folderNum)
        {
            // Resolves a contact's display name to a mailbox, then binds that mailbox's well-known
            // folder chosen by folderNum through GetSharedFolderName. On success the folder
            // becomes ExchFolder.
            bool retval = false;
            edError.ClearError();
            if (!IsAuthenticated)
            {
                edError.SetError("Exchange Service not created or authenticated.", -15005, "OpenSharedFolder");
                return false;
            }
            if (!HasOpenedFolder)
            {
                edError.SetError("No folder currently opened or created.", -15007, "OpenSharedFolder");
                return false;
            }
            try
            {
                // Only the user's contacts are searched. Passing true returns contact details,
                // which the loop needs to read display names and addresses.
                NameResolutionCollection coll = service.ResolveName(contactName, ResolveNameSearchLocation.ContactsOnly, true);
                EmailAddress mbox = null;
                if (coll != null && coll.Count > 0)
                {
                    foreach (NameResolution contact in coll)
                    {
                        // The display name must match exactly, including case, and the first match
                        // wins. A resolution list with no exact match sets the error below.
                        if (contactName == contact.Contact.DisplayName)
                        {
                            // Only the contact's first email address slot is used to open the
                            // mailbox.
                            mbox = contact.Contact.EmailAddresses[EmailAddressKey.EmailAddress1];
                            break;
                        }
                    }
                    // When ResolveName returns nothing at all, this test is never reached, so
                    // false is returned without error text.
                    if (mbox == null)
                    {
                        edError.SetError("No contact specified. Please specify a contact name.", -15008, "OpenSharedFolder");
                    }
                    else
                    {
                        // A number outside GetSharedFolderName's table opens the other mailbox's
                        // root.
                        FolderId retrieveFld = new FolderId(GetSharedFolderName(folderNum), new Mailbox(mbox.Address));
                        // The bind returns the first-class properties, including FolderClass, so
                        // no separate Load is needed before the mapping below.
                        ExchFolder = Folder.Bind(service, retrieveFld);
                        switch (ExchFolder.FolderClass)
                        {
                            case "IPF.Appointment":
                                ExchFolderType = "Calendar";
                                break;
                            case "IPF.Contact":
                            case "IPF.Contact.MOC":
                            case "IPF.Contact.MOC.QuickContacts":
                            case "IPF.Contact.GalContacts":
                            case "IPF.Contact.RecipientCache":
                                ExchFolderType = "Contacts";
                                break;
                            case "IPF.Note":
                            case "IPF.Configuration":
                                ExchFolderType = "Mail";
                                break;
                            case "IPF.Journal":
                                ExchFolderType = "Journal";
                                break;
                            case "IPF.Task":
                                ExchFolderType = "Tasks";
                                break;
                            case "IPF.StickyNote":
                                ExchFolderType = "Notes";
                                break;
                            default:
                                if (ExchFolder.DisplayName.Contains("Spam") || ExchFolder.DisplayName == "Working Set")
                                {
                                    ExchFolderType = "Mail";
                                }
                                else
                                {
                                    ExchFolderType = "";
                                }
                                break;
                        }
                        retval = true;
                    }
                }
            }
            catch (Exception eex)
            {
                edError.SetError("Exception encountered when opening a shared folder: " + eex.Message, -400, "OpenSharedFolder");
                return false;
            }
            return retval;
        }
        

    }
}
