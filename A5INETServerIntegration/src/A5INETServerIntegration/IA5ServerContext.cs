using DrasaFen;
using System;

namespace A5INETServerIntegration
{
    /// <summary>
    /// Summary description for IA5WServerContext.
    /// </summary>
    public abstract class IA5ServerContext : IDisposable
	{
		/// <summary>
		/// Destroys the object Instance calling final cleanup of this Instance. We never instantiate ourselves
		/// so noone ever needs to call us in Xbasic.
		/// </summary>
		public abstract void Dispose();
        
        /// <remarks>
        /// Several of our preview classes will not use certain functions and data of implementing classes. We use this
        /// boolean to determine if implementing classes are informed they are a preview class. It defaults to false on
        /// the base class so it should be overridden when the vit is true 
        /// </remarks>
        protected bool m_IsLivePreview;

        /// <summary>
        /// GridCache, The Grid Cached Data
        /// </summary>
        public abstract DataCache<byte[]> GridCache { get; }

        /// <summary>
		/// HostContext
		/// </summary>
		public abstract object HostContext {get;}

		/// <summary>
		/// HostContextName
		/// </summary>
		public abstract string HostContextName {get;}

		/// <summary>
		/// Request, A5Request. The request context for the current connection.
		/// </summary>
		public abstract IA5Request Request{ get;}

		/// <summary>
		/// Response, A5Response. The response context for the client connection.
		/// </summary>
		public abstract IA5Response Response{ get;}

		/// <summary>
		/// Security, A5WebSecurityContext. The Security context (web sessions are instantiated using this context).
		/// </summary>
		public abstract IA5WebSecurityContext Security{get;}

		/// <summary>
		/// Session, A5WebSessionContext. The Session context (Web Session fields and functions).
		/// </summary>
		public abstract IA5WebSessionContext Session{get;}

        /// <summary>
        /// ApplicationConfiguration, A5ApplicationConfiguration. Data
        /// </summary>
        public abstract IA5ApplicationConfiguration ApplicationConfiguration { get; }

        /// <summary>
        /// IsLivePreview, Whether this Server Context is for live preview
        /// </summary>
        public bool IsLivePreview { get { return m_IsLivePreview; } }
    }
}
