/*
 * Checks that Matrix.Filter runs one five-point series through three named algorithms, of which
 * only two are opened, and that the returned table holds the expected rows and values.
 */
using System;
using System.Data;
using CynoNo.Forecast.Engine;
using Xunit;

namespace CynoNo.Forecast.Engine.Tests
{
	public class Filter : SolverTest
	{
		[Fact]
		public void RunsASeriesThroughEachAlgorithm()
		{
			// Closed is never opened here; SolverTest's Dispose closes the two solvers opened here
			// after the test.
			Solver.Open("Smooth");
			Solver.Open("Trend");
			DataTable table = new Matrix().Filter(new[] {"Smooth", "Trend", "Closed"}, 
				Series(0, 1, 3, 5, 10));
			Assert.Equal(4, table.Rows.Count);
			Assert.Equal(new object[] {1.0, 2.0, 3.0, 6.0}, new object[] {
				table.Rows[0][0], table.Rows[1][0], table.Rows[2][0], table.Rows[3][0]});
			Assert.Equal(0.4, (double)table.Rows[0][1], 9);
			Assert.Equal(9.1, (double)table.Rows[3][1], 9);
			Assert.Equal(DBNull.Value, table.Rows[3][2]);
		}
	}
}
