/*
 * Drives A5WebServer and its request, response, session and cache classes against a scratch
 * document root. The constructor builds that root: a page with a relative link, a docs folder
 * whose default page is index.a5w, and an a5_application.a5i that sets a library list and a
 * global. xUnit creates a new instance for each Fact, so each test gets a fresh root and server,
 * which Dispose releases. Requests are built from raw HTTP text with TestHost.Request and resolved
 * by GetRequestContext before an A5Request is made from them. Responses are assembled on
 * A5ResponseWithLegacy and turned into bytes by A5ResponseLegacyOutput.AllOutput.
 */
using System;
using System.IO;
using System.Text;
using A5DotNetReentry;
using A5INETServerIntegration;
using A5XbasicAppServer;
using DrasaFen;
using Xunit;

namespace BackEnd.Tests
{
    public class WebServerTests : IDisposable
    {
        /// <summary>
        /// Each instance gets its own folder, so files written by one Fact are never seen by
        /// another.
        /// </summary>
        readonly string Root = TestHost.TempFolder();
        readonly A5WebServer Server;

        public WebServerTests()
        {
            // The docs folder has no page.html, so a request for it must fall back to the default
            // page.
            Directory.CreateDirectory(Path.Combine(Root, "docs"));
            File.WriteAllText(Path.Combine(Root, "page.html"), "<a href=\"next.html\">next</a>");
            File.WriteAllText(Path.Combine(Root, "docs", "index.a5w"), "<html/>");
            // The hidden aexFiles setting is read back as Frame.Libraries, and Global.Title as a
            // global member.
            File.WriteAllText(Path.Combine(Root, "a5_application.a5i"), "Global.__hidden__webProjectProperties.aexFiles.fileNames = \"lib.aex\"\nGlobal.Title = \"Shop\"\n");
            // The second argument to Settings becomes MaxSessions (SettingsComeFromTheHost shows 5
            // giving 5). Here it is 1, which the session tests rely on.
            Server = new A5WebServer(TestHost.Settings(Root, 1), -1);
        }

        public void Dispose()
        {
            Server.Dispose();
        }

        [Fact]
        public void SettingsComeFromTheHost()
        {
            var FromIni = new ServerSettings();
            // Default settings put the session folders under the system temp folder.
            Assert.StartsWith(Path.GetTempPath(), FromIni.SessionFolders.Path);
            using (var FromHost = new A5WebServer(FromIni, -1))
                Assert.True(Directory.Exists(Path.Combine(FromIni.SessionFolders.Path, FromHost.GetSession().SessionId)));
            // The callback sets members on the host object before the settings read them.
            var Given = TestHost.Settings(Root, 5, Host => { Host.SetMember("Autostart", true); Host.SetMember("SERVER_PORT", 8080); });
            Assert.True(Given.Autostart);
            // AllowDirBrowse stays false when the host does not set it.
            Assert.False(Given.AllowDirBrowse);
            Assert.Equal(8080, Given.Server_Port);
            Assert.Equal(5, Given.MaxSessions);
            Assert.Equal(Root, Given.Document_Root);
        }

        [Fact]
        public void RequestContextResolvesFilesDefaultPagesAndTheApplicationRoot()
        {
            RequestContext File, Folder, Missing;
            // The query string is split off the path and kept without its "?".
            Server.GetRequestContext(out File, "/page.html?x=1");
            Assert.True(File.Exists);
            Assert.Equal("x=1", File.QueryString);
            Assert.Equal("/", File.ApplicationRoot.Url);
            Server.GetRequestContext(out Folder, "/docs");
            Assert.True(Folder.Exists);
            Assert.True(Folder.IsForDir);
            // A folder request resolves to that folder's index.a5w.
            Assert.Equal("/docs/index.a5w", Folder.ScriptName);
            // A path that climbs above the root does not resolve to an existing file.
            Server.GetRequestContext(out Missing, "/../nothing.html");
            Assert.False(Missing.Exists);
            // A /session/<id>/ prefix names the session the request targets.
            Server.GetRequestContext(out Missing, "/session/abc/page.a5w");
            Assert.Equal("abc", Missing.TargetSession);
            // Without a ScriptName member the RequestContext constructor throws instead of
            // building a context.
            Assert.Throws<XBasicReturnCodeException>(() => new RequestContext(TestHost.Request("GET / HTTP/1.1\r\n\r\n").SetMemberAndReturn("ScriptName"), Server.Settings));
        }

        [Fact]
        public void SessionsAreCountedCappedAndExpire()
        {
            var First = Server.GetSession();
            // A session created here is new; fetching it again by id returns the same object, no
            // longer marked new.
            Assert.True(First.IsNewSession);
            Assert.True(Server.SessionExists(First.SessionId));
            var Again = Server.GetSession(First.SessionId);
            Assert.Same(First, Again);
            Assert.False(Again.IsNewSession);
            var Error = Assert.Throws<XBasicReturnCodeException>(() => Server.GetSession("unknown"));
            // An unknown session id throws with return code 30070.
            Assert.Equal(30070, Error.ReturnCode());
            var Uncounted = Server.GetSessionUncounted();
            Assert.NotEqual(First.SessionId, Uncounted.SessionId);
            // An uncounted session gets its own id but does not raise SessionCount, which stays at
            // 1.
            Assert.Equal(1, Server.SessionCount);
            var Stamp = First.Timestamp;
            // The 20 ms pause ensures the updated timestamp is later than the stored one.
            System.Threading.Thread.Sleep(20);
            Server.UpdateSessionTimestamp(First.SessionId);
            Assert.True(First.Timestamp > Stamp);
            First.Abandon();
            // After Abandon the old id no longer finds the session, so a new one with another id
            // is returned.
            var Renewed = Server.GetSession(First.SessionId);
            Assert.NotEqual(First.SessionId, Renewed.SessionId);
        }

        [Fact]
        public void SessionKeepsDataAndFilesInsideItsFolder()
        {
            var Session = Server.GetSession();
            Assert.True(Session.SaveData("count", 3));
            object Value;
            // Names ignore case ("count" finds "COUNT"), and the integer 3 comes back as the
            // double 3.0.
            Assert.True(Session.GetData("COUNT", out Value));
            Assert.Equal(3.0, Value);
            Assert.True(Session.SaveDataAsFile("blob.bin", new byte[] { 1, 2, 3 }));
            byte[] Data = null;
            Assert.True(Session.GetDataFromFile(ref Data, "blob.bin", true));
            Assert.Equal(new byte[] { 1, 2, 3 }, Data);
            // The true passed on the first read removed the file, so this second read fails.
            Assert.False(Session.GetDataFromFile(ref Data, "blob.bin"));
            // A name that climbs out of the session folder is refused, and the reason goes to
            // NativeText.
            Assert.False(Session.SaveDataAsFile("../escape.bin", new byte[] { 1 }));
            Assert.Contains("denied", Session.CallResult.NativeText);
        }

        [Fact]
        public void ApplicationFileIsEvaluatedIntoACachedFrame()
        {
            var Result = Server.A5ICache.Fetch(Path.Combine(Root, "a5_application.a5i"));
            Assert.True(Result.Success, Result.Text);
            var Frame = (A5WVariableFrame)Result.ReturnDataValue;
            // The hidden aexFiles list from the .a5i becomes Libraries.
            Assert.Equal("lib.aex", Frame.Libraries);
            // Global members are looked up ignoring case: "title" finds Title.
            Assert.Equal("Shop", Frame.Global.GetMember("title"));
            Assert.True(Frame.CallResult.Success, Frame.CallResult.Text);
            // The frame holds the a5ws_add_group macro even though the .a5i defines none.
            Assert.Equal("a5ws_add_group(a,Request)", Frame.Macros.GetMember("a5ws_add_group"));
            File.WriteAllText(Path.Combine(Root, "bad.a5i"), "this is not xbasic");
            // Text that is not XBasic makes the fetch fail instead of returning a frame.
            Assert.False(Server.A5ICache.Fetch(Path.Combine(Root, "bad.a5i")).Success);
        }

        [Fact]
        public void GzipCacheHoldsCompressedFiles()
        {
            var Result = Server.GzipCache.Fetch(Path.Combine(Root, "page.html"));
            Assert.True(Result.Success);
            // The cached bytes are the gzipped file, so decompressing them gives back the original
            // text.
            Assert.Equal(File.ReadAllText(Path.Combine(Root, "page.html")), Util.GunzipText((byte[])Result.ReturnDataValue));
        }

        [Fact]
        public void RequestExposesFormQueryCookiesHeadersAndServerVariables()
        {
            string Body = "name=Ann+Lee&tag=a&tag=b";
            // Content-Length is computed from Body, so the form parser reads exactly the encoded
            // fields.
            var Raw = TestHost.Request("POST /page.html?q=one%20two HTTP/1.1\r\nHost: shop.test\r\nCookie: A5WSessionID=abc; theme=dark\r\nX-Test: yes\r\nUser-Agent: tester\r\n" +
                "Content-Type: application/x-www-form-urlencoded\r\nContent-Length: " + Body.Length + "\r\n\r\n" + Body);
            RequestContext Context;
            Server.GetRequestContext(out Context, "/page.html");
            using (var Request = new A5Request(Raw, Context, Server.Settings))
            {
                Assert.Equal("Ann Lee", Request.Form["name"]);
                // Repeated fields are joined with commas: tag=a&tag=b gives "a,b".
                Assert.Equal("a,b", Request.Form["tag"]);
                // The query string is percent-decoded: %20 becomes a space.
                Assert.Equal("one two", Request.QueryString["q"]);
                Assert.Equal("dark", Request.Cookies["theme"].Value);
                Assert.Equal("yes", Request.Headers["X-Test"]);
                // Each header also appears as a server variable with the HTTP_ prefix: X-Test
                // becomes HTTP_X_TEST.
                Assert.Equal("yes", Request.ServerVariables["HTTP_X_TEST"]);
                Assert.Equal("shop.test", Request.ServerVariables["HTTP_HOST"]);
                Assert.Equal("POST", Request.HttpMethod);
                Assert.Equal("POST", Request.ServerVariables["REQUEST_METHOD"]);
                Assert.Equal("tester", Request.UserAgent);
                Assert.Equal(Body.Length, Request.ContentLength);
                // SCRIPT_TRANSLATED is the full file path resolved by the request context.
                Assert.Equal(Context.Filename.Complete, Request.ServerVariables["SCRIPT_TRANSLATED"]);
            }
        }

        [Fact]
        public void ResponseCollectsHeadersCookiesRedirectsAndFiles()
        {
            using (var Response = new A5ResponseWithLegacy())
            {
                Assert.True(Response.AddHeader("X-One: 1"));
                Assert.True(Response.AddCookie("c", "v", 60, true));
                // An empty cookie name is refused and returns false.
                Assert.False(Response.AddCookie(""));
                // Add_Header throws rather than returning false.
                Assert.Throws<XBasicReturnCodeException>(() => Response.Add_Header("X", "y"));
                // The true argument sends the file as an attachment; its content type comes from
                // the .html extension.
                Response.SendFile(Path.Combine(Root, "page.html"), true);
                Assert.Equal("text/html", Response.ContentType);
                Assert.Equal("attachment; filename=\"page.html\"", Response.Headers["Content-Disposition"]);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Root, "page.html")), Response.Message_Body);
                Response.Redirect("/elsewhere", false);
                Assert.Equal("/elsewhere", Response.RedirectLocation);
                // Passing false as the third argument leaves the body uncompressed. The last
                // argument is the session id text added to links for sessions without cookies.
                string Output = Encoding.Default.GetString(A5ResponseLegacyOutput.AllOutput(Response, "HTTP/1.1", false, Server, true, "A5WSessionID=abc"));
                // A redirect turns the status into 302.
                Assert.StartsWith("HTTP/1.1 302 ", Output);
                // The session id is appended to the redirect Location.
                Assert.Contains("Location: /elsewhere?A5WSessionID=abc\r\n", Output);
                Assert.Contains("X-One: 1\r\n", Output);
                // The cookie line carries an expiry from the 60 passed in, and ends with HttpOnly
                // and path=/.
                Assert.Contains("Set-Cookie: c=v; expires=", Output);
                Assert.Contains(" HttpOnly; path=/\r\n", Output);
            }
        }

        [Fact]
        public void WritesGoToTheRunningScriptsWriter()
        {
            using (var Response = new A5ResponseWithLegacy())
            {
                // While no script writer is set, Write goes to the response's Message_Body.
                Response.Write(1.5);
                // While a writer is set on the thread, writes go to the script output kept under
                // id 77. The finally block clears the writer so later code on the thread writes
                // normally again.
                Xbasic.Interpreter.ThreadScriptWriter = new XBasicWriter(77);
                try
                {
                    Response.Write("a");
                    Response.Write(true);
                    Response.Write(new byte[] { 98 });
                }
                finally { Xbasic.Interpreter.ThreadScriptWriter = null; }
                // true is written as ".T." and the byte 98 as the character "b".
                Assert.Equal("a.T.b", Encoding.UTF8.GetString(Xbasic.Interpreter.ScriptOutput(77)));
                Assert.Equal("1.5", Encoding.UTF8.GetString(Response.Message_Body));
            }
        }

        [Fact]
        public void AllOutputCompressesAndRewritesLinksForCookielessSessions()
        {
            using (var Response = new A5ResponseWithLegacy())
            {
                Response.Write("<a href=\"next.html\">next</a>");
                // Passing true as the third argument gzips the body.
                byte[] Output = A5ResponseLegacyOutput.AllOutput(Response, "HTTP/1.1", true, Server, true, "A5WSessionID=abc");
                string Text = Encoding.Default.GetString(Output);
                Assert.Contains("Content-Encoding: gzip\r\n", Text);
                // The body starts after the first blank line that ends the headers.
                int BodyStart = Text.IndexOf("\r\n\r\n") + 4;
                byte[] Body = new byte[Output.Length - BodyStart];
                Array.Copy(Output, BodyStart, Body, 0, Body.Length);
                // Content-Length counts the compressed bytes, not the text that was written.
                Assert.Contains("Content-Length: " + Body.Length + "\r\n", Text);
                // The link was given the session id before compression.
                Assert.Equal("<a href=\"next.html?A5WSessionID=abc\">next</a>", Util.GunzipText(Body));
            }
            using (var Response = new A5ResponseWithLegacy())
            {
                Response.Write("x");
                // For a HEAD request the output has no Content-Length.
                Assert.DoesNotContain("Content-Length", Encoding.Default.GetString(A5ResponseLegacyOutput.AllOutput(Response, HeadRequest: true)));
            }
            byte[] Css = A5ResponseLegacyOutput.AddSessionIDToCSS(Encoding.UTF8.GetBytes("a{background:url('i.png')} b{background:url('j.png?x=1')}"), "A5WSessionID=abc");
            // A URL with no query gets "?" before the session id, and one that already has a query
            // gets "&".
            Assert.Equal("a{background:url('i.png?A5WSessionID=abc')} b{background:url('j.png?x=1&A5WSessionID=abc')}", Encoding.UTF8.GetString(Css));
            Css = A5ResponseLegacyOutput.AddSessionIDToCSS(Encoding.UTF8.GetBytes("/* café */ a{background:url('ü.png')}"), "A5WSessionID=abc");
            // Non-ASCII text in the CSS and in the URL comes through the rewrite unchanged.
            Assert.Equal("/* café */ a{background:url('ü.png?A5WSessionID=abc')}", Encoding.UTF8.GetString(Css));
        }

        [Fact]
        public void StatusTextsAndMimeTypes()
        {
            Assert.Equal("Not Found", Server.StatusDescription(404));
            Assert.Equal("Not Found", Server.StatusDescription("404"));
            // A status that is not a number gives an empty description.
            Assert.Equal("", Server.StatusDescription("abc"));
            Assert.NotEqual("", Server.StatusText(404));
            // Extensions are matched ignoring case, and a bare extension such as "png" also works.
            Assert.Equal("text/css", Server.ResolveMIMEType("site.CSS"));
            Assert.Equal("image/png", Server.ResolveMIMEType("png"));
            // Unknown or empty extensions fall back to application/octet-stream.
            Assert.Equal("application/octet-stream", Server.ResolveMIMEType("file.unknown"));
            Assert.Equal("application/octet-stream", Server.ResolveMIMEType(""));
        }

        [Fact]
        public void MacroTextIsLoadedIntoTheFrame()
        {
            var Frame = new A5WVariableFrame(Root, "macro double(a) as a*2\n");
            Assert.True(Frame.CallResult.Success);
            Assert.Equal("a*2", Frame.Macros.GetMember("double"));
            var Broken = new A5WVariableFrame(Root, "double(a) = a*2\n");
            // A line that is not a valid macro definition makes loading fail with code 30060.
            Assert.Equal(30060, Broken.CallResult.Code);
        }

        [Fact]
        public void FaviconComesFromTheFolder()
        {
            File.WriteAllBytes(Path.Combine(Root, "favicon.ico"), new byte[] { 0, 0, 1, 0 });
            Assert.Equal(new byte[] { 0, 0, 1, 0 }, new A5wFavicon(Root).Content);
            // The file time is set in UTC so the expected header text does not depend on the
            // machine.
            File.SetLastWriteTimeUtc(Path.Combine(Root, "favicon.ico"), new DateTime(2024, 1, 2, 7, 8, 9, DateTimeKind.Utc));
            string Zone = System.Environment.GetEnvironmentVariable("TZ");
            // Switching TZ to a zone that is not UTC, and clearing the cached zone data, would
            // expose any conversion to local time. The finally block restores both.
            System.Environment.SetEnvironmentVariable("TZ", "America/New_York");
            TimeZoneInfo.ClearCachedData();
            try { Assert.Equal("Tue, 02 Jan 2024 07:08:09 GMT", new A5wFavicon(Root).Timestamp); }
            finally { System.Environment.SetEnvironmentVariable("TZ", Zone); TimeZoneInfo.ClearCachedData(); }
            // A folder without favicon.ico gives null Content.
            Assert.Null(new A5wFavicon(Path.Combine(Root, "docs")).Content);
        }

        [Fact]
        public void UploadedFilesAreListedByKey()
        {
            var Files = new UploadedFiles();
            // A key added with a null file is still listed and counted.
            Files.Add("photo", null);
            Assert.Equal(new[] { "photo" }, Files.Files.AllKeys);
            Assert.Equal(1, Files.Files.Count);
        }

        /// <summary>
        /// A stub configuration that reads values from a dictionary keyed by prefix and name joined
        /// with a dot, returning null for keys that are not set.
        /// </summary>
        class Configuration : A5ApplicationConfiguration
        {
            public readonly System.Collections.Generic.Dictionary<string, string> Values = new System.Collections.Generic.Dictionary<string, string>();
            public override string ServerProduct { get { return "Test"; } }
            public override string GetConfigurationString(string Prefix, string Name)
            {
                string Value;
                return Values.TryGetValue(Prefix + "." + Name, out Value) ? Value : null;
            }
            public override void Dispose() { }
        }

        [Fact]
        public void ApplicationConfigurationReadsItsCategories()
        {
            var Config = new Configuration();
            Config.Values["Alpha.Storage.logs"] = "Provider='Disk';Container='x';";
            Config.Values["Alpha.UserSetting.Color"] = "red";
            // The value is read as year, month, day, hour, minute, second and milliseconds:
            // 20240102030405678 gives 2024-01-02 03:04:05.678.
            Config.Values["Alpha.SystemSetting.ApplicationPublicationDate"] = "20240102030405678";
            Assert.Equal("Provider='Disk';Container='x';", Config.GetStorageConnectionString("logs"));
            Assert.Equal("red", Config.GetConstant("Color"));
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5, 678), Config.ApplicationPublicationDate);
            // With no version set the result is -1. A value that is not a number gives 0, and "12"
            // gives 12.
            Assert.Equal(-1, Config.ApplicationVersion);
            Config.Values["Alpha.SystemSetting.ApplicationVersion"] = "x";
            Assert.Equal(0, Config.ApplicationVersion);
            Config.Values["Alpha.SystemSetting.ApplicationVersion"] = "12";
            Assert.Equal(12, Config.ApplicationVersion);
        }

        [Fact]
        public void ContextsParseTheirRequestAndReadTheConfiguration()
        {
            using (var Context = new StandaloneContext())
            {
                // A StandaloneContext comes with a default GET request for the host foo.bar.
                Assert.Equal("GET", Context.Request.ServerVariables["HTTP_METHOD"]);
                Assert.Equal("foo.bar", Context.Request.ServerVariables["HTTP_HOST"]);
                Assert.Equal("GET", Context.Request.HttpMethod);
                Assert.Equal("foo.bar", Context.Request.Host);
                Assert.NotNull(Context.Session.SessionId);
                // A missing constant reads as an empty string, both here and in a context built on
                // a folder.
                Assert.Equal("", Context.ApplicationConfiguration.GetConstant("x"));
                using (var InFolder = new A5WServerContext((A5Request)Context.Request, Context.Response, TestHost.TempFolder() + "/"))
                    Assert.Equal("", InFolder.ApplicationConfiguration.GetConstant("x"));
            }
        }
    }

    /// <summary>
    /// Helpers for building requests that lack a member a constructor requires.
    /// </summary>
    static class RequestExtensions
    {
        /// <summary>
        /// The request without the member that the request context needs.
        /// </summary>
        public static XBasicObject SetMemberAndReturn(this XBasicObject Request, string Removed)
        {
            // The member is deleted from the object passed in, so the caller's request is changed
            // as well; the same object is returned for use in an expression.
            Request.DeleteMember(Removed);
            return Request;
        }
    }
}
