/*
 * Read-only event data that pairs a parameter's new value with its name. The constructor takes the
 * value first, then the name.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider {
  using System;

  public class ParameterChangedEventArgs : EventArgs {
    private object parameterValue;
    private string parameterName;

    public object Value {
      get {
        return parameterValue;
      }
    }

    public string Name {
      get {
        return parameterName;
      }
    }

    internal ParameterChangedEventArgs(object val, string n) {
      parameterValue = val;
      parameterName = n;
    }
  }
}
