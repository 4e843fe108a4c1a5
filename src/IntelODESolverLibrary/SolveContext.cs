using System;
using System.Runtime.InteropServices;
using SMath.Math;
using SMath.Math.Symbolic;
using SMath.Manager;

namespace IntelODESolverLibrary
{
    /// <summary>
    /// Static fields hold one solve's state for all callbacks, so only one system can be solved at
    /// a time.
    /// </summary>
    public class SolveContext
    {
        public static bool isMatrix;

        public static SMath.Math.Store store;

        public static SMath.Manager.Entry system;
        
        /// <summary>
        /// Later calls overwrite the previous system, store and flag.
        /// </summary>
        public static void Init([MarshalAs(UnmanagedType.U1)]bool isMatrix, Entry system, ref SMath.Math.Store store)
        {
            SolveContext.isMatrix = isMatrix;
            SolveContext.system = system;
            SolveContext.store = store;
        }
    }
}
