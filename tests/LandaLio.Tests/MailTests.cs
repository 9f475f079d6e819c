/*
 * Tests sending mail, attachment handling, .eml export and contact pictures against an Exchange
 * server reached through ExchangeDirect. Each test makes addresses with ConnectTests.NewAddress
 * and connects with ConnectTests.Connect. It then acts, and opens a new connection, often for
 * another mailbox, to check what the server kept. Mail is read by opening a folder path and moving
 * with GetFirstRecord and GetNextRecord until "End", reading named fields of the current record.
 * Failures show as false, "!!ERROR!!", -1 or null, with the code or message read back from
 * GetLastError.
 */
using System;
using System.IO;
using System.Linq;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using MimeKit;
using Xunit;

namespace LandaLio.Tests
{
    //Jobs 13 to 16: sending mail, attachments, .eml export and contact pictures
    public class MailTests
    {
        /// <summary>
        /// Writes the content to a new file in the temp directory and returns its path. The 32 hex
        /// digits of an "N" formatted Guid go before the name, so each call gets its own file while
        /// keeping the name's extension: "agenda.txt" becomes "&lt;hex&gt;-agenda.txt".
        /// </summary>
        private static string TempFile(string name, string content)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + name);
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void SendMailDeliversToEveryRecipientAndKeepsACopy()
        {
            string sender = ConnectTests.NewAddress("jane");
            string to1 = ConnectTests.NewAddress("bob");
            string to2 = ConnectTests.NewAddress("carol");
            string cc = ConnectTests.NewAddress("dave");
            string attachment = TempFile("agenda.txt", "1. Budget\n2. Staffing\n");
            ExchangeDirect exchange = ConnectTests.Connect(sender);
            // Both To addresses go in one string separated by a semicolon. The HTML body must
            // arrive with Body Format HTML and the temp file as the single attachment.
            // GetLastError is the assertion message, so a failed send shows its cause.
            Assert.True(exchange.SendMail(to1 + ";" + to2, cc, "", "Team meeting", "<p>See the agenda</p>", attachment, true), exchange.GetLastError());

            // Each recipient, To and CC alike, must have exactly one inbox record: GetNextRecord
            // returning "End" after the first shows no duplicate arrived.
            foreach (string recipient in new[] { to1, to2, cc })
            {
                ExchangeDirect inbox = ConnectTests.Connect(recipient);
                inbox.OpenFolder("/Inbox");
                Assert.NotEqual("End", inbox.GetFirstRecord());
                Assert.Equal("Team meeting", inbox.GetField("Subject"));
                Assert.Equal(sender, inbox.GetField("From"));
                Assert.Equal("HTML", inbox.GetField("Body Format"));
                Assert.Equal(1, inbox.GetAttachmentCount());
                Assert.Equal("End", inbox.GetNextRecord());
            }

            // A fresh connection for the sender reads Sent Items, where the copy lists the To
            // addresses one per line, not with the semicolon used to send.
            exchange = ConnectTests.Connect(sender);
            exchange.OpenFolder("/Sent Items");
            Assert.NotEqual("End", exchange.GetFirstRecord());
            Assert.Equal(to1 + "\n" + to2, exchange.GetField("To"));
            Assert.Equal(cc, exchange.GetField("CC"));
        }

        [Fact]
        public void SavingANewMailSendsItAndReturnsTheSentCopy()
        {
            string sender = ConnectTests.NewAddress("jane");
            string recipient = ConnectTests.NewAddress("bob");
            ExchangeDirect exchange = ConnectTests.Connect(sender);
            // A Mail saved with an empty save parameter is sent rather than kept. The returned id
            // is that of the Sent Items copy, as the next checks show: it opens, it is the first
            // Sent Items record, Drafts is empty and the recipient's inbox holds one message.
            string sentId = ConnectTests.SaveRecord(exchange, "Mail", "", "To", recipient, "Subject", "Lunch?");

            Assert.Equal("0", exchange.OpenRecord(sentId));
            Assert.Equal("Lunch?", exchange.GetField("Subject"));
            exchange.OpenFolder("/Sent Items");
            Assert.Equal(sentId, exchange.GetFirstRecord());
            exchange.OpenFolder("/Drafts");
            Assert.Equal(0, exchange.GetRecordCount());
            ExchangeDirect inbox = ConnectTests.Connect(recipient);
            inbox.OpenFolder("/Inbox");
            Assert.Equal(1, inbox.GetRecordCount());

            //A caller's own mail carries no tag to find its Sent Items copy by: it is sent all the same, with no id to give back
            ExchangeService service = new ExchangeService();
            // The callback accepts every redirection URL autodiscover offers, so the managed API
            // service binds without ExchangeDirect.
            service.AutodiscoverUrl(sender, url => true);
            EmailMessage untagged = new EmailMessage(service) { Subject = "Untagged" };
            untagged.ToRecipients.Add(recipient);
            Assert.Equal("", new MailHandler { ExchService = service }.Save(untagged, ""));
            inbox.OpenFolder("/Inbox");
            // The inbox count rising from 1 to 2 shows the untagged mail still went out.
            Assert.Equal(2, inbox.GetRecordCount());
        }

        [Fact]
        public void AttachmentsAreKeptAndSavedBack()
        {
            string address = ConnectTests.NewAddress("jane");
            string first = TempFile("notes.txt", "first file");
            string second = TempFile("data.csv", "a,b,c\n1,2,3\n4,5,6\n");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            exchange.NewRecord("Mail");
            exchange.SetField("Subject", "Files");
            Assert.True(exchange.AddAttachment(first, "notes.txt"));
            Assert.True(exchange.AddAttachment(second, "data.csv"));
            // A path that does not exist is refused with false and adds nothing, which is why the
            // count read back later is 2; DontSend keeps the mail unsent.
            Assert.False(exchange.AddAttachment(first + ".missing", "missing.txt"));
            string id = exchange.SaveRecord("DontSend");

            ExchangeDirect reopened = ConnectTests.Connect(address);
            reopened.OpenRecord(id);
            Assert.Equal(2, reopened.GetAttachmentCount());
            // Attachment indexes start at 1 and keep the order in which files were added.
            Assert.Equal("notes.txt", reopened.GetAttachmentName(1, false));
            Assert.Equal("data.csv", reopened.GetAttachmentName(2, false));
            Assert.Equal((int)new FileInfo(second).Length, reopened.GetAttachmentSize(2));
            Assert.False(string.IsNullOrEmpty(reopened.GetAttachmentCID(1)));
            // SaveAttachment writes the second attachment to a new file, which is then compared
            // byte for byte with its source.
            string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            Assert.True(reopened.SaveAttachment(saved, 2));
            Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(saved));

            // With two attachments, 0 and 3 lie outside the 1-based range. The name call gives
            // "!!ERROR!!", the size -1 and the save false, and each leaves code -4 in
            // GetLastError.
            Assert.Equal("!!ERROR!!", reopened.GetAttachmentName(0, false));
            Assert.Contains("CODE: -4", reopened.GetLastError());
            Assert.Equal(-1, reopened.GetAttachmentSize(3));
            Assert.Contains("CODE: -4", reopened.GetLastError());
            Assert.False(reopened.SaveAttachment(saved, 3));
            Assert.Contains("CODE: -4", reopened.GetLastError());
        }

        [Fact]
        public void SaveRecordAsMsgWritesTheMailsMime()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            exchange.OpenRecord(ConnectTests.SaveRecord(exchange, "Mail", "DontSend", "Subject", "Export me", "To", "bob@example.com",
                "CC", "carol@example.com", "Body", "Plain words", "Body Format", "text"));

            //A Windows path: on this machine it names a file of that name in the working directory
            string path = @"C:\export-" + Guid.NewGuid().ToString("N") + ".eml";
            Assert.True(exchange.SaveRecordAsMsg(path), exchange.GetLastError());
            // MimeKit parses the written file back. It is deleted before the checks, so a failed
            // assertion leaves no file behind.
            MimeMessage message = MimeMessage.Load(path);
            File.Delete(path);
            Assert.Equal("Export me", message.Subject);
            Assert.Equal("bob@example.com", message.To.Mailboxes.Single().Address);
            Assert.Equal("carol@example.com", message.Cc.Mailboxes.Single().Address);
            Assert.Equal("Plain words", message.TextBody.Trim());

            // A path ending in .txt is refused, as is a Unix-style path even with .eml; the second
            // refusal leaves code -15012.
            Assert.False(exchange.SaveRecordAsMsg(@"C:\export.txt"));
            Assert.False(exchange.SaveRecordAsMsg("/tmp/export.eml"));
            Assert.Contains("CODE: -15012", exchange.GetLastError());
        }

        [Fact]
        public void ContactPictureRoundTrips()
        {
            string address = ConnectTests.NewAddress("jane");
            // 600 bytes from i * 7 cut to a byte, so values wrap: i = 37 gives 259, stored as 3.
            byte[] picture = Enumerable.Range(0, 600).Select(i => (byte)(i * 7)).ToArray();
            ExchangeDirect exchange = ConnectTests.Connect(address);
            string id = ConnectTests.SaveRecord(exchange, "Contact", "", "Last Name", "Pictured");
            exchange.OpenRecord(id);
            // A contact without a picture gives null, with "No Image" in the last error, rather
            // than an empty array.
            Assert.Null(exchange.GetContactImage());
            Assert.Contains("MESSAGE: No Image", exchange.GetLastError());
            Assert.True(exchange.SetContactImage(picture));
            // Saving an opened contact with an empty parameter returns its own id, so the picture
            // lands on the same item.
            Assert.Equal(id, exchange.SaveRecord(""));

            ExchangeDirect reopened = ConnectTests.Connect(address);
            reopened.OpenRecord(id);
            // A byte-for-byte match from a new connection, plus the unchanged last name, shows the
            // picture was stored without losing other fields.
            Assert.Equal(picture, reopened.GetContactImage());
            Assert.Equal("Pictured", reopened.GetField("Last Name"));
        }
    }
}
