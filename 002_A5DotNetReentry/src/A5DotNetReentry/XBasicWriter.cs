using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Net.Security;
using System.Reflection;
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
	/// Stores a 32-bit native address as a uint, which assumes a 32-bit process.
	/// </summary>
	public class XBasicWriter
	{
		protected uint m_Pointer;

		public XBasicWriter(uint Pointer)
		{
			m_Pointer = Pointer;
		}

		/// <summary>
		/// Each Write appends to the output of the script that owns the pointer.
		/// </summary>
		public void Write(string Text)
		{
			Xbasic.Interpreter.WriteScriptOutput(m_Pointer, System.Text.Encoding.UTF8.GetBytes(Text ?? ""));
		}

		public void Write(byte[] Data)
		{
			Xbasic.Interpreter.WriteScriptOutput(m_Pointer, Data);
		}

		public void Write(double Number)
		{
			Write(Number.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}

		public void Write(bool Flag)
		{
			Write(Flag ? ".T." : ".F.");
		}
	}
}
