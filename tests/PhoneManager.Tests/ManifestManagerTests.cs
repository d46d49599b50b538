using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using ToolsHelper.BackupTools;
using Xunit;

namespace PhoneManager.Tests
{
    public class ManifestManagerTests
    {
        private static void WriteString(List<byte> bytes, string value)
        {
            if (value == null)
            {
                bytes.Add(0xFF);
                bytes.Add(0xFF);
                return;
            }
            byte[] data = Encoding.UTF8.GetBytes(value);
            bytes.Add((byte)(data.Length >> 8));
            bytes.Add((byte)data.Length);
            bytes.AddRange(data);
        }

        private static void WriteRecord(List<byte> bytes, string domain, string path, long length, params string[] properties)
        {
            WriteString(bytes, domain);
            WriteString(bytes, path);
            WriteString(bytes, null);
            WriteString(bytes, null);
            WriteString(bytes, null);
            var fixedPart = new byte[40];
            fixedPart[0] = 0x81; fixedPart[1] = 0xA4; // mode
            for (int i = 0; i < 8; i++) fixedPart[30 + i] = (byte)(length >> (8 * (7 - i)));
            fixedPart[39] = (byte)(properties.Length / 2);
            bytes.AddRange(fixedPart);
            foreach (var property in properties) WriteString(bytes, property);
        }

        private static string NewBackupFolder(Action<List<byte>> records)
        {
            string folder = Path.Combine(Path.GetTempPath(), "mbdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var bytes = new List<byte>(Encoding.ASCII.GetBytes("mbdb"));
            bytes.Add(5);
            bytes.Add(0);
            records(bytes);
            File.WriteAllBytes(Path.Combine(folder, "Manifest.mbdb"), bytes.ToArray());
            return folder;
        }

        private static string Sha1(string text) =>
            Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        [Fact]
        public void ReadManifestDataBase_GroupsMbdbRecordsByDomain()
        {
            string folder = NewBackupFolder(bytes =>
            {
                WriteRecord(bytes, "HomeDomain", "Library/SMS/sms.db", 5, "color", "blue");
                WriteRecord(bytes, "HomeDomain", "Library/Notes/notes.sqlite", 0);
                WriteRecord(bytes, "CameraRollDomain", "Media/DCIM/100APPLE/IMG_0001.JPG", 3);
            });
            string smsKey = Sha1("HomeDomain-Library/SMS/sms.db");
            File.WriteAllBytes(Path.Combine(folder, smsKey), new byte[] { 1, 2, 3, 4, 5 });

            var manager = new ManifestManager(folder) { iosVersion = new Version(9, 3) };
            var domains = manager.ReadManifestDataBase();

            Assert.Equal(2, domains.Count);
            Assert.Equal(2, domains["HomeDomain"].Count);
            var sms = domains["HomeDomain"][0];
            Assert.Equal(smsKey, sms.Filekey);
            Assert.Equal("Library/SMS/sms.db", sms.FilePath);
            Assert.Equal("sms.db", sms.FileName);
            Assert.True(sms.IsFileExist);
            Assert.Equal(5, sms.FileSize);
            Assert.Equal("color=blue\n", sms.Data);
            Assert.Equal(5, sms.MbFileRecord.FileLength);
            var photo = Assert.Single(domains["CameraRollDomain"]);
            Assert.Equal(Sha1("CameraRollDomain-Media/DCIM/100APPLE/IMG_0001.JPG"), photo.Filekey);
            Assert.False(photo.IsFileExist);
            Assert.Equal(3, manager.MbFileModelList.Count);
        }

        [Fact]
        public void ReadManifestDataBase_MissingOrTruncatedManifest()
        {
            string empty = Path.Combine(Path.GetTempPath(), "mbdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            var manager = new ManifestManager(empty) { iosVersion = new Version(8, 0) };
            Assert.Empty(manager.ReadManifestDataBase());

            string truncated = NewBackupFolder(bytes =>
            {
                WriteRecord(bytes, "HomeDomain", "Library/SMS/sms.db", 5);
                WriteRecord(bytes, "HomeDomain", "Library/Notes/notes.sqlite", 0);
                bytes.RemoveRange(bytes.Count - 10, 10);
            });
            manager = new ManifestManager(truncated) { iosVersion = new Version(8, 0) };
            var record = Assert.Single(manager.ReadManifestDataBase()["HomeDomain"]);
            Assert.Equal("Library/SMS/sms.db", record.FilePath);
        }
    }
}
