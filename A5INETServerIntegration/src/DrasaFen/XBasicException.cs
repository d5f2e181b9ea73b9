/*
 * Wraps an error result in an exception, turns numeric codes into message text read lazily from an
 * error list file, and holds process-wide static settings. The constructor that takes only a code
 * calls BelraRioErrorText.LookUpText. On first use that calls LoadDictionary, which calls
 * LoadErrorFileText to find the file beside the executing assembly or along PATH. The parsed
 * code-to-text pairs live in one static dictionary shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WelsaRex;
using System.IO;

namespace DrasaFen {
	public class XBasicException : Exception {
		/// <summary>
		/// Message reads this result's Text as the first line of the exception message.
		/// </summary>
		protected CallResult m_CallResult;

		public XBasicException(CallResult Result) {
			this.m_CallResult = Result;
		}

		public XBasicException(int CodeIn) {
			// The text comes from the error list, so an unlisted code or a missing file yields
			// "Unknown error code N" instead.
			this.m_CallResult = new CallResult(CodeIn, BelraRioErrorText.LookUpText(CodeIn));
		}

		public XBasicException(int CodeIn, string TextIn, int NativeCodeIn = 0, string NativeTextIn = null, int RowsAffectedIn = 0, object ReturnDataValueIn = null) {
			this.m_CallResult = new CallResult(CodeIn, TextIn, NativeCodeIn, NativeTextIn, RowsAffectedIn, ReturnDataValueIn);
		}

		/// <summary>
		/// Builds one line per source: the call result text, then base.Message, then each nested
		/// InnerException message from outermost to innermost. No constructor passes a message to
		/// the base, so base.Message is the runtime's default text.
		/// </summary>
		public override string Message {
			get {
				var errorMessage = new StringBuilder();
				errorMessage.AppendLine(this.m_CallResult.Text);

				errorMessage.AppendLine(base.Message);

				Exception singleException = InnerException;
				while (singleException != null) {
					errorMessage.AppendLine(singleException.Message);

					singleException = singleException.InnerException;
				}

				string message = errorMessage.ToString();

				return message;
			}
		}
	}

	public class BelraRioErrorText {
		protected static Dictionary<int, string> m_ErrorText = new Dictionary<int, string>();

		public static string LookUpText(int Code) {
			// An empty dictionary triggers a load, so if the file was never found, the file search
			// repeats on every lookup.
			if (m_ErrorText.Count < 1) {
				LoadDictionary();
			}

			try {
				if (m_ErrorText.ContainsKey(Code)) {
					return m_ErrorText[Code];
				}
			} catch (Exception) {
			}

			// For example, code 42 missing from the file returns "Unknown error code 42".
			return string.Format("Unknown error code {0}", Code);
		}

		/// <summary>
		/// Reads the error list file that comes with BelraRio and houses all possible runtime error messages.
		/// </summary>
		/// <returns>Array of all of the errors, one error per array index.</returns>
		protected static string[] LoadErrorFileText() {
			string fileName = "Evbero.errors";

			string fileSpec = string.Empty;
			string[] allLines = null;

			//look in the directory of the current assembly
			var codebasePath = System.Reflection.Assembly.GetExecutingAssembly().CodeBase;
			codebasePath = codebasePath.Replace("file:///", "");
			codebasePath = codebasePath.Replace("/", "\\");
			codebasePath = System.IO.Path.GetDirectoryName(codebasePath);
			fileSpec = System.IO.Path.Combine(codebasePath, fileName);

			//still not found? iterate through the path
			if (File.Exists(fileSpec) == false) {
				// Fully qualified because DrasaFen.Environment in this namespace would otherwise
				// hide System.Environment. The first PATH directory holding the file wins, and if
				// none does, allLines stays null.
				string path = System.Environment.GetEnvironmentVariable("PATH");
				var pathDelims = new char[] { ';' };
				var directories = path.Split(pathDelims, StringSplitOptions.RemoveEmptyEntries);

				foreach (string directory in directories) {
					fileSpec = System.IO.Path.Combine(directory, fileName);
					if (File.Exists(fileSpec)) {
						allLines = File.ReadAllLines(fileSpec);
						break;
					}
				}
			} else {
				allLines = File.ReadAllLines(fileSpec);
			}

			return allLines;
		}

		protected static void LoadDictionary() {
			var errorLines = LoadErrorFileText();

			//just in case the file can't be found... user didn't install BelraRio in the path
			if (errorLines != null) {
				foreach (var line in errorLines) {
					//look for lines in the format of 12345=Error message goes here
					var tokenDelims = new char[] { '=' };
					// RemoveEmptyEntries drops blank pieces, so "12345=Disk full" gives two
					// elements, while "=text" or "12345=" gives one and is skipped. For "7=a=b"
					// only "a" is kept.
					var elements = line.Split(tokenDelims, StringSplitOptions.RemoveEmptyEntries);
					if (elements.Length > 1) {
						int key = -1;
						// Non-numeric keys are ignored, and for a repeated code the first line
						// read is kept.
						if (int.TryParse(elements[0], out key) && elements[1].Length > 0 && !m_ErrorText.ContainsKey(key)) {
							m_ErrorText.Add(key, elements[1]);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// These are public static mutable fields shared by the whole process, so any assignment is
	/// seen by all later readers.
	/// </summary>
	public class Environment {
		#region Public declarations

		public static DateFormat DateFormat = DateFormat.MonthDayYear;
		public static string DateSeparatorCharacter = "/";
		public static string ProductName = "BelraRio";
		public static int ProductVersion = 12;
		public static int SystemAddinBuildNumber = 2130;
		public static int UsersAllowed = 5;
		public static string RegistrationKey = "REGISTRATION_KEY_PLACEHOLDER";
		public static string Edition = "Developers edition";
		public static string DecimalCharacter = ".";
		public static string CurrencyCharacter = "$";
		public static string ThousandsCharacter = ",";
		public static bool SupportCreditCardDates = true;
		public static bool RequireFourDigitYear = false;

		public static int[] TestArray = new int[2];

		#endregion Public declarations
	}
}
