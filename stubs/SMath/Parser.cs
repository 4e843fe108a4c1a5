// Stand-in for the worksheet host's SDK (SMath.Math.Symbolic): reads a worksheet line into terms in
// postfix order. Matrices [a,b;c,d] become mat(elements, rows, columns), y[i] becomes el(y, i), and
// name:=expr the operator ":" with 2 arguments.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SMath.Manager;

namespace SMath.Math.Symbolic
{
	public class Parser
	{
		private static readonly Regex Token = new Regex(@"\G\s*(\d+\.?\d*(?:[eE][-+]?\d+)?|\w+|""[^""]*""|:=|\S)?");
		private readonly List<Term> terms = new List<Term>();
		private readonly string text;
		private int pos;

		public Parser(string text)
		{
			this.text = text;
		}

		public Term[] Parse()
		{
			Assign();
			if(Peek() != "")
				throw new Exception($"Unexpected '{Peek()}'.");
			return terms.ToArray();
		}

		private string Peek() => Token.Match(text, pos).Groups[1].Value;

		private string Next()
		{
			Match match = Token.Match(text, pos);
			pos += match.Length;
			return match.Groups[1].Value;
		}

		private void Add(string text, TermType type, int argsCount) => terms.Add(new Term(text, type, argsCount));

		private void Assign()
		{
			Binary(0);
			if(Peek() == ":=")
			{
				Next();
				Assign();
				Add(":", TermType.Operator, 2);
			}
		}

		/// <summary>
		/// Left-associative + - (level 0) and * / (level 1).
		/// </summary>
		private void Binary(int level)
		{
			Action operand = level == 0 ? () => Binary(1) : Unary;
			string[] ops = level == 0 ? new[] { "+", "-" } : new[] { "*", "/" };
			operand();
			while(Array.IndexOf(ops, Peek()) >= 0)
			{
				string op = Next();
				operand();
				Add(op, TermType.Operator, 2);
			}
		}

		private void Unary()
		{
			if(Peek() != "-")
			{
				Power();
				return;
			}
			Next();
			Unary();
			Add("-", TermType.Operator, 1);
		}

		private void Power()
		{
			Primary();
			while(Peek() == "[")
			{
				Next();
				Add("el", TermType.Function, List("]", out _) + 1);
			}
			if(Peek() == "^")
			{
				Next();
				Unary();
				Add("^", TermType.Operator, 2);
			}
		}

		private void Primary()
		{
			string token = Next();
			if(token == "(")
			{
				Assign();
				if(Next() != ")")
					throw new Exception("')' expected.");
			}
			else if(token == "[")
			{
				int count = List("]", out int rows);
				Add(rows.ToString(), TermType.Operand, 0);
				Add((count / rows).ToString(), TermType.Operand, 0);
				Add("mat", TermType.Function, count + 2);
			}
			else if(token != "" && (char.IsLetter(token[0]) || token[0] == '_') && Peek() == "(")
			{
				Next();
				Add(token, TermType.Function, List(")", out _));
			}
			else if(token != "" && (char.IsLetterOrDigit(token[0]) || token[0] == '_' || token[0] == '"'))
				Add(token, TermType.Operand, 0);
			else
				throw new Exception(token == "" ? "Unexpected end." : $"Unexpected '{token}'.");
		}

		/// <summary>
		/// Reads expressions up to close, separated by ',' or, between rows, ';'.
		/// </summary>
		private int List(string close, out int rows)
		{
			int count = 0;
			rows = 1;
			string token = Peek() == close ? Next() : ",";
			while(token == "," || token == ";")
			{
				Assign();
				count++;
				token = Next();
				if(token == ";")
					rows++;
			}
			if(token != close)
				throw new Exception($"'{close}' expected.");
			return count;
		}
	}
}
