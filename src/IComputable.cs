using SMath.Manager;

/// <summary>
/// A worksheet function: its description, and its symbolic and numeric evaluation.
/// </summary>
public interface IComputable
{
	TermInfo GetTermInfo(Term term, string lang);
	bool TryEvaluateExpression(Entry value, SMath.Math.Store context, ref Entry result);
	bool NumericEvaluation(Term value, SMath.Math.Numeric.TNumber[] args, ref SMath.Math.Numeric.TNumber result);
}
