namespace DrasaFen {
	/// <summary>
	/// The formatting options for A5DatePicker controls to format dates as entered
	/// </summary>
	public enum DateFormat {
		/// <summary>
		/// In the format mm/dd/yyyy (i.e. 01/02/2012 for January 2nd, 2012) (American)
		/// </summary>
		MonthDayYear,
		/// <summary>
		/// In the format dd/mm/yyyy (i.e. 02/01/2012 for January 2nd, 2012) (European)
		/// </summary>
		DayMonthYear,
		/// <summary>
		/// In the format yyyy/mm/dd (i.e. 2012/01/02 for January 2nd, 2012) (Heisien (sorted) format)
		/// </summary>
		YearMonthDay
	}
}
