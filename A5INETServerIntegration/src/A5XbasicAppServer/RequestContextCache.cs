using System;
using System.Collections.Generic;
using A5INETServerIntegration;

namespace A5XbasicAppServer
{
	/// <summary>
	/// Thread-safe map from request path to resolved RequestContext. All access is serialized by
	/// locking the instance.
	/// </summary>
	public class RequestContextCache : IDisposable
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public RequestContextCache( ServerSettings ServerSetting )
		{
			m_ServerSetting = ServerSetting;
		}

		~RequestContextCache()
		{
			this.Dispose( false );
		}

		public void Dispose()
		{
			this.Dispose( true );
			System.GC.SuppressFinalize( this );
		}

		protected virtual void Dispose( bool Disposing )
		{
			if( !this.m_Disposed )
			{
				// The dictionary is cleared only on explicit disposal. After disposal m_Cache is
				// null, and Get, Set, Delete and Clear will throw.
				if( ( Disposing ) && ( this.m_Cache != null ) )
				{
					this.m_Cache.Clear();
				}

				// Make the request context cache available for garbage collection.
				this.m_Cache = null;
				this.m_ServerSetting = null;

				this.m_Disposed = true;
			}
		}

		/// <summary>
		/// Gets a cached request context by a given request URL.
		/// </summary>
		/// <param name="Context">Object reference to hold cached request context.</param>
		/// <param name="RequestScriptName">The request URL of the request context obtain from the cache.</param>
		public bool Get( out RequestContext Context, string RequestScriptName )
		{
			lock( this )
			{
				if( !String.IsNullOrEmpty( RequestScriptName ) )
				{
					// A cached hit is refreshed in place, so concurrent holders of the same
					// context see the updated state.
					if( this.m_Cache.TryGetValue( RequestScriptName, out Context ) )
					{
						// Found cached request, refresh its existence state
						Context.CheckExists();
					}
					else
					{
						try
						{
							// Build a new request context
							Context = new RequestContext( RequestScriptName, this.m_ServerSetting );
						}
						catch( Exception )
						{
							Context = null;
							return false;
						}

						if( !Context.IsLivePreview )
						{
							// Cache that new request context. LivePreview resources do not get cached since their resource location can change at anytime.
							this.m_Cache[RequestScriptName] = Context;
						}
					}
				}
				else
				{
					Context = null;
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Sets a request context in the cache.
		/// </summary>
		/// <param name="RequestScriptName">The requested URL which should be the request context's ScriptName property.</param>
		/// <param name="Context">The request context object.</param>
		public bool Set( string RequestScriptName, RequestContext Context )
		{
			lock( this )
			{
				if( !String.IsNullOrEmpty( RequestScriptName ) )
				{
					// Overwrites any existing entry. A null Context is stored as given and is
					// later returned by Get, which then calls CheckExists on it.
					this.m_Cache[RequestScriptName] = Context;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Deletes a cached request context from the cache.
		/// </summary>
		public bool Delete( string RequestScriptName )
		{
			lock( this )
			{
				if( !String.IsNullOrEmpty( RequestScriptName ) )
				{
					this.m_Cache.Remove( RequestScriptName );
					return true;
				}
				return false;
			}
		}

		public bool Clear()
		{
			lock( this )
			{
				this.m_Cache.Clear();
				return true;
			}
		}

		private bool m_Disposed = false;
		protected A5INETServerIntegration.ServerSettings m_ServerSetting;
		protected System.Collections.Generic.Dictionary<String, RequestContext> m_Cache = new System.Collections.Generic.Dictionary<String, RequestContext>();
	}
}
