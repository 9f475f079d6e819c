// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which the package registry does not serve:
// items and folders. Each keeps its properties by name; the server (ExchangeServer) keeps its own copies of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Microsoft.Exchange.WebServices.Data
{
    public abstract class ServiceObject
    {
        internal ExchangeService Service;
        internal Dictionary<string, object> Values = new Dictionary<string, object>();

        internal ServiceObject(ExchangeService service)
        {
            Service = service;
        }

        internal T Get<T>([CallerMemberName] string name = null)
        {
            return Get(default(T), name);
        }

        /// <summary>
        /// A property with no stored value, or with a value of another type, yields the type's
        /// default or the given absent value here, while the EWS class throws
        /// ServiceObjectPropertyException when a property it has not loaded is read.
        /// </summary>
        internal T Get<T>(T absent, [CallerMemberName] string name = null)
        {
            object value;
            return Values.TryGetValue(name, out value) && value is T ? (T)value : absent;
        }

        internal void Set(object value, [CallerMemberName] string name = null)
        {
            Values[name] = value;
        }

        internal T Child<T>([CallerMemberName] string name = null) where T : new()
        {
            object value;
            if (!Values.TryGetValue(name, out value) || !(value is T))
            {
                Values[name] = value = new T();
            }
            return (T)value;
        }

        //A copy of the same class holding copies of all values, bound to the given service
        internal ServiceObject CopyFor(ExchangeService service)
        {
            ServiceObject copy = (ServiceObject)MemberwiseClone();
            copy.Service = service;
            copy.Values = Values.ToDictionary(v => v.Key, v => ServerCopy.Of(v.Value));
            return copy;
        }
    }

    public class Item : ServiceObject
    {
        internal Item(ExchangeService service) : base(service)
        {
        }

        public ItemId Id { get { return Get<ItemId>(); } }
        public string ItemClass { get { return Get<string>(); } set { Set(value); } }
        public string Subject { get { return Get<string>(); } set { Set(value); } }
        public MessageBody Body { get { return Get<MessageBody>(); } set { Set(value); } }
        public StringList Categories { get { return Child<StringList>(); } set { Set(value); } }
        public Importance Importance { get { return Get(Importance.Normal); } set { Set(value); } }
        public Sensitivity Sensitivity { get { return Get<Sensitivity>(); } set { Set(value); } }
        public Flag Flag { get { return Get<Flag>(); } set { Set(value); } }
        public string Culture { get { return Get<string>(); } set { Set(value); } }
        public ArchiveTag ArchiveTag { get { return Get<ArchiveTag>(); } set { Set(value); } }
        public PolicyTag PolicyTag { get { return Get<PolicyTag>(); } set { Set(value); } }
        public bool IsAssociated { get { return Get<bool>(); } set { Set(value); } }
        public bool IsReminderSet { get { return Get<bool>(); } set { Set(value); } }
        public DateTime ReminderDueBy { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime DateTimeCreated { get { return Get<DateTime>(); } }
        public DateTime LastModifiedTime { get { return Get<DateTime>(); } }
        public DateTime DateTimeSent { get { return Get<DateTime>(); } }
        public DateTime? RetentionDate { get { return Get<DateTime?>(); } }
        public int Size { get { return Get<int>(); } }
        public bool HasAttachments { get { return Get<bool>(); } }
        public AttachmentCollection Attachments { get { return Child<AttachmentCollection>(); } }
        public ExtendedPropertyCollection ExtendedProperties { get { return Child<ExtendedPropertyCollection>(); } }
        public InternetMessageHeaderCollection InternetMessageHeaders { get { return Child<InternetMessageHeaderCollection>(); } }
        public MimeContent MimeContent { get { return Get<MimeContent>(); } }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            ExtendedProperties.Set(extendedPropertyDefinition, value);
        }

        public bool TryGetProperty<T>(PropertyDefinition propertyDefinition, out T propertyValue)
        {
            object value = propertyDefinition.ValueOf(this);
            propertyValue = value is T ? (T)value : default(T);
            return value is T;
        }

        public static Item Bind(ExchangeService service, ItemId id)
        {
            return ExchangeServer.BindItem<Item>(service, id);
        }

        public void Load()
        {
            Load(new PropertySet(BasePropertySet.FirstClassProperties));
        }

        public void Load(PropertySet propertySet)
        {
            ExchangeServer.LoadItem(this, propertySet);
        }

        public void Save()
        {
            ExchangeServer.SaveItem(this, null, SendInvitationsMode.SendToAllAndSaveCopy);
        }

        public void Save(FolderId parentFolderId)
        {
            ExchangeServer.SaveItem(this, parentFolderId, SendInvitationsMode.SendToAllAndSaveCopy);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            // The conflict resolution mode is ignored here, while the EWS class sends it to the
            // server with the update.
            ExchangeServer.UpdateItem(this, false);
        }

        public void Delete(DeleteMode deleteMode)
        {
            ExchangeServer.DeleteItem(Id, deleteMode);
        }

        public Item Move(FolderId destinationFolderId)
        {
            return ExchangeServer.MoveItem(this, destinationFolderId);
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service)
        {
        }

        public EmailAddress From { get { return Get<EmailAddress>(); } set { Set(value); } }
        public EmailAddress Sender { get { return Get<EmailAddress>(); } set { Set(value); } }
        public EmailAddressCollection ToRecipients { get { return Child<EmailAddressCollection>(); } }
        public EmailAddressCollection CcRecipients { get { return Child<EmailAddressCollection>(); } }
        public EmailAddressCollection BccRecipients { get { return Child<EmailAddressCollection>(); } }
        public bool IsRead { get { return Get<bool>(); } set { Set(value); } }
        public bool IsDeliveryReceiptRequested { get { return Get<bool>(); } set { Set(value); } }
        public bool IsReadReceiptRequested { get { return Get<bool>(); } set { Set(value); } }
        public string References { get { return Get<string>(); } set { Set(value); } }
        public byte[] ConversationIndex { get { return Get<byte[]>(); } }
        public string ConversationTopic { get { return Get<string>(); } }
        public VotingInformation VotingInformation { get { return Get<VotingInformation>(); } }

        public static new EmailMessage Bind(ExchangeService service, ItemId id)
        {
            return ExchangeServer.BindItem<EmailMessage>(service, id);
        }

        public void SendAndSaveCopy()
        {
            ExchangeServer.Send(this);
        }
    }

    public class MeetingRequest : EmailMessage
    {
        internal MeetingRequest(ExchangeService service) : base(service)
        {
        }
    }

    public class MeetingResponse : EmailMessage
    {
        internal MeetingResponse(ExchangeService service) : base(service)
        {
        }
    }

    //A distribution list kept in a Contacts folder
    public class ContactGroup : Item
    {
        public ContactGroup(ExchangeService service) : base(service)
        {
        }
    }

    public class Contact : Item
    {
        public Contact(ExchangeService service) : base(service)
        {
        }

        public string DisplayName { get { return Get<string>(); } set { Set(value); } }
        public string FileAs { get { return Get<string>(); } set { Set(value); } }
        public string GivenName { get { return Get<string>(); } set { Set(value); } }
        public string MiddleName { get { return Get<string>(); } set { Set(value); } }
        public string Surname { get { return Get<string>(); } set { Set(value); } }
        public string NickName { get { return Get<string>(); } set { Set(value); } }
        public string CompanyName { get { return Get<string>(); } set { Set(value); } }
        public string Department { get { return Get<string>(); } set { Set(value); } }
        public string JobTitle { get { return Get<string>(); } set { Set(value); } }
        public string OfficeLocation { get { return Get<string>(); } set { Set(value); } }
        public string Manager { get { return Get<string>(); } set { Set(value); } }
        public string AssistantName { get { return Get<string>(); } set { Set(value); } }
        public string Profession { get { return Get<string>(); } set { Set(value); } }
        public string SpouseName { get { return Get<string>(); } set { Set(value); } }
        public string BusinessHomePage { get { return Get<string>(); } set { Set(value); } }
        public string Mileage { get { return Get<string>(); } set { Set(value); } }
        public DateTime? Birthday { get { return Get<DateTime?>(); } set { Set(value); } }
        public DateTime? WeddingAnniversary { get { return Get<DateTime?>(); } set { Set(value); } }
        public PhysicalAddressIndex? PostalAddressIndex { get { return Get<PhysicalAddressIndex?>(); } set { Set(value); } }
        public StringList Children { get { return Child<StringList>(); } set { Set(value); } }
        public PhysicalAddressDictionary PhysicalAddresses { get { return Child<PhysicalAddressDictionary>(); } }
        public PhoneNumberDictionary PhoneNumbers { get { return Child<PhoneNumberDictionary>(); } }
        public EmailAddressDictionary EmailAddresses { get { return Child<EmailAddressDictionary>(); } }
        public ImAddressDictionary ImAddresses { get { return Child<ImAddressDictionary>(); } }
        public bool HasPicture { get { return Get<bool>(); } }

        public static new Contact Bind(ExchangeService service, ItemId id)
        {
            return ExchangeServer.BindItem<Contact>(service, id);
        }

        public void SetContactPicture(byte[] content)
        {
            Attachments.Items.RemoveAll(a => a is FileAttachment && ((FileAttachment)a).IsContactPhoto);
            Attachments.Items.Add(new FileAttachment { Name = "ContactPicture.jpg", Content = content, Size = content.Length, IsContactPhoto = true });
        }

        public FileAttachment GetContactPictureAttachment()
        {
            FileAttachment picture = Attachments.OfType<FileAttachment>().FirstOrDefault(a => a.IsContactPhoto);
            if (picture == null)
            {
                throw new ServiceLocalException("The contact doesn't have a contact picture.");
            }
            return picture;
        }
    }

    public class Appointment : Item
    {
        public Appointment(ExchangeService service) : base(service)
        {
        }

        public DateTime Start { get { return Get<DateTime>(); } set { Set(value); } }
        public DateTime End { get { return Get<DateTime>(); } set { Set(value); } }
        public TimeSpan Duration { get { return End - Start; } }
        public bool IsAllDayEvent { get { return Get<bool>(); } set { Set(value); } }
        public bool IsRecurring { get { return Get<bool>(); } }
        public string Location { get { return Get<string>(); } set { Set(value); } }
        public string NetShowUrl { get { return Get<string>(); } set { Set(value); } }
        public LegacyFreeBusyStatus LegacyFreeBusyStatus { get { return Get(LegacyFreeBusyStatus.Busy); } set { Set(value); } }
        public int ReminderMinutesBeforeStart { get { return Get(15); } set { Set(value); } }
        public bool IsResponseRequested { get { return Get(true); } set { Set(value); } }
        public int AppointmentState { get { return Get<int>(); } }
        public EmailAddress Organizer { get { return Get<EmailAddress>(); } }
        public AttendeeCollection RequiredAttendees { get { return Child<AttendeeCollection>(); } }
        public AttendeeCollection OptionalAttendees { get { return Child<AttendeeCollection>(); } }
        public AttendeeCollection Resources { get { return Child<AttendeeCollection>(); } }

        public static new Appointment Bind(ExchangeService service, ItemId id)
        {
            return ExchangeServer.BindItem<Appointment>(service, id);
        }

        public void Save(SendInvitationsMode sendInvitationsMode)
        {
            ExchangeServer.SaveItem(this, null, sendInvitationsMode);
        }

        public void Update(ConflictResolutionMode conflictResolutionMode, SendInvitationsOrCancellationsMode sendInvitationsOrCancellationsMode)
        {
            // Here the invitations mode only decides between sending and not sending, and the
            // conflict resolution mode is ignored, while the EWS class passes both on and tells
            // apart sending to all, sending only to changed attendees and saving a copy.
            ExchangeServer.UpdateItem(this, sendInvitationsOrCancellationsMode != SendInvitationsOrCancellationsMode.SendToNone);
        }

        public CalendarActionResults Accept(bool sendResponse)
        {
            return ExchangeServer.Respond(this, MeetingResponseType.Accept, sendResponse);
        }

        public CalendarActionResults AcceptTentatively(bool sendResponse)
        {
            return ExchangeServer.Respond(this, MeetingResponseType.Tentative, sendResponse);
        }

        public CalendarActionResults Decline(bool sendResponse)
        {
            return ExchangeServer.Respond(this, MeetingResponseType.Decline, sendResponse);
        }

        public CalendarActionResults CancelMeeting()
        {
            return ExchangeServer.CancelMeeting(this);
        }
    }

    /// <summary>
    /// This stub has no members, while the EWS class exposes the appointment, meeting request,
    /// meeting response and meeting cancellation that a calendar action produced.
    /// </summary>
    public sealed class CalendarActionResults
    {
        internal CalendarActionResults()
        {
        }
    }

    public class Task : Item
    {
        public Task(ExchangeService service) : base(service)
        {
        }

        public double PercentComplete { get { return Get<double>(); } set { Set(value); } }
        public int? ActualWork { get { return Get<int?>(); } set { Set(value); } }
        public int? TotalWork { get { return Get<int?>(); } set { Set(value); } }
        public StringList Companies { get { return Child<StringList>(); } set { Set(value); } }
        public StringList Contacts { get { return Child<StringList>(); } set { Set(value); } }
        public TaskStatus Status { get { return Get<TaskStatus>(); } set { Set(value); } }
        public bool IsComplete { get { return Status == TaskStatus.Completed; } }
        public DateTime? StartDate { get { return Get<DateTime?>(); } set { Set(value); } }
        public DateTime? DueDate { get { return Get<DateTime?>(); } set { Set(value); } }
        public DateTime? CompleteDate { get { return Get<DateTime?>(); } set { Set(value); } }
        public string Mileage { get { return Get<string>(); } set { Set(value); } }
        public string Owner { get { return Get<string>(); } }

        public static new Task Bind(ExchangeService service, ItemId id)
        {
            return ExchangeServer.BindItem<Task>(service, id);
        }
    }

    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service) : base(service)
        {
        }

        public FolderId Id { get { return Get<FolderId>(); } }
        public FolderId ParentFolderId { get { return Get<FolderId>(); } }
        public string DisplayName { get { return Get<string>(); } set { Set(value); } }
        public string FolderClass { get { return Get<string>(); } set { Set(value); } }
        public int TotalCount { get { return Get<int>(); } }
        public FolderPermissionCollection Permissions { get { return Child<FolderPermissionCollection>(); } }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return ExchangeServer.BindFolder(service, id);
        }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            // The property set is ignored here, so the folder comes back as it does from the
            // two-argument Bind, while the EWS class loads only the properties that the set names.
            return ExchangeServer.BindFolder(service, id);
        }

        public void Load()
        {
            Values = ExchangeServer.BindFolder(Service, Id).Values;
        }

        public void Save(FolderId parentFolderId)
        {
            ExchangeServer.SaveFolder(this, parentFolderId);
        }

        public void Empty(DeleteMode deleteMode, bool deleteSubFolders)
        {
            ExchangeServer.EmptyFolder(Service, Id, deleteMode, deleteSubFolders);
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            return Service.FindFolders(Id, view);
        }

        public FindItemsResults<Item> FindItems(ItemView view)
        {
            return Service.FindItems(Id, view);
        }

        public FindItemsResults<Item> FindItems(SearchFilter searchFilter, ItemView view)
        {
            return Service.FindItems(Id, searchFilter, view);
        }
    }
}
