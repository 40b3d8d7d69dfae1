using System;
using System.Data;
using CynoNo.Util;
using CynoNo.Util.Data;

using CynoNo.Forecast.Engine;


namespace CynoNo.Forecast.Engine
{
	/// <summary>
	/// Filter runs a series through each algorithm into one Double column per algorithm name, one
	/// row per series row; an algorithm whose call fails leaves its column empty.
	/// </summary>
	public class Matrix
	{
		public Matrix()
		{
		}
		
		public DataTable Filter(String[] Algs, DataTable Series)
		{
			DataTable Reply = new DataTable("Analysis");
			
			try
			{
				Reply.BeginInit();
				
				for (int i=0; i<Algs.Length; i++)
				{
					Table.AddColumn(Reply, Algs[i],   typeof(Double));
				}
				
				Reply.EndInit();
				
				int iNumRows=Series.Rows.Count;
				for (int r=0; r<iNumRows; r++)
					Reply.Rows.Add(Reply.NewRow());

				for (int i=0; i<Algs.Length; i++)
				{
					DataTable Output = null, Variance = null;
					String sBuffer = "", sParam = "";
					if (Solver.CalculateForecasts(Algs[i], 0, Series, 
						ref Output, ref Variance, ref sBuffer, ref sParam))
					{
						for (int r=0; r<iNumRows; r++)
							Reply.Rows[r][i] = Output.Rows[r][1];
					}
				}
			}
			catch
			{
			}
			

			return Reply;
		}
	}
}
