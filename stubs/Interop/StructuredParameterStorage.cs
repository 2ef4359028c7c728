// Stand-in declarations for the larger system's structured parameter storage and persist-state interfaces
// (interop assemblies that are not available here). Only the members the library calls or implements explicitly
// are declared.
using System;
using System.Collections.Generic;

namespace Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage
{
  public interface IStructuredParameterStorage
  {
    void EnterKey(string strKey);
    void LeaveKey();
    object OpenKey(string strKey);
    string GetFirstKey();
    string GetNextKey();
    int GetFirstValue(out string pbstrValueName);
    int GetNextValue(out string pbstrValueName);
    int GetLongValue(string strValueName);
    string GetStrValue(string strValueName);
    void SetLongValue(string strValueName, int dwValue);
    void SetStrValue(string strValueName, string strValue);
  }

  public interface IStructuredParameterStorage2
  {
    void EnterKey(string strKey);
    void LeaveKey();
    object OpenKey(string strKey);
    string GetFirstKey();
    string GetNextKey();
    ushort GetFirstValue(out string pbstrValueName);
    ushort GetNextValue(out string pbstrValueName);
    int GetLongValue(string strValueName);
    ulong GetLongLongValue(string strValueName);
    float GetFloatValue(string strValueName);
    double GetDoubleValue(string strValueName);
    string GetStrValue(string strValueName);
    object GetVariantValue(string strValueName, ushort vtWanted);
    void SetLongValue(string strValueName, int dwValue);
    void SetLongLongValue(string strValueName, ulong llValue);
    void SetFloatValue(string strValueName, float fValue);
    void SetDoubleValue(string strValueName, double fValue);
    void SetStrValue(string strValueName, string strValue);
    void SetVariantValue(string strValueName, object vValue);
  }

  public interface IStructuredParameterStorageDN
  {
    int EnterKey_r(string strKey);
    int LeaveKey_r();
    int OpenKey_r(string strKey, out object ppIUnkStructuredParameterStorage);
    int GetFirstKey_r(out string bsKeyName);
    int GetNextKey_r(out string pbsKeyName);
    int GetFirstValue_r(out string pbstrValueName, out ushort plValueType);
    int GetNextValue_r(out string pbstrValueName, out ushort plValueType);
    int GetLongValue_r(string strValueName, out int dwValue);
    int GetLongLongValue_r(string strValueName, out ulong pllValue);
    int GetFloatValue_r(string strValueName, out float pfValue);
    int GetDoubleValue_r(string strValueName, out double pfValue);
    int GetStrValue_r(string strValueName, out string strValue);
    int GetVariantValue_r(string strValueName, ushort vtWanted, out object pvValue);
    int SetLongValue_r(string strValueName, int dwValue);
    int SetLongLongValue_r(string strValueName, ulong llValue);
    int SetFloatValue_r(string strValueName, float fValue);
    int SetDoubleValue_r(string strValueName, double fValue);
    int SetStrValue_r(string strValueName, string strValue);
    int SetVariantValue_r(string strValueName, object vValue);
  }

  public interface IStructuredParameterStorageXML
  {
    int GetCDataStrValue(string strValueName, out string strValue);
    int SetCDataStrValue(string strValueName, string strValue);
  }

  public interface IStructuredParameterStorageInfo
  {
    string StoragePath { get; }
  }

  public interface IElementRemover
  {
    void DeleteKey(string bstrKeyName);
    void DeleteValue(string bstrValueName);
  }

  public interface IXmlStringStorage
  {
    void LoadFromXmlString(string xmlString, out string rootKey, out string errorDescription);
    void SaveToXmlString(string rootKey, out string xmlString, out string errorDescription);
  }

  public interface IXmlStorageControl
  {
    int AutoSaveChanges { get; set; }
    void SaveNow(out string pbstrErrorDescription);
  }

  public interface IXmlStructuredParameterStorage2
  {
    void LoadFromXmlFileEx(string file, out string rootKey, out string errorDescription);
  }
}

namespace Lornevia.CommonAndInterfaces.Interop.PersistState
{
  public interface IPersistState
  {
    void SaveState(object context, bool leavePropertiesAndFlags, object clientsEnum);
    void LoadState(object context, bool leavePropertiesAndFlags, object clientsEnum);
  }

  public interface IPersistStateDN
  {
    void SaveState_r(object context, int flags, object clientsEnum, out int result);
    void LoadState_r(object context, int flags, object clientsEnum, out int result);
  }
}
