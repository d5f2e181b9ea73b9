/*
 * Keeps one static queue of report requests that every ReportServer object reads and changes, so
 * all the numbered server types act on the same requests. Requests are looked up by id with a scan
 * from the front. A worker takes the first waiting request with GetNext and reports progress
 * through SetResponse. When a request first completes, SetResponse adjusts the counters in
 * Module1.fix and signals its event. DropRequest removes a request by building a new array under a
 * lock. The native handle structs at the end send copying and release to Module1 routines.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace A5ReportServer
{
	public partial class ReportRequest
	{
		/// <summary>
		/// The array is replaced as a whole, never edited in place, so a reader that copies the
		/// reference into a local scans a stable snapshot; null behaves as an empty queue.
		/// </summary>
		public static ReportRequest[] requestQueue;

		public static System.Threading.ManualResetEvent workQueue;

		public static string quitRequest;

		/// <summary>
		/// DropRequest takes this lock around its copy, remove and replace, so two drops cannot
		/// each build an array from the same old queue and lose one removal.
		/// </summary>
		private static readonly object queueLock = new object();

		public string requestId;

		public string definition;

		public string status;

		public string error;

		public string filename;

		/// <summary>
		/// Set once by SetResponse and never cleared, so the counters in Module1.fix are adjusted
		/// at most once for completion, and DropRequest can tell whether completion already counted
		/// the request.
		/// </summary>
		public bool done;

		/// <summary>
		/// Left null by the constructor; SetResponse sets it and then nulls it, so a waiter is
		/// released once.
		/// </summary>
		public System.Threading.ManualResetEvent requestDone;

		static ReportRequest()
		{
		}

		public ReportRequest(string _req, string _def, string _status, string _filename)
		{
			requestId = _req;
			definition = _def;
			status = _status;
			filename = _filename;
			done = false;
			requestDone = null;
		}

		/// <summary>
		/// Compares ids with ordinal string equality, so with duplicate ids the earliest entry
		/// wins; a null or empty queue gives null.
		/// </summary>
		public static ReportRequest FindRequest(string name)
		{
			ReportRequest[] array = requestQueue;
			if (array != null)
			{
				int num = 0;
				if (0 < array.Length)
				{
					ReportRequest result;
					while (true)
					{
						ReportRequest reportRequest = array[num];
						if (reportRequest.requestId == name)
						{
							result = reportRequest;
							break;
						}
						num++;
						if (num >= array.Length)
						{
							return null;
						}
					}
					return result;
				}
			}
			return null;
		}

		public unsafe static string DropRequest(string name)
		{
			ReportRequest reportRequest = FindRequest(name);
			if (reportRequest != null)
			{
				// One drop at a time replaces the queue; a request that another drop removed first
				// is not counted again.
				lock (queueLock)
				{
					List<ReportRequest> list = new List<ReportRequest>();
					list.AddRange(requestQueue);
					if (list.Remove(reportRequest))
					{
						requestQueue = list.ToArray();
						// A request that is not done is taken off the int at offset 12 and added
						// to the int at offset 20. For example 3 and 5 become 2 and 6. A value of
						// 0 or less is left alone, which keeps it from going negative. Done
						// requests were already moved by SetResponse, so they are skipped here.
						if (!reportRequest.done && Module1.fix != null)
						{
							byte* entry = (byte*)Module1.fix;
							int num = *(int*)(entry + 12);
							if (num > 0)
							{
								*(int*)(entry + 12) = num - 1;
								*(int*)(entry + 20) += 1;
							}
						}
					}
				}
				// Returns the status found before removal even when another drop removed the
				// request first, so only "Not Found" shows that the id was missing.
				return reportRequest.status;
			}
			return "Not Found";
		}
	}

	public class ReportServer : MarshalByRefObject
	{
		/// <summary>
		/// Matches the exact, case-sensitive status "Waiting" and does not change it, so repeated
		/// calls return the same request until SetResponse gives it another status.
		/// </summary>
		public ReportRequest GetNext()
		{
			ReportRequest[] array = ReportRequest.requestQueue;
			if (array != null)
			{
				int num = 0;
				if (0 < array.Length)
				{
					ReportRequest result;
					while (true)
					{
						ReportRequest reportRequest = array[num];
						if (reportRequest.status == "Waiting")
						{
							result = reportRequest;
							break;
						}
						num++;
						if (num >= array.Length)
						{
							return null;
						}
					}
					return result;
				}
			}
			return null;
		}

		public string DropRequest(string requestId)
		{
			return ReportRequest.DropRequest(requestId);
		}

		/// <summary>
		/// Returns the status the request had before this call. The error is always overwritten,
		/// even with null, while an empty or null filename keeps the old one.
		/// </summary>
		public unsafe string SetResponse(string requestId, string status, string error, bool done, string filename)
		{
			ReportRequest reportRequest = ReportRequest.FindRequest(requestId);
			string result = "Not Found";
			if (reportRequest != null)
			{
				result = reportRequest.status;
				reportRequest.status = status;
				reportRequest.error = error;
				if (!string.IsNullOrEmpty(filename))
				{
					reportRequest.filename = filename;
				}
				// Only the first done report counts. For example, with offset 12 at 2 and offset
				// 16 at 7 they become 1 and 8, and a second done call for the same request changes
				// nothing.
				if (done && !reportRequest.done)
				{
					reportRequest.done = true;
					if (Module1.fix != null)
					{
						byte* entry = (byte*)Module1.fix;
						int num = *(int*)(entry + 12);
						if (num > 0)
						{
							*(int*)(entry + 12) = num - 1;
							*(int*)(entry + 16) += 1;
						}
					}
					// Setting and then dropping the event wakes its waiters once; later calls find
					// it null.
					if (reportRequest.requestDone != null)
					{
						reportRequest.requestDone.Set();
						reportRequest.requestDone = null;
					}
				}
			}
			return result;
		}

		public string Status(string requestId)
		{
			ReportRequest reportRequest = ReportRequest.FindRequest(requestId);
			if (reportRequest != null)
			{
				return reportRequest.status;
			}
			return "Not Found";
		}

		public string GetResponse(string requestId)
		{
			ReportRequest reportRequest = ReportRequest.FindRequest(requestId);
			if (reportRequest != null)
			{
				return reportRequest.CreateResponseDefiniton();
			}
			// Unlike Status, a missing id gives an empty string rather than "Not Found".
			return "";
		}

		/// <summary>
		/// Builds one copy of the format per request in queue order. A null or empty format becomes
		/// one id per line. For example, "$(i)=$(s);" over requests A Waiting and B Done gives
		/// "A=Waiting;B=Done;". A null queue returns "" before the format is defaulted.
		/// </summary>
		public string Enumerate(string format)
		{
			ReportRequest[] array = ReportRequest.requestQueue;
			string text = "";
			if (array != null)
			{
				if (string.IsNullOrEmpty(format))
				{
					format = "$(i)\r\n";
				}
				int i = 0;
				if (i < array.Length)
				{
					do
					{
						ReportRequest reportRequest = array[i];
						string text2 = "";
						text2 = text2 + format;
						if (text2.Contains("$(i)"))
						{
							text2 = text2.Replace("$(i)", reportRequest.requestId);
						}
						if (text2.Contains("$(s)"))
						{
							text2 = text2.Replace("$(s)", reportRequest.status);
						}
						// Any "$(" left after the two fixed substitutions sends the text and the
						// request's definition to Module1.gxa, and its result replaces the text.
						if (text2.Contains("$("))
						{
							text2 = Module1.gxa(reportRequest.definition, text2);
						}
						text += text2;
						i++;
					}
					while (i < array.Length);
				}
			}
			return text;
		}

		public string GetDefinition(string requestId)
		{
			ReportRequest reportRequest = ReportRequest.FindRequest(requestId);
			if (reportRequest != null)
			{
				return reportRequest.definition;
			}
			return "";
		}

		public bool RequestAllowed()
		{
			return true;
		}

		public int GetProcessNumber()
		{
			return -1;
		}
	}
	/// <summary>
	/// These numbered subclasses add no members; each is a separate type with the same behavior
	/// over the one shared static queue.
	/// </summary>
	public class ReportServer1 : ReportServer
	{
	}
	public class ReportServer2 : ReportServer
	{
	}
	public class ReportServer3 : ReportServer
	{
	}
	public class ReportServer4 : ReportServer
	{
	}
	public class ReportServer5 : ReportServer
	{
	}
	public class ReportServer6 : ReportServer
	{
	}
	public class ReportServer7 : ReportServer
	{
	}
	public class ReportServer8 : ReportServer
	{
	}
	public class ReportServer9 : ReportServer
	{
	}
	public class ReportServer10 : ReportServer
	{
	}
	public class ReportServer11 : ReportServer
	{
	}
	public class ReportServer12 : ReportServer
	{
	}
	public class ReportServer13 : ReportServer
	{
	}
	public class ReportServer14 : ReportServer
	{
	}
	public class ReportServer15 : ReportServer
	{
	}
	public class ReportServer16 : ReportServer
	{
	}
	public class ReportServer17 : ReportServer
	{
	}
	public class ReportServer18 : ReportServer
	{
	}
	public class ReportServer19 : ReportServer
	{
	}
	public class ReportServer20 : ReportServer
	{
	}
	public class ReportServer21 : ReportServer
	{
	}
	public class ReportServer22 : ReportServer
	{
	}
	public class ReportServer23 : ReportServer
	{
	}
	public class ReportServer24 : ReportServer
	{
	}
	public class ReportServer25 : ReportServer
	{
	}
	public class ReportServer26 : ReportServer
	{
	}
	public class ReportServer27 : ReportServer
	{
	}
	public class ReportServer28 : ReportServer
	{
	}
	public class ReportServer29 : ReportServer
	{
	}
	public class ReportServer30 : ReportServer
	{
	}
	public class ReportServer31 : ReportServer
	{
	}
	public class ReportServer32 : ReportServer
	{
	}
}
/// <summary>
/// Each of these native-layout structs keeps its size from the layout attribute. Assign copies the
/// source into the destination and Release frees the destination, each through its own Module1
/// routine, so every Assign must be matched by one Release.
/// </summary>
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct ParameterHandle
{
	[SpecialName]
	public unsafe static void Assign(ParameterHandle* A_0, ParameterHandle* A_1)
	{
		Module1.CloneParameterHandle(A_0, A_1);
	}

	[SpecialName]
	public unsafe static void Release(ParameterHandle* A_0)
	{
		Module1.FreeParameterHandle(A_0);
	}
}
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct EnumeratorHandle
{
	[SpecialName]
	public unsafe static void Assign(EnumeratorHandle* A_0, EnumeratorHandle* A_1)
	{
		Module1.CloneEnumeratorHandle(A_0, A_1);
	}

	[SpecialName]
	public unsafe static void Release(EnumeratorHandle* A_0)
	{
		Module1.FreeEnumeratorHandle(A_0);
	}
}
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeValueOne
{
	[SpecialName]
	public unsafe static void Assign(NativeValueOne* A_0, NativeValueOne* A_1)
	{
		Module1.ibv(A_0, A_1);
	}

	[SpecialName]
	public unsafe static void Release(NativeValueOne* A_0)
	{
		Module1.ibx(A_0);
	}
}
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeValueTwo
{
	[SpecialName]
	public unsafe static void Assign(NativeValueTwo* A_0, NativeValueTwo* A_1)
	{
		Module1.icc(A_0, A_1);
	}

	[SpecialName]
	public unsafe static void Release(NativeValueTwo* A_0)
	{
		Module1.ice(A_0);
	}
}
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StringHandle
{
	[SpecialName]
	public unsafe static void Assign(StringHandle* A_0, StringHandle* A_1)
	{
		Module1.CopyStringHandle(A_0, A_1);
	}

	[SpecialName]
	public unsafe static void Release(StringHandle* A_0)
	{
		Module1.FreeStringHandle(A_0);
	}
}
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeValueThree
{
	[SpecialName]
	public unsafe static void Assign(NativeValueThree* A_0, NativeValueThree* A_1)
	{
		Module1.iee(A_0, A_1);
	}

	[SpecialName]
	public unsafe static void Release(NativeValueThree* A_0)
	{
		Module1.ief(A_0);
	}
}
[NativeCppClass]
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct StreamHandle
{
	[SpecialName]
	public unsafe static void Assign(StreamHandle* A_0, StreamHandle* A_1)
	{
		Module1.CopyStreamHandle(A_0, A_1);
	}

	[SpecialName]
	public unsafe static void Release(StreamHandle* A_0)
	{
		Module1.FreeStreamHandle(A_0);
	}
}
