/*
 * Wraps a COM structured parameter storage object so it can be used through IParamStg and
 * IHierarchicalParameterStg. The static factories build the COM object from a ProgID via
 * CreateStgOnCOM, optionally enter a root key, and hand back the wrapper. Reads turn a non-zero
 * result code or an exception into the caller's default, and most writes trace exceptions instead
 * of throwing. The storage holds a current key: EnterKey and LeaveKey move it. The argument-less
 * Next calls depend on a preceding First call on the same storage, so the enumeration position
 * lives in the storage object.
 */
#region Using directives

using System;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;

#endregion

namespace Lornevia.CommonAndInterfaces.Utility
{

  
  public class ParamStg : IParamStg, IHierarchicalParameterStg
  {
    /// <summary>
    /// Result code the storage returns for success; any other value is treated as failure.
    /// </summary>
    const int ResultOK = 0;
    private IStructuredParameterStorageDN _stg;

    /// <summary>
    /// The 'as' cast leaves _stg null when intf is null or does not implement the interface, and
    /// IsOk and IsNullOrEmpty then report the wrapper as empty.
    /// </summary>
    public ParamStg(object intf)
    {
      _stg = intf as IStructuredParameterStorageDN;
    }

    /// <summary>
    /// Returns null when the COM object cannot be created. The return value of EnterKey is ignored,
    /// so an unknown root leaves the wrapper at the top level.
    /// </summary>
    public static ParamStg OpenRegistryStg(string root)
    {
      try
      {
                ParamStg p = CreateStgOnCOM("Lornevia.RegistryParamStg.RegistryParameterStorage");
                if (p == null)
                    return null;
        if (!string.IsNullOrEmpty(root))
          p.EnterKey(root);
        return p;
      }
      catch (Exception e)
      {
        Trace.WriteLine(e.Message);
        return new ParamStg(null);
      }
    }

    public static ParamStg OpenMemoryStg(string root)
    {
      try
      {
                ParamStg p = CreateStgOnCOM("Lornevia.RegistryParamStg.MemoryStructuredParameterStorage");
                if (!string.IsNullOrEmpty(root))
                  p.EnterKey(root);
        return p;
      }
      catch (Exception e)
      {
        Trace.WriteLine(e.Message);
        return new ParamStg(null);
      }
    }

    /// <summary>
    /// Creates an empty XML-backed storage; unlike OpenXMLStg it loads no file.
    /// </summary>
    public static ParamStg NewXMLStg(string root)
    {
            ParamStg p = CreateStgOnCOM("XmlStg.XmlStructuredParameterStorage2");
            if (p == null)
                return null;
      if (!string.IsNullOrEmpty(root))
        p.EnterKey(root);
      return p;
    }

    public static ParamStg OpenXMLStg(string file, out string root)
    {
      // Assigned first so the out parameter has a value on the early null returns.
      root = String.Empty;
            ParamStg p = CreateStgOnCOM("XmlStg.XmlStructuredParameterStorage2");
            if (p == null)
                return null;
      // Loading needs the XML-specific interface; a storage object without it makes the method
      // return null.
      IXmlStructuredParameterStorage2 xmlIntf = p._stg as IXmlStructuredParameterStorage2;

      if (xmlIntf == null)
        return null;

      string dummy;
      // Fills root from the file. The second output is discarded. Exceptions from loading are not
      // caught here and reach the caller.
      xmlIntf.LoadFromXmlFileEx(file, out root, out dummy);
      return p;
    }

        /// <summary>
        /// True for a null reference and for a wrapper whose storage cast failed, covering both
        /// failure shapes of the factories.
        /// </summary>
        public static bool IsNullOrEmpty(ParamStg storage)
        {
            if (storage == null)
                return true;

            if (storage._stg == null)
                return true;

            return false;
        }



    #region IParamStg Members

    public int GetLongValue(string name, int defaultValue)
    {
      int result;

      try
      {
        if (_stg.GetLongValue_r(name, out result) != ResultOK)
        {
          return defaultValue;
        }
        else
        {
          return result;
        }
      }
      catch
      {
        return defaultValue;
      }
    }

    /// <summary>
    /// Reads through the integer accessor: a stored 1 gives true, 0 gives false, and a stored -1
    /// also gives false because only values above zero count.
    /// </summary>
    public bool GetBoolValue(string name, bool defaultValue)
    {
      try
      {
        int val;
        if (_stg.GetLongValue_r(name, out val) == ResultOK)
        {
          return (val > 0) ? true : false;
        }
        else
        {
          return defaultValue;
        }
      }
      catch
      {
        return defaultValue;
      }
    }

    public string GetStrValue(string name, string defaultValue)
    {
      try
      {
        string result;
        if (_stg.GetStrValue_r(name, out result) != ResultOK)
        {
          return defaultValue;
        }
        else
        {
          return result;
        }
      }
      catch
      {
        return defaultValue;
      }
    }

    public double GetDoubleValue(string name, double defaultValue)
    {
      try
      {
        double result;
        if (_stg.GetDoubleValue_r(name, out result) != ResultOK)
        {
          return defaultValue;
        }
        else
        {
          return result;
        }
      }
      catch
      {
        return defaultValue;
      }
    }

    public float GetFloatValue(string name, float defaultValue)
    {
      try
      {
        float result;
        if (_stg.GetFloatValue_r(name, out result) != ResultOK)
        {
          return defaultValue;
        }
        else
        {
          return result;
        }
      }
      catch
      {
        return defaultValue;
      }
    }

    public ulong GetLongLongValue(string name, ulong defaultValue)
    {
      try
      {
        ulong result;
        if (_stg.GetLongLongValue_r(name, out result) != ResultOK)
        {
          return defaultValue;
        }
        else
        {
          return result;
        }
      }
      catch
      {
        return defaultValue;
      }
    }


    /// <summary>
    /// wantedType is passed to the storage as its ushort code. Failure and exceptions both give
    /// null, so a stored null cannot be told apart from a missing value.
    /// </summary>
    public object GetVariantValue(string name, System.Runtime.InteropServices.VarEnum wantedType)
    {
      try
      {
        object result;

        if (_stg.GetVariantValue_r(name, (ushort) wantedType, out result) != ResultOK)
        {
          return null;
        }
        else
        {
          return result;
        }
      }
      catch
      {
        return null;
      }
    }


    public void SetLongValue(string name, int val)
    {
      try
      {
        _stg.SetLongValue_r(name, val);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
      }
    }

    public void SetBoolValue(string name, bool val)
    {
      try
      {
        // Booleans are stored as integers 1 or 0, matching what GetBoolValue reads back.
        int ival = val ? 1 : 0;
        _stg.SetLongValue_r(name, ival);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
      }
    }

    public void SetStrValue(string name, string val)
    {
      try
      {
        _stg.SetStrValue_r(name, val);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
      }
    }

    public void SetDoubleValue(string name, double val)
    {
      try
      {
        _stg.SetDoubleValue_r(name, val);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
      }
    }

    public void SetFloatValue(string name, float val)
    {
      try
      {
        _stg.SetFloatValue_r(name, val);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
      }
    }

    public void SetLongLongValue(string name, ulong val)
    {
      try
      {
        _stg.SetLongLongValue_r(name, val);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
      }
    }

    /// <summary>
    /// Moves the storage's current key down to name; later reads, writes and enumerations act
    /// relative to it until LeaveKey.
    /// </summary>
    public bool EnterKey(string name)
    {
      try
      {
        return (_stg.EnterKey_r(name) == ResultOK) ? true : false;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
        return false;
      }
    }

    public bool LeaveKey()
    {
      try
      {
        return (_stg.LeaveKey_r() == ResultOK) ? true : false;
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
        return false;
      }
    }

    /// <summary>
    /// Returns the storage object for the sub key without changing this wrapper's position, or null
    /// on failure; Clone wraps this result.
    /// </summary>
    public object OpenKey(string name)
    {
      try
      {
        object obj;
        
        if (_stg.OpenKey_r(name, out obj) == ResultOK)
        {
          return obj;
        }
        else
        {
          return null;
        }
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(e);
        return null;
      }
    }

    /// <summary>
    /// Three outcomes: the key name on success, an empty string when the storage reports a non-OK
    /// code, and null on a COMException. Other exception types are not caught. Callers such as Keys
    /// stop on both empty and null.
    /// </summary>
    public string GetFirstKey()
    {
      try
      {
        string key;

        if (_stg.GetFirstKey_r(out key) == ResultOK)
        {
          return key;
        }
        else
        {
          return String.Empty;
        }
      }
      catch (COMException ce)
      {
        System.Diagnostics.Trace.WriteLine(ce.Message);
        return null;
      }
    }

    public string GetNextKey()
    {
      try
      {
        string key;

        if (_stg.GetNextKey_r(out key) == ResultOK)
        {
          return key;
        }
        else
        {
          return String.Empty;
        }
      }
      catch (COMException)
      {
        return null;
      }
    }

    /// <summary>
    /// type stays VT_EMPTY unless the storage reports success, so failed and exhausted calls never
    /// return a stale type.
    /// </summary>
    public string GetFirstValue(out VarEnum type)
    {
      type = VarEnum.VT_EMPTY;
      try
      {
        string result;
        ushort typeUS;

        if (_stg.GetFirstValue_r(out result, out typeUS) == ResultOK)
        {
          type = (VarEnum)typeUS;
          return result;
        }
        else
        {
          return String.Empty;
        }
      }
      catch (COMException ce)
      {
        System.Diagnostics.Trace.WriteLine(ce.Message);
        return null;
      }
    }

    public string GetNextValue(out VarEnum type)
    {
      type = VarEnum.VT_EMPTY;

      try
      {
        string result;
        ushort typeUS;

        if (_stg.GetNextValue_r(out result, out typeUS) == ResultOK)
        {
          type = (VarEnum)typeUS;
          return result;
        }
        else
        {
          return String.Empty;
        }
      }
      catch (COMException ce)
      {
        System.Diagnostics.Trace.WriteLine(ce.Message);
        return null;
      }
    }

    #endregion


    #region IParamStg Members


    /// <summary>
    /// Empty when the storage does not expose the info interface, including when _stg is null.
    /// </summary>
    public string StoragePath
    {
      get
      {
                IStructuredParameterStorageInfo storageInfo = _stg as IStructuredParameterStorageInfo;
                if (storageInfo != null)
                    return storageInfo.StoragePath;
                else
                    return "";
            }
    }

    #endregion

    #region IParamStg Members

    public bool IsOk
    {
      get { return (_stg != null); }
    }

    #region IParamStg Members


    /// <summary>
    /// Each read walks the current key again from GetFirstKey. It resets the enumeration position,
    /// so it must not run in the middle of a caller's own GetFirstKey/GetNextKey loop.
    /// </summary>
    public string[] Keys
    {
      get { 
        List<string> localKeys = new List<string>();
        
        string key = GetFirstKey();

        while (!string.IsNullOrEmpty(key))
        {
          localKeys.Add(key);
          key = GetNextKey();
        }

        return localKeys.ToArray();
      }
    }

    /// <summary>
    /// Collects value names only; the type from each step is discarded.
    /// </summary>
    public string[] Values
    {
      get {
        List<string> localValues = new List<string>();
        VarEnum varEnum;
        String key = GetFirstValue(out varEnum);

        while (!string.IsNullOrEmpty(key))
        {
          localValues.Add(key);
          key = GetNextValue(out varEnum);
        }
        return localValues.ToArray();
      }
    }

    #endregion
    #endregion

    /// <summary>
    /// Storages without the XML interface fall back to a plain string read, so CData reads and
    /// writes still pair up on registry or memory storages.
    /// </summary>
    public string GetCDataStrValue(string name, string defaultValue)
    {
      try
      {
        IStructuredParameterStorageXML stgXml = _stg as IStructuredParameterStorageXML;
        if (stgXml == null)
          return GetStrValue(name, defaultValue);

        string result;
        if (stgXml.GetCDataStrValue(name, out result) == ResultOK)
        {
          return result;
        }
        else
        {
          return defaultValue;
        }
      }
      catch
      {
        return defaultValue;
      }
    }

    public void SetCDataStrValue(string name, string val)
    {
      try
      {
        IStructuredParameterStorageXML stgXml = _stg as IStructuredParameterStorageXML;
        if (stgXml == null)
          SetStrValue(name, val);
        else
          stgXml.SetCDataStrValue(name, val);
      }
      catch (Exception e)
      {
        Trace.WriteLine(e);
      }
    }

    #region IParamStg Members


    public IStructuredParameterStorageDN RAWSTG
    {
      get { return _stg; }
    }

    #endregion

    #region IParamStg Members


    public XmlNode GetNode(string name)
    {
      return null;
    }

    #endregion

    #region IHierarchicalParameterStg Members

    /// <summary>
    /// NavigateUp ignores the LeaveKey result, so a failed ascent is silent.
    /// </summary>
    bool IHierarchicalParameterStg.NavigateDown(string subStg)
    {
      return EnterKey(subStg);
    }

    void IHierarchicalParameterStg.NavigateUp()
    {
      LeaveKey();
    }

    /// <summary>
    /// When OpenKey fails the clone wraps null, and its IsOk is false.
    /// </summary>
    IHierarchicalParameterStg IHierarchicalParameterStg.Clone(string subStg)
    {
      return new ParamStg(OpenKey(subStg));
    }

    /// <summary>
    /// Yields lazily, so the enumeration position is advanced only as the caller iterates;
    /// interleaving other key enumerations on this wrapper while iterating changes what is yielded.
    /// </summary>
    IEnumerable<string> IHierarchicalParameterStg.GetSubStgs()
    {
      for(string key = GetFirstKey();!string.IsNullOrEmpty(key);key = GetNextKey())
        yield return key;
    }

    IEnumerable<string> IHierarchicalParameterStg.GetValues()
    {
      VarEnum varEnum;
      for (string key = GetFirstValue(out varEnum); !string.IsNullOrEmpty(key); key = GetNextValue(out varEnum))
        yield return key;
    }

    double IHierarchicalParameterStg.GetValue(string name, double defValue)
    {
      return GetDoubleValue(name, defValue);
    }

    float IHierarchicalParameterStg.GetValue(string name, float defValue)
    {
      return GetFloatValue(name, defValue);
    }

    string IHierarchicalParameterStg.GetValue(string name, string defValue)
    {
      return GetStrValue(name, defValue);
    }

    int IHierarchicalParameterStg.GetValue(string name, int defValue)
    {
      return GetLongValue(name, defValue);
    }

    bool IHierarchicalParameterStg.GetValue(string name, bool defValue)
    {
      return GetBoolValue(name, defValue);
    }

    /// <summary>
    /// Unlike the SetXxxValue methods, these overloads do not catch exceptions and report the
    /// storage's result code as a boolean.
    /// </summary>
    bool IHierarchicalParameterStg.SetValue(string name, string value)
    {
      if (_stg.SetStrValue_r(name, value) != ResultOK)
      {
        return false;
      }
      else
      {
        return true;
      }
    }

    bool IHierarchicalParameterStg.SetValue(string name, double value)
    {
      if (_stg.SetDoubleValue_r(name, value) != ResultOK)
      {
        return false;
      }
      else
      {
        return true;
      }
    }

    bool IHierarchicalParameterStg.SetValue(string name, float value)
    {
      if (_stg.SetFloatValue_r(name, value) != ResultOK)
      {
        return false;
      }
      else
      {
        return true;
      }
    }

    bool IHierarchicalParameterStg.SetValue(string name, int value)
    {
      if (_stg.SetLongValue_r(name, value) != ResultOK)
      {
        return false;
      }
      else
      {
        return true;
      }
    }

    bool IHierarchicalParameterStg.SetValue(string name, bool value)
    {
      if (_stg.SetLongValue_r(name, value ? 1 : 0) != ResultOK)
      {
        return false;
      }
      else
      {
        return true;
      }
    }
    
    /// <summary>
    /// The getter returns an empty string for a missing value. The setter resolves to the string
    /// SetValue overload and ignores its result.
    /// </summary>
    string IHierarchicalParameterStg.this[string valueName]
    {
      get
      {
        return ((IHierarchicalParameterStg)this).GetValue(valueName, "");
      }
      set 
      {
        ((IHierarchicalParameterStg)this).SetValue(valueName, value);
      }
    }

    bool IHierarchicalParameterStg.ContainsValue(string name)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    bool IHierarchicalParameterStg.ContainsSubStg(string name)
    {
      throw new Exception("The method or operation is not implemented.");
    }

    object IHierarchicalParameterStg.RawSTG
    {
      get { return _stg; }
    }

    string IHierarchicalParameterStg.StoragePath
    {
      get { return StoragePath; }
    }

    XmlNode IHierarchicalParameterStg.CurrentNode
    {
      get { return null; }
    }


    #endregion

        /// <summary>
        /// Any creation exception becomes null so that the factories can test for it instead of
        /// catching.
        /// </summary>
        private static ParamStg CreateStgOnCOM(string progID)
        {
            try
            {
                return new ParamStg(Instantiator.CreateInstanceFromProgID<IStructuredParameterStorageDN>(progID));
            }
            catch (Exception)
            {
                return null;
            }
        }
  }
}
