/*
 * Event data for a pending parameter change. Value, name and time stamp are fixed at construction,
 * while handlers can write Result and ResultInfo back to whoever raised the event.
 */
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider {
  using System;

  public class ParameterChangingEventArgs : EventArgs {
    private object parameterValue;
    private string parameterName;
    private ulong time;
    private int result;
    private string resultInfo;

    public object Value {
      get { return parameterValue; }
    }

    public string Name {
      get { return parameterName; }
    }

    public ulong Time {
      get { return time; }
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
    /// Arguments come in the order value, name, time, and Result starts at zero.
    /// </summary>
    internal ParameterChangingEventArgs(object val, string n, ulong t) {
      parameterValue = val;
      parameterName = n;
      time = t;
      result = 0;
    }
  }
}
