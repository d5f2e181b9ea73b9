namespace DrasaFen
{
	/// <summary>
	/// Enumeration of Alpha5Types
	/// </summary>
	public enum Alpha5Type
	{
		/// <summary>
		/// Character data type
		/// </summary>
		DATA_TYPE_CHARACTER = 'C',
		/// <summary>
		/// Logical data type
		/// </summary>
		DATA_TYPE_LOGICAL = 'L',
		/// <summary>
		/// Numeric data type
		/// </summary>
		DATA_TYPE_NUMERIC = 'N',
		/// <summary>
		/// Date data type
		/// </summary>
		DATA_TYPE_DATE = 'D',
		/// <summary>
		/// Time/DateTime data type - contains a Date, Time and timezone offset
		/// </summary>
		DATA_TYPE_TIME = 'T',
		/// <summary>
		/// Shortened time data type - contains a Time only
		/// </summary>
		DATA_TYPE_SHORTTIME = 'Y',
		/// <summary>
		/// Blob/binary data type (represented as "streams" in .NET)
		/// </summary>
		DATA_TYPE_BLOB = 'B',
		/// <summary>
		/// Property bag (list) data type
		/// </summary>
		DATA_TYPE_PROPERTY = 'P',
		/// <summary>
		/// UUID data type
		/// </summary>
		DATA_TYPE_UUID = 'K',
		/// <summary>
		/// any value - not used by the Server. Used by underlying code (Server Extension code)
		/// to indicate that data has multiple types.
		/// </summary>
		DATA_TYPE_ANY = '*'
	}
}
