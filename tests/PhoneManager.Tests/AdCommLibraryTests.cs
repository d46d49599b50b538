using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdCommLibrary.Communicate.Calendar;
using AdCommLibrary.Communicate.Call;
using AdCommLibrary.Communicate.Contact;
using AdCommLibrary.Communicate.Devices;
using AdCommLibrary.Communicate.Log;
using AdCommLibrary.Communicate.SMS;
using AdCommLibrary.Model;
using Xunit;

namespace PhoneManager.Tests
{
    [Collection("phone")]
    public class AdCommLibraryTests
    {
        private readonly PhoneStub phones;

        public AdCommLibraryTests(PhoneStub phones)
        {
            this.phones = phones;
        }

        [Fact]
        public void DeviceShakesHandsAndReportsInfoAndStorage()
        {
            phones.AddRunningPhone("DEV1", ("device.json", new { model = "Pixel" }),
                ("storage.json", new object[] { new { name = "internal" }, new { name = "sdcard" } }));
            ADDevice device = new ADDevice("DEV1", new DeviceInfo());

            Assert.True(device.ShakeHandDevice());
            Assert.Equal(0, device.Query<int>());
            Assert.Equal("DEV1", device.DeviceData.DeviceBaseData.phoneNumber);
            Assert.Equal(2, device.DeviceData.DeviceStorage.Count);
        }

        [Fact]
        public void ContactsAreQueriedWithHeadImagesImportedAndDeleted()
        {
            string folder = phones.AddRunningPhone("CON1", ("contacts.json", new object[] {
                new { id = "1", isImage = true, displayname = new { value = "Ann" } },
                new { id = "2", isImage = false, displayname = new { value = "Bob" } } }));
            Directory.CreateDirectory(Path.Combine(folder, "contact_photos"));
            File.WriteAllBytes(Path.Combine(folder, "contact_photos", "1.jpg"), new byte[] { 0xFF, 0xD8, 1, 2, 3, 4 });
            ADContact contacts = new ADContact("CON1");

            List<ContactModel> before = contacts.Query<List<ContactModel>>();
            string imported = contacts.Import(new List<ContactModel> { new ContactModel { displayname = new StringValues { value = "Cid" } } });
            string deleted = contacts.Delete(before.Where(c => c.id == "2").ToList());
            List<ContactModel> after = contacts.Query<List<ContactModel>>();

            Assert.Equal(new[] { "Ann", "Bob" }, before.Select(c => c.displayname.value));
            Assert.Equal(new byte[] { 0xFF, 0xD8, 1, 2, 3, 4 }, before[0].contactPhoto);
            Assert.Null(before[1].contactPhoto);
            Assert.Equal("0000", imported);
            Assert.Equal("0000", deleted);
            Assert.Equal(new[] { "Ann", "Cid" }, after.Select(c => c.displayname.value));
            Assert.Equal("0001", contacts.Import(new List<CallModel>()));
            Assert.Equal("0002", contacts.Delete(new List<ContactModel>()));
            Assert.Equal("0000|FAILED:1", contacts.Delete(before.Where(c => c.id == "2").ToList()));
            Assert.Equal("0001", contacts.Import(new List<ContactModel> { new ContactModel() }));
        }

        [Fact]
        public void SmsThreadsAttachmentsImportAndDefaultApp()
        {
            string folder = phones.AddRunningPhone("SMS1", ("sms.json", new object[] {
                new { contactId = 7, threadsname = "Ann", smsList = new[] { new { address = "555", body = "hi", date = 1L, type = 1 } } },
                new { contactId = 8, threadsname = "Bob", smsList = new[] { new { address = "556", body = "yo", date = 2L, type = 2 } } } }));
            Directory.CreateDirectory(Path.Combine(folder, "contact_photos"));
            Directory.CreateDirectory(Path.Combine(folder, "sms_attachments"));
            File.WriteAllBytes(Path.Combine(folder, "contact_photos", "7.png"), new byte[] { 9, 8, 7, 6, 5 });
            File.WriteAllBytes(Path.Combine(folder, "sms_attachments", "42"), new byte[] { 1, 2, 3, 4, 5, 6 });
            ADSMS sms = new ADSMS("SMS1");
            List<ThreadsEntity> announced = new List<ThreadsEntity>();
            sms.GetNewMessageEvent += announced.Add;

            List<ThreadsEntity> threads = sms.Query<List<ThreadsEntity>>();

            Assert.Equal(new[] { "Ann", "Bob" }, threads.Select(t => t.threadsname));
            Assert.Equal(2, announced.Count);
            Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, threads[0].headerImage);
            Assert.Null(threads[1].headerImage);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, sms.GetMsgAttachment(null, "42"));
            Assert.Equal("0001", sms.CheckAPKIsSMSDefault());
            Assert.Equal("0000", sms.ResetDefaultSMSApp());
            Assert.Equal("0000", sms.CheckAPKIsSMSDefault());
            Assert.Equal("0000", sms.Import(new List<ThreadsEntity> { new ThreadsEntity { threadsname = "Cid", smsList = new List<SmsEntity> { new SmsEntity { body = "new" } } } }));
            Assert.Equal("Cid", new ADSMS("SMS1").Query<List<ThreadsEntity>>().Last().threadsname);
            Assert.Equal("0001", sms.Import(new List<ContactModel>()));
        }

        [Fact]
        public void CallLogIsQueriedImportedAndDeleted()
        {
            phones.AddRunningPhone("CALL1", ("calllog.json", new object[] {
                new { id = "1", number = "555", duration = "30", Date = "1700000000000", type = "1" },
                new { id = "2", number = "556", duration = "0", Date = "1700000001000", type = "3" } }));
            ADCallLog calls = new ADCallLog("CALL1");

            List<CallModel> before = calls.Query<List<CallModel>>();
            string imported = calls.Import(new List<CallModel> { new CallModel { number = "557", duration = "5", Date = "1700000002000", type = "2" } });
            string deleted = calls.Delete(before.Take(1).ToList());
            List<CallModel> after = calls.Query<List<CallModel>>();

            Assert.Equal(new[] { "555", "556" }, before.Select(c => c.number));
            Assert.Equal("0000", imported);
            Assert.Equal("0000", deleted);
            Assert.Equal(new[] { "556", "557" }, after.Select(c => c.number));
        }

        [Fact]
        public void CalendarEventsGoToTheirCalendarsAndAreImportedAndDeleted()
        {
            phones.AddRunningPhone("CAL1",
                ("calendars.json", new object[] { new { id = "1", displayName = "Home" }, new { id = "2", displayName = "Work" } }),
                ("events.json", new object[] {
                    new { id = "10", calendarId = "1", title = "Dentist", dtstart = 1L, dtend = 2L },
                    new { id = "11", calendarId = "2", title = "Standup", dtstart = 3L, dtend = 4L } }));
            ADCalendar calendar = new ADCalendar("CAL1");

            List<CalendarDataModel> before = calendar.Query<List<CalendarDataModel>>();
            string imported = calendar.Import(new List<CalendarEventModel> {
                new CalendarEventModel { calendarId = "2", title = "Review", description = "", dtstart = 5, dtend = 6 },
                new CalendarEventModel { calendarId = "9", title = "Lost", description = "", dtstart = 5, dtend = 6 } });
            string deleted = calendar.Delete(before[0].calendarEventList);
            List<CalendarDataModel> after = calendar.Query<List<CalendarDataModel>>();

            Assert.Equal("Dentist", before[0].calendarEventList.Single().title);
            Assert.Equal("Dentist", Newtonsoft.Json.JsonConvert.DeserializeObject<List<CalendarDataModel>>(
                Newtonsoft.Json.JsonConvert.SerializeObject(before))[0].calendarEventList.Single().title);
            Assert.Equal("Standup", before[1].calendarEventList.Single().title);
            Assert.Equal("0000|FAILED:1", imported);
            Assert.Equal("0000", deleted);
            Assert.Empty(after[0].calendarEventList);
            Assert.Equal(new[] { "Standup", "Review" }, after[1].calendarEventList.Select(e => e.title));
            Assert.Equal("0001", calendar.Delete(new List<CallModel>()));
            Assert.Equal("0002", calendar.Delete(new List<CalendarEventModel>()));
        }

        [Fact]
        public void LogLinesAreQueried()
        {
            phones.AddRunningPhone("LOG1", ("log.json", new[] { "started", "listening" }));

            Assert.Equal(new List<string> { "started", "listening" }, new ADLog("LOG1").Query<List<string>>());
        }

        [Fact]
        public void APhoneWithoutTheCompanionRunningGivesFalseAndNoData()
        {
            phones.AddPhone("IDLE1", "device", ARUsbLibrary.AdbTool.AdbHelper.PackageName);

            Assert.False(new ADDevice("IDLE1", new DeviceInfo()).ShakeHandDevice());
            Assert.Null(new ADCallLog("IDLE1").Query<List<CallModel>>());
        }
    }
}
