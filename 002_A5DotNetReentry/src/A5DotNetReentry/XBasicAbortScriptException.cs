using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Net.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Security;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.SqlServer.Server;
namespace A5DotNetReentry
{
	/// <summary>
	/// Thrown to stop a running script; its message is always the same fixed text.
	/// </summary>
	public class XBasicAbortScriptException : Exception
	{
		public XBasicAbortScriptException()
			: base("Abort script requested")
		{
		}
	}
}
