/*
 * Supplies a float list parameter, giving the base class a string parser and an element-wise
 * equality test.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class FloatListParameter : ListParameter<float>
    {
        public FloatListParameter() :
            base(VarEnum.VT_R4, 0, StringToFloat, ValueEqual)
        {
        }

        internal static float StringToFloat(string val)
        { 
            // Invariant culture keeps the decimal point a period, and malformed text throws.
            return float.Parse(val, CultureInfo.InvariantCulture); 
        }

        internal static bool ValueEqual(float[] val, List<float> paramValue)
        {
            // Compares only the first val.Length items.
            for (int i = 0; i < val.Length; i++)
            {
                if (val[i] != paramValue[i])
                    return false ;
            }
            return true;
        }
    }
}
