/*
 * Binds member deletion with case-insensitive name matching. When the target cannot handle it, the
 * binder returns the caller's error suggestion unchanged.
 */
using System.Dynamic;

namespace A5DotNetReentry
{
	public class XBasicDeleteMemberBinder : DeleteMemberBinder
	{
		public XBasicDeleteMemberBinder(string Name)
			: base(Name, ignoreCase: true)
		{
		}

		public override DynamicMetaObject FallbackDeleteMember(DynamicMetaObject target, DynamicMetaObject ErrorSuggestion)
		{
			return ErrorSuggestion;
		}
	}
}
