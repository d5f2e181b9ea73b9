/*
 * Stands in for the native host in tests. TempFolder makes a new, uniquely named folder under the
 * system temp path. Settings fills a host object with a document root, a fresh session folder and
 * URL, and the mime.types file beside the test assembly, then builds ServerSettings from it.
 * Request builds a request object from raw HTTP text.
 */
using System;
using System.IO;
using A5DotNetReentry;
using A5INETServerIntegration;

namespace BackEnd.Tests
{
    /// <summary>
    /// What the native host does for a test: fresh folders, and server settings whose session
    /// folder is always a fresh temp folder.
    /// </summary>
    static class TestHost
    {
        public static string TempFolder()
        {
            string Folder = Path.Combine(Path.GetTempPath(), "backend_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            return Folder;
        }

        public static ServerSettings Settings(string DocumentRoot, int MaxSessions = -1, Action<XBasicObject> More = null)
        {
            using (var Session = new XBasicSession(-1, true))
            using (var Host = Session.CreateInstance("P"))
            {
                Host.SetMember("DOCUMENT_ROOT", DocumentRoot);
                // Each call gets a new temp folder with a trailing slash, so servers in different
                // tests do not share session files.
                Host.SetMember("SessionFolders.Path", TempFolder() + "/");
                Host.SetMember("SessionFolders.Url", "/session/");
                Host.SetMember("MIMETypesFile", Path.Combine(Path.GetDirectoryName(typeof(TestHost).Assembly.Location), "mime.types"));
                // More can add or override members before ServerSettings is built from the host.
                More?.Invoke(Host);
                return new ServerSettings(Host, MaxSessions);
            }
        }

        public static XBasicObject Request(string Raw)
        {
            using (var Session = new XBasicSession(-1, true))
            {
                var Request = Session.CreateInstance("WebRequest");
                Request.Invoke("InitFromString", Raw);
                return Request;
            }
        }
    }
}
