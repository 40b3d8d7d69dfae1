/*
 * Converts between the program's DataTables and strings and the flat arrays and buffers of the
 * native solver library; most members pass straight through. Calculate is the shared path for
 * first and incremental forecasts. It flattens an input table whose column 0 holds dates into
 * column-major arrays, sizes the model and parameter buffers from the solver's own limits and
 * calls the library. It then writes dates, outputs and variances back into the caller's tables.
 * Model state travels between calls as a Base64 string and parameters as text, both returned
 * through ref arguments.
 */
using System;
using System.Data;
using System.Text;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using CynoNo.Util;
using CynoNo.Util.Data;

namespace CynoNo.Forecast.Engine
{
	public class Solver
	{
		public Solver()
		{
		}


		// EESolverMgr.Solver interface procedures

		public static int Open(String name)
		{
			return Native.EEOpenSolver(name);
		}
		
		public static int Close(String name)
		{
			return Native.EECloseSolver(name);
		}
		
		public static int OpenPath(String path)
		{
			return Native.EEOpenSolverPath(path);
		}
		
		public static int ClosePath(String path)
		{
			return Native.EECloseSolverPath(path);
		}

		public static int NumSolvers()
		{
			return Native.EENumSolvers();
		}

		public static int MaxName()
		{
			return Native.EEMaxSolverName();
		}

		/// <summary>
		/// Returns null rather than a name whenever the library's return code is not 1.
		/// </summary>
		public static String  Name(int index)
		{
			int len = Native.EEMaxSolverName();
			
			StringBuilder builder = new StringBuilder(len);
			
			int iCode=Native.EEGetSolverName(index, builder, len);
			
			if (iCode == 1)
			{
				return builder.ToString();
			}
			
			return null;
		}

		/// <summary>
		/// sBuffer and sParam may be null or empty, which leaves the model buffer zero-filled and
		/// the parameter text empty; UpdateForecasts differs only in the native entry point it
		/// reaches.
		/// </summary>
		public static bool CalculateForecasts(String   sSolverName, int iForecastLen,
			DataTable Input, 
			ref DataTable Output, 
            ref DataTable Variance,
			ref String	  sBuffer, ref String sParam)
		{
			return Calculate(false, sSolverName, iForecastLen,  
				Input, ref Output, ref Variance, ref sBuffer, ref sParam);
		}
		public static bool UpdateForecasts(String   sSolverName, int iForecastLen,
			DataTable Input, 
			ref DataTable Output, 
            ref DataTable Variance,
			ref String	  sBuffer, ref String sParam)
		{
			return Calculate(true, sSolverName, iForecastLen,  
				Input, ref Output, ref Variance, ref sBuffer, ref sParam);
		}



		public static String ModelReport(String   sSolverName, 
			String	  sBuffer, String sParam, String sResPath)
		{
			
			// Convert Buffer from String to byte[]
			byte[] pModelBuffer = Convert.FromBase64String(sBuffer);
			
			// Convert Params from String to byte[]
			char[] cParam       = sParam.ToCharArray();
			// The parameter text is sent as bytes plus a trailing zero, hence the extra slot and
			// the length sParam.Length+1 below; Convert.ToByte throws OverflowException for any
			// character above 255.
			byte[] pParams       = new byte[cParam.Length + 1];
			int z;
			for(z=0; z < cParam.Length; z++)
				pParams[z] = Convert.ToByte(cParam[z]);
			pParams[cParam.Length]=0;
			
			// The report buffer is sized for the largest problem the solver accepts; Math.Abs
			// turns a negative maximum forecast length such as -12 into 12.
			int iBufLen = Solver.MaxReportLen(sSolverName, 
				Solver.MaxNumInputs(sSolverName),
				Solver.MaxInputLen(sSolverName),
				Solver.MaxNumOutputs(sSolverName),
				Math.Abs(Solver.MaxForecastLen(sSolverName))
				);
				
			if (iBufLen <= 0)
				return "";

			StringBuilder pReportBuffer   = new StringBuilder(iBufLen+1);

			int iCode=
				Native.EESolverModelReport(sSolverName, iBufLen, 
				pReportBuffer, pModelBuffer.Length, pModelBuffer,  
				sParam.Length+1, pParams, 
				sResPath.Length, sResPath);

			return pReportBuffer.ToString();

		}

		public static String SettingsForm(String   sSolverName, 
			String	  sForm, String  sBuffer, String sParam, 
			String	  sResPath, String sServer)
		{
			
			// Convert Buffer from String to byte[]
			byte[] pModelBuffer = Convert.FromBase64String(sBuffer);
			
			// Convert Params from String to byte[]
			char[] cParam       = sParam.ToCharArray();
			// These bytes get no trailing zero, and the cast keeps only the low eight bits of each
			// character, so U+0141 becomes 0x41.
			byte[] pParams       = new byte[cParam.Length];
			for (int z=0; z < cParam.Length; z++)
				pParams[z] = (byte) cParam[z];

			
			int iBufLen = Solver.MaxReportLen(sSolverName, 
				Solver.MaxNumInputs(sSolverName),
				Solver.MaxInputLen(sSolverName),
				Solver.MaxNumOutputs(sSolverName),
				Solver.MaxForecastLen(sSolverName)
				);

			// The buffer starts out holding sForm, and its contents after the call are what is
			// returned.
			StringBuilder pFormBuffer   = new StringBuilder(sForm, iBufLen+1);

			int iCode= Native.EESolverSettingsForm(sSolverName, iBufLen, 
                pFormBuffer, pModelBuffer.Length, pModelBuffer,  
                sParam.Length, pParams, 
				sResPath.Length, sResPath, sServer);

			return pFormBuffer.ToString();

		}

		
		public static int MaxBufferLen(String  strSolverName, int iNumInputs,
			int iInputLen, int iNumOutputs, int iForecastLen)
		{
			return Native.EESolverMaxBufferLen(strSolverName, iNumInputs, 
				iInputLen, iNumOutputs, iForecastLen);
		}
		
		public static int MaxParamLen(String  strSolverName, int iNumInputs,
			int iInputLen, int iNumOutputs, int iForecastLen)
		{
			return Native.EESolverMaxParamLen(strSolverName, iNumInputs, 
				iInputLen, iNumOutputs, iForecastLen);
		}
		
		public static int MaxReportLen(String  strSolverName, int iNumInputs,
			int iInputLen, int iNumOutputs, int iForecastLen)
		{
			return Native.EESolverMaxReportLen(strSolverName, iNumInputs, 
				iInputLen, iNumOutputs, iForecastLen);
		}
		
		public static int MaxSettingsLen(String  strSolverName, int iNumInputs,
			int iInputLen, int iNumOutputs, int iForecastLen)
		{
			return Native.EESolverMaxSettingsLen(strSolverName, iNumInputs, 
				iInputLen, iNumOutputs, iForecastLen);
		}

		
		public static int MinInputLen(String strSolverName)
		{
			return Native.EESolverMinInputLen(strSolverName);
		}

		public static int MaxInputLen(String strSolverName)
		{
			return Native.EESolverMaxInputLen(strSolverName);
		}

		public static int MinForecastLen(String strSolverName)
		{
			return Native.EESolverMinForecastLen(strSolverName);
		}

		/// <summary>
		/// Its sign is also a category: Calculate treats a negative value as a backcasting solver,
		/// and Solvers sorts predictors, filters and tests by it.
		/// </summary>
		public static int MaxForecastLen(String strSolverName)
		{
			return Native.EESolverMaxForecastLen(strSolverName);
		}

		
		public static int MinNumInputs(String strSolverName)
		{
			return Native.EESolverMinNumInputs(strSolverName);
		}

		public static int MaxNumInputs(String strSolverName)
		{
			return Native.EESolverMaxNumInputs(strSolverName);
		}

		public static int MinNumOutputs(String strSolverName)
		{
			return Native.EESolverMinNumOutputs(strSolverName);
		}

		public static int MaxNumOutputs(String strSolverName)
		{
			return Native.EESolverMaxNumOutputs(strSolverName);
		}

		/// <summary>
		/// Returns true only when the native call returns 1 and write-back finishes; exceptions are
		/// logged and give false. On success Output and Variance are created if null and otherwise
		/// changed in place, and sBuffer and sParam are replaced.
		/// </summary>
		protected static bool Calculate(bool bUpdate, String   sSolverName, int iForecastLen,
			DataTable Input, 
			ref DataTable Output,  
            ref DataTable Variance,
			ref String	  sBuffer, ref String sParam)
		{
			int iReply=0;                                // EE API success flag

			// Only a backcasting solver receives earlier Output and Variance values as starting
			// points.
			bool bBackcast = false;
		    if(Solver.MaxForecastLen(sSolverName) < 0)
			   bBackcast = true;

			                                             // the input and outputs
			int iInputLen  = Input.Rows.Count;           // note we must calculate
			// Column 0 is the date: a table of a date and two series over 10 rows gives iNumInputs
			// 2, and iForecastLen 5 then makes the output length 15.
			int iOutputLen = iInputLen + iForecastLen;   // and set these values
			int iNumInputs = Input.Columns.Count - 1;    // otherwise set them from
			int iNumOutputs= 1;                          // their inputs
			
			int iBufLen    = iNumInputs * iInputLen;     // buffer and internal counts
			int iOutLen    = iNumOutputs * iOutputLen;
			
			
	
			// This also rejects a negative iForecastLen that cancels the input length, for example
			// 10 rows with -10.
			if (iBufLen <= 0 || iOutLen <=0)
			{
				return false;			// can we do anything without a 
			}                           // decent set-up ?

			// The OLE dates are sized to the output length so the forecast dates fit after the
			// input.
			double[] pDateTime        = new double[ iOutLen];
			// Series j fills indices from j*iInputLen onward, so with 10 rows, row 3 of the second
			// series lands at 3+1*10 = 13.
			double[] pInputSeries     = new double[iBufLen];
			double[] pOutputMatrix    = new double[iOutLen];
			double[] pVarianceMatrix  = new double[iOutLen];

			try
			{
				DateTime OleDateTime=new DateTime();
				for (int i=0; i<iInputLen; i++)
				{
					// Column 0 must hold DateTime values; DBNull or any other type throws
					// InvalidCastException, which ends in a false return.
					OleDateTime = (DateTime)Input.Rows[i][0];
					pDateTime[i] = OleDateTime.ToOADate();

					for (int j=0; j<iNumInputs; j++)
						pInputSeries[i+j*iInputLen] = 
							Convert.ToDouble(Input.Rows[i][j+1]);
				}
				for (int i=iInputLen; i<iOutLen; i++)
				{
					pDateTime[i] = Double.PositiveInfinity;
				}

				// Names of columns 1 onward are sent newline-separated, with no separator before
				// the first; the date column's name is left out.
				StringBuilder pColNames   = new StringBuilder();
				pColNames.EnsureCapacity(256 * Input.Columns.Count);
				for (int i=1; i<Input.Columns.Count; i++)
				{
					if (pColNames.Length > 0)
					{
						pColNames.Append("\n");
					}
					pColNames.Append(Input.Columns[i].ColumnName);
				}
				
                int ix;
				// Seeding takes up to iInputLen values from column 1 of a previous Output, then
				// fills the rest with infinity. A previous 8-row Output with 10 inputs and 5
				// forecast slots fills indices 0 to 7 and leaves 8 to 14 at infinity. Variance
				// below follows the same rule.
				if(bBackcast && Output != null && Output.Columns.Count > 1)
				{
					int iOutputRows = Output.Rows.Count;
					int iSeedRows = Math.Min(iInputLen, iOutputRows);
					for (ix=0; ix<iSeedRows; ix++)
					{
						pOutputMatrix[ix] = 
							Convert.ToDouble(Output.Rows[ix][1]);
					}
					for (int k=iSeedRows; k<iOutLen; k++)
						pOutputMatrix[k] = Double.PositiveInfinity;
				}
				else			// no meaning in a forecast, only backcast can
				{				// take outputs from previous call
					for (ix=0; ix<iOutLen; ix++)
						pOutputMatrix[ix] = Double.PositiveInfinity;
				}	
				
				
				if(bBackcast && Variance != null && Variance.Columns.Count > 1)
				{
					int iVarianceRows = Variance.Rows.Count;
					int iSeedRows = Math.Min(iInputLen, iVarianceRows);
					for (ix=0; ix<iSeedRows; ix++)
					{
						pVarianceMatrix[ix] = 
							Convert.ToDouble(Variance.Rows[ix][1]);
					}
					for (int k=iSeedRows; k<iOutLen; k++)
						pVarianceMatrix[k] = Double.PositiveInfinity;
				}
				else			// no meaning in a forecast, only backcast can
				{				// take outputs from previous call
					for (ix=0; ix<iOutLen; ix++)
						pVarianceMatrix[ix] = Double.PositiveInfinity;
				}	
				
				// The parameter buffer has 1000 characters beyond the solver's stated maximum,
				// with any existing text placed at its start.
				int iParamLen = 1000+Solver.MaxParamLen(sSolverName, iNumInputs,
																iInputLen, iNumOutputs, iForecastLen);
				StringBuilder pModelParam   = new StringBuilder(iParamLen + 1);

				if (sParam != null && sParam.Length > 0)
				{
					pModelParam.Insert(0, sParam);
				}

				// Decoded state longer than this array makes CopyTo throw ArgumentException, and
				// the call returns false; shorter state leaves the tail zero.
				int iModelBufLen = Solver.MaxBufferLen(sSolverName, iNumInputs,
                                       iInputLen, iNumOutputs, iForecastLen);
				byte[] pModelBuffer         = new byte[iModelBufLen + 1];

				if (sBuffer != null && sBuffer.Length > 0)
				{
					// Convert from  String to Byte[]
					Byte[] temp = Convert.FromBase64String(sBuffer);
					temp.CopyTo(pModelBuffer, 0);
				}

				if (!bUpdate)
				{
					iReply = 
						Native.EESolverCalculateForecasts(sSolverName, iNumInputs, 
						iInputLen, pInputSeries, iNumOutputs, iForecastLen, 
						pOutputMatrix, pVarianceMatrix, pDateTime, pColNames,
						iModelBufLen, pModelBuffer, iParamLen, pModelParam);
				}
				else
				{
					iReply = 
						Native.EESolverUpdateForecasts(sSolverName, iNumInputs, 
						iInputLen, pInputSeries, iNumOutputs, iForecastLen, 
						pOutputMatrix, pVarianceMatrix, pDateTime, pColNames,
						iModelBufLen, pModelBuffer, iParamLen, pModelParam);
				}
				// On any other return code, Output, Variance, sBuffer and sParam stay untouched.
				if (iReply == 1)
				{
					if (Output == null)
						Output = new DataTable();
					Output.BeginInit();
					
					// Only missing columns are added: an empty table gets Date and Output1, while
					// one with two or more columns keeps its own.
					int icc=Output.Columns.Count;	// add any needed columns 
													// to the table
					for (int i=icc; i<iNumOutputs+1; i++)
					{
						if (i == 0)
							Table.AddColumn(Output, "Date",   typeof(DateTime));
						else
							Table.AddColumn(Output, "Output"+i, typeof(double));
					}

					icc=Output.Columns.Count;
					Output.EndInit();
					Output.BeginLoadData();
					
					// Existing rows are overwritten and the rest appended: a 12-row table
					// receiving 15 results updates rows 0 to 11 and gains 3 more, while rows past
					// iOutLen keep their old values.
					int irc=Output.Rows.Count;		// add any needed rows to
													// the table

					for (int i=0; i<Math.Min(irc, iOutLen); i++)
					{
						Output.Rows[i][0] = Date.FromOLE(pDateTime[i]);
										
						for (int j=0; j<iNumOutputs; j++)
						{
							Output.Rows[i][j+1] = 
								pOutputMatrix[i+j*iOutputLen];
						}
					}
					for (int i=irc; i<iOutLen; i++)
					{
						object[] row = 
							new object[icc];
				
						row[0] = Date.FromOLE(pDateTime[i]);
						for (int j=0; j<iNumOutputs; j++)
						{
							row[j+1] = 
								pOutputMatrix[i+j*iOutputLen];
						}
					
						Output.Rows.Add(row);
					}
				
					Output.EndLoadData();

					// Do the same thing for Variance
					if (Variance == null)
						Variance = new DataTable();
					Variance.BeginInit();

					icc = Variance.Columns.Count;
				
					for (int i=icc; i<iNumOutputs+1; i++)
					{
						if (i == 0)
							Table.AddColumn(Variance, "Date",   typeof(DateTime));
						else
							Table.AddColumn(Variance, "Variance"+i, typeof(double));
					}

					icc=Variance.Columns.Count;
					Variance.EndInit();
					Variance.BeginLoadData();
					
					irc=Variance.Rows.Count;

					for (int i=0; i<Math.Min(irc, iOutLen); i++)
					{
						Variance.Rows[i][0] = Date.FromOLE(pDateTime[i]);
										
						for (int j=0; j<iNumOutputs; j++)
						{
							Variance.Rows[i][j+1] = 
								pVarianceMatrix[i+j*iOutputLen];
						}
					}

					for (int i=irc; i<iOutLen; i++)
					{
						object[] row = 
							new object[icc];
				
						row[0] = Date.FromOLE(pDateTime[i]);
						for (int j=0; j<iNumOutputs; j++)
						{
							row[j+1] = 
								pVarianceMatrix[i+j*iOutputLen];
						}
					
						Variance.Rows.Add(row);
					}
				
					Variance.EndLoadData();

					// save new buffer as a base64 string and the params
					sBuffer = Convert.ToBase64String(pModelBuffer);
					// sBuffer, just above, encodes the whole model array including its spare byte,
					// so it fits a later call's buffer only while MaxBufferLen returns at least
					// the same size for that call's shape.
					sParam  = pModelParam.ToString();
				}
				pColNames = null;
				pModelParam = null;
			}
			catch (Exception e)
			{
				// Invalid Base64 in sBuffer lands here too; if the failure comes during
				// write-back, the ref tables may already be partly changed.
				CynoNo.Util.Debug.Log(e);
				iReply = 0;
			}

			pInputSeries = null;
            pOutputMatrix = null;
			pVarianceMatrix = null;
			pDateTime = null;

			if (iReply == 1)
				return true;
			else
				return false;
		}
		
		protected static bool Calculate(
			String   sSolverName, 
			int		 iForecastLen,
			String[] Names, 
			double[][] Input, 
			ref double[] Output)
		{
			Solver.MaxForecastLen(sSolverName);
			if (Input.Rank != 2)
			{
				return false;
			}

			int iInputLen  = Input.GetLength(1);
			int iOutputLen = iInputLen + iForecastLen;
			int iSeriesLen = Input.GetLength(0);
			int iNumOutputs= 1;
			
			int iBufLen    = iInputLen * iSeriesLen;     // buffer and internal counts
			int iOutLen    = iNumOutputs * iOutputLen;
			
			
	
			if (iBufLen <= 0 || iOutLen <=0)
			{
				return false;			// can we do anything without a 
			}                           // decent set-up ?
			return true;
		}

		
	}
}
