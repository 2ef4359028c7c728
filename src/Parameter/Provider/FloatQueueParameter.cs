/*
 * Supplies a float queue parameter, giving the base class a string parser and an equality test
 * over the queued items.
 */
using System.Globalization;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class FloatQueueParameter : QueueParameter<float>
    {
        public FloatQueueParameter() : 
            base(VarEnum.VT_R4, 0, StringToFloat, ValueEqual)
        {
        }

        internal static float StringToFloat(string val)
        {
            // Invariant culture keeps the decimal point a period whatever the locale.
            return float.Parse(val, CultureInfo.InvariantCulture);
        }

        internal static bool ValueEqual(float[] val, Queue<float> paramValue)
        {
            for (int i = 0; i < val.Length; i++)
            {
                // Floats are compared exactly, starting at the head of the queue, and a NaN item
                // never matches.
                if (val[i] != paramValue.ElementAt(i))
                    return false;
            }
            return true;
        }
    }
}
