/*
 * Specializes the generic queue parameter for strings, giving the base the BSTR variant type,
 * string.Empty, an identity conversion and an element comparer.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider {
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.InteropServices;

  public class StringQueueParameter : QueueParameter<string> {
    public StringQueueParameter()
      : base(VarEnum.VT_BSTR, string.Empty, StringToString, ValueEqual) {
    }

    internal static string StringToString(string val) {
      return val;
    }

    /// <summary>
    /// Matches val against the queue from its front (oldest item) onward. The queue must hold at
    /// least val.Length items, and ElementAt counts from the front for each index.
    /// </summary>
    internal static bool ValueEqual(string[] val, Queue<string> paramValue) {
      for (var i = 0; i < val.Length; ++i) {
        if (val[i] != paramValue.ElementAt(i)) {
          return false;
        }
      }
      return true;
    }
  }
}
