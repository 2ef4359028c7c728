namespace Lornevia.CommonAndInterfaces.Utility{
  using Lornevia.CommonAndInterfaces.Interop.Parameter;
  using System;

  /// <summary>
  /// Convenience class for talking to a provider. Note that this class does strip away 
  /// much of the handle() stuff and union param. It does 'dangerous' type casts and exception 
  /// handling is not clean. Use it for non time critical stuff can be used for time critical 
  /// stuff but care should be taken.
  /// </summary>
  public class ParamProv {
    IParameterProvider provider;

    public ParamProv(object p) {
      // An object that does not implement IParameterProvider leaves provider null; check
      // IsProviderOK before use, as each call then throws and falls into its catch.
      provider = p as IParameterProvider;
    }

    public bool IsProviderOK() {
      if (provider == null) {
        return false;
      }
      return true;
    }

    public string GetStringParameter(string name) {
      try {
        object o = provider.GetParameter(name);
        // A non string value makes the cast throw and the method returns null, the same result as
        // a missing or failed read.
        return (string)o;
      }
      catch (Exception) {
        return null;
      }
    }

    public Int32 GetIntParameter(string name) {
      try {
        object o = provider.GetParameter(name);
        // Parses the text form, so a value stored as "12" or 12 both give 12; null, unparsable
        // text and provider errors all give 0.
        if (o != null)
          return Int32.Parse(o.ToString());
        return 0;
      }
      catch (Exception) {
        return 0;
      }
    }

    public float GetFloatParameter(string name) {
      try {
        object o = provider.GetParameter(name);
        if (o != null)
          return float.Parse(o.ToString());
        return 0;
      }
      catch (Exception) {
        return 0;
      }
    }

    public double GetDoubleParameter(string name) {
      try {
        object o = provider.GetParameter(name);
        if (o != null)
          return double.Parse(o.ToString());
        return 0;
      }
      catch (Exception) {
        return 0;
      }
    }

    public void SetStringParameter(string name, string val) {
      try {
        // Errors are swallowed, so callers get no sign that a write failed.
        provider.SetParameter(name, val);
      }
      catch (Exception) {
      }
    }

    public object GetParameter(string name) {
      try {
        return provider.GetParameter(name);
      }
      catch (Exception) {
        return null;
      }
    }

    public void SetParameter(string name, object o) {
      try {
        provider.SetParameter(name, o);
      }
      catch (Exception) {
      }
    }
  }
}
