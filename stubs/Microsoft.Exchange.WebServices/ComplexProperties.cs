// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices), which the package registry does not serve:
// the values that items and folders hold (addresses, bodies, collections, dictionaries, attachments, ids, permissions).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    //A value the server copies when it stores or hands out an object, so that no two objects share it
    internal interface IServerCopy
    {
        object Copy();
    }

    internal static class ServerCopy
    {
        internal static object Of(object value)
        {
            IServerCopy copyable = value as IServerCopy;
            return copyable == null ? value : copyable.Copy();
        }
    }

    public class ComplexPropertyCollection<T> : IEnumerable<T>, IServerCopy
    {
        internal List<T> Items = new List<T>();

        public int Count
        {
            get { return Items.Count; }
        }

        public T this[int index]
        {
            get { return Items[index]; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object IServerCopy.Copy()
        {
            ComplexPropertyCollection<T> copy = (ComplexPropertyCollection<T>)MemberwiseClone();
            copy.Items = Items.Select(item => (T)ServerCopy.Of(item)).ToList();
            return copy;
        }
    }

    public class EmailAddress : IServerCopy
    {
        public EmailAddress()
        {
        }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Name { get; set; }
        public string Address { get; set; }

        public static implicit operator EmailAddress(string smtpAddress)
        {
            return new EmailAddress(smtpAddress);
        }

        object IServerCopy.Copy()
        {
            return MemberwiseClone();
        }
    }

    public class Attendee : EmailAddress
    {
        public Attendee(string smtpAddress) : base(smtpAddress)
        {
        }
    }

    public sealed class Mailbox
    {
        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        /// <summary>
        /// Address is internal and read-only in this stub, while the library's Mailbox exposes a
        /// public Address that callers can read and set.
        /// </summary>
        internal string Address { get; private set; }
    }

    public sealed class EmailAddressCollection : ComplexPropertyCollection<EmailAddress>
    {
        public void Add(EmailAddress emailAddress)
        {
            Items.Add(emailAddress);
        }

        public EmailAddress Add(string smtpAddress)
        {
            EmailAddress emailAddress = new EmailAddress(smtpAddress);
            Items.Add(emailAddress);
            return emailAddress;
        }

        public bool Contains(EmailAddress emailAddress)
        {
            return Items.Contains(emailAddress);
        }
    }

    public sealed class AttendeeCollection : ComplexPropertyCollection<Attendee>
    {
        public void Add(Attendee attendee)
        {
            Items.Add(attendee);
        }
    }

    public sealed class StringList : ComplexPropertyCollection<string>
    {
        public void Add(string value)
        {
            Items.Add(value);
        }

        public bool Contains(string value)
        {
            return Items.Contains(value);
        }
    }

    public sealed class InternetMessageHeader
    {
        internal InternetMessageHeader(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public sealed class InternetMessageHeaderCollection : ComplexPropertyCollection<InternetMessageHeader>
    {
    }

    public sealed class MessageBody : IServerCopy
    {
        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; set; }
        public string Text { get; set; }

        public static implicit operator MessageBody(string textBody)
        {
            return new MessageBody(BodyType.HTML, textBody);
        }

        object IServerCopy.Copy()
        {
            return MemberwiseClone();
        }
    }

    public sealed class Flag : IServerCopy
    {
        public ItemFlagStatus FlagStatus { get; set; }
        public DateTime CompleteDate { get; set; }

        object IServerCopy.Copy()
        {
            return MemberwiseClone();
        }
    }

    public sealed class VotingInformation
    {
        public string VotingResponse { get; internal set; }
    }

    /// <summary>
    /// ArchiveTag and PolicyTag are empty in this stub, while the library's tags carry a retention
    /// id and an explicit flag.
    /// </summary>
    public sealed class ArchiveTag
    {
    }

    public sealed class PolicyTag
    {
    }

    public sealed class MimeContent
    {
        internal MimeContent(byte[] content)
        {
            Content = content;
        }

        public byte[] Content { get; private set; }
    }

    public sealed class PhysicalAddressEntry : IServerCopy
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string CountryOrRegion { get; set; }
        public string PostalCode { get; set; }

        object IServerCopy.Copy()
        {
            return MemberwiseClone();
        }
    }

    //An indexed property: reading a missing key gives null, setting null removes the entry
    public class DictionaryProperty<TKey, TEntry> : IServerCopy
    {
        private Dictionary<TKey, TEntry> entries = new Dictionary<TKey, TEntry>();

        public bool Contains(TKey key)
        {
            return entries.ContainsKey(key);
        }

        internal IEnumerable<TEntry> Values
        {
            get { return entries.Values; }
        }

        public TEntry this[TKey key]
        {
            //A key the item has no entry for throws, as the service's dictionaries do: callers ask Contains first
            get { return entries[key]; }
            set
            {
                if (value == null)
                {
                    entries.Remove(key);
                }
                else
                {
                    entries[key] = value;
                }
            }
        }

        object IServerCopy.Copy()
        {
            DictionaryProperty<TKey, TEntry> copy = (DictionaryProperty<TKey, TEntry>)MemberwiseClone();
            copy.entries = entries.ToDictionary(e => e.Key, e => (TEntry)ServerCopy.Of(e.Value));
            return copy;
        }
    }

    public sealed class PhysicalAddressDictionary : DictionaryProperty<PhysicalAddressKey, PhysicalAddressEntry>
    {
    }

    public sealed class PhoneNumberDictionary : DictionaryProperty<PhoneNumberKey, string>
    {
    }

    public sealed class EmailAddressDictionary : DictionaryProperty<EmailAddressKey, EmailAddress>
    {
    }

    public sealed class ImAddressDictionary : DictionaryProperty<ImAddressKey, string>
    {
    }

    public abstract class Attachment : IServerCopy
    {
        internal string Id { get; set; }
        public string Name { get; set; }
        public string ContentId { get; set; }
        public int Size { get; internal set; }

        object IServerCopy.Copy()
        {
            return MemberwiseClone();
        }
    }

    public sealed class FileAttachment : Attachment
    {
        public byte[] Content { get; internal set; }
        internal bool IsContactPhoto { get; set; }

        //Reads the attachment's content from the server's copy of its item
        public void Load()
        {
            FileAttachment stored = ExchangeServer.FindAttachment(Id) as FileAttachment;
            if (stored == null)
            {
                throw new ServiceLocalException("The attachment has not been saved on the server.");
            }
            Content = (byte[])stored.Content.Clone();
            Size = stored.Size;
        }
    }

    public sealed class ItemAttachment : Attachment
    {
        public Item Item { get; internal set; }

        //Loads the attached item with the given properties; MimeContent is rendered from the item
        public void Load(params PropertyDefinitionBase[] additionalProperties)
        {
            if (Item == null)
            {
                throw new ServiceLocalException("The attachment holds no item.");
            }
            if (additionalProperties.Contains(ItemSchema.MimeContent))
            {
                Item.Values["MimeContent"] = Mime.Content(Item);
            }
        }
    }

    public sealed class AttachmentCollection : ComplexPropertyCollection<Attachment>
    {
        public FileAttachment AddFileAttachment(string fileName)
        {
            return AddFileAttachment(Path.GetFileName(fileName), fileName);
        }

        public FileAttachment AddFileAttachment(string name, string fileName)
        {
            byte[] content = File.ReadAllBytes(fileName);
            // The file is read right away in this stub, so a missing or locked file throws here.
            // The library's FileAttachment keeps only the file name and reads the file when the
            // item is saved, so the same error surfaces at Save there.
            FileAttachment attachment = new FileAttachment { Name = name, Content = content, Size = content.Length };
            Items.Add(attachment);
            return attachment;
        }
    }

    public abstract class ServiceId
    {
        internal ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; private set; }
    }

    public sealed class ItemId : ServiceId
    {
        public ItemId(string uniqueId) : base(uniqueId)
        {
        }
    }

    //A folder by its id, or a well-known folder of the service's own mailbox or of another one
    public sealed class FolderId : ServiceId
    {
        internal FolderId(string uniqueId) : base(uniqueId)
        {
        }

        public FolderId(WellKnownFolderName folderName) : base(null)
        {
            FolderName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) : this(folderName)
        {
            Mailbox = mailbox;
        }

        internal WellKnownFolderName? FolderName { get; private set; }
        internal Mailbox Mailbox { get; private set; }

        public static implicit operator FolderId(WellKnownFolderName folderName)
        {
            return new FolderId(folderName);
        }
    }

    public sealed class ImpersonatedUserId
    {
        public ImpersonatedUserId(ConnectingIdType idType, string id)
        {
            // In this stub, idType is dropped. The library's ImpersonatedUserId keeps it as IdType
            // and sends it with each impersonated request.
            Id = id;
        }

        internal string Id { get; private set; }
    }

    public sealed class UserId
    {
        public UserId(string primarySmtpAddress)
        {
            PrimarySmtpAddress = primarySmtpAddress;
            // In this stub, DisplayName copies the address. The library's constructor sets only
            // PrimarySmtpAddress and leaves DisplayName null until the server supplies one.
            DisplayName = primarySmtpAddress;
        }

        internal UserId(StandardUser standardUser)
        {
            StandardUser = standardUser;
            DisplayName = standardUser.ToString();
        }

        public StandardUser? StandardUser { get; private set; }
        public string PrimarySmtpAddress { get; private set; }
        public string DisplayName { get; private set; }
    }

    public sealed class FolderPermission : IServerCopy
    {
        public UserId UserId { get; set; }
        public bool CanCreateItems { get; set; }
        public bool CanCreateSubFolders { get; set; }
        public PermissionScope EditItems { get; set; }
        public PermissionScope DeleteItems { get; set; }
        public FolderPermissionReadAccess? ReadItems { get; set; }

        object IServerCopy.Copy()
        {
            return MemberwiseClone();
        }
    }

    public sealed class FolderPermissionCollection : ComplexPropertyCollection<FolderPermission>
    {
    }
}
