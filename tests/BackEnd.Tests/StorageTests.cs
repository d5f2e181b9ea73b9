/*
 * Tests data containers and the helpers around them against a local folder, a local S3 endpoint
 * and Azure development storage. ConnectionString builds the string for each provider, and Open
 * opens and verifies a container. Most tests wrap that container in a SubContainer, which puts a
 * prefix before every item name. The theories take provider names from Providers or inline data,
 * so one test body runs per provider or per pair. Further tests cover named connections, the
 * storage log writer, the base log writer's nesting rules and the Util key and cipher helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WelsaRex;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Containers on a temp folder, on moto's S3 server and on azurite, as .ci/run starts them.
    /// </summary>
    public class StorageTests
    {
        /// <summary>
        /// Any provider name other than Disk and AmazonS3 falls to the Azure string. The Disk
        /// string makes a new temp folder on every call, so two calls with the same Name point at
        /// different folders. A test that must reach the same files twice therefore keeps one
        /// string.
        /// </summary>
        public static string ConnectionString(string Provider, string Name)
        {
            switch (Provider)
            {
                case "Disk": return "Provider='Disk';Timeout='10000';Container='" + TestHost.TempFolder() + "/" + Name + "';";
                case "AmazonS3": return "Provider='AmazonS3';AccessKey='test';SecretKey='test';ServiceURL='http://127.0.0.1:5123';Container='" + Name + "';";
                default: return "Provider='Azure';Timeout='10000';UseDevelopmentStorage='true';Container='" + Name + "';";
            }
        }

        static string NewName()
        {
            // "c" followed by 12 lowercase hex characters gives a name that starts with a letter
            // and holds only lowercase letters and digits.
            return "c" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        static DataContainer Open(string Provider, string Name = null, bool MustExist = false)
        {
            string Connection = ConnectionString(Provider, Name ?? NewName());
            DataContainer Container;
            // Both Open and Verify with MustExist false must succeed; the empty string passes no
            // key.
            Assert.True(DataContainer.Open(out Container, Connection).Success);
            Assert.True(DataContainer.Verify(Connection, MustExist, "").Success);
            return Container;
        }

        public static IEnumerable<object[]> Providers()
        {
            return new[] { new object[] { "Disk" }, new object[] { "AmazonS3" }, new object[] { "Azure" } };
        }

        [Theory, MemberData(nameof(Providers))]
        public void OpenAndVerify(string Provider)
        {
            string Name = NewName(), Connection = ConnectionString(Provider, Name);
            // A container with nothing in it yet fails Verify when it must exist, with code 2099,
            // but passes when it need not.
            Assert.Equal(2099, DataContainer.Verify(Connection, true, "").Code);
            Assert.True(DataContainer.Verify(Connection, false, "").Success);
            DataContainer Container;
            DataContainer.Open(out Container, Connection);
            // For Azure with development storage, StorageType starts with AzureTest.
            Assert.StartsWith(Provider == "Azure" ? "AzureTest" : Provider, Container.StorageType);
            // Writing one item makes the container exist, so the Verify that failed above now
            // succeeds.
            Assert.True(Container.SetItem("x", "text/plain", "a.txt"));
            Assert.True(DataContainer.Verify(Connection, true, "").Success);
            string Encrypted;
            // Verify also accepts the connection string encrypted under a key when it is given
            // that same key.
            Util.TripleDESEncrypt(out Encrypted, Connection, "0123456789abcdefghijklmn");
            Assert.True(DataContainer.Verify(Encrypted, true, "0123456789abcdefghijklmn").Success);
            Assert.False(DataContainer.Open(out Container, "Provider='Tape';Container='x';").Success);
        }

        [Theory, MemberData(nameof(Providers))]
        public void ItemsAreWrittenReadListedAndDeleted(string Provider)
        {
            string Name = NewName();
            // On S3 the container is a bucket followed by the folder in, and the other providers
            // take the plain name. Every item below then sits under docs/.
            SubContainer Sub = new SubContainer(Open(Provider, Provider == "AmazonS3" ? Name + "/in" : Name), "docs");
            string Text = "", Type = "";
            byte[] Bytes = null;
            Assert.True(Sub.SetItem("hello", "text/plain", "a/one.txt"));
            Assert.True(Sub.SetItem(new byte[] { 1, 2, 3 }, "application/octet-stream", "a/two.bin"));
            Assert.True(Sub.SetItem(new MemoryStream(Encoding.UTF8.GetBytes("streamed")), "text/plain", "b/three.txt"));
            string Source = Path.Combine(TestHost.TempFolder(), "four.txt");
            File.WriteAllText(Source, "0123456789");
            Assert.True(Sub.SetItemFromFile(Source, "text/x-own", "b/four.txt"));
            Assert.True(Sub.GetItem(ref Text, ref Type, "a/one.txt"));
            Assert.Equal("hello", Text);
            Assert.True(Sub.GetItem(ref Bytes, ref Type, "a/two.bin"));
            Assert.Equal(new byte[] { 1, 2, 3 }, Bytes);
            var Stream = new MemoryStream();
            double Length = 0;
            // WriteItemToStream copies the item into the given stream and reports its length and
            // type through the ref arguments.
            Assert.True(Sub.WriteItemToStream(Stream, ref Length, ref Type, "b/three.txt"));
            Assert.Equal("streamed", Encoding.UTF8.GetString(Stream.ToArray()));
            string Saved = Path.Combine(TestHost.TempFolder(), "saved.txt");
            Assert.True(Sub.SaveItemToFile("b/four.txt", Saved));
            Assert.Equal("0123456789", File.ReadAllText(Saved));

            Assert.True(Sub.ItemExists("a/one.txt"));
            Assert.False(Sub.ItemExists("a/none.txt"));
            Assert.Equal(10, Sub.ItemSize("b/four.txt"));
            // A window of five minutes either side allows for clock differences between this
            // machine and a storage service.
            Assert.InRange(Sub.ItemModifiedTime("b/four.txt"), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));
            DataItem Item;
            Assert.True(Sub.ReferenceItem(out Item, "a/one.txt"));
            // The Disk provider reports unknown/unknown instead of the type given when writing,
            // while the others return that type.
            Assert.Equal(Provider == "Disk" ? "unknown/unknown" : "text/plain", Item.ContentType);
            // Backslashes become slashes so Disk paths compare the same way on Windows. The S3
            // path names the bucket host followed by the folder in.
            Assert.EndsWith(Provider == "AmazonS3" ? Name + ".s3.amazonaws.com/in/docs/a/one.txt" : "docs/a/one.txt", Item.AbsolutePath.Replace('\\', '/'));
            Assert.True(Sub.ReferenceItem(out Item, "b/four.txt"));
            Assert.Equal(Provider == "Disk" ? "unknown/unknown" : "text/x-own", Item.ContentType);
            Assert.Equal(10, Item.Size);
            // Set overwrites the item with twelve zero bytes, which Get then returns.
            Assert.True(Item.Set(new MemoryStream(new byte[12]), "application/octet-stream"));
            Assert.True(Item.Get(ref Bytes, ref Type));
            Assert.Equal(12, Bytes.Length);
            if (Provider == "Disk")
            {
                // A file that another reader holds open can still be read, and a stream that
                // cannot seek can still be written.
                using (File.Open(Item.AbsolutePath.Substring("file://".Length), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    Assert.Equal("unknown/unknown", Item.ContentType);
                    Assert.True(Item.CallResult.Success, Item.CallResult.Text);
                }
                // A decompressing GZipStream cannot seek or report a length, and Set must still
                // store the unpacked text.
                var Zipped = new MemoryStream(DrasaFen.Util.GzipBlob(Encoding.UTF8.GetBytes("unzipped")));
                Assert.True(Item.Set(new System.IO.Compression.GZipStream(Zipped, System.IO.Compression.CompressionMode.Decompress), "text/plain"), Item.CallResult.Text);
                Assert.True(Item.Get(ref Text, ref Type));
                Assert.Equal("unzipped", Text);
            }

            string[] Listed;
            // Copying an item that does not exist fails.
            Assert.False(Sub.Container.CopyItemTo("none.txt", Sub.Container, "none2.txt"));
            Assert.True(Sub.ListItems(out Listed, "a/"));
            // Listed names keep the prefix given to ListItems. Their order is not fixed, so they
            // are sorted before comparing.
            Assert.Equal(new[] { "a/one.txt", "a/two.bin" }, Listed.OrderBy(Name => Name).ToArray());
            Assert.True(Sub.DeleteItem("a/one.txt"));
            Assert.False(Sub.ItemExists("a/one.txt"));
            Assert.True(Sub.Purge());
            Assert.True(Sub.ListItems(out Listed));
            Assert.Empty(Listed);
        }

        [Theory]
        [InlineData("Disk", "AmazonS3")]
        [InlineData("AmazonS3", "AmazonS3")]
        [InlineData("AmazonS3", "Azure")]
        [InlineData("Azure", "Azure")]
        [InlineData("Azure", "Disk")]
        public void ContentsAreCopiedAndOnlyNewerItemsOverwritten(string From, string To)
        {
            // When both providers match, source and target share one container and differ only in
            // the prefixes src/ and dst/. Otherwise the target opens a container of its own.
            var Source = new SubContainer(Open(From), "src");
            var Target = new SubContainer(From == To ? Source.Container : Open(To), "dst");
            Assert.True(Source.SetItem("one", "text/plain", "1.txt"));
            Assert.True(Source.SetItem("two", "text/plain", "2.txt"));
            Assert.True(Target.SetItem("seed", "text/plain", "seed.txt"));
            Assert.True(Source.CopyItemTo(Target, "1.txt"));
            string Text = "", Type = "";
            Assert.True(Target.GetItem(ref Text, ref Type, "1.txt"));
            Assert.Equal("one", Text);
            // Waiting over a second makes the target's rewrite of 1.txt newer than the copy, even
            // where modified times are kept only to the second.
            System.Threading.Thread.Sleep(1100);
            Assert.True(Target.SetItem("longer and newer", "text/plain", "1.txt"));
            // CopyNewContentsTo keeps the target's newer 1.txt and adds 2.txt, which the target
            // lacked.
            Assert.True(Source.CopyNewContentsTo(Target));
            Assert.True(Target.GetItem(ref Text, ref Type, "1.txt"));
            Assert.Equal("longer and newer", Text);
            Assert.True(Target.GetItem(ref Text, ref Type, "2.txt"));
            Assert.Equal("two", Text);
            Assert.True(Source.SetItem("changed", "text/plain", "2.txt"));
            Assert.True(Source.CopyContentsTo(Target));
            Assert.True(Target.GetItem(ref Text, ref Type, "2.txt"));
            Assert.Equal("changed", Text);

            // A target folder that is a file takes no copies, and both copies say so.
            string Blocker = Path.Combine(TestHost.TempFolder(), "file");
            File.WriteAllText(Blocker, "");
            DataContainer Broken;
            // The Disk container path is an existing plain file, so nothing can be created beneath
            // it.
            DataContainer.Open(out Broken, "Provider='Disk';Timeout='10000';Container='" + Blocker + "';");
            var Nowhere = new SubContainer(Broken, "dst");
            Assert.False(Source.CopyContentsTo(Nowhere));
            Assert.False(Source.CopyNewContentsTo(Nowhere));
            // The failure is recorded on the source's CallResult.
            Assert.True(Source.CallResult.Error);
        }

        [Theory]
        [InlineData("AmazonS3")]
        [InlineData("Azure")]
        public void LargeFilesAreUploadedInPartsWithProgress(string Provider)
        {
            var Container = Open(Provider);
            string Source = Path.Combine(TestHost.TempFolder(), "large.bin");
            // Twelve MiB plus 17 bytes, filled from a fixed seed so the data is the same on every
            // run.
            byte[] Data = new byte[12 * 1024 * 1024 + 17];
            new Random(1).NextBytes(Data);
            File.WriteAllBytes(Source, Data);
            DataItem Item;
            Assert.True(Container.ReferenceItem(out Item, "large.bin"));
            var Percentages = new List<int>();
            // The lock guards the list in case progress is reported from more than one thread.
            Item.UpdateProgress += (Sender, Task, Percentage, Done, Total) => { lock (Percentages) Percentages.Add(Percentage); };
            // The range starts at offset 1 and covers Data.Length - 1 bytes, so the stored item is
            // the file without its first byte.
            Assert.True(Item.SetFromFile(Source, "text/x-own", 1, Data.Length - 1), Item.CallResult.Text);
            byte[] Back = null;
            string Type = "";
            Assert.True(Item.Get(ref Back, ref Type));
            Assert.Equal(Data.Skip(1).ToArray(), Back);
            Assert.Equal("text/x-own", Type);
            // A report strictly between 0 and 100 shows that progress arrived during the upload,
            // not only at its ends.
            Assert.Contains(Percentages, Percentage => Percentage > 0 && Percentage < 100);
            if (Provider == "AmazonS3")
            {
                // A whole file goes through the transfer utility; a bucket that is not there fails it.
                DataContainer Missing;
                // Nothing is ever written under this new name, so its bucket does not exist when
                // the whole file is sent.
                DataContainer.Open(out Missing, ConnectionString(Provider, NewName()));
                Assert.True(Missing.ReferenceItem(out Item, "large.bin"));
                Assert.False(Item.SetFromFile(Source, "text/x-own"));
            }
        }

        [Fact]
        public void NamedConnectionsComeFromTheNameCache()
        {
            // Each line holds a name and a value separated by a tab, and lines are separated by CR
            // LF.
            var Cache = new NameCache("logs\t" + ConnectionString("Disk", "named") + "\r\nother\tvalue");
            Assert.True(Cache.CallResult.Success);
            // Names lists one name per line, two here, and a cache built from that list gives back
            // the same names.
            Assert.Equal(2, Cache.Names.Split(new[] { "\r\n" }, StringSplitOptions.None).Length);
            Assert.Equal(Cache.Names, new NameCache(Cache.Names).Names);
            SubContainer Sub;
            // The name is looked up with NamedConnectionPrefix in front of it, and p is the
            // sub-container prefix.
            Assert.True(SubContainer.Open(out Sub, Cache, NameCache.NamedConnectionPrefix + "logs", "p").Success);
            Assert.True(Sub.SetItem("x", "text/plain", "y.txt"));
            Assert.False(SubContainer.Open(out Sub, Cache, NameCache.NamedConnectionPrefix + "missing", "p").Success);
            // A failed open leaves the out argument null.
            Assert.Null(Sub);
            // A line without a tab and a name given twice each make the cache fail.
            Assert.False(new NameCache("no tab here").CallResult.Success);
            Assert.False(new NameCache("a\t1\r\na\t2").CallResult.Success);
        }

        [Theory]
        [InlineData("")]
        [InlineData("0123456789abcdefghijklmn")]
        public void StorageLogWriterSavesTheLog(string Key)
        {
            // The string is built once so that the writer and the check below reach the same temp
            // folder.
            string Connection = ConnectionString("Disk", "logs");
            using (var Log = new StorageLogWriter(Connection, "run/log.txt", Key))
            {
                // RecordContextEntry returns the nesting level, which RecordContextExit later
                // takes back.
                int Level = Log.RecordContextEntry("Import");
                Log.WriteLogEntry(A5LogWriter.LogEntryType.Warning, "{0} rows skipped", 2);
                Log.RecordContextExit(Level, "done", new CallResult());
                Assert.True(Log.Close().Success);
            }
            DataContainer Container;
            DataContainer.Open(out Container, Connection);
            DataItem Item;
            Container.ReferenceItem(out Item, "run/log.txt");
            byte[] Data = null;
            string Type = "", Text;
            Assert.True(Item.Get(ref Data, ref Type));
            // With no key the log is read as plain UTF-8; with a key it is stored encrypted and
            // decrypted with that key.
            if (Key == "") Text = Encoding.UTF8.GetString(Data);
            else Util.TripleDESDecrypt(out Text, Data, Key);
            Assert.Contains("Warning 2 rows skipped", Text);
            Assert.Contains("Import beginning at", Text);
            Assert.Contains("Result for Import done is Success", Text);
        }

        /// <summary>
        /// Keeps the log in a StringWriter, and Text reads what the base writer wrote through
        /// m_Writer. Saving and disposing do nothing, so the whole log stays readable afterwards.
        /// </summary>
        class MemoryLog : A5LogWriter.LogWriter
        {
            public MemoryLog() : base(new StringWriter()) { }
            public string Text { get { return m_Writer.ToString(); } }
            protected override void Dispose(bool Disposing) { }
            protected override CallResult SaveLogImpl() { return new CallResult(); }
        }

        [Fact]
        public void LogWriterNestsContextsAndKeepsTheWorstLevel()
        {
            var Log = new MemoryLog();
            int Outer = Log.RecordContextEntry("Outer");
            int Inner = Log.RecordContextEntry("Inner");
            // Levels count from 1, so the second open context is level 2.
            Assert.Equal(2, Inner);
            Log.WriteLogEntry(A5LogWriter.LogEntryType.Error, "bad");
            // Exiting Outer while Inner is still open writes a nesting error into the log instead
            // of throwing.
            Log.RecordContextExit(Outer, "early");
            Assert.Contains("Log error - expected to be at nesting level 1 but instead we are at nesting level 2", Log.Text);
            Assert.Contains("Error \tbad", Log.Text);
            Log.RecordContextExit(Outer, "");
            // These exits go past every open context, and the log records an exit with no matching
            // entry.
            Log.RecordContextExit(Outer, "");
            Assert.Contains("attempt to exit context but RecordEnterContext was not called", Log.Text);
        }

        [Fact]
        public void KeysAndCiphersRoundTrip()
        {
            // One of three is 33.33 percent and comes back as 33.
            Assert.Equal(33, Util.ComputePercentage(1, 3));
            Assert.NotEqual(Util.Generate3DESKeyString(), Util.Generate3DESKeyString());
            string Public, Private;
            Util.GenerateKeyPair(out Public, out Private);
            byte[] Sealed;
            Util.RSAEncrypt(out Sealed, "secret", Public);
            string Opened;
            Util.RSADecrypt(out Opened, Sealed, Private);
            Assert.Equal("secret", Opened);
            string Cipher;
            string Key = Util.GenerateTripleDESEncryptionKey();
            // Random bytes above 127 would all read back as '?': about half of the key.
            string Keys = Key + Util.GenerateTripleDESEncryptionKey() + Util.GenerateTripleDESEncryptionKey() + Util.GenerateTripleDESEncryptionKey();
            Assert.InRange(Keys.Count(Character => Character == '?'), 0, 24);
            // The same key both encrypts and decrypts, for the string here and for the file below.
            Util.TripleDESEncrypt(out Cipher, "plain text", Key);
            Util.TripleDESDecrypt(out Opened, Cipher, Key);
            Assert.Equal("plain text", Opened);
            string File1 = Path.Combine(TestHost.TempFolder(), "f"), File2 = File1 + ".enc", File3 = File1 + ".dec";
            File.WriteAllText(File1, "file body");
            Util.TripleDESEncryptFile(File1, File2, Key);
            Util.TripleDESDecryptFile(File2, File3, Key);
            Assert.Equal("file body", File.ReadAllText(File3));
            // MachineEncrypt and MachineDecrypt are string extension methods expected to
            // round-trip on the same machine.
            Assert.Equal("machine", "machine".MachineEncrypt().MachineDecrypt());
        }
    }
}
