/*
 * Specialises the generic queue parameter for bool elements. It passes a VT_I4 tag, false, a
 * string parser and an element comparer to the base constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using ParameterInterfaces2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class BoolQueueParameter : QueueParameter<bool>
    {
        #region --- object ---

        public BoolQueueParameter()
            : base(VarEnum.VT_I4,
                    false,
                    StringToBool,
                    ValueEqual)
        {
        }

        #endregion --- object ---

        #region --- Methods ---

        internal static bool StringToBool(string val)
        {
            // Accepts "true" or "false" in any letter case. Other text throws FormatException.
            return bool.Parse(val);
        }

        internal static bool ValueEqual(bool[] val, Queue<bool> paramValue)
        {
            for (int i = 0; i < val.Length; ++i)
            {
                // Queue has no indexer, so ElementAt walks the queue from the front for each i,
                // and the loop's cost grows with the square of the length.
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
