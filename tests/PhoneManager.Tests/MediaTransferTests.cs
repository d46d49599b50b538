using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdCommLibrary.Communicate.AppAtta;
using AdCommLibrary.Communicate.Audio;
using AdCommLibrary.Communicate.Document;
using AdCommLibrary.Communicate.Photo;
using AdCommLibrary.Communicate.Video;
using AdCommLibrary.Model;
using Xunit;

namespace PhoneManager.Tests
{
    [Collection("phone")]
    public class MediaTransferTests
    {
        private const string Storage = "/storage/emulated/0";
        private readonly PhoneStub phones;
        private readonly string work = Path.Combine(Path.GetTempPath(), "media-" + System.Guid.NewGuid().ToString("N"));

        public MediaTransferTests(PhoneStub phones)
        {
            this.phones = phones;
        }

        /// <summary>A phone holding the given files, keyed by path under its shared storage.</summary>
        private string PhoneWith(string serial, Dictionary<string, byte[]> files)
        {
            string folder = phones.AddRunningPhone(serial);
            foreach (var file in files)
            {
                string path = Path.Combine(folder, "fs", (Storage + "/" + file.Key).TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, file.Value);
            }
            return folder;
        }

        private static byte[] Bytes(int seed, int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * seed + seed)).ToArray();
        }

        private string LocalFile(string name, byte[] content)
        {
            Directory.CreateDirectory(Path.Combine(work, "in"));
            File.WriteAllBytes(Path.Combine(work, "in", name), content);
            return Path.Combine(work, "in", name);
        }

        [Fact]
        public void PhotosAreQueriedWithThumbnailsExportedImportedAndDeleted()
        {
            string folder = PhoneWith("PIC1", new Dictionary<string, byte[]> {
                { "DCIM/Camera/a.jpg", Bytes(3, 300000) }, { "DCIM/Camera/b.png", Bytes(5, 2000) }, { ".recycle/old.jpg", Bytes(2, 50) } });
            ADPhoto photo = new ADPhoto("PIC1");
            List<PhotoModel> first = photo.Query<List<PhotoModel>>();
            string thumbs = Path.Combine(folder, "fs/storage/emulated/0/DCIM/.thumbnails");
            Directory.CreateDirectory(thumbs);
            File.WriteAllBytes(Path.Combine(thumbs, first.Single(p => p.name == "a.jpg").id + ".jpg"), Bytes(7, 100));
            string target = Path.Combine(work, "not", "yet");

            List<PhotoModel> photos = photo.Query<List<PhotoModel>>();
            PhotoModel a = photos.Single(p => p.name == "a.jpg");
            byte[] thumbnail = photo.GetThumbnailData(a.thmburl, a.imageurl);
            byte[] original = photo.GetThumbnailData_ExportFileBytes(a.thmburl, a.imageurl);
            string exported = photo.Export(target, photos);
            photo.Export(target, photos.Where(p => p.name == "b.png").ToList());
            string imported = photo.Import(new List<string> { LocalFile("c.jpg", Bytes(11, 3000000)), LocalFile("d.png", Bytes(13, 10)) });
            string deleted = photo.Delete(new List<PhotoModel> { a });

            Assert.Equal(3, photos.Count);
            Assert.True(photos.Single(p => p.name == "old.jpg").isDelete);
            Assert.False(a.isDelete);
            Assert.True(a.existThmb && a.existimage);
            Assert.Equal(Bytes(7, 100), thumbnail);
            Assert.Equal(Bytes(3, 300000), original);
            Assert.Equal("success", exported);
            Assert.Equal(Bytes(3, 300000), File.ReadAllBytes(Path.Combine(target, "a.jpg")));
            Assert.Equal(Bytes(5, 2000), File.ReadAllBytes(Path.Combine(target, "b.png")));
            Assert.Equal(Bytes(5, 2000), File.ReadAllBytes(Path.Combine(target, "b(1).png")));
            Assert.Equal("0000", imported);
            Assert.Equal(Bytes(11, 3000000), File.ReadAllBytes(Path.Combine(folder, "fs/storage/emulated/0/Pictures/c.jpg")));
            Assert.Equal(Bytes(13, 10), File.ReadAllBytes(Path.Combine(folder, "fs/storage/emulated/0/Pictures/d.png")));
            Assert.Equal("0000", deleted);
            Assert.False(File.Exists(Path.Combine(folder, "fs/storage/emulated/0/DCIM/Camera/a.jpg")));
            Assert.Equal(new[] { "b.png", "c.jpg", "d.png", "old.jpg" }, photo.Query<List<PhotoModel>>().Select(p => p.name).OrderBy(n => n));
        }

        [Fact]
        public void VideosAreQueriedExportedImportedAndDeleted()
        {
            string folder = PhoneWith("VID1", new Dictionary<string, byte[]> {
                { "Movies/v1.mp4", Bytes(3, 50000) }, { "DCIM/Camera/v2.mp4", Bytes(9, 700) } });
            ADVideo video = new ADVideo("VID1");

            List<VideoModel> videos = video.Query<List<VideoModel>>();
            string exported = video.Export(work, videos);
            string imported = video.Import(new List<string> { LocalFile("new.mp4", Bytes(17, 4000)), LocalFile("v1.mp4", Bytes(19, 40)) });
            string deleted = video.Delete(videos.Where(v => v.name == "v2.mp4").ToList());

            Assert.Equal(new[] { "v2.mp4", "v1.mp4" }, videos.Select(v => v.name));
            Assert.Equal("success", exported);
            Assert.Equal(Bytes(3, 50000), File.ReadAllBytes(Path.Combine(work, "v1.mp4")));
            Assert.Equal(Bytes(9, 700), File.ReadAllBytes(Path.Combine(work, "v2.mp4")));
            Assert.Equal("0000", imported);
            Assert.Equal(Bytes(17, 4000), File.ReadAllBytes(Path.Combine(folder, "fs/storage/emulated/0/Movies/new.mp4")));
            Assert.Equal(Bytes(19, 40), File.ReadAllBytes(Path.Combine(folder, "fs/storage/emulated/0/Movies/v1(1).mp4")));
            Assert.Equal("success", deleted);
            Assert.Equal(3, video.Query<List<VideoModel>>().Count);
        }

        /// <summary>A second of silence, its artist (TPE1) and album (TALB) in an ID3v2.3 tag in an "id3 " chunk.</summary>
        private static byte[] TaggedWav(string artist, string album)
        {
            var wav = new MemoryStream();
            var writer = new BinaryWriter(wav);
            var ascii = System.Text.Encoding.ASCII;
            byte[] frames = new[] { ("TPE1", artist), ("TALB", album) }.SelectMany(tag =>
            {
                byte[] text = ascii.GetBytes("\0" + tag.Item2);
                return ascii.GetBytes(tag.Item1).Concat(new byte[] { 0, 0, 0, (byte)text.Length, 0, 0 }).Concat(text);
            }).ToArray();
            writer.Write(ascii.GetBytes("RIFF"));
            writer.Write(0);
            writer.Write(ascii.GetBytes("WAVEfmt "));
            writer.Write(16); writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
            writer.Write(ascii.GetBytes("data"));
            writer.Write(16000);
            writer.Write(new byte[16000]);
            writer.Write(ascii.GetBytes("id3 "));
            writer.Write(frames.Length + 10);
            writer.Write(ascii.GetBytes("ID3\x03\0\0"));
            writer.Write(new byte[] { 0, 0, (byte)(frames.Length >> 7), (byte)(frames.Length & 0x7F) });
            writer.Write(frames);
            if (frames.Length % 2 == 1) writer.Write((byte)0);
            writer.Seek(4, SeekOrigin.Begin);
            writer.Write((int)wav.Length - 8);
            return wav.ToArray();
        }

        [Fact]
        public void AudioIsQueriedExportedAndImported()
        {
            string folder = PhoneWith("AUD1", new Dictionary<string, byte[]> {
                { "Music/one.mp3", Bytes(3, 1000) }, { "Music/two.mp3", Bytes(4, 2000) } });
            ADAudio audio = new ADAudio("AUD1");

            List<AudioTrack> tracks = audio.Query<List<AudioTrack>>();
            string exported = audio.Export(work, tracks);
            string imported = audio.Import(new List<string> { LocalFile("three.mp3", Bytes(5, 3000)), LocalFile("four.mp3", Bytes(6, 4000)),
                LocalFile("five.wav", TaggedWav("Cara Tester", "Night Songs")) });
            AudioTrack five = audio.Query<List<AudioTrack>>().Single(t => t.name == "five.wav");

            Assert.Equal(new[] { "one.mp3", "two.mp3" }, tracks.Select(t => t.name));
            Assert.Equal(Bytes(3, 1000), File.ReadAllBytes(Path.Combine(work, "one.mp3")));
            Assert.Equal(Bytes(4, 2000), File.ReadAllBytes(Path.Combine(work, "two.mp3")));
            Assert.StartsWith("0000", imported);
            Assert.Equal(Bytes(5, 3000), File.ReadAllBytes(Path.Combine(folder, "fs/storage/emulated/0/Music/three.mp3")));
            Assert.Equal(Bytes(6, 4000), File.ReadAllBytes(Path.Combine(folder, "fs/storage/emulated/0/Music/four.mp3")));
            Assert.NotNull(exported);
            Assert.Equal("Cara Tester", five.singer);
            Assert.Equal("Night Songs", five.album);
        }

        [Fact]
        public void DocumentsAreQueriedCountedAndExported()
        {
            PhoneWith("DOC1", new Dictionary<string, byte[]> {
                { "Download/report.pdf", Bytes(3, 5000) }, { "Download/notes.txt", Bytes(4, 20) }, { "top.txt", Bytes(5, 9) } });
            ADDocument documents = new ADDocument("DOC1");
            int counted = 0;
            documents.CountChanged += () => counted++;

            List<DocumentModel> found = documents.Query<List<DocumentModel>>();
            List<DocumentModel> files = found.Where(d => d.isFile && d.parentName == "Download").ToList();
            documents.Export(work, files);
            documents.ExportComplete();
            string again = documents.Export(Path.Combine(work, "again"), files);
            documents.ExportComplete();

            Assert.Equal(new[] { "notes.txt", "report.pdf" }, files.Select(d => d.fileName));
            Assert.Contains(found, d => !d.isFile && d.fileName == "Download");
            Assert.Equal(2, counted);
            Assert.Equal(Bytes(3, 5000), File.ReadAllBytes(Path.Combine(work, "report.pdf")));
            Assert.Equal(Bytes(4, 20), File.ReadAllBytes(Path.Combine(work, "notes.txt")));
            Assert.Equal("sucess", again);
            Assert.Equal(Bytes(3, 5000), File.ReadAllBytes(Path.Combine(work, "again", "report.pdf")));
        }

        [Fact]
        public void WhatsAppAndLineAttachmentsAreQueriedShownAndExported()
        {
            PhoneWith("APP1", new Dictionary<string, byte[]> {
                { "WhatsApp/Media/WhatsApp Images/w1.jpg", Bytes(3, 800) }, { "WhatsApp/Media/WhatsApp Documents/w2.pdf", Bytes(4, 900) },
                { "LINE/101", Bytes(5, 1000) }, { "LINE/102", Bytes(6, 1100) } });
            ADWhatsAppAtta whatsApp = new ADWhatsAppAtta("APP1");
            ADLineAttach line = new ADLineAttach("APP1");
            int exportedCount = 0;

            List<DocumentModel> attachments = whatsApp.Query<List<DocumentModel>>().Where(d => d.isFile).ToList();
            whatsApp.Export(Path.Combine(work, "wa"), attachments, ref exportedCount);
            line.Export(Path.Combine(work, "line"), new List<string> { Storage + "/LINE/101", Storage + "/LINE/102" });

            Assert.Equal(new[] { "w2.pdf", "w1.jpg" }, attachments.Select(d => d.fileName));
            Assert.Equal(Bytes(3, 800), whatsApp.GetThumbnailData(null, attachments[1].filePath));
            Assert.Equal(2, exportedCount);
            Assert.Equal(Bytes(4, 900), File.ReadAllBytes(Path.Combine(work, "wa", "w2.pdf")));
            Assert.Equal(Bytes(5, 1000), line.GetImageAttachment(Storage + "/LINE/101"));
            Assert.Equal(Bytes(6, 1100), File.ReadAllBytes(Path.Combine(work, "line", "102.jpg")));
        }

        [Fact]
        public void ASkippedTransferMovesNothing()
        {
            PhoneWith("SKIP1", new Dictionary<string, byte[]> { { "Movies/a.mp4", Bytes(3, 100) }, { "Movies/b.mp4", Bytes(4, 100) } });
            ADVideo video = new ADVideo("SKIP1");
            List<VideoModel> videos = video.Query<List<VideoModel>>();

            video.IsSkip = true;
            video.Export(work, videos);

            Assert.Empty(Directory.GetFiles(work));
        }
    }
}
