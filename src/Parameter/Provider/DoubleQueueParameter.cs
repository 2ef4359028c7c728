/*
 * Supplies a double queue parameter, giving the base class a parser and an element-wise equality
 * test.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class DoubleQueueParameter : QueueParameter<double>
    {
        public DoubleQueueParameter() : 
            base(VarEnum.VT_R8, 0, StringToDouble, ValueEqual)
        {
        }

        internal static double StringToDouble(string val)
        {
            // Invariant culture parses "2.5" the same way under any locale.
            return double.Parse(val, CultureInfo.InvariantCulture);
        }

        internal static bool ValueEqual(double[] val, Queue<double> paramValue)
        {
            for (int i = 0; i < val.Length; i++)
            {
                // ElementAt counts from the head of the queue, oldest item first, so {1,2} against
                // a queue holding 1 then 3 fails at index 1.
                if (val[i] != paramValue.ElementAt(i))
                    return false;
            }
            return true;
        }
    }
}
