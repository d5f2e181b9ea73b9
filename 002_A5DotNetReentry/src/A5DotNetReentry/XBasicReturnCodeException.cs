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
	/// Carries an Xbasic return code, which ReturnCode gives back.
	/// </summary>
	public class XBasicReturnCodeException : Exception
	{
		protected int m_Code;

		public XBasicReturnCodeException(int Code)
		{
			m_Code = Code;
		}

		public int ReturnCode()
		{
			return m_Code;
		}
	}
}
