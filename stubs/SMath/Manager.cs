// Stand-in for the worksheet host's SDK (SMath.Manager), which can't be had: terms, expression trees,
// term descriptions, the session's language and the plug-in contract, with only the members called.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SMath.Math;
using SMath.Math.Symbolic;

namespace SMath.Manager
{
	public enum TermType { Operand, Operator, Function }
	public enum ArgumentSections { String, RealOnly, CommonNumber, Matrix }
	public enum FunctionSections { NoOther }

	public class Term
	{
		public string Text;
		public TermType Type;
		public int ArgsCount;

		public Term(string text, TermType type, int argsCount)
		{
			Text = text;
			Type = type;
			ArgsCount = argsCount;
		}
		public override string ToString() => Text;
	}

	/// <summary>
	/// An expression tree: a term and its arguments.
	/// </summary>
	public class Entry : Term
	{
		public Entry[] Items;

		public Entry(Term term, Entry[] items) : base(term.Text, term.Type, term.ArgsCount)
		{
			Items = items;
		}
		public Term ToTerm() => new Term(Text, Type, ArgsCount);
		public Term[] ToTerms() => Items.SelectMany(i => i.ToTerms()).Append(ToTerm()).ToArray();
		/// <summary>
		/// Builds the tree from terms in postfix order.
		/// </summary>
		public static Entry Create(params Term[] terms)
		{
			var stack = new Stack<Entry>();
			foreach(Term term in terms)
			{
				var items = new Entry[term.ArgsCount];
				for(int i = items.Length - 1; i >= 0; i--)
					items[i] = stack.Pop();
				stack.Push(new Entry(term, items));
			}
			return stack.Pop();
		}
		public override string ToString()
		{
			if(Type == TermType.Operator)
				return ArgsCount == 2 ? $"{Items[0]} {Text} {Items[1]}" : Text + Items[0];
			return ArgsCount == 0 ? Text : $"{Text}({string.Join(",", (object[])Items)})";
		}
	}

	public class ArgumentInfo
	{
		public ArgumentSections Section;
		public bool Flag;

		public ArgumentInfo(ArgumentSections section, bool flag = false)
		{
			Section = section;
			Flag = flag;
		}
	}

	public class TermInfo
	{
		public string Text, Info;
		public TermType Type;
		public FunctionSections Section;
		public bool Flag;
		public ArgumentInfo[] Arguments;

		public TermInfo(string text, TermType type, string info, FunctionSections section, bool flag, params ArgumentInfo[] arguments)
		{
			Text = text;
			Type = type;
			Info = info;
			Section = section;
			Flag = flag;
			Arguments = arguments;
		}
	}

	public class SessionOptions
	{
		public string Lang3Letter;
	}

	public class AppSettings
	{
		public static void Load(ref SessionOptions options)
		{
			options = new SessionOptions { Lang3Letter = CultureInfo.CurrentUICulture.ThreeLetterISOLanguageName.ToUpperInvariant() };
		}
	}

	public static class TermsConverter
	{
		/// <summary>
		/// String literals are kept as typed, quotes included.
		/// </summary>
		public static string DecodeText(string text) => text;
		public static Term[] ToTerms(string text) => new Parser(text).Parse();
	}

	/// <summary>
	/// What the host calls on a plug-in that evaluates worksheet functions.
	/// </summary>
	public interface IPlugin
	{
		void Initialize();
		TermInfo[] TermsHandled { get; }
		bool TryEvaluateExpression(Entry value, Store context, out Entry result);
	}
}
