/*
 * Exposes the (5,2) stiff ODE solver that takes no Jacobian callback as a host function. Arguments
 * are dispatched by count as in mk52lfa, except that six arguments are not accepted. J can
 * therefore never be supplied, and Calculate always leaves jacused false for these calls.
 */
using System;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace IntelODESolverLibrary
{
	[Computable("mk52lfn", 1, 3, 4, 5)]
	public partial class mk52lfn : OdeBase, IComputable
	{
		public virtual TermInfo GetTermInfo(Term term, string lang) 
			=> GetTermInfo(term, lang, gsl_descriptions.get(term.ToString()));

		public virtual bool TryEvaluateExpression(Entry value, Store context, ref Entry result)
		{
			if(value.ArgsCount == 3 || value.ArgsCount == 4)
			{
				return Evaluate(value, context, ref result);
			}
			if(value.ArgsCount == 5)
			{
				return Calculate(value, context, ref result);
			}
			if(value.ArgsCount == 1)
			{
				Term cmd = value.Items[0].ToTerm();
				if(cmd.Type != TermType.Operand)
					return false;

				// Quotes, spaces and letter case are stripped or folded before matching, so "INFO"
				// selects info.
				string str = TermsConverter.DecodeText(cmd.Text).Trim('"').Replace(" ", "").ToLower();
				string help;

				if(str == "?" || str == "help")
				{
					help = string.Join(Environment.NewLine, new string[]
					{
						$"{value.Text}(cmd)",
						$"{value.Text}(ode,y(x),xmax)",
						$"{value.Text}(ode,y(x),xmax,steps)",
						$"{value.Text}(ics,xmin,xmax,steps,D(x,y))"
					});

				}
				else if(str == "cmd")
					help = "?|help|cmd|info";
				else if(str == "info")
					help = "A specialized routine for solving stiff ODE systems using the implicit method" +
						Environment.NewLine +
						"(5,2)-method with automatic numerical computation of the Jacobi matrix.";
				else
					return false;

				// The help text goes back as a quoted string value.
				result = Entry.Create(new TDouble($"\"{help}\"").ToTerms());
				return true;
			}
			return false;
		}

		protected override unsafe int Solve(ref double t, double tend, double[] y)
		{
			// Only rhs is handed to the native routine; no Jacobian callback is given.
			NativeMethods.mk52lfn(y.Length, ref t, tend, y, &rhs, 0, 0, DefaultRelTol, DefaultAbsTol, out int ierr);
			return ierr;
		}

		public virtual bool NumericEvaluation(Term value, TNumber[] args, ref TNumber result)
		{
			// Returns true without setting result.
			return true;
		}
	}
}
