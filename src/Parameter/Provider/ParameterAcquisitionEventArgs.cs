/*
 * Carries one parameter's name and time stamp, both fixed when created inside this assembly, to
 * handlers that fill in Value, Result and ResultInfo. Result starts at zero until a handler sets
 * it.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider {
  using System;

  public class ParameterAcquisitionEventArgs : EventArgs {
    private string parameterName;
    private ulong time;
    private int result;
    private string resultInfo;
    private object parameterValue;

    public string Name {
      get { return parameterName; }
    }

    public ulong Time {
      get { return time; }
    }

    public object Value {
      get { return parameterValue; }
      set { parameterValue = value; }
    }

    public int Result {
      set { result = value; }
      get { return result; }
    }

    public string ResultInfo {
      set { resultInfo = value; }
      get { return resultInfo; }
    }

    /// <summary>
    /// Value and ResultInfo stay null until a handler sets them.
    /// </summary>
    internal ParameterAcquisitionEventArgs(string n, ulong t) {
      parameterName = n;
      time = t;
      result = 0;
    }
  }
}
