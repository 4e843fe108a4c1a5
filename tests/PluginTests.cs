/*
 * Tests the plug-in the way the host drives it. xUnit builds a new instance for each test, so
 * every test gets its own initialized Plugin and its own store of definitions. Evaluate follows
 * the host's loop: it passes the plug-in's result back until the plug-in declines, then evaluates
 * numerically. The tests cover the registered forms and help texts, lines the plug-in declines,
 * solving with and without a Jacobian, the toolbox form's rewrite, and error messages.
 */
using System;
using System.Linq;
using System.Reflection;
using IntelODESolverLibrary;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Xunit;

// OdeBase keeps one solve's state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PluginTests
{
	private readonly Plugin plugin = new Plugin();
	private readonly Store store = new Store();

	public PluginTests()
	{
		Assembly.Load("Toolbox");
		plugin.Initialize();
		// D has eigenvalues -1 and -1000, which makes the system stiff. With y0 = [1;0] its exact
		// solution is y1 = (1000e^-x - e^-1000x)/999, and SolvesStiffSystem checks against it. H
		// takes one argument, so it has the wrong form for both a system and a Jacobian.
		foreach(string line in new[] { "D(t,y):=[y[2];-1000*y[1]-1001*y[2]]", "J(t,y):=[0,1;-1000,-1001]", "y0:=[1;0]", "H(t):=t" })
			Computation.Preprocessing(Parse(line), store);
	}

	private static Entry Parse(string line) => Entry.Create(TermsConverter.ToTerms(line));

	/// <summary>
	/// As the host does: what the plug-in returns goes back to it while it is handled, then is evaluated.
	/// </summary>
	private TValue Evaluate(string line)
	{
		// The first call must be handled, so a line the plug-in declines fails here and is never
		// evaluated directly.
		Assert.True(plugin.TryEvaluateExpression(Parse(line), store, out Entry result));
		while(plugin.TryEvaluateExpression(result, store, out Entry next))
			result = next;
		return Computation.NumericCalculation(result, store).obj;
	}

	[Fact]
	public void StartRegistersEachFormWithItsDescription()
	{
		TermInfo[] infos = plugin.TermsHandled;
		Assert.Equal(new[] { "mk52lfa1", "mk52lfa3", "mk52lfa4", "mk52lfa5", "mk52lfa6", "mk52lfn1", "mk52lfn3", "mk52lfn4", "mk52lfn5" },
			infos.Select(i => i.Text + i.Arguments.Length).OrderBy(s => s));
		Assert.All(infos, i => Assert.EndsWith(i.Text == "mk52lfa" ? "with a numerical or analytical Jacobi matrix." :
			"with automatic numerical computation of the Jacobi matrix.", i.Info));
		Assert.StartsWith("(ics,xmin,xmax,steps,D(x,y),J(x,y)) Solves", infos.Single(i => i.Arguments.Length == 6).Info);
	}

	[Theory]
	[InlineData("mk52lfa(\"?\")", "mk52lfa(ics,xmin,xmax,steps,D(x,y),J(x,y))")]
	[InlineData("mk52lfn(\" HeLp \")", "mk52lfn(ode,y(x),xmax,steps)")]
	[InlineData("mk52lfa(\"cmd\")", "?|help|cmd|info")]
	[InlineData("mk52lfn(\"INFO\")", "automatic numerical computation")]
	public void HelpCommandsGiveText(string line, string text)
	{
		Assert.Contains(text, Evaluate(line).ToTerms()[0].Text);
	}

	[Fact]
	public void OtherCommandsAreNotHandled()
	{
		Assert.False(plugin.TryEvaluateExpression(Parse("mk52lfn(\"solve\")"), store, out _));
		Assert.False(plugin.TryEvaluateExpression(Parse("mk52lfa(1+2)"), store, out _));
	}

	[Theory]
	[InlineData("mk52lfa(y0,0,1,4,D,J)")]
	[InlineData("mk52lfa(y0,0,1,4,D)")]
	[InlineData("mk52lfn(y0,0,1,4,D)")]
	public void SolvesStiffSystem(string line)
	{
		double[,] m = ((TMatrix)Evaluate(line)).values;
		// Four steps over [0,1] give five rows, for x = 0, 0.25, 0.5, 0.75 and 1, and three
		// columns: x, y1 and y2.
		Assert.Equal(new[] { 5, 3 }, new[] { m.GetLength(0), m.GetLength(1) });
		for(int i = 0; i < 5; i++)
		{
			double x = i / 4.0, e = Math.Exp(-x), f = Math.Exp(-1000 * x);
			Assert.Equal(x, m[i, 0], 1e-12);
			Assert.Equal((1000 * e - f) / 999, m[i, 1], 1e-3);
			Assert.Equal(1000 * (f - e) / 999, m[i, 2], 1e-3);
		}
	}

	[Fact]
	public void SolvesOneEquationDefinedInline()
	{
		double[,] m = ((TMatrix)Evaluate("mk52lfa(1,0,1,2,F(t,y):=-y)")).values;
		// Two steps from 0 to 1 give x = 0, 0.5 and 1 exactly, and y(1) for y' = -y starting at 1
		// is e^-1.
		Assert.Equal(new[] { 0, 0.5, 1 }, new[] { m[0, 0], m[1, 0], m[2, 0] });
		Assert.Equal(Math.Exp(-1), m[2, 1], 1e-3);
	}

	[Fact]
	public void ToolboxFormComesBackAsTheSolvingForm()
	{
		Assert.True(plugin.TryEvaluateExpression(Parse("mk52lfn(D,y0(0),1)"), store, out Entry result));
		// Without a steps argument the rewritten form gets 10 steps, so the solve gives 11 rows.
		Assert.Equal("mk52lfn(y0,0,1,10,D)", result.ToString());
		double[,] m = ((TMatrix)Evaluate("mk52lfn(D,y0(0),1)")).values;
		Assert.Equal(new[] { 11, 3 }, new[] { m.GetLength(0), m.GetLength(1) });
	}

	/// <summary>
	/// K is undefined and is only looked up inside the right-side callback, yet its error still
	/// reaches the caller. 0/0 makes the solver stop, and its code and the x it reached appear in
	/// the message.
	/// </summary>
	[Theory]
	[InlineData("mk52lfa(y0,0,1,4,G)", "G not defined.")]
	[InlineData("mk52lfn(y0,0,1,4,H)", "H(t) - required form is D(t,x[,...]).")]
	[InlineData("mk52lfa(y0,0,1,4,D,H)", "H(t) - required form is J(t,x[,...]).")]
	[InlineData("mk52lfn(1,0,1,2,Z(t,y):=K*y)", "K not defined.")]
	[InlineData("mk52lfn(1,0,1,2,W(t,y):=0/0)", "mk52lfn: the solver stopped with error -4 at x = 0.")]
	[InlineData("mk52lfn(D,y0,1)", "y0 - required form is ics(xmin).")]
	public void ErrorsReachTheCaller(string line, string message)
	{
		Assert.Equal(message, Assert.Throws<Exception>(() => Evaluate(line)).Message);
	}
}
