/*
 * Tracks per-thread memory reservations in MB for the process. It grants a new reservation only
 * when the current virtual memory, all reservations, the request and a safety margin stay under a
 * ceiling of 2 or 4 GB, set by whether the executable is large-address-aware. All state is static
 * and shared, and a single dictionary keyed by thread name both holds the reservations and serves
 * as the lock. Reading virtual memory also keeps a baseline at the lowest value seen, which is
 * used to report the most that could ever be granted. A granted request replaces the thread's
 * earlier reservation, ResetThreadMemoryUse removes one thread's reservation and ResetMemoryUse
 * clears them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Threading;
using WelsaRex;
namespace DrasaFen
{
	public class ThreadMemorySetAside
	{
		/// <summary>
		/// Zero means not yet measured; otherwise this holds the lowest virtual memory size seen so
		/// far, in MB.
		/// </summary>
		protected static Int32 m_BaselineMemoryUsedInMB = 0;
		protected static Int32 m_MemoryUseMarginInMB = 60;
		/// <summary>
		/// Ceiling in MB: 4096 if the executable is large-address-aware, else 2048.
		/// </summary>
		protected static Int32 m_MemoryAllowed = (IsLargeAddressAware ? 4 : 2) * 1024;
		protected static Boolean IsLargeAddressAware
		{
			get
			{
				Process  p;
				string   FilePath;

				p        = Process.GetCurrentProcess();
				FilePath = p.MainModule.FileName;
				using(FileStream fs = System.IO.File.OpenRead(FilePath))
				{
					var br =new BinaryReader(fs);

					UInt16  DOSHeader;

					DOSHeader = br.ReadUInt16();
					// PE layout: the file must start with "MZ", and offset 60 holds the position
					// of the PE header, which must begin with "PE\0\0".
					if (DOSHeader != 0x5a4d) { return false; }
					br.BaseStream.Position = 60;
					var PE_Header_Address = br.ReadUInt32();
					br.BaseStream.Position = PE_Header_Address;
					if (br.ReadUInt32() != 0x00004550) { return false; }
					// Skips the 18 bytes of COFF fields before Characteristics, whose 0x20 bit
					// marks a large-address-aware image.
					br.BaseStream.Position += 18;
					return (br.ReadUInt16() & 0x20) == 0x20;
				}
			}
		}
		protected static Int32 VirtualMemoryInUseInMB
		{
			get
			{
				Process  p;
				Int32    I;

				p = Process.GetCurrentProcess();
				// Converts bytes to whole MB by integer division, dropping any remainder.
				I = Convert.ToInt32(p.VirtualMemorySize64 / 1048576);
				if(m_BaselineMemoryUsedInMB == 0 || (m_BaselineMemoryUsedInMB > 0 && m_BaselineMemoryUsedInMB > I)) { m_BaselineMemoryUsedInMB = I; }
				return I;
			}
		}
		public static Int32 MemoryUseMarginInMB
		{
			get { return m_MemoryUseMarginInMB; }
			set { m_MemoryUseMarginInMB = value; }
		}
		protected static Dictionary<String,Int32>   m_ThreadMemoryUse = new Dictionary<String,Int32>();
		public static CallResult RequestMemorySetAside(String ThreadName, Int32 MemoryRequestedInMB)
		{
			Int32   VirtualMemoryInUse;
			Int32   TotalRequestedMemory;
			Int32   TotalRequestedMemoryForCallingThread;
			Boolean LockTaken;

			LockTaken = false;
			try
			{
				// The members called below take this same lock again; Monitor is reentrant, so the
				// owning thread does not block itself.
				System.Threading.Monitor.Enter(m_ThreadMemoryUse,ref LockTaken);
				// Ermittlung verbrauchtem virtuellem Speicher:
				VirtualMemoryInUse = VirtualMemoryInUseInMB;
				// Gesamtanfrage Speicherreservierung ermitteln:
				TotalRequestedMemory = MemoryUseTotalInMB;
				// Anzahl schon von diesem Thread reservierten MB ermitteln:
				TotalRequestedMemoryForCallingThread = MemoryUseThreadInMB(ThreadName);
				// The caller's current reservation is subtracted because a grant replaces it.
				// Example: request 200, reserved 300 (100 by this thread), 1200 in use, margin 60:
				// 200+300+1200+60-100 = 1660, under 2048, so it is granted.
				if ((MemoryRequestedInMB + TotalRequestedMemory + VirtualMemoryInUse + MemoryUseMarginInMB) - TotalRequestedMemoryForCallingThread < m_MemoryAllowed)
				{
					ResetThreadMemoryUse(ThreadName);
					m_ThreadMemoryUse.Add(ThreadName, MemoryRequestedInMB);
					return new CallResult(0, null, 0, null, 0, null);
				}
			}
			catch(Exception Ex)
			{
				// Exceptions come back inside the result instead of being thrown.
				return new CallResult(Ex);
			}
			finally
			{
				if (LockTaken) { System.Threading.Monitor.Exit(m_ThreadMemoryUse); }
			}
			// Mangels zur Verfügungstehendem Speicher » Ressourcenfehler:
			return new CallResult(1004, null, 0, null,0,null);
		}
		public static Int32 MemoryUseTotalInMB
		{
			get
			{
				Int32   Result;
				Boolean LockTaken;

				Result = 0;
				LockTaken = false;
				try
				{
					System.Threading.Monitor.Enter(m_ThreadMemoryUse,ref LockTaken);
					foreach(String ThreadName in m_ThreadMemoryUse.Keys) { Result += m_ThreadMemoryUse[ThreadName]; }
				}
				finally
				{
					if (LockTaken) { System.Threading.Monitor.Exit(m_ThreadMemoryUse); }
				}
				return Result;
			}
		}
		public static Int32 MaxMemoryEverAvailableInMB
		{
			get
			{
				// Baselinewert noch nicht initialisiert?
				if (m_BaselineMemoryUsedInMB == 0)
				{
					// Ja => Ist-Wert ermitteln:
					m_BaselineMemoryUsedInMB = VirtualMemoryInUseInMB;
				}
				// Example: 2048 - 60 - baseline 300 = 1688 MB.
				return m_MemoryAllowed - m_MemoryUseMarginInMB - m_BaselineMemoryUsedInMB;
			}
		}
		public static Int32 MemoryUseThreadInMB(String ThreadName)
		{
			Boolean LockTaken;

			LockTaken = false;
			try
			{
				System.Threading.Monitor.Enter(m_ThreadMemoryUse, ref LockTaken);
				// Unknown thread names yield 0.
				if (m_ThreadMemoryUse.ContainsKey(ThreadName)) { return m_ThreadMemoryUse[ThreadName]; }
			}
			finally
			{
				if (LockTaken) { System.Threading.Monitor.Exit(m_ThreadMemoryUse); }
			}
			return 0;
		}
		public static void ResetMemoryUse()
		{
			Boolean LockTaken;

			LockTaken = false;
			try
			{
				Monitor.Enter(m_ThreadMemoryUse, ref LockTaken);
				m_ThreadMemoryUse.Clear();
			}
			finally
			{
				if (LockTaken) { Monitor.Exit(m_ThreadMemoryUse); }
			}
		}
		public static void ResetThreadMemoryUse(String ThreadName)
		{
			Boolean LockTaken;

			LockTaken = false;
			try
			{
				Monitor.Enter(m_ThreadMemoryUse,ref LockTaken);
				if (m_ThreadMemoryUse.ContainsKey(ThreadName)) { m_ThreadMemoryUse.Remove(ThreadName); }
			}
			finally
			{
				if (LockTaken) { Monitor.Exit(m_ThreadMemoryUse); }
			}
		}
	}
}
