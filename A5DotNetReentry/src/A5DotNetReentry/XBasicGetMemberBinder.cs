/*
 * Binds member reads with case-insensitive name matching. When binding fails, the binder falls
 * back to the supplied error suggestion as is.
 */
using System.Dynamic;

namespace A5DotNetReentry
{
	public class XBasicGetMemberBinder : GetMemberBinder
	{
		public XBasicGetMemberBinder(string Name)
			: base(Name, ignoreCase: true)
		{
		}

		public override DynamicMetaObject FallbackGetMember(DynamicMetaObject target, DynamicMetaObject ErrorSuggestion)
		{
			return ErrorSuggestion;
		}
	}
}
