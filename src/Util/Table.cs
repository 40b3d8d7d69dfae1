using System;
using System.Data;

namespace CynoNo.Util.Data
{
	/// <summary>
	/// DataTable helpers shared by the engine's table builders.
	/// </summary>
	public class Table
	{
		public static DataColumn AddColumn(DataTable table, String name, Type type)
		{
			return table.Columns.Add(name, type);
		}
	}
}
