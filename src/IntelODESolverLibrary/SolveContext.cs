/*
 * Holds static solve state (the matrix flag, the system entry and the store), which Init sets
 * together and any code can read.
 */
using System;
using SMath.Math;
using SMath.Math.Symbolic;
using SMath.Manager;

namespace IntelODESolverLibrary
{
    public class SolveContext
    {
        public static bool isMatrix;

        public static Store store;

        public static Entry system;
        
        /// <summary>
        /// Each call overwrites all three fields for every reader; a store assigned to the caller's
        /// variable after Init is not seen here.
        /// </summary>
        public static void Init(bool isMatrix, Entry system, ref Store store)
        {
            SolveContext.isMatrix = isMatrix;
            SolveContext.system = system;
            SolveContext.store = store;
        }
    }
}
