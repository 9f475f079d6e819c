using System;
using System.Collections.Generic;
using LandaLio;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace LandaLio.Tests
{
    //Jobs 8 to 12 and 20: folders, walking folders and records, moving and deleting
    public class FolderTests
    {
        private static string SaveContact(ExchangeDirect exchange, string lastName, string sensitivity = "normal")
        {
            // The contact is saved with an empty save parameter, and the later tests find such
            // contacts in /Contacts, while sensitivity is passed as text such as "private".
            return ConnectTests.SaveRecord(exchange, "Contact", "", "Last Name", lastName, "Sensitivity", sensitivity);
        }

        [Fact]
        public void OpenFolderByPathOrTopLevelName()
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            // OpenFolder returns the folder id and makes that folder current, and NewFolder then
            // creates its folder under it.
            string inboxId = exchange.OpenFolder("/Inbox");
            Assert.Equal(inboxId, exchange.GetFolderID());
            Assert.True(exchange.NewFolder("Sub", "mail"));
            // A second folder of the same name under the same parent is refused.
            Assert.False(exchange.NewFolder("Sub", "mail"));

            string subId = exchange.OpenFolder("/Inbox/Sub");
            Assert.NotEqual("!!ERROR!!", subId);
            Assert.NotEqual(inboxId, subId);
            Assert.Equal("Sub", exchange.GetCurrentFolderName());
            Assert.Equal(subId, exchange.GetFolderID());
            // The type created as "mail" is reported capitalised as Mail.
            Assert.Equal("Mail", exchange.GetFolderType());

            // A name without a leading slash opens a top-level folder even while /Inbox/Sub is
            // open.
            string calendarId = exchange.OpenFolder("Calendar");
            Assert.Equal(calendarId, exchange.GetFolderID());
            Assert.Equal("Calendar", exchange.GetCurrentFolderName());
            Assert.Equal("Calendar", exchange.GetFolderType());
            // A descriptive name maps to the well-known folder name, so "sent mail" gives
            // SentItems, while an unknown description gives !!ERROR!!.
            Assert.Equal("SentItems", exchange.GetDefaultFolderName("sent mail"));
            Assert.Equal("!!ERROR!!", exchange.GetDefaultFolderName("attic"));

            Assert.Equal("!!ERROR!!", exchange.OpenFolder("/Attic"));
            Assert.Contains("CODE: -15012", exchange.GetLastError());
        }

        //Walks the subfolders of the open folder; each path once, then "End"
        private static List<string> WalkFolders(ExchangeDirect exchange, Dictionary<string, string> types)
        {
            List<string> paths = new List<string>();
            // GetFirstFolder restarts the walk, and the type is read right after each step because
            // GetFolderType then describes the folder just walked to rather than the open one.
            for (string path = exchange.GetFirstFolder(); path != "End"; path = exchange.GetNextFolder())
            {
                Assert.NotEqual("!!ERROR!!", path);
                Assert.DoesNotContain(path, paths);
                paths.Add(path);
                types[path] = exchange.GetFolderType();
            }
            return paths;
        }

        [Fact]
        public void WalkingSubfoldersListsFullPathsThenEnd()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            exchange.OpenFolder("/Inbox");
            Assert.True(exchange.NewFolder("Todo", "task"));

            //The open folder's subfolders: here only one
            Dictionary<string, string> types = new Dictionary<string, string>();
            Assert.Equal(new[] { "/Inbox/Todo" }, WalkFolders(exchange, types));
            // The folder created with type "task" is reported as Tasks.
            Assert.Equal("Tasks", types["/Inbox/Todo"]);

            //Just connected, the open folder is the mailbox's root
            List<string> paths = WalkFolders(ConnectTests.Connect(address), types);
            Assert.Equal(new[] { "/Inbox", "/Inbox/Todo", "/Outbox", "/Sent Items", "/Deleted Items", "/Drafts", "/Calendar", "/Contacts",
                "/Tasks", "/Notes", "/Journal", "/Junk Email", "/Sync Issues", "/Sync Issues/Conflicts", "/Sync Issues/Local Failures",
                "/Sync Issues/Server Failures" }, paths);
            Assert.Equal("Contacts", types["/Contacts"]);
            Assert.Equal("Notes", types["/Notes"]);
        }

        [Fact]
        public void WalkingSubfoldersPagesThroughMoreThanAPage()
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            exchange.OpenFolder("/Inbox");
            // 150 subfolders are more than one page of the walk, so every later page must be
            // fetched without repeats.
            for (int i = 0; i < 150; i++)
            {
                Assert.True(exchange.NewFolder("Folder " + i, "mail"));
            }
            Assert.Equal(150, WalkFolders(exchange, new Dictionary<string, string>()).Count);
            // Once the walk has ended, GetNextFolder keeps returning End rather than restarting.
            Assert.Equal("End", exchange.GetNextFolder());
        }

        [Fact]
        public void WalkingRecordsPagesThroughEveryRecordOnce()
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            for (int i = 0; i < 150; i++)
            {
                // The contacts are saved while the root is open and are counted later in
                // /Contacts.
                SaveContact(exchange, "Contact " + i);
            }
            exchange.OpenFolder("/Contacts");
            HashSet<string> ids = new HashSet<string>();
            for (string id = exchange.GetFirstRecord(); id != "End"; id = exchange.GetNextRecord())
            {
                Assert.NotEqual("!!ERROR!!", id);
                // HashSet.Add returns false on a repeat, which would show a record handed out
                // twice across a page boundary.
                Assert.True(ids.Add(id));
                // Each step makes that record current, so GetField reads the fields of the record
                // just reached.
                Assert.Equal("IPM.Contact", exchange.GetField("Message Class"));
            }
            Assert.Equal(150, ids.Count);
            Assert.Equal(150, exchange.GetRecordCount());
            Assert.Equal("End", exchange.GetNextRecord());

            // The filter takes a local time as yyyy-MM-dd HH:mm:ss and keeps records modified
            // since then: five minutes ahead matches none of the 150, five minutes back matches
            // all 150, and GetRecordCount follows the filter.
            Assert.True(exchange.FilterByLastModified(DateTime.Now.AddMinutes(5).ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.Equal("End", exchange.GetFirstRecord());
            Assert.Equal(0, exchange.GetRecordCount());
            Assert.True(exchange.FilterByLastModified(DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss")));
            Assert.Equal(150, exchange.GetRecordCount());

            // Filter strings and the root-folder walk are refused, each with CODE: -15006.
            Assert.False(exchange.FilterByFilterString("[Last Name] = 'Smith'"));
            Assert.Contains("CODE: -15006", exchange.GetLastError());
            Assert.Equal("!!ERROR!!", exchange.GetFirstRootFolder());
            Assert.Contains("CODE: -15006", exchange.GetLastError());
            Assert.Equal("!!ERROR!!", exchange.GetNextRootFolder());
            Assert.Contains("CODE: -15006", exchange.GetLastError());
        }

        [Fact]
        public void MoveRecordGivesItANewIdInTheTargetFolder()
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            exchange.OpenFolder("/Inbox");
            Assert.True(exchange.NewFolder("Sub", "contact"));
            string id = SaveContact(exchange, "Mover");
            // OpenRecord returns the string 0 on success and makes the record current for
            // MoveRecord, which then takes its target path without a leading slash.
            Assert.Equal("0", exchange.OpenRecord(id));

            string movedId = exchange.MoveRecord("Inbox/Sub");
            Assert.NotEqual("!!ERROR!!", movedId);
            Assert.NotEqual(id, movedId);
            Assert.Equal("!!ERROR!!", exchange.OpenRecord(id));
            exchange.OpenFolder("/Inbox/Sub");
            Assert.Equal(movedId, exchange.GetFirstRecord());
            Assert.Equal("Mover", exchange.GetField("Last Name"));
            exchange.OpenFolder("/Contacts");
            // The contact no longer counts in /Contacts, so the move took it out of its source
            // folder rather than copying it.
            Assert.Equal(0, exchange.GetRecordCount());
        }

        [Fact]
        public void DeleteSoftlyToDeletedItemsOrHardlyForGood()
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            string soft = SaveContact(exchange, "Soft");
            string hard = SaveContact(exchange, "Hard");
            string current = SaveContact(exchange, "Current");

            // A delete with false moves the record to Deleted Items, while a delete with true
            // removes it for good, so a second hard delete of the same id fails.
            Assert.True(exchange.DeleteRecord(soft, false));
            Assert.True(exchange.DeleteRecord(hard, true));
            Assert.Equal("!!ERROR!!", exchange.OpenRecord(hard));
            Assert.False(exchange.DeleteRecord(hard, true));
            Assert.Equal("0", exchange.OpenRecord(current));
            // DeleteCurrentRecord acts on the record opened just before, here Current.
            Assert.True(exchange.DeleteCurrentRecord(false));

            exchange.OpenFolder("/Contacts");
            Assert.Equal(0, exchange.GetRecordCount());
            exchange.OpenFolder("/Deleted Items");
            // Two of the three records reach Deleted Items, the soft one and the current one, and
            // Soft is the first one walked.
            Assert.Equal(2, exchange.GetRecordCount());
            Assert.NotEqual("End", exchange.GetFirstRecord());
            Assert.Equal("Soft", exchange.GetField("Last Name"));

            Assert.True(exchange.EmptyAllDeletedItems());
            exchange.OpenFolder("/Deleted Items");
            Assert.Equal(0, exchange.GetRecordCount());
        }

        [Fact]
        public void DeleteAllRecordsCanKeepPrivateContacts()
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            SaveContact(exchange, "Public one");
            SaveContact(exchange, "Secret", "private");
            SaveContact(exchange, "Public two");
            exchange.OpenFolder("/Contacts");

            // With the first argument true, the contact saved with sensitivity "private" survives
            // while both public ones go.
            Assert.True(exchange.DeleteAllRecords(true, false));
            exchange.OpenFolder("/Contacts");
            Assert.Equal(1, exchange.GetRecordCount());
            exchange.GetFirstRecord();
            Assert.Equal("Secret", exchange.GetField("Last Name"));

            // With both arguments false, the remaining private contact goes too.
            Assert.True(exchange.DeleteAllRecords(false, false));
            exchange.OpenFolder("/Contacts");
            Assert.Equal(0, exchange.GetRecordCount());
        }

        [Fact]
        public void DeleteAllRecordsCanKeepDistributionLists()
        {
            string address = ConnectTests.NewAddress("jane");
            ExchangeDirect exchange = ConnectTests.Connect(address);
            SaveContact(exchange, "No address");
            ConnectTests.SaveRecord(exchange, "Contact", "", "Last Name", "Addressed", "Email", "addressed@example.com");
            ExchangeService owner = new ExchangeService();
            // The group is saved straight through an ExchangeService bound to the same address,
            // and the lambda given to AutodiscoverUrl accepts every redirection URL.
            owner.AutodiscoverUrl(address, url => true);
            new ContactGroup(owner).Save(WellKnownFolderName.Contacts);
            exchange.OpenFolder("/Contacts");

            // With the second argument true, only the group remains of the three items, and both
            // contacts go whether or not they have an email address.
            Assert.True(exchange.DeleteAllRecords(false, true), exchange.GetLastError());
            exchange.OpenFolder("/Contacts");
            Assert.Equal(1, exchange.GetRecordCount());
        }

        //More records than the server hands out in one find
        [Fact]
        public void DeleteAllRecordsDeletesEveryPage()
        {
            ExchangeDirect exchange = ConnectTests.Connect(ConnectTests.NewAddress("jane"));
            // With a find page of 1000 records, for example, the second find returns just one
            // record, which a delete making a single pass would leave behind.
            for (int i = 0; i < 1001; i++)
            {
                SaveContact(exchange, "Contact " + i);
            }
            exchange.OpenFolder("/Contacts");

            Assert.True(exchange.DeleteAllRecords(false, false));
            exchange.OpenFolder("/Contacts");
            Assert.Equal(0, exchange.GetRecordCount());
        }
    }
}
