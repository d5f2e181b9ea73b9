using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Linq.Expressions;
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
	/// Binds member deletes by name, ignoring case.
	/// </summary>
	public class XBasicDeleteMemberBinder : DeleteMemberBinder
	{
		public XBasicDeleteMemberBinder(string Name)
			: base(Name, ignoreCase: true)
		{
		}

		/// <summary>
		/// When the target cannot handle the delete, this returns the suggested error as-is, which
		/// may be null.
		/// </summary>
		public override DynamicMetaObject FallbackDeleteMember(DynamicMetaObject target, DynamicMetaObject ErrorSuggestion)
		{
			return ErrorSuggestion;
		}
	}
}
