/*
 * Checks forecasting by solver name: Trend on an exact line, an update that continues an earlier
 * fit, Backtest scoring a Trend fit, shape limits that make a call refuse, and Smooth's window.
 * The constructor runs before every test, since xUnit builds a new instance for each one.
 */
using System;
using System.Data;
using CynoNo.Forecast.Engine;
using Xunit;

namespace CynoNo.Forecast.Engine.Tests
{
	public class Forecast : SolverTest
	{
		public Forecast()
		{
			Solver.Open("Trend");
			Solver.Open("Smooth");
			Solver.Open("Backtest");
		}

		[Fact]
		public void ForecastsTrendOfALine()
		{
			DataTable output = null, variance = null;
			String buffer = "", param = "";
			Assert.True(Solver.CalculateForecasts("Trend", 3, Series(0, 5, 7, 9, 11, 13),
				ref output, ref variance, ref buffer, ref param));
			Assert.Equal("intercept=5;slope=2", param);
			// Five fitted rows plus three forecast rows make eight; with intercept 5 and slope 2,
			// row 7 is 5 + 2 times 7 = 19, and the exact fit leaves zero variance.
			Assert.Equal(8, output.Rows.Count);
			Assert.Equal(Start.AddDays(7), output.Rows[7][0]);
			Assert.Equal(19.0, (double)output.Rows[7][1], 9);
			Assert.Equal(0.0, (double)variance.Rows[7][1], 9);
		}

		[Fact]
		public void UpdateEqualsOneCalculation()
		{
			DataTable output = null, variance = null, whole = null, wholeVariance = null;
			String buffer = "", param = "", wholeBuffer = "", wholeParam = "";
			Assert.True(Solver.CalculateForecasts("Trend", 3, Series(0, Noisy(0, 10)),
				ref output, ref variance, ref buffer, ref param));
			// A shorter forecast into the longer tables of the first call keeps their extra rows.
			Assert.True(Solver.UpdateForecasts("Trend", 1, Series(10, Noisy(10, 10)),
				ref output, ref variance, ref buffer, ref param));
			// The single run fits 20 points and forecasts one, giving 21 rows. Its rows 10 to 20
			// must equal the update's first 11 rows, the second half's fits plus one forecast.
			// That needs the first call's buffer to carry the fit forward.
			Assert.True(Solver.CalculateForecasts("Trend", 1, Series(0, Noisy(0, 20)),
				ref whole, ref wholeVariance, ref wholeBuffer, ref wholeParam));
			Assert.Equal(13, output.Rows.Count);
			for (int i=0; i<11; i++)
			{
				Assert.Equal(whole.Rows[10 + i][0], output.Rows[i][0]);
				Assert.Equal((double)whole.Rows[10 + i][1], (double)output.Rows[i][1], 9);
				Assert.Equal((double)wholeVariance.Rows[10 + i][1], (double)variance.Rows[i][1], 9);
			}
		}

		[Fact]
		public void BacktestsATrendFit()
		{
			DataTable series = Series(0, Noisy(0, 10)), output = null, variance = null;
			String buffer = "", param = "";
			Solver.CalculateForecasts("Trend", 3, series, ref output, ref variance, ref buffer, ref param);
			double sse = 0;
			// The error sums only the ten rows that have a series value, though output holds 13.
			for (int i=0; i<10; i++)
				sse += Math.Pow((double)series.Rows[i][1] - (double)output.Rows[i][1], 2);

			String testBuffer = "", testParam = "";
			Assert.True(Solver.CalculateForecasts("Backtest", 0, series,
				ref output, ref variance, ref testBuffer, ref testParam));
			Assert.StartsWith("count=10;mse=", testParam);
			// The prefix count=10;mse= is thirteen characters long, so Substring(13) is the mean
			// square error.
			Assert.Equal(sse / 10, Double.Parse(testParam.Substring(13)), 9);
			Assert.Equal(13, output.Rows.Count);
			// Rows missing from a shorter earlier result are left unchecked, not read as zeros.
			while (output.Rows.Count > 4)
				output.Rows.RemoveAt(4);
			testBuffer = "";
			Assert.True(Solver.CalculateForecasts("Backtest", 0, series,
				ref output, ref variance, ref testBuffer, ref testParam));
			Assert.StartsWith("count=4;", testParam);
		}

		[Fact]
		public void RefusesShapesOutsideTheLimits()
		{
			DataTable output = null, variance = null, dates = Series(0, 1, 2, 3);
			String buffer = "", param = "";
			dates.Columns.Remove("Sales");
			DataTable twoSeries = Series(0, 1, 2, 3);
			twoSeries.Columns.Add("More", typeof(double), "Sales * 2");
			// Each call breaks one Trend limit: no value column, no values, two value columns, and
			// 1001 forecast rows where the maximum is 1000.
			Assert.False(Solver.CalculateForecasts("Trend", 3, dates, ref output, ref variance, ref buffer, ref param));
			Assert.False(Solver.CalculateForecasts("Trend", 3, Series(0), ref output, ref variance, ref buffer, ref param));
			Assert.False(Solver.CalculateForecasts("Trend", 3, twoSeries, ref output, ref variance, ref buffer, ref param));
			Assert.False(Solver.CalculateForecasts("Trend", 1001, Series(0, 1, 2, 3), ref output, ref variance, ref buffer, ref param));
			// A refused call leaves the ref tables and strings as they were.
			Assert.Null(output);
			Assert.Equal("", buffer);
		}

		[Fact]
		public void SmoothsOverTheWindowOfItsParameters()
		{
			DataTable output = null, variance = null;
			String buffer = "", param = "window=2";
			Assert.True(Solver.CalculateForecasts("Smooth", 0, Series(0, 1, 2, 4, 8),
				ref output, ref variance, ref buffer, ref param));
			// With window=2 each point is the mean of itself and the one before: 1, (1+2)/2 = 1.5,
			// (2+4)/2 = 3 and (4+8)/2 = 6. The last variance is that of 4 and 8 about 6, which is
			// 4.
			Assert.Equal(new object[] {1.0, 1.5, 3.0, 6.0}, new object[] {
				output.Rows[0][1], output.Rows[1][1], output.Rows[2][1], output.Rows[3][1]});
			Assert.Equal(4.0, variance.Rows[3][1]);
			Assert.Equal("window=2", param);
			param = "window=0";
			Assert.False(Solver.CalculateForecasts("Smooth", 0, Series(0, 1, 2),
				ref output, ref variance, ref buffer, ref param));
		}
	}
}
