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

        /// <summary>Runs the statements on a new database file in the backup folder, secure_delete off.</summary>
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
            MakeDatabase("calllog.db",
                "CREATE TABLE calls (_id INTEGER PRIMARY KEY, number TEXT, date INTEGER, duration INTEGER, type INTEGER, name TEXT)",
                "INSERT INTO calls (number, date, duration, type, name) VALUES ('5550101', 1700000000000, 30, 1, 'Ann')",
                "INSERT INTO calls (number, date, duration, type, name) VALUES ('5550102', 1700000100000, 45, 2, 'Bob')",
                "INSERT INTO calls (number, date, duration, type, name) VALUES ('5550103', 1700000200000, 0, 3, 'Cid')",
                "DELETE FROM calls WHERE name = 'Bob'");
            CallHistoryDBDAL dal = new CallHistoryDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            Assert.True(dal.QueryDataBaseDelData());

            var call = Assert.Single(dal.CallHistoryDelItemList);
            Assert.Equal("5550102", call.Address);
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
                "INSERT INTO sms (thread_id, address, date, read, seen, type, body) VALUES (2, '+15550102', 1700000300000, 1, 1, 1, 'Parcel delivered')",
                "DELETE FROM sms WHERE body = 'Running late, sorry'",
                // this one is wiped from the database file; only the journal keeps its page as it was
                "PRAGMA secure_delete = ON",
                "DELETE FROM sms WHERE body = 'Your parcel has shipped'");
            Assert.True(File.Exists(Path.Combine(folder, "mmssms.db-journal")));
            SMSDBDAL dal = new SMSDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            dal.QueryDataBaseDelData();

            var messages = dal.SMSDelItemList.SelectMany(chat => chat.MessageList).ToList();
            Assert.Equal(new[] { "Running late, sorry", "Your parcel has shipped" }, messages.Select(m => m.SmsText).OrderBy(t => t));
            Assert.Equal(1700000100000, messages.Single(m => m.SmsText == "Running late, sorry").Date);
            Assert.Contains(dal.SMSDelItemList, chat => chat.Address == "+15550102");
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
            Assert.Equal(1700000200000, deleted.MsgDate);
            Assert.Equal("Ann", Assert.Single(dal.MatchContactName()).DisplayName);
        }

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
                insert + "(1, 'u100', 'u100', 'Thanks!', '1700000300000', 0)",
                "DELETE FROM chat_history WHERE content = 'Sending them tonight'");
            LineDBDAL dal = new LineDBDAL();

            Assert.True(dal.InitNormalDataBase(folder));
            dal.QueryDataBaseData();
            dal.QueryDataBaseDelData();

            var chat = Assert.Single(dal.LineChatItemList);
            Assert.Contains("Ann", chat.ContactNames);
            Assert.Equal(new[] { "Can you send the photos?", "Sending them tonight", "Thanks!" }, chat.MsgModelList.Select(m => m.MsgText).OrderBy(t => t));
            Assert.Equal("1700000200000", chat.MsgModelList.Single(m => m.MsgText == "Sending them tonight").MsgDate);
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
