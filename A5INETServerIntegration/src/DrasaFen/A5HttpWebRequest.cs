/*
 * Builds an HTTP request whose URL carries a numeric IPv4 address in place of the host name, then
 * exposes the standard HttpWebRequest surface by forwarding to an inner request. The constructor
 * does all the work. It parses the URL and asks DNS about the host unless the host is already an
 * IP literal. It then writes the first IPv4 address into the URL text and creates the inner
 * request from the result. The public members after the constructor pass straight through, so the
 * usual HttpWebRequest order applies: set properties, optionally write the body, then get the
 * response. Deriving from MarshalByRefObject lets a caller in another application domain use the
 * instance through a proxy instead of a copy.
 */
using System;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Net.Sockets;

namespace DrasaFen
{
    /// <summary>
    /// Wraps an HttpWebRequest and resolves the URL host to an IPv4 address before any request is
    /// made. Every property and method below forwards straight to m_HttpWebRequest, which the
    /// constructor creates for the resolved URL; a host that cannot be resolved leaves it unset.
    /// </summary>
    class A5HttpWebRequest : MarshalByRefObject
    {
        /// <summary>
        /// The inner request exists only once the constructor reaches its last line; when no IPv4
        /// address is found, every forwarding member below dereferences null and throws
        /// NullReferenceException.
        /// </summary>
        HttpWebRequest m_HttpWebRequest;
        long m_DnsTimeoutMS = 5000;
        /// <summary>
        /// The URL exactly as the caller passed it; the resolved form is made from this text by
        /// replacing the host substring.
        /// </summary>
        string m_RequestedUrl = string.Empty;
        /// <summary>
        /// Stays empty when the lookup yields no IPv4 address; otherwise it holds the URL the inner
        /// request is created with.
        /// </summary>
        string m_ResolvedUrl = string.Empty;

        public A5HttpWebRequest(string Url, Int64 DnsTimeoutMs = 15000)
        {
            m_RequestedUrl = Url;
            // Parsing comes first, so a malformed or relative URL throws UriFormatException before
            // any DNS traffic happens.
            Uri A5UrlToHttpWebRequest = new Uri(Url);
            string RemoteIp = string.Empty;
            // Only a name goes to DNS; IPv4 and IPv6 literals are used as written, so a URL with
            // an IPv6 literal keeps that address.
            if (A5UrlToHttpWebRequest.HostNameType != UriHostNameType.IPv4
             && A5UrlToHttpWebRequest.HostNameType != UriHostNameType.IPv6)
            {
                // Looup IP Address
                var addresses = System.Net.Dns.GetHostAddresses(A5UrlToHttpWebRequest.Host);
                // The returned list can mix IPv6 and IPv4 entries; the loop takes the first
                // InterNetwork (IPv4) entry in returned order and ignores the rest. A name DNS
                // cannot resolve at all makes GetHostAddresses throw SocketException out of the
                // constructor, so that case never reaches the empty check below.
                foreach (var address in addresses)
                {
                    if (address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        RemoteIp = address.ToString();
                        break;
                    };
                };
                // Reached when the name resolves only to IPv6 addresses; returning here leaves
                // both m_ResolvedUrl and the inner request unset, yet the caller still receives an
                // object.
                if (String.IsNullOrEmpty(RemoteIp))
                {
                    // Cannot Resolve remote host...
                    return;
                };
                m_ResolvedUrl = m_RequestedUrl.Replace(A5UrlToHttpWebRequest.Host, RemoteIp);
            }
            else
            {
                m_ResolvedUrl = m_RequestedUrl;
            };
            // WebRequest.Create picks the request type from the scheme; a URL that does not yield
            // an HttpWebRequest fails at this point.
            m_HttpWebRequest = (HttpWebRequest)WebRequest.Create(m_ResolvedUrl);
        }

        void ResolveUrl(string Url)
        {
        }


        public String Accept
        {
            get { return m_HttpWebRequest.Accept; }
            set { m_HttpWebRequest.Accept = value; }
        }
        /// <summary>
        /// Reports the resolved numeric URL rather than the requested name, and after an automatic
        /// redirect it changes to the responding URI while RequestUri does not.
        /// </summary>
        public Uri Address
        {
            get { return m_HttpWebRequest.Address; }
        }
        public bool AllowAutoRedirect
        {
            get { return m_HttpWebRequest.AllowAutoRedirect; }
            set { m_HttpWebRequest.AllowAutoRedirect = value; }
        }
        public bool AllowWriteStreamBuffering
        {
            get { return m_HttpWebRequest.AllowWriteStreamBuffering; }
            set { m_HttpWebRequest.AllowWriteStreamBuffering = value; }
        }
        public AuthenticationLevel AuthenticationLevel
        {
            get { return m_HttpWebRequest.AuthenticationLevel; }
            set { m_HttpWebRequest.AuthenticationLevel = value; }
        }
        public DecompressionMethods AutomaticDecompression
        {
            get { return m_HttpWebRequest.AutomaticDecompression; }
            set { m_HttpWebRequest.AutomaticDecompression = value; }
        }
        public RequestCachePolicy CachePolicy
        {
            get { return m_HttpWebRequest.CachePolicy; }
            set { m_HttpWebRequest.CachePolicy = value; }
        }
        public X509CertificateCollection ClientCertificates
        {
            get { return m_HttpWebRequest.ClientCertificates; }
            set { m_HttpWebRequest.ClientCertificates = value; }
        }
        public string Connection
        {
            get { return m_HttpWebRequest.Connection; }
            set { m_HttpWebRequest.Connection = value; }
        }
        public string ConnectionGroupName
        {
            get { return m_HttpWebRequest.ConnectionGroupName; }
            set { m_HttpWebRequest.ConnectionGroupName = value; }
        }
        public long ContentLength
        {
            get { return m_HttpWebRequest.ContentLength; }
            set { m_HttpWebRequest.ContentLength = value; }
        }
        public string ContentType
        {
            get { return m_HttpWebRequest.ContentType; }
            set { m_HttpWebRequest.ContentType = value; }
        }
        public HttpContinueDelegate ContinueDelegate
        {
            get { return m_HttpWebRequest.ContinueDelegate; }
            set { m_HttpWebRequest.ContinueDelegate = value; }
        }
        public CookieContainer CookieContainer
        {
            get { return m_HttpWebRequest.CookieContainer; }
            set { m_HttpWebRequest.CookieContainer = value; }
        }
        public ICredentials Credentials
        {
            get { return m_HttpWebRequest.Credentials; }
            set { m_HttpWebRequest.Credentials = value; }
        }
        /// <summary>
        /// Unlike its neighbours this reads and writes the static
        /// HttpWebRequest.DefaultCachePolicy, so a set here changes the default for every
        /// HttpWebRequest in the application domain, not just this one.
        /// </summary>
        public RequestCachePolicy DefaultCachePolicy
        {
            get { return HttpWebRequest.DefaultCachePolicy; }
            set { HttpWebRequest.DefaultCachePolicy = value; }
        }
        public DateTime Date
        {
            get { return m_HttpWebRequest.Date; }
            set { m_HttpWebRequest.Date = value; }
        }
        /// <summary>
        /// Static as well: a value set through any instance applies to all requests in the
        /// application domain.
        /// </summary>
        public int DefaultMaximumErrorResponseLength
        {
            get { return HttpWebRequest.DefaultMaximumErrorResponseLength; }
            set { HttpWebRequest.DefaultMaximumErrorResponseLength = value; }
        }
        /// <summary>
        /// Static as well: a value set through any instance applies to all requests in the
        /// application domain.
        /// </summary>
        public int DefaultMaximumResponseHeadersLength
        {
            get { return HttpWebRequest.DefaultMaximumResponseHeadersLength; }
            set { HttpWebRequest.DefaultMaximumResponseHeadersLength = value; }
        }
        public String Expect
        {
            get { return m_HttpWebRequest.Expect; }
            set { m_HttpWebRequest.Expect = value; }
        }
        public bool HaveResponse
        {
            get { return m_HttpWebRequest.HaveResponse; }
        }
        public WebHeaderCollection Headers
        {
            get { return m_HttpWebRequest.Headers; }
            set { m_HttpWebRequest.Headers = value; }
        }
        /// <summary>
        /// Because the inner URL names an IP, the Host header carries that address by default;
        /// setting this property sends a different name in the header, such as the originally
        /// requested host, while the connection still goes to the IP.
        /// </summary>
        public string Host
        {
            get { return m_HttpWebRequest.Host; }
            set { m_HttpWebRequest.Host = value; }
        }
        public DateTime IfModifiedSince
        {
            get { return m_HttpWebRequest.IfModifiedSince; }
            set { m_HttpWebRequest.IfModifiedSince = value; }
        }
        public TokenImpersonationLevel ImpersonationLevel
        {
            get { return m_HttpWebRequest.ImpersonationLevel; }
            set { m_HttpWebRequest.ImpersonationLevel = value; }
        }
        public bool KeepAlive
        {
            get { return m_HttpWebRequest.KeepAlive; }
            set { m_HttpWebRequest.KeepAlive = value; }
        }
        public int MaximumAutomaticRedirections
        {
            get { return m_HttpWebRequest.MaximumAutomaticRedirections; }
            set { m_HttpWebRequest.MaximumAutomaticRedirections = value; }
        }
        public int MaximumResponseHeadersLength
        {
            get { return m_HttpWebRequest.MaximumResponseHeadersLength; }
            set { m_HttpWebRequest.MaximumResponseHeadersLength = value; }
        }
        public string Method
        {
            get { return m_HttpWebRequest.Method; }
            set { m_HttpWebRequest.Method = value; }
        }
        public string MediaType
        {
            get { return m_HttpWebRequest.MediaType; }
            set { m_HttpWebRequest.MediaType = value; }
        }
        public bool Pipelined
        {
            get { return m_HttpWebRequest.Pipelined; }
            set { m_HttpWebRequest.Pipelined = value; }
        }
        public bool PreAuthenticate
        {
            get { return m_HttpWebRequest.PreAuthenticate; }
            set { m_HttpWebRequest.PreAuthenticate = value; }
        }
        public Version ProtocolVersion
        {
            get { return m_HttpWebRequest.ProtocolVersion; }
            set { m_HttpWebRequest.ProtocolVersion = value; }
        }
        public IWebProxy Proxy
        {
            get { return m_HttpWebRequest.Proxy; }
            set { m_HttpWebRequest.Proxy = value; }
        }
        public int ReadWriteTimeout
        {
            get { return m_HttpWebRequest.ReadWriteTimeout; }
            set { m_HttpWebRequest.ReadWriteTimeout = value; }
        }
        public string Referer
        {
            get { return m_HttpWebRequest.Referer; }
            set { m_HttpWebRequest.Referer = value; }
        }
        /// <summary>
        /// Returns the resolved numeric URL, not the one given to the constructor.
        /// </summary>
        public Uri RequestUri
        {
            get { return m_HttpWebRequest.RequestUri; }
        }
        public bool SendChunked
        {
            get { return m_HttpWebRequest.SendChunked; }
            set { m_HttpWebRequest.SendChunked = value; }
        }
        /// <summary>
        /// The service point belongs to the resolved scheme, IP and port, so connection limits and
        /// pooling are shared with other requests to that address rather than to the host name.
        /// </summary>
        public ServicePoint ServicePoint
        {
            get { return m_HttpWebRequest.ServicePoint; }
        }
        public int Timeout
        {
            get { return m_HttpWebRequest.Timeout; }
            set { m_HttpWebRequest.Timeout = value; }
        }
        public string TransferEncoding
        {
            get { return m_HttpWebRequest.TransferEncoding; }
            set { m_HttpWebRequest.TransferEncoding = value; }
        }
        public bool UnsafeAuthenticatedConnectionSharing
        {
            get { return m_HttpWebRequest.UnsafeAuthenticatedConnectionSharing; }
            set { m_HttpWebRequest.UnsafeAuthenticatedConnectionSharing = value; }
        }
        public bool UseDefaultCredentials
        {
            get { return m_HttpWebRequest.UseDefaultCredentials; }
            set { m_HttpWebRequest.UseDefaultCredentials = value; }
        }
        public string UserAgent
        {
            get { return m_HttpWebRequest.UserAgent; }
            set { m_HttpWebRequest.UserAgent = value; }
        }
        public void Abort()
        {
            m_HttpWebRequest.Abort();
        }
        /// <summary>
        /// Each AddRange overload appends a byte range to the Range header. A single value n means
        /// from offset n to the end, or the last n bytes when n is negative. The rangeSpecifier
        /// overloads replace the default "bytes" unit.
        /// </summary>
        public void AddRange(int range)
        {
            m_HttpWebRequest.AddRange(range);
        }
        public void AddRange(long range)
        {
            m_HttpWebRequest.AddRange(range);
        }
        public void AddRange(int from, int to)
        {
            m_HttpWebRequest.AddRange(from, to);
        }
        public void AddRange(long from, long to)
        {
            m_HttpWebRequest.AddRange(from, to);
        }
        public void AddRange(string rangeSpecifier, int range)
        {
            m_HttpWebRequest.AddRange(rangeSpecifier, range);
        }
        public void AddRange(string rangeSpecifier, long range)
        {
            m_HttpWebRequest.AddRange(rangeSpecifier, range);
        }
        public void AddRange(string rangeSpecifier, int from, int to)
        {
            m_HttpWebRequest.AddRange(rangeSpecifier, from, to);
        }
        public void AddRange(string rangeSpecifier, long from, long to)
        {
            m_HttpWebRequest.AddRange(rangeSpecifier, from, to);
        }
        /// <summary>
        /// Starts an asynchronous request for the body stream; it must be completed by
        /// EndGetRequestStream with the IAsyncResult returned here.
        /// </summary>
        [System.Security.Permissions.HostProtection
        (System.Security.Permissions.SecurityAction.LinkDemand, ExternalThreading = true)]
        public IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            return m_HttpWebRequest.BeginGetRequestStream(callback, state);
        }
        /// <summary>
        /// Must be paired with EndGetResponse on the same IAsyncResult, which is where the
        /// WebResponse, or any WebException, arrives.
        /// </summary>
        [System.Security.Permissions.HostProtection
        (System.Security.Permissions.SecurityAction.LinkDemand, ExternalThreading = true)]
        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return m_HttpWebRequest.BeginGetResponse(callback, state);
        }
        public System.IO.Stream EndGetRequestStream(IAsyncResult asyncResult)
        {
            return m_HttpWebRequest.EndGetRequestStream(asyncResult);
        }
        public System.IO.Stream EndGetRequestStream(IAsyncResult asyncResult, out TransportContext context)
        {
            return m_HttpWebRequest.EndGetRequestStream(asyncResult, out context);
        }
        public WebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            return m_HttpWebRequest.EndGetResponse(asyncResult);
        }
        /// <summary>
        /// Method, ContentLength and headers must be set before this call, since once the request
        /// is under way the inner request rejects most property changes with
        /// InvalidOperationException.
        /// </summary>
        public System.IO.Stream GetRequestStream()
        {
            return m_HttpWebRequest.GetRequestStream();
        }
        public System.IO.Stream GetRequestStream(out TransportContext context)
        {
            return m_HttpWebRequest.GetRequestStream(out context);
        }
        /// <summary>
        /// Sends the request synchronously and blocks until a response arrives or Timeout elapses;
        /// error status codes surface as WebException, and the caller must close the returned
        /// response.
        /// </summary>
        public WebResponse GetResponse()
        {
            return m_HttpWebRequest.GetResponse();
        }
    }
}
