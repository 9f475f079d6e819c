// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which the package registry does not serve:
// the enumerations and exceptions that LandaLio uses.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1 }

    [Flags]
    public enum TraceFlags : long { None = 0, EwsRequest = 1, EwsResponse = 2, AutodiscoverRequest = 4, AutodiscoverResponse = 8, All = long.MaxValue }

    public enum ConnectingIdType { PrincipalName, SID, SmtpAddress }

    public enum WellKnownFolderName
    {
        Root, MsgFolderRoot, Inbox, Outbox, SentItems, DeletedItems, Drafts, Calendar, Contacts, Tasks, Notes, Journal,
        JunkEmail, SyncIssues, Conflicts, LocalFailures, ServerFailures, PublicFoldersRoot
    }

    public enum BasePropertySet { IdOnly, FirstClassProperties }

    public enum BodyType { HTML, Text }

    public enum Importance { Low, Normal, High }

    public enum Sensitivity { Normal, Personal, Private, Confidential }

    public enum ItemFlagStatus { NotFlagged, Flagged, Complete }

    public enum MapiPropertyType { String, Integer, Long, Short, Boolean, Double, Currency, SystemTime }

    public enum DefaultExtendedPropertySet { Meeting, Appointment, Common, PublicStrings, Address, InternetHeaders, CalendarAssistant, UnifiedMessaging, Task }

    public enum DeleteMode { HardDelete, SoftDelete, MoveToDeletedItems }

    public enum ConflictResolutionMode { NeverOverwrite, AutoResolve, AlwaysOverwrite }

    public enum SendInvitationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }

    public enum SendInvitationsOrCancellationsMode { SendToNone, SendOnlyToAll, SendOnlyToChanged, SendToAllAndSaveCopy, SendToChangedAndSaveCopy }

    public enum SendCancellationsMode { SendToNone, SendOnlyToAll, SendToAllAndSaveCopy }

    public enum AffectedTaskOccurrence { AllOccurrences, SpecifiedOccurrenceOnly }

    public enum MeetingResponseType { Unknown, Organizer, Tentative, Accept, Decline, NoResponseReceived }

    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, WorkingElsewhere, NoData }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum FolderTraversal { Shallow, Deep }

    public enum StandardUser { Default, Anonymous }

    public enum PermissionScope { None, Owned, All }

    public enum FolderPermissionReadAccess { None, TimeOnly, TimeAndSubjectAndLocation, FullDetails }

    public enum ResolveNameSearchLocation { DirectoryOnly, DirectoryThenContacts, ContactsOnly, ContactsThenDirectory }

    public enum ServiceResult { Success, Warning, Error }

    public enum PhysicalAddressKey { Business, Home, Other }

    public enum PhysicalAddressIndex { None, BusinessAddress, HomeAddress, OtherAddress }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum ImAddressKey { ImAddress1, ImAddress2, ImAddress3 }

    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone,
        HomePhone2, Isdn, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
    }

    //Thrown by the client side: a call that cannot be made on the object as it is
    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
    }

    //Thrown when a property is read that the object does not hold
    public class PropertyException : ServiceLocalException
    {
        public PropertyException(string message) : base(message) { }
    }

    //Thrown when autodiscover cannot find the EWS address of a mailbox
    public class AutodiscoverLocalException : ServiceLocalException
    {
        public AutodiscoverLocalException(string message) : base(message) { }
    }

    //Thrown when the server refuses a request
    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message) { }
    }
}
