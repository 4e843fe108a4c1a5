using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SMath.Manager;
using SMath.Math;

namespace IntelODESolverLibrary
{
	/// <summary>
	/// The class that the host creates: registers every [Computable] class of this assembly for each
	/// of its argument counts, and hands a call to the one registered for its name and count.
	/// </summary>
	public class Plugin : IPlugin
	{
		private readonly Manager manager = new Manager();

		public void Initialize()
		{
			foreach(Type type in Assembly.GetExecutingAssembly().GetTypes())
			{
				ComputableAttribute attribute = type.GetCustomAttribute<ComputableAttribute>();
				if(attribute == null)
					continue;
				IComputable function = (IComputable)Activator.CreateInstance(type);
				foreach(int count in attribute.Arguments)
					manager.Functions.Add(new KeyValuePair<Term, IComputable>(new Term(attribute.Text, TermType.Function, count), function));
			}
		}

		public TermInfo[] TermsHandled
		{
			get
			{
				SessionOptions options = null;
				AppSettings.Load(ref options);
				return manager.Functions.Select(f => f.Value.GetTermInfo(f.Key, options.Lang3Letter)).ToArray();
			}
		}

		public bool TryEvaluateExpression(Entry value, Store context, out Entry result)
		{
			result = null;
			foreach(var f in manager.Functions)
			{
				if(value.Type == TermType.Function && f.Key.Text == value.Text && f.Key.ArgsCount == value.ArgsCount)
					return f.Value.TryEvaluateExpression(value, context, ref result);
			}
			return false;
		}
	}
}
