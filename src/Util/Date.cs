using System;

namespace CynoNo.Util
{
	/// <summary>
	/// Date conversions between .NET and the OLE Automation dates the native side uses.
	/// </summary>
	public class Date
	{
		public static DateTime FromOLE(double oleDate)
		{
			return DateTime.FromOADate(oleDate);
		}
	}
}
