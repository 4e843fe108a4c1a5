// Does the host's part: loads the installed toolbox, starts the plug-in and lists its forms, then
// evaluates worksheet lines from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using IntelODESolverLibrary;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

// Throws before any input is read if Toolbox.dll is not in the program's folder.
Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Toolbox.dll"));
var plugin = new Plugin();
plugin.Initialize();
foreach(TermInfo info in plugin.TermsHandled)
	Console.WriteLine($"{info.Text} ({info.Arguments.Length}): {info.Info}");
var store = new Store();
string line;
while((line = Console.ReadLine()) != null)
{
	if(line.Trim() == "")
		continue;
	Console.WriteLine("> " + line);
	try
	{
		Entry entry = Entry.Create(TermsConverter.ToTerms(line));
		if(entry.Type == TermType.Operator && entry.Text == ":")
		{
			Computation.Preprocessing(entry, store);
			continue;
		}
		// The plug-in may hand back another form it also handles, so it is asked again until it
		// declines. The last form is then evaluated numerically.
		while(plugin.TryEvaluateExpression(entry, store, out Entry result))
			entry = result;
		TValue value = Computation.NumericCalculation(entry, store).obj;
		// A matrix prints one row per line, each number in G6 with the invariant culture. Any
		// other value prints its first term with the surrounding quotes removed.
		if(value is TMatrix m)
		{
			for(int i = 0; i < m.values.GetLength(0); i++)
				Console.WriteLine(string.Join(" ", Enumerable.Range(0, m.values.GetLength(1)).Select(j => m.values[i, j].ToString("G6", CultureInfo.InvariantCulture))));
		}
		else
			Console.WriteLine(value.ToTerms()[0].Text.Trim('"'));
	}
	catch(Exception ex)
	{
		// A failing line prints its message, and the loop goes on to the next line.
		Console.WriteLine("error: " + ex.Message);
	}
}
