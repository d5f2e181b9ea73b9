/*
 * Binds member assignments with case-insensitive name matching. The fallback ignores the value and
 * returns the supplied error suggestion unchanged.
 */
using System.Dynamic;

namespace A5DotNetReentry
{
	public class XBasicSetMemberBinder : SetMemberBinder
	{
		public XBasicSetMemberBinder(string Name)
			: base(Name, ignoreCase: true)
		{
		}

		public override DynamicMetaObject FallbackSetMember(DynamicMetaObject target, DynamicMetaObject Value, DynamicMetaObject ErrorSuggestion)
		{
			return ErrorSuggestion;
		}
	}
}
