// Stand-in declarations for the larger system's managed interface assembly (not available here). Only the members
// the library calls or implements explicitly are declared.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
  /// <summary>Message types; the status message values are single bits, and Error/Warning are their short names.</summary>
  public enum MessageType
  {
    StatusMessageDebug = 1,
    StatusMessageError = 2,
    StatusMessageWarning = 4,
    StatusMessageInformation = 8,
    StatusMessageSystemAlarm = 16,
    StatusMessageOperationalAlarm = 32,
    StatusMessageMaintenance = 64,
    Error = StatusMessageError,
    Warning = StatusMessageWarning,
  }

  public interface IServiceLocator
  {
    object LocateService(Type serviceType);
  }

  [Guid("0B7D7E61-2F4C-4E0A-8E53-6A3F2C1D9B02")]
  public interface ILanguageManager
  {
    string GetString(string id);
    string GetString(string group, string id);
    void Advice(ILanguageUser user);
    void UnAdvice(ILanguageUser user);
  }

  public interface ILanguageUser
  {
    void OnLanguageChanged(object sender, EventArgs e);
  }

  public interface IComponentInfo
  {
    string Name { get; }
  }

  public interface IEngineeringUnit { }
  public interface IEngineeringUnitDisplayValue { }
  public interface ISubscriptionServer { }

  public delegate void SubscriptionDataChanged(object sender, EventSubscriptionArgs e);

  public class EventSubscriptionArgs : EventArgs
  {
    public EventSubscriptionArgs(string name, object data)
    {
      Name = name;
      Data = data;
    }

    public string Name { get; private set; }
    public object Data { get; private set; }
  }

  public enum PositionObjectType
  {
    Target,
    Mark,
    Manual = Mark,
  }

  public enum SaAlarmState
  {
    NoAlarm = 0,
    Attention = 1,
    Alarm = 2,
  }

  public interface IPositionObject
  {
    PositionObjectType? Type { get; }
    int? ReusableIdentifier { get; }
    uint? UniqueIdentifier { get; }
    double? Latitude { get; }
    double? Longitude { get; }
    double? AbsoluteDepth { get; }
    double? Range { get; }
    double? Bearing { get; }
    double? SinkRate { get; }
    double? Course { get; }
    double? Speed { get; }
    string Comments { get; }
    bool? IsObjectHighlighted { get; }
    SaAlarmState AlarmState { get; }
  }

  public interface IViewPositionObject : IPositionObject, INotifyPropertyChanged { }

  public interface INetworkAdapter { }

  public interface IParamStg { }

  public interface IHierarchicalParameterStg
  {
    bool NavigateDown(string subStg);
    void NavigateUp();
    IHierarchicalParameterStg Clone(string subStg);
    IEnumerable<string> GetSubStgs();
    IEnumerable<string> GetValues();
    double GetValue(string name, double defValue);
    float GetValue(string name, float defValue);
    string GetValue(string name, string defValue);
    int GetValue(string name, int defValue);
    bool GetValue(string name, bool defValue);
    bool SetValue(string name, string value);
    bool SetValue(string name, double value);
    bool SetValue(string name, float value);
    bool SetValue(string name, int value);
    bool SetValue(string name, bool value);
    string this[string valueName] { get; set; }
    bool ContainsValue(string name);
    bool ContainsSubStg(string name);
    object RawSTG { get; }
    string StoragePath { get; }
    XmlNode CurrentNode { get; }
  }

  public interface IHierarchicalParameterStg2
  {
    bool AppendStorage(string subStg);
    IEnumerable<IHierarchicalParameterStg2> SubStorages { get; }
    IEnumerable<IHierarchicalParameterStg2> GetSubStoragesByName(string name);
  }

  public interface IHierarchicalParameterStg3 : IHierarchicalParameterStg
  {
    double[] GetValue(string name, double[] defValue);
    float[] GetValue(string name, float[] defValue);
    int[] GetValue(string name, int[] defValue);
    bool[] GetValue(string name, bool[] defValue);
    bool SetValue(string name, double[] value);
    bool SetValue(string name, float[] value);
    bool SetValue(string name, int[] value);
    bool SetValue(string name, bool[] value);
    bool DeleteSubStorage(string storageName);
  }
}

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces.Parameter
{
}

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces.Parameter.Base
{
}

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces.Parameter.Provider
{
}
