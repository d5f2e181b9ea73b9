// The example host: does the native host's part and no more. It builds the web server's settings,
// starts A5WebServer and answers each request on 127.0.0.1 with the file that the request context
// resolves (no page is executed: the interpreter stand-in runs no Xbasic).
//   Example.exe WEBROOT PORT
//   Example.exe dialog [CONNECTION STRING]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using A5DotNetReentry;
using A5INETServerIntegration;
using A5XbasicAppServer;

static class Program
{
    [STAThread]
    static int Main(string[] Args)
    {
        // Dialog mode needs an exact, case-sensitive "dialog" as the first argument; a second
        // argument, if present, is the starting connection string.
        if (Args.Length > 0 && Args[0] == "dialog") return Dialog(Args.Length > 1 ? Args[1] : "");
        // Exit code 2 marks a usage error; the dialog returns 1 for cancel or failure.
        if (Args.Length < 2) { Console.Error.WriteLine("usage: Example.exe WEBROOT PORT | Example.exe dialog [CONNECTION STRING]"); return 2; }

        // A GUID in "N" form gives each run its own session folder under the temp path.
        string SessionFolder = Path.Combine(Path.GetTempPath(), "example_sessions_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(SessionFolder);
        XBasicSession Host = new XBasicSession(-1, true);
        ServerSettings Settings;
        // The settings are gathered in an Xbasic dot variable, which is what ServerSettings takes.
        using (XBasicObject HostSettings = Host.CreateInstance("P"))
        {
            HostSettings.SetMember("DOCUMENT_ROOT", Path.GetFullPath(Args[0]).TrimEnd('/', '\\'));
            // The dotted name creates the SessionFolders dot variable on the first write and sets
            // Path inside it; the next line reuses that variable.
            HostSettings.SetMember("SessionFolders.Path", SessionFolder + "/");
            HostSettings.SetMember("SessionFolders.Url", "/session/");
            HostSettings.SetMember("MIMETypesFile", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mime.types"));
            // ToXbasic stores the port as an Xbasic number, a double.
            HostSettings.SetMember("SERVER_PORT", int.Parse(Args[1]));
            Settings = new ServerSettings(HostSettings);
        }
        using (A5WebServer Server = new A5WebServer(Settings, -1))
        {
            // Bound to the loopback address only, so other machines cannot reach it.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, Settings.Server_Port);
            Listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + Settings.Server_Port + "/");
            while (true)
            {
                // Each connection carries one request and is closed after the answer; an error is
                // printed and the loop goes on to the next client.
                using (TcpClient Client = Listener.AcceptTcpClient())
                using (NetworkStream Stream = Client.GetStream())
                {
                    try { Answer(Server, Host, Stream); }
                    catch (Exception Ex) { Console.Error.WriteLine(Ex); }
                }
            }
        }
    }

    static string ReadRequest(Stream Stream)
    {
        MemoryStream Raw = new MemoryStream();
        byte[] Buffer = new byte[8192];
        int Read, HeaderEnd = -1;
        // Reads until the blank line that ends the headers, or until the peer closes. The whole
        // buffer is decoded again after each read to look for it.
        while (HeaderEnd < 0 && (Read = Stream.Read(Buffer, 0, Buffer.Length)) > 0)
        {
            Raw.Write(Buffer, 0, Read);
            HeaderEnd = Encoding.ASCII.GetString(Raw.ToArray()).IndexOf("\r\n\r\n");
        }
        string Head = Encoding.ASCII.GetString(Raw.ToArray());
        System.Text.RegularExpressions.Match Length = System.Text.RegularExpressions.Regex.Match(Head, @"\r\nContent-Length:\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        // A body is read only when there is a Content-Length and the header end was found. For
        // example, with the headers ending at offset 100 and a length of 20, reading stops once
        // 124 bytes are held.
        while (Length.Success && HeaderEnd >= 0 && Raw.Length < HeaderEnd + 4 + int.Parse(Length.Groups[1].Value) && (Read = Stream.Read(Buffer, 0, Buffer.Length)) > 0)
            Raw.Write(Buffer, 0, Read);
        return Encoding.UTF8.GetString(Raw.ToArray());
    }

    static void Answer(A5WebServer Server, XBasicSession Host, Stream Stream)
    {
        Server.MarkRequestRead();
        XBasicObject WebRequest = Host.CreateInstance("WebRequest");
        // The raw request goes to the host WebRequest class, and REQUEST_URI is read back from it
        // to resolve the file.
        WebRequest.Invoke("InitFromString", ReadRequest(Stream));
        RequestContext Context;
        Server.GetRequestContext(out Context, Convert.ToString(WebRequest.GetMember("REQUEST_URI")));
        using (A5Request Request = new A5Request(WebRequest, Context, Server.Settings))
        using (A5ResponseWithLegacy Response = new A5ResponseWithLegacy())
        {
            System.Web.HttpCookie SessionCookie = Request.Cookies[Server.Settings.Session_Cookie_Name];
            // With no cookie an empty id is passed; a new session's id is sent back as the cookie.
            A5INETSessionContext Session = Server.GetSession(SessionCookie == null ? "" : SessionCookie.Value);
            using (A5WServerContext ServerContext = new A5WServerContext(Request, Response, Session, -1, Server.GridCache))
            {
                if (Session.IsNewSession) Response.AddCookie(Server.Settings.Session_Cookie_Name, Session.SessionId);
                // A file is sent only when the context resolved and the file is on disk. Anything
                // else, a folder included, gets the 404 page with the HTML-encoded script name.
                if (Context.Exists && File.Exists(Context.Filename.Complete))
                {
                    Response.SendFile(Context.Filename.Complete, false);
                }
                else
                {
                    Response.Status_Code = "404";
                    Response.Reason_Phrase = Server.StatusDescription(404);
                    Response.Mime_Type = "text/html";
                    Response.Write("The requested URL " + System.Web.HttpUtility.HtmlEncode(Request.ServerVariables["SCRIPT_NAME"]) + " was not found on this server.");
                }
                string AcceptEncoding = Request.ServerVariables["HTTP_ACCEPT_ENCODING"] ?? "";
                // Gzip is offered only when Accept-Encoding contains "gzip" (a case-sensitive
                // substring test), and whether the method is HEAD is passed on.
                byte[] Output = A5ResponseLegacyOutput.AllOutput(Response, "HTTP/1.1", AcceptEncoding.Contains("gzip"), Server, false, "", Request.HttpMethod == "HEAD", Request.UserAgent);
                Stream.Write(Output, 0, Output.Length);
            }
        }
    }

    /// <summary>
    /// What the library's caller does with the dialog: opens it on a connection string, and when the
    /// user accepts, prints the accepted string and lists that container's items.
    /// </summary>
    static int Dialog(string ConnectionString)
    {
        using (WelsaRex.ConnectionStringDialog Dialog = new WelsaRex.ConnectionStringDialog())
        {
            Dialog.ConnectionString = ConnectionString;
            if (Dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return 1;
            Console.WriteLine(Dialog.ConnectionString);
            WelsaRex.DataContainer Container;
            WelsaRex.CallResult Result = WelsaRex.DataContainer.Open(out Container, Dialog.ConnectionString);
            string Items = "";
            // The listing runs only when Open succeeded, and a failed listing replaces Result, so
            // the output is either the item list or the error text.
            if (Result.Success && !Container.ListItems(out Items, "")) Result = Container.CallResult;
            Console.Write(Result.Success ? Items : Result.Text);
            return Result.Success ? 0 : 1;
        }
    }
}
