/*
 * Runs the example program on a file of 10, 12 and 14 on consecutive days and captures its console
 * output. An exact line forecasts 16 and 18, backtests with zero error and smooths to 10, 11 and
 * 12.
 */
using System;
using System.IO;
using CynoNo.Forecast.Engine.Example;
using Xunit;

namespace CynoNo.Forecast.Engine.Tests
{
	public class Example : SolverTest
	{
		[Fact]
		public void RunsTheJobsOnASeriesFile()
		{
			String path = Path.Combine(Path.GetTempPath(), "Shop.csv");
			File.WriteAllText(path, "2026-03-01,10\n2026-03-02,12\n2026-03-03,14\n");
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Program.Main(new[] {path, "2"});
			}
			finally
			{
				// Restoring in finally keeps a throwing Main from leaving later output going into
				// the capture.
				Console.SetOut(console);
			}
			String text = output.ToString();
			Assert.Contains("2026-03-05\t18\t", text);
			Assert.Contains("Backtest: count=3;mse=0", text);
			Assert.Contains("Slope: 2\n", text);
			Assert.Contains("<input name=\"slope\" value=\"2\">", text);
			Assert.Contains("Smooth\t\n10\t\n11\t\n12\t\n", text);
		}
	}
}
