// Stand-in for the worksheet host's SDK (SMath.Math): the worksheet's definitions and the numeric
// evaluation of expressions against them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SMath.Manager;
using SMath.Math.Numeric;

namespace SMath.Math
{
	public class Definition
	{
		public Entry Left, Value;

		public Definition(Entry left, Entry value)
		{
			Left = left;
			Value = value;
		}
		public string Name => Left.Text;
		public bool IsFunction => Left.Type == TermType.Function;
		public Entry ToEntry() => Left;
	}

	/// <summary>
	/// The newest definition comes first, then those of the enclosing store.
	/// </summary>
	public class Store : IEnumerable<Definition>
	{
		private readonly List<Definition> items = new List<Definition>();
		private readonly Store parent;

		public Store(Store parent = null)
		{
			this.parent = parent;
		}
		internal void Add(Definition definition) => items.Insert(0, definition);
		public IEnumerator<Definition> GetEnumerator() => (parent == null ? items : items.Concat(parent)).GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}

	public static class Computation
	{
		/// <summary>
		/// Registers a definition name:=expr or f(x,y):=expr.
		/// </summary>
		public static void Preprocessing(Entry value, Store context)
		{
			if(value.Type == TermType.Operator && value.Text == ":")
				context.Add(new Definition(value.Items[0], value.Items[1]));
		}

		public static TNumber NumericCalculation(Entry value, Store context) => new TNumber(Calculate(value, context));

		private static TValue Calculate(Entry value, Store context)
		{
			TValue[] args = value.Items.Select(i => Calculate(i, context)).ToArray();
			if(value.Type == TermType.Operand)
			{
				if(value.Text.StartsWith("\"") || double.TryParse(value.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
					return new TDouble(value.Text);
				Definition variable = context.FirstOrDefault(d => !d.IsFunction && d.Name == value.Text);
				if(variable == null)
					throw new Exception(value.Text + " not defined.");
				return Calculate(variable.Value, context);
			}
			if(value.Type == TermType.Operator)
				return args.Length == 1 ? Apply(new TDouble(0), args[0], "-") : Apply(args[0], args[1], value.Text);
			if(value.Text == "mat")
			{
				int rows = (int)args[args.Length - 2].ToDouble(), cols = (int)args[args.Length - 1].ToDouble();
				var m = new double[rows, cols];
				for(int i = 0; i < m.Length; i++)
					m[i / cols, i % cols] = args[i].ToDouble();
				return new TMatrix(m);
			}
			if(value.Text == "el")
			{
				double[,] m = ((TMatrix)args[0]).values;
				int i = (int)args[1].ToDouble() - 1, cols = m.GetLength(1);
				return new TDouble(args.Length > 2 ? m[i, (int)args[2].ToDouble() - 1] : m[i / cols, i % cols]);
			}
			Definition function = context.FirstOrDefault(d => d.IsFunction && d.Name == value.Text && d.Left.ArgsCount == args.Length);
			if(function != null)
			{
				var local = new Store(context);
				for(int i = 0; i < args.Length; i++)
					local.Add(new Definition(function.Left.Items[i], Entry.Create(args[i].ToTerms())));
				return Calculate(function.Value, local);
			}
			MethodInfo method = typeof(System.Math).GetMethods().FirstOrDefault(m => m.Name.Equals(value.Text, StringComparison.OrdinalIgnoreCase)
				&& m.GetParameters().Length == args.Length && m.GetParameters().All(p => p.ParameterType == typeof(double)));
			if(method == null)
				throw new Exception(value + " not defined.");
			return new TDouble((double)method.Invoke(null, args.Select(a => (object)a.ToDouble()).ToArray()));
		}

		/// <summary>
		/// Elementwise on two matrices of one size, and on a number with a matrix.
		/// </summary>
		private static TValue Apply(TValue a, TValue b, string op)
		{
			Func<double, double, double> f = op switch
			{
				"+" => (x, y) => x + y,
				"-" => (x, y) => x - y,
				"*" => (x, y) => x * y,
				"/" => (x, y) => x / y,
				"^" => System.Math.Pow,
				_ => throw new Exception($"Operator {op} not defined.")
			};
			var ma = a as TMatrix;
			var mb = b as TMatrix;
			if(ma == null && mb == null)
				return new TDouble(f(a.ToDouble(), b.ToDouble()));
			double[,] shape = (ma ?? mb).values;
			int rows = shape.GetLength(0), cols = shape.GetLength(1);
			if(ma != null && mb != null && (mb.values.GetLength(0) != rows || mb.values.GetLength(1) != cols))
				throw new Exception("Matrix sizes differ.");
			var r = new double[rows, cols];
			for(int i = 0; i < rows; i++)
				for(int j = 0; j < cols; j++)
					r[i, j] = f(ma == null ? a.ToDouble() : ma.values[i, j], mb == null ? b.ToDouble() : mb.values[i, j]);
			return new TMatrix(r);
		}
	}
}
