using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using AndroidSqliteDAO.AndroidDataBaseDAl;
using AndroidSqliteDAO.Model.InfomationModel;
using Xunit;

namespace PhoneManager.Tests
{
    public class AndroidSqliteDAOTests
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dao-" + Guid.NewGuid().ToString("N"));

        public AndroidSqliteDAOTests()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>Runs the statements on a database file in the backup folder (made if new), secure_delete off.</summary>
        private string MakeDatabase(string name, params string[] statements)
        {
            string path = Path.Combine(folder, name);
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                foreach (string sql in new[] { "PRAGMA secure_delete = OFF" }.Concat(statements))
                {
                    using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            SQLiteConnection.ClearAllPools();
            return path;
        }

        [Fact]
        public void ADeletedCallComesBackWithItsValues()
        {
            const string insert = "INSERT INTO calls (number, date, duration, type, name) VALUES ";
            MakeDatabase("calllog.db",
                "CREATE TABLE calls (_id INTEGER PRIMARY KEY, number TEXT, date INTEGER, duration INTEGER, type INTEGER, name TEXT)",
                insert + "('5550101', 1700000000000, 30, 1, 'Ann')",
                insert + "('5550102', 1700000100000, 45, 2, 'Bob')",
                insert + "('5550103', 1700000200000, 0, 3, 'Cid')",
                // Dee was written before the app added a column
                insert + "('5550104', 1700000300000, 12, 1, 'Dee')",
                "ALTER TABLE calls ADD COLUMN geocoded_location TEXT",
                insert + "('5550105', 1700000400000, 5, 2, 'Eve')",
                "DELETE FROM calls WHERE name IN ('Bob', 'Dee')",
                // freed one by one from the bottom of the page up to the content start, then the top of that
                // gap written over by a new row: the freed cells' size fields reach past the gap's new end
                insert + "('5559001', 1700000901000, 1, 1, 'Gus, whose name is long enough to hold the new row and more')",
                insert + "('5559002', 1700000902000, 2, 1, 'Hal, whose name is long enough not to fit in a hole')",
                insert + "('5559003', 1700000903000, 3, 1, 'Ida, whose name is long enough not to fit in a hole')",
                insert + "('5559004', 1700000904000, 4, 1, 'Jay, whose name is long enough not to fit in a hole')",
                "DELETE FROM calls WHERE number IN ('5559001', '5559002')",
                "DELETE FROM calls WHERE number = '5559003'",
                "DELETE FROM calls WHERE number = '5559004'",
                insert + "('5559005', 1700000905000, 5, 1, 'Lu, whose name is long enough not to fit in a hole')",
                // pages of another table freed: the first is a freelist trunk page
                "CREATE TABLE spacer (x)",
                "WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 12) INSERT INTO spacer SELECT zeroblob(3000) FROM n",
                "DROP TABLE spacer");
            CallHistoryDBDAL dal = new CallHistoryDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            Assert.True(dal.QueryDataBaseDelData());

            Assert.Equal(new[] { "5550102", "5550104", "5559002", "5559003", "5559004" }, dal.CallHistoryDelItemList.Select(c => c.Address).OrderBy(n => n));
            Assert.Equal("Dee", dal.CallHistoryDelItemList.Single(c => c.Address == "5550104").Name);
            var call = dal.CallHistoryDelItemList.Single(c => c.Address == "5550102");
            Assert.Equal("Bob", call.Name);
            Assert.Equal(1700000100000, call.Date);
            Assert.Equal(CallingFlags.OutgoingCall, call.CallingType);
        }

        [Fact]
        public void CalendarGivesLiveEventsAndTheDeletedOneWithItsCalendar()
        {
            MakeDatabase("calendar.db",
                "CREATE TABLE Calendars (_id INTEGER PRIMARY KEY, name TEXT, calendar_displayName TEXT, account_name TEXT, account_type TEXT)",
                "INSERT INTO Calendars VALUES (1, 'home', 'Home', 'owner@example.com', 'com.google')",
                "CREATE TABLE Events (_id INTEGER PRIMARY KEY, calendar_id INTEGER, title TEXT, description TEXT, allDay INTEGER, dtstart INTEGER, dtend INTEGER)",
                "INSERT INTO Events (calendar_id, title, description, allDay, dtstart, dtend) VALUES (1, 'Dentist', 'check-up', 0, 1700000000000, 1700003600000)",
                "INSERT INTO Events (calendar_id, title, description, allDay, dtstart, dtend) VALUES (1, 'Birthday party', 'bring cake', 0, 1700100000000, 1700107200000)",
                "INSERT INTO Events (calendar_id, title, description, allDay, dtstart, dtend) VALUES (1, 'Standup', 'daily', 0, 1700200000000, 1700200900000)",
                "DELETE FROM Events WHERE title = 'Birthday party'");
            CalendarDBDAL dal = new CalendarDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            Assert.True(dal.QueryDataBaseDelData());

            Assert.Equal(new[] { "Birthday party", "Dentist", "Standup" }, dal.CalendarDelItemList.Select(e => e.Summary).OrderBy(t => t));
            var party = dal.CalendarDelItemList.Single(e => e.Summary == "Birthday party");
            Assert.Equal("bring cake", party.Description);
            Assert.Equal(1700100000000, party.StartTime);
            Assert.Equal(1700107200000, party.EndTime);
            Assert.Equal(1, party.CalendarId);
        }

        [Fact]
        public void ContactsMergeLiveAndDeletedRowsPerRawContact()
        {
            MakeDatabase("contacts2.db",
                "CREATE TABLE mimetypes (_id INTEGER PRIMARY KEY, mimetype TEXT)",
                "INSERT INTO mimetypes VALUES (5, 'vnd.android.cursor.item/phone_v2'), (7, 'vnd.android.cursor.item/name')",
                "CREATE TABLE data (_id INTEGER PRIMARY KEY, mimetype_id INTEGER, raw_contact_id INTEGER, data1 TEXT, data2 TEXT, data3 TEXT, data7 TEXT, data8 TEXT, data9 TEXT, data10 TEXT)",
                "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2, data3) VALUES (7, 1, 'Ann Lee', 'Lee', 'Ann')",
                "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2) VALUES (5, 1, '5550101', '2')",
                "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2, data3) VALUES (7, 2, 'Bob Day', 'Day', 'Bob')",
                "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2) VALUES (5, 2, '5550102', '2')",
                "DELETE FROM data WHERE raw_contact_id = 2");
            ContactDBDAL dal = new ContactDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            Assert.True(dal.QueryDataBaseDelData());

            Assert.Equal(2, dal.ContactDelItemList.Count);
            var bob = dal.ContactDelItemList.Single(c => c.RawContactId == 2);
            Assert.Equal("Bob Day", bob.ContactName);
            Assert.Equal("5550102", bob.PhoneNumber.Single().Value);
            var ann = dal.ContactDelItemList.Single(c => c.RawContactId == 1);
            Assert.Equal("5550101", ann.PhoneNumber.Single().Value);

            // a copy with nothing deleted still gives its live contacts; one whose mimetypes can't be read fails
            File.Delete(Path.Combine(folder, "contacts2.db"));
            MakeDatabase("contacts2.db", "CREATE TABLE mimetypes (_id INTEGER PRIMARY KEY, mimetype TEXT)",
                "INSERT INTO mimetypes VALUES (7, 'vnd.android.cursor.item/name')",
                "CREATE TABLE data (_id INTEGER PRIMARY KEY, mimetype_id INTEGER, raw_contact_id INTEGER, data1 TEXT, data2 TEXT, data3 TEXT, data7 TEXT, data8 TEXT, data9 TEXT, data10 TEXT)",
                "INSERT INTO data (mimetype_id, raw_contact_id, data1, data2, data3) VALUES (7, 1, 'Ann Lee', 'Lee', 'Ann')");
            ContactDBDAL live = new ContactDBDAL();
            Assert.True(live.InitNormalDataBase(folder));
            live.QueryDataBaseDelData();
            Assert.Equal("Ann Lee", Assert.Single(live.ContactDelItemList).ContactName);
            MakeDatabase("contacts2.db", "DROP TABLE mimetypes", "CREATE TABLE mimetypes (_id INTEGER PRIMARY KEY, kind TEXT)");
            ContactDBDAL broken = new ContactDBDAL();
            Assert.True(broken.InitNormalDataBase(folder));
            Assert.False(broken.QueryCareTableModel());
        }

        [Fact]
        public void DeletedSmsComeBackFromTheDatabaseAndFromItsJournal()
        {
            MakeDatabase("mmssms.db",
                "PRAGMA journal_mode = PERSIST",
                "CREATE TABLE sms (_id INTEGER PRIMARY KEY, thread_id INTEGER, address TEXT, date INTEGER, read INTEGER, seen INTEGER, type INTEGER, body TEXT)",
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (1, '+15550101', 1700000000000, 1, 1, 1, 'See you at noon')",
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (1, '+15550101', 1700000100000, 1, 1, 2, 'Running late, sorry')",
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (2, '+15550102', 1700000200000, 0, 0, 1, 'Your parcel has shipped')",
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (2, '+15550102', 1700000300000, 0, 0, 1, 'Parcel delivered')",
                "DELETE FROM sms WHERE body = 'Running late, sorry'",
                // a thread row updated (its old version freed) and an MMS we sent, deleted with its part and addresses
                "CREATE TABLE threads (_id INTEGER PRIMARY KEY, date INTEGER, message_count INTEGER, recipient_ids TEXT, snippet TEXT, read INTEGER, type INTEGER)",
                "INSERT INTO threads (date, message_count, recipient_ids, snippet, read, type) VALUES (1700000100000, 2, '1', 'See you at noon', 1, 0), (1700000300000, 2, '2', 'Parcel delivered', 0, 0)",
                "UPDATE threads SET snippet = 'Running late, sorry and more', message_count = 3 WHERE _id = 1",
                "CREATE TABLE pdu (_id INTEGER PRIMARY KEY, thread_id INTEGER, date INTEGER, msg_box INTEGER, read INTEGER, m_type INTEGER, sub TEXT)",
                "CREATE TABLE part (_id INTEGER PRIMARY KEY, mid INTEGER, seq INTEGER, ct TEXT, name TEXT, text TEXT)",
                "CREATE TABLE addr (_id INTEGER PRIMARY KEY, msg_id INTEGER, contact_id INTEGER, address TEXT, type INTEGER, charset INTEGER)",
                "INSERT INTO pdu (thread_id, date, msg_box, read, m_type, sub) VALUES (3, 1700000400, 2, 1, 128, NULL)",
                "INSERT INTO part (mid, seq, ct, name, text) VALUES (1, 0, 'text/plain', 'text_0.txt', 'Photos from the trip')",
                "INSERT INTO addr (msg_id, contact_id, address, type, charset) VALUES (1, NULL, 'insert-address-token', 137, 106), (1, NULL, '+15550103', 151, 106)",
                "DELETE FROM part WHERE mid = 1", "DELETE FROM addr WHERE msg_id = 1", "DELETE FROM pdu WHERE _id = 1",
                // this one is wiped from the database file; only the journal keeps its page as it was,
                // with the live message that the same transaction marked read
                "PRAGMA secure_delete = ON",
                "BEGIN",
                "DELETE FROM sms WHERE body = 'Your parcel has shipped'",
                "UPDATE sms SET read = 1, seen = 1 WHERE body = 'Parcel delivered'",
                "COMMIT");
            Assert.True(File.Exists(Path.Combine(folder, "mmssms.db-journal")));
            SMSDBDAL dal = new SMSDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            Assert.True(dal.QueryDataBaseDelData());

            var messages = dal.SMSDelItemList.SelectMany(chat => chat.MessageList).ToList();
            var mms = messages.Single(m => m.SmsText == "Photos from the trip");
            Assert.Equal("+15550103", mms.Address);
            Assert.Equal(2, mms.MessageType);
            Assert.Equal(new[] { "Running late, sorry", "Your parcel has shipped" }, messages.Where(m => m.SmsType == 0).Select(m => m.SmsText).OrderBy(t => t));
            Assert.Equal(1700000100000, messages.Single(m => m.SmsText == "Running late, sorry").Date);
            Assert.Contains(dal.SMSDelItemList, chat => chat.Address == "+15550102");

            // deleted messages without an address around two from one sender, who keeps one chat
            Directory.CreateDirectory(Path.Combine(folder, "dee"));
            MakeDatabase(Path.Combine("dee", "mmssms.db"),
                "CREATE TABLE sms (_id INTEGER PRIMARY KEY, thread_id INTEGER, address TEXT, date INTEGER, read INTEGER, seen INTEGER, type INTEGER, body TEXT)",
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (4, '', 1700000500000, 1, 1, 3, 'Draft one'), (5, '+15550104', 1700000600000, 1, 1, 1, 'First from Dee'), (5, '+15550104', 1700000700000, 1, 1, 1, 'Second from Dee'), (6, '', 1700000800000, 1, 1, 3, 'Draft two')",
                "DELETE FROM sms");
            SMSDBDAL dee = new SMSDBDAL();
            Assert.True(dee.InitNormalDataBase(Path.Combine(folder, "dee")));
            dee.QueryDataBaseDelData();
            Assert.Equal(2, Assert.Single(dee.SMSDelItemList, chat => chat.Address == "+15550104").MessageList.Count);
        }

        [Fact]
        public void ACopyMadeDuringATransactionIsReadAsItIsAndLeftUnchanged()
        {
            string source = Path.Combine(folder, "live");
            Directory.CreateDirectory(source);
            string copy = Path.Combine(folder, "copy");
            Directory.CreateDirectory(copy);
            File.Move(MakeDatabase("mmssms.db",
                "CREATE TABLE sms (_id INTEGER PRIMARY KEY, thread_id INTEGER, address TEXT, date INTEGER, read INTEGER, seen INTEGER, type INTEGER, body TEXT)",
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (1, '+15550101', 1700000000000, 1, 1, 1, 'See you at noon')",
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (1, '+15550101', 1700000100000, 1, 1, 2, 'Running late, sorry')",
                "DELETE FROM sms WHERE body = 'Running late, sorry'"), Path.Combine(source, "mmssms.db"));
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(source, "mmssms.db")))
            {
                connection.Open();
                new SQLiteCommand("PRAGMA cache_size = 2", connection).ExecuteNonQuery();
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {
                    // more pages than the cache holds: the journal is synced (hot) and pages reach the file
                    new SQLiteCommand("DELETE FROM sms WHERE _id = 1", connection, transaction).ExecuteNonQuery();
                    new SQLiteCommand("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 200) INSERT INTO sms (thread_id, body) SELECT 9, printf('%.500c', 'x') FROM n", connection, transaction).ExecuteNonQuery();
                    File.Copy(Path.Combine(source, "mmssms.db"), Path.Combine(copy, "mmssms.db"));
                    File.Copy(Path.Combine(source, "mmssms.db-journal"), Path.Combine(copy, "mmssms.db-journal"));
                }
            }
            byte[] journal = File.ReadAllBytes(Path.Combine(copy, "mmssms.db-journal"));
            byte[] database = File.ReadAllBytes(Path.Combine(copy, "mmssms.db"));
            SMSDBDAL dal = new SMSDBDAL();

            Assert.True(dal.InitNormalDataBase(copy));
            dal.QueryDataBaseDelData();

            Assert.Equal("Running late, sorry", dal.SMSDelItemList.SelectMany(chat => chat.MessageList).Single().SmsText);
            Assert.Equal(journal, File.ReadAllBytes(Path.Combine(copy, "mmssms.db-journal")));
            Assert.Equal(database, File.ReadAllBytes(Path.Combine(copy, "mmssms.db")));
        }

        [Fact]
        public void WhatsAppChatsHoldLiveAndDeletedMessagesAndContactsMatch()
        {
            const string columns = "_id INTEGER PRIMARY KEY, key_remote_jid TEXT, key_from_me INTEGER, key_id TEXT, status INTEGER, data TEXT, timestamp INTEGER, media_url TEXT, media_mime_type TEXT, media_wa_type INTEGER, media_size INTEGER, media_name TEXT, media_caption TEXT, media_hash TEXT, thumb_image TEXT, remote_resource TEXT";
            const string insert = "INSERT INTO messages (key_remote_jid, key_from_me, key_id, status, data, timestamp, media_wa_type) VALUES ";
            MakeDatabase("msgstore.db",
                "CREATE TABLE chat_list (_id INTEGER PRIMARY KEY, key_remote_jid TEXT, subject TEXT, creation INTEGER, sort_timestamp INTEGER, last_message_table_id INTEGER)",
                "INSERT INTO chat_list (key_remote_jid, sort_timestamp) VALUES ('15550101@s.whatsapp.net', 1700000300000)",
                "CREATE TABLE messages (" + columns + ")",
                insert + "('15550101@s.whatsapp.net', 0, 'k1', 0, 'Are we still on for Friday?', 1700000100000, 0)",
                insert + "('15550101@s.whatsapp.net', 1, 'k2', 0, 'Yes, 7pm at the usual place', 1700000200000, 0)",
                insert + "('15550101@s.whatsapp.net', 0, 'k3', 0, 'Great, see you there', 1700000300000, 0)",
                "DELETE FROM messages WHERE key_id = 'k2'");
            MakeDatabase("wa.db",
                "CREATE TABLE wa_contacts (_id INTEGER PRIMARY KEY, jid TEXT, status TEXT, number TEXT, display_name TEXT, is_whatsapp_user INTEGER)",
                "INSERT INTO wa_contacts (jid, status, number, display_name, is_whatsapp_user) VALUES ('15550101@s.whatsapp.net', 'Hey there', '+15550101', 'Ann', 1), ('15550199@s.whatsapp.net', NULL, '+15550199', 'Not a user', 0)");
            WhatsAppDBDAL dal = new WhatsAppDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            Assert.True(dal.QueryDataBaseData());

            var chat = Assert.Single(dal.WAChatItemList);
            Assert.Equal(3, chat.MsgModelList.Count);
            var deleted = Assert.Single(chat.MsgModelList, m => m.IsDeleted);
            Assert.Equal("Yes, 7pm at the usual place", deleted.MsgText);
            Assert.Equal(1, deleted.IsFromMe);
            Assert.Equal(1700000200000, deleted.MsgDate);
            Assert.Equal("Ann", Assert.Single(dal.MatchContactName()).DisplayName);

            // a copy without chat_list still gives the deleted message, in a chat of its own
            MakeDatabase("msgstore.db", "DROP TABLE chat_list");
            WhatsAppDBDAL noList = new WhatsAppDBDAL();
            Assert.True(noList.InitNormalDataBase(folder));
            Assert.True(noList.QueryDataBaseData());
            Assert.Equal("Yes, 7pm at the usual place", Assert.Single(noList.WAChatItemList).MsgModelList.Single().MsgText);
        }

        private const string Surprise = "Carol: the surprise party is on Saturday at seven, so please keep it quiet and bring something small for the gift table";

        [Fact]
        public void LineOneToOneChatHoldsLiveAndDeletedMessagesWithTheContactName()
        {
            const string insert = "INSERT INTO chat_history (type, chat_id, from_mid, content, created_time, attachement_type) VALUES ";
            MakeDatabase("naver_line",
                "CREATE TABLE chat (chat_id TEXT, owner_mid TEXT, last_message TEXT, last_created_time TEXT, type INTEGER)",
                "INSERT INTO chat VALUES ('u100', 'u100', 'Thanks!', '1700000300000', 1)",
                "CREATE TABLE chat_member (chat_id TEXT, mid TEXT, created_time TEXT)",
                "CREATE TABLE contacts (m_id TEXT, name TEXT, server_name TEXT, addressbook_name TEXT, picture_path TEXT)",
                "INSERT INTO contacts VALUES ('u100', 'Ann', 'Ann L.', 'Ann Lee', NULL)",
                "CREATE TABLE chat_history (id INTEGER PRIMARY KEY, type INTEGER, chat_id TEXT, from_mid TEXT, content TEXT, created_time TEXT, delivered_time TEXT, location_name TEXT, location_address TEXT, attachement_image INTEGER, attachement_type INTEGER, attachement_local_uri TEXT)",
                insert + "(1, 'u100', 'u100', 'Can you send the photos?', '1700000100000', 0)",
                insert + "(1, 'u100', NULL, 'Sending them tonight', '1700000200000', 0)",
                // over 127 bytes: its freed cell lost a two-byte length, and a one-byte layout also decodes as text
                insert + "(1, 'u100', 'u100', '" + Surprise + "', '1700000250000', 0)",
                insert + "(1, 'u100', 'u100', 'Thanks!', '1700000300000', 0)",
                "DELETE FROM chat_history WHERE content = 'Sending them tonight'",
                "DELETE FROM chat_history WHERE from_mid = 'u100' AND created_time = '1700000250000'");
            LineDBDAL dal = new LineDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            dal.QueryDataBaseData();
            dal.QueryDataBaseDelData();

            var chat = Assert.Single(dal.LineChatItemList);
            Assert.Contains("Ann", chat.ContactNames);
            Assert.Equal(new[] { "Can you send the photos?", Surprise, "Sending them tonight", "Thanks!" }, chat.MsgModelList.Select(m => m.MsgText).OrderBy(t => t));
            Assert.Equal("1700000200000", chat.MsgModelList.Single(m => m.MsgText == "Sending them tonight").MsgDate);
            var surprise = chat.MsgModelList.Single(m => m.MsgText == Surprise);
            Assert.Equal("u100", surprise.FromMid);
            Assert.Equal("1700000250000", surprise.MsgDate);
        }

        [Fact]
        public void GoogleMessagesGiveTheDeletedPartWithItsConversation()
        {
            MakeDatabase("bugle_db",
                "CREATE TABLE conversations (_id INTEGER PRIMARY KEY, sms_thread_id INTEGER, name TEXT)",
                "INSERT INTO conversations VALUES (4, 12, 'Ann')",
                "CREATE TABLE messages (_id INTEGER PRIMARY KEY, conversation_id INTEGER, received_timestamp INTEGER, message_status INTEGER)",
                "INSERT INTO messages (conversation_id, received_timestamp, message_status) VALUES (4, 1700000100000, 100), (4, 1700000200000, 1)",
                "CREATE TABLE parts (_id INTEGER PRIMARY KEY, message_id INTEGER, conversation_id INTEGER, text TEXT, timestamp INTEGER, content_type TEXT)",
                "INSERT INTO parts (message_id, conversation_id, text, timestamp, content_type) VALUES (1, 4, 'Lunch tomorrow?', 1700000100000, 'text/plain')",
                "INSERT INTO parts (message_id, conversation_id, text, timestamp, content_type) VALUES (2, 4, 'Sure, at one', 1700000200000, 'text/plain')",
                "DELETE FROM parts WHERE message_id = 2");
            SMSDBDAL dal = new SMSDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            dal.QueryDataBaseDelData();

            var chat = Assert.Single(dal.SMSDelItemList);
            Assert.Equal(4, chat.ConversationId);
            var message = Assert.Single(chat.MessageList);
            Assert.Equal("Sure, at one", message.SmsText);
            Assert.Equal(1700000200000, message.Date);
        }

        [Fact]
        public void AMissingDatabaseIsNotOpened()
        {
            Assert.False(new CalendarDBDAL().InitNormalDataBase(folder));
            Assert.False(new CallHistoryDBDAL().InitNormalDataBase(folder));
        }
    }
}
