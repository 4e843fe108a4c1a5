// Stand-in for the worksheet host's SDK (SMath.Math.Numeric): numbers, strings and matrices of numbers.
using System;
using System.Globalization;
using System.Linq;
using SMath.Manager;

namespace SMath.Math.Numeric
{
	public abstract class TValue
	{
		public abstract double ToDouble();
		public abstract Term[] ToTerms();
	}

	public class TNumber
	{
		public TValue obj;

		public TNumber(TValue obj)
		{
			this.obj = obj;
		}
		public Term[] ToTerms() => obj.ToTerms();
	}

	/// <summary>
	/// A number, or a string written with its quotes.
	/// </summary>
	public class TDouble : TValue
	{
		private readonly string text;

		public TDouble(double value) : this(value.ToString(CultureInfo.InvariantCulture))
		{
		}
		public TDouble(string text)
		{
			this.text = text;
		}
		public override double ToDouble() => double.Parse(text, CultureInfo.InvariantCulture);
		public override Term[] ToTerms() => new[] { new Term(text, TermType.Operand, 0) };
	}

	public class TMatrix : TValue
	{
		public double[,] values;

		public TMatrix(double[,] values)
		{
			this.values = values;
		}
		public override double ToDouble() => values.Length == 1 ? values[0, 0] : throw new InvalidCastException("A matrix is not a number.");
		/// <summary>
		/// mat(elements row by row, rows, columns).
		/// </summary>
		public override Term[] ToTerms() => values.Cast<double>().Append(values.GetLength(0)).Append(values.GetLength(1))
			.SelectMany(d => new TDouble(d).ToTerms()).Append(new Term("mat", TermType.Function, values.Length + 2)).ToArray();
	}
}
