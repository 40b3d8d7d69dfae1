/*
 * Checks the solver registry: opening and closing by name or by a .slv file, the order and names
 * of open solvers, per-solver limits and buffer sizes, and sorting by kind. Each test counts on
 * starting with no solver open.
 */
using System;
using System.IO;
using System.Data;
using CynoNo.Forecast.Engine;
using Xunit;

namespace CynoNo.Forecast.Engine.Tests
{
	public class Registry : SolverTest
	{
		[Fact]
		public void OpensAndClosesByName()
		{
			Assert.Equal(1, Solver.Open("Trend"));
			// Opening an open name again still returns 1 but adds no second entry.
			Assert.Equal(1, Solver.Open("Trend"));
			Assert.Equal(1, Solver.NumSolvers());
			Assert.Equal(1, Solver.Close("Trend"));
			Assert.Equal(0, Solver.Close("Trend"));
			// An unknown name opens nothing and returns 0.
			Assert.Equal(0, Solver.Open("Nothing"));
			Assert.Equal(0, Solver.NumSolvers());
		}

		[Fact]
		public void OpensAndClosesFromSolverFile()
		{
			String path = Path.Combine(Path.GetTempPath(), "AuraTrend.slv");
			// The solver takes the file's name, AuraTrend, while the file's text picks the Trend
			// algorithm, whose forecast limit of 1000 it shares.
			File.WriteAllText(path, "Trend\n");
			Assert.Equal(1, Solver.OpenPath(path));
			Assert.Equal("AuraTrend", Solver.Name(0));
			Assert.Equal(1000, Solver.MaxForecastLen("AuraTrend"));
			Assert.Equal(1, Solver.ClosePath(path));
			Assert.Equal(0, Solver.NumSolvers());
			Assert.Equal(0, Solver.OpenPath(Path.Combine(Path.GetTempPath(), "Missing.slv")));
		}

		[Fact]
		public void NamesOpenSolversInOrder()
		{
			Solver.Open("Smooth");
			Solver.Open("Trend");
			Assert.Equal(2, Solver.NumSolvers());
			Assert.Equal(64, Solver.MaxName());
			Assert.Equal("Smooth", Solver.Name(0));
			Assert.Equal("Trend", Solver.Name(1));
			// An index past the last open solver gives null.
			Assert.Null(Solver.Name(2));
		}

		[Fact]
		public void GivesLimitsAndBufferSizes()
		{
			Solver.Open("Trend");
			Assert.Equal(new[] {1, 1, 1, 1, 2, 100000, 0, 1000}, new[] {
				Solver.MinNumInputs("Trend"), Solver.MaxNumInputs("Trend"),
				Solver.MinNumOutputs("Trend"), Solver.MaxNumOutputs("Trend"),
				Solver.MinInputLen("Trend"), Solver.MaxInputLen("Trend"),
				Solver.MinForecastLen("Trend"), Solver.MaxForecastLen("Trend")});
			Assert.Equal(6 * sizeof(double), Solver.MaxBufferLen("Trend", 1, 10, 1, 3));
			Assert.Equal(128, Solver.MaxParamLen("Trend", 1, 10, 1, 3));
			Assert.Equal(2048, Solver.MaxReportLen("Trend", 1, 10, 1, 3));
			Assert.Equal(2048, Solver.MaxSettingsLen("Trend", 1, 10, 1, 3));
			// Smooth allows no forecast rows.
			Assert.Equal(0, Solver.MaxForecastLen("Smooth"));
		}

		[Fact]
		public void TablesAllSolvers()
		{
			Solver.Open("Trend");
			Solver.Open("Backtest");
			DataTable all = Solvers.All();
			Assert.Equal(2, all.Rows.Count);
			Assert.Equal(new object[] {"Backtest", 1, 1, 1, 1, 1, 100000, 0, -1}, all.Rows[1].ItemArray);
		}

		[Fact]
		public void SortsSolversByKind()
		{
			String path = Path.Combine(Path.GetTempPath(), "AuraTrend.slv");
			// The file holds Trend without a trailing newline, and OpenPath still accepts it,
			// since AuraTrend is listed below.
			File.WriteAllText(path, "Trend");
			Solver.OpenPath(path);
			Solver.Open("Trend");
			Solver.Open("Smooth");
			Solver.Open("Backtest");
			Assert.Equal(new[] {"AuraTrend", "Trend", "Smooth", "Backtest"}, 
				Solvers.AlgorithmNames(Solvers.EAlgorithmType.Any));
			// AuraTrend shows under Any but not among the predictors, where only Trend is listed.
			Assert.Equal(new[] {"Trend"}, Solvers.PredictorNames());
			Assert.Equal(new[] {"Smooth"}, Solvers.FilterNames());
			Assert.Equal(new[] {"Backtest"}, Solvers.TestNames());
			Assert.Equal(1, Solvers.Predictors().Rows.Count);
			Assert.Equal(1, Solvers.Filters().Rows.Count);
			Assert.Equal(1, Solvers.Tests().Rows.Count);
		}
	}
}
