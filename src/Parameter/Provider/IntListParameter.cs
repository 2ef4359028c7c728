/*
 * Binds ListParameter to int: VT_I4 element type, 0 as the fill and out-of-range value,
 * StringToInt to parse each comma-separated piece of a string value, and ValueEqual to decide
 * whether Set notifies.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class IntListParameter : ListParameter<int>
    {
        /// <summary>
        /// Constructor for parameter
        /// </summary>
        public IntListParameter() : base(VarEnum.VT_I4, 0, StringToInt, ValueEqual) { }

        public IntListParameter(string name, string description, int[] initialValue) : base(VarEnum.VT_I4, 0, StringToInt, ValueEqual)
        {
            Initialize(name, description, initialValue);
        }

        /// <summary>
        /// A piece like "x" throws FormatException, which the base parser reports as result -2.
        /// </summary>
        internal static int StringToInt(string val)
        {
            return int.Parse(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The base calls this only after lengths match, so every index stays in range.
        /// </summary>
        internal static bool ValueEqual(int[] val, List<int> paramValue)
        {
            for (var i = 0; i < val.Length; i++)
            {
                if (val[i] != paramValue[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
