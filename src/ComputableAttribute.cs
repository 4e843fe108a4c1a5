/*
 * Attaches a text name and a list of integers to a class. The solver classes list the argument
 * counts their TryEvaluateExpression handles.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ComputableAttribute : Attribute
{
	private string _text = string.Empty;
	private int[] _arguments;

	public string Text
	{
		get { return _text; }
	}
	public int[] Arguments
	{
		get { return _arguments; }
	}
	public ComputableAttribute(string text, params int[] arguments)
	{
		_text = text;
		_arguments = arguments;
	}
}
