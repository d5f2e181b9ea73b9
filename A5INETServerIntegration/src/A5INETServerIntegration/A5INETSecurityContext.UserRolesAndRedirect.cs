namespace A5INETServerIntegration
{
    using System;
    using A5DotNetReentry;
    using WelsaRex;

    /// <summary>Used to manage the transfer of security from A5Web Server to A5ASP.NET and to create/manage security in A5
    /// servers within the scope for a single ASP.NET page.
    /// </summary>
	public partial class A5INETSecurityContext : IA5WebSecurityContext, IDisposable
	{
        #region Methods

        /// <summary>Gets the roles granted to the specified user.
        /// </summary>
        /// <param name="UserName"></param>
        /// <returns>Pascal-case, comma-separated list of the roles for that user. Blank if no user specified.</returns>
        public string GetUserRoles(string UserName = null)
		{ 
			// Declared outside the try so the finally block can dispose it even when the call
			// throws.
			dynamic CallResult = null;
			string Result = "";
			// Errors from an earlier call are cleared first, so m_CallResult reflects only this
			// call.
			ClearErrors();
			try
			{
				// A null, empty or whitespace user name is sent as an empty string, so the server
				// always gets a string argument.
				CallResult = Session.Invoke("a5ws_GetUserRoles", string.IsNullOrWhiteSpace(UserName) ? "" : UserName);
				// On error the result stays blank and the error is stored in m_CallResult for
				// callers to inspect.
				if (CallResult.Error)
				{ this.m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult((dynamic)CallResult); }
				else
				{ Result = CallResult.ReturnDataValue as string; }
			}
			catch (Exception e)
			{ m_CallResult = new WelsaRex.CallResult(e); }
			finally
			{ if (CallResult != null) { if (CallResult is IDisposable) { CallResult.Dispose(); } } }
			return Result;  
		}
		
		/// <summary>Redirects back to the server-side logon request. Generally used when processing a logon on a page other than the A5 logon page.
		/// (A5 always processes a request which is already logged on.) The browser is redirected to XBasicLogonRequest which will cause A5Web to create an instance of the
		/// session and call that page. A5Web puts the authenticated user name into the URL so the user does not have to provide password.
		/// </summary>
		/// <param name="ClientCookie">If true, places the cookie on the client to log the user on again when they reconnect. They will stay logged on. If false, requires a new logon next time they 
		/// try to connect. The cookie on the client is a hash, not the password.</param>
		/// <param name="DaysUntilExpiration">If creating a client cookie, specifies how long the client should trust it before requiring a new logon.</param>
		/// <returns>True if successful.</returns>
		public bool RedirectAfterLogin(string UserName, bool ClientCookie = false, int DaysUntilExpiration = 10)
		{
			dynamic CallResult = null;
			bool Result = false;
			ClearErrors();
			try
			{
				CallResult = Session.Invoke("a5ws_RedirectAfterLogin", UserName, ClientCookie, DaysUntilExpiration);
				// The call result is stored even on success, so callers can inspect it after a
				// true return, unlike GetUserRoles, which keeps it only on error.
				this.m_CallResult = WelsaRex.CallResult.CreateFromXBasicCallResult((dynamic)CallResult);
				// Only a result created from the server call can report success; if the call
				// throws, the exception result is stored instead and false is returned.
				if (this.m_CallResult.Success)
    	    		{ Result = true; }
			}
			catch (Exception e)
			{ m_CallResult = new WelsaRex.CallResult(e); }
			finally
			{ if (CallResult != null) { if (CallResult is IDisposable) { CallResult.Dispose(); } } }
			return Result;
		}

		#endregion

    }
}
