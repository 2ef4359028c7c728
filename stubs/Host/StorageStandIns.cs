// Stand-ins for the larger system's three structured storage COM classes, found by their ProgIDs through
// Instantiator: an XML file storage and an in-memory storage, which hand on to XmlStructuredStorage, and a storage on
// the registry (Microsoft.Win32.Registry, below HKEY_CURRENT_USER).
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.Utility;
using Microsoft.Win32;

namespace XmlStg
{
  /// <summary>Stand-in for the XML file storage class: starts empty, LoadFromXmlFileEx loads a file.</summary>
  [ProgId("XmlStg.XmlStructuredParameterStorage2")]
  public class XmlStructuredParameterStorage2 : XmlStructuredStorage, IXmlStructuredParameterStorage2
  {
    public XmlStructuredParameterStorage2()
    {
      string error;
      int result;
      InitializeEmpty(null, out error, out result);
    }

    public void LoadFromXmlFileEx(string file, out string rootKey, out string errorDescription)
    {
      int result;
      LoadFromXmlFile(file, out errorDescription, out result);
      rootKey = result == 0 ? CurrentNode.Name : string.Empty;
    }
  }
}

namespace Lornevia.RegistryParamStg
{
  /// <summary>Stand-in for the in-memory storage class.</summary>
  [ProgId("Lornevia.RegistryParamStg.MemoryStructuredParameterStorage")]
  public class MemoryStructuredParameterStorage : XmlStg.XmlStructuredParameterStorage2
  {
  }

  /// <summary>Stand-in for the registry storage class: keys and values below HKEY_CURRENT_USER.</summary>
  [ProgId("Lornevia.RegistryParamStg.RegistryParameterStorage")]
  public class RegistryParameterStorage : IStructuredParameterStorageDN
  {
    private const int ResultOK = 0;
    private const int ResultError = -1;
    private string path;
    private string[] keyNames;
    private string[] valueNames;
    private int keyIndex;
    private int valueIndex;

    public RegistryParameterStorage() : this(string.Empty)
    {
    }

    private RegistryParameterStorage(string path)
    {
      this.path = path;
    }

    private RegistryKey Open()
    {
      return Registry.CurrentUser.CreateSubKey(path);
    }

    private string Child(string name)
    {
      return path.Length == 0 ? name : path + "\\" + name;
    }

    public int EnterKey_r(string strKey)
    {
      if (string.IsNullOrEmpty(strKey))
        return ResultError;
      path = Child(strKey);
      Open().Close();
      return ResultOK;
    }

    public int LeaveKey_r()
    {
      if (path.Length == 0)
        return ResultError;
      int last = path.LastIndexOf('\\');
      path = last < 0 ? string.Empty : path.Substring(0, last);
      return ResultOK;
    }

    public int OpenKey_r(string strKey, out object storage)
    {
      storage = null;
      if (string.IsNullOrEmpty(strKey))
        return ResultError;
      var child = new RegistryParameterStorage(Child(strKey));
      child.Open().Close();
      storage = child;
      return ResultOK;
    }

    public int GetFirstKey_r(out string name)
    {
      using (RegistryKey key = Open())
        keyNames = key.GetSubKeyNames();
      keyIndex = 0;
      return GetNextKey_r(out name);
    }

    public int GetNextKey_r(out string name)
    {
      name = keyNames != null && keyIndex < keyNames.Length ? keyNames[keyIndex++] : string.Empty;
      return name.Length > 0 ? ResultOK : ResultError;
    }

    public int GetFirstValue_r(out string name, out ushort valueType)
    {
      using (RegistryKey key = Open())
        valueNames = key.GetValueNames();
      valueIndex = 0;
      return GetNextValue_r(out name, out valueType);
    }

    public int GetNextValue_r(out string name, out ushort valueType)
    {
      name = string.Empty;
      valueType = (ushort)VarEnum.VT_EMPTY;
      if (valueNames == null || valueIndex >= valueNames.Length)
        return ResultError;
      name = valueNames[valueIndex++];
      object value = Read(name);
      valueType = (ushort)(value is int ? VarEnum.VT_I4 : value is long ? VarEnum.VT_UI8 : VarEnum.VT_BSTR);
      return ResultOK;
    }

    private object Read(string name)
    {
      using (RegistryKey key = Open())
        return key.GetValue(name);
    }

    private int Write(string name, object value, RegistryValueKind kind)
    {
      using (RegistryKey key = Open())
        key.SetValue(name, value, kind);
      return ResultOK;
    }

    private int Get<T>(string name, Func<object, T> convert, out T value)
    {
      value = default(T);
      object raw = Read(name);
      if (raw == null)
        return ResultError;
      try
      {
        value = convert(raw);
        return ResultOK;
      }
      catch (Exception)
      {
        return ResultError;
      }
    }

    public int GetLongValue_r(string name, out int value)
    {
      return Get(name, raw => Convert.ToInt32(raw, CultureInfo.InvariantCulture), out value);
    }

    public int GetLongLongValue_r(string name, out ulong value)
    {
      return Get(name, raw => raw is long ? unchecked((ulong)(long)raw) : Convert.ToUInt64(raw, CultureInfo.InvariantCulture), out value);
    }

    public int GetFloatValue_r(string name, out float value)
    {
      return Get(name, raw => Convert.ToSingle(raw, CultureInfo.InvariantCulture), out value);
    }

    public int GetDoubleValue_r(string name, out double value)
    {
      return Get(name, raw => Convert.ToDouble(raw, CultureInfo.InvariantCulture), out value);
    }

    public int GetStrValue_r(string name, out string value)
    {
      return Get(name, raw => Convert.ToString(raw, CultureInfo.InvariantCulture), out value);
    }

    public int GetVariantValue_r(string name, ushort vtWanted, out object value)
    {
      Type wanted = vtWanted == (ushort)VarEnum.VT_I4 ? typeof(int) : vtWanted == (ushort)VarEnum.VT_R8 ? typeof(double)
        : vtWanted == (ushort)VarEnum.VT_R4 ? typeof(float) : vtWanted == (ushort)VarEnum.VT_UI8 ? typeof(ulong) : typeof(string);
      return Get(name, raw => Convert.ChangeType(raw, wanted, CultureInfo.InvariantCulture), out value);
    }

    public int SetLongValue_r(string name, int value)
    {
      return Write(name, value, RegistryValueKind.DWord);
    }

    public int SetLongLongValue_r(string name, ulong value)
    {
      return Write(name, unchecked((long)value), RegistryValueKind.QWord);
    }

    public int SetFloatValue_r(string name, float value)
    {
      return SetStrValue_r(name, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public int SetDoubleValue_r(string name, double value)
    {
      return SetStrValue_r(name, value.ToString("R", CultureInfo.InvariantCulture));
    }

    public int SetStrValue_r(string name, string value)
    {
      return Write(name, value ?? string.Empty, RegistryValueKind.String);
    }

    public int SetVariantValue_r(string name, object value)
    {
      if (value is int)
        return SetLongValue_r(name, (int)value);
      return SetStrValue_r(name, Convert.ToString(value, CultureInfo.InvariantCulture));
    }
  }
}
