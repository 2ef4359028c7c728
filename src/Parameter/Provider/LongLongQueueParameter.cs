/*
 * Specialises the generic queue parameter for ulong elements. It gives the base constructor 0, an
 * invariant-culture parser and an element comparer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using ParameterInterfaces2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Queue-backed ulong parameter, tagged VT_I8 like LongLongArrayParameter.
    /// </summary>
    public class LongLongQueueParameter : QueueParameter<ulong>
    {
        #region --- object ---

        public LongLongQueueParameter()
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
            // Culture-independent parsing. "-1" or a value above ulong.MaxValue throws
            // OverflowException, and non-numeric text throws FormatException.
            return ulong.Parse(val, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static bool ValueEqual(ulong[] val, Queue<ulong> paramValue)
        {
            for (int i = 0; i < val.Length; ++i)
            {
                // Queue has no indexer, so ElementAt enumerates from the front for each i, which
                // makes the cost grow with the square of the length. paramValue needs at least
                // val.Length elements.
                if (val[i] != paramValue.ElementAt(i))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion --- Methods ---
    }
}
