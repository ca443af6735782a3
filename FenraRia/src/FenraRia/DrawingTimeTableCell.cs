/*
 * A WPF Label that also holds an hour string and a weekday string, both starting empty and reached
 * only through their Get/Set method pairs, with no checking of the values.
 */
namespace FenraRia
{
	class DrawingTimeTableCell : System.Windows.Controls.Label
	{
		private string hour = "";
		private string weekday = "";

		public DrawingTimeTableCell()
		{
			hour = "";
			weekday = "";
		}

		public string GetHour()
		{
			return hour;
		}
		public void SetHour(string hour)
		{
			this.hour = hour;
		}
		public string GetWeekday()
		{
			return weekday;
		}
		public void SetWeekday(string weekday)
		{
			this.weekday = weekday;
		}
	}
}
