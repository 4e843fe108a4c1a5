/*
 * Default IComputable behaviour: term info echoes the term's own text and type, with no arguments,
 * and both evaluation methods return false; all three are virtual for derived classes to replace.
 */
using SMath.Manager;

public class Computable : IComputable {
    #region IComputable Members

    public Computable() {
    }

    //Provides information about a term
    public virtual TermInfo GetTermInfo(Term term, string lang) {
        // An empty array describes the term as taking no arguments.
        ArgumentInfo[] args = new ArgumentInfo[0];
            return new TermInfo(
                term.Text,
                term.Type,
                string.Empty,
                0,
                true,
                args);
    }

    //Performs symbolic evaluations
    public virtual bool TryEvaluateExpression(Entry value, SMath.Math.Store context, ref Entry result) {
        // Returning false leaves result untouched.
        return false;
    }

    //Performs numeric evaluations
    public virtual bool NumericEvaluation(Term value, SMath.Math.Numeric.TNumber[] args, ref SMath.Math.Numeric.TNumber result) {
        return false;
    }

    #endregion
}
