using System;

namespace CynoNo.Util
{
	/// <summary>
	/// Diagnostics for failures that the engine turns into a false or empty result.
	/// </summary>
	public class Debug
	{
		public static void Log(Exception e)
		{
			Console.Error.WriteLine(e);
		}
	}
}
