/*
 * Exception that carries only the given text as its message.
 */
using System;

namespace A5DotNetReentry
{
	public class XBasicErrorException : Exception
	{
		public XBasicErrorException(string Text)
			: base(Text)
		{
		}
	}
}
