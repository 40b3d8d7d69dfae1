/*
 * Checks text rendered from a fit's buffer and parameter strings: Trend's model report, which
 * turns empty once the solver is closed, and Smooth's settings form.
 */
using System;
using System.Data;
using CynoNo.Forecast.Engine;
using Xunit;

namespace CynoNo.Forecast.Engine.Tests
{
	public class Report : SolverTest
	{
		[Fact]
		public void ReportsOnATrendFit()
		{
			DataTable output = null, variance = null;
			String buffer = "", param = "";
			Solver.Open("Trend");
			Solver.CalculateForecasts("Trend", 3, Series(0, 5, 7, 9, 11, 13),
				ref output, ref variance, ref buffer, ref param);
			String report = Solver.ModelReport("Trend", buffer, param, "");
			Assert.Contains("Intercept: 5\n", report);
			Assert.Contains("Slope: 2\n", report);
			Assert.Contains("Parameters: intercept=5;slope=2\n", report);
			Solver.Close("Trend");
			Assert.Equal("", Solver.ModelReport("Trend", buffer, param, ""));
		}

		[Fact]
		public void RendersTheSettingsFormOfASmoothFit()
		{
			DataTable output = null, variance = null;
			String buffer = "", param = "window=4";
			Solver.Open("Smooth");
			Solver.CalculateForecasts("Smooth", 0, Series(0, 1, 2, 3),
				ref output, ref variance, ref buffer, ref param);
			// The form takes its name and action from the arguments and holds one input per
			// parameter, here window with the value 4 that was passed in.
			Assert.Equal("<form name=\"settings\" action=\"solve.aspx\"><input name=\"window\" value=\"4\"></form>",
				Solver.SettingsForm("Smooth", "settings", buffer, param, "", "solve.aspx"));
		}
	}
}
