/*
 * Pins the behavior of shared helpers by comparing hard-coded inputs with their expected outputs.
 * The helpers covered are the Util string, number, date and encoding functions, the DataCache and
 * A5FileCache caches, and QR code output, which is checked by decoding it back with ZXing. Host
 * services that need Windows or missing assemblies are expected to report an error result or
 * throw. Facts that touch the disk get a scratch folder from TestHost.TempFolder, and no Fact
 * depends on another.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using A5.Extensions.QRCode;
using DrasaFen;
using Xunit;

namespace BackEnd.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void StringFunctions()
        {
            Assert.Equal(4, Util.At("b", "abcb", -1));
            Assert.Equal(2, Util.At("b", "abcb", -2));
            Assert.Equal(0, Util.At("b", "abcb", -3));
            Assert.Equal(4, Util.At("B", "abcb", 2));
            Assert.Equal(0, Util.AtC("B", "abcb"));
            // Matches do not overlap: "aaaa" holds two separate "aa", not the three that
            // overlapping matching would count.
            Assert.Equal(2, Util.Occurs("aa", "aaaa"));
            // The fourth argument makes matching ignore case, since "B" finds the lowercase b's.
            // The fifth is the occurrence where replacing starts: with 2 the first b is kept,
            // giving "abcx".
            Assert.Equal("axcx", Util.ReplaceAll("abcb", "B", "x", true, 1));
            Assert.Equal("abcx", Util.ReplaceAll("abcb", "b", "x", false, 2));
            Assert.Equal("xbcb", Util.ReplaceAll("abcb", "a", "x", false, 1, 1));
            Assert.Equal("a+b+c+d", Util.ReplaceAll("a-b-c-d", "-", "+"));
            Assert.Equal("1 1 1", Util.ReplaceAllCI("One one ONE", "one", "1"));
            Assert.Equal("two", Util.Word("one,two,three", 2, ","));
            // The trailing comma does not add an empty fourth word.
            Assert.Equal(3, Util.WordCount("a,b,c,", ","));
            Assert.Equal("ab", Util.Left("abc", 2));
            Assert.Equal("bc", Util.Right("abc", 2));
            // Pads with spaces on the left up to the width of 3.
            Assert.Equal("  7", Util.PadLeft("7", 3));
            Assert.True(Util.InList("b", "a", "b"));
            // The result is wrapped in double quotes, and each inner quote gets a backslash.
            Assert.Equal("\"say \\\"hi\\\"\"", Util.Quote("say \"hi\""));
            // Both lists are split on CRLF and paired by position. The empty entries line up with
            // each other and change nothing, so a becomes 1, b becomes 2 and c becomes 3.
            Assert.Equal("1 2 3", Util.ReplaceAllMultiple("a b c", "a\r\n\r\nb\r\nc", "1\r\n\r\n2\r\n3"));
            // Word numbers count from 1: position 2 lies in "ab" and position 5 in "cd".
            Assert.Equal(1, Util.WordIndexFromCharacterIndex("ab,cd", 2, ","));
            Assert.Equal(2, Util.WordIndexFromCharacterIndex("ab,cd", 5, ","));
            Assert.Equal("&lt;b&gt;", Util.HTMLEscape("<b>"));
        }

        [Fact]
        public void NumbersDatesAndConversions()
        {
            // Leading spaces are skipped and reading stops at the first character that is not part
            // of the number, so " 12.5kg" gives 12.5.
            Assert.Equal(12.5, Util.Val(" 12.5kg"));
            Assert.Equal(-2.5, Util.Val("-2.5"));
            Assert.False(Util.CharacterToLogical(""));
            Assert.Equal(TimeSpan.FromHours(9), Util.CharacterToTime("9"));
            // A nonzero number converts to true. The "C" conversions below are compared with
            // ToString rather than a literal, so they hold under any current culture.
            Assert.Equal(true, Util.ConvertType(2.0, "L"));
            Assert.Equal(1.5.ToString(), Util.ConvertType(1.5, "C"));
            Assert.Equal(new DateTime(2009, 3, 15).ToString(), Util.ConvertType(new DateTime(2009, 3, 15), "C"));
            // An eight-digit date with no separators is not parsed and throws instead.
            Assert.ThrowsAny<FormatException>(() => Util.CharacterToDate("20090315"));
            Assert.Equal(3.14, Util.Round(3.14159, 2));
            Assert.True(Util.Between(5, 1, 10));
            // January 31 plus two months keeps day 31, because March has 31 days.
            Assert.Equal(new DateTime(2024, 3, 31), Util.AddMonths(new DateTime(2024, 1, 31), 2));
            Assert.True(Util.CharacterToLogical(".T."));
            Assert.False(Util.CharacterToLogical("no"));
            Assert.Equal("03/15/2009", DateFormatter.FormatDate(new DateTime(2009, 3, 15)));
            Assert.Equal("15-03-2009", DateFormatter.FormatDate(new DateTime(2009, 3, 15), "2-"));
            // An unknown format string falls back to the same month/day/year output as no format
            // at all.
            Assert.Equal("03/15/2009", DateFormatter.FormatDate(new DateTime(2009, 3, 15), "no such format"));
        }

        [Fact]
        public void EncodingsRoundTrip()
        {
            // Each byte becomes two lowercase hex digits, so 10 is written "0a" and not "a".
            Assert.Equal("0aff", Util.ToHex(new byte[] { 10, 255 }));
            // With an odd number of digits the last one forms a byte of its own: "abc" gives 0xAB,
            // then 0x0C.
            Assert.Equal(new byte[] { 0xAB, 0x0C }, Util.FromHex("abc"));
            // The fraction is dropped, not rounded: 255.7 becomes 255, which is "ff", while
            // rounding would have given "100".
            Assert.Equal("ff", Util.ToHex(255.7));
            byte[] Data = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog, 1234567890 times!");
            string Uu = Util.UUEncode(Data);
            // UUEncodeLength must predict the encoded length exactly.
            Assert.Equal((int)Util.UUEncodeLength(Data), Uu.Length);
            byte[] Back = Util.UUDecode(Uu);
            // Decoding may return padding bytes past the input, so only the first Data.Length
            // bytes are compared.
            Assert.Equal(Data, new ArraySegment<byte>(Back, 0, Data.Length));
            Assert.Equal("aGVsbG8=", Util.Base64Encode(Encoding.ASCII.GetBytes("hello")));
            Assert.Equal("5d41402abc4b2a76b9719d911017c592", Util.MD5String("hello").ToLower());
            // The "I" option makes the match ignore case; without it, "^A" does not match "abc".
            Assert.True(Util.RegExMatch("^A", "abc", "I"));
            Assert.False(Util.RegExMatch("^A", "abc"));
            // Each piece of the split is put in place of the * in the template, and the results
            // are joined.
            Assert.Equal("[a][b]", Util.RegExSplit(",", "a,b", "[*]"));
            Assert.Equal("a b&c", Util.UrlDecode(Util.UrlEncode("a b&c")));
            Assert.Equal("x y", Util.GunzipText(Util.GzipText("x y")));
            Assert.Equal(new byte[] { 1, 2 }, Util.GunzipBlob(Util.GzipBlob(new byte[] { 1, 2 })));
        }

        [Fact]
        public void HttpRequestWrapperSendsToTheResolvedAddress()
        {
            Assert.Equal("http://127.0.0.1:9/x", new A5HttpWebRequest("http://localhost:9/x").Address.ToString());
        }

        [Fact]
        public void StringExtensions()
        {
            // With no delimiter given, Word splits on CRLF.
            Assert.Equal("b", "a\r\nb".Word(2));
            Assert.Equal("c", "a b c".Word(3, " "));
            Assert.Equal("y", "x\r\ny".Line(2));
            var Builder = new StringBuilder("abc");
            Builder.Clear();
            Assert.Equal("", Builder.ToString());
            // Indent appends one tab per level, so 2 gives two tabs.
            Builder.Indent(2);
            Assert.Equal("\t\t", Builder.ToString());
            Assert.Equal("say \\\"hi\\\"", "say \"hi\"".EscapeLiterals());
            Builder = new StringBuilder("\"");
            // The StringBuilder overload escapes in place, changing the builder itself.
            Builder.EscapeLiterals();
            Assert.Equal("\\\"", Builder.ToString());
        }

        [Fact]
        public void DataCacheKeepsEvictsAndReloadsItems()
        {
            string Folder = TestHost.TempFolder();
            using (var Cache = new DataCache<byte[]>(1, Folder, ".b"))
            {
                Assert.True(Cache.Add("a", new byte[] { 1 }).Success);
                Assert.Equal(new byte[] { 1 }, (byte[])Cache.Fetch("a").ReturnDataValue);
                Guid Id = (Guid)Cache.GetGuidForKey("a").ReturnDataValue;
                Assert.Equal(new byte[] { 1 }, (byte[])Cache.FetchByGuid(Id).ReturnDataValue);
                // A missing key gives result code 2099 instead of throwing.
                Assert.Equal(2099, Cache.Fetch("missing").Code);
                // The two large items add up to 1400 KB. The later Fetch calls require big1 and
                // "a" to come back intact after this.
                Assert.True(Cache.Add("big1", new byte[700 * 1024]).Success);
                Assert.True(Cache.Add("big2", new byte[700 * 1024]).Success);
                Assert.Equal(700 * 1024, ((byte[])Cache.Fetch("big1").ReturnDataValue).Length);
                Assert.Equal(new byte[] { 1 }, (byte[])Cache.Fetch("a").ReturnDataValue);
                // Another cache on the same folder writes a newer item under a key too long to be
                // kept as a file name; fetched by its id, it takes the place of the older one.
                string Long = new string('k', 200);
                Assert.True(Cache.Add(Long, new byte[] { 1 }).Success);
                using (var Other = new DataCache<byte[]>(1, Folder, ".b"))
                {
                    // The 20 ms pause gives Other's write a later time than the item Cache wrote
                    // under the same key.
                    System.Threading.Thread.Sleep(20);
                    Guid Newer = (Guid)Other.Add(Long, new byte[] { 2 }).ReturnDataValue;
                    // Cache learns of Other's item only through the shared folder.
                    Assert.Equal(new byte[] { 2 }, (byte[])Cache.FetchByGuid(Newer).ReturnDataValue);
                    Assert.Equal(Newer, Cache.GetGuidForKey(Long).ReturnDataValue);
                }
            }
            // Disposing the cache removes its folder.
            Assert.False(Directory.Exists(Folder));
        }

        [Fact]
        public void FileCacheReloadsChangedFiles()
        {
            string File1 = Path.Combine(TestHost.TempFolder(), "f.txt");
            File.WriteAllText(File1, "one");
            int Loads = 0;
            // The loader counts its calls, so the test can tell a cached Fetch from a fresh load.
            using (var Cache = new A5FileCache<string>((byte[] Source, out string Value, string Name) => { Loads++; Value = Encoding.UTF8.GetString(Source); }))
            {
                Assert.Equal("one", Cache.Fetch(File1).ReturnDataValue);
                Assert.Equal("one", Cache.Fetch(File1).ReturnDataValue);
                // The second Fetch was served from the cache without loading again.
                Assert.Equal(1, Loads);
                File.WriteAllText(File1, "two");
                // Moving the write time a minute ahead makes the change visible even when both
                // writes fall within the file system's time resolution.
                File.SetLastWriteTimeUtc(File1, DateTime.UtcNow.AddMinutes(1));
                Assert.Equal("two", Cache.Fetch(File1).ReturnDataValue);
                Assert.Equal(2099, Cache.Fetch(File1 + ".none").Code);
            }
        }

        [Fact]
        public void MemorySetAsideIsRefusedBeyondWhatIsAllowed()
        {
            // A request this large is refused with code 1004.
            Assert.Equal(1004, ThreadMemorySetAside.RequestMemorySetAside("big", 100000).Code);
            // A refused request records no memory for its name.
            Assert.Equal(0, ThreadMemorySetAside.MemoryUseThreadInMB("big"));
        }

        static string Decode(Bitmap Image)
        {
            var Reader = new ZXing.BarcodeReader();
            var Result = Reader.Decode(Image);
            // Returns null when no code is found, so Assert.Equal reports a mismatch instead of a
            // NullReferenceException.
            return Result == null ? null : Result.Text;
        }

        [Fact]
        public void QrCodesDecodeToTheirText()
        {
            string Text = "https://shop.test/order?id=42";
            foreach (var Image in new[] { Creator.GeneratePng(Text, "m"), Creator.GenerateBmp(Text, "l"), Creator.GenerateJpeg(Text, "") })
                using (var Picture = new Bitmap(new MemoryStream(Image)))
                    Assert.Equal(Text, Decode(Picture));
            string File1 = Path.Combine(TestHost.TempFolder(), "q.png");
            Assert.True(Creator.GeneratePngFile(Text, File1, "q"));
            using (var Picture = new Bitmap(File1))
            {
                Assert.Equal(Text, Decode(Picture));
                // The image is drawn in 5-pixel squares, so the width is a multiple of 5.
                Assert.Equal(0, Picture.Width % 5);
            }
            string Svg = Creator.GenerateSVG("hi", "l");
            var Size = Regex.Match(Svg, "width=\"(\\d+)\"");
            // "hi" at level "l" gives a 21-module symbol with 4 more modules of margin, at 5
            // pixels each: (21 + 4) * 5 = 125.
            Assert.Equal((21 + 4) * 5, int.Parse(Size.Groups[1].Value));
            string Rtf = Creator.GenerateRTF("hi", "l", 100, 100);
            // The picture's native size is 125 pixels, while the goal sizes take the 100 passed
            // in.
            Assert.Contains("\\picw125\\pich125\\picwgoal100\\pichgoal100\\pngblip", Rtf);
        }

        [Fact]
        public void RemoteDebuggerRegistersAPinForTheApplication()
        {
            string Key = Evbero.A5RemoteDebugger.AgentDebugRegister("shop");
            Assert.False(string.IsNullOrEmpty(Key));
            // Each registration returns a new key, even for the same application name.
            Assert.NotEqual(Key, Evbero.A5RemoteDebugger.AgentDebugRegister("shop"));
        }

        [Fact]
        public void ClientUpdaterUsesTheLocalDll()
        {
            var Updater = new AlveDex.ClientUpdater("local");
            Assert.True(Updater.CheckForUpdates());
            Assert.Equal("AlveDexClient.dll", Updater.DLLFileName);
            // Registration reports an error in its result rather than throwing.
            Assert.True(IxnoRel.API.Register("local").Error);
        }

        [Fact]
        public void GacListsTypesAndPropertiesAndReportsWhatNeedsWindows()
        {
            var Types = WindowsServices.Gac.GetAssemblyTypes(typeof(Uri).Assembly.FullName);
            // Text and NativeText are added to the failure message to show why the call failed.
            Assert.True(Types.Success, Types.Text + Types.NativeText);
            Assert.Contains("System.UriBuilder", (string)Types.ReturnDataValue);
            var Properties = WindowsServices.Gac.GetTypePublicProperties(typeof(UriBuilder).AssemblyQualifiedName);
            Assert.True(Properties.Success, Properties.NativeText);
            Assert.Contains("Host", (string)Properties.ReturnDataValue);
            // Listing all assemblies needs Windows, so here it reports an error.
            Assert.True(WindowsServices.Gac.GetAssemblies().Error);
            // The assemblies are loaded in the clean domain only.
            Types = WindowsServices.Gac.GetAssemblyTypes("System.Runtime.Caching, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a");
            Assert.True(Types.Success, Types.Text + Types.NativeText);
            // The System.Runtime.Caching load checked just above must not show up among the test
            // domain's loaded assemblies.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), Loaded => Loaded.GetName().Name == "System.Runtime.Caching");
        }

        [Fact]
        public void ActiveDirectoryTextRoundTripsAndReportsWhatNeedsWindows()
        {
            string Name = "a\\b\tc\nd";
            // The backslash, tab and newline must all survive encoding and decoding.
            Assert.Equal(Name, WindowsServices.ActiveDirectory.User.DecodeMeaningfullWhitespace(WindowsServices.ActiveDirectory.User.EncodeMeaningfullWhitespace(Name)));
            Assert.Equal("Ann\\tLee", WindowsServices.ActiveDirectory.User.EncodeMeaningfullWhitespace("Ann\tLee"));
            // The Domain constructor does not throw; the failure is kept in its CallResult.
            Assert.True(new WindowsServices.ActiveDirectory.Domain("CORP").CallResult.Error);
        }

        [Fact]
        public void EvaluatorReportsWhatTheHostDoesNotGive()
        {
            // An unsupported language throws a plain Exception whose message says "not supported".
            var Error = Assert.Throws<Exception>(() => Evaluator.CreateLanguageEventObject("Cobol", "", "", ""));
            Assert.Contains("not supported", Error.Message);
            var Missing = Assert.ThrowsAny<Exception>(() => Evaluator.CreateLanguageEventObject("CSharp", "public int X() { return 1; }", "", ""));
            // CSharp fails and names the A5DotNet.dll it could not use.
            Assert.Contains("A5DotNet.dll", Missing.Message);
            Assert.ThrowsAny<Exception>(() => Evaluator.CreateLanguageEventObject("JScript", "", "", ""));
        }

        [Fact]
        public void XBasicExceptionCarriesItsResult()
        {
            var Error = new XBasicException(new CallResult(30060, "macro load failed"));
            // The message begins with the CallResult's text.
            Assert.StartsWith("macro load failed", Error.Message);
            Assert.StartsWith("Unknown error code 30061", new XBasicException(30061).Message);
            // An unknown code gives the same "Unknown error code" text that XBasicException uses.
            Assert.Equal("Unknown error code 30062", A5INETServerIntegration.BelraRioErrorText.LookUpText(30062));
        }
    }
}
