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
