/*
 * Tests access beyond the connected mailbox: another user's root folder with and without granted
 * rights, a contact's mailbox opened by its full name, and a meeting request, its response and its
 * cancellation passing between two mailboxes. Each step opens a new connection for the mailbox it
 * checks and reads records from folder paths. Refusals are checked by their code in GetLastError.
 * Rights are granted through ExchangeServer.GrantRootFolderPermission between two OpenRootFolder
 * calls.
 */
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLio.Tests
{
    //Jobs 17 to 19: other users' mailboxes, shared folders and meetings
    public class SharingTests
    {
        /// <summary>
        /// Saves a contact with the given full name, last name and email, and returns its id.
        /// </summary>
        private static string SaveContact(ExchangeDirect exchange, string fullName, string lastName, string email)
        {
            return ConnectTests.SaveRecord(exchange, "Contact", "", "Full Name", fullName, "Last Name", lastName, "Email", email);
        }

        [Fact]
        public void OpenRootFolderActsUnderTheRightsTheMailboxGrants()
        {
            string alice = ConnectTests.NewAddress("alice");
            string bob = ConnectTests.NewAddress("bob");
            SaveContact(ConnectTests.Connect(bob), "Wendy Works", "Works", "wendy@example.com");

            ExchangeDirect exchange = ConnectTests.Connect(alice);
            // Opening another mailbox's root succeeds before any grant. Creating a record is
            // refused with code -15004, and so is reading a field of a record the listing does
            // find.
            Assert.True(exchange.OpenRootFolder(bob));
            Assert.False(exchange.NewRecord("Contact"));
            Assert.Contains("CODE: -15004", exchange.GetLastError());
            exchange.OpenFolder("/Contacts");
            Assert.NotEqual("End", exchange.GetFirstRecord());
            Assert.Equal("!!ERROR!!", exchange.GetField("Last Name"));
            Assert.Contains("CODE: -15004", exchange.GetLastError());

            // The grant names only item creation and full read rights, and OpenRootFolder is
            // called again after it.
            ExchangeServer.GrantRootFolderPermission(bob, new FolderPermission { UserId = new UserId(alice), CanCreateItems = true, ReadItems = FolderPermissionReadAccess.FullDetails });
            Assert.True(exchange.OpenRootFolder(bob));
            exchange.OpenFolder("/Contacts");
            Assert.Equal(1, exchange.GetRecordCount());
            Assert.NotEqual("End", exchange.GetFirstRecord());
            Assert.Equal("Works", exchange.GetField("Last Name"));
            // NewRecord now succeeds, but SetField is still refused with -15004, since the grant
            // names no edit right.
            Assert.True(exchange.NewRecord("Contact"));
            Assert.False(exchange.SetField("Last Name", "Edited"));
            Assert.Contains("CODE: -15004", exchange.GetLastError());
        }

        [Fact]
        public void OpenSharedFolderFindsTheContactsMailbox()
        {
            string alice = ConnectTests.NewAddress("alice");
            string bob = ConnectTests.NewAddress("bob");
            SaveContact(ConnectTests.Connect(bob), "Wendy Works", "Works", "wendy@example.com");
            ExchangeDirect exchange = ConnectTests.Connect(alice);
            SaveContact(exchange, "Bob Builder", "Builder", bob);

            // The full name is matched among the caller's own contacts, and the folder opened is
            // the Contacts folder of that contact's mailbox, holding the single contact saved
            // there; an unknown name fails.
            Assert.True(exchange.OpenSharedFolder("Bob Builder", 10), exchange.GetLastError());
            Assert.Equal("Contacts", exchange.GetFolderType());
            Assert.NotEqual("End", exchange.GetFirstRecord());
            Assert.Equal("Works", exchange.GetField("Last Name"));
            Assert.Equal("End", exchange.GetNextRecord());

            Assert.False(exchange.OpenSharedFolder("Nobody Known", 10));
        }

        [Fact]
        public void MeetingIsSentAnsweredAndCanceled()
        {
            string alice = ConnectTests.NewAddress("alice");
            string bob = ConnectTests.NewAddress("bob");
            ExchangeDirect organizer = ConnectTests.Connect(alice);
            // Send with a required attendee sends a meeting request, and the returned id is kept
            // for the cancellation.
            string meetingId = ConnectTests.SaveRecord(organizer, "Event", "Send", "Subject", "Design review",
                "Start", "2026-12-14 09:00:00", "End", "2026-12-14 10:00:00", "Required Attendees", bob);

            ExchangeDirect attendee = ConnectTests.Connect(bob);
            attendee.OpenFolder("/Inbox");
            Assert.NotEqual("End", attendee.GetFirstRecord());
            Assert.Equal("IPM.Schedule.Meeting.Request", attendee.GetField("Message Class"));
            Assert.Equal("Design review", attendee.GetField("Subject"));
            Assert.Equal(alice, attendee.GetField("From"));
            // The attendee's calendar holds its own copy, marked Received and naming the
            // organizer.
            attendee.OpenFolder("/Calendar");
            Assert.NotEqual("End", attendee.GetFirstRecord());
            Assert.Equal("Received", attendee.GetField("Meeting Status"));
            Assert.Equal(alice, attendee.GetField("Organizer"));
            Assert.True(attendee.SetField("Meeting Response", "Accepted"));
            // Saving with ApptResponse sends the answer, and an acceptance reaches the organizer
            // with class Resp.Pos and a subject prefixed "Accepted: ".
            Assert.NotEqual("!!ERROR!!", attendee.SaveRecord("ApptResponse"));

            organizer = ConnectTests.Connect(alice);
            organizer.OpenFolder("/Inbox");
            Assert.NotEqual("End", organizer.GetFirstRecord());
            Assert.Equal("IPM.Schedule.Meeting.Resp.Pos", organizer.GetField("Message Class"));
            Assert.Equal("Accepted: Design review", organizer.GetField("Subject"));
            Assert.Equal(bob, organizer.GetField("From"));

            Assert.Equal("0", organizer.OpenRecord(meetingId));
            Assert.True(organizer.SetField("Meeting Status", "Canceled"));
            // Sending a Canceled status answers "0" rather than an id, and the meeting is gone
            // from the organizer's calendar.
            Assert.Equal("0", organizer.SaveRecord("Send"));
            organizer.OpenFolder("/Calendar");
            Assert.Equal(0, organizer.GetRecordCount());

            attendee = ConnectTests.Connect(bob);
            attendee.OpenFolder("/Inbox");
            // The request is the first inbox record, so the cancellation is read as the second;
            // the attendee's calendar copy stays, marked Canceled.
            attendee.GetFirstRecord();
            attendee.GetNextRecord();
            Assert.Equal("IPM.Schedule.Meeting.Canceled", attendee.GetField("Message Class"));
            Assert.Equal("Canceled: Design review", attendee.GetField("Subject"));
            attendee.OpenFolder("/Calendar");
            attendee.GetFirstRecord();
            Assert.Equal("Canceled", attendee.GetField("Meeting Status"));
        }
    }
}
