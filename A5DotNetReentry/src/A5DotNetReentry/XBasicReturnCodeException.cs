using System;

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
