// Stand-in for the Exchange server behind EWS: the MIME rendering of an item (RFC 822), handed to MimeKit.
using System;
using System.IO;
using System.Linq;
using MimeKit;

namespace Microsoft.Exchange.WebServices.Data
{
    internal static class Mime
    {
        private static MimeMessage Message(Item item)
        {
            MimeMessage message = new MimeMessage();
            EmailMessage mail = item as EmailMessage;
            if (mail != null)
            {
                if (mail.From != null)
                {
                    message.From.Add(Address(mail.From));
                }
                message.To.AddRange(mail.ToRecipients.Select(Address));
                message.Cc.AddRange(mail.CcRecipients.Select(Address));
            }
            message.Subject = item.Subject ?? "";
            DateTime date = item.DateTimeSent != default(DateTime) ? item.DateTimeSent : item.DateTimeCreated;
            if (date != default(DateTime))
            {
                message.Date = date;
            }
            BodyBuilder builder = new BodyBuilder();
            if (item.Body != null && item.Body.BodyType == BodyType.HTML)
            {
                builder.HtmlBody = item.Body.Text;
            }
            else
            {
                builder.TextBody = item.Body == null ? "" : item.Body.Text;
            }
            // Only file attachments are rendered here; the MIME content that Exchange returns also
            // carries attached items.
            foreach (FileAttachment attachment in item.Attachments.OfType<FileAttachment>())
            {
                builder.Attachments.Add(attachment.Name, attachment.Content).ContentId = attachment.ContentId;
            }
            message.Body = builder.ToMessageBody();
            return message;
        }

        private static MailboxAddress Address(EmailAddress address)
        {
            return new MailboxAddress(address.Name ?? "", address.Address);
        }

        internal static MimeContent Content(Item item)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Message(item).WriteTo(stream);
                return new MimeContent(stream.ToArray());
            }
        }

        /// <summary>
        /// These headers come from this rendering, not from the transport headers that Exchange
        /// keeps for a received message.
        /// </summary>
        internal static InternetMessageHeaderCollection Headers(Item item)
        {
            InternetMessageHeaderCollection headers = new InternetMessageHeaderCollection();
            foreach (Header header in Message(item).Headers)
            {
                headers.Items.Add(new InternetMessageHeader(header.Field, header.Value));
            }
            return headers;
        }
    }
}
