// Stand-in for the native stiff solver routines mk52lfa and mk52lfn, which can't be had. Each routine
// integrates y from t to tend with SUNDIALS CVODE from Debian's libsundials-dev (BDF, dense linear
// solver): mk52lfa with the caller's Jacobian routine, mk52lfn with CVODE's own difference quotients.
// A zero initial or minimal step leaves the choice to CVODE; ierr is CVODE's return code.
using System;
using System.Runtime.InteropServices;

namespace IntelODESolverLibrary
{
	internal static unsafe class NativeMethods
	{
		private const string Lib = "sundials_cvode";
		[DllImport(Lib)] private static extern int SUNContext_Create(IntPtr comm, out IntPtr ctx);
		[DllImport(Lib)] private static extern int SUNContext_Free(ref IntPtr ctx);
		[DllImport(Lib)] private static extern IntPtr N_VMake_Serial(long length, double* data, IntPtr ctx);
		[DllImport(Lib)] private static extern double* N_VGetArrayPointer(IntPtr v);
		[DllImport(Lib)] private static extern long N_VGetLength(IntPtr v);
		[DllImport(Lib)] private static extern void N_VDestroy(IntPtr v);
		[DllImport(Lib)] private static extern IntPtr SUNDenseMatrix(long rows, long cols, IntPtr ctx);
		[DllImport(Lib)] private static extern double* SUNDenseMatrix_Data(IntPtr a);
		[DllImport(Lib)] private static extern void SUNMatDestroy(IntPtr a);
		[DllImport(Lib)] private static extern IntPtr SUNLinSol_Dense(IntPtr y, IntPtr a, IntPtr ctx);
		[DllImport(Lib)] private static extern int SUNLinSolFree(IntPtr ls);
		[DllImport(Lib)] private static extern IntPtr CVodeCreate(int lmm, IntPtr ctx);
		[DllImport(Lib)] private static extern int CVodeInit(IntPtr mem, delegate* unmanaged<double, IntPtr, IntPtr, IntPtr, int> f, double t0, IntPtr y0);
		[DllImport(Lib)] private static extern int CVodeSStolerances(IntPtr mem, double rtol, double atol);
		[DllImport(Lib)] private static extern int CVodeSetLinearSolver(IntPtr mem, IntPtr ls, IntPtr a);
		[DllImport(Lib)] private static extern int CVodeSetJacFn(IntPtr mem, delegate* unmanaged<double, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, IntPtr, int> jac);
		[DllImport(Lib)] private static extern int CVodeSetInitStep(IntPtr mem, double h);
		[DllImport(Lib)] private static extern int CVodeSetMinStep(IntPtr mem, double hmin);
		[DllImport(Lib)] private static extern int CVode(IntPtr mem, double tout, IntPtr y, out double tret, int task);
		[DllImport(Lib)] private static extern void CVodeFree(ref IntPtr mem);

		private static delegate*<int*, double*, double*, double*, void> fcn, jac;
		/// <summary>
		/// Thrown by a callback; kept from crossing CVODE's frames and thrown again once CVode returns.
		/// </summary>
		private static Exception error;

		public static void mk52lfa(int n, ref double t, double tend, double[] y, delegate*<int*, double*, double*, double*, void> rhs,
			delegate*<int*, double*, double*, double*, void> jacmat, double h, double hmin, double rtol, double atol, out int ierr)
			=> Solve(n, ref t, tend, y, rhs, jacmat, h, hmin, rtol, atol, out ierr);

		public static void mk52lfn(int n, ref double t, double tend, double[] y, delegate*<int*, double*, double*, double*, void> rhs,
			double h, double hmin, double rtol, double atol, out int ierr)
			=> Solve(n, ref t, tend, y, rhs, null, h, hmin, rtol, atol, out ierr);

		private static void Solve(int n, ref double t, double tend, double[] y, delegate*<int*, double*, double*, double*, void> rhs,
			delegate*<int*, double*, double*, double*, void> jacmat, double h, double hmin, double rtol, double atol, out int ierr)
		{
			fcn = rhs;
			jac = jacmat;
			error = null;
			SUNContext_Create(IntPtr.Zero, out IntPtr ctx);
			fixed(double* p = y)
			{
				IntPtr v = N_VMake_Serial(n, p, ctx), a = SUNDenseMatrix(n, n, ctx), ls = SUNLinSol_Dense(v, a, ctx);
				IntPtr mem = CVodeCreate(2, ctx);
				CVodeInit(mem, &F, t, v);
				CVodeSStolerances(mem, rtol, atol);
				CVodeSetLinearSolver(mem, ls, a);
				if(jacmat != null)
					CVodeSetJacFn(mem, &J);
				CVodeSetInitStep(mem, h);
				CVodeSetMinStep(mem, hmin);
				ierr = CVode(mem, tend, v, out t, 1);
				CVodeFree(ref mem);
				SUNLinSolFree(ls);
				SUNMatDestroy(a);
				N_VDestroy(v);
			}
			SUNContext_Free(ref ctx);
			if(error != null)
				throw error;
		}

		private static int Call(delegate*<int*, double*, double*, double*, void> f, double t, IntPtr y, double* result)
		{
			try
			{
				int n = (int)N_VGetLength(y);
				f(&n, &t, N_VGetArrayPointer(y), result);
				return 0;
			}
			catch(Exception ex)
			{
				error = ex;
				return -1;
			}
		}

		[UnmanagedCallersOnly]
		private static int F(double t, IntPtr y, IntPtr ydot, IntPtr data) => Call(fcn, t, y, N_VGetArrayPointer(ydot));

		[UnmanagedCallersOnly]
		private static int J(double t, IntPtr y, IntPtr fy, IntPtr a, IntPtr data, IntPtr tmp1, IntPtr tmp2, IntPtr tmp3)
			=> Call(jac, t, y, SUNDenseMatrix_Data(a));
	}
}
