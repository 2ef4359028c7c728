/*
 * Specialises the generic list parameter for ulong elements. It gives the base constructor 0, an
 * invariant-culture parser and an element comparer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using ParameterInterfaces2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// List-backed ulong parameter, tagged VT_I8 like LongLongArrayParameter.
    /// </summary>
    public class LongLongListParameter : ListParameter<UInt64>
    {
        #region --- object ---

        public LongLongListParameter()
            : base(VarEnum.VT_I8,
                    0,
                    StringToLongLong,
                    ValueEqual)
        {
        }

        #endregion --- object ---

        #region --- Methods ---

        internal static ulong StringToLongLong(string val)
        {
            // Invariant culture makes parsing independent of the machine's settings. Text outside
            // the ulong range, such as "-1", throws OverflowException, and non-numeric text throws
            // FormatException.
            return ulong.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static bool ValueEqual(UInt64[] val, List<UInt64> paramValue)
        {
            // Walks over the length of val only and returns false at the first mismatch, so
            // paramValue must hold at least val.Length elements. An empty val is equal.
            for (int i = 0; i < val.Length; ++i)
            {
                if (val[i] != paramValue[i])
                {
                    return false;
                }
            }
            return true;
        }

        #endregion --- Methods ---
    }
}
