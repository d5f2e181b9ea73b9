/*
 * Exception whose message always says that a script abort was requested.
 */
using System;

namespace A5DotNetReentry
{
	public class XBasicAbortScriptException : Exception
	{
		public XBasicAbortScriptException()
			: base("Abort script requested")
		{
		}
	}
}
