/*
 * Exposes an implicit (5,2) stiff ODE solver as a host function that also accepts a user-supplied
 * Jacobian. TryEvaluateExpression dispatches by argument count: three or four go to the external
 * evaluator through Evaluate, and five or six go to Calculate, which calls Solve per interval. A
 * single argument is a text command that returns help. Any other count returns false.
 */
using System;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace IntelODESolverLibrary
{
	[Computable("mk52lfa", 1, 3, 4, 5, 6)]
	public partial class mk52lfa : OdeBase, IComputable
	{
		public virtual TermInfo GetTermInfo(Term term, string lang) 
			=> GetTermInfo(term, lang, gsl_descriptions.get(term.ToString()));

		public virtual bool TryEvaluateExpression(Entry value, Store context, ref Entry result)
		{
			if(value.ArgsCount == 3 || value.ArgsCount == 4)
			{
				return Evaluate(value, context, ref result);
			}
			if(value.ArgsCount == 5 || value.ArgsCount == 6)
			{
				return Calculate(value, context, ref result);
			}
			if(value.ArgsCount == 1)
			{
				Term cmd = value.Items[0].ToTerm();
				if(cmd.Type != TermType.Operand)
					return false;

				// The command is normalized by trimming double quotes, removing spaces and
				// lower-casing it, so "Help " matches help.
				string str = TermsConverter.DecodeText(cmd.Text).Trim('"').Replace(" ", "").ToLower();
				string help;

				if(str == "?" || str == "help")
				{
					help = string.Join(Environment.NewLine, new string[]
					{
						$"{value.Text}(cmd)",
						$"{value.Text}(ode,y(x),xmax)",
						$"{value.Text}(ode,y(x),xmax,steps)",
						$"{value.Text}(ics,xmin,xmax,steps,D(x,y))",
						$"{value.Text}(ics,xmin,xmax,steps,D(x,y),J(x,y))"
					});

				}
				else if(str == "cmd")
					help = "?|help|cmd|info";
				else if(str == "info")
					help = "A specialized routine for solving stiff ODE systems using the implicit method" +
						Environment.NewLine +
						"based on L-stable (5,2)-method with a user-defined routine for numerical or" +
						Environment.NewLine +
						"analytical computation of the Jacobi matrix.";
				else
					return false;

				// The chosen text is returned to the worksheet as a quoted string value.
				result = Entry.Create(new TDouble($"\"{help}\"").ToTerms());
				return true;
			}
			return false;
		}

		protected override unsafe int Solve(ref double t, double tend, double[] y)
		{
			// Passes both callbacks, so the native routine gets its Jacobian through jacmat, using
			// J or finite differences as Calculate set them up.
			NativeMethods.mk52lfa(y.Length, ref t, tend, y, &rhs, &jacmat, 0, 0, DefaultRelTol, DefaultAbsTol, out int ierr);
			return ierr;
		}

		public virtual bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
		{
			// Returns true without setting result.
			return true;
		}
	}
}
