/*
 * Binds QueueParameter to int: VT_I4 element type, 0 as zero value, StringToInt to parse each
 * comma-separated piece of a string value, and ValueEqual to compare a new array with the queue
 * head-first.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Linq;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    public class IntQueueParameter : QueueParameter<int>
    {
        /// <summary>
        /// Constructor for parameter
        /// </summary>
        public IntQueueParameter() : base(VarEnum.VT_I4, 0, StringToInt, ValueEqual) { }

        public IntQueueParameter(string name, string description, int[] initialValue) : base(VarEnum.VT_I4, 0, StringToInt, ValueEqual)
        {
            this.Initialize(name, description, initialValue);
        }

        /// <summary>
        /// An overflowing piece such as "3000000000" throws OverflowException, which the base
        /// parser reports as result -1.
        /// </summary>
        internal static int StringToInt(string val)
        {
            return int.Parse(val, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Called only when lengths match; ElementAt walks the queue from its head on each call,
        /// since Queue&lt;T&gt; has no indexer.
        /// </summary>
        internal static bool ValueEqual(int[] val, Queue<int> paramValue)
        {
            for (var i = 0; i < val.Length; i++)
            {
                if (val[i] != paramValue.ElementAt(i))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
