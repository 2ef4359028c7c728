/*
 * Specialises the generic list parameter for bool elements. It passes a VT_I4 tag, false, a string
 * parser and an element comparer to the base constructor.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using ParameterInterfaces2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class BoolListParameter : ListParameter<bool>
    {
        #region --- object ---

        public BoolListParameter()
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
            // bool.Parse accepts "true" or "false" in any letter case and throws FormatException
            // for other text.
            return bool.Parse(val);
        }

        internal static bool ValueEqual(bool[] val, List<bool> paramValue)
        {
            // Compares position by position over the length of val and stops at the first
            // mismatch, so paramValue needs at least val.Length elements. An empty val counts as
            // equal.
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
