// Stand-in for the external ODE toolbox that the 3 and 4 argument forms are forwarded to: another
// plug-in of the host, which can't be had. It reads no equations: ode is the system, y(x) is read as
// ics(xmin), and the call goes back to the solver as f(ics, xmin, xmax, steps, ode), steps being the
// 4th argument or else 10.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SMath.Manager;
using SMath.Math;

[assembly: Guid("ddc09821-49f1-4c21-a829-6499de0a8f06")]

namespace MathcadToolbox.Functions
{
	public static class ODEBase
	{
		public static bool Evaluate(Entry value, Store context, ref Entry result)
		{
			Entry y = value.Items[1];
			if(y.Type != TermType.Function || y.ArgsCount != 1)
				throw new ArgumentException(y + " - required form is ics(xmin).");
			Term[] steps = value.ArgsCount == 4 ? value.Items[3].ToTerms() : new[] { new Term("10", TermType.Operand, 0) };
			result = Entry.Create(new[] { new Term(y.Text, TermType.Operand, 0) }.Concat(y.Items[0].ToTerms())
				.Concat(value.Items[2].ToTerms()).Concat(steps).Concat(value.Items[0].ToTerms())
				.Append(new Term(value.Text, TermType.Function, 5)).ToArray());
			return true;
		}
	}
}
