using System;
using System.Data;
using CynoNo.Forecast.Engine;
using Xunit;

// The solver registry is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CynoNo.Forecast.Engine.Tests
{
	/// <summary>
	/// Each test ends with no solver open; the series helpers are shared by the tests.
	/// </summary>
	public abstract class SolverTest : IDisposable
	{
		public void Dispose()
		{
			while (Solver.NumSolvers() > 0)
				Solver.Close(Solver.Name(0));
		}

		public static readonly DateTime Start = new DateTime(2026, 1, 1);

		/// <summary>
		/// A daily series from Start + first days, in a Date column and one series column.
		/// </summary>
		public static DataTable Series(int first, params double[] values)
		{
			DataTable table = new DataTable();
			table.Columns.Add("Date", typeof(DateTime));
			table.Columns.Add("Sales", typeof(double));
			for (int i=0; i<values.Length; i++)
				table.Rows.Add(Start.AddDays(first + i), values[i]);
			return table;
		}

		public static double[] Noisy(int first, int count)
		{
			double[] values = new double[count];
			for (int i=0; i<count; i++)
				values[i] = 3 + 0.5 * (first + i) + ((first + i) * 7 % 5 - 2);
			return values;
		}
	}
}
