// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which the package registry does not serve:
// the enumerations and exceptions that LandaLio uses.
using System;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2010, Exchange2013, Exchange2013_SP1 }

    [Flags]
    public enum TraceFlags : long { None = 0, All = long.MaxValue }

    public enum ConnectingIdType { SmtpAddress }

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

    public enum DeleteMode { HardDelete, MoveToDeletedItems }

    public enum ConflictResolutionMode { AlwaysOverwrite }

    public enum SendInvitationsMode { SendToNone, SendToAllAndSaveCopy }

    public enum SendInvitationsOrCancellationsMode { SendToNone, SendToAllAndSaveCopy }

    public enum SendCancellationsMode { SendToNone }

    public enum AffectedTaskOccurrence { AllOccurrences }

    public enum MeetingResponseType { Unknown, Tentative, Accept, Decline }

    public enum LegacyFreeBusyStatus { Free, Tentative, Busy, OOF, NoData }

    public enum TaskStatus { NotStarted, InProgress, Completed, WaitingOnOthers, Deferred }

    public enum FolderTraversal { Shallow, Deep }

    public enum StandardUser { Default, Anonymous }

    public enum PermissionScope { None, All }

    public enum FolderPermissionReadAccess { None, FullDetails }

    public enum ResolveNameSearchLocation { ContactsOnly }

    public enum ServiceResult { Success, Error }

    //Why the server refused a request: the stand-in names only the missing item apart
    public enum ServiceError { ErrorInvalidRequest, ErrorItemNotFound }

    public enum PhysicalAddressKey { Business, Home, Other }

    public enum PhysicalAddressIndex { None, BusinessAddress, HomeAddress, OtherAddress }

    public enum EmailAddressKey { EmailAddress1, EmailAddress2, EmailAddress3 }

    public enum ImAddressKey { ImAddress1 }

    public enum PhoneNumberKey
    {
        AssistantPhone, BusinessFax, BusinessPhone, BusinessPhone2, Callback, CarPhone, CompanyMainPhone, HomeFax, HomePhone,
        HomePhone2, MobilePhone, OtherFax, OtherTelephone, Pager, PrimaryPhone, RadioPhone, Telex, TtyTddPhone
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
        /// <summary>
        /// A refusal given no code reports ErrorInvalidRequest in this stub, where the server sends
        /// its own code for each refusal.
        /// </summary>
        public ServiceResponseException(string message, ServiceError errorCode = ServiceError.ErrorInvalidRequest) : base(message) { ErrorCode = errorCode; }

        public ServiceError ErrorCode { get; private set; }
    }
}
