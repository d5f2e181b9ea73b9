/*
 * Static helpers for text search and slicing, number and date conversion, type codes and byte
 * encodings, where positions and counts are doubles and string positions count from 1.
 * BelraRioType maps a .NET value or a one-letter code to Alpha5Type, and BelraRioTypeCode maps it
 * back; ConvertType uses these to choose among the CharacterTo* parsers. The date, number and
 * version helpers read separators, field order, currency and product data from Environment, so
 * their results follow those settings at the time of the call. The search helpers build on each
 * other: At and WordCount use Occurs, Word uses WordCount, and ReplaceAll and ReplaceAllMultiple
 * use At and Word. The hex, gzip and uuencode helpers convert between byte arrays and text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using DrasaFen.Ionic.Zlib;

namespace DrasaFen {
    /// <summary>
    /// No member keeps state of its own; SetProductName and SetVersion write shared Environment
    /// values that other members read back.
    /// </summary>
    public class Util {
        public static double Abs(double Target) {
            return Math.Abs(Target);
        }

        /// <summary>
        /// Fractional days add the matching share of a day, so 1.5 adds 36 hours.
        /// </summary>
        public static DateTime AddDays(DateTime Target, double Days) {
            return Target.AddDays(Days);
        }

        /// <summary>
        /// The cast truncates toward zero, so 1.9 adds one month and -1.9 takes one away.
        /// </summary>
        public static DateTime AddMonths(DateTime Target, double Months) {
            return Target.AddMonths((int)Months);
        }

        /// <summary>
        /// Fractional years are cut toward zero before they are added.
        /// </summary>
        public static DateTime AddYears(DateTime Target, double Years) {
            return Target.AddYears((int)Years);
        }

        /// <summary>
        /// Trim removes white space of every kind at both ends, not only spaces.
        /// </summary>
        public static string AllTrim(string Target) {
            return Target.Trim();
        }

        /// <summary>
        /// Classifies a value by the full name of its runtime type, so a null Target throws from
        /// GetType. A single Byte is not in the numeric list and, like any unlisted type, gives
        /// PROPERTY. DateTime reports TIME, so this overload never returns DATE or ANY.
        /// </summary>
        public static Alpha5Type BelraRioType(object Target) {
            string type = Target.GetType().FullName;

            if (type == "System.String" ||
                type == "System.Text.StringBuilder" ||
                type == "System.Char")
                return Alpha5Type.DATA_TYPE_CHARACTER;
            if (type == "System.Boolean")
                return Alpha5Type.DATA_TYPE_LOGICAL;
            if (type == "System.SByte" ||
                type == "System.Int16" ||
                type == "System.Int32" ||
                type == "System.Int64" ||
                type == "System.UInt16" ||
                type == "System.UInt32" ||
                type == "System.UInt64" ||
                type == "System.Double" ||
                type == "System.Single" ||
                type == "System.Decimal")
                return Alpha5Type.DATA_TYPE_NUMERIC;
            if (type == "System.DateTime")
                return Alpha5Type.DATA_TYPE_TIME;
            if (type == "System.TimeSpan")
                return Alpha5Type.DATA_TYPE_SHORTTIME;
            if (type == "System.Guid")
                return Alpha5Type.DATA_TYPE_UUID;
            // Only a byte array is BLOB; other arrays and collections fall through to PROPERTY.
            if (type == "System.Byte[]")
                return Alpha5Type.DATA_TYPE_BLOB;
            return Alpha5Type.DATA_TYPE_PROPERTY;
        }

        /// <summary>
        /// Matching is case-sensitive, so a lowercase letter throws. Both 'E' and 'N' give NUMERIC,
        /// while BelraRioTypeCode writes NUMERIC back only as "N".
        /// </summary>
        public static Alpha5Type BelraRioType(char Target) {
            string type = Target.GetType().FullName;
            switch (Target) {
                case 'C':
                    return Alpha5Type.DATA_TYPE_CHARACTER;

                case 'L':
                    return Alpha5Type.DATA_TYPE_LOGICAL;

                case 'E':
                case 'N':
                    return Alpha5Type.DATA_TYPE_NUMERIC;

                case 'T':
                    return Alpha5Type.DATA_TYPE_TIME;

                case 'D':
                    return Alpha5Type.DATA_TYPE_DATE;

                case 'Y':
                    return Alpha5Type.DATA_TYPE_SHORTTIME;

                case 'K':
                    return Alpha5Type.DATA_TYPE_UUID;

                case 'B':
                    return Alpha5Type.DATA_TYPE_BLOB;

                case '*':
                    return Alpha5Type.DATA_TYPE_ANY;

                case 'P':
                    return Alpha5Type.DATA_TYPE_PROPERTY;
            }
            throw new Exception("Invalid BelraRio Character Type");
        }

        /// <summary>
        /// Reverses the letter mapping for TypeOf and other callers; an Alpha5Type value with no
        /// case here throws.
        /// </summary>
        public static string BelraRioTypeCode(Alpha5Type Target) {
            switch (Target) {
                case Alpha5Type.DATA_TYPE_CHARACTER:
                    return "C";

                case Alpha5Type.DATA_TYPE_LOGICAL:
                    return "L";

                case Alpha5Type.DATA_TYPE_NUMERIC:
                    return "N";

                case Alpha5Type.DATA_TYPE_TIME:
                    return "T";

                case Alpha5Type.DATA_TYPE_DATE:
                    return "D";

                case Alpha5Type.DATA_TYPE_SHORTTIME:
                    return "Y";

                case Alpha5Type.DATA_TYPE_UUID:
                    return "K";

                case Alpha5Type.DATA_TYPE_BLOB:
                    return "B";

                case Alpha5Type.DATA_TYPE_PROPERTY:
                    return "P";

                case Alpha5Type.DATA_TYPE_ANY:
                    return "*";
            }
            throw new Exception("Invalid BelraRio Type");
        }

        /// <summary>
        /// Codes 0 to 255 come back unchanged. A higher character is looked up in the 32-entry
        /// table, and if it sits at index i the result is 128 + i, so the first entry, 0x20AC,
        /// gives 128. A character above 255 that is not in the table gives 0. Chr reverses this
        /// lookup.
        /// </summary>
        public static double Asc(char Value) {
            double val = 0;
            if (Value >= 0 && Value <= 255) {
                val = Convert.ToInt32(Value);
            } else if (Value > 255) {//Translate extended ASCII.
                UInt32 i = 0;
                uint[] ucs = new uint[] { 0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 
                                          0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F, 0x0090, 0x2018, 0x2019, 0x201C, 
                                          0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 
                                          0x017E, 0x0178 };
                for (i = 0; i < ucs.Length; ++i) {
                    if (ucs[i] == Value) {
                        val = (UInt16)(0x0080 + i);
                        break;
                    }
                }
            }
            return val;
        }

        /// <summary>
        /// An empty string gives -1, which no character can produce; otherwise only the first
        /// character counts.
        /// </summary>
        public static double Asc(string Value) {
            if (Value.Length < 1) {
                return -1;
            } else {
                return Asc(Value[0]);
            }
        }

        /// <summary>
        /// Returns the 1-based position of the Occurrence-th match of Search, or 0 when there are
        /// fewer matches. Each search restarts one character after the last match, so matches may
        /// overlap: At("aa", "aaa", 2) finds positions 1 and 2 and returns 2. Unlike Occurs, it
        /// ignores case by default.
        /// </summary>
        public static double At(string Search, string Target, double Occurrence = 1, bool CaseInsensitive = true) {
            int index = -1;
            int occurrence = 0;

            // A negative Occurrence counts back from the last match using Occurs: with 3 matches,
            // -1 becomes 3 + (-1) + 1 = 3, the last one, and -4 becomes 0, which returns 0 at
            // once.
            if (Occurrence < 0) {
                int occurrences = (int)Occurs(Search, Target, CaseInsensitive);
                Occurrence = occurrences + Occurrence + 1;
                if (Occurrence <= 0) {
                    return 0;
                }
            }
            do {
                index = Target.IndexOf(Search, index + 1, CaseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
                if (index >= 0) {
                    occurrence += 1;
                    // Testing with >= lets a fractional Occurrence such as 1.5 stop at the second
                    // match, and a value between 0 and 1 stop at the first.
                    if (occurrence >= Occurrence) {
                        return index + 1;
                    }
                }
            } while (index >= 0);

            return 0;
        }

        /// <summary>
        /// Passes false explicitly, so this search is case-sensitive, the reverse of At's default.
        /// </summary>
        public static double AtC(string Search, string Target, double Occurrence = 1) {
            return At(Search, Target, Occurrence, false);
        }

        public static string Base64Encode(byte[] Bytes) {
            return Convert.ToBase64String(Bytes);
        }

        /// <summary>
        /// The string is turned into bytes with Encoding.Default, so the encoded text depends on
        /// the platform's default encoding; the byte[] overload encodes the bytes as given.
        /// </summary>
        public static string Base64Encode(string StringIn) {
            return (Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(StringIn)));
        }

        /// <summary>
        /// Both ends are inclusive. All three strings are lowercased and compared with CompareTo,
        /// which follows the current culture's sort order rather than character codes.
        /// </summary>
        public static bool Between(string TestIn, string LeftIn, string RightIn) {
            string test = TestIn.ToLower();
            string left = LeftIn.ToLower();
            string right = RightIn.ToLower();

            return test.CompareTo(left) >= 0 && test.CompareTo(right) <= 0;
        }

        /// <summary>
        /// Inclusive at both ends; when Left is greater than Right nothing lies between them and
        /// the result is false.
        /// </summary>
        public static bool Between(double Test, double Left, double Right) {
            return Test >= Left && Test <= Right;
        }

        public static bool Between(DateTime Test, DateTime Left, DateTime Right) {
            return Test >= Left && Test <= Right;
        }

        /// <summary>
        /// X2 pads to two digits and ToLower makes them lowercase, so 10 becomes "0a" and 255
        /// becomes "ff".
        /// </summary>
        public static string ByteToHex(byte ByteIn) {
            return ByteIn.ToString("X2").ToLower();
        }

        /// <summary>
        /// Only UUID, numeric, logical, date and time values produce text. Every other type gives "".
        /// </summary>
        public static string CharacterFromObject(object Target) {
            // The type comes from the object overload of BelraRioType, so a null Target throws
            // here.
            Alpha5Type type = BelraRioType(Target);
            string result = "";
            switch (type) {
                case Alpha5Type.DATA_TYPE_UUID:
                case Alpha5Type.DATA_TYPE_NUMERIC:
                    result = Target.ToString();
                    break;

                case Alpha5Type.DATA_TYPE_LOGICAL:
                    // LOGICAL is reported only for System.Boolean, so this cast always succeeds.
                    result = ((bool)Target) ? "True" : "False";
                    break;

                // A DateTime reads as TIME.
                case Alpha5Type.DATA_TYPE_TIME:
                case Alpha5Type.DATA_TYPE_DATE:
                    result = Target.ToString().Replace("{", "").Replace("}", "");
                    break;
            }

            return result;
        }

        /// <summary>
        /// Parses a date in the order set by Environment.DateFormat. It throws when ThrowError is
        /// set; otherwise it falls back to DateTime.Parse, which throws for text it cannot read.
        /// </summary>
        public static DateTime CharacterToDate(string Target, bool ThrowError = false) {
            // Month and day start at 1, and a year left at 0 is later replaced by the current
            // year.
            int year = 0;
            int month = 1;
            int day = 1;
            DateTime d;
            try {
                string[] parts = null;
                // Every match and split below is built from this separator, so parsing follows
                // whatever Environment holds when the call runs.
                string datesep = Environment.DateSeparatorCharacter;
                Target = Target.Trim();
                // Splitting on every non-digit makes any punctuation, letter or space a break. The
                // first three pieces are rejoined with the configured separator, so "nn.nn.nnnn"
                // and "nn nn nnnn" both take the separator form, and anything after the third
                // piece, such as a time, is dropped.
                parts = Regex.Split(Target, @"\D");
                string temp = "";
                for (int i = 0; i < 3; i++) {
                    if (i >= parts.Length) {
                        break;
                    }
                    if (i > 0) {
                        temp += datesep;
                    }
                    temp += parts[i];
                }
                Target = temp;
                // A four-digit year followed by a two-digit month and day is read as year, month,
                // day before DateFormat is consulted, so this form works whatever order is
                // configured.
                if ( Regex.IsMatch(Target, @"\d\d\d\d" + datesep + @"\d\d" + datesep + @"\d\d")) {
                    parts = Regex.Split(Target, datesep);
                    year = int.Parse(parts[0]);
                    month = int.Parse(parts[1]);
                    day = int.Parse(parts[2]);
                } else {
                    parts = Regex.Split(Target, Environment.DateSeparatorCharacter);
                    // The configured order decides which piece is the month, the day and the year;
                    // text that fits none of the three-piece tests falls to the two-piece test
                    // below.
                    if (Environment.DateFormat == DateFormat.MonthDayYear &&
                        Regex.IsMatch(Target, @"\d\d?" + datesep + @"\d\d?" + datesep + @"\d{1,4}")) {
                        month = int.Parse(parts[0]);
                        day = int.Parse(parts[1]);
                        year = int.Parse(parts[2]);
                    } else if (Environment.DateFormat == DateFormat.DayMonthYear &&
                               Regex.IsMatch(Target, @"\d\d?" + datesep + @"\d\d?" + datesep + @"\d{1,4}")) {
                        day = int.Parse(parts[0]);
                        month = int.Parse(parts[1]);
                        year = int.Parse(parts[2]);
                    } else if (Environment.DateFormat == DateFormat.YearMonthDay &&
                               Regex.IsMatch(Target, @"\d{1,4}" + datesep + @"\d\d?" + datesep + @"\d\d?")) {
                        year = int.Parse(parts[0]);
                        month = int.Parse(parts[1]);
                        day = int.Parse(parts[2]);
                    } else if (Regex.IsMatch(Target, @"\d{1,2}" + datesep + @"\d{1,4}")) {
                        month = int.Parse(parts[0]);
                        year = int.Parse(parts[1]);
                        day = 1;
                    } else {
                        throw new Exception("Invalid date format '" + Target + "'");
                    }
                }
                // These range checks throw into the catch below, so they reach the caller only
                // when ThrowError is set.
                if (month < 1 || month > 12) {
                    throw new Exception("Invalid month " + month);
                }
                if (year == 0) {
                    year = DateTime.Today.Year;
                }
                // Years below 100 are placed around the current century: with today's year Y, a
                // value above 50 becomes (Y/100 - 1) * 100 + year and 50 or less becomes Y/100 *
                // 100 + year, so in a 20xx year 51 becomes 1951 and 50 becomes 2050.
                // RequireFourDigitYear turns this case into an error.
                if (year < 100) {
                    if (Environment.RequireFourDigitYear) {
                        throw new Exception("Four digit year is required");
                    }
                    else if (year > 50) {
                        year = (DateTime.Today.Year / 100 - 1) * 100 + year;
                    }
                    else {
                        year = DateTime.Today.Year / 100 * 100 + year;
                    }
                }
                if (day == -1) {
                    day = DateTime.DaysInMonth(year, month);
                }
                // DaysInMonth checks the day against the real length of the month, leap years
                // included, so day 29 of month 2 passes only in a leap year.
                if (day < 1 || day > DateTime.DaysInMonth(year, month)) {
                    throw new Exception("Invalid day '" + day + "' for month " + month + " in year " + year);
                }
                d = new DateTime(year, month, day);
            }
            catch (Exception) {
                // Once the split step has run, Target holds the rejoined separator form, not the
                // caller's text, and that form is what DateTime.Parse reads with the current
                // culture's rules.
                if (ThrowError) {
                    throw;
                }
                else {
                    return DateTime.Parse(Target);
                }
            }
            return d;
        }

        /// <summary>
        /// Splits on single spaces: the first piece goes to CharacterToDate, and a time is added
        /// only when there are exactly two pieces, so a third piece or a doubled space means the
        /// time is ignored. Without ThrowError, and for the text "0" even with it, any failure
        /// returns DateTime.MinValue.
        /// </summary>
        public static DateTime CharacterToDateTime(string Target, bool ThrowError = false) {
            try {
                string[] DateTimeParts = Target.Split(' ');
                DateTime d = new DateTime();
                d = CharacterToDate(DateTimeParts[0], ThrowError);
                // This length check runs after parsing, so a date piece longer than 11 characters
                // fails even though it parsed.
                if (DateTimeParts[0].Length > 11) {
                    throw new Exception("Invalid datetime string '" + Target + "'");
                }
                if (DateTimeParts.Length == 2) {
                    TimeSpan dt = CharacterToTime(DateTimeParts[1], ThrowError);
                    d = d.Add(dt);
                }
                return d;
            } catch {
                if (ThrowError) {
                    if (Target != "0") {
                        throw;
                    }
                }
            }
            return new DateTime();
        }

        /// <summary>
        /// Text the Guid constructor rejects, null included, gives the default Guid unless
        /// ThrowError is set.
        /// </summary>
        public static Guid CharacterToUUID(string Target, bool ThrowError = false) {
            Guid result = new Guid();
            try {
                result = new Guid(Target);
            } catch (Exception) {
                if (ThrowError) {
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Surrounding quotes are removed, then the decimal character is swapped for a tab while
        /// the currency and thousands characters are stripped, and is restored afterwards, so the
        /// decimal mark survives those removals. With "." as decimal, "," as thousands and "$" as
        /// currency, "$1,234.50" becomes "1234.50" and then 1234.5. double.Parse reads the result
        /// with the current culture, and unreadable text gives 0 unless ThrowError is set.
        /// </summary>
        public static double CharacterToDouble(string Target, bool ThrowError = false) {
            double val = 0;
            Target = Unquote(Target.Trim());
            Target = Target.Replace(Environment.DecimalCharacter, "\t");
            Target = Target.Replace(Environment.CurrencyCharacter, "");
            Target = Target.Replace(Environment.ThousandsCharacter, "");
            Target = Target.Replace("\t", Environment.DecimalCharacter);
            try {
                val = double.Parse(Target);
            } catch (Exception) {
                if (ThrowError) {
                    throw;
                }
            }
            return val;
        }

        /// <summary>
        /// True for ".T.", "ON", or text whose first character is Y, T or 1 after trimming,
        /// uppercasing and unquoting; anything else, empty text included, is false. So "yes",
        /// "true" and "1.5" are true, while "OFF", "no" and "0" are false.
        /// </summary>
        public static bool CharacterToLogical(string Target, bool ThrowError = false) {
            Target = Unquote(Target.ToString().Trim().ToUpper()).Trim();
            return (Target == ".T." || Target == "ON" || (Target.Length > 0 && (Target[0] == 'Y' || Target[0] == 'T' || Target[0] == '1')));
        }

        /// <summary>
        /// The pattern accepts one or two hour digits, up to two more colon groups of one or two
        /// digits, and an optional fraction of up to four digits after a space or a dot. Text that
        /// fails the pattern or TimeSpan.Parse gives a zero TimeSpan unless ThrowError is set.
        /// </summary>
        public static TimeSpan CharacterToTime(string Target, bool ThrowError = false) {
            try {
                if (!Regex.IsMatch(Target, @"^\d{1,2}(:\d{1,2}){0,2}([\s\.]\d{1,4})?$")) {
                    throw new Exception("Invalid time expression");
                }
                // TimeSpan reads a lone number as days, so an hour alone is given its minutes.
                return TimeSpan.Parse(Target.Contains(":") ? Target : Target + ":00");
            } catch (Exception) {
                if (ThrowError) {
                    throw;
                }
            }
            return new TimeSpan();
        }

        /// <summary>
        /// Codes outside 0 to 255 give an empty string. Codes 128 to 159 come from the same
        /// 32-entry table Asc searches, so Chr(Asc(c)) gives back c for a table character; other
        /// codes are cast straight to a character. The cast truncates, so 65.7 gives "A".
        /// </summary>
        public static string Chr(double Value) {
            char ch = (char)Value;
            if (Value > 255 || Value < 0) {
                return "";
            }
            if (Value >= 128 && Value <= 159) {
                //Translate extended ASCII.
                uint[] ucs = new uint[] { 0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 
                                          0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F, 0x0090, 0x2018, 0x2019, 0x201C, 
                                          0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 
                                          0x017E, 0x0178 };
                // Here Value - 128 lies between 0 and 31, exactly the table's index range.
                ch = (char)ucs[((uint)Value - 128)];
            }
            string result = ch.ToString();
            return result;

        }

        /// <summary>
        /// Sums the lengths first so the builder is sized once before appending; a null element
        /// throws when its Length is read.
        /// </summary>
        public static string CombineStrings(params string[] Strings) {
            StringBuilder sb = new StringBuilder();
            int len = 0;
            int i = 0;
            for (i = 0; i < Strings.Length; i++) {
                len += Strings[i].Length;
            }
            sb.EnsureCapacity(len);
            for (i = 0; i < Strings.Length; i++) {
                sb.Append(Strings[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// These arguments take ReplaceAll's plain String.Replace path; the Trim afterwards also
        /// drops the line breaks made from leading or trailing commas.
        /// </summary>
        public static string CommaToCrLf(string Target) {
            return ReplaceAll(Target, ",", "\r\n", false, 1).Trim();
        }

        /// <summary>
        /// Converts Target to the type named by the first letter of RequestedType, after the
        /// aliases below, using the letters BelraRioType(char) understands. A same-type request,
        /// the text "&lt;&lt;NULL&gt;&gt;" or any exception returns Target unchanged, and a pair of
        /// types with no branch below also leaves it as it is.
        /// </summary>
        public static object ConvertType(object Target, string RequestedType) {
            object result = Target;
            try {
                RequestedType = RequestedType.ToUpper();
                // RequestedType is already uppercase, so "shorttime" in any case matches, and full
                // words such as "Numeric" or "Logical" work through their first letter.
                if (RequestedType.ToUpper() == "SHORTTIME") {
                    RequestedType = "Y";
                }
                // Both of these requests are handled as plain character text.
                if (RequestedType == "IMAGE FILE REFERENCE" || RequestedType == "M") {
                    RequestedType = "C";
                }
                Alpha5Type rt = Alpha5Type.DATA_TYPE_CHARACTER;
                Alpha5Type ct = Alpha5Type.DATA_TYPE_CHARACTER;
                // If either lookup throws, for an unknown letter, an empty RequestedType or a null
                // Target, both types become CHARACTER, and the call ends with Target returned
                // unchanged.
                try {
                    rt = BelraRioType(RequestedType[0]);
                    ct = BelraRioType(Target);
                } catch (Exception) {
                    rt = Alpha5Type.DATA_TYPE_CHARACTER;
                    ct = Alpha5Type.DATA_TYPE_CHARACTER;
                }
                switch (rt) {
                    case Alpha5Type.DATA_TYPE_CHARACTER:
                    case Alpha5Type.DATA_TYPE_NUMERIC:
                    case Alpha5Type.DATA_TYPE_LOGICAL:
                    case Alpha5Type.DATA_TYPE_TIME:
                    case Alpha5Type.DATA_TYPE_DATE:
                    case Alpha5Type.DATA_TYPE_SHORTTIME:
                    case Alpha5Type.DATA_TYPE_UUID:
                        break;

                    // BLOB, PROPERTY and ANY requests are turned into CHARACTER; a value that is
                    // already character text only loses its surrounding quotes.
                    default:
                        rt = Alpha5Type.DATA_TYPE_CHARACTER;
                        if (ct == Alpha5Type.DATA_TYPE_CHARACTER) {
                            return Unquote(Target);
                        }
                        break;
                }
                // The test goes through ToString, so any value whose text is "<<NULL>>" in any
                // case passes straight through.
                if (Target.ToString().ToUpper() == "<<NULL>>" || rt == ct) {
                    return Target;
                }
                switch (rt) {
                    case Alpha5Type.DATA_TYPE_CHARACTER:
                        result = CharacterFromObject(Target);
                        break;

                    // A DateTime, which BelraRioType reports as TIME, is returned as it is;
                    // character text loses one surrounding pair of braces before parsing, and
                    // other types keep result as Target.
                    case Alpha5Type.DATA_TYPE_DATE:
                        if (ct == Alpha5Type.DATA_TYPE_TIME) {
                            result = Target;
                        } else if (ct == Alpha5Type.DATA_TYPE_CHARACTER) {
                            string ds = Target.ToString();
                            if (ds[0] == '{' && ds.EndsWith("}")) {
                                ds = ds.Substring(1, ds.Length - 2);
                            }
                            result = CharacterToDate(ds);
                        }
                        break;

                    case Alpha5Type.DATA_TYPE_LOGICAL:
                        if (ct == Alpha5Type.DATA_TYPE_NUMERIC) {
                            double val = Convert.ToDouble(Target);
                            result = val != 0 ? true : false;

                        } else if (ct == Alpha5Type.DATA_TYPE_CHARACTER) {
                            result = CharacterToLogical(Target.ToString());
                        }
                        break;

                    case Alpha5Type.DATA_TYPE_NUMERIC:
                        if (ct == Alpha5Type.DATA_TYPE_LOGICAL) {
                            // This boxes an int 1 or 0, not a double, so a caller checking the
                            // result's type sees Int32.
                            result = ((bool)Target) ? 1 : 0;
                        } else if (ct == Alpha5Type.DATA_TYPE_CHARACTER) {
                            result = CharacterToDouble(Target.ToString());
                        }
                        break;

                    // Every source type goes through its text form, so a value that does not read
                    // as a Guid gives the default Guid.
                    case Alpha5Type.DATA_TYPE_UUID:
                        result = CharacterToUUID(Target.ToString());
                        break;

                    // A TimeSpan becomes that time of day on the first day of year 1; other values
                    // are read as date-time text, and unreadable text gives DateTime.MinValue.
                    case Alpha5Type.DATA_TYPE_TIME:
                        if (ct == Alpha5Type.DATA_TYPE_SHORTTIME) {
                            result = TimeSpanToDateTime((TimeSpan)Target);
                        }
                        else if (ct == Alpha5Type.DATA_TYPE_DATE) {
                            result = Target;
                        }
                        else {
                            string ds = Target.ToString();
                            try {
                                result = CharacterToDateTime(ds);
                            } catch (Exception) {
                                result = CharacterToDateTime("");
                            }
                        }
                        break;

                    // A DateTime keeps only its time of day. Other values are tried as time text
                    // first and then as date-time text whose time part is kept; text that is
                    // neither leaves result as Target.
                    case Alpha5Type.DATA_TYPE_SHORTTIME:
                        if (ct == Alpha5Type.DATA_TYPE_TIME) {
                           result = DateTimeToTimeSpan((DateTime)Target);
                        } else {
                            string ds = Target.ToString();
                            if (IsTime(ds)) {
                                result = CharacterToTime(ds);
                            } else if (IsDateTime(ds)) {
                                result = DateTimeToTimeSpan(CharacterToDateTime(ds));
                            }
                        }
                        break;
                }
            } catch (Exception) {
                result = Target;
            }
            return result;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent folders and does nothing when the
        /// folder exists.
        /// </summary>
        public static void CreateDirectory(string Path) {
            System.IO.Directory.CreateDirectory(Path);
        }

        /// <summary>
        /// Trims before replacing, so leading and trailing line breaks vanish instead of turning
        /// into commas; these arguments take ReplaceAll's plain String.Replace path.
        /// </summary>
        public static string CrLfToComma(string Target) {
            string target = Target.Trim();
            return ReplaceAll(target,
                              "\r\n",
                              ",",
                              false,
                              1);
        }

        /// <summary>
        /// Delegates to Replicate, so a negative Count gives as many line breaks as its absolute
        /// value.
        /// </summary>
        public static string CrLf(double Count) {
            return Replicate("\r\n", Count);
        }

        public static string CurrentDirectory() {
            return System.IO.Directory.GetCurrentDirectory();
        }

        /// <summary>
        /// DateTime.Parse follows the current culture, not the Environment date settings that
        /// CharacterToDate uses, and throws on text it cannot read.
        /// </summary>
        public static DateTime DateFromString(string Value) {
            DateTime dw = DateTime.Parse(Value);
            return dw;
        }

        /// <summary>
        /// Works exactly like DateFromString; any time in the text is kept in the result.
        /// </summary>
        public static DateTime DateTimeFromString(string Value) {
            DateTime dw = DateTime.Parse(Value);
            return dw;
        }

        public static double Day(DateTime Target) {
            return Target.Day;
        }

        /// <summary>
        /// The date is dropped and only the time of day is kept, so the span is always under one
        /// day.
        /// </summary>
        public static TimeSpan DateTimeToTimeSpan(DateTime Target) {
            return new TimeSpan(0, Target.Hour, Target.Minute, Target.Second, Target.Millisecond);
        }

        /// <summary>
        /// Writes the fields with zero padding in the configured order and separator, so month 3
        /// and day 5 print as "03" and "05" and a three-digit year gets a leading zero. Any other
        /// DateFormat value falls back to DateTime.ToString with the current culture.
        /// </summary>
        public static string DateToString(DateTime Date) {
            int year = Date.Year;
            int month = Date.Month;
            int day = Date.Day;
            string sep = Environment.DateSeparatorCharacter; 
            DateFormat format = Environment.DateFormat;
            switch (format) {
                case DateFormat.MonthDayYear:
                    return String.Format("{0:D2}{1}{2:D2}{3}{4:D4}", month, sep, day, sep, year);
                case DateFormat.DayMonthYear:
                    return String.Format("{0:D2}{1}{2:D2}{3}{4:D4}", day, sep, month, sep, year);
                case DateFormat.YearMonthDay:
                    return String.Format("{0:D4}{1}{2:D2}{3}{4:D2}", year, sep, month, sep, day);
            }
            return Date.ToString();
        }

        public static bool FileExists(string Path) {
            return System.IO.File.Exists(Path);
        }

        /// <summary>
        /// Reads the whole file into memory; any failure, such as a missing file or denied access,
        /// returns null instead of throwing.
        /// </summary>
        public static byte[] FileToBlob(string Filename) {
            try {
                System.IO.FileStream fs = new System.IO.FileStream(Filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                System.IO.BinaryReader br = new System.IO.BinaryReader(fs);
                byte[] ba = br.ReadBytes((int)fs.Length);
                br.Close();
                fs.Close();
                return ba;
            } catch {
                return null;
            }
        }

        /// <summary>
        /// A file that cannot be read gives "" rather than null; the bytes are decoded with
        /// Encoding.Default.
        /// </summary>
        public static string FileToString(string Filename) {
            byte[] data = FileToBlob(Filename);
            return data == null ? "" : System.Text.Encoding.Default.GetString(data);
        }

        /// <summary>
        /// Uppercases only the first character and leaves the rest alone; an empty string throws
        /// because there is no index 0.
        /// </summary>
        public static string FirstCharacterUpper(string Target) {
            StringBuilder sb = new StringBuilder(Target);
            sb[0] = Char.ToUpper(sb[0]);
            return sb.ToString();
        }

        /// <summary>
        /// Reads two hex digits per byte, high digit first. The array holds (length + 1) / 2 bytes,
        /// so an odd-length input leaves its last digit as a lone low value: "abc" gives 0xab and
        /// 0x0c. A non-hex character throws FormatException from HexToByte.
        /// </summary>
        public static byte[] FromHex(string InValue) {
            byte[] outbuf = new byte[(InValue.Length + 1) / 2];

            int idx = -1;
            for (int i = 0; i < InValue.Length; i++) {
                byte b = HexToByte(InValue[i]);
                if (i % 2 == 0) {
                    idx++;
                    outbuf[idx] = b;
                } else {
                    // The first digit is moved into the high half of the byte before the second
                    // digit is added into the low half.
                    outbuf[idx] <<= 4;
                    outbuf[idx] += b;
                }
            }
            return outbuf;
        }

        /// <summary>
        /// Each decoded byte goes through Chr, so values 128 to 159 come out as the table's
        /// characters rather than as those codes.
        /// </summary>
        public static string FromHexC(string InValue) {
            byte[] outbuf = FromHex(InValue);
            int i = 0;
            StringBuilder result = new StringBuilder(outbuf.Length);
            for (i = 0; i < outbuf.Length; i++) {
                result.Append(Chr(outbuf[i]));
            }
            return result.ToString();
        }

        /// <summary>
        /// Builds the value one digit at a time, multiplying by 16 at each step, so "ff" gives 15 *
        /// 16 + 15 = 255. More than 8 digits or any non-hex digit gives 0, and so does an empty
        /// string.
        /// </summary>
        public static double FromHexN(string InValue) {
            double val = 0;

            try {
                int hexLen = InValue.Length;
                // Eight hex digits cover 32 bits, the most ToHex(double) writes.
                if (hexLen > 8) {
                    return 0;
                }

                for (int i = 0; i < hexLen; i++) {
                    val *= 16.0;
                    val += HexToByte(InValue[i]);
                }

            } catch (FormatException) {
                val = 0;
            }
            return val;
        }

        public static Guid GenerateUUID() {
            return Guid.NewGuid();
        }

        public static string GetComputerName() {
            return System.Environment.MachineName;
        }

        public static string GetUserName() {
            return System.Environment.UserName;
        }

        /// <summary>
        /// Decompresses with the GZipStream from DrasaFen.Ionic.Zlib into a memory stream; ToArray
        /// copies every written byte whatever the stream position, so no rewind is needed.
        /// </summary>
        public static byte[] GunzipBlob(byte[] GzippedBlob, bool NativeFormat = false) {
            using (System.IO.MemoryStream resultStream = new System.IO.MemoryStream()) {
                using (System.IO.Stream xipStream = new System.IO.MemoryStream(GzippedBlob))
                using (System.IO.Stream gzipperStream = new GZipStream(xipStream, CompressionMode.Decompress)) {
                    gzipperStream.CopyTo(resultStream);
                }
                return resultStream.ToArray();
            }
        }

        /// <summary>
        /// Decodes the result as UTF-8, matching GzipText, whereas Base64Encode and MD5 use
        /// Encoding.Default.
        /// </summary>
        public static string GunzipText(byte[] GzippedText, bool NativeFormat = false) {
            return System.Text.UTF8Encoding.UTF8.GetString(GunzipBlob(GzippedText, NativeFormat));
        }

        /// <summary>
        /// The gzip stream is disposed before ToArray so its final compressed data reaches
        /// resultStream; reading it earlier would give incomplete output. MemoryStream.ToArray
        /// works whether or not the gzip stream has closed it.
        /// </summary>
        public static byte[] GzipBlob(byte[] BlobData, bool NativeFormat = false) {
            using (System.IO.MemoryStream resultStream = new System.IO.MemoryStream()) {
                using (System.IO.Stream gzipperStream = new GZipStream(resultStream, CompressionMode.Compress)) {
                    gzipperStream.Write(BlobData, 0, BlobData.Length);
                }
                return resultStream.ToArray();
            }
        }

        public static byte[] GzipText(string TextData, bool NativeFormat = false) {
            return GzipBlob(System.Text.UTF8Encoding.UTF8.GetBytes(TextData), NativeFormat);
        }

        /// <summary>
        /// Accepts 0-9, a-f and A-F; anything else throws FormatException, which FromHexN catches
        /// and FromHex passes to its caller.
        /// </summary>
        public static byte HexToByte(char Hex) {
            if (Hex >= '0' && Hex <= '9') {
                return (byte)(Hex - '0');
            } else if (Hex >= 'a' && Hex <= 'f') {
                return (byte)(Hex + 10 - 'a');
            } else if (Hex >= 'A' && Hex <= 'F') {
                return (byte)(Hex + 10 - 'A');
            }
            throw new System.FormatException();
        }

        /// <summary>
        /// HttpUtility.HtmlEncode turns characters such as &lt;, &gt;, &amp; and double quotes into
        /// entities.
        /// </summary>
        public static string HTMLEscape(string Target) {
            return System.Web.HttpUtility.HtmlEncode(Target);
        }

        /// <summary>
        /// All arguments are evaluated before the call, so unlike the ?: operator both Left and
        /// Right are computed every time; the typed overloads below return the matching type so
        /// callers need no cast.
        /// </summary>
        public static object If(bool Condition, object Left, object Right) {
            return Condition ? Left : Right;
        }

        public static string If(bool Condition, string Left, string Right) {
            return Condition ? Left : Right;
        }

        public static double If(bool Condition, double Left, double Right) {
            return Condition ? Left : Right;
        }

        public static bool If(bool Condition, bool Left, bool Right) {
            return Condition ? Left : Right;
        }

        public static DateTime If(bool Condition, DateTime Left, DateTime Right) {
            return Condition ? Left : Right;
        }

        public static Guid If(bool Condition, Guid Left, Guid Right) {
            return Condition ? Left : Right;
        }

        public static byte[] If(bool Condition, byte[] Left, byte[] Right) {
            return Condition ? Left : Right;
        }

        /// <summary>
        /// Compares with SearchArgument.Equals, so boxed values must share a type: an int 1 does
        /// not equal a double 1.0. A null SearchArgument throws, and an empty list gives false.
        /// </summary>
        public static bool InList(object SearchArgument, params object[] List) {
            for (int i = 0; i < List.Length; i++) {
                if (SearchArgument.Equals(List[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Truncates toward zero, so -2.7 gives -2, where Math.Floor would give -3.
        /// </summary>
        public static double Int(double Value) {
            return Math.Truncate(Value);
        }

        /// <summary>
        /// Empty or all-space text is false; other text counts only if CharacterToDateTime accepts
        /// it with ThrowError set, so there is no DateTime.Parse fallback. "0" is true, because
        /// CharacterToDateTime does not throw for that text.
        /// </summary>
        public static bool IsDateTime(string Target) {
            try {
                Target = Target.Trim();
                if (Target.Length < 1) {
                    return false;
                }
                CharacterToDateTime(Target, true);
                return true;
            } catch (Exception) {
            }
            return false;
        }

        /// <summary>
        /// Only the part before the first space is checked, with ThrowError set, so a time or
        /// anything else after a space is never examined.
        /// </summary>
        public static bool IsDate(string Target) {
            try {
                string[] DateTimeParts = Target.Split(' ');
                if (DateTimeParts.Length < 1) {
                    return false;
                }
                CharacterToDate(DateTimeParts[0], true);
                return true;
            } catch (Exception) {
            }
            return false;
        }

        /// <summary>
        /// Only the first character is tested, and Char.IsDigit also accepts non-ASCII decimal
        /// digits.
        /// </summary>
        public static bool IsDigit(string Target) {
            if (Target.Length < 1) {
                return false;
            }
            return Char.IsDigit(Target[0]);
        }

        /// <summary>
        /// Accepts text CharacterToTime reads as it is. Otherwise the text is split on runs of
        /// non-digits, and a single run of one or two digits with non-digits on both sides is tried
        /// alone: "at 9 pm" splits into "", "9" and "" and passes because "9" reads as nine hours.
        /// </summary>
        public static bool IsTime(string Target) {
            try {
                try {
                    CharacterToTime(Target, true);
                } catch (Exception) {
                    string[] parts = Regex.Split(Target, @"\D+");
                    if (parts.Length == 3 && parts[0].Length == 0 && parts[2].Length == 0 && parts[1].Length < 3) {
                        CharacterToTime(parts[1], true);
                    } else {
                        if (parts.Length == 1) {
                            CharacterToTime(parts[0], true);
                        } else {
                            return false;
                        }
                    }
                }
                return true;
            } catch (Exception) {
            }
            return false;
        }

        /// <summary>
        /// Len below 1 gives "", a Len at or beyond the length returns the whole string, and a
        /// fraction is dropped, so Left("abc", 2.9) is "ab".
        /// </summary>
        public static string Left(string Target, double Len) {
            if (Len < 1) {
                return "";
            }
            if (Target.Length < Len) {
                return Target;
            } else {
                return Target.Substring(0, (int)Len);
            }
        }

        public static string LeftTrim(string Target) {
            return Target.TrimStart();
        }

        public static double Length(string Target) {
            return Target.Length;
        }

        public static string Lower(string Target) {
            return Target.ToLower();
        }

        /// <summary>
        /// Counts CRLF-separated lines through WordCount: one more than the number of CRLFs unless
        /// the text ends with one, so "" counts as 1 line and "a\r\nb\r\n" as 2.
        /// </summary>
        public static double LineCount(string Search) {
            double result = WordCount(Search, "\r\n", false);
            return result;
        }

        /// <summary>
        /// Any comparison with NaN is false, so Max(NaN, 1) is 1 but Max(1, NaN) is NaN.
        /// </summary>
        public static double Max(double Left, double Right) {
            return Left > Right ? Left : Right;
        }

        /// <summary>
        /// Hashes the Encoding.Default bytes of Source, so the digest of non-ASCII text depends on
        /// the platform's default encoding; the result is the 16-byte MD5 digest.
        /// </summary>
        public static byte[] MD5(string Source) {
            System.Security.Cryptography.MD5 md5Hasher = System.Security.Cryptography.MD5.Create();
            byte[] data = md5Hasher.ComputeHash(System.Text.Encoding.Default.GetBytes(Source)); 
            return data;
        }

        /// <summary>
        /// BitConverter writes dash-separated uppercase pairs; lowercasing and removing the dashes
        /// leaves 32 lowercase hex digits.
        /// </summary>
        public static string MD5String(string Source) {
            return BitConverter.ToString(MD5(Source)).ToLower().Replace("-", "");
        }

        public static double Min(double Left, double Right) {
            return Left < Right ? Left : Right;
        }

        /// <summary>
        /// The % operator keeps the sign of Value: Mod(-7, 3) is -1 and Mod(7, -3) is 1. Fractions
        /// work too, as in Mod(5.5, 2) = 1.5.
        /// </summary>
        public static double Mod(double Value, double Modulo) {
            if (Modulo == 0) {
                throw new Exception("Modulo for Mod function can not be zero.");
            }
            return Value % Modulo;
        }

        public static double Month(DateTime Target) {
            return Target.Month;
        }

        /// <summary>
        /// Gives the local time; Today gives local midnight of the same day.
        /// </summary>
        public static DateTime Now() {
            return System.DateTime.Now;
        }

        /// <summary>
        /// Counts non-overlapping matches: after each hit the search resumes past the whole match,
        /// so "aa" occurs twice in "aaaa" and once in "aaa". An empty Pattern gives 0. The search
        /// is case-sensitive by default, the reverse of At.
        /// </summary>
        public static double Occurs(string Pattern, string Target, bool CaseInsensitive = false) {
            int Find = 0;
            int Instances = 0;
            int phs = Pattern.Length;
            if (Pattern.Length < 1) {
                return Instances;
            }
            while (Find >= 0 && Find < Target.Length) {
                Find = Target.IndexOf(Pattern, Find, CaseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
                if (Find >= 0) {
                    ++Instances;
                    Find += phs;
                }
            }
            return Instances;
        }

        public static double OccursI(string Pattern, string Target) {
            return Occurs(Pattern, Target, true);
        }

        /// <summary>
        /// Count below 1 gives "", and text longer than Count is cut to its first Count characters.
        /// Otherwise Count copies of PadString go in front and the last Count characters are kept:
        /// PadLeft("7", 3, "0") builds "0007" and returns "007".
        /// </summary>
        public static string PadLeft(string Target, double Count, string PadString = " ") {
            if (Count < 1) {
                return "";
            }
            if (Count < Target.Length) {
                return Target.Substring(0, (int)Count);
            }
            string result = Replicate(PadString, Count) + Target;
            return result.Substring((int)(result.Length - Count));
        }

        public static string ProductName() {
            return Environment.ProductName;
        }

        /// <summary>
        /// Wraps the text in double quotes and puts a backslash before each inner quote; Unquote
        /// strips only the outer pair and leaves those backslashes in place.
        /// </summary>
        public static string Quote(string Target) {
            return "\"" + Target.Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Only an uppercase 'I' in OptionsIn turns on IgnoreCase; every other character, lowercase
        /// 'i' included, is ignored. An invalid Pattern throws ArgumentException from Regex.
        /// </summary>
        public static bool RegExMatch(string Pattern, string Input, string OptionsIn) {
            RegexOptions options = RegexOptions.None;
            if (OptionsIn.IndexOf('I') >= 0) {
                options = RegexOptions.IgnoreCase;
            }
            return Regex.IsMatch(Input, Pattern, options);
        }

        public static bool RegExMatch(string Pattern, string Input) {
            return Regex.IsMatch(Input, Pattern);
        }

        /// <summary>
        /// Splits Input with the pattern and writes Format once per piece, putting the piece
        /// wherever Format has '*' and copying every other character. An empty Format means
        /// "*\r\n", one piece per line with a trailing line break, and RegExSplit(",", "a,b",
        /// "[*]") gives "[a][b]".
        /// </summary>
        public static string RegExSplit(string Pattern, string Input, string Format) {
            StringBuilder result = new StringBuilder();
            string[] parts = Regex.Split(Input, Pattern);
            result.EnsureCapacity(Input.Length);
            if (Format.Length < 1) {
                Format = "*\r\n";
            }
            for (int i = 0; i < parts.Length; i++) {
                for (int j = 0; j < Format.Length; j++) {
                    if (Format[j] == '*') {
                        result.Append(parts[i]);
                    } else {
                        result.Append(Format[j]);
                    }
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Walks the text one '\n'-ended line at a time and keeps a line, with its '\n', only if it
        /// holds a non-white-space character; '\r' counts as white space, so blank CRLF lines are
        /// dropped too. The final TrimEnd removes a trailing line break and spaces, so "a\n \nb"
        /// becomes "a\nb".
        /// </summary>
        public static string RemoveBlankLines(string Input) {
            StringBuilder result = new StringBuilder();
            int i = 0;
            int len = Input.Length;
            if (len < 1) {
                return Input;
            }
            while (i >= 0) {
                bool QualSpaces = true;
                int j = i;
                int crpos = Input.IndexOf('\n', i);
                for (; j >= 0 && j < len && (crpos < 0 || j < crpos); ++j) {
                    if (!Char.IsWhiteSpace(Input[j])) {
                        QualSpaces = false;
                        break;
                    }
                }
                if (!QualSpaces) {
                    // A line that ends in '\n' is copied through that character; the last line,
                    // having none, is copied to the end of the text.
                    result.Append(Input, i, crpos > i ? crpos - i + 1 : len - i);
                }
                // When IndexOf finds no more '\n', i becomes -1 and the loop ends after this last
                // line.
                i = crpos >= 0 ? crpos + 1 : crpos;
            }
            return result.ToString().TrimEnd();
        }

        /// <summary>
        /// Replaces matches of Search from the Occurrence-th match on, found with At, replacing
        /// every Interval-th match from there and stopping after NumReplacements replacements, with
        /// -1 meaning no limit. Matches that are skipped keep their original text, so
        /// ReplaceAll("a.a.a.a", ".", "-", false, -1, -1, 2) replaces the first and third dots and
        /// gives "a-a.a-a".
        /// </summary>
        public static string ReplaceAll(string Target,
                                        string Search,
                                        string Replacement,
                                        bool CaseInsensitive = false,
                                        int Occurrence = -1,
                                        int NumReplacements = -1,
                                        int Interval = 1) {
            // Empty text, an empty search, a zero Occurrence or NumReplacements, or an Interval
            // below 1 returns Target unchanged.
            if (Target.Length < 1 ||
                Search.Length < 1 ||
                Occurrence == 0 ||
                NumReplacements == 0 ||
                Interval < 1) {
                return Target;
            }
            // The common case, case-sensitive and replacing every match from the first, goes to
            // String.Replace, which compares ordinally.
            if (!CaseInsensitive && Occurrence == 1 && NumReplacements == -1 && Interval == 1) {
                return Target.Replace(Search, Replacement);
            }
            StringBuilder result = new StringBuilder();
            int i = 0;
            int j = 0;
            int k = 0;
            int search_len = Search.Length;
            if (Occurrence >= 1) {
                k = (int)At(Search, Target, Occurrence, CaseInsensitive);
            }
            // A negative Occurrence, the default, replaces from the first match on.
            // At gives a 1-based position; the copy and the search below take a 0-based index.
            if (k > 0) k -= 1;
            result.Append(Target.Substring(0, k));
            while (true) {
                int m = Target.IndexOf(Search, k, CaseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.Ordinal);
                // A result below k can only be -1, meaning no more matches, so the rest of Target
                // is copied and the loop ends.
                if (m < k) {
                    result.Append(Target.Substring(k));
                    break;
                }
                i += 1;
                result.Append(Target.Substring(k, m - k));
                // (i - 1 + Interval) % Interval is zero for matches 1, 1 + Interval, 1 + 2 *
                // Interval and so on, so an Interval of 3 replaces the first, fourth and seventh
                // matches.
                if ((i - 1 + Interval) % Interval == 0) {
                    result.Append(Replacement);
                    j += 1;
                } else {
                    result.Append(Target.Substring(m, search_len));
                }
                // The search resumes after the whole match, so matches never overlap and inserted
                // text is never searched.
                k = m + search_len;
                // j counts only actual replacements; when it reaches NumReplacements the remaining
                // text is copied unsearched, and with -1 the loop runs until no match is left.
                if (j == NumReplacements) {
                    result.Append(Target.Substring(k));
                    break;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Ignoring case means the call always goes through ReplaceAll's general loop rather than
        /// String.Replace.
        /// </summary>
        public static string ReplaceAllCI(string Target, string Search, string Replacement) {
            return ReplaceAll(Target, Search, Replacement, true);
        }

        /// <summary>
        /// Search and Replacement are lists split on Delimiter, and the n-th search word is
        /// replaced by the n-th replacement word, or by "" when that word is missing. The text is
        /// scanned once from left to right; at each point the earliest match of any word wins, with
        /// ties going to the word listed first. Inserted text is never searched, so Search "a\r\nb"
        /// with Replacement "b\r\na" turns "ab" into "ba".
        /// </summary>
        public static string ReplaceAllMultiple(string Target,
                                                string Search,
                                                string Replacement,
                                                bool CaseInsensitive = false,
                                                string Delimiter = "\r\n") {
            // Empty text or an empty Delimiter returns Target unchanged.
            if (Target.Length < 1 || Delimiter.Length < 1) {
                return Target;
            }
            StringBuilder result = new StringBuilder();
            int i = 0;
            int dels = 0;
            int pos = 0;
            int num = (int)Occurs(Delimiter, Search, CaseInsensitive) + 1;
            // Search without any Delimiter is a single word, so ReplaceAll replaces it from the
            // first match on.
            if (num == 1) {
                return ReplaceAll(Target, Search, Replacement, CaseInsensitive, 1);
            }
            string[] searches = new string[num];
            string[] replaces = new string[num];
            int[] found = new int[num];
            for (i = 0; i - dels < num; ++i) {
                // Empty search words are dropped and later entries are shifted down by dels, so
                // searches, replaces and found stay aligned and num counts only the kept entries;
                // i still runs over every word.
                int j = i - dels;
                searches[j] = Word(Search, i + 1, Delimiter);
                if (searches[j].Length < 1) {
                    ++dels;
                    --num;
                } else {
                    replaces[j] = Word(Replacement, i + 1, Delimiter);
                    // -2 marks a word that has not been searched yet, since -1 already means not
                    // found.
                    found[j] = -2;
                }
            }
            while (true) {
                int lowest = -1;
                int index = -1;
                for (i = 0; i < num; i++) {
                    // found caches each word's next match. A word is searched again only when it
                    // has never been searched or when its cached match now lies before pos because
                    // another replacement consumed that text; a -1 stays -1, since a word missing
                    // from the rest of the text cannot appear further on.
                    if (found[i] == -2 || (found[i] >= 0 && found[i] < pos)) {
                        found[i] = Target.IndexOf(searches[i], pos, CaseInsensitive ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
                    }
                    if (found[i] >= pos) {
                        // The strict < keeps the lower index on a tie, so the word listed first
                        // wins when two words match at the same position.
                        if (index == -1 || found[i] < lowest) {
                            index = i;
                            lowest = found[i];
                        }
                    }
                }
                if (index < 0) {
                    break;
                }
                result.Append(Target.Substring(pos, lowest - pos));
                result.Append(replaces[index]);
                // Scanning resumes after the matched word, so the replacement just written is
                // never scanned.
                pos = lowest + searches[index].Length;
            }
            result.Append(Target.Substring(pos));
            return result.ToString();
        }

        public static string ReplaceAllMultipleCI(string Target,
                                                   string Search,
                                                   string Replacement) {
            return ReplaceAllMultiple(Target, Search, Replacement, true, "\r\n");
        }

        /// <summary>
        /// Len below 1 gives "", a Len at or beyond the length returns the whole string, and a
        /// fraction is dropped, so Right("abcdef", 2.7) is "ef".
        /// </summary>
        public static string Right(string Target, double Len) {
            if (Len < 1) {
                return "";
            }
            if (Target.Length < Len) {
                return Target;
            } else {
                return Target.Substring(Target.Length - (int)Len, (int)Len);
            }
        }

        /// <summary>
        /// Places is limited to 0 through 15 and its fraction is dropped by the int cast. For more
        /// than 8 places a value whose scaled fraction is under 0.1 comes back unrounded; otherwise
        /// Round(2.5) gives 3 and Round(-2.5) gives -3, where Math.Round's default would give 2 and
        /// -2.
        /// </summary>
        public static double Round(double Value, double Places = 0) {
            if (Places > 15) {
                Places = 15;
            }
            if (Places < 0) {
                Places = 0;
            }
            double d50 = Math.Truncate(Math.Pow(10, Places));
            // The shortcut compares Value * d50 with its truncation: with 9 places, 1.2 scales to
            // about 1200000000 with almost no fraction, so 1.2 is returned as it is.
            if (Places > 8 && Math.Abs(Value * d50 - Math.Truncate(Value * d50)) < .1) {
                return Value;
            } else {
                // Rounds to nearest, with midpoints away from zero.
                return Math.Round(Value, (int)Places, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Rounds toward negative infinity at the given places: RoundDown(-1.25, 1) is floor(-12.5)
        /// / 10 = -1.3. Places below 1, negatives included, floor to a whole number, and more than
        /// 15 is limited to 15.
        /// </summary>
        public static double RoundDown(double Value, double Places = 0) {
            if (Places > 15) {
                Places = 15;
            }
            if (Places < 1) {
                return Math.Floor(Value);
            }
            double d50 = Math.Truncate(Math.Pow(10, Places));
            if (Places > 8 && Math.Abs(Value * d50 - Math.Truncate(Value * d50)) < .1) {
                return Value;
            } else {
                return Math.Floor(Value * d50) / d50;
            }
        }

        /// <summary>
        /// Rounds toward positive infinity at the given places: RoundUp(1.21, 1) is ceiling(12.1) /
        /// 10 = 1.3. Places below 1 take the ceiling as a whole number, and for more than 8 places
        /// a value whose scaled fraction is under 0.0001 is returned as it is.
        /// </summary>
        public static double RoundUp(double Value, double Places = 0) {
            if (Places > 15) {
                Places = 15;
            }
            if (Places < 1) {
                return Math.Ceiling(Value);
            }
            double d50 = Math.Pow(10, Places);
            if (Places > 8 && Math.Abs(Value * d50 - Math.Truncate(Value * d50)) < .0001) {
                return Value;
            }
            else {
                return Math.Ceiling(Value * d50) / d50;
            }
        }

        public static string RightTrim(string Target) {
            return Target.TrimEnd();
        }

        /// <summary>
        /// A negative Count is used as its absolute value, and copies are appended while i &lt;
        /// Count, so Replicate("ab", 2.5) gives "ababab" and a Count of 0 gives "".
        /// </summary>
        public static string Replicate(string Pattern, double Count) {
            int i = 0;
            StringBuilder result = new StringBuilder();
            if (Count < 1) {
                Count *= -1;
            }
            result.EnsureCapacity((int)Count * Pattern.Length);
            for (i = 0; i < Count; i++) {
                result.Append(Pattern);
            }
            return result.ToString();
        }

        /// <summary>
        /// Stores the name in Environment, where ProductName reads it back.
        /// </summary>
        public static void SetProductName(string Name) {
            Environment.ProductName = Name;
        }

        /// <summary>
        /// Convert.ToInt32 accepts only whole-number text, so "2" works and "2.5" throws
        /// FormatException.
        /// </summary>
        public static void SetVersion(string Version) {
            Environment.ProductVersion = Convert.ToInt32(Version);
        }

        /// <summary>
        /// The cast drops the fraction, so 12.9 stores 12.
        /// </summary>
        public static void SetVersion(double Version) {
            Environment.ProductVersion = (int)Version;
        }

        /// <summary>
        /// Goes through Replicate, so a negative Count gives as many spaces as a positive one.
        /// </summary>
        public static string Space(double Count) {
            return Replicate(" ", Count);
        }

        /// <summary>
        /// Position counts from 1, values below 1 mean 1 and a fraction is dropped. A Position of
        /// Length + 1 gives "" and a larger one throws ArgumentOutOfRangeException.
        /// </summary>
        public static string SubString(string Target, double Position) {
            if (Position < 1) {
                Position = 1;
            }
            return Target.Substring((int)Position - 1);
        }

        /// <summary>
        /// Returns at most Length characters from the 1-based Position and stops at the end of the
        /// text: SubString("abcdef", 3, 2) is "cd" and SubString("abcdef", 5, 10) is "ef". A Length
        /// below 1 gives "".
        /// </summary>
        public static string SubString(string Target, double Position, double Length) {
            if (Length < 1) {
                return "";
            }
            if (Position < 1) {
                Position = 1;
            }
            if (Position - 1 + Length > Target.Length) {
                return Target.Substring((int)Position - 1);
            } else {
                return Target.Substring((int)Position - 1, (int)Length);
            }
        }

        public static DateTime Today() {
            return DateTime.Today;
        }

        /// <summary>
        /// Each character is cast to byte, which keeps only its low 8 bits, so a character above
        /// 255 loses its high byte; "AB" gives "4142".
        /// </summary>
        public static string ToHex(string Value) {
            char[] values = Value.ToCharArray();
            StringBuilder sb = new StringBuilder();
            foreach (char letter in values) {
                sb.AppendFormat("{0:X2}", (byte)letter);
            }
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte with no separators; an empty array gives "".
        /// </summary>
        public static string ToHex(byte[] Value) {
            StringBuilder sb = new StringBuilder();
            foreach (byte letter in Value) {
                sb.AppendFormat("{0:X2}", letter);
            }
            return sb.ToString().ToLower();
        }

        /// <summary>
        /// The text goes straight to TimeSpan.Parse, without CharacterToTime's pattern check or its
        /// handling of a lone hour, and unreadable text throws.
        /// </summary>
        public static TimeSpan TimeFromString(string Value) {
            TimeSpan ts = TimeSpan.Parse(Value);
            return ts;
        }

        /// <summary>
        /// Puts the span's hours, minutes, seconds and milliseconds on the first day of year 1;
        /// whole days in the span are dropped, so 26 hours gives 02:00.
        /// </summary>
        public static DateTime TimeSpanToDateTime(TimeSpan Target) {
            return new DateTime(1, 1, 1, Target.Hours, Target.Minutes, Target.Seconds, Target.Milliseconds);
        }

        /// <summary>
        /// The cast to uint drops the fraction, so 255.9 gives "ff"; digits are lowercase, unpadded
        /// and at most 8.
        /// </summary>
        public static string ToHex(double InValue) {
            uint wholeVal = (uint)InValue;
            string result = wholeVal.ToString("X").ToLower(); 
            return result;
        }

        /// <summary>
        /// Trims both ends and uppercases with the current culture.
        /// </summary>
        public static string Ut(string Target) {
            return Target.Trim().ToUpper();
        }

        public static double Version() {
            return Environment.ProductVersion;
        }

        /// <summary>
        /// Builds text one character at a time: B, E, K, U and V in either case become
        /// Environment.SystemAddinBuildNumber, Edition, RegistrationKey, UsersAllowed and
        /// ProductVersion, and every other character is copied in upper case, so "v-x" gives the
        /// version followed by "-X".
        /// </summary>
        public static string Version(string FormatString) {
            char c = ' ';
            StringBuilder s = new StringBuilder();
            for (int i = 0; i < FormatString.Length; i++) {
                c = FormatString.ToUpper()[i];
                switch (c) {
                    case 'B':
                        s.Append(Environment.SystemAddinBuildNumber.ToString());
                        break;
                    case 'E':
                        s.Append(Environment.Edition);
                        break;
                    case 'K':
                        s.Append(Environment.RegistrationKey);
                        break;
                    case 'U':
                        s.Append(Environment.UsersAllowed.ToString());
                        break;
                    case 'V':
                        // "N1" writes one decimal place with the current culture's group
                        // separators, so 12 prints as "12.0" in an English culture.
                        s.Append(Environment.ProductVersion.ToString("N1"));
                        break;
                    default:
                        s.Append(c);
                        break;
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Returns the Start-th piece of Target, cut at each Separator, together with the next
        /// Count - 1 pieces and the separators between them; a Count of -1 takes everything from
        /// that piece to the end. A negative Start counts back from the last piece using WordCount,
        /// and separators are found ignoring case. With "a,b,c" and ",", Start 2 gives "b", Start 2
        /// with Count 2 gives "b,c" and Start -1 gives "c".
        /// </summary>
        public static string Word(string Target, double Start, string Separator = "\r\n", double Count = 1) {
            // start and count count from 1.
            int j = 0;
            int pos = 0;                // pos counts from 0.  Beginning of slot 1.
            int end = -1;               // end of this slot.
            int slot = 0;               // slot counts from 1.  1 is the first slot.
            int len = Target.Length;    // total string length.
            int found = -1;
            int tmp = 0;
            bool lastWord = false;

            // Start 0, a Count of 0 or below -1, an empty Separator, or a Target no longer than
            // Separator returns "" at once.
            if (Start == 0 || Count < -1 || Count == 0 || Separator.Length < 1 || Target.Length <= Separator.Length) {
                return "";
            }

            if (Start < 0) {
                // With 3 pieces, Start -1 becomes 3 - 1 + 1 = 3, the last piece, and Start -4
                // returns "".
                int wc = WordCount(Target, Separator, false);
                if (wc < -Start) {
                    return "";
                }
                Start = wc + Start + 1;
            }

            while (!lastWord) {
                tmp = Target.IndexOf(Separator, pos, StringComparison.CurrentCultureIgnoreCase);
                if (tmp < 0) {
                    // With no separator left, this piece runs to the end of Target and the loop
                    // ends after it.
                    end = len - 1;
                    lastWord = true;
                } else {
                    end = tmp - 1;
                }
                slot += 1;
                // found records where the Start-th piece begins; the pieces before it are only
                // skipped.
                if (slot == Start) {
                    found = pos;
                }

                if (Count == -1) {
                    if (found >= 0) {
                        j = len - 1;
                        break;
                    }
                } else if (slot >= Start + Count - 1) {
                    j = end;
                    break;
                }
                // The next piece begins just past the separator that ended this one.
                pos = end + Separator.Length + 1;
            }

            // An empty piece leaves j one below found and so gives ""; asking beyond the last
            // piece leaves found at -1 and also gives "".
            if (found >= 0 && j >= 0 && j >= found) {
                return Target.Substring(found, j - found + 1);
            }
            else {
                return "";
            }
        }

        /// <summary>
        /// Returns which word, counting from 1, holds the 1-based CharacterIndex, or 0 when the
        /// index lies outside the text. With a Separator, words are cut at each separator and a
        /// separator's own characters count toward the word after it. Without one, words are runs
        /// of characters other than space, tab, CR, LF and . , ; : ? !, and an index on such a
        /// character gives 0.
        /// </summary>
        public static double WordIndexFromCharacterIndex(string Target, double CharacterIndex, string Separator = "") {

            int pos = 0;                // pos counts from 0.  Beginning of slot 1.
            int end = -1;               // end of this slot.
            int slot = 0;               // slot counts from 1.  1 is the first slot.
            int len = Target.Length;    // total string length.
            bool lastWord = false;

            if (CharacterIndex < 1) {
                return 0;
            }
            if (CharacterIndex > Target.Length) {
                return 0;
            }
            if (Separator.Length > 0) {
                while (!lastWord) {
                    slot += 1;
                    int tmp = Target.IndexOf(Separator, pos, StringComparison.CurrentCultureIgnoreCase);
                    if (tmp < 1) {
                        end = len - 1;
                        lastWord = true;
                    }
                    else {
                        end = tmp - 1;
                    }
                    if (CharacterIndex - 1 <= end) {
                        return slot;
                    }
                    pos = end + Separator.Length + 1;
                }
            }
            else {
                string sep = " \n\r\t.,;:?!";
                int chStart = 0;
                int chEnd = 0;
                // chStart walks the text while chEnd counts the words passed; slot stays 0 until
                // the index lands inside a word, which ends the loop.
                while (slot == 0) {
                    while (chStart < len && sep.IndexOf(Target[chStart]) >= 0) {
                        chStart = chStart + 1;
                    }
                    // chStart, counting from 0, is now where the next word begins; if that is at
                    // or past CharacterIndex, the character lay among separators and the result is
                    // 0, so in "hi there" index 3, the space, gives 0.
                    if (chStart >= CharacterIndex){
                        break;
                    } else if (chStart >= len) {
                        break;
                    }
                    while (chStart < len && sep.IndexOf(Target[chStart]) < 0) {
                        chStart = chStart + 1;
                    }
                    // chStart is now one past the end of the word, so an index up to it falls
                    // inside this word: in "hi there" index 5 gives 2.
                    if (chStart >= CharacterIndex) {
                        slot = chEnd + 1;
                    }
                    ++chEnd;
                }
            }

            return slot;
        }

        /// <summary>
        /// Uppercases the first letter or digit after any character that is not a letter or digit,
        /// after an apostrophe or tilde, and after any character from 127 to 255 whether or not it
        /// is a letter. Other characters stay as they are, so "o'neil mcdonald" becomes "O'Neil
        /// Mcdonald".
        /// </summary>
        public static string WordUpper(string Target) {
            StringBuilder sb = new StringBuilder();
            bool capNext = false;
            int i = 0;
            int End = Target.Length;
            sb.EnsureCapacity(Target.Length);
            capNext = true;
            for (i = 0; i < Target.Length; i++) {
                char ch = Target[i];
                if (!Char.IsLetterOrDigit(ch) ||
                    ch == '\'' ||
                    ch == '~' ||
                    (ch >= 127 && ch <= 255)) {
                    capNext = true;
                } else {
                    if (capNext) {
                        ch = Char.ToUpper(ch);
                        capNext = false;
                    }
                }
                sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps only the characters Char.IsLetterOrDigit accepts, so spaces, punctuation and
        /// symbols go while non-ASCII letters stay.
        /// </summary>
        public static string RemoveSpecialCharacters(string Target) {
            int len = Target.Length;
            StringBuilder code = new StringBuilder();
            code.Capacity = Target.Length;
            for (int i = 0; i < len; i++) {
                char ch = Target[i];
                if (Char.IsLetterOrDigit(ch)) {
                    code.Append(ch);
                }
            }
            return code.ToString();
        }

        /// <summary>
        /// Gives the one-letter code of a value's runtime type: a string gives "C", a DateTime "T",
        /// a byte array "B" and any unlisted type "P"; a null Target throws.
        /// </summary>
        public static string TypeOf(object Target) {
            return Util.BelraRioTypeCode(Util.BelraRioType(Target));
        }

        public static string Upper(string Target) {
            return Target.ToUpper();
        }

        /// <summary>
        /// Removes one pair of double quotes only when both ends have one and the text has at least
        /// two characters, so a lone '"' or text quoted on one side only stays as it is.
        /// </summary>
        public static string Unquote(string Target) {
            if (Target.Length > 1 && Target[0] == '"' && Target[Target.Length - 1] == '"') {
                return Target.Substring(1, Target.Length - 2);
            } else {
                return Target;
            }
        }

        public static string Unquote(object Target) {
            return Unquote(Target.ToString());
        }

        /// <summary>
        /// HttpUtility.UrlDecode turns '+' into a space as well as decoding %XX sequences.
        /// </summary>
        public static string UrlDecode(string Target) {
            return HttpUtility.UrlDecode(Target);
        }

        /// <summary>
        /// HttpUtility.UrlEncode writes spaces as '+' and escapes reserved characters as %XX.
        /// </summary>
        public static string UrlEncode(string Target) {
            return HttpUtility.UrlEncode(Target);
        }

        /// <summary>
        /// Subtracts the space offset and keeps six bits, so both ' ' and '`' decode to 0 and 'M'
        /// decodes to 45.
        /// </summary>
        public static byte UUDecodeByte(char ByteIn) {
            return ((byte)((ByteIn - ' ') & 63));
        }

        /// <summary>
        /// Adds up the decoded size of each line: it skips white space and control characters,
        /// reads the line's length character, rounds that count up to a multiple of 3 and skips the
        /// rest of the line. A length of 0 ends the scan; a line starting with 'M' adds 45, and a
        /// line for 10 bytes adds 12.
        /// </summary>
        public static double UUDecodeLength(string Target) {
            int len = 0;
            int idx = 0;
            int nbytes = 0;

            while (idx < Target.Length) {
                while (idx < Target.Length && Target[idx] <= ' ') {
                    idx++;
                }

                nbytes = UUDecodeByte(Target[idx]);
                if (nbytes == 0) {
                    break;
                }
                // Each group of four characters carries three bytes, so a short last line still
                // takes whole groups.
                len += ((nbytes + 2) / 3) * 3;
                while (idx < Target.Length && Target[idx] > ' ') {
                    idx++;
                }
            }

            return len;
        }

        /// <summary>
        /// Decodes each line's four-character groups into three bytes apiece, into an array sized
        /// by UUDecodeLength, so padding bytes stay in the result: a line for 10 bytes yields 12.
        /// Lines are found the same way UUDecodeLength finds them, and a length character of 0 ends
        /// decoding.
        /// </summary>
        public static byte[] UUDecode(string Target) {
            int len = (int)UUDecodeLength(Target);
            byte[] data = new byte[len];
            int idx_dest = 0;
            int idx_src = 0;
            int nbytes = 0;
            while (idx_src < Target.Length) {
                while (idx_src < Target.Length && Target[idx_src] <= ' ') {
                    idx_src++;
                }
                nbytes = UUDecodeByte(Target[idx_src]);
                if (nbytes == 0) {
                    break;
                }
                // The groups start after the line's length character.
                idx_src++;
                while (nbytes > 0) {
                    // The four 6-bit values are packed into three bytes: the first byte takes all
                    // six bits of the first value and the top two of the second, and so on, with
                    // the byte casts dropping the bits shifted out.
                    data[idx_dest] = (byte)((UUDecodeByte(Target[idx_src]) << 2) | UUDecodeByte(Target[idx_src + 1]) >> 4);
                    data[idx_dest + 1] = (byte)((UUDecodeByte(Target[idx_src + 1]) << 4) | (UUDecodeByte(Target[idx_src + 2]) >> 2));
                    data[idx_dest + 2] = (byte)((UUDecodeByte(Target[idx_src + 2]) << 6) | UUDecodeByte(Target[idx_src + 3]));
                    nbytes -= 3;
                    idx_dest += 3;
                    idx_src += 4;
                }
            }
            return data;
        }

        /// <summary>
        /// Keeps the low six bits and adds the space offset, but writes '`' instead of a space for
        /// 0, so the output holds no spaces.
        /// </summary>
        public static char UUEncodeByte(byte Input) {
            return ((Input & 63) != 0 ? ((char)((Input & 63) + ' ')) : '`');
        }

        /// <summary>
        /// Rounds the byte count up to a multiple of 3, takes 4 characters per 3 bytes, adds 3 per
        /// 45-byte line for the length character and CR LF, and 2 for the closing '`' and '\0'. For
        /// 10 bytes: 12 * 4 / 3 = 16, plus 3 for one line, plus 2, gives 21.
        /// </summary>
        public static double UUEncodeLength(byte[] Target) {
            int len = Target.Length;
            if (len % 3 != 0) {
                len += 3 - (len % 3);
            }
            return len * 4 / 3 + ((len + 45 - 1) / 45) * 3 + 2;
        }

        /// <summary>
        /// Writes lines of up to 45 bytes, each starting with a length character for the real byte
        /// count and ending in CR LF, then a final '`' and a '\0' that both stay in the returned
        /// string. Ten bytes give the length character '*' (10 + 32), 16 data characters, CR LF,
        /// '`' and '\0'.
        /// </summary>
        public static string UUEncode(byte[] Target) {
            int len = Target.Length;
            // Encoding reads whole groups of 3 bytes, so the last group is padded with zeros.
            Array.Resize(ref Target, (len + 2) / 3 * 3);
            char[] result = new char[(int)UUEncodeLength(Target)];
            int src = 0;
            int dest = 0;
            int nbytes = 0;
            while (len > 0) {
                // len still holds the unpadded count, so the length character records the real
                // bytes while the group loop reads into the zero padding.
                nbytes = 45 < len ? 45 : len;
                len -= nbytes;
                result[dest] = UUEncodeByte((byte)nbytes);
                dest++;
                // nbytes drops by 3 per group and can go below 0 on the last group; the reads stay
                // within the padded array.
                for (; nbytes > 0; nbytes -= 3) {
                    result[dest] = UUEncodeByte((byte)(Target[src] >> 2));
                    // Bits shifted above the low six are removed by UUEncodeByte's mask.
                    result[dest + 1] = UUEncodeByte((byte)((Target[src] << 4) | (Target[src + 1] >> 4)));
                    result[dest + 2] = UUEncodeByte((byte)((Target[src + 1] << 2) | (Target[src + 2] >> 6)));
                    result[dest + 3] = UUEncodeByte(Target[src + 2]);
                    dest += 4;
                    src += 3;
                }
                result[dest] = '\r';
                dest++;
                result[dest] = '\n';
                dest++;
            }
            result[dest] = '`';
            dest++;
            result[dest] = '\0';
            return new String(result);
        }

        /// <summary>
        /// Parses the first match of an optional sign, up to 19 digits and an optional dot with 1
        /// to 15 digits, searched in the trimmed text; a failed parse gives 0. Every part is
        /// optional, so text starting with a non-number matches an empty string there: "12kg" gives
        /// 12, "-3.5 m" gives -3.5 and ".5" gives 0.5, but "x12" gives 0.
        /// </summary>
        public static double Val(string Target) {
            Regex regexValue = new Regex("(([-+]?[0-9]{0,19})([\\.][0-9]{1,15})?)");
            Match matchValue = regexValue.Match(Target.Trim());
            if (matchValue.Captures.Count > 0) {
                Target = matchValue.Captures[0].Value;
            }
            try {
                double output = double.Parse(Target);
                return output;
            } catch (Exception) {
            }
            return 0;
        }

        /// <summary>
        /// Counts the delimiter matches with Occurs and adds one unless Target ends with the
        /// delimiter: "a,b" and "a,b," both give 2, and an empty Target gives 1. The count ignores
        /// case by default.
        /// </summary>
        public static int WordCount(string Target, string Delimiter, bool CaseInsensitive = true) {
            int pos = (int)Occurs(Delimiter, Target, CaseInsensitive);
            if (!Target.EndsWith(Delimiter)) {
                ++pos;
            }
            return pos;
        }

        public static double Year(DateTime Target) {
            return Target.Year;
        }
    }
}
