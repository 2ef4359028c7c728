namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
  /// <summary>Raised by a provider parameter when its value has changed.</summary>
  public delegate void ParameterValueChangedEventHandler<TSender, TValue>(TSender sender, ParameterValueChangedEventArgs<TValue> e);

  /// <summary>A string provider parameter.</summary>
  public interface IStringParameter
  {
  }
}
