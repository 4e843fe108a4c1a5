using System.Collections.Generic;
using System.Runtime.ConstrainedExecution;
using System.Drawing;
using System.Security.Permissions;
using SMath.Manager;
using SMath.Math;
using SMath.Math.Numeric;
using Point = System.Drawing.Point;

namespace IntelODESolverLibrary
{
	/// <summary>
	/// Pairs each registered term with the object that evaluates it.
	/// </summary>
	public class Manager
	{
		public List<KeyValuePair<Term, IComputable>> Functions = new List<KeyValuePair<Term, IComputable>>();
	}
}
