/*
 * Turns a date into text using a table of short format codes, each mapped to a .NET custom date
 * format string. The table is static and filled on first use. FormatDate looks up the code and
 * formats the date; it then upper-cases the result for codes containing "C" and inserts an ordinal
 * day suffix for codes starting with "8". Unknown codes fall back to month/day/year. TestFormats
 * writes every code's output to a text file.
 */
using System;
using System.Collections.Generic;


namespace DrasaFen
{
    public class DateFormatter
    {
        static Dictionary<string, string> m_StringFormats = new Dictionary<string, string>();    // this drives AA formatting, not .net

        /// <summary>
        /// Adding a key twice would throw, which is why both callers fill the table only while it
        /// is empty.
        /// </summary>
        private static void InitializeFormats()
        {
            // The empty code is the default used when FormatDate gets no format.
            m_StringFormats.Add("", "MM/dd/yyyy");
            //
            m_StringFormats.Add("1-", "MM-dd-yyyy");
            m_StringFormats.Add("1/", "MM/dd/yyyy");
            m_StringFormats.Add("2-", "dd-MM-yyyy");
            m_StringFormats.Add("2/", "dd/MM/yyyy");
            // The "C" variants share the plain pattern; their only difference is the upper-casing
            // in FormatDate.
            m_StringFormats.Add("3", "dd MMMM yyyy");
            m_StringFormats.Add("3C", "dd MMMM yyyy");
            m_StringFormats.Add("4", "MMMM dd, yyyy");
            m_StringFormats.Add("4C", "MMMM dd, yyyy");
            m_StringFormats.Add("5-", "MM-yy");
            m_StringFormats.Add("5/", "MM/yy");
            m_StringFormats.Add("6-", "MM-dd-yy");
            m_StringFormats.Add("6/", "MM/dd/yy");
            m_StringFormats.Add("7-", "dd-MM-yy");
            m_StringFormats.Add("7/", "dd/MM/yy");
            // Same pattern as "4"; FormatDate then adds the ordinal suffix before the comma.
            m_StringFormats.Add("8", "MMMM dd, yyyy");
            m_StringFormats.Add("8C", "MMMM dd, yyyy");
            m_StringFormats.Add("9-", "dd-MMM-yy");
            m_StringFormats.Add("9C-", "dd-MMM-yy");
            m_StringFormats.Add("10", "dd MMM yyyy");
            m_StringFormats.Add("10C", "dd MMM yyyy");
            m_StringFormats.Add("11-", "yy-MM-dd");
            m_StringFormats.Add("11/", "yy/MM/dd");
            m_StringFormats.Add("11.", "yy.MM.dd");
            m_StringFormats.Add("12-", "yyyy-MM-dd");
            m_StringFormats.Add("12/", "yyyy/MM/dd");
            m_StringFormats.Add("12.", "yyyy.MM.dd");
        }

        /// <summary>
        /// Splits the day into tens and units; days 10 to 19 always get "th". For example, 1 gives
        /// "st", 12 gives "th", 22 gives "nd", 23 gives "rd" and 31 gives "st".
        /// </summary>
        private static string GetDaySuffix(int DayValue)
        {
            int Remainder, Value;
            Value = DayValue / 10; Remainder = DayValue % 10;
            if (Value == 0 || Value > 1)
            {
                switch (Remainder)
                {
                    case 1: return "st";
                    case 2: return "nd";
                    case 3: return "rd";
                    default: break;
                }
            }
            return "th";
        }

        public static string FormatDate(DateTime DateIn, string FormatIn = "")
        {
            if (m_StringFormats.Count < 1)
            {
                DateFormatter.InitializeFormats();
            }

            string sDotNetFormat = "";
            string sValue = "";

            try
            {
                sDotNetFormat = m_StringFormats[FormatIn];
                // Month names come from the current culture.
                sValue = DateIn.ToString(sDotNetFormat);
                // For example, code "3C" turns "15 March" into "15 MARCH".
                if (FormatIn.Contains("C") || FormatIn.Contains("c"))
                {
                    sValue = sValue.ToUpper();
                }
                if (FormatIn.StartsWith("8"))
                {
                    // For example, "March 15, 2009" becomes "March 15th, 2009". With "8C" the
                    // suffix is added after upper-casing, which gives "MARCH 15th, 2009".
                    sValue = sValue.Replace(",", GetDaySuffix(DateIn.Day) + ",");
                }
            }
            catch (Exception)
            {
                // Reached for an unknown code (KeyNotFoundException) or a null code
                // (ArgumentNullException), and both give month/day/year.
                try
                {
                    sValue = DateIn.ToString("MM/dd/yyyy");
                }
                catch (Exception) { }

            }
            return sValue;
        }

        /// <summary>
        /// Formats one fixed sample date with the given code and prints the code, its .NET pattern
        /// and the result.
        /// </summary>
        private static void TestFormat(string FormatIn)
        {
            string sDotNetFormat = "";
            try
            {
                sDotNetFormat = m_StringFormats[FormatIn];
                DateTime Value = new DateTime(2009, 3, 15);
                string sAResult = DateFormatter.FormatDate(Value, FormatIn);
                Console.WriteLine("Value for format: {0,-6:c} maps to {1,-15:c} = {2}", "'" + FormatIn + "'", "'" + sDotNetFormat + "'", sAResult);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error formatting date with format {0} : {1}", FormatIn, sDotNetFormat);
                Console.WriteLine("Exception is {0}", e.Message);
            }
        }

        public static void TestFormats()
        {
            // Saves the current console writer so it can be restored even when a step fails,
            // because the catch below swallows the error.
            System.IO.TextWriter sf = Console.Out;
            try
            {
                // Creates or overwrites Test.txt in the current working directory.
                System.IO.TextWriter stw = System.IO.File.CreateText("Test.txt");
                Console.SetOut(stw);
                
                Console.WriteLine("Test Results for C# Implementation of BelraRio System Function DToC");
                Console.WriteLine("C# Function is A5DateFormatter::FormatDate()");
                Console.WriteLine();

                if (m_StringFormats.Count < 1)
                {
                    DateFormatter.InitializeFormats();
                }

                Dictionary<string, string>.Enumerator StringFormatsEnum = m_StringFormats.GetEnumerator();
                string sFormat;
                while (StringFormatsEnum.MoveNext())
                {
                    sFormat = StringFormatsEnum.Current.Key;
                    DateFormatter.TestFormat(sFormat);
                }
                Console.WriteLine();
                Console.WriteLine("Days of month formatted: ");
                Console.WriteLine();
                // Lists each possible day of the month with its suffix, to check the ordinal rule.
                for (int i = 1; i <= 31; i++)
                {
                    Console.WriteLine("{0,2} = {0}{1}", i, DateFormatter.GetDaySuffix(i));
                }
                Console.WriteLine("Done...");
                stw.Flush();
            }
            catch (Exception)
            {
            }
            Console.SetOut(sf);
        }

    }
}
