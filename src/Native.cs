/*
 * Declares the entry points of the native EESlvMgr.dll library that the Solver wrappers call. They
 * cover loading and releasing solvers by name or path, enumerating them, running or updating a
 * forecast, and producing a report or settings form. They also query each solver's buffer sizes
 * and its input and output limits. Every function returns an int, and no state is kept here.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;

namespace CynoNo.Forecast.Engine
{
	public class Native
	{

		[DllImport("EESlvMgr.dll")]
		public static extern int EEOpenSolver(String name);

		[DllImport("EESlvMgr.dll")]
		public static extern int EECloseSolver(String name);

		[DllImport("EESlvMgr.dll")]
		public static extern int EEOpenSolverPath(String path);

		[DllImport("EESlvMgr.dll")]
		public static extern int EECloseSolverPath(String path);

		[DllImport("EESlvMgr.dll")]
		public static extern int EENumSolvers();

		[DllImport("EESlvMgr.dll")]
		public static extern int EEMaxSolverName();

		/// <summary>
		/// Writes the name of the solver at a zero-based index into name, with max as its capacity;
		/// Solver.Name sizes that capacity from EEMaxSolverName.
		/// </summary>
		[DllImport("EESlvMgr.dll")]
		public static extern int EEGetSolverName(int index, 
			[Out] StringBuilder name, int max);


		// EESlvMgr.Solver interface functions

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverCalculateForecasts(String  strSolverName, 
			int iNumInputs, int iInputLen, [In, Out] double[] pInputMatrix, 
			int iNumOutputs, int iForecastLen, [In, Out] double[] pOutputMatrix, 
			[In, Out] double[] pVarianceMatrix, [In, Out] double[] pDateTime, 
			[In, Out] StringBuilder pSeriesNames, int iBufLen, 
			[In, Out] Byte[] pModelBuffer, int iParamLen, 
			[In, Out] StringBuilder pModelParam);

		/// <summary>
		/// Takes the same arguments as the calculate call. The double arrays and StringBuilders are
		/// marshaled both ways, so whatever the library writes into the output, variance and date
		/// arrays, the model buffer and the parameter text reaches the caller. Each matrix holds
		/// its series one after another.
		/// </summary>
		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverUpdateForecasts(String  strSolverName, 
			int iNumInputs, int iInputLen, [In, Out] double[] pInputMatrix, 
			int iNumOutputs, int iForecastLen, [In, Out] double[] pOutputMatrix, 
			[In, Out] double[] pVarianceMatrix, [In, Out] double[] pDateTime, 
			[In, Out] StringBuilder pSeriesNames, int iBufLen, 
			[In, Out] Byte[] pModelBuffer, int iParamLen, 
			[In, Out] StringBuilder pModelParam);
		
		
		/// <summary>
		/// Here pModelParameters is raw bytes, not text; Solver.ModelReport builds it from the
		/// parameter string with a trailing zero.
		/// </summary>
		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverModelReport(String  strSolverName, 
			int iReportLen, [In, Out] StringBuilder pReportBuffer, 
			int iBufLen, [In, Out] Byte[] pModelBuffer, int iParamLen, 
			[In, Out] Byte[] pModelParameters, int iPathLen, 
			String  pResPath);


		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverSettingsForm(String  strSolverName, 
			int iFormLen, [In, Out] StringBuilder pFormBuffer, 
			int iBufLen, [In, Out] Byte[] pModelBuffer, int iParamLen, 
			[In, Out] Byte[] pModelParameters, int iPathLen, 
			String  pResPath, String  pServerName);


		/// <summary>
		/// The size queries take a problem shape; Solver uses their answers to allocate the model,
		/// parameter and report buffers before calling the functions above.
		/// </summary>
		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxBufferLen(String  strSolverName, 
			int iNumInputs, int iInputLen, int iNumOutputs, 
			int iForecastLen);
		
		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxParamLen(String  strSolverName, 
			int iNumInputs, int iInputLen, int iNumOutputs, 
			int iForecastLen);
		
		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxReportLen(String  strSolverName, 
			int iNumInputs, int iInputLen, int iNumOutputs, int iForecastLen);
		
		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxSettingsLen(String  strSolverName, 
			int iNumInputs, int iInputLen, int iNumOutputs, 
			int iForecastLen);

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMinInputLen(String strSolverName);

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxInputLen(String strSolverName);

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMinForecastLen(String strSolverName);

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxForecastLen(String strSolverName);
		
		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMinNumInputs(String strSolverName);

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxNumInputs(String strSolverName);

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMinNumOutputs(String strSolverName);

		[DllImport("EESlvMgr.dll")]
		public static extern int EESolverMaxNumOutputs(String strSolverName);
		
	}
}
