/*
 * Connects the host's worksheet functions to native stiff ODE solvers. Calculate reads the
 * arguments and resolves the system D, and J if it is given, into static fields. It then calls the
 * subclass's Solve once per grid interval. The native solver calls back into rhs and jacmat, which
 * evaluate D or J through Call against the same static store. Because these callbacks are static
 * function pointers, all per-call state lives in static fields that Calculate sets before any
 * Solve. Evaluate instead forwards a call by reflection to an evaluator type found in another
 * loaded assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace IntelODESolverLibrary
{
	public abstract partial class OdeBase
	{
		/// <summary>
		/// Cached after the first successful lookup in Evaluate. It stays null, and the lookup
		/// repeats, while no matching assembly is loaded.
		/// </summary>
		private static Type ODEBaseType = null;
		/// <summary>
		/// Per-call state that Calculate writes and the static callbacks read, since the native
		/// solver gives them no other context. jacused chooses J over finite differences; isMatrix
		/// decides whether y reaches D as a column vector or as a single number.
		/// </summary>
		protected static bool jacused;
		protected static bool isMatrix;
		/// <summary>
		/// system and jacob hold the resolved D and J; store is the context that every numeric
		/// evaluation here uses.
		/// </summary>
		protected static Entry system;
		protected static Entry jacob;
		protected static Store store;
		/// <summary>
		/// Relative and absolute tolerances that both solver classes pass to their native routine.
		/// </summary>
		protected static double DefaultAbsTol = 1e-7;
		protected static double DefaultRelTol = 1e-4;

		/// <summary>
		/// Native-callable Jacobian: dereferences the size and time and forwards them to jacobian,
		/// which writes into the solver's buffer a.
		/// </summary>
		protected unsafe static void jacmat(int* N, double* t, double* y, double* a)
		{
			jacobian(*N, *t, y, a);
		}

		/// <summary>
		/// Native-callable right side: evaluates D(t, y) against the shared store into f.
		/// </summary>
		protected unsafe static void rhs(int* N, double* t, double* y, double* f)
		{
			// D's values are copied element by element into the solver-owned buffer f, because the
			// native side reads only that pointer.
			double[] value = Call(system, *t, *N, y);
			for(int i = 0; i < *N; i++)
				f[i] = value[i];
		}

		/// <summary>
		/// Fills a column-major (a[i + j*N] = dD_i/dy_j): from J(t, y) when a Jacobian is given, else
		/// by finite differences of the system.
		/// </summary>
		protected unsafe static void jacobian(int N, double t, double* y, double* a)
		{
			if(jacused)
			{
				double[] value = Call(jacob, t, N, y);
				// i / N is the row and i % N the column of J's element. For N = 2, element i = 1
				// (row 0, column 1) lands at a[2].
				for(int i = 0; i < N * N; i++)
					a[i / N + i % N * N] = value[i];
				return;
			}
			// f0 is evaluated once and reused for every column, so a finite-difference Jacobian
			// costs N + 1 evaluations of D.
			double[] f0 = Call(system, t, N, y);
			for(int j = 0; j < N; j++)
			{
				// The step scales with |y_j| and never drops below 1e-8. For example, y_j = 500
				// gives d = 5e-6, and y_j = 0.3 gives d = 1e-8.
				double yj = y[j], d = 1e-8 * Math.Max(Math.Abs(yj), 1);
				y[j] = yj + d;
				double[] f1 = Call(system, t, N, y);
				// y is the solver's own buffer, so y_j must be restored before the next column;
				// otherwise later columns and the solver's state would see the perturbed value.
				y[j] = yj;
				for(int i = 0; i < N; i++)
					a[i + j * N] = (f1[i] - f0[i]) / d;
			}
		}

		/// <summary>
		/// Calls func(t, y), y handed over as a number, or as a column vector when isMatrix; the
		/// value's elements come back row by row.
		/// </summary>
		private unsafe static double[] Call(Entry func, double t, int N, double* y)
		{
			// y is copied into an N x 1 array so it can be wrapped as a column matrix.
			double[,] x = new double[N, 1];
			for(int i = 0; i < N; i++)
				x[i, 0] = y[i];
			// The terms are laid out in postfix order: t, then y, then a function term with two
			// arguments, so evaluating them computes func(t, y). When isMatrix is false, only y[0]
			// is passed, as for a single equation.
			TValue value = ToTNumber(Entry.Create(new TDouble(t).ToTerms()
				.Concat(isMatrix ? new TMatrix(x).ToTerms() : new TDouble(y[0]).ToTerms())
				.Append(new Term(func.Text, TermType.Function, 2)).ToArray())).obj;
			return value is TMatrix m ? m.values.Cast<double>().ToArray() : new[] { value.ToDouble() };
		}

		/// <summary>
		/// The class's own routine: integrates y from t to tend, returning its error code.
		/// </summary>
		protected abstract int Solve(ref double t, double tend, double[] y);

		/// <summary>
		/// Solves from ics at xmin to xmax in steps equal steps and returns a (steps+1)x(n+1) matrix:
		/// the x grid, then y.
		/// </summary>
		protected bool Calculate(Entry value, Store context, ref Entry result)
		{
			store = context;
			system = FuncPreprocessing(value.Items[4], context);
			// With six arguments the sixth is J. With five, jacobian falls back to finite
			// differences of D.
			jacused = value.ArgsCount == 6;
			if(jacused)
				jacob = JacPreprocessing(value.Items[5], context);
			TValue ics = ToTNumber(value.Items[0]).obj;
			// A matrix of initial conditions makes Call pass y as a column vector; a scalar gives
			// a one-equation system.
			isMatrix = ics is TMatrix;
			double[] y = isMatrix ? ((TMatrix)ics).values.Cast<double>().ToArray() : new[] { ics.ToDouble() };
			double xmin = ToDouble(value.Items[1]), xmax = ToDouble(value.Items[2]), t = xmin;
			// The cast truncates a fractional step count, so 4.7 becomes 4.
			int steps = (int)ToDouble(value.Items[3]);
			// One row per grid point, with x in the first column and y after it. For example,
			// steps = 4 on [0, 2] gives 5 rows at x = 0, 0.5, 1, 1.5, 2.
			double[,] res = new double[steps + 1, y.Length + 1];
			for(int i = 0; ; i++)
			{
				res[i, 0] = t;
				for(int j = 0; j < y.Length; j++)
					res[i, j + 1] = y[j];
				// The loop breaks only after the last row is written, so steps = 0 yields a single
				// row of initial values and Solve is never called.
				if(i == steps)
					break;
				// Each target is computed from xmin rather than by adding a step to t, so rounding
				// does not build up. Solve advances t and overwrites y in place, and the next row
				// records where it stopped.
				int ierr = Solve(ref t, xmin + (xmax - xmin) * (i + 1) / steps, y);
				// A negative code aborts the whole calculation; zero or a positive code is taken
				// as success.
				if(ierr < 0)
					throw new Exception($"{value.Text}: the solver stopped with error {ierr} at x = {t}.");
			}
			result = Entry.Create(new TMatrix(res).ToTerms());
			return true;
		}

		protected static double ToDouble(Entry value)
		{
			return Computation.NumericCalculation(value, store).obj.ToDouble();
		}
		protected static TNumber ToTNumber(Entry value)
		{
			return Computation.NumericCalculation(value, store);
		}

		protected Entry FuncPreprocessing(Entry sysfunc, Store context)
		{
			// An inline definition passed as the argument is first evaluated into context, and its
			// first item is then used in its place.
			if(sysfunc.Type == TermType.Operator && sysfunc.Text.Equals(":"))
			{
				var tmpEqu = sysfunc.Items[0];
				Computation.Preprocessing(sysfunc, context);
				sysfunc = tmpEqu;
			}
			// A bare name is replaced by the first function definition in context that has that
			// name.
			if(sysfunc.Type == TermType.Operand)
			{
				Definition func = null;
				foreach(var d in context)
				{
					if(d.IsFunction && d.Name.Equals(sysfunc.Text))
					{
						func = d;
						break;
					}
				}
				if(func == null)
					throw new Exception(sysfunc.ToString() + " not defined.");
				else
					sysfunc = func.ToEntry();
			}

			// Call always supplies two arguments, t and y, so a function with fewer arguments
			// could not take them.
			if(sysfunc.ArgsCount < 2)
				throw new Exception(sysfunc.ToString() + " - required form is D(t,x[,...]).");
			return sysfunc;
		}
		/// <summary>
		/// Resolves J exactly as FuncPreprocessing resolves D; only the error text differs.
		/// </summary>
		protected Entry JacPreprocessing(Entry jacfunc, Store context)
		{
			if(jacfunc.Type == TermType.Operator && jacfunc.Text.Equals(":"))
			{
				var tmpEqu = jacfunc.Items[0];
				Computation.Preprocessing(jacfunc, context);
				jacfunc = tmpEqu;
			}
			if(jacfunc.Type == TermType.Operand)
			{
				Definition func = null;
				foreach(var d in context)
				{
					if(d.IsFunction && d.Name.Equals(jacfunc.Text))
					{
						func = d;
						break;
					}
				}
				if(func == null)
					throw new Exception(jacfunc.ToString() + " not defined.");
				else
					jacfunc = func.ToEntry();
			}

			if(jacfunc.ArgsCount < 2)
				throw new Exception(jacfunc.ToString() + " - required form is J(t,x[,...]).");
			return jacfunc;
		}

		protected static TermInfo GetTermInfo(Term term, string lang, string info)
		{
			List<ArgumentInfo> argInfos = new List<ArgumentInfo>();
			// Builds the argument description that the host shows for each supported argument
			// count. Any other count, including one, is described as a single text command.
			switch(term.ArgsCount)
			{
				default:
					info = "(cmd) " + info;
					argInfos.Add(new ArgumentInfo(ArgumentSections.String, true));
					break;
				case 3:
					info = "(ode,y(x),xmax) " + info;
					argInfos.AddRange(new ArgumentInfo[]
					{
						new ArgumentInfo(ArgumentSections.RealOnly, true),
						new ArgumentInfo(ArgumentSections.RealOnly, true),
						new ArgumentInfo(ArgumentSections.CommonNumber)
					});
					break;
				case 4:
					info = "(ode,y(x),xmax,steps) " + info;
					argInfos.AddRange(new ArgumentInfo[]
					{
						new ArgumentInfo(ArgumentSections.RealOnly, true),
						new ArgumentInfo(ArgumentSections.RealOnly, true),
						new ArgumentInfo(ArgumentSections.CommonNumber),
						new ArgumentInfo(ArgumentSections.CommonNumber)
					});
					break;
				case 5:
					info = "(ics,xmin,xmax,steps,D(x,y)) " + info;
					argInfos.AddRange(new ArgumentInfo[]
					{
						new ArgumentInfo(ArgumentSections.Matrix),
						new ArgumentInfo(ArgumentSections.CommonNumber),
						new ArgumentInfo(ArgumentSections.CommonNumber),
						new ArgumentInfo(ArgumentSections.CommonNumber),
						new ArgumentInfo(ArgumentSections.RealOnly, true)
					});
					break;
				case 6:
					info = "(ics,xmin,xmax,steps,D(x,y),J(x,y)) " + info;
					argInfos.AddRange(new ArgumentInfo[]
					{
						new ArgumentInfo(ArgumentSections.Matrix),
						new ArgumentInfo(ArgumentSections.CommonNumber),
						new ArgumentInfo(ArgumentSections.CommonNumber),
						new ArgumentInfo(ArgumentSections.CommonNumber),
						new ArgumentInfo(ArgumentSections.RealOnly, true),
						new ArgumentInfo(ArgumentSections.RealOnly, true)
					});
					break;
			}
			return new TermInfo(
				term.Text, term.Type, info, FunctionSections.NoOther, true, argInfos.ToArray());
		}

		protected static bool Evaluate(Entry value, Store context, ref Entry result)
		{
			// The evaluator type is found by scanning the loaded assemblies for one that carries a
			// specific GuidAttribute value, then taking a named type from that assembly.
			if(ODEBaseType == null)
			{
				foreach(Assembly assem in AppDomain.CurrentDomain.GetAssemblies())
				{
					GuidAttribute guidAttribute = assem.GetCustomAttributes(false).
						OfType<GuidAttribute>().FirstOrDefault();

					if(guidAttribute != null && guidAttribute.Value == "ddc09821-49f1-4c21-a829-6499de0a8f06")
					{
						ODEBaseType = assem.GetType("MathcadToolbox.Functions.ODEBase");
						break;
					}
				}
			}
			// Returning false when no such assembly is loaded leaves the expression unevaluated by
			// this handler.
			if(ODEBaseType == null)
				return false;

			bool success = false;
			var args = new object[] { value, context, result };
			try
			{
				// InvokeMember writes the ref result back into args, so args[2] then holds the
				// callee's result.
				success = (bool)ODEBaseType.InvokeMember("Evaluate",
					  BindingFlags.InvokeMethod |
					  BindingFlags.Public | BindingFlags.Static,
					  null, null, args);
				result = (Entry)args[2];
			}
			catch(Exception ex)
			{
				// Reflection wraps exceptions thrown by the callee, so the inner message is
				// surfaced when there is one.
				throw new Exception(ex.InnerException == null ? ex.Message : ex.InnerException.Message);
			}
			return success;
		}
	}
}
