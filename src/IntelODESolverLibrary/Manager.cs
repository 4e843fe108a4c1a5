/*
 * Holds a mutable list that pairs each term with an IComputable object.
 */
using System.Collections.Generic;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;

namespace IntelODESolverLibrary
{
	public class Manager
	{
		public List<KeyValuePair<Term, IComputable>> Functions = new List<KeyValuePair<Term, IComputable>>();
	}
}
