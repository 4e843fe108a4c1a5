/*
 * Declares the members an implementing type provides for term information, numeric evaluation and
 * symbolic evaluation against a Store.
 */
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using SMath.Math.Symbolic;

namespace IntelODESolverLibrary
{
    public interface IFunction
    {
        TermInfo GetTermInfo(string lang);
        /// <summary>
        /// Reports success as a bool and hands the computed value back through the ref result
        /// argument.
        /// </summary>
        bool NumericEvaluation(Term term, TNumber[] variablesValue, ref TNumber result);
        bool TryEvaluateExpression(Entry expression, Store store, ref Entry result);
        Term Info { get; }
    }
}
