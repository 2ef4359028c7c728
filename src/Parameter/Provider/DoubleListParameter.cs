/*
 * Supplies a double list parameter, giving the base class a string parser and an element-wise
 * equality test.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class DoubleListParameter : ListParameter<double>

    {
        public DoubleListParameter() :
            base(VarEnum.VT_R8, 0, StringToDouble, ValueEqual)
        {
        }

        internal static double StringToDouble(string val)
        {
            // Invariant culture parses "1.5" the same way under any locale.
            return double.Parse(val, CultureInfo.InvariantCulture);
        }

        internal static bool ValueEqual(double[] val, List<double> paramValue)
        {
            // Compares only the first val.Length items, and a NaN item never equals itself.
            for (int i = 0; i < val.Length; i++)
            {
                if (val[i] != paramValue[i])
                    return false;
            }
            return true;
        }
    }
}
