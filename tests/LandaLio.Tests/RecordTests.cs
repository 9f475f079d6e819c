/*
 * Tests that Contact, Mail, Event, Task and sticky Note records survive a save and a reopen
 * through ExchangeDirect. A record is written through ConnectTests.SaveRecord with field name and
 * value pairs plus a save parameter, which for mail chooses whether it is sent. It is then opened
 * by id in a new connection. Values go in and come out as strings: dates and durations are
 * compared with DateTime and TimeSpan ToString output, and choices come back in a fixed spelling.
 * The theories repeat the unknown-field and custom-field checks for every record type.
 */
using System;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLio.Tests
{
    //Jobs 2 to 7: records of each type are created, saved, opened again and read back
    public class RecordTests
    {
        //Saves a new record with the fields, and opens it in a fresh ExchangeDirect
        private static ExchangeDirect SaveAndReopen(string address, ExchangeDirect exchange, string type, string saveParam, params string[] fields)
        {
            // OpenRecord answers "0" on success, and Entry ID must equal the id SaveRecord gave,
            // so the second instance holds that very item and not only one of the same type.
            string id = ConnectTests.SaveRecord(exchange, type, saveParam, fields);
            ExchangeDirect reopened = ConnectTests.Connect(address);
            Assert.Equal("0", reopened.OpenRecord(id));
            Assert.Equal(id, reopened.GetField("Entry ID"));
            return reopened;
        }

        [Fact]
        public void ContactKeepsPlainIndexedAndExtendedFields()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            // The fields mix plain contact properties, entries of indexed collections such as a
            // business address, phone and email, and extended ones such as billing information and
            // gender.
            ExchangeDirect reopened = SaveAndReopen(address, exchange, "Contact", "", "First Name", "John", "Last Name", "Smith",
                "Business Address City", "Springfield", "Business Phone", "555-0100", "Email", "john@example.com", "Billing Information", "Account 42",
                "Other Address Street", "1 Elm St", "Gender", "Male", "Sensitivity", "Private", "Selected Mailing Address", "Other");
            Assert.Equal("IPM.Contact", reopened.GetField("Message Class"));
            Assert.Equal("John", reopened.GetField("First Name"));
            Assert.True(reopened.VerifyFieldData("Last Name", "Smith"));
            Assert.True(reopened.VerifyFieldData("Business Address City", "Springfield"));
            Assert.Equal("555-0100", reopened.GetField("Business Phone"));
            Assert.Equal("john@example.com", reopened.GetField("Email"));
            Assert.Equal("Account 42", reopened.GetField("Billing Information"));
            // VerifyFieldData is false when the stored value differs.
            Assert.False(reopened.VerifyFieldData("First Name", "Jim"));
            Assert.Equal("1 Elm St", reopened.GetField("Other Address Street"));
            Assert.Equal("Male", reopened.GetField("Gender"));
            Assert.Equal("Private", reopened.GetField("Sensitivity"));
            Assert.Equal("Other", reopened.GetField("Selected Mailing Address"));


            //Saving an opened contact updates it in place
            string id = reopened.GetField("Entry ID");
            Assert.True(reopened.SetField("Job Title", "Engineer"));
            // The returned id equals the opened one, so the save updated the contact and made no
            // second one.
            Assert.Equal(id, reopened.SaveRecord(""));
            ExchangeDirect again = ConnectTests.Connect(address);
            Assert.Equal("0", again.OpenRecord(id));
            Assert.Equal("Engineer", again.GetField("Job Title"));

            //Dates of an opened contact clear with an empty value; a yes/no field takes any case
            Assert.True(again.SetField("Birthday", "1980-05-01"));
            Assert.True(again.SetField("Journal", "true"));
            again.SaveRecord("");
            // Anniversary was never set, yet clearing it succeeds too; the last error is the
            // assertion message if either clear fails.
            Assert.True(again.SetField("Birthday", ""), again.GetLastError());
            Assert.True(again.SetField("Anniversary", ""), again.GetLastError());
            again.SaveRecord("");
            Assert.Equal("0", again.OpenRecord(id));
            Assert.Equal("", again.GetField("Birthday"));
            // The lower-case "true" written earlier reads back as "True".
            Assert.Equal("True", again.GetField("Journal"));
        }

        [Fact]
        public void MailKeptAsDraft()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            // DontSend keeps the mail unsent in Drafts, which the count of one checks at the end.
            ExchangeDirect reopened = SaveAndReopen(address, exchange, "Mail", "DontSend", "Subject", "Quarterly report", "To", "boss@example.com",
                "Body", "Numbers attached", "Importance", "High", "Billing Information", "Project X");
            Assert.Equal("Quarterly report", reopened.GetField("Subject"));
            Assert.True(reopened.VerifyFieldData("To", "boss@example.com"));
            Assert.Equal("Numbers attached", reopened.GetField("Body"));
            Assert.Equal("High", reopened.GetField("Importance"));
            Assert.Equal("Project X", reopened.GetField("Billing Information"));
            // 44 hex digits make 22 bytes, the length of a conversation index header.
            Assert.Matches("^[0-9A-F]{44}$", reopened.GetField("Conversation Index"));
            Assert.NotEqual("!!ERROR!!", reopened.OpenFolder("/Drafts"));
            Assert.Equal(1, reopened.GetRecordCount());

            //A mail of a class not listed opens as a mail, also after a contact
            ExchangeService owner = new ExchangeService();
            // The item is made through the managed API, not ExchangeDirect, so it can carry a
            // class the library does not list.
            owner.AutodiscoverUrl(address, url => true);
            EmailMessage custom = new EmailMessage(owner) { Subject = "Form", ItemClass = "IPM.Note.Custom" };
            custom.Save(WellKnownFolderName.Drafts);
            // A contact is saved on the same instance first, so the open that follows shows a mail
            // is still read as a mail after another type was used.
            ConnectTests.SaveRecord(reopened, "Contact", "", "Last Name", "Smith");
            Assert.Equal("0", reopened.OpenRecord(custom.Id.UniqueId));
            Assert.Equal("Form", reopened.GetField("Subject"));
        }

        [Fact]
        public void CalendarEvent()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            ExchangeDirect reopened = SaveAndReopen(address, exchange, "Event", "", "Subject", "Planning", "Location", "Room 1",
                "Start", "2026-12-11 10:00:00", "End", "2026-12-11 11:30:00", "Billing Information", "Dept 7", "Sensitivity", "Private");
            Assert.Equal("IPM.Appointment", reopened.GetField("Message Class"));
            Assert.Equal("Planning", reopened.GetField("Subject"));
            Assert.True(reopened.VerifyFieldData("Location", "Room 1"));
            // The expected start uses the current culture's DateTime format. The 10:00 to 11:30
            // span reads back as a 90 minute Duration, which TimeSpan prints as 01:30:00.
            Assert.Equal(new DateTime(2026, 12, 11, 10, 0, 0).ToString(), reopened.GetField("Start"));
            Assert.Equal(TimeSpan.FromMinutes(90).ToString(), reopened.GetField("Duration"));
            Assert.Equal("Dept 7", reopened.GetField("Billing Information"));
            // An event saved with no attendees reports NonMeeting.
            Assert.Equal("NonMeeting", reopened.GetField("Meeting Status"));
            Assert.Equal("Private", reopened.GetField("Sensitivity"));
            // Size cannot be set, and the failure carries code -1096.
            Assert.False(reopened.SetField("Size", "10"));
            Assert.Contains("CODE: -1096", reopened.GetLastError());
        }

        [Fact]
        public void TaskRecord()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            ExchangeDirect reopened = SaveAndReopen(address, exchange, "Task", "", "Subject", "Write tests", "Status", "in progress",
                "Due Date", "2026-12-24", "% Complete", "50", "Billing Information", "Sprint 3", "Sensitivity", "Confidential");
            Assert.Equal("IPM.Task", reopened.GetField("Message Class"));
            Assert.Equal("Write tests", reopened.GetField("Subject"));
            // Status given as "in progress" is accepted, and VerifyFieldData matches it against
            // "In Progress".
            Assert.True(reopened.VerifyFieldData("Status", "In Progress"));
            // A due date given without a time reads back as midnight of that day.
            Assert.Equal(new DateTime(2026, 12, 24).ToString(), reopened.GetField("Due Date"));
            Assert.Equal("50", reopened.GetField("% Complete"));
            Assert.Equal("Sprint 3", reopened.GetField("Billing Information"));
            // Owner reads as the mailbox's own address, though no owner was set.
            Assert.Equal(address, reopened.GetField("Owner"));
            Assert.Equal("Confidential", reopened.GetField("Sensitivity"));
            Assert.True(reopened.SetField("Status", "Completed"), reopened.GetLastError());
            // Clearing a date with an empty value is accepted on a task as well.
            Assert.True(reopened.SetField("Start Date", ""), reopened.GetLastError());
        }

        [Fact]
        public void StickyNoteInTheNotesFolder()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            Assert.NotEqual("!!ERROR!!", exchange.OpenFolder("/Notes"));
            // The type is empty, and with /Notes opened the new record becomes a sticky note, as
            // the Message Class check shows.
            ExchangeDirect reopened = SaveAndReopen(address, exchange, "", "", "Subject", "Call back", "Body", "Call Bob at 3", "Color", "green");
            Assert.Equal("IPM.StickyNote", reopened.GetField("Message Class"));
            Assert.Equal("Call back", reopened.GetField("Subject"));
            Assert.True(reopened.VerifyFieldData("Body", "Call Bob at 3"));
            // The colour name is stored as a number, green reading back as "1"; Width was never
            // set and reads "200".
            Assert.Equal("1", reopened.GetField("Color"));
            Assert.Equal("200", reopened.GetField("Width"));
            Assert.NotEqual("!!ERROR!!", reopened.OpenFolder("/Notes"));
            Assert.Equal(1, reopened.GetRecordCount());
        }

        [Theory]
        [InlineData("Contact")]
        [InlineData("Mail")]
        [InlineData("Event")]
        [InlineData("Task")]
        [InlineData("Note")]
        public void UnknownFieldReportsItsCode(string type)
        {
            // For every type an unknown name fails both ways with code -1022: SetField gives false
            // and GetField gives "!!ERROR!!".
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            Assert.True(exchange.NewRecord(type));
            Assert.False(exchange.SetField("No Such Field", "x"));
            Assert.Contains("CODE: -1022", exchange.GetLastError());
            Assert.Equal("!!ERROR!!", exchange.GetField("No Such Field"));
            Assert.Contains("CODE: -1022", exchange.GetLastError());
        }

        [Theory]
        [InlineData("Contact", "")]
        [InlineData("Mail", "DontSend")]
        [InlineData("Event", "")]
        [InlineData("Task", "")]
        [InlineData("Note", "")]
        public void CustomFieldsRoundTrip(string type, string saveParam)
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            Assert.True(exchange.NewRecord(type));
            Assert.True(exchange.CreateCustomField("Project", "text"), exchange.GetLastError());
            Assert.True(exchange.SetCustomFieldData("Project", "Apollo", "text"), exchange.GetLastError());
            // Hours gets a value with no CreateCustomField first, so setting alone creates the
            // field; an unknown type name is refused with code -4.
            Assert.True(exchange.SetCustomFieldData("Hours", "42", "integer"), exchange.GetLastError());
            Assert.False(exchange.SetCustomFieldData("Hours", "42", "no such type"));
            Assert.Contains("CODE: -4", exchange.GetLastError());
            Assert.NotEqual("!!ERROR!!", exchange.SaveRecord(saveParam));
            // Custom values are read from the same instance after the save, and a field never set
            // reads as an empty string, not an error.
            Assert.Equal("Apollo", exchange.GetCustomFieldData("Project", "text"));
            Assert.Equal("42", exchange.GetCustomFieldData("Hours", "integer"));
            Assert.Equal("", exchange.GetCustomFieldData("Missing", "text"));
        }
    }
}
