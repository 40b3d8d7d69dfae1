using System;
using System.Data;
using CynoNo.Util;
using CynoNo.Util.Data;

using CynoNo.Forecast.Engine;


namespace CynoNo.Forecast.Engine
{
	/// <summary>
	/// Filter only builds one Double column per algorithm name and returns the table with no rows.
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
				
				// The row count is read but never used, so Series contributes nothing to the
				// result.
				int iNumRows=Series.Rows.Count;
			}
			catch
			{
			}
			

			return Reply;
		}
	}
}
