/*
 * Builds catalogue tables of the solvers the native library reports, visiting indices from 0 up to
 * the reported count. All gives one row per solver with its input, output and length limits.
 * Algorithms keeps only the names in a chosen category, decided by the sign of the maximum
 * forecast length, and the other methods pick a category or flatten the name column into a string
 * array. Exceptions while filling are swallowed, so callers get whatever rows were added before
 * the failure.
 */
using System;
using System.Data;

using CynoNo.Util.Data;
using CynoNo.Forecast.Engine;


namespace CynoNo.Forecast.Engine
{
	public class Solvers
	{
		public Solvers()
		{
		}

		public static DataTable All()
		{
			DataTable Reply = new DataTable("SolverTable");

			try
			{
				Reply.BeginInit();
				
				Table.AddColumn(Reply, "Algorithm",   typeof(string));
				Table.AddColumn(Reply, "MinNumInputs", typeof(int));
				Table.AddColumn(Reply, "MaxNumInputs", typeof(int));
				Table.AddColumn(Reply, "MinNumOutputs", typeof(int));
				Table.AddColumn(Reply, "MaxNumOutputs", typeof(int));
				Table.AddColumn(Reply, "MinInputLen",  typeof(int));
				Table.AddColumn(Reply, "MaxInputLen",  typeof(int));
				Table.AddColumn(Reply, "MinForeLen",   typeof(int));
				Table.AddColumn(Reply, "MaxForeLen",   typeof(int));
				
				Reply.EndInit();

				int iNumColumns = Reply.Columns.Count;

				int iNumSolvers = Solver.NumSolvers();

				// MinimumCapacity only preallocates for the expected count; it places no limit on
				// rows.
				Reply.MinimumCapacity = iNumSolvers;
				Reply.BeginLoadData();
				
				for (int i=0; i<iNumSolvers; i++)
				{
					// A failed lookup yields a null name, which is still passed to each limit
					// query and stored in the row.
					String name  = Solver.Name(i);
				
					object[] row = new object[iNumColumns];
				
					row[0] = name;
					row[1] = Solver.MinNumInputs(name); 
					row[2] = Solver.MaxNumInputs(name); 
					row[3] = Solver.MinNumOutputs(name); 
					row[4] = Solver.MaxNumOutputs(name); 
					row[5] = Solver.MinInputLen(name); 
					row[6] = Solver.MaxInputLen(name); 
					row[7] = Solver.MinForecastLen(name);
					row[8] = Solver.MaxForecastLen(name);

			
					Reply.Rows.Add(row);
				}
		
				Reply.EndLoadData();				

			}
			catch
			{
			}
			
			return Reply;
		}
		
		/// <summary>
		/// Any bypasses classification and lists every solver.
		/// </summary>
		public enum EAlgorithmType {Any, Predictor, Filter, Test}

		public static DataTable Algorithms(EAlgorithmType AlgType)
		{
			DataTable Reply = new DataTable("PredictorsTable");

			try
			{
				Reply.BeginInit();
				
				Table.AddColumn(Reply, "Name",   typeof(string));
				
				Reply.EndInit();

				int iNumColumns = Reply.Columns.Count;

				int iNumSolvers = Solver.NumSolvers();
				Reply.BeginLoadData();
				
				for (int i=0; i<iNumSolvers; i++)
				{
					bool selected = false;
					String name  = Solver.Name(i);
					int    iMaxForecastLen = Solver.MaxForecastLen(name);

					// Above zero means predictor unless the name contains the substring tested
					// below, exactly zero means filter, and below zero means test; a solver
					// reporting -12 appears only under Test and Any.
					if (AlgType == EAlgorithmType.Any)
					{
						selected = true;
					}
					else if (AlgType == EAlgorithmType.Predictor && iMaxForecastLen > 0 
						&& name != null && name.Contains("Aura")== false)
					{
						selected = true;
					}
					else if (AlgType == EAlgorithmType.Filter && iMaxForecastLen == 0)
					{
						selected = true;
					}
					else if (AlgType == EAlgorithmType.Test && iMaxForecastLen < 0)
					{
						selected = true;
					}

					if (selected)
					{
						object[] row = new object[iNumColumns];
				
						row[0] = name;
			
						Reply.Rows.Add(row);
					}
				}
		
				Reply.EndLoadData();				

			}
			catch
			{
			}
			
			return Reply;
		}

		public static DataTable Predictors()
		{
			return Algorithms(EAlgorithmType.Predictor);
		}
		
		public static DataTable Filters()
		{
			return Algorithms(EAlgorithmType.Filter);
		}

		public static DataTable Tests()
		{
			return Algorithms(EAlgorithmType.Test);
		}
		/// <summary>
		/// Names come out in solver index order, since Algorithms adds rows in that order.
		/// </summary>
		public static string[] AlgorithmNames(EAlgorithmType AlgType)
		{
			DataTable dataTable = Algorithms(AlgType);
			
			String[] Reply = new String[dataTable.Rows.Count];
			
			for (int i=0; i<dataTable.Rows.Count; i++)
			{
				Reply[i] = dataTable.Rows[i][0].ToString();
			}
			
			return Reply;
		}
		public static string[] PredictorNames()
		{
			return AlgorithmNames(EAlgorithmType.Predictor);
		}
		
		public static string[] FilterNames()
		{
			return AlgorithmNames(EAlgorithmType.Filter);
		}
		
		public static string[] TestNames()
		{
			return AlgorithmNames(EAlgorithmType.Test);
		}
	}
}
