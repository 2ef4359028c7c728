/*
 * Specializes the generic list parameter for strings, giving the base the BSTR variant type,
 * string.Empty, an identity conversion and an element comparer.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider {
  using System.Collections.Generic;
  using System.Runtime.InteropServices;

  public class StringListParameter : ListParameter<string> {
    public StringListParameter()
      : base(VarEnum.VT_BSTR, string.Empty, StringToString, ValueEqual) {
    }

    internal static string StringToString(string val) {
      return val;
    }

    /// <summary>
    /// Compares by position with string ==. Returns true for an empty val, and paramValue must hold
    /// at least val.Length items.
    /// </summary>
    internal static bool ValueEqual(string[] val, List<string> paramValue) {
      for (var i = 0; i < val.Length; ++i) {
        if (val[i] != paramValue[i]) {
          return false;
        }
      }
      return true;
    }
  }
}
