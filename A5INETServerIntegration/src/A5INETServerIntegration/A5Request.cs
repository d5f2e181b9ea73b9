using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using A5DotNetReentry;
using A5XbasicAppServer;

namespace A5INETServerIntegration
{
    /// <summary>
    /// Summary description for Request.
    /// </summary>
    public class A5Request : IA5Request
    {
        /// <summary>
        /// Instantiates a new instance of the class.
        /// </summary>
        /// <remarks>
        /// We added this to avoid a default parameterless constructor removed exception on Asml files.
        /// </remarks>
        public A5Request() : base()
        {
        }

        /// <summary>
        /// Instantiates a new instance of the class.
        /// </summary>
        /// <param name="Request">XbasicObject, The HttpRequest from the Xbasic Padpage.</param>
        /// <param name="RequestInfo">A5XbasicAppServer.RequestContext representing the Request URI and Filename.</param>
        /// <param name="ServerSetting">ServerSettings of the server, required as they are not available to use within .Net.</param>
        /// <remarks>
        /// User Code should create this class itself, the IHttpHandler Process should do this for you. If you want to
        /// Initialize without specifying this data then use the parameterless constructor. Do not forget to call Destroy 
        /// when you are finished with the class.
        /// </remarks>
        public A5Request(XBasicObject Request, RequestContext RequestInfo, ServerSettings ServerSetting)
        {
            // Both fields are kept for the property getters, which read m_Request live on each
            // call. m_ReqInfo supplies the physical script path for SCRIPT_TRANSLATED and
            // A5WIncludePath.
            m_Request = Request;
            m_ReqInfo = RequestInfo;
            #region Set Cookies, Form and Headers Values
            // Everything below depends on ParsedMimeDoc. If the request has no such member, the
            // cast yields null and the first member access throws, so the constructor fails before
            // any collection is filled.
            using (XBasicObject ParsedMimeDoc = m_Request.GetMember("ParsedMimeDoc") as XBasicObject)
            {
                using (XBasicObject MimeCookies = ParsedMimeDoc.GetMember("Cookies") as XBasicObject)
                {
                    Int32 CookieCount = Convert.ToInt32(MimeCookies.GetMember("ParameterCount"));
                    // Cookie parameters are indexed from 1 through ParameterCount. A count of zero
                    // skips the loop and leaves Cookies empty.
                    for (Int32 i = 1; i <= CookieCount; i++)
                    {
                        // parameter Name, ValueCount, Value[1 to Count]
                        using (XBasicObject MimeCookie = MimeCookies.Invoke("Parameter", i) as XBasicObject)
                        {
                            string CookieName = Convert.ToString(MimeCookie.GetMember("Name"));
                            int cnt = Convert.ToInt32(MimeCookie.GetMember("ValueCount"));
                            // A cookie that has no values is still recorded, with a null value, so
                            // code checking for its presence by name still finds it.
                            if (cnt > 0)
                            {
                                for (int j = 1; j <= cnt; j++)
                                {
                                    // Values come back as raw bytes and are decoded with the
                                    // machine's default code page, not UTF-8, so non-ASCII text
                                    // depends on the host's locale. A cookie with three values
                                    // adds three HttpCookie entries that share the same name.
                                    string CookieValue = System.Text.Encoding.Default.GetString(MimeCookie.Invoke("Value", j) as byte[]);
                                    m_ASPCookies.Add(new HttpCookie(CookieName, CookieValue));
                                }
                            }
                            else
                                m_ASPCookies.Add(new HttpCookie(CookieName));
                        }
                    }
                }

                // Form arguments are indexed from 1 through FormArgumentCount, in the same way as
                // cookies.
                Int32 ArgCount = Convert.ToInt32(ParsedMimeDoc.GetMember("FormArgumentCount"));
                for (Int32 i = 1; i <= ArgCount; i++)
                {
                    using (XBasicObject ArgValue = ParsedMimeDoc.Invoke("FormArgument", i) as XBasicObject)
                    {
                        string ArgName = Convert.ToString(ArgValue.GetMember("Name"));
                        int cnt = Convert.ToInt32(ArgValue.GetMember("ValueCount"));
                        if (cnt > 0)
                        {
                            for (int j = 1; j <= cnt; j++)
                            {
                                string FormValue = System.Text.Encoding.Default.GetString(ArgValue.Invoke("Value", j) as byte[]);
                                // Add appends, so a field with several values keeps them all. For
                                // example, a=1&a=2 leaves Form["a"] as "1,2".
                                m_ASPForm.Add(ArgName, FormValue);
                            }
                        }
                        else
                            m_ASPForm.Set(ArgName, String.Empty);
                    }
                }


                #region QueryString
                // ParseQueryString URL-decodes the names and values. Repeated keys are joined with
                // commas. A missing QUERY_STRING converts to an empty string and gives an empty
                // collection.
                m_ASPQueryString = HttpUtility.ParseQueryString(Convert.ToString(m_Request.GetMember("QUERY_STRING")));
                #endregion //QueryString

                #region Server Variables
                m_ASPServerVariables.Set("APPL_MD_PATH", Convert.ToString(m_Request.GetMember("ApplicationRootUrl")));
                m_ASPServerVariables.Set("APPL_PHYSICAL_PATH", Convert.ToString(m_Request.GetMember("ApplicationRoot")));
                m_ASPServerVariables.Set("AUTH_PASSWORD", Convert.ToString(m_Request.GetMember("Auth_Password")));
                m_ASPServerVariables.Set("AUTH_TYPE", Convert.ToString(m_Request.GetMember("Auth_Type")));	//Basic, Digest, etc
                m_ASPServerVariables.Set("AUTH_USER", Convert.ToString(m_Request.GetMember("Auth_User")));	//By default, the value of the AUTH_USER server variable is the user name portion of 
                                                                                                            //the LOGON_USER username
                m_ASPServerVariables.Set("CERT_COOKIE", string.Empty);
                m_ASPServerVariables.Set("CERT_FLAGS", string.Empty);
                m_ASPServerVariables.Set("CERT_ISSUER", string.Empty);
                m_ASPServerVariables.Set("CERT_KEYSIZE", string.Empty);
                m_ASPServerVariables.Set("CERT_SECRETKEYSIZE", string.Empty);
                m_ASPServerVariables.Set("CERT_SERIALNUMBER", string.Empty);
                m_ASPServerVariables.Set("CERT_SERVER_ISSUER", string.Empty);
                m_ASPServerVariables.Set("CERT_SERVER_SUBJECT", string.Empty);
                m_ASPServerVariables.Set("CONTENT_LENGTH", Convert.ToString(m_Request.GetMember("ContentLength")));
                m_ASPServerVariables.Set("CONTENT_TYPE", Convert.ToString(m_Request.GetMember("ContentType")));
                m_ASPServerVariables.Set("GATEWAY_INTERFACE", string.Empty);
                m_ASPServerVariables.Set("HTTP_ACCEPT", Convert.ToString(m_Request.GetMember("Accept")));
                m_ASPServerVariables.Set("HTTP_ACCEPT_ENCODING", Convert.ToString(m_Request.GetMember("AcceptEncoding")));
                m_ASPServerVariables.Set("HTTP_ACCEPT_LANGUAGE", Convert.ToString(m_Request.GetMember("AcceptLanguage")));
                m_ASPServerVariables.Set("HTTP_CONNECTION", Convert.ToString(m_Request.GetMember("Connection")));	//Keep-Alive, Close
                m_ASPServerVariables.Set("HTTP_COOKIE", Convert.ToString(m_Request.GetMember("Cookie")));
                m_ASPServerVariables.Set("HTTP_HOST", Convert.ToString(m_Request.GetMember("Host")));
                m_ASPServerVariables.Set("HTTP_METHOD", Convert.ToString(m_Request.GetMember("REQUEST_METHOD")));
                m_ASPServerVariables.Set("HTTP_REFERER", Convert.ToString(m_Request.GetMember("Referer")));
                m_ASPServerVariables.Set("HTTP_URL", Convert.ToString(m_Request.GetMember("REQUEST_URI")));
                m_ASPServerVariables.Set("HTTP_USER_AGENT", Convert.ToString(m_Request.GetMember("UserAgent")));
                m_ASPServerVariables.Set("HTTP_VERSION", Convert.ToString(m_Request.GetMember("ProtocolVersion")));

                // HTTPS and SERVER_PORT_SECURE reflect the server's SSL setting, not the
                // individual request's transport.
                if (ServerSetting.SSL_Enabled)
                    m_ASPServerVariables.Set("HTTPS", "on");
                else
                    m_ASPServerVariables.Set("HTTPS", "off");

                m_ASPServerVariables.Set("HTTPS_KEYSIZE", string.Empty);
                m_ASPServerVariables.Set("HTTPS_SECRETKEYSIZE", string.Empty);
                m_ASPServerVariables.Set("HTTPS_SERVER_ISSUER", string.Empty);
                m_ASPServerVariables.Set("HTTPS_SERVER_SUBJECT", string.Empty);
                m_ASPServerVariables.Set("LOGON_USER", string.Empty);
                m_ASPServerVariables.Set("QUERY_STRING", Convert.ToString(m_Request.GetMember("QUERY_STRING")));
                m_ASPServerVariables.Set("REMOTE_ADDR", Convert.ToString(m_Request.GetMember("REMOTE_ADDR")));
                // No reverse lookup is done, so REMOTE_HOST is always the client IP address.
                m_ASPServerVariables.Set("REMOTE_HOST", m_ASPServerVariables.Get("REMOTE_ADDR"));
                m_ASPServerVariables.Set("REMOTE_USER", string.Empty);
                m_ASPServerVariables.Set("REQUEST_METHOD", Convert.ToString(m_Request.GetMember("REQUEST_METHOD")));	//GET, POST
                m_ASPServerVariables.Set("SCRIPT_NAME", Convert.ToString(m_Request.GetMember("ScriptName")));	//The scripts virtual path inc. Application
                // A null complete path is stored as an empty string, so a read never returns null
                // for this key.
                m_ASPServerVariables.Set("SCRIPT_TRANSLATED", (m_ReqInfo.Filename.Complete != null) ? m_ReqInfo.Filename.Complete : string.Empty);	//The scripts path on the physical drive
                m_ASPServerVariables.Set("SERVER_NAME", ServerSetting.Server_Name);	//This value will appear as specified in the request (for example, if the request is http://localhost, this variable 
                                                                                    //returns "localhost"; if the request is http://LOCALHOST, it returns "LOCALHOST")
                m_ASPServerVariables.Set("SERVER_PORT", ServerSetting.Server_Port.ToString());
                if (ServerSetting.SSL_Enabled)
                    m_ASPServerVariables.Set("SERVER_PORT_SECURE", "1");
                else
                    m_ASPServerVariables.Set("SERVER_PORT_SECURE", "0");

                m_ASPServerVariables.Set("SERVER_PROTOCOL", Convert.ToString(m_Request.GetMember("SERVER_PROTOCOL")));
                m_ASPServerVariables.Set("SERVER_SOFTWARE", ServerSetting.Server_Software);

                m_ASPServerVariables.Set("UNENCODED_URL", Convert.ToString(m_Request.GetMember("REQUEST_URI")));	//The original string sent by client to the server
                // URL and PATH_INFO are copied from SCRIPT_NAME. This must run after SCRIPT_NAME
                // has been set, or both would be null.
                m_ASPServerVariables.Set("URL", m_ASPServerVariables.Get("SCRIPT_NAME"));
                m_ASPServerVariables.Set("PATH_INFO", m_ASPServerVariables.Get("SCRIPT_NAME"));
                #endregion //Server Variables

                #region Headers
                // The raw header block is split on CR and LF with empty entries dropped. Index 0
                // is the request line, such as "GET /x HTTP/1.1", which is why the loop starts at
                // 1.
                string[] HeaderArray = Convert.ToString(m_Request.GetMember("Headers")).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                System.Text.StringBuilder AllHttp = new System.Text.StringBuilder();
                System.Text.StringBuilder AllRaw = new System.Text.StringBuilder();
                for (int i = 1; i < HeaderArray.Length; i++)
                {
                    // Every remaining line is assumed to contain a colon. On a line without one,
                    // IndexOf returns -1 and Substring throws, which aborts the constructor.
                    int ColonPos = HeaderArray[i].IndexOf(":");
                    // ALL_HTTP uses the CGI form: name upper-cased, dashes turned into
                    // underscores, HTTP_ prefix added. For example, "Accept-Language: en" becomes
                    // "HTTP_ACCEPT_LANGUAGE:en".
                    AllHttp.AppendLine("HTTP_" + HeaderArray[i].Substring(0, ColonPos).Replace("-", "_").ToUpper() + ":" + HeaderArray[i].Substring(ColonPos + 1, HeaderArray[i].Length - ColonPos - 1).Trim());
                    AllRaw.AppendLine(HeaderArray[i]);

                    // Each header is stored twice. The HEADER_ form keeps dashes, as in
                    // HEADER_USER-AGENT. The HTTP_ form converts them, as in HTTP_USER_AGENT. The
                    // HTTP_ write can overwrite a value set earlier from m_Request, such as
                    // HTTP_HOST or HTTP_ACCEPT.
                    m_ASPServerVariables.Set("HEADER_" + HeaderArray[i].Substring(0, ColonPos).ToUpper(), HeaderArray[i].Substring(ColonPos + 1, HeaderArray[i].Length - ColonPos - 1).Trim());
                    m_ASPServerVariables.Set("HTTP_" + HeaderArray[i].Substring(0, ColonPos).Replace("-", "_").ToUpper(), HeaderArray[i].Substring(ColonPos + 1, HeaderArray[i].Length - ColonPos - 1).Trim());


                }
                // Trim removes the trailing newline that the last AppendLine adds.
                m_ASPServerVariables.Set("ALL_HTTP", AllHttp.ToString().Trim());
                m_ASPServerVariables.Set("ALL_RAW", AllRaw.ToString().Trim());
                #endregion //Headers

                #region ASP Params
                // Params is filled in this order: server variables, cookies, form, query string. A
                // name present in several sources ends up with its values joined by commas in this
                // order.
                m_ASPParams.Add(m_ASPServerVariables);
                for (int i = 0; i < m_ASPCookies.Count; i++)
                {
                    // Adding by index keeps every duplicate-named cookie, unlike the by-name
                    // indexer, which returns only the first one.
                    m_ASPParams.Add(m_ASPCookies.Get(i).Name, m_ASPCookies.Get(i).Value);
                }
                m_ASPParams.Add(m_ASPForm);
                m_ASPParams.Add(m_ASPQueryString);
                // Headers is built from the parsed MIME headers rather than the raw split above.
                // Add keeps repeated headers as comma-joined values, and a header with no value is
                // stored as an empty string.
                using (XBasicObject Headers = ParsedMimeDoc.GetMember("Headers") as XBasicObject)
                {
                    Int32 Count = Convert.ToInt32(Headers.GetMember("ParameterCount"));
                    for (Int32 i = 1; i <= Count; i++)
                    {
                        using (XBasicObject Header = Headers.Invoke("Parameter", i) as XBasicObject)
                        {
                            string Name = Convert.ToString(Header.GetMember("Name"));
                            int cnt = Convert.ToInt32(Header.GetMember("ValueCount"));
                            if (cnt > 0)
                            {
                                for (int j = 1; j <= cnt; j++)
                                {
                                    string Value = System.Text.Encoding.Default.GetString(Header.Invoke("Value", j) as byte[]);
                                    m_ASPHeaders.Add(Name, Value);
                                }
                            }
                            else
                                m_ASPHeaders.Add(Name, string.Empty);
                        }
                    }
                }

                #endregion //ASP Params
            }
            #endregion
        }

        /// <summary>
        /// Object destructor.
        /// </summary>
        /// <remarks>
        /// This destructor will run only if the Dispose
        /// method does not get called. It gives the class
        /// a chance to clean up any unmanaged 
        /// resources.
        /// </remarks>
        ~A5Request()
        {
            // When running from the finalizer, only the field references are cleared. Managed
            // objects are not disposed, because they may already have been finalized.
            Dispose(false);
        }

        /// <summary>
        /// Clean up any resources owned by the class.
        /// </summary>
        /// <param name="Disposing"></param>
        /// <remarks>
        /// The Disposing parameter ensures that this method can
        /// only be invoked one time.
        /// </remarks>
        protected override void Dispose(bool Disposing)
        {
            // The base dispose runs before the m_Disposed check, so it runs on every call,
            // including repeated calls.
            base.Dispose(Disposing);    // Always run base first
            if (!m_Disposed)
            {
                // Only manage our resources if GC.Dispose(true), all other classess should have done this and called GC.SuppressFinialize()
                //	at the end. Let the GC do the work with a finalizer instead
                if (Disposing)
                {
                    if (m_Request != null)
                        m_Request.Dispose();

                    // These are the XBasicObject instances handed out by the Variables getter.
                    // This class owns them and disposes them here.
                    if (m_Variables != null)
                    {
                        foreach (XBasicObject Var in m_Variables)
                        {
                            if (Var != null)
                                Var.Dispose();
                        }
                    }
                }


                #region Set Object Properties
                m_ASPCookies = null;
                m_ASPForm = null;
                m_ASPHeaders = null;
                m_ASPParams = null;
                m_ASPQueryString = null;
                m_ASPServerVariables = null;

                m_Browser = null;
                m_Request = null;
                m_ReqInfo = null;
                #endregion

                // Later calls skip the cleanup, but the collection properties now return null.
                m_Disposed = true;	// Never run again
            }
        }

        /// <summary>
        /// ApplicationRoot, The Server path for the populated Root Directory.
        /// </summary>
        public override string A5WIncludePath
        {
            get
            {
                try
                {
                    // If the request context or its filename is missing, the property returns an
                    // empty string instead of throwing.
                    return m_ReqInfo.Filename.Path;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// ApplicationRoot, The Server path for the populated Root Directory.
        /// </summary>
        public override string ApplicationRoot
        {
            get
            {
                try
                {
                    return Convert.ToString(m_Request.GetMember("ApplicationRoot"));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// ApplicationRootUrl, The Root Folder Upload address of the Evbero Application.
        /// </summary>
        public override string ApplicationRootUrl
        {
            get
            {
                try
                {
                    return Convert.ToString(m_Request.GetMember("ApplicationRootUrl"));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }
        /// <summary>
        /// Browser, The .Net Browser object to use for this request.
        /// </summary>
        public HttpBrowserCapabilities Browser
            {
            get{return m_Browser;}
		    set{m_Browser = value;}
        }

        /// <summary>
        /// ContentLength, The length of the message part of the Http Request.
        /// </summary>
        public override double ContentLength
        {
            get
            {
                try
                {
                    // This is a direct cast, not a conversion. If the member is not boxed as a
                    // double, the cast throws and the property reports 0.
                    return (double)m_Request.GetMember("ContentLength");
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// ContentType, The form encoding of the message part of the Http Request.
        /// </summary>
        public override string ContentType
        {
            get
            {
                try
                {
					return Convert.ToString(m_Request.GetMember("ContentType"));
                }
                catch
                {
                    return string.Empty;
                }
            }
            set
            {
                // Unlike the getter, the setter does not catch errors. After Dispose, m_Request is
                // null and this throws.
                m_Request.SetMember("ContentType", value);
            }
        }

        /// <summary>
        /// Cookies, The cookies from the client.
        /// </summary>
        public override HttpCookieCollection Cookies
        {
            get
            {
                return m_ASPCookies;
            }
        }

        /// <summary>
        /// Form, The Form data from the client.
        /// </summary>
        public override NameValueCollection Form
        {
            get
            {
                return m_ASPForm;
            }
        }

        /// <summary>
        /// Headers, The Header info from the client.
        /// </summary>
        public override NameValueCollection Headers
        {
            get
            {
                return m_ASPHeaders;
            }
        }

        /// <summary>
        /// Host, The Host address with port number, ip number if.
        /// </summary>
        public override string Host
        {
            get
            {
                // There is no try/catch here, unlike the other getters. Reading this after Dispose
                // throws.
                return Convert.ToString(m_Request.GetMember("Host"));
            }
        }

        /// <summary>
        /// Returns the HTTP data-transfer method (such as GET, POST, or HEAD) used by the client.
        /// </summary>
        public override string HttpMethod
        {
            get
            {
                try
                {
				    return Convert.ToString(m_Request.GetMember("Request_Method"));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// IsLocal, Whether the request is from the same server or not. Note Not used by APPLib.
        /// </summary>
        public override bool IsLocal
        {
            get
            {
                try
                {
                    return Convert.ToBoolean(m_Request.GetMember("IsLocal"));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Params, Get(); The combined result of QueryString Cookies, Form and ServerVariables collections.
        /// </summary>
        public override NameValueCollection Params
        {
            get { return m_ASPParams; }
        }

        /// <summary>
        /// QueryString, The Query string sent with the request.
        /// </summary>
        public override NameValueCollection QueryString
        {
            get
            {
                return m_ASPQueryString;
            }
        }

        /// <summary>
        /// RawUrl, The Complete Url of the request.
        /// </summary>
        public override string RawUrl
        {
            get
            {
                try
                {
                    return Convert.ToString(m_Request.GetMember("Request_URI"));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Referer, Information about the page the request originated from.
        /// </summary>
        public override string Referer
        {
            get
            {
                // This reads the header-derived value when a Referer header was present, because
                // the header loop in the constructor overwrote HTTP_REFERER.
                return ServerVariables["HTTP_REFERER"];
            }
        }

        /// <summary>
        /// REMOTE_ADDR, The IP Address of the client.
        /// </summary>
        public override string Remote_Addr
        {
            get
            {
                return UserHostAddress;
            }
        }

        /// <summary>
        /// Alias of RequestUri.
        /// </summary>
        public override string Request_Uri
        {
            get
            {
                return RawUrl;
            }
        }

        /// <summary>
        /// ScriptName, The Virtual Path of the page requested.
        /// </summary>
        public override string ScriptName
        {
            get
            {
                try
                {
                    return Convert.ToString(m_Request.GetMember("Script_Name"));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// ServerVariables, The NameValueCollection of data available in theServer_Variables member of the request.
        /// </summary>
        public override NameValueCollection ServerVariables
        {
            get
            {
                return m_ASPServerVariables;
            }
        }

        /// <summary>
        /// UserAgent, The Client Browser and OS details.
        /// </summary>
        public override string UserAgent
        {
            get
            {
                try
                {
                    return Convert.ToString(m_Request.GetMember("UserAgent"));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// UserHostAddress, The IP Address of the client.
        /// </summary>
        public override string UserHostAddress
        {
            get
            {
                try
                {
				    return Convert.ToString(m_Request.GetMember("Remote_Addr"));
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Variables, A Variables object containing all any user defined experssion on the client via the url string.
        /// </summary>
        public override object Variables
        {
            get
            {
                object Vars = null;

                try
                {
                    // Every XBasicObject returned is tracked so that Dispose can release it. Each
                    // read adds another entry, so repeated reads grow the list until disposal.
                    Vars = m_Request.GetMember("Variables");
                    if (Vars is XBasicObject)
                        m_Variables.Add(Vars as XBasicObject);
                    return Vars;
                }
                catch
                {
                    // On failure, an empty "P" object is returned instead of null.
                    // SetClearOnUnwrap(true) marks it for clearing on unwrap, and it is tracked
                    // for disposal like any other returned object.
                    using (XBasicSession NullSession = new XBasicSession(-1, true))
                    {
                        XBasicObject NullProperty = NullSession.CreateInstance("P");
                        NullProperty.SetClearOnUnwrap(true);
                        m_Variables.Add(NullProperty);
                        return NullProperty;
                    }
                }
            }
        }
        public override string Script_Name
        {
            get
            {
                return ScriptName;
            }
        }
        #region Properties
        /// <summary>
        /// m_Disposed, Whether the object has already been disposed.
        /// </summary>       
        protected bool m_Disposed;

        // APP_PHY_PATH, AUTH_PASSWORD, AUTH_TYPE, AUTH_USER, CONTENT_LENGTH, CONTENT_TYPE, HTTP_COOKIE, HTTP_HOST, HTTP_METHOD, HTTP_REFERER, HTTP_URL, 
        // HTTP_USER_AGENT, HTTP_VERSION, PATH_INFO, QUERY_STRING, REMOTE_ADDR, REMOTE_HOST, REQUEST_METHOD, SCRIPT_NAME, SERVER_NAME, SERVER_PORT, 
        // SERVER_PORT_SECURE, SERVER_PROTOCOL, SERVER_SOFTWARE, SERVER_URL
        // HTTPS (YES/NO)
        // REMOTE_ADDR - IP ADDRESS OF CLIENT

        /// <summary>
        /// m_Request, The Five Http Request object.
        /// </summary>
        protected XBasicObject m_Request;

        /// <summary>
        /// m_ReqInfo, The return value from the Server.Execute method containing the Usr defined file we should
        /// handle the request with, must be processed by this same IHttpHandler.Process, and the scriptname value.
        /// </summary>
        protected RequestContext m_ReqInfo;

        // Request.ServerVariables

        /// <summary>
        /// m_ASPCookies, The cookies from the client.
        /// </summary>
        protected HttpCookieCollection m_ASPCookies = new HttpCookieCollection();

        /// <summary>
        /// m_ASPForm, The Form data from the client.
        /// </summary>
        protected NameValueCollection m_ASPForm = new NameValueCollection();

        /// <summary>
        /// m_ASPHeaders, The Header info from the client.
        /// </summary>
        protected NameValueCollection m_ASPHeaders = new NameValueCollection();

        /// <summary>
        /// m_ASPParams, The combined result of QueryString, Form, ServerVariables and Cookies collections.
        /// </summary>
        protected NameValueCollection m_ASPParams = new NameValueCollection();

        /// <summary>
        /// m_ASPQueryString, The Query string sent with the request.
        /// </summary>
        protected NameValueCollection m_ASPQueryString = new NameValueCollection();

        /// <summary>
        /// m_ASPServerVariables, The NameValueCollection of data available in theServer_Variables member of the request.
        /// </summary>
        protected NameValueCollection m_ASPServerVariables = new NameValueCollection();

        /// <summary>
        /// m_Browser, The .Net Browser object to use for this request.
        /// </summary>
        protected HttpBrowserCapabilities m_Browser = new HttpBrowserCapabilities();

        /// <summary>
        /// m_Variables, A Variables object containing all any user defined expressions on the client via the url string.
        /// </summary>
        protected List<XBasicObject> m_Variables = new List<XBasicObject>();
        #endregion

    }
}
