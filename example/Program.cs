/*
 * Opens three solvers, loads a series from a CSV file or a sample, and forecasts it with Trend.
 * Backtest then reads Trend's output table through ref. Trend's buffer and parameter strings feed
 * the report and the settings form, so the Trend call must run first.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using CynoNo.Forecast.Engine;

namespace CynoNo.Forecast.Engine.Example
{
	/// <summary>
	/// Runs the library's jobs once on one series: lists the solvers, forecasts with Trend,
	/// backtests that fit, reports on it, renders its settings form and filters the series.
	/// Arguments: [series.csv] [rows to forecast].
	/// </summary>
	public class Program
	{
		public static void Main(String[] args)
		{
			Solver.Open("Trend");
			Solver.Open("Smooth");
			Solver.Open("Backtest");
			Print("Solvers", Solvers.All());

			DataTable Series = args.Length > 0 ? Read(args[0]) : Sample();
			// Without a second argument three rows are forecast; an argument that is not an
			// integer makes int.Parse throw.
			int iForecastLen = args.Length > 1 ? int.Parse(args[1]) : 3;

			DataTable Output = null, Variance = null;
			String sBuffer = "", sParam = "";
			if (Solver.CalculateForecasts("Trend", iForecastLen, Series, 
				ref Output, ref Variance, ref sBuffer, ref sParam))
			{
				Print("Trend output", Output);
				Print("Trend variance", Variance);
			}
			else
			{
				Console.WriteLine("Trend could not forecast this series.\n");
			}

			String sTestBuffer = "", sTestParam = "";
			// Separate buffer and parameter strings keep Trend's sBuffer and sParam unchanged for
			// the report and the form below.
			if (Solver.CalculateForecasts("Backtest", 0, Series, 
				ref Output, ref Variance, ref sTestBuffer, ref sTestParam))
			{
				Console.WriteLine("Backtest: " + sTestParam + "\n");
			}
			else
			{
				Console.WriteLine("Backtest found nothing to check.\n");
			}

			Console.WriteLine(Solver.ModelReport("Trend", sBuffer, sParam, ""));
			Console.WriteLine(Solver.SettingsForm("Trend", "TrendSettings", sBuffer, sParam, "", "forecast") + "\n");

			Print("Filters", new Matrix().Filter(Solvers.FilterNames(), Series));
		}

		/// <summary>
		/// A series from a CSV file of lines yyyy-MM-dd,value, in a column named after the file.
		/// </summary>
		static DataTable Read(String sPath)
		{
			DataTable Reply = NewSeries(Path.GetFileNameWithoutExtension(sPath));
			// Lines that do not split into exactly two cells, such as blank ones, are skipped; a
			// two-cell header line would make ParseExact throw.
			foreach (String sLine in File.ReadAllLines(sPath))
			{
				String[] cells = sLine.Split(',');
				if (cells.Length == 2)
				{
					Reply.Rows.Add(DateTime.ParseExact(cells[0].Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture),
						Double.Parse(cells[1], CultureInfo.InvariantCulture));
				}
			}
			return Reply;
		}

		static DataTable Sample()
		{
			double[] values = {112, 118, 132, 129, 121, 135, 148, 148, 136, 119, 104, 118};
			DataTable Reply = NewSeries("Sample");
			for (int i=0; i<values.Length; i++)
				Reply.Rows.Add(new DateTime(2026, 1, 5).AddDays(7 * i), values[i]);
			return Reply;
		}

		static DataTable NewSeries(String sName)
		{
			DataTable Reply = new DataTable(sName);
			Reply.Columns.Add("Date", typeof(DateTime));
			// The value column takes the series name, so Shop.csv gives a column headed Shop.
			Reply.Columns.Add(sName, typeof(double));
			return Reply;
		}

		static void Print(String sTitle, DataTable Table)
		{
			Console.WriteLine(sTitle);
			foreach (DataColumn Column in Table.Columns)
				Console.Write(Column.ColumnName + "\t");
			Console.WriteLine();
			foreach (DataRow Row in Table.Rows)
			{
				foreach (object Value in Row.ItemArray)
				{
					// Doubles print with at most three decimals and no trailing zeros, so 18.0
					// prints as 18; DBNull falls to the last branch and prints as an empty cell.
					if (Value is DateTime)
						Console.Write(((DateTime)Value).ToString("yyyy-MM-dd") + "\t");
					else if (Value is double)
						Console.Write(((double)Value).ToString("0.###", CultureInfo.InvariantCulture) + "\t");
					else
						Console.Write(Value + "\t");
				}
				Console.WriteLine();
			}
			Console.WriteLine();
		}
	}
}
