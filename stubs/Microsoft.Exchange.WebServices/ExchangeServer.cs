// Stand-in for the Exchange server behind EWS: an in-process, in-memory store of mailboxes, each made on first use
// with Exchange's default folders. The server keeps its own copies of folders and items: what a caller holds reaches
// the store only through Save, Update, Send, Move and Delete, and Bind, Load and Find hand out copies of what is stored.
// Sign-in is not rebuilt: any caller may reach any mailbox; the rights a mailbox's root grants are kept for the
// caller to read, as Exchange keeps them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MimeKit.Utils;

namespace Microsoft.Exchange.WebServices.Data
{
    public static class ExchangeServer
    {
        private class StoreMailbox
        {
            public string Address;
            public Dictionary<WellKnownFolderName, StoreFolder> WellKnown = new Dictionary<WellKnownFolderName, StoreFolder>();
        }

        private class StoreFolder
        {
            public Folder Data;
            public StoreMailbox Mailbox;
            public StoreFolder Parent;
            public List<StoreFolder> Children = new List<StoreFolder>();
            public List<Item> Items = new List<Item>();
        }

        //The folders under Top of Information Store, with the folder class of their type
        private static readonly (string Name, string FolderClass, WellKnownFolderName WellKnownName)[] DefaultFolders =
        {
            ("Inbox", "IPF.Note", WellKnownFolderName.Inbox),
            ("Outbox", "IPF.Note", WellKnownFolderName.Outbox),
            ("Sent Items", "IPF.Note", WellKnownFolderName.SentItems),
            ("Deleted Items", "IPF.Note", WellKnownFolderName.DeletedItems),
            ("Drafts", "IPF.Note", WellKnownFolderName.Drafts),
            ("Calendar", "IPF.Appointment", WellKnownFolderName.Calendar),
            ("Contacts", "IPF.Contact", WellKnownFolderName.Contacts),
            ("Tasks", "IPF.Task", WellKnownFolderName.Tasks),
            ("Notes", "IPF.StickyNote", WellKnownFolderName.Notes),
            ("Journal", "IPF.Journal", WellKnownFolderName.Journal),
            ("Junk Email", "IPF.Note", WellKnownFolderName.JunkEmail),
            ("Sync Issues", "IPF.Note", WellKnownFolderName.SyncIssues)
        };

        private static readonly (string Name, WellKnownFolderName WellKnownName)[] SyncIssuesFolders =
        {
            ("Conflicts", WellKnownFolderName.Conflicts),
            ("Local Failures", WellKnownFolderName.LocalFailures),
            ("Server Failures", WellKnownFolderName.ServerFailures)
        };

        //PidLidResponseStatus: 1 organized, 2 tentative, 3 accepted, 5 not yet answered
        private static readonly ExtendedPropertyDefinition ResponseStatus = new ExtendedPropertyDefinition(new Guid("{00062002-0000-0000-C000-000000000046}"), 33304, MapiPropertyType.Integer);

        private static readonly Dictionary<string, StoreMailbox> mailboxes = new Dictionary<string, StoreMailbox>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, StoreFolder> folders = new Dictionary<string, StoreFolder>();
        private static readonly Dictionary<string, StoreFolder> itemFolders = new Dictionary<string, StoreFolder>();

        //The mailbox's owner grants a user (or the Default or Anonymous user) rights on the mailbox's root, as from Outlook
        public static void GrantRootFolderPermission(string mailboxAddress, FolderPermission permission)
        {
            FolderPermissionCollection permissions = Mailbox(mailboxAddress).WellKnown[WellKnownFolderName.MsgFolderRoot].Data.Permissions;
            permissions.Items.RemoveAll(p => p.UserId.StandardUser == permission.UserId.StandardUser
                && string.Equals(p.UserId.PrimarySmtpAddress, permission.UserId.PrimarySmtpAddress, StringComparison.OrdinalIgnoreCase));
            permissions.Items.Add((FolderPermission)ServerCopy.Of(permission));
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        private static StoreMailbox Mailbox(string address)
        {
            StoreMailbox mailbox;
            if (!mailboxes.TryGetValue(address, out mailbox))
            {
                // An unknown address gets a fresh mailbox here, with no check. Exchange instead
                // refuses a request for a mailbox it does not host.
                mailbox = new StoreMailbox { Address = address };
                mailboxes[address] = mailbox;
                StoreFolder root = AddFolder(mailbox, null, "", null, WellKnownFolderName.Root);
                StoreFolder top = AddFolder(mailbox, root, "Top of Information Store", null, WellKnownFolderName.MsgFolderRoot);
                foreach (StandardUser user in new[] { StandardUser.Default, StandardUser.Anonymous })
                {
                    top.Data.Permissions.Items.Add(new FolderPermission { UserId = new UserId(user), ReadItems = FolderPermissionReadAccess.None });
                }
                foreach (var folder in DefaultFolders)
                {
                    AddFolder(mailbox, top, folder.Name, folder.FolderClass, folder.WellKnownName);
                }
                foreach (var folder in SyncIssuesFolders)
                {
                    AddFolder(mailbox, mailbox.WellKnown[WellKnownFolderName.SyncIssues], folder.Name, "IPF.Note", folder.WellKnownName);
                }
            }
            return mailbox;
        }

        private static StoreFolder AddFolder(StoreMailbox mailbox, StoreFolder parent, string name, string folderClass, WellKnownFolderName? wellKnownName)
        {
            StoreFolder folder = new StoreFolder { Data = new Folder(null) { DisplayName = name, FolderClass = folderClass }, Mailbox = mailbox, Parent = parent };
            folder.Data.Values["Id"] = new FolderId(NewId());
            folders[folder.Data.Id.UniqueId] = folder;
            if (parent != null)
            {
                folder.Data.Values["ParentFolderId"] = parent.Data.Id;
                parent.Children.Add(folder);
            }
            if (wellKnownName != null)
            {
                mailbox.WellKnown[wellKnownName.Value] = folder;
            }
            return folder;
        }

        private static StoreFolder FindFolder(ExchangeService service, FolderId id)
        {
            StoreFolder folder;
            bool found = id.UniqueId != null
                ? folders.TryGetValue(id.UniqueId, out folder)
                : Mailbox(id.Mailbox != null ? id.Mailbox.Address : service.MailboxAddress).WellKnown.TryGetValue(id.FolderName.Value, out folder);
            if (!found)
            {
                throw new ServiceResponseException("The specified folder could not be found in the store.");
            }
            return folder;
        }

        private static Folder FolderFor(ExchangeService service, StoreFolder folder)
        {
            Folder copy = (Folder)folder.Data.CopyFor(service);
            copy.Values["TotalCount"] = folder.Items.Count;
            return copy;
        }

        private static IEnumerable<StoreFolder> Descendants(StoreFolder folder)
        {
            return folder.Children.SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }

        internal static Folder BindFolder(ExchangeService service, FolderId id)
        {
            return FolderFor(service, FindFolder(service, id));
        }

        internal static void SaveFolder(Folder folder, FolderId parentFolderId)
        {
            if (folder.Id != null)
            {
                throw new ServiceLocalException("This folder has already been saved.");
            }
            StoreFolder parent = FindFolder(folder.Service, parentFolderId);
            if (parent.Children.Any(c => string.Equals(c.Data.DisplayName, folder.DisplayName, StringComparison.OrdinalIgnoreCase)))
            {
                // Here the exception carries the default ErrorInvalidRequest code, because this
                // stub's ServiceError names only two codes. Exchange reports a duplicate folder
                // name as ErrorFolderExists.
                throw new ServiceResponseException("A folder with the specified name already exists.");
            }
            StoreFolder stored = AddFolder(parent.Mailbox, parent, folder.DisplayName, folder.FolderClass, null);
            folder.Values["Id"] = stored.Data.Id;
            folder.Values["ParentFolderId"] = parent.Data.Id;
        }

        internal static void EmptyFolder(ExchangeService service, FolderId id, DeleteMode deleteMode, bool deleteSubFolders)
        {
            StoreFolder folder = FindFolder(service, id);
            foreach (Item item in folder.Items.ToList())
            {
                DeleteItem(item.Id, deleteMode);
            }
            if (deleteSubFolders)
            {
                foreach (StoreFolder child in Descendants(folder).ToList())
                {
                    child.Items.ForEach(item => itemFolders.Remove(item.Id.UniqueId));
                    folders.Remove(child.Data.Id.UniqueId);
                }
                folder.Children.Clear();
            }
        }

        internal static FindFoldersResults FindFolders(ExchangeService service, FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            StoreFolder parent = FindFolder(service, parentFolderId);
            IEnumerable<StoreFolder> found = view.Traversal == FolderTraversal.Deep ? Descendants(parent) : parent.Children;
            return new FindFoldersResults(found.Select(f => FolderFor(service, f)).Where(f => searchFilter == null || searchFilter.Matches(f)), view.Offset, view.PageSize);
        }

        //At most 1000 items a find, as Exchange's default throttling policy hands out; the rest is paged
        internal static FindItemsResults<Item> FindItems(ExchangeService service, FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            StoreFolder folder = FindFolder(service, parentFolderId);
            // Each found item is a full copy, so body and attachments are already present.
            // Exchange's FindItem returns neither the body nor attachment content, so callers must
            // load the items afterwards to get them.
            return new FindItemsResults<Item>(folder.Items.Where(i => searchFilter == null || searchFilter.Matches(i)).Select(i => (Item)i.CopyFor(service)), view.Offset, Math.Min(view.PageSize, 1000));
        }

        private static Item Stored(ItemId id, out StoreFolder folder)
        {
            folder = null;
            if (id == null || !itemFolders.TryGetValue(id.UniqueId, out folder))
            {
                throw new ServiceResponseException("The specified object was not found in the store.", ServiceError.ErrorItemNotFound);
            }
            return folder.Items.First(i => i.Id.UniqueId == id.UniqueId);
        }

        //What the server sets on an item it stores
        private static void Stamp(Item item, StoreMailbox mailbox)
        {
            DateTime now = DateTime.Now;
            if (item.Id == null)
            {
                item.Values["Id"] = new ItemId(NewId());
                item.Values.TryAdd("DateTimeCreated", now);
                item.Values.TryAdd("DateTimeReceived", now);
            }
            item.Values["LastModifiedTime"] = now;
            if (item.ItemClass == null)
            {
                item.ItemClass = item is Contact ? "IPM.Contact" : item is ContactGroup ? "IPM.DistList" : item is Appointment ? "IPM.Appointment" : item is Task ? "IPM.Task" : "IPM.Note";
            }
            if (item.Body == null)
            {
                item.Body = new MessageBody(BodyType.Text, "");
            }
            foreach (Attachment attachment in item.Attachments)
            {
                attachment.Id = attachment.Id ?? NewId();
                attachment.ContentId = attachment.ContentId ?? MimeUtils.GenerateMessageId();
            }
            List<FileAttachment> files = item.Attachments.OfType<FileAttachment>().ToList();
            item.Values["HasAttachments"] = item.Attachments.Count > 0;
            // Size counts only the UTF-8 bytes of subject and body text plus the file attachment
            // sizes. A subject "Hi" with body "Hello" and no files gives 7. Exchange reports the
            // size of the whole stored message, so its numbers are larger.
            item.Values["Size"] = Encoding.UTF8.GetByteCount((item.Subject ?? "") + item.Body.Text) + files.Sum(a => a.Size);
            if (item is Contact)
            {
                item.Values["HasPicture"] = files.Any(a => a.IsContactPhoto);
            }
            if (item is EmailMessage)
            {
                item.Values["ConversationTopic"] = item.Subject;
                //A conversation's first message: a reserved byte, five of the time, sixteen of a new id
                item.Values.TryAdd("ConversationIndex", new byte[] { 1 }.Concat(BitConverter.GetBytes(now.ToFileTimeUtc()).Reverse().Take(5))
                    .Concat(Guid.NewGuid().ToByteArray()).ToArray());
            }
            if (item is Appointment)
            {
                item.Values.TryAdd("Organizer", new EmailAddress(mailbox.Address));
            }
            if (item is Task)
            {
                item.Values.TryAdd("Owner", mailbox.Address);
            }
        }

        //Stores a new item in the folder
        private static void Store(StoreFolder folder, Item item)
        {
            Stamp(item, folder.Mailbox);
            folder.Items.Add((Item)item.CopyFor(null));
            itemFolders[item.Id.UniqueId] = folder;
        }

        private static void Remove(StoreFolder folder, Item stored)
        {
            folder.Items.Remove(stored);
            itemFolders.Remove(stored.Id.UniqueId);
        }

        //A copy of an item as it arrives in another mailbox's Inbox
        private static void Deliver(Item item, string address)
        {
            Item copy = (Item)item.CopyFor(null);
            foreach (string serverSet in new[] { "Id", "DateTimeCreated", "DateTimeReceived", "BccRecipients" })
            {
                copy.Values.Remove(serverSet);
            }
            copy.Values["IsRead"] = false;
            copy.Values["InternetMessageHeaders"] = Mime.Headers(copy);
            Store(Mailbox(address).WellKnown[WellKnownFolderName.Inbox], copy);
        }

        internal static T BindItem<T>(ExchangeService service, ItemId id) where T : Item
        {
            StoreFolder folder;
            T item = Stored(id, out folder).CopyFor(service) as T;
            if (item == null)
            {
                throw new ServiceLocalException("The item type returned by the service isn't compatible with the requested item type.");
            }
            return item;
        }

        internal static void LoadItem(Item item, PropertySet propertySet)
        {
            if (item.Id == null)
            {
                throw new ServiceLocalException("This operation can't be performed because this service object doesn't have an Id.");
            }
            StoreFolder folder;
            // In this stub, every stored value comes back whatever the property set names, and
            // only MimeContent depends on the set. Exchange returns just the requested properties.
            item.Values = Stored(item.Id, out folder).CopyFor(item.Service).Values;
            if (propertySet.Contains(ItemSchema.MimeContent))
            {
                item.Values["MimeContent"] = Mime.Content(item);
            }
        }

        internal static void SaveItem(Item item, FolderId parentFolderId, SendInvitationsMode sendInvitationsMode)
        {
            if (item.Id != null)
            {
                throw new ServiceLocalException("This operation can't be performed because this service object already has an ID. To update this service object, use the Update() method instead.");
            }
            WellKnownFolderName defaultFolder = item is Contact ? WellKnownFolderName.Contacts : item is Appointment ? WellKnownFolderName.Calendar
                : item is Task ? WellKnownFolderName.Tasks : WellKnownFolderName.Drafts;
            StoreFolder folder = FindFolder(item.Service, parentFolderId ?? new FolderId(defaultFolder));
            if (item is Appointment && sendInvitationsMode != SendInvitationsMode.SendToNone)
            {
                Invite((Appointment)item);
            }
            Store(folder, item);
        }

        internal static void UpdateItem(Item item, bool sendInvitations)
        {
            StoreFolder folder;
            Item stored = Stored(item.Id, out folder);
            if (item is Appointment && sendInvitations)
            {
                Invite((Appointment)item);
            }
            Stamp(item, folder.Mailbox);
            folder.Items[folder.Items.IndexOf(stored)] = (Item)item.CopyFor(null);
        }

        internal static void DeleteItem(ItemId id, DeleteMode deleteMode)
        {
            StoreFolder folder;
            Item stored = Stored(id, out folder);
            Remove(folder, stored);
            StoreFolder deletedItems = folder.Mailbox.WellKnown[WellKnownFolderName.DeletedItems];
            if (deleteMode == DeleteMode.MoveToDeletedItems && folder != deletedItems)
            {
                stored.Values.Remove("Id");
                Store(deletedItems, stored);
            }
        }

        internal static Item MoveItem(Item item, FolderId destinationFolderId)
        {
            StoreFolder target = FindFolder(item.Service, destinationFolderId);
            StoreFolder folder;
            Item stored = Stored(item.Id, out folder);
            Remove(folder, stored);
            stored.Values.Remove("Id");
            Store(target, stored);
            return (Item)stored.CopyFor(item.Service);
        }

        //Sends the message: it leaves Drafts, a copy goes into the sender's Sent Items and one into the Inbox of each recipient
        internal static void Send(EmailMessage message)
        {
            StoreMailbox sender = Mailbox(message.Service.MailboxAddress);
            if (message.Id != null)
            {
                StoreFolder drafts;
                Item draft = Stored(message.Id, out drafts);
                Remove(drafts, draft);
                message.Values.Remove("Id");
            }
            message.From = message.From ?? new EmailAddress(sender.Address);
            message.Values["DateTimeSent"] = DateTime.Now;
            Store(sender.WellKnown[WellKnownFolderName.SentItems], message);
            foreach (EmailAddress recipient in message.ToRecipients.Concat(message.CcRecipients).Concat(message.BccRecipients))
            {
                Deliver(message, recipient.Address);
            }
        }

        private static IEnumerable<Attendee> Attendees(Appointment meeting)
        {
            return meeting.RequiredAttendees.Concat(meeting.OptionalAttendees).Concat(meeting.Resources).ToList();
        }

        private static List<Item> Meetings(string address, object meetingId)
        {
            return Mailbox(address).WellKnown[WellKnownFolderName.Calendar].Items.Where(i => Equals(i.Values.GetValueOrDefault("ICalUid"), meetingId)).ToList();
        }

        //The organizer's meeting is sent: each attendee gets it in the Calendar and a meeting request in the Inbox
        private static void Invite(Appointment meeting)
        {
            string organizer = meeting.Service.MailboxAddress;
            if (!Attendees(meeting).Any())
            {
                return;
            }
            meeting.Values["Organizer"] = new EmailAddress(organizer);
            meeting.Values["AppointmentState"] = 1;
            meeting.Values.TryAdd("ICalUid", NewId());
            meeting.SetExtendedProperty(ResponseStatus, 1);
            MeetingRequest request = new MeetingRequest(null) { ItemClass = "IPM.Schedule.Meeting.Request", Subject = meeting.Subject, Body = meeting.Body, From = new EmailAddress(organizer) };
            request.Values["ICalUid"] = meeting.Values["ICalUid"];
            foreach (Attendee attendee in meeting.RequiredAttendees)
            {
                request.ToRecipients.Add(attendee.Address);
            }
            foreach (Attendee attendee in meeting.OptionalAttendees)
            {
                request.CcRecipients.Add(attendee.Address);
            }
            foreach (Attendee attendee in Attendees(meeting))
            {
                StoreFolder calendar = Mailbox(attendee.Address).WellKnown[WellKnownFolderName.Calendar];
                Meetings(attendee.Address, meeting.Values["ICalUid"]).ForEach(old => Remove(calendar, old));
                Appointment copy = (Appointment)meeting.CopyFor(null);
                copy.Values.Remove("Id");
                copy.Values["AppointmentState"] = 3;
                copy.SetExtendedProperty(ResponseStatus, 5);
                Store(calendar, copy);
                Deliver(request, attendee.Address);
            }
        }

        //An attendee answers a meeting received from its organizer; a declined meeting leaves the attendee's Calendar
        internal static CalendarActionResults Respond(Appointment meeting, MeetingResponseType response, bool sendResponse)
        {
            StoreFolder calendar;
            Item stored = Stored(meeting.Id, out calendar);
            if ((meeting.AppointmentState & 2) == 0)
            {
                throw new ServiceResponseException("Only a meeting received from its organizer can be answered.");
            }
            if (sendResponse)
            {
                string answer = response == MeetingResponseType.Accept ? "Pos" : response == MeetingResponseType.Tentative ? "Tent" : "Neg";
                string prefix = response == MeetingResponseType.Accept ? "Accepted: " : response == MeetingResponseType.Tentative ? "Tentative: " : "Declined: ";
                MeetingResponse reply = new MeetingResponse(null) { ItemClass = "IPM.Schedule.Meeting.Resp." + answer, Subject = prefix + meeting.Subject, From = new EmailAddress(calendar.Mailbox.Address) };
                reply.ToRecipients.Add(meeting.Organizer.Address);
                reply.Values["ICalUid"] = meeting.Values.GetValueOrDefault("ICalUid");
                Deliver(reply, meeting.Organizer.Address);
            }
            if (response == MeetingResponseType.Decline)
            {
                Remove(calendar, stored);
            }
            else
            {
                meeting.SetExtendedProperty(ResponseStatus, response == MeetingResponseType.Accept ? 3 : 2);
                UpdateItem(meeting, false);
            }
            return new CalendarActionResults();
        }

        //The organizer cancels the meeting: the attendees are told and their copies marked canceled, and it leaves the organizer's Calendar
        internal static CalendarActionResults CancelMeeting(Appointment meeting)
        {
            StoreFolder calendar;
            Item stored = Stored(meeting.Id, out calendar);
            if ((meeting.AppointmentState & 2) != 0)
            {
                throw new ServiceResponseException("Only the organizer can cancel a meeting.");
            }
            MeetingResponse cancellation = new MeetingResponse(null) { ItemClass = "IPM.Schedule.Meeting.Canceled", Subject = "Canceled: " + meeting.Subject, From = new EmailAddress(calendar.Mailbox.Address) };
            cancellation.Values["ICalUid"] = meeting.Values.GetValueOrDefault("ICalUid");
            foreach (Attendee attendee in Attendees(meeting))
            {
                Meetings(attendee.Address, cancellation.Values["ICalUid"]).ForEach(copy => copy.Values["AppointmentState"] = 7);
                Deliver(cancellation, attendee.Address);
            }
            Remove(calendar, stored);
            return new CalendarActionResults();
        }

        //The contacts of the caller's Contacts folder whose names or e-mail addresses begin with the text
        internal static NameResolutionCollection ResolveName(ExchangeService service, string nameToResolve)
        {
            StoreFolder contacts = Mailbox(service.MailboxAddress).WellKnown[WellKnownFolderName.Contacts];
            return new NameResolutionCollection(contacts.Items.OfType<Contact>()
                .Where(c => new[] { c.DisplayName, c.GivenName, c.Surname }.Concat(c.EmailAddresses.Values.Select(e => e.Address))
                    .Any(name => name != null && name.StartsWith(nameToResolve, StringComparison.OrdinalIgnoreCase)))
                .Select(c => new NameResolution((Contact)c.CopyFor(service))));
        }

        internal static Attachment FindAttachment(string attachmentId)
        {
            return folders.Values.SelectMany(f => f.Items).SelectMany(i => i.Attachments).FirstOrDefault(a => attachmentId != null && a.Id == attachmentId);
        }
    }
}
