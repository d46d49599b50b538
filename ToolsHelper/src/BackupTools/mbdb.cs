using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ToolsHelper.BackupTools
{
    /// <summary>
    /// One file record of a backup's Manifest.mbdb.
    /// </summary>
    public class MBFileRecord
    {
        /// <summary>
        /// SHA-1 hex of "Domain-Path": the name of the file's copy in the backup folder.
        /// </summary>
        public string key;
        public string Domain;
        public string Path;
        public string LinkTarget;
        public string DataHash;
        public string EncryptionKey;
        public ushort Mode;
        public long Inode;
        public uint UserId;
        public uint GroupId;
        public uint LastModified;
        public uint LastAccessed;
        public uint Created;
        public long FileLength;
        public byte Flag;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        /// <summary>
        /// The record's extended properties as "name=value" lines.
        /// </summary>
        public string data = "";
    }

    /// <summary>
    /// Reads Manifest.mbdb, the big-endian file list of backups made before iOS 10: the header
    /// "mbdb" 05 00, then per record the strings domain, path, link target, data hash and
    /// encryption key (16-bit length, 0xFFFF for none), mode, inode, user, group, three times,
    /// length, flag, and a counted list of name/value string pairs.
    /// </summary>
    public static class mbdb
    {
        /// <summary>
        /// Returns null when the folder has no Manifest.mbdb or its header is wrong; a record cut
        /// short by the end of the file is left out.
        /// </summary>
        public static List<MBFileRecord> ReadMBDB(string backupFolder)
        {
            string mbdbPath = System.IO.Path.Combine(backupFolder, "Manifest.mbdb");
            if (!File.Exists(mbdbPath))
            {
                return null;
            }
            byte[] buffer = File.ReadAllBytes(mbdbPath);
            if (buffer.Length < 6 || Encoding.ASCII.GetString(buffer, 0, 4) != "mbdb")
            {
                return null;
            }
            var records = new List<MBFileRecord>();
            int offset = 6;
            try
            {
                while (offset < buffer.Length)
                {
                    var record = new MBFileRecord();
                    record.Domain = ReadString(buffer, ref offset);
                    record.Path = ReadString(buffer, ref offset);
                    record.LinkTarget = ReadString(buffer, ref offset);
                    record.DataHash = ReadString(buffer, ref offset);
                    record.EncryptionKey = ReadString(buffer, ref offset);
                    record.Mode = BigEndianBitConverter.ToUInt16(buffer, offset);
                    record.Inode = BigEndianBitConverter.ToInt64(buffer, offset + 2);
                    record.UserId = BigEndianBitConverter.ToUInt32(buffer, offset + 10);
                    record.GroupId = BigEndianBitConverter.ToUInt32(buffer, offset + 14);
                    record.LastModified = BigEndianBitConverter.ToUInt32(buffer, offset + 18);
                    record.LastAccessed = BigEndianBitConverter.ToUInt32(buffer, offset + 22);
                    record.Created = BigEndianBitConverter.ToUInt32(buffer, offset + 26);
                    record.FileLength = BigEndianBitConverter.ToInt64(buffer, offset + 30);
                    record.Flag = buffer[offset + 38];
                    int propertyCount = buffer[offset + 39];
                    offset += 40;
                    var data = new StringBuilder();
                    for (int i = 0; i < propertyCount; i++)
                    {
                        string name = ReadString(buffer, ref offset);
                        string value = ReadString(buffer, ref offset);
                        record.Properties[name] = value;
                        data.Append(name).Append('=').Append(value).Append('\n');
                    }
                    record.data = data.ToString();
                    record.key = Sha1Hex(record.Domain + "-" + record.Path);
                    records.Add(record);
                }
            }
            catch (IndexOutOfRangeException)
            {
                // The last record runs past the end of the file.
            }
            return records;
        }

        private static string ReadString(byte[] buffer, ref int offset)
        {
            ushort length = BigEndianBitConverter.ToUInt16(buffer, offset);
            offset += 2;
            if (length == 0xFFFF)
            {
                return "";
            }
            if (offset + length > buffer.Length)
            {
                throw new IndexOutOfRangeException();
            }
            string value = Encoding.UTF8.GetString(buffer, offset, length);
            offset += length;
            return value;
        }

        private static string Sha1Hex(string text)
        {
            return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }
    }
}
