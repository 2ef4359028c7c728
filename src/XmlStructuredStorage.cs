/*
 * Wraps one XML document as a hierarchical parameter store behind many COM and managed interfaces.
 * A cursor (currentNode) moves down and up through elements. Values live mostly as attributes of
 * the current element, while string values starting with '<' live as CDATA child elements. Most
 * public and interface members end in the explicit IStructuredParameterStorageDN methods ending in
 * _r, which escape names, read or write the XML and return 0 or -1. Legacy 'parameter' children
 * are moved into attributes when read. Writes can be mirrored into an attached write-only storage,
 * and Merge walks two storages recursively under optional rules.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.Logging;

using NLog;
using NLog.Config;

namespace Lornevia.CommonAndInterfaces.Utility
{
   /// <summary>
   /// Implements IStructuredParameterStorage and IXmlStructuredStorage.
   /// </summary>
   [Guid("CA334128-8706-4f66-8DA9-B3F5D208EE21")]
   [ProgId("Lornevia.CommonAndInterfaces.Utility.XmlStructuredStorage")]
   [ComVisible(true)]
   public class XmlStructuredStorage:
      IStructuredParameterStorage,
      IStructuredParameterStorage2,
      IStructuredParameterStorageXML,
      IStructuredParameterStorageInfo,
      IStructuredParameterStorageDN,
      IElementRemover,
      IXmlStringStorage,
      IParamStg,
      IHierarchicalParameterStg3,
      IHierarchicalParameterStg2,
      IHierarchicalParameterStg,
      Interop.StructuredParameterStorage.IXmlStructuredStorage4,
      Interop.StructuredParameterStorage.IXmlStructuredStorage3,
      Interop.StructuredParameterStorage.IXmlStructuredStorage2,
      Interop.StructuredParameterStorage.IXmlStructuredStorage,
      Interop.StructuredParameterStorage.IXmlStorageControl
   {

      #region Fields & Members

      /// <summary>S_OK.</summary>
      private const int ResultOK = 0;

      /// <summary>Error return values.</summary>
      private const int ResultError = -1;

      /// <summary>E_FAIL</summary>
      private const int E_FAIL = unchecked((int)0x80004005);

      /// <summary>
      /// Separator used when an array is stored as one string value: {1, 2, 3} is stored as "1;2;3"
      /// and split on this character again when read.
      /// </summary>
      private const char ArrayDelimiter = ';';

      /// <summary>
      /// Holds the XML document. Instances made by OpenKey, FindNode, AppendNode and the internal
      /// constructor share the same manager, so they all read and write one document.
      /// </summary>
      private XmlStructuredDocumentManager manager;
      /// <summary>
      /// Cursor of this instance: the element whose attributes are the values and whose child
      /// elements are the keys at the current level. It stays null when loading threw, which IsOk
      /// reports.
      /// </summary>
      private XmlNode currentNode;
      /// <summary>
      /// Index of the next attribute to report during value enumeration; GetFirstValue_r resets it
      /// to 0.
      /// </summary>
      private int attributeEnumerationIndex;
      /// <summary>
      /// Child element last reached by key enumeration. EnterKey_r and OpenKey_r use it as a
      /// shortcut when it matches the wanted key, and DeleteSubStorage falls back to it. Nested
      /// enumerations on one instance must therefore save and restore it.
      /// </summary>
      private XmlNode currentChildEnumNode;
      /// <summary>
      /// Next child to inspect in the CDATA phase of value enumeration.
      /// </summary>
      private XmlNode currentCDataEnumNode;
      /// <summary>
      /// Legacy 'parameter' children captured when value enumeration starts.
      /// parameterNodeEnumeratorIndex points to the next one, and while it is 0 the attribute phase
      /// is still active.
      /// </summary>
      private XmlNodeList parameterNodeEnumeratorList;
      private int parameterNodeEnumeratorIndex;

      /// <summary>
      /// Result of the last load through the manager. A false result does not by itself clear
      /// currentNode.
      /// </summary>
      private bool loadResult = false;

      /// <summary>
      /// A non-zero value makes each typed write save at once through CheckAutoSave; zero only
      /// marks contentChanged.
      /// </summary>
      private int autoSaveChanges = 0;
      /// <summary>
      /// Set by CheckAutoSave when a write was not saved and cleared after an auto-save. Each
      /// instance keeps its own copy.
      /// </summary>
      private bool contentChanged = false;
      /// <summary>
      /// Maps a node entered through an IDREF to the element it was entered from. LeaveKey_r uses
      /// this to return to the referring level instead of the referenced node's XML parent. Created
      /// on first use.
      /// </summary>
      private Dictionary<XmlNode, XmlNode> xrefParents;

      /// <summary>
      /// Chooses which storage an auto-save writes: the attached copy when true, this one when
      /// false. Mirroring of writes depends only on attachedWriteOnlyStorageCopy being set, not on
      /// this flag.
      /// </summary>
      private bool useWriteOnlyCopy = false;
      /// <summary>
      /// Second storage that receives every value write, value delete, key delete and appended
      /// storage made here. It is first navigated to the same StoragePath, so it ends up holding
      /// only what was written, under the same paths.
      /// </summary>
      private XmlStructuredStorage attachedWriteOnlyStorageCopy;

      #endregion

      #region Constructor

      /// <summary>Standard non-valued constructor</summary>
      public XmlStructuredStorage()
      {
      }

      /// <summary>Constructor used internally for building the object tree</summary>
      /// <param name="node"></param>
      /// <param name="src"></param>
      internal XmlStructuredStorage(XmlNode node, XmlStructuredStorage src)
      {
         // The new instance shares the document, auto-save setting and write-only copy of src. It
         // starts with its own cursor, empty enumeration state and no xref history.
         currentNode = node;
         manager = src.manager;

         autoSaveChanges = src.autoSaveChanges;
         // Copied by value, so later changes in either instance do not reach the other.
         contentChanged = src.contentChanged;

         useWriteOnlyCopy = src.useWriteOnlyCopy;
         attachedWriteOnlyStorageCopy = src.attachedWriteOnlyStorageCopy;
      }

      #endregion

      #region Static

      /// <summary>Create from file</summary>
      /// <param name="file"></param>
      /// <returns></returns>
      public static XmlStructuredStorage CreateFromFile(string file)
      {
         // Any exception during loading yields null. A load that merely returns false still gives
         // an instance positioned at the manager's root node.
         XmlStructuredStorage result = new XmlStructuredStorage();
         result.manager = new XmlStructuredDocumentManager();
         try
         {
            result.loadResult = result.manager.LoadFile(file);
            result.currentNode = result.manager.RootNode;
         }
         catch (Exception)
         {
            result = null;
         }
         return result;
      }

      /// <summary>Create from plain xml string</summary>
      /// <param name="xml"></param>
      /// <returns></returns>
      public static XmlStructuredStorage CreateFromString(string xml)
      {
         // Unlike CreateFromFile, an exception here is swallowed and the instance is still
         // returned. currentNode then stays null, so IsOk reports false.
         XmlStructuredStorage result = new XmlStructuredStorage();
         result.manager = new XmlStructuredDocumentManager();
         try
         {
            result.loadResult = result.manager.LoadString(xml);
            result.currentNode = result.manager.RootNode;
         }
         catch (Exception)
         {
         }
         return result;
      }

      /// <summary>Create empty</summary>
      /// <returns></returns>
      public static XmlStructuredStorage CreateEmpty()
      {
         // No exception handling here: failures from the manager propagate to the caller.
         XmlStructuredStorage result = new XmlStructuredStorage();
         result.manager = new XmlStructuredDocumentManager();
         result.manager.InitializeEmpty();
         result.currentNode = result.manager.RootNode;
         return result;
      }

      #endregion

      #region Dumping

      /// <summary></summary>
      /// <param name="file"></param>
      /// <returns></returns>
      public bool Save(string file)
      {
         // Always returns true; errors from the manager surface as exceptions instead.
         manager.SaveFile(file);
         return true;
      }

      /// <summary></summary>
      /// <returns></returns>
      public string Save()
      {
         // Serializes the whole document, wherever the cursor stands.
         return manager.SaveString();
      }

      #endregion Region

      #region Properties

      /// <summary>The current node</summary>
      public XmlNode CurrentNode
      {
         get
         {
            return currentNode;
         }
      }

      /// <summary>StoragePath</summary>
      public string StoragePath
      {
         get
         {
            // Walks from the cursor up to the root. Each level contributes its 'name' attribute
            // or, lacking one, its element name, and levels are joined by backslashes. Example:
            // cursor on <Axis name="X"> under <Motor> under a root <Root> without a name attribute
            // gives "Root\Motor\X".
            string result = string.Empty;

            // path is build from the nodes. Normally only the last node name is necessary,
            // but some skipping might occurr, e.g. of the variable "parameter". The "name"
            // attribute must then be used for identification

            for (XmlNode node = currentNode; node != null; node = node.ParentNode)
            {
               if (!string.IsNullOrEmpty(node.Name))
               {
                  string curNode = string.Empty;

                  // check if the node specify another identification attribute
                  XmlNode IdEntry = node.Attributes.GetNamedItem("name");
                  if (IdEntry != null)
                  {
                     curNode = IdEntry.Value;
                  }
                  else
                  {
                     curNode = node.Name;
                  }

                  // Prepends, because the walk runs from the cursor upwards.
                  if (!string.IsNullOrEmpty(result))
                  {
                     curNode = curNode + @"\" + result;
                  }
                  result = curNode;
               }

               // stop when root is reached
               if (node == manager.RootNode)
               {
                  break;
               }
            }

            // Escape tokens are turned back into characters, so "My__nbsp--Key" appears as "My
            // Key". NavigateToNode relies on this when it re-enters each token through EnterKey,
            // which escapes again.
            result = Escape2NormalChars(result);

            return result;
         }
      }

      /// <summary>IsOk: false also when the xml could not be loaded</summary>
      public bool IsOk
      {
         get
         {
            return manager != null && currentNode != null;
         }
      }

      /// <summary>Get all keys at this "level"</summary>
      public string[] Keys
      {
         get
         {
            // Stops at the first empty or null key name. It moves this instance's key-enumeration
            // position, so it must not be read in the middle of another key enumeration on the
            // same instance.
            List<string> result = new List<string>();
            for (string elm = GetFirstKey(); !string.IsNullOrEmpty(elm); elm = GetNextKey())
               result.Add(elm);
            return result.ToArray();
         }
      }

      /// <summary>RawStg</summary>
      public IStructuredParameterStorageDN RAWSTG
      {
         // Exposes this object as IStructuredParameterStorageDN so the typed wrappers reach the
         // explicit _r implementations.
         get { return this; }
      }

      #endregion

      #region Merge methods

      /// <summary></summary>
      /// <param name="from"></param>
      /// <returns></returns>
      public bool Merge(Interop.StructuredParameterStorage.IXmlStructuredStorage from)
      {
         // Clears rules left by an earlier Merge, so this merge runs without rules. MergeNode
         // casts the source to XmlStructuredStorage, so from must be an instance of this class.
         manager.SetMergeRules(null);
         IHierarchicalParameterStg3 fromStg = from as IHierarchicalParameterStg3;
         return MergeNode(fromStg, this);
      }

      /// <summary></summary>
      /// <param name="from"></param>
      /// <param name="mergeRules"></param>
      /// <returns></returns>
      public bool Merge(XmlStructuredStorage from, List<MergeRule> mergeRules)
      {
         // The rules are stored in this storage's manager. MergeNode looks them up by the source
         // storage's StoragePath.
         manager.SetMergeRules(mergeRules);
         return MergeNode(from, this);
      }

      #endregion

      #region  Attahment and sync of read/write copies

      /// <summary>SetAssociatedWriteOnlyStorage</summary>
      /// <param name="stg"></param>
      /// <returns></returns>
      public bool SetAssociatedWriteOnlyStorage(XmlStructuredStorage stg)
      {
         // Instances created afterwards through OpenKey and the internal constructor inherit this
         // copy; child instances created earlier do not.
         attachedWriteOnlyStorageCopy = stg;
         useWriteOnlyCopy = true;
         return true;
      }

      /// <summary></summary>
      public bool UseWriteOnlyCopy
      {
         get
         {
            return useWriteOnlyCopy;
         }
         set
         {
            // Setting true replaces any attached copy with a fresh empty storage. Setting false
            // leaves the copy attached, so writes are still mirrored into it.
            useWriteOnlyCopy = value;
            if (useWriteOnlyCopy)
            {
               attachedWriteOnlyStorageCopy = CreateEmpty();
            }
         }
      }

      /// <summary></summary>
      /// <param name="file"></param>
      public void SaveWriteOnlyToXmlFile(string file)
      {
         // Nothing is written when no copy is attached.
         if (attachedWriteOnlyStorageCopy != null)
         {
            attachedWriteOnlyStorageCopy.Save(file);
         }
      }
      #endregion

      #region Value Getters/Setters

      /// <summary>Get Int32</summary>
      /// <param name="name"></param>
      /// <param name="defaultValue"></param>
      /// <returns></returns>
      public int GetLongValue(string name, int defaultValue)
      {
         // Returns defaultValue when the value is missing or empty, or when any exception occurs.
         // A present value that does not parse as Int32 gives 0 instead, because GetValueFromStr
         // reports success for any non-empty string.
         try
         {
            int result;

            if (RAWSTG.GetLongValue_r(name, out result) == ResultOK)
            {
               return result;
            }
            return defaultValue;
         }
         catch
         {
            return defaultValue;
         }
      }

      /// <summary>Get bool</summary>
      /// <param name="name"></param>
      /// <param name="defaultValue"></param>
      /// <returns></returns>
      public bool GetBoolValue(string name, bool defaultValue)
      {
         try
         {
            int result;

            if (RAWSTG.GetLongValue_r(name, out result) == ResultOK)
            {
               // Only values above zero are true: "1" gives true, while "0" and "-1" give false.
               // "true" also gives false, because it does not parse as an integer.
               return result > 0;
            }
            return defaultValue;
         }
         catch
         {
            return defaultValue;
         }
      }

      /// <summary>Get string</summary>
      /// <param name="name"></param>
      /// <param name="defaultValue"></param>
      /// <returns></returns>
      public string GetStrValue(string name, string defaultValue)
      {
         try
         {
            string result;
            // Goes through GetStrValue_r, so the value may come from an attribute, a migrated
            // 'parameter' node or a CDATA child element.
            if (RAWSTG.GetStrValue_r(name, out result) == ResultOK)
            {
               return result;
            }
            return defaultValue;
         }
         catch
         {
            return defaultValue;
         }
      }

      /// <summary>Get double</summary>
      /// <param name="name"></param>
      /// <param name="defaultValue"></param>
      /// <returns></returns>
      public double GetDoubleValue(string name, double defaultValue)
      {
         try
         {
            double result;
            // Parsed with the invariant culture, so "2.5" reads as 2.5 whatever the thread
            // culture.
            if (RAWSTG.GetDoubleValue_r(name, out result) == ResultOK)
            {
               return result;
            }
            return defaultValue;
         }
         catch
         {
            return defaultValue;
         }
      }

      /// <summary>Get float</summary>
      /// <param name="name"></param>
      /// <param name="defaultValue"></param>
      /// <returns></returns>
      public float GetFloatValue(string name, float defaultValue)
      {
         try
         {
            float result;
            if (RAWSTG.GetFloatValue_r(name, out result) == ResultOK)
            {
               return result;
            }
            return defaultValue;
         }
         catch
         {
            return defaultValue;
         }
      }

      /// <summary>Get UInt64</summary>
      /// <param name="name"></param>
      /// <param name="defaultValue"></param>
      /// <returns></returns>
      public UInt64 GetLongLongValue(string name, UInt64 defaultValue)
      {
         try
         {
            UInt64 result;
            if (RAWSTG.GetLongLongValue_r(name, out result) == ResultOK)
            {
               return result;
            }
            return defaultValue;
         }
         catch
         {
            return defaultValue;
         }
      }

      /// <summary>Get value of variant type</summary>
      /// <param name="name"></param>
      /// <param name="wantedType"></param>
      /// <returns></returns>
      public object GetVariantValue(string name, VarEnum wantedType)
      {
         try
         {
            object result = null;
            // Returns null both for a missing value and for a wanted type that GetVariantValue_r
            // does not handle.
            if (RAWSTG.GetVariantValue_r(name, (ushort)wantedType, out result) == ResultOK)
            {
               return result;
            }
            return null;
         }
         catch
         {
            return null;
         }
      }

      /// <summary>Set Int32</summary>
      /// <param name="name"></param>
      /// <param name="val"></param>
      public void SetLongValue(string name, int val)
      {
         try
         {
            // Setters report failures only to the trace output; the caller gets no indication.
            RAWSTG.SetLongValue_r(name, val);
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
         }
      }

      /// <summary>Set bool</summary>
      /// <param name="name"></param>
      /// <param name="val"></param>
      public void SetBoolValue(string name, bool val)
      {
         try
         {
            // Stored as 1 or 0, which GetBoolValue reads back through the integer path.
            RAWSTG.SetLongValue_r(name, val ? 1 : 0);
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
         }
      }

      /// <summary>Set string</summary>
      /// <param name="name"></param>
      /// <param name="val"></param>
      public void SetStrValue(string name, string val)
      {
         try
         {
            // A string starting with '<' is stored as a CDATA element rather than an attribute;
            // see SetStrValue_r.
            RAWSTG.SetStrValue_r(name, val);
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
         }
      }

      /// <summary>Set double</summary>
      /// <param name="name"></param>
      /// <param name="val"></param>
      public void SetDoubleValue(string name, double val)
      {
         try
         {
            RAWSTG.SetDoubleValue_r(name, val);
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
         }
      }

      /// <summary>Set float</summary>
      /// <param name="name"></param>
      /// <param name="val"></param>
      public void SetFloatValue(string name, float val)
      {
         try
         {
            RAWSTG.SetFloatValue_r(name, val);
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
         }
      }

      /// <summary>Set UInt64</summary>
      /// <param name="name"></param>
      /// <param name="val"></param>
      public void SetLongLongValue(string name, UInt64 val)
      {
         try
         {
            RAWSTG.SetLongLongValue_r(name, val);
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
         }
      }

      #endregion

      #region IStructuredParameterStorageDN

      /// <summary>EnterKey</summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public bool EnterKey(string name)
      {
         try
         {
            // True for any non-empty name that does not throw, because EnterKey_r creates a
            // missing key instead of failing.
            return RAWSTG.EnterKey_r(name) == ResultOK;
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
            return false;
         }
      }

      /// <summary>LeaveKey</summary>
      /// <returns></returns>
      public bool LeaveKey()
      {
         try
         {
            // Goes to the referring element after an IDREF entry, otherwise to the XML parent; the
            // attached copy follows when it stands at the same path.
            return RAWSTG.LeaveKey_r() == ResultOK;
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
            return false;
         }
      }

      /// <summary>OpenKey</summary>
      /// <param name="name"></param>
      /// <returns></returns>
      public object OpenKey(string name)
      {
         try
         {
            // The returned storage is a separate instance at the child and shares this document. A
            // missing key is created in the document first.
            object obj;
            if (RAWSTG.OpenKey_r(name, out obj) == ResultOK)
            {
               return obj;
            }
            return null;
         }
         catch (Exception ex)
         {
            Trace.WriteLine(ex);
            return null;
         }
      }

      /// <summary>GetFirstKey - use only within IEnumerable loops</summary>
      /// <returns></returns>
      public string GetFirstKey()
      {
         try
         {
            // Three outcomes: the key name, an empty string when there are no keys, or null after
            // a COMException. The loops in this class stop on both empty and null.
            string result;
            if (RAWSTG.GetFirstKey_r(out result) == ResultOK)
            {
               return result;
            }
            return string.Empty;
         }
         catch (COMException ex)
         {
            Trace.WriteLine(ex.Message);
            return null;
         }
      }

      /// <summary>GetNextKey</summary>
      /// <returns></returns>
      public string GetNextKey()
      {
         try
         {
            string result;
            // Continues from the position left by the last GetFirstKey or GetNextKey call on this
            // instance.
            if (RAWSTG.GetNextKey_r(out result) == ResultOK)
            {
               return result;
            }
            return string.Empty;
         }
         catch (COMException)
         {
            return null;
         }
      }

      /// <summary>GetFirstValue - use only within IEnumerable loops</summary>
      /// <param name="type"></param>
      /// <returns></returns>
      public string GetFirstValue(out VarEnum type)
      {
         // type is filled only on success and otherwise stays VT_EMPTY. The _r enumerator never
         // sets a type code, so a successful call reports 0 as well, which is VT_EMPTY.
         type = VarEnum.VT_EMPTY;
         try
         {
            string result;
            ushort valueType;
            if (RAWSTG.GetFirstValue_r(out result, out valueType) == ResultOK)
            {
               type = (VarEnum)valueType;
               return result;
            }
            return string.Empty;
         }
         catch (COMException ex)
         {
            Trace.WriteLine(ex.Message);
            return null;
         }
      }

      /// <summary>GetNextValue</summary>
      /// <param name="type"></param>
      /// <returns></returns>
      public string GetNextValue(out VarEnum type)
      {
         type = VarEnum.VT_EMPTY;
         try
         {
            string result;
            ushort valueType;
            if (RAWSTG.GetNextValue_r(out result, out valueType) == ResultOK)
            {
               type = (VarEnum)valueType;
               return result;
            }
            return string.Empty;
         }
         catch (COMException ex)
         {
            Trace.WriteLine(ex.Message);
            return null;
         }
      }

      /// <summary></summary>
      public string[] Values
      {
         get
         {
            // Collects value names, not values, and stops at the first empty name.
            List<string> result = new List<string>();
            VarEnum type;
            for (string elm = GetFirstValue(out type); !string.IsNullOrEmpty(elm);
                                                     elm = GetNextValue(out type))
            {
               result.Add(elm);
            }
            return result.ToArray();
         }
      }

      /// <summary></summary>
      public IEnumerable<string> ValueNames
      {
         get
         {
            // Lazy: each step advances this instance's shared value enumeration, so starting
            // another value enumeration on the same instance restarts the sequence.
            VarEnum ve;
            string name = GetFirstValue(out ve);
            while (!string.IsNullOrEmpty(name))
            {
               yield return name;
               name = GetNextValue(out ve);
            }
         }
      }

      #endregion

      #region IStructuredParameterStorage

      /// <summary>
      /// These COM-facing members ignore the _r result codes for navigation and setters.
      /// </summary>
      void IStructuredParameterStorage.EnterKey(string strKey)
      {
         RAWSTG.EnterKey_r(strKey);
      }

      void IStructuredParameterStorage.LeaveKey()
      {
         RAWSTG.LeaveKey_r();
      }

      object IStructuredParameterStorage.OpenKey(string strKey)
      {
         object obj;
         RAWSTG.OpenKey_r(strKey, out obj);
         return obj;
      }

      /// <summary>
      /// The end of enumeration is signalled by a COMException carrying E_FAIL, not by an empty
      /// name.
      /// </summary>
      string IStructuredParameterStorage.GetFirstKey()
      {
         string result;
         if (RAWSTG.GetFirstKey_r(out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         // ThrowExceptionForHR throws for a failure code such as E_FAIL, so this return only
         // completes the method.
         return result;
      }

      string IStructuredParameterStorage.GetNextKey()
      {
         string result;
         if (RAWSTG.GetNextKey_r(out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         return result;
      }

      /// <summary>
      /// Returns the value type code, which the _r enumerator always leaves at 0.
      /// </summary>
      int IStructuredParameterStorage.GetFirstValue(out string pbstrValueName)
      {
         ushort result;
         if (RAWSTG.GetFirstValue_r(out pbstrValueName, out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         return result;
      }

      int IStructuredParameterStorage.GetNextValue(out string pbstrValueName)
      {
         ushort result;
         if (RAWSTG.GetNextValue_r(out pbstrValueName, out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         return result;
      }

      /// <summary>
      /// A missing value throws MissingFieldException; a present but unparsable value returns 0.
      /// </summary>
      int IStructuredParameterStorage.GetLongValue(string strValueName)
      {
         int result;
         if (RAWSTG.GetLongValue_r(strValueName, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      string IStructuredParameterStorage.GetStrValue(string strValueName)
      {
         string result;
         if (RAWSTG.GetStrValue_r(strValueName, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      void IStructuredParameterStorage.SetLongValue(string strValueName, int dwValue)
      {
         RAWSTG.SetLongValue_r(strValueName, dwValue);
      }

      void IStructuredParameterStorage.SetStrValue(string strValueName, string strValue)
      {
         RAWSTG.SetStrValue_r(strValueName, strValue);
      }

      #endregion

      #region IStructuredParameterStorage2

      void IStructuredParameterStorage2.EnterKey(string strKey)
      {
         RAWSTG.EnterKey_r(strKey);
      }

      double IStructuredParameterStorage2.GetDoubleValue(string strValueName)
      {
         double result;
         if (RAWSTG.GetDoubleValue_r(strValueName, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      string IStructuredParameterStorage2.GetFirstKey()
      {
         string result;
         if (RAWSTG.GetFirstKey_r(out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         return result;
      }

      UInt16 IStructuredParameterStorage2.GetFirstValue(out string pbstrValueName)
      {
         ushort result;
         if (RAWSTG.GetFirstValue_r(out pbstrValueName, out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         return result;
      }

      float IStructuredParameterStorage2.GetFloatValue(string strValueName)
      {
         float result;
         if (RAWSTG.GetFloatValue_r(strValueName, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      UInt64 IStructuredParameterStorage2.GetLongLongValue(string strValueName)
      {
         UInt64 result;
         if (RAWSTG.GetLongLongValue_r(strValueName, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      int IStructuredParameterStorage2.GetLongValue(string strValueName)
      {
         int result;
         if (RAWSTG.GetLongValue_r(strValueName, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      string IStructuredParameterStorage2.GetNextKey()
      {
         string result;
         if (RAWSTG.GetNextKey_r(out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         return result;
      }

      UInt16 IStructuredParameterStorage2.GetNextValue(out string pbstrValueName)
      {
         ushort result;
         if (RAWSTG.GetNextValue_r(out pbstrValueName, out result) == ResultOK)
         {
            return result;
         }
         Marshal.ThrowExceptionForHR(E_FAIL, new IntPtr(-1));
         return result;
      }

      string IStructuredParameterStorage2.GetStrValue(string strValueName)
      {
         string result;
         if (RAWSTG.GetStrValue_r(strValueName, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      /// <summary>
      /// An unsupported vtWanted also ends in MissingFieldException, because GetVariantValue_r
      /// returns the error code for it.
      /// </summary>
      object IStructuredParameterStorage2.GetVariantValue(string strValueName, UInt16 vtWanted)
      {
         object result;
         if (RAWSTG.GetVariantValue_r(strValueName, vtWanted, out result) != ResultOK)
         {
            throw new MissingFieldException(strValueName + " not found");
         }
         return result;
      }

      void IStructuredParameterStorage2.LeaveKey()
      {
         RAWSTG.LeaveKey_r();
      }

      /// <summary>
      /// Null only for an empty key. Otherwise this is a child storage, and a missing child is
      /// created first.
      /// </summary>
      object IStructuredParameterStorage2.OpenKey(string strKey)
      {
         object ppIUnkStructuredParameterStorage;
         RAWSTG.OpenKey_r(strKey, out ppIUnkStructuredParameterStorage);
         return ppIUnkStructuredParameterStorage;
      }

      void IStructuredParameterStorage2.SetDoubleValue(string strValueName, double fValue)
      {
         RAWSTG.SetDoubleValue_r(strValueName, fValue);
      }

      void IStructuredParameterStorage2.SetFloatValue(string strValueName, float fValue)
      {
         RAWSTG.SetFloatValue_r(strValueName, fValue);
      }

      void IStructuredParameterStorage2.SetLongLongValue(string strValueName, UInt64 llValue)
      {
         RAWSTG.SetLongLongValue_r(strValueName, llValue);
      }

      void IStructuredParameterStorage2.SetLongValue(string strValueName, int dwValue)
      {
         RAWSTG.SetLongValue_r(strValueName, dwValue);
      }

      void IStructuredParameterStorage2.SetStrValue(string strValueName, string strValue)
      {
         RAWSTG.SetStrValue_r(strValueName, strValue);
      }

      /// <summary>
      /// Strings follow the '&lt;' rule of SetStrValue_r; other values are stored through their own
      /// ToString.
      /// </summary>
      void IStructuredParameterStorage2.SetVariantValue(string strValueName, object vValue)
      {
         RAWSTG.SetVariantValue_r(strValueName, vValue);
      }

      #endregion

      #region IHierarchicalParameterStg

      /// <summary>
      /// Succeeds for any non-empty name and creates the key if it is missing, so it cannot test
      /// for existence; ContainsSubStg does that.
      /// </summary>
      bool IHierarchicalParameterStg.NavigateDown(string subStg)
      {
         return EnterKey(subStg);
      }

      /// <summary>
      /// The success flag of the move up is discarded.
      /// </summary>
      void IHierarchicalParameterStg.NavigateUp()
      {
         LeaveKey();
      }

      /// <summary>
      /// Null when OpenKey fails, which happens only for an empty name.
      /// </summary>
      IHierarchicalParameterStg IHierarchicalParameterStg.Clone(string subStg)
      {
         return OpenKey(subStg) as IHierarchicalParameterStg;
      }

      /// <summary>
      /// Lazy iterator over key names that uses this instance's shared key-enumeration position.
      /// </summary>
      IEnumerable<string> IHierarchicalParameterStg.GetSubStgs()
      {
         for (string key = GetFirstKey(); !string.IsNullOrEmpty(key); key = GetNextKey())
         {
            yield return key;
         }
      }

      IEnumerable<string> IHierarchicalParameterStg.GetValues()
      {
         VarEnum ve;
         for (string valueName = GetFirstValue(out ve);
              !string.IsNullOrEmpty(valueName);
              valueName = GetNextValue(out ve))
         {
            yield return valueName;
         }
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
      /// False when the name is empty. For a value starting with '&lt;', it is also false when an
      /// element of that name exists without a CDATA first child.
      /// </summary>
      bool IHierarchicalParameterStg.SetValue(string name, string value)
      {
         if (RAWSTG.SetStrValue_r(name, value) != ResultOK)
         {
            return false;
         }
         return true;
      }

      bool IHierarchicalParameterStg.SetValue(string name, double value)
      {
         if (RAWSTG.SetDoubleValue_r(name, value) != ResultOK)
         {
            return false;
         }
         return true;
      }

      bool IHierarchicalParameterStg.SetValue(string name, float value)
      {
         if (RAWSTG.SetFloatValue_r(name, value) != ResultOK)
         {
            return false;
         }
         return true;
      }

      bool IHierarchicalParameterStg.SetValue(string name, int value)
      {
         if (RAWSTG.SetLongValue_r(name, value) != ResultOK)
         {
            return false;
         }
         return true;
      }

      bool IHierarchicalParameterStg.SetValue(string name, bool value)
      {
         // Stored as 1 or 0, matching the scalar bool getter.
         if (RAWSTG.SetLongValue_r(name, value ? 1 : 0) != ResultOK)
         {
            return false;
         }
         return true;
      }

      /// <summary>
      /// The getter returns an empty string for a missing value; the setter discards the success
      /// flag.
      /// </summary>
      string IHierarchicalParameterStg.this[string valueName]
      {
         get
         {
            return ((IHierarchicalParameterStg)this).GetValue(valueName, string.Empty);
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

      /// <summary>
      /// Matches only an element name after escaping. A key known only through a keyName or name
      /// attribute is not found here, although EnterKey_r would find it.
      /// </summary>
      bool IHierarchicalParameterStg.ContainsSubStg(string name)
      {
         if (currentNode == null)
         {
            return false;
         }

         // The escaped name is evaluated as an XPath expression relative to the cursor, so any
         // child element with that name counts.
         XmlNode existingNode = currentNode.SelectSingleNode(Normal2EscapeChars(name));

         if (existingNode != null)
         {
            return true;
         }

         return false;
      }

      object IHierarchicalParameterStg.RawSTG
      {
         get { return this; }
      }

      string IHierarchicalParameterStg.StoragePath
      {
         get { return StoragePath; }
      }

      XmlNode IHierarchicalParameterStg.CurrentNode
      {
         get { return currentNode; }
      }

      #endregion

      #region IHierarchicalParameterStg2

      bool IHierarchicalParameterStg2.AppendStorage(string subStg)
      {
         // The copy is brought to the same path and given the same call before the name is
         // checked. For an empty name both return false without creating anything.
         if (attachedWriteOnlyStorageCopy != null)
         {
            // need to mirror the read operation to the write only storage copy
            if (attachedWriteOnlyStorageCopy.StoragePath != StoragePath)
            {
               attachedWriteOnlyStorageCopy.NavigateToNode(StoragePath);
            }
            // make a call to the write stg as well
            ((IHierarchicalParameterStg2)attachedWriteOnlyStorageCopy).AppendStorage(subStg);
         }

         // need to handle "illegal" storage names
         if (string.IsNullOrEmpty(subStg))
         {
            return false;
         }
         // A new element is appended even when one of that name exists. Calling this twice with
         // "Item" gives two <Item> siblings, and EnterKey("Item") later reaches only the first.
         subStg = Normal2EscapeChars(subStg);
         XmlNode n = CreateKey(subStg);
         if (n != null)
         {
            // Unlike EnterKey, the cursor moves to the newly created element, never to an existing
            // one.
            currentNode = n;
         }
         return true;
      }

      IEnumerable<IHierarchicalParameterStg2> IHierarchicalParameterStg2.SubStorages
      {
         get 
         {
            // Yields this same instance each time, positioned on the child. A consumer must finish
            // with it before the iterator resumes, since the same object then moves up and on to
            // the next child.
            for (string key = GetFirstKey(); !string.IsNullOrEmpty(key); key = GetNextKey())
            {
               if (((IHierarchicalParameterStg)this).NavigateDown(key))
               {
                  // the consumer may enumerate the sub-storage's keys: keep this loop's place
                  XmlNode enumNode = currentChildEnumNode;
                  yield return this;
                  ((IHierarchicalParameterStg)this).NavigateUp();
                  // Restoring the saved child lets GetNextKey continue after a consumer enumerated
                  // the child's own keys, which overwrote currentChildEnumNode.
                  currentChildEnumNode = enumNode;
               }
            }
         }
      }

      IEnumerable<IHierarchicalParameterStg2> IHierarchicalParameterStg2.GetSubStoragesByName(string name)
      {
         // first check if there are any merge rules in place for the source storage
         MergeRule mr = null;
         if (attachedWriteOnlyStorageCopy != null)
         {
            // Rules are read only when a write-only copy is attached, because here they only steer
            // where the copy navigates.
            List<MergeRule> allMergeRules = manager.GetMergeRulesByNode(StoragePath);
            if (allMergeRules != null && allMergeRules.Count > 0)
            {
               // SingleOrDefault throws if more than one rule names the same child.
               mr = allMergeRules.SingleOrDefault(rule => rule.ChildNodeName == name);
            }

            // the first time around, make shure that the target storage is navigated down to
            // the current point

            if (attachedWriteOnlyStorageCopy.StoragePath != StoragePath)
            {
               attachedWriteOnlyStorageCopy.NavigateToNode(StoragePath);
            }
         }

         // original loop
         for (string key = GetFirstKey(); !string.IsNullOrEmpty(key); key = GetNextKey())
         {
            // Only keys whose reported name equals name exactly are visited; that name may come
            // from a keyName or name attribute.
            if (key == name)
            {
               if (((IHierarchicalParameterStg)this).NavigateDown(key))
               {
                  // if there are any rules: navigate down there as well
                  if (mr != null)
                  {
                     // Moves the copy to its child whose identity field has the same value.
                     // Example: IdentitiyField "Name" and value "Pump1" select the copy's child
                     // with Name="Pump1" wherever it sits. If none matches, the copy stays where
                     // it is.
                     string mergeidentifier = ((IHierarchicalParameterStg)this).GetValue(mr.IdentitiyField, string.Empty);
                     if (!string.IsNullOrEmpty(mergeidentifier))
                     {
                        attachedWriteOnlyStorageCopy.NavigateDown(mr.IdentitiyField, mergeidentifier);
                     }
                  }

                  // the consumer may enumerate the sub-storage's keys: keep this loop's place
                  XmlNode enumNode = currentChildEnumNode;
                  // NavigateUp after the consumer returns runs through LeaveKey_r, which also
                  // moves the copy up when it stands at the same path.
                  yield return this;
                  ((IHierarchicalParameterStg)this).NavigateUp();
                  currentChildEnumNode = enumNode;
               }
            }
         }
      }

      #endregion

      #region IHierarchicalParameterStg3

      /// <summary>
      /// Elements that do not parse become 0.0. A missing or empty value returns defValue itself,
      /// not a copy.
      /// </summary>
      double[] IHierarchicalParameterStg3.GetValue(string name, double[] defValue)
      {
         double[] result;
         GetValueArrayFromStr<double>(name, out result, defValue,
                  (string valueString) => {
                                             double retVal = 0.0;
                                              double.TryParse(valueString, 
                                                              NumberStyles.Float, 
                                                              CultureInfo.InvariantCulture,
                                                               out retVal);
                                             return retVal;
                                          }
                                    );
         return result;
      }

      float[] IHierarchicalParameterStg3.GetValue(string name, float[] defValue)
      {
         float[] result;
         GetValueArrayFromStr<float>(name, out result, defValue,
                  (string valueString) =>
                  {
                     float retVal = 0.0f;
                     float.TryParse(valueString,
                                    NumberStyles.Float,
                                    CultureInfo.InvariantCulture,
                                     out retVal);
                     return retVal;
                  }
                                    );
         return result;
      }

      int[] IHierarchicalParameterStg3.GetValue(string name, int[] defValue)
      {
         int[] result;
         GetValueArrayFromStr<int>(name, out result, defValue,
                  (string valueString) => 
                     {
                        int retVal = 0;
                        // Parsed with the thread culture. An element that fails becomes 0, so
                        // "1;x;3" reads as {1, 0, 3}.
                        Int32.TryParse(valueString, out retVal);
                        return retVal;
                     }
                                    );
         return result;
      }

      bool[] IHierarchicalParameterStg3.GetValue(string name, bool[] defValue)
      {
         bool[] result;
         GetValueArrayFromStr<bool>(name, out result, defValue,
                  (string valueString) => 
                     {
                        bool retVal = false;
                        // bool.TryParse accepts the "True" and "False" written by SetValue and
                        // ignores case; anything else becomes false.
                        bool.TryParse(valueString, out retVal);
                        return retVal;
                     }
                                    );
         return result;
      }

      /// <summary>
      /// Written with the invariant culture, so {1.5, -2} becomes "1.5;-2".
      /// </summary>
      bool IHierarchicalParameterStg3.SetValue(string name, double[] value)
      {
         return SetArrayValue<double>(name,
                                value,
                                (double val) =>
                                   {
                                      return val.ToString(CultureInfo.InvariantCulture);
                                   }
                                );
      }

      bool IHierarchicalParameterStg3.SetValue(string name, float[] value)
      {
         return SetArrayValue<float>(name,
                                value,
                                (float val) =>
                                   {
                                      return val.ToString(CultureInfo.InvariantCulture);
                                   }
                                );
      }

      bool IHierarchicalParameterStg3.SetValue(string name, int[] value)
      {
         return SetArrayValue<int>(name,
                                value,
                                (int val) =>
                                {
                                   return val.ToString();
                                }
                                );
      }

      /// <summary>
      /// bool.ToString writes "True" or "False", unlike scalar bools, which are stored as 1 or 0.
      /// </summary>
      bool IHierarchicalParameterStg3.SetValue(string name, bool[] value)
      {
         return SetArrayValue<bool>(name,
                                value,
                                (bool val) =>
                                {
                                   return val.ToString();
                                }
                                );
      }

      bool IHierarchicalParameterStg3.DeleteSubStorage(string storageName)
      {
         // deletes the substorage from the current storage
         if (currentNode == null)
         {
            return false;
         }

         // The copy is brought to the same path and deletes first, so both storages lose the same
         // key.
         if (attachedWriteOnlyStorageCopy != null)
         {
            // first make shure that the attached storage has the same point in the tree as the read-storage
            if (attachedWriteOnlyStorageCopy.StoragePath != StoragePath)
            {
               attachedWriteOnlyStorageCopy.NavigateToNode(StoragePath);
            }

            // now call delete on this ws storage as well
            ((IHierarchicalParameterStg3)attachedWriteOnlyStorageCopy).DeleteSubStorage(storageName);
         }

         string subStgName = Normal2EscapeChars(storageName);

         // "*" removes every key at this level.
         if (subStgName == "*")
         {
            // delete all
            for (string key = GetFirstKey();
                 !string.IsNullOrEmpty(key);
                 key = GetFirstKey())
            {
               // Enumeration restarts with GetFirstKey after each removal, because the removed
               // child no longer has a sibling to continue from. The loop ends when no key
               // remains.
               key = Normal2EscapeChars(key);
               // XPath on the escaped name finds the element itself when the key came from the
               // element name.
               XmlNode n = currentNode.SelectSingleNode(key);
               if (n == null)
               {
                  // the key name came from a "keyName" or "name" attribute: remove the enumerated node itself
                  n = currentChildEnumNode;
               }
               if (n != null)
               {
                  currentNode.RemoveChild(n);
               }
            }
            return true;
         }
         else
         {
            // first we check if this key is a path construct
            XmlNode n = null;

            // A name that is not a valid XPath expression is only logged, and the legacy lookup
            // below is tried next.
            try
            {
               // select the node
               n = currentNode.SelectSingleNode(subStgName);
            }
            catch (XPathException ex)
            {
               MsgLog.LogExMessage("Path to XmlNode did not exist: " + ((string.IsNullOrEmpty(subStgName) ? "null" : subStgName)), ex, MessageType.Warning, true);
            }
            if (n != null)
            {
               currentNode.RemoveChild(n);
               return true;
            }
            else
            {
               // then we check if this key is a legacy storage
               XmlNode legacyStorageWithExactName = GetKeyByName(storageName);
               // GetKeyByName was given the unescaped name, so a keyName attribute, a name
               // attribute or a literal element name can match.
               if (legacyStorageWithExactName != null)
               {
                  currentNode.RemoveChild(legacyStorageWithExactName);
                  return true;
               }
            }
         }
         // return false
         return false;
      }

      #endregion

      #region Array Set/Get helpers

      /// <summary>
      /// Always returns true, because SetStrValue reports failures only to the trace. An empty
      /// array is stored as an empty string, which the array getters treat as missing, so it reads
      /// back as the caller's default.
      /// </summary>
      private bool SetArrayValue<T>(string name,
                                    T[] value,
                                    Converter<T, string> convert)
      {

         // join the array values using ArrayDelimiter as the separator
         string strValue = string.Empty;
         for (int i = 0; i < value.Length; i++)
         {
            if (i > 0)
            {
               strValue = strValue + ArrayDelimiter;
            }

            // Builds the string by concatenation: {1, 2, 3} grows "1", "1;2", "1;2;3".
            strValue = strValue + convert(value[i]);
         }

         // set the value
         SetStrValue(name, strValue);

         // return true
         return true;
      }

      #endregion

      #region IStructuredParameterStorageDN

      /// <summary>
      /// Lookup order: the cached enumeration child, an XPath match on the escaped name with IDREF
      /// resolution, a keyName/name/literal match on the original name, and finally creation of a
      /// new child. Every non-empty key therefore returns ResultOK.
      /// </summary>
      int IStructuredParameterStorageDN.EnterKey_r(string strKey)
      {
         // need to handle "illegal" XML characters in name
         if (string.IsNullOrEmpty(strKey))
         {
            return ResultError;
         }

         string origStrKey = strKey;
         strKey = Normal2EscapeChars(strKey);

         // check for a key cache hit among the current node's children, using the original key string
         if (currentChildEnumNode != null && currentChildEnumNode.ParentNode == currentNode && currentChildEnumNode.Name == strKey)
         {
            // The shortcut compares the element name with the escaped key, so it hits only
            // children whose key came from their element name, such as right after GetFirstKey
            // returned it. Other children fall through to the searches below.
            currentNode = currentChildEnumNode;

            return ResultOK;
         }

         // The escaped key is evaluated as an XPath expression relative to the cursor, so the
         // first matching child element wins.
         XmlNode n = currentNode.SelectSingleNode(strKey);
         if (n != null)
         {

            if ((n.Attributes != null) && (n.Attributes["IDREF"] != null))
            {
               // have to handle references here
               string xrefId = n.Attributes["IDREF"].Value;
               // An IDREF attribute makes this element a reference: the element under
               // //ApplicationConfiguration/xrefs with the same ID is entered instead. If no such
               // element exists, the referring element itself is entered.
               if (!string.IsNullOrEmpty(xrefId))
               {
                  // now resolve xrefId -> look up in xrefs
                  XmlNode xrefNode = currentNode.OwnerDocument.SelectSingleNode(String.Format(@"//ApplicationConfiguration/xrefs/*[@ID='{0}']", xrefId));
                  if (xrefNode != null)
                  {
                     // keep track of xref level
                     if (xrefParents == null)
                     {
                        xrefParents = new Dictionary<XmlNode, XmlNode>();
                     }
                     // Add throws if this referenced node is already in the map, meaning it was
                     // entered and not yet left. The public EnterKey wrapper turns that exception
                     // into false.
                     xrefParents.Add(xrefNode, currentNode);
                     currentNode = xrefNode;
                     return ResultOK;
                  }
               }
            }

            // handle "normal" keys
            currentNode = n;
            return ResultOK;
         }

         // we have either a substorage name containing an escaped char, or we have a legacy/atomic substorage name
         // kick in the legacy trial
         XmlNode keyByName = GetKeyByName(origStrKey);
         // Uses the unescaped key, because keyName and name attributes hold plain names.
         if (keyByName != null)
         {
            currentNode = keyByName;
            return ResultOK;
         }

         // when no such key exists, assume that a new one should be created
         // not necessary to append the child immediately, this is done when a value is set
         n = CreateKey(strKey);
         // CreateKey has already appended the new element. Entering a missing key therefore adds
         // an empty element even if no value is written afterwards.
         if (n != null)
         {
            currentNode = n;
         }

         return ResultOK;
      }

      /// <summary>
      /// The copy is moved up first, and only when it stands at the same path. This check has to
      /// use StoragePath before this cursor moves.
      /// </summary>
      int IStructuredParameterStorageDN.LeaveKey_r()
      {
         // synchronize this storage level with the write-only storage level
         if (attachedWriteOnlyStorageCopy != null)
         {
            if (attachedWriteOnlyStorageCopy.StoragePath == StoragePath)
            {
               ((IStructuredParameterStorageDN)attachedWriteOnlyStorageCopy).LeaveKey_r();
            }
         }

         // navigate up
         if (xrefParents != null && xrefParents.ContainsKey(currentNode))
         {
            // A node entered through an IDREF returns to its referring element and leaves the map,
            // so it can be entered again later.
            XmlNode parent = xrefParents[currentNode];
            xrefParents.Remove(currentNode);
            currentNode = parent;
         }
         else
         {
            // Otherwise the XML parent becomes the cursor, with no check against the manager's
            // root.
            currentNode = currentNode.ParentNode;
         }

         return ResultOK;
      }

      /// <summary>
      /// Same lookup order as EnterKey_r, but without IDREF resolution. Instead of moving this
      /// cursor, it returns a new storage at the found or created element and leaves this instance
      /// where it was.
      /// </summary>
      int IStructuredParameterStorageDN.OpenKey_r(string strKey, out object ppIUnkStructuredParameterStorage)
      {
         if (string.IsNullOrEmpty(strKey))
         {
            ppIUnkStructuredParameterStorage = null;
            return ResultError;
         }

         string origStrKey = strKey;
         strKey = Normal2EscapeChars(strKey);

         // check for a key cache hit among the current node's children, using the original key string
         if (currentChildEnumNode != null && currentChildEnumNode.ParentNode == currentNode && currentChildEnumNode.Name == strKey)
         {
            ppIUnkStructuredParameterStorage = new XmlStructuredStorage(currentChildEnumNode, this);
            return ResultOK;
         }

         XmlNode n = currentNode.SelectSingleNode(strKey);
         if (n != null)
         {
            ppIUnkStructuredParameterStorage = new XmlStructuredStorage(n, this);
            return ResultOK;
         }

         else
         {
            // we have either a substorage name containing an escaped char, or we have a legacy/atomic substorage name
            // kick in the legacy trial
            XmlNode keyByName = GetKeyByName(origStrKey);
            if (keyByName != null)
            {
               ppIUnkStructuredParameterStorage = new XmlStructuredStorage(keyByName, this);
               return ResultOK;
            }
         }

         // when no such key exists, assume that a new one should be created
         // not necessary to append the child immediately, this is done when a value is set
         n = CreateKey(strKey);
         if (n != null)
         {
            ppIUnkStructuredParameterStorage = new XmlStructuredStorage(n, this);
            return ResultOK;
         }

         // guard: all paths failed
         ppIUnkStructuredParameterStorage = null;
         
         // Reached only if CreateKey returned null.
         return ResultError;
      }

      int IStructuredParameterStorageDN.GetFirstKey_r(out string bsKeyName)
      {
         // Skips from the first child to the first element that GetNextKeyNode accepts as a key.
         // That element is kept in currentChildEnumNode for GetNextKey_r and GetKeyName.
         currentChildEnumNode = GetNextKeyNode(currentNode.FirstChild);
         if (currentChildEnumNode != null)
         {
            // The reported name prefers keyName, then name, then the element name, with escape
            // tokens turned back into characters.
            bsKeyName = Escape2NormalChars(GetKeyName());
            return ResultOK;
         }
         // no hit
         bsKeyName = string.Empty;
         return ResultError;
      }

      int IStructuredParameterStorageDN.GetNextKey_r(out string pbsKeyName)
      {
         // After the last key, or without a preceding GetFirstKey_r, currentChildEnumNode is null
         // and every further call returns ResultError.
         if (currentChildEnumNode != null)
         {
            // advance
            currentChildEnumNode = currentChildEnumNode.NextSibling;

            // then get the next key node
            if (currentChildEnumNode != null)
            {
               currentChildEnumNode = GetNextKeyNode(currentChildEnumNode);
            }

            // return hit or not
            if (currentChildEnumNode != null)
            {
               pbsKeyName = Escape2NormalChars(GetKeyName());
               return ResultOK;
            }
         }
         pbsKeyName = string.Empty;
         return ResultError;

      }

      int IStructuredParameterStorageDN.GetFirstValue_r(out string pbstrValueName, out ushort plValueType)
      {
         // Resets all three phases of value enumeration: attributes, legacy 'parameter' children,
         // and child elements whose only child is a CDATA section.
         currentCDataEnumNode = currentNode.FirstChild;
         attributeEnumerationIndex = 0;

         // get the "legacy" paramter nodes
         parameterNodeEnumeratorList = currentNode.SelectNodes("parameter");
         parameterNodeEnumeratorIndex = 0;

         // Delegates so the first value is found by the same logic as the rest.
         return ((IStructuredParameterStorageDN)this).GetNextValue_r(out pbstrValueName, out plValueType);

      }

      int IStructuredParameterStorageDN.GetNextValue_r(out string pbstrValueName, out ushort plValueType)
      {
         // The type code is never filled in, so every caller sees 0.
         plValueType = 0;

         // step 1: enumerate the attributes, until the parameter nodes are reached: reading one of those
         // moves it into a new attribute, which must not be reported again
         if (parameterNodeEnumeratorIndex == 0 && attributeEnumerationIndex < currentNode.Attributes.Count)
         {
            // Example: with attributes a and b and one parameter node p, successive calls report
            // a, b, p, then any CDATA elements. Once p has been reported, attributes added later
            // by migrating reads are not listed.
            XmlAttribute value = currentNode.Attributes[attributeEnumerationIndex++];
            pbstrValueName = Escape2NormalChars(value.Name);
            return ResultOK;
         }

         // step 2: parameter nodes
         if (parameterNodeEnumeratorList != null)
         {
            if (parameterNodeEnumeratorIndex < parameterNodeEnumeratorList.Count)
            {
               XmlNode paramNode = parameterNodeEnumeratorList[parameterNodeEnumeratorIndex++];
               XmlNode nameAttr = paramNode.Attributes.GetNamedItem("name");
               // A parameter node without a name attribute is passed over: this call falls through
               // to the CDATA phase, and the next call resumes with the following parameter node.
               if (nameAttr != null)
               {
                  pbstrValueName = Escape2NormalChars(nameAttr.Value);
                  return ResultOK;
               }
            }
         }

         // step 3: enumerate the CData sections
         while (currentCDataEnumNode != null)
         {

            // Only an element with exactly one child node, that child being CDATA, counts as a
            // value. Whitespace or a second child makes the element invisible here.
            if (currentCDataEnumNode.ChildNodes.Count == 1)
            {
               XmlCDataSection cData = currentCDataEnumNode.FirstChild as XmlCDataSection;
               if (cData != null)
               {
                  pbstrValueName = Escape2NormalChars(currentCDataEnumNode.Name);
                  // Advanced before returning, so the next call continues after this element.
                  currentCDataEnumNode = currentCDataEnumNode.NextSibling;

                  return ResultOK;
               }
            }

            currentCDataEnumNode = currentCDataEnumNode.NextSibling;
         }

         // all done
         pbstrValueName = string.Empty;
         return ResultError;
      }

      int IStructuredParameterStorageDN.GetFloatValue_r(string strValueName, out float pfValue)
      {
         // Reads an attribute or a migrated parameter node through GetValueFromStr; CDATA elements
         // are not consulted for numbers. Parsing uses the invariant culture, and a present but
         // unparsable value gives 0 with ResultOK.
         strValueName = Normal2EscapeChars(strValueName);

         return GetValueFromStr<float>(strValueName, out pfValue, 0.0f,
                                (string ins) =>
                                {
                                   float res = 0.0f;
                                   float.TryParse(ins, NumberStyles.Float, CultureInfo.InvariantCulture, out res);
                                   return res;
                                }
                               );
      }

      int IStructuredParameterStorageDN.GetDoubleValue_r(string strValueName, out double pfValue)
      {
         strValueName = Normal2EscapeChars(strValueName);

         return GetValueFromStr<double>(strValueName, out pfValue, 0.0,
                                (string ins) =>
                                {
                                   double res = 0.0;
                                   double.TryParse(ins, NumberStyles.Float, CultureInfo.InvariantCulture, out res);
                                   return res;
                                }
                               );
      }

      int IStructuredParameterStorageDN.GetLongLongValue_r(string strValueName, out UInt64 pllValue)
      {
         strValueName = Normal2EscapeChars(strValueName);

         // UInt64.TryParse fails for negative text, so "-5" reads as 0 with ResultOK.
         return GetValueFromStr<UInt64>(strValueName, out pllValue, 0,
                                (string ins) =>
                                {
                                   UInt64 res = 0;
                                   UInt64.TryParse(ins, out res);
                                   return res;
                                }
                               );
      }

      int IStructuredParameterStorageDN.GetLongValue_r(string strValueName, out int dwValue)
      {
         strValueName = Normal2EscapeChars(strValueName);

         // Example: "12.5" does not parse as Int32 and yields 0 with ResultOK.
         return GetValueFromStr<int>(strValueName, out dwValue, 0,
                                (string ins) =>
                                {
                                   int res = 0;
                                   Int32.TryParse(ins, out res);
                                   return res;
                                }
                               );
      }

      /// <summary>
      /// Lookup order: an attribute; then a legacy 'parameter' node, whose value attribute is moved
      /// into a real attribute by this read; then a child element holding a CDATA section.
      /// </summary>
      int IStructuredParameterStorageDN.GetStrValue_r(string strValueName, out string strValue)
      {
         strValueName = Normal2EscapeChars(strValueName);
         XmlNode attr = currentNode.Attributes.GetNamedItem(strValueName);
         if (attr != null)
         {
            strValue = attr.Value;
            // An existing attribute is returned as it is, even when its value is empty.
            if (strValue != null)
            {
               return ResultOK;
            }
         }

         // handle the #legacy legacy storage#
         // check if value exists in an parameter-node storage -> "move" to attribute
         strValue = GetValueFromParameterNode(currentNode, strValueName);
         // An empty parameter value counts as not found here, and the CDATA lookup is tried next.
         if (!string.IsNullOrEmpty(strValue))
         {
            return ResultOK;
         }

         // XPath on the escaped name. Only a first child that is CDATA counts, as in
         // <Script><![CDATA[<x/>]]></Script>.
         XmlNode node = currentNode.SelectSingleNode(strValueName);
         if (node != null)
         {
            XmlNode cData = node.FirstChild;
            if (cData != null && cData.NodeType == XmlNodeType.CDATA)
            {
               strValue = cData.Value;
               return ResultOK;
            }
         }

         return ResultError;
      }

      /// <summary>
      /// Same lookup as GetStrValue_r, but on any given node, and it returns an empty string for a
      /// missing value, so missing and empty look alike. It escapes the name itself, so FindNode
      /// and NavigateDown pass plain identity field names. Legacy parameter nodes on that node are
      /// migrated as a side effect.
      /// </summary>
      private string GetStringValue(XmlNode curNode, string strValueName)
      {
         strValueName = Normal2EscapeChars(strValueName);

         XmlNode attr = curNode.Attributes.GetNamedItem(strValueName);
         if (attr != null)
         {
            return attr.Value;
         }

         // handle the #legacy legacy storage#
         // check if value exists in an parameter-node storage -> "move" to attribute
         string strValue = GetValueFromParameterNode(curNode, strValueName);
         if (!string.IsNullOrEmpty(strValue))
         {
            return strValue;
         }

         XmlNode node = curNode.SelectSingleNode(strValueName);
         if (node != null)
         {
            XmlNode cData = node.FirstChild;
            if (cData != null && cData.NodeType == XmlNodeType.CDATA)
            {
               return cData.Value;
            }
         }

         return string.Empty;
      }

      int IStructuredParameterStorageDN.GetVariantValue_r(string strValueName, ushort vtWanted, out object pvValue)
      {
         // Signed and unsigned types of one size share a reader: VT_I4 and VT_UI4 both read an
         // Int32, and VT_I8 and VT_UI8 both read a UInt64.
         VarEnum wantedType = (VarEnum)vtWanted;
         switch (wantedType)
         {
            case VarEnum.VT_I4:
            case VarEnum.VT_UI4:
               {
                  int res;
                  int rc = ((IStructuredParameterStorageDN)this).GetLongValue_r(strValueName, out res);
                  pvValue = res;
                  return rc;
               }
            case VarEnum.VT_I8:
            case VarEnum.VT_UI8:
               {
                  UInt64 res;
                  int rc = ((IStructuredParameterStorageDN)this).GetLongLongValue_r(strValueName, out res);
                  pvValue = res;
                  return rc;
               }
            case VarEnum.VT_R4:
               {
                  float res;
                  int rc = ((IStructuredParameterStorageDN)this).GetFloatValue_r(strValueName, out res);
                  pvValue = res;
                  return rc;
               }
            case VarEnum.VT_R8:
               {
                  double res;
                  int rc = ((IStructuredParameterStorageDN)this).GetDoubleValue_r(strValueName, out res);
                  pvValue = res;
                  return rc;
               }
            case VarEnum.VT_EMPTY: // VT_EMPTY -> VT_BSTR is the default
            case VarEnum.VT_BSTR:
               {
                  string strRes;
                  int rc = ((IStructuredParameterStorageDN)this).GetStrValue_r(strValueName, out strRes);
                  pvValue = strRes;
                  return rc;
               }
            default:
               break;
         }

         // Any other type, such as VT_BOOL or VT_DATE, gives null and ResultError without looking
         // at the document.
         pvValue = null;
         return ResultError;
      }

      int IStructuredParameterStorageDN.SetDoubleValue_r(string strValueName, double fValue)
      {
         strValueName = Normal2EscapeChars(strValueName);

         // Formatted with the invariant culture, so 2.5 is stored as "2.5" in every locale.
         // CheckAutoSave runs even when the write returned an error.
         int iRetval = SetValueFromString(strValueName, fValue.ToString(CultureInfo.InvariantCulture));
         CheckAutoSave();

         return iRetval;
      }

      int IStructuredParameterStorageDN.SetFloatValue_r(string strValueName, float fValue)
      {
         strValueName = Normal2EscapeChars(strValueName);

         int iRetval = SetValueFromString(strValueName, fValue.ToString(CultureInfo.InvariantCulture));
         CheckAutoSave();

         return iRetval;
      }

      int IStructuredParameterStorageDN.SetLongLongValue_r(string strValueName, UInt64 llValue)
      {
         strValueName = Normal2EscapeChars(strValueName);

         int iRetval = SetValueFromString(strValueName, llValue.ToString(CultureInfo.InvariantCulture));
         CheckAutoSave();

         return iRetval;
      }

      int IStructuredParameterStorageDN.SetLongValue_r(string strValueName, int dwValue)
      {
         strValueName = Normal2EscapeChars(strValueName);

         int iRetval = SetValueFromString(strValueName, dwValue.ToString(CultureInfo.InvariantCulture));
         CheckAutoSave();

         return iRetval;
      }

      int IStructuredParameterStorageDN.SetStrValue_r(string strValueName, string strValue)
      {
         // xml data are difficult to store as attributes in some cases (especially in rtdl).
         // support the ability to access xml strings as if they were ordinary values
         if (!string.IsNullOrEmpty(strValue) && strValue[0] == '<')
         {
            // The '<' test looks at the value: "<list/>" under name becomes
            // <name><![CDATA[<list/>]]></name>. SetCDataStrValue escapes the name and handles the
            // write-only copy and auto-save itself.
            return ((Interop.StructuredParameterStorage.IStructuredParameterStorageXML)this).SetCDataStrValue(strValueName, strValue);
         }

         // need to handle "illegal" XML characters in name
         strValueName = Normal2EscapeChars(strValueName);

         int iRetval = SetValueFromString(strValueName, strValue);
         CheckAutoSave();
         return iRetval;
      }

      int IStructuredParameterStorageDN.SetVariantValue_r(string strValueName, object vValue)
      {
         if (vValue is string)
         {
            return ((IStructuredParameterStorageDN)this).SetStrValue_r(strValueName, (string)vValue);
         }

         // need to handle "illegal" XML characters in name
         strValueName = Normal2EscapeChars(strValueName);

         // Non-string values use their own ToString with the thread culture, unlike the typed
         // setters, which use the invariant culture.
         int iRetval = SetValueFromString(strValueName, vValue.ToString());
         CheckAutoSave();
         return iRetval;
      }

      #endregion

      #region IStructuredParameterStorageXML

      int IStructuredParameterStorageXML.GetCDataStrValue(string strValueName, out string strValue)
      {
        strValue = string.Empty;
        if (string.IsNullOrEmpty(strValueName))
        {
           return ResultError;
        }

        strValueName = Normal2EscapeChars(strValueName);
        // The XmlNode indexer returns the first child element with that name. Its text is returned
        // only when the first child is a CDATA section; otherwise the result is ResultError with
        // an empty string.
        XmlElement element = currentNode[strValueName];
        if (element != null)
        {
           if (element.ChildNodes.Count == 0)
           {
              return ResultError;
           }
           XmlCDataSection cData = element.FirstChild as XmlCDataSection;
           if (cData != null)
           {
              strValue = cData.Value;
           }
           else
           {
              return ResultError;
           }
        }
        else
        {
           return ResultError;
        }

        return ResultOK;
      }

      int IStructuredParameterStorageXML.SetCDataStrValue(string strValueName, string strValue)
      {
         if (string.IsNullOrEmpty(strValueName))
         {
            return ResultError;
         }

         string origValueName = strValueName;
         strValueName = Normal2EscapeChars(strValueName);

         // An existing element is updated only if its first child is CDATA. An element without
         // children or with other content yields ResultError, and nothing is mirrored or saved.
         XmlElement element = currentNode[strValueName];
         if (element != null)
         {
            if (element.ChildNodes.Count == 0)
            {
               return ResultError;
            }
            XmlCDataSection cData = element.FirstChild as XmlCDataSection;
            if (cData != null)
            {
               cData.Value = strValue;
            }
            else
            {
               return ResultError;
            }
         }
         else
         {
            // A missing element is created with a single CDATA child and appended at the cursor.
            XmlElement newElement = manager.CreateElement(strValueName);
            XmlCDataSection newCData = manager.CreateCDataSection(strValue);
            newElement.AppendChild(newCData);
            currentNode.AppendChild(newElement);
         }

         // if current is not a write-only version, then remember and copy all 
         // writes to the write-only version as well
         if (attachedWriteOnlyStorageCopy != null)
         {
            // Here the copy is navigated unconditionally; NavigateToNode returns at once when the
            // paths already match. The copy receives the unescaped name because its own
            // SetCDataStrValue escapes it.
            attachedWriteOnlyStorageCopy.NavigateToNode(StoragePath);

            // calling the public version of this method, not the recursive one
            ((Interop.StructuredParameterStorage.IStructuredParameterStorageXML)attachedWriteOnlyStorageCopy).SetCDataStrValue(origValueName, strValue);

         }

         CheckAutoSave();

         return ResultOK;
      }

      #endregion

      #region IXmlStringStorage

      void IXmlStringStorage.LoadFromXmlString(string xmlString, out string rootKey, out string errorDescription)
      {
         rootKey = string.Empty;
         errorDescription = string.Empty;
         // Replaces the manager, so instances created earlier from this one keep the old document.
         // rootKey is always returned empty.
         manager = new XmlStructuredDocumentManager();
         loadResult = manager.LoadString(xmlString);
         if (!loadResult)
         {
            errorDescription = "Failed to load xml string";
         }
         // Set even when loading failed.
         currentNode = manager.RootNode;
      }

      void IXmlStringStorage.SaveToXmlString(string rootKey, out string xmlString, out string errorDescription)
      {
         // rootKey is not used; the whole document is serialized.
         xmlString = manager.SaveString();
         errorDescription = string.Empty;
      }

      #endregion

      #region IXmlStorageControl

      int IXmlStorageControl.AutoSaveChanges
      {
         get
         {
            return autoSaveChanges;
         }
         set
         {
            autoSaveChanges = value;
            // Because CheckAutoSave runs here, enabling auto-save saves at once, and disabling it
            // marks the content as changed.
            CheckAutoSave();
         }
      }

      void IXmlStorageControl.SaveNow(out string pbstrErrorDescription)
      {
         pbstrErrorDescription = string.Empty;
         try
         {
            // Saves through the manager without a path argument. An exception becomes the error
            // text and is not rethrown.
            manager.SaveFile();
         }
         catch (Exception e)
         {
            pbstrErrorDescription = e.Message;
         }
      }

      #endregion

      #region IStructuredParameterStorageInfo

      string IStructuredParameterStorageInfo.StoragePath
      {
         get
         {
            return ((IHierarchicalParameterStg)this).StoragePath;
         }
      }

      #endregion

      #region IElementRemover

      void IElementRemover.DeleteKey(string bstrKeyName)
      {
         ((IHierarchicalParameterStg3)this).DeleteSubStorage(bstrKeyName);
      }

      void IElementRemover.DeleteValue(string bstrValueName)
      {
         if (currentNode == null)
         {
            return;
         }

         // need to handle "illegal" XML characters in name
         bstrValueName = Normal2EscapeChars(bstrValueName);

         // Only attributes are removed. A value held in a legacy 'parameter' node or a CDATA
         // element stays.
         XmlNode attNode = currentNode.Attributes.GetNamedItem(bstrValueName);
         if (attNode != null)
         {
            currentNode.Attributes.Remove(attNode as XmlAttribute);
         }

         if (attachedWriteOnlyStorageCopy != null)
         {
            // The copy receives the already escaped name. Escaping it again changes nothing,
            // because the escape tokens contain only letters, underscores and hyphens.
            if (attachedWriteOnlyStorageCopy.StoragePath != StoragePath)
            {
               attachedWriteOnlyStorageCopy.NavigateToNode(StoragePath);
            }

            ((IElementRemover)attachedWriteOnlyStorageCopy).DeleteValue(bstrValueName);
         }
      }

      #endregion

      #region IXmlStructuredStorage

      /// <summary></summary>
      /// <param name="file"></param>
      /// <param name="errorDescription"></param>
      /// <param name="result"></param>
      public void LoadFromXmlFile(string file, out string errorDescription, out int result)
      {
         errorDescription = string.Empty;
         result = ResultOK;
         // A false load and an exception both give ResultError with a message. The cursor moves to
         // the new root only when no exception occurs.
         manager = new XmlStructuredDocumentManager();

         try
         {
            if (!(loadResult = manager.LoadFile(file)))
            {
               errorDescription = "Failed to load xml file: " + file;
               result = ResultError;
            }
            currentNode = manager.RootNode;
         }
         catch (Exception e)
         {
            errorDescription = "Failed to load xml file: " + file + e.Message;
            result = ResultError;
         }
      }

      /// <summary></summary>
      /// <param name="file"></param>
      /// <param name="errorDescription"></param>
      /// <param name="result"></param>
      public void SaveToXmlFile(string file, out string errorDescription, out int result)
      {
         errorDescription = string.Empty;
         result = ResultOK;
         // Always reports ResultOK; a failing save throws instead.
         manager.SaveFile(file);
      }

      /// <summary></summary>
      /// <param name="root"></param>
      /// <param name="errorDescription"></param>
      /// <param name="result"></param>
      public void InitializeEmpty(string root, out string errorDescription, out int result)
      {
         errorDescription = string.Empty;
         result = ResultOK;
         manager = new XmlStructuredDocumentManager();
         // Builds a fresh document whose root element is named root, or "Root" when root is null
         // or empty. The load result is not checked, and result stays ResultOK.
         string xmlData = InitXml(root);
         manager.LoadString(xmlData);
         currentNode = manager.RootNode;
      }

      /// <summary></summary>
      /// <param name="pIStorageFrom"></param>
      public void Merge(object pIStorageFrom)
      {
         // The argument must implement the interop IXmlStructuredStorage, otherwise the cast
         // throws InvalidCastException.
         Merge((Interop.StructuredParameterStorage.IXmlStructuredStorage)pIStorageFrom);
      }

      /// <summary></summary>
      /// <param name="stg"></param>
      public void SetAssociatedWriteOnlyStorage(object stg)
      {
         // The argument must be an XmlStructuredStorage, otherwise the cast throws.
         SetAssociatedWriteOnlyStorage((XmlStructuredStorage)stg);
      }

      /// <summary></summary>
      public void ResetContent()
      {
         // Clears and reloads the same manager, so every instance sharing it sees the new empty
         // document. The root is always named "Root".
         manager.RemoveAll();
         string xmlData = InitXml(null);
         manager.LoadString(xmlData);
         currentNode = manager.RootNode;
      }

      #endregion

      #region Private stuff

      private XmlNode GetNextKeyNode(XmlNode node)
      {
         // Returns node itself or the first later sibling that is a key. A key is an element that
         // neither has a CDATA first child (that is a value) nor is named 'parameter'. Text,
         // comments and other non-elements are skipped, and null means no key remains.
         while (node != null)
         {
            if (node.NodeType == XmlNodeType.Element)
            {
               // skip legacy parameter nodes
               XmlNode cData = node.FirstChild;
               if (cData != null && cData.NodeType == XmlNodeType.CDATA)
               {
                  node = node.NextSibling;
                  continue;
               }
               // then check if the assumed atomic or separator is in fact a parameter node

               if (node.Name != "parameter")
               {
                  return node;
               }
            }

            node = node.NextSibling;
         }

         return null;
      }

      // 11 march, 2014:

      // old storages may not enter all their substorage with the consistent "escaped-quoted" name.
      // an example is the CoreApplicationConfig, where shortcuts were entered using their DisplayName (a non compatible substorage haseditMode name).
      // searching for such unescaped names necessitates an enumeration. We do however prefer the keyName attribute.
      // the non-illegal character name will be preferred in the search, as they may be used with xpath.
      // 
      // the method is used both directly in the relative path scheme and in enumeration

      private XmlNode GetKeyByName(string name)
      {
         // Checks the child elements in document order and returns the first whose keyName
         // attribute, name attribute or element name equals name. Within one element keyName is
         // tried first, but an earlier element matching by name attribute wins over a later one
         // matching by keyName.
         foreach (XmlNode n in currentNode.ChildNodes)
         {
            if (n.NodeType == XmlNodeType.Element && !n.Name.Equals("parameter"))
            {
               XmlNode keyName = n.Attributes.GetNamedItem("keyName");
               if (keyName != null)
               {
                  if (keyName.Value == name)
                  {
                     return n;
                  }
               }

               // could also be stored in "name" attribute
               XmlNode nameAttr = n.Attributes.GetNamedItem("name");
               if (nameAttr != null)
               {
                  if (nameAttr.Value == name)
                  {
                     return n;
                  }
               }

               // last case, for pre v1 storages: a given name is a full blown "whitespaced" node name:
               // not correct according to spec, but has been used to store nodes with "unknown names"
               if (n.Name == name)
               {
                  return n;
               }
            }
         }
         return null;
      }

      /// <summary>
      /// Gets the value from parameter node.
      /// </summary>
      /// <remarks>
      /// Under development. Ensure what partner use. Hashtable v EscapeCharacters?
      /// </remarks>
      /// <param name="curNode">The cur node.</param>
      /// <param name="valueName">Name of the value.</param>
      /// <returns></returns>
      private string GetValueFromParameterNode(XmlNode curNode, string valueName)
      {
         // Returns null for an empty name and an empty string when nothing matches, so callers
         // test with IsNullOrEmpty.
         if (string.IsNullOrEmpty(valueName))
         {
            return null;
         }

         // no attributes with current name exists -> check if a legacy storage exists with a "virtual node-attribute"
         XmlNodeList parameterNodes = curNode.SelectNodes("parameter");
         if (parameterNodes == null)
         {
            return string.Empty;
         }

         foreach (XmlNode parameterNode in parameterNodes)
         {
            string paramName = parameterNode.Attributes.GetNamedItem("name").Value;

            // Matches either the stored name or its escaped form: name="max size" matches the
            // request "max__nbsp--size".
            bool found = paramName.Equals(valueName);
            if (!found)
            {
               string escapedParamName = Normal2EscapeChars(paramName);
               if (escapedParamName.Equals(valueName))
               {
                  found = true;
               }
            }

            if (found)
            {
               XmlNode nameValue = parameterNode.Attributes.GetNamedItem("value");
               if (nameValue != null)
               {
                  string res = nameValue.Value;

                  // Reading migrates the value: an attribute with the requested, escaped name is
                  // added and the parameter node is removed, so later reads hit the attribute
                  // directly. This migration neither mirrors to the write-only copy nor calls
                  // CheckAutoSave.
                  XmlAttribute attr = manager.CreateAttribute(valueName);
                  attr.Value = res;
                  curNode.Attributes.Append(attr);
                  curNode.RemoveChild(parameterNode);

                  return res;  // value string direct in attribute "value"
               }

               // no attribute "value", read the CDATA.
               if (parameterNode.ChildNodes.Count == 0)
               {
                  return string.Empty;
               }
               // A parameter holding CDATA is returned without migration.
               XmlCDataSection nameCData = parameterNode.FirstChild as XmlCDataSection;
               if (nameCData != null)
               {
                  return nameCData.Value;
               }
               return string.Empty;
            }
         }
         return string.Empty;
      }

      private int GetValueFromStr<T>(string valueName, out T resVal, T undefValue, Converter<string, T> convert)
      {
         if (string.IsNullOrEmpty(valueName))
         {
            resVal = undefValue;
            return ResultError;
         }

         string strVal;
         // Looks only at an attribute and then at a legacy parameter node; CDATA elements are not
         // used for typed values.
         XmlNode attr = currentNode.Attributes.GetNamedItem(valueName);
         if (attr != null)
         {
            strVal = attr.Value;
         }
         else
         {
            strVal = GetValueFromParameterNode(currentNode, valueName);
         }

         // Any non-empty string counts as found, so the converter's result is returned with
         // ResultOK; for unparsable text that result is 0.
         if (!string.IsNullOrEmpty(strVal))
         {
            resVal = convert(strVal);
            return ResultOK;
         }
         else
         {
            resVal = undefValue;
         }

         return ResultError;
      }

      private int GetValueArrayFromStr<T>(string valueName, out T[] resVal, T[] undefValue, Converter<string, T> convert)
      {
         if (string.IsNullOrEmpty(valueName))
         {
            resVal = undefValue; 
            return ResultError;
         }

         // Goes through GetStrValue, which escapes the name and can also return a CDATA value.
         string strVal = GetStrValue(valueName, string.Empty);

         if (string.IsNullOrEmpty(strVal))
         {
            resVal = undefValue;
            return ResultError;
         }

         // from this point, we have a "real" array and we assume we can count its elements
         int i = 0;
         // Split keeps empty parts: "1;;3" gives three elements, and the middle one is converted
         // from an empty string, giving 0 for numbers and false for bools.
         string[] arrayOfStrVals = strVal.Split(ArrayDelimiter);
         T[] retVal = new T[arrayOfStrVals.Length];
         foreach (string val in arrayOfStrVals)
         {
            retVal[i++] = convert(val);
         }

         resVal = retVal;
         return ResultOK;
      }

      private int SetValueFromString(string strValueName, string p)
      {
         if (string.IsNullOrEmpty(strValueName))
         {
            return ResultError;
         }

         // An existing attribute has its value replaced in place. Otherwise a legacy parameter
         // node with the same name and a value attribute is removed first, so the value is not
         // held twice, and a new attribute is set.
         XmlNode n = currentNode.Attributes.GetNamedItem(strValueName);
         if (n != null)
         {
            n.Value = p;
         }
         else
         {
            CheckRemoveParameterNode(strValueName);
            XmlAttribute newAtt = manager.CreateAttribute(strValueName);
            newAtt.Value = p;
            currentNode.Attributes.SetNamedItem(newAtt);
         }

         // if current is not a write-only version, then remember and copy all writes to the write-only version as well
         if (attachedWriteOnlyStorageCopy != null)
         {
            // The copy is first moved to this storage's path through EnterKey, which creates
            // missing levels, and then receives the same escaped name and text. The copy thus
            // builds the same path holding only the written values.
            if (attachedWriteOnlyStorageCopy.StoragePath != StoragePath)
            {
               attachedWriteOnlyStorageCopy.NavigateToNode(StoragePath);
            }
            // Calls the private method directly, so the copy runs no CheckAutoSave of its own; the
            // caller's CheckAutoSave handles saving.
            attachedWriteOnlyStorageCopy.SetValueFromString(strValueName, p);
         }
         return ResultOK;
      }

      private void NavigateToNode(string nodePath)
      {
         // No work when the cursor is already at the path.
         if (nodePath == StoragePath)
         {
            return;
         }

         // StoragePath holds unescaped names joined by backslashes. Each part goes to EnterKey,
         // which escapes it again, may match through a name attribute and creates missing keys.
         string[] nodes = nodePath.Split(new char[] { '\\' });
         if (nodes == null || nodes.Length == 0)
         {
            return;
         }

         currentNode = manager.RootNode;

         // each token in the string is a storage name we have to navigate down; the first one names the
         // root itself, where the navigation starts
         for (int i = 0; i < nodes.Length; i++)
         {
            // Example: for "Root\Motor\Speed" and a root element named Root, the first token is
            // skipped and Motor, then Speed, are entered. If the root has another name, "Root" is
            // entered as a child first.
            if (i > 0 || currentNode.Name != nodes[i])
            {
               EnterKey(nodes[i]);
            }
         }
      }

      /// <summary>
      /// Checks the remove parameter node.
      /// </summary>
      /// <remarks>
      /// Under development. Ensure what partner use. Hashtable v EscapeCharacters?
      /// </remarks>
      /// <param name="name">The name.</param>
      /// <returns></returns>
      private bool CheckRemoveParameterNode(string name)
      {
         // Compares each stored name with the given, already escaped name exactly. Only the first
         // match that carries a value attribute is removed; a CDATA parameter node of that name
         // stays.
         XmlNodeList nodes = currentNode.SelectNodes("parameter");
         if (nodes == null)
         {
            return false;
         }

         foreach (XmlNode node in nodes)
         {
            string pName = node.Attributes.GetNamedItem("name").Value;
            if (pName == name)
            {
               XmlNode nameValue = node.Attributes.GetNamedItem("value");
               if (nameValue != null)
               {
                  currentNode.RemoveChild(node); // value string direct in attribute "value"
                  return true;
               }
            }
         }
         return false;
      }

      private void CheckAutoSave()
      {
         // Called after each typed write. With auto-save on, the attached copy is saved when
         // useWriteOnlyCopy is set, otherwise this storage is saved; the error text from SaveNow
         // is discarded.
         if (autoSaveChanges != 0)
         {
            string errorDescription;
            if (useWriteOnlyCopy)
            {
               ((Interop.StructuredParameterStorage.IXmlStorageControl)attachedWriteOnlyStorageCopy).SaveNow(out errorDescription);
            }
            else
            {
               ((Interop.StructuredParameterStorage.IXmlStorageControl)this).SaveNow(out errorDescription);
            }
            contentChanged = false;
         }
         else
         {
            contentChanged = true;
         }
      }

      /// <summary>
      /// Creates the key.
      /// </summary>
      /// <remarks>
      /// Under development. Hashtable v EscapeCharacters?
      /// </remarks>
      /// <param name="strKey">The STR key.</param>
      /// <returns></returns>
      private XmlNode CreateKey(string strKey)
      {
         // Appended immediately. Callers pass an escaped name.
         XmlElement newKey = manager.CreateElement(strKey);

         return currentNode.AppendChild(newKey);
      }

      /// <summary>
      /// Gets the name of the key.
      /// </summary>
      /// <remarks>
      /// Under development.
      /// </remarks>
      /// <returns></returns>
      private string GetKeyName()
      {
         // could be stored in "keyName" attribute
         XmlNode keyName = currentChildEnumNode.Attributes.GetNamedItem("keyName");
         // Order: keyName attribute, then name attribute, then element name. The result may still
         // contain escape tokens, which callers turn back with Escape2NormalChars.
         if (keyName != null)
         {
            return keyName.Value;
         }

         // could also be stored in "name" attribute
         XmlNode name = currentChildEnumNode.Attributes.GetNamedItem("name");
         if (name != null)
         {
            return name.Value;
         }

         // default
         return currentChildEnumNode.Name;
      }

      /// <summary>
      /// Merges the node.
      /// </summary>
      /// <remarks>
      /// Under development. null rules; efficiency.
      /// </remarks>
      /// <param name="source">The source.</param>
      /// <param name="target">The target.</param>
      /// <returns></returns>
      private bool MergeNode(IHierarchicalParameterStg source, IHierarchicalParameterStg target)
      {
         // Copies every value of the source level as a string, so numbers keep their stored text
         // and values starting with '<' take the CDATA path. Reading also migrates legacy
         // parameter nodes in the source. The cast requires source to be an XmlStructuredStorage.
         foreach (string atom in ((XmlStructuredStorage)source).ValueNames)
         {
            string value = source.GetValue(atom, string.Empty);
            target.SetValue(atom, value);
         }

         // default name for creation of a new subnode if no mergerule exists
         string strIdAtt = "Name";

         // get merge rules for the source node
         List<MergeRule> mergRules = manager.GetMergeRulesByNode(source.StoragePath);

         // nav through each child node
         foreach (string stgName in source.GetSubStgs())
         {
            MergeRule operativeMergRule = null;
            // get operative merge rule for the for child node
            if ((mergRules != null) && (mergRules.Count > 0))
            {
               // SingleOrDefault throws when two rules name the same child.
               operativeMergRule = mergRules.SingleOrDefault(mr => mr.ChildNodeName == stgName);
            }

            // open the source substorage to determine settings
            IHierarchicalParameterStg fromChildStg = source.Clone(stgName);

            // initialize each option setting
            string mergeIdentifier = string.Empty;
            // Defaults mean no identity match, no append and no overwrite, which merges into the
            // same-named child of the target.
            bool appendFlag = false;
            bool overwriteNodeFlag = false;

            // if operative merge rule exist: get identifier and other options
            // Note: the identifier is applicable for all substorages in the construct
            // (not necessarily only for the stgName referenced in the rule)
            if ((operativeMergRule != null) && (stgName == operativeMergRule.ChildNodeName))
            {
               // we assume "Name" is the xml attribute to match. "Name" makes sense from an ergonomic point of view, and is intuitive for all other parts of 
               // the system
               // query setting from the merge rule

               // assume this to "name". by defenition, the name/id/primary key constraint must exist for well formed storages
               strIdAtt = operativeMergRule.IdentitiyField;

               // the value of the identity field to match (compare) in target every time
               mergeIdentifier = fromChildStg.GetValue(operativeMergRule.IdentitiyField, string.Empty);

               if (operativeMergRule.MergeMode == MergeMode.Append)
               {
                  appendFlag = true;
               }
            }
            else
            {
               // Without a rule, a source child can ask for replacement with a MergeOperation
               // value of "Overwrite" in any letter case.
               string operationString = fromChildStg.GetValue("MergeOperation", (string)null);
               if (!string.IsNullOrEmpty(operationString))
               {
                  if (string.Compare(operationString, "Overwrite", true) == 0)
                  {
                     overwriteNodeFlag = true;
                  }
               }
            }
            
            // navigate down into target storage
            IHierarchicalParameterStg toChildStg = null;
            // Only a non-empty identifier is searched for. An empty one, when a rule exists but
            // the source lacks the identity field, falls back to append or same-name merge.
            if (!string.IsNullOrEmpty(mergeIdentifier))
            {
               // find node whose identity field matches the merge identifier
               toChildStg = FindNode(target, strIdAtt, mergeIdentifier);
            }

            // Clone goes through OpenKey, which returns the existing child of that name or creates
            // it.
            if (toChildStg == null)
            {
               if (appendFlag)
               {
                  // Example: a rule for "Item" with IdentitiyField "Name" in Append mode. A source
                  // <Item Name="b"> and a target holding only <Item Name="a"> give a new <Item>
                  // that receives Name="b" beside the old one; a target <Item Name="b"> would be
                  // merged into instead.
                  toChildStg = AppendNode(target, stgName);
               }
               else
               {
                  // substitute is more or less the same as cretae 
                  toChildStg = target.Clone(stgName);
               }
            }

            // Overwrite removes every child node of the target child, keys and CDATA values alike,
            // but keeps its attributes; source values are then written over them.
            if (overwriteNodeFlag == true)
            {
               while (toChildStg.CurrentNode.HasChildNodes == true)
               {
                  toChildStg.CurrentNode.RemoveChild(toChildStg.CurrentNode.FirstChild);
               }
            }

            // substitute is "truncate & merge"
            // append is "append at any point in time" - even if the target node do not have a match. Target is always "appended"
            // merge is merge, and will overlap to applicable keys (if any), and explicit "miss" of keys present in source are copied down to target
            //    by default, as a bonus feature.
            //
            // we dont need both "append" and "substitute". an "append not allowed" isnt different from "substitute"

            // recursive merging into child storage
            MergeNode(fromChildStg, toChildStg);
         }

         // Returns true in all cases; failures surface as exceptions.
         return true;
      }

      private IHierarchicalParameterStg FindNode(IHierarchicalParameterStg parent, string idField, string sourceId)
      {
         // Scans the parent's key children in order and returns a storage at the first whose
         // idField value equals sourceId. The new storage shares this instance's manager and
         // write-only copy.
         for (XmlNode node = GetNextKeyNode(parent.CurrentNode.FirstChild); node != null; node = GetNextKeyNode(node.NextSibling))
         {
            string nodeId = GetStringValue(node, idField);
            
            if (nodeId == sourceId)
            {
               return new XmlStructuredStorage(node, this);
            }
         }

         // no match
         return null;
      }

      private bool NavigateDown(string idField, string sourceId)
      {
         // Moves this cursor to the first key child whose idField value equals sourceId; otherwise
         // it returns false and stays put. GetSubStoragesByName uses it on the write-only copy to
         // follow identity rather than element name.
         for (XmlNode node = GetNextKeyNode(CurrentNode.FirstChild); node != null; node = GetNextKeyNode(node.NextSibling))
         {
            string nodeId = GetStringValue(node, idField);
            if (nodeId == sourceId)
            {
               currentNode = node;
               return true;
            }
         }

         return false;
      }

      private IHierarchicalParameterStg AppendNode(IHierarchicalParameterStg parent, string nodeName)
      {
         // Always creates a new element, even when one with that name exists, and returns a
         // storage at it.
         XmlElement xmlNode = manager.CreateElement(nodeName);
         return new XmlStructuredStorage(parent.CurrentNode.AppendChild(xmlNode), this);
      }

      /// <summary>
      /// Replacement map for characters that are illegal in xml names. The escaping must be bijective (reversible) in all cases.
      /// </summary>
      private static Dictionary<char, string> illegalCharachterReplacementMap = new Dictionary<char, string>()
         {
            {' ', "__nbsp--"},
            {'/', "__fslash--"},
            {':', "__colon--"},
            {'|', "__vbar--"},
            {'(', "__lp--"},
            {')', "__rp--"},
            {'[', "__lsb--"},
            {']', "__rsb--"},
            {'{', "__lb--"},
            {'}', "__rb--"},
            {'<', "__lt--"},
            {'>', "__gt--"},
            {'&', "__amp--"},
            {'\"', "__quot--"},
            {'\'', "__apos--"},
         };

      private string Escape2NormalChars(string source)
      {
         // Replaces each escape token with its character, so "a__fslash--b" becomes "a/b". Applied
         // to key names, value names and StoragePath before they reach callers.
         foreach (KeyValuePair<char, string> pair in illegalCharachterReplacementMap)
         {
            if (source.Contains(pair.Value))
            {
               source = source.Replace(pair.Value, pair.Key.ToString());
            }
         }

         return source;
      }

      private string Normal2EscapeChars(string source)
      {
         // Null passes through unchanged.
         if (source == null)
         {
            return source;
         }

         // create (once) a string with illegal characters
         if (illegalChars == null)
         {
            // The static list of mapped characters is built on first use.
            illegalChars = string.Empty;
            foreach (KeyValuePair<char, string> pair in illegalCharachterReplacementMap)
            {
               illegalChars = illegalChars + pair.Key;
            }
         }

         // A name without any mapped character is returned unchanged.
         if (source.IndexOfAny(illegalChars.ToCharArray(), 0) == -1)
         {
            return source;
         }

         string toRep = string.Empty;

         // Each mapped character is replaced by its token, so "a/b c" becomes
         // "a__fslash--b__nbsp--c". Because tokens contain only letters, underscores and hyphens,
         // escaping an already escaped name changes nothing.
         foreach (char c in source)
         {
            if (illegalCharachterReplacementMap.ContainsKey(c))
            {
               string substitute = illegalCharachterReplacementMap[c];
               toRep = toRep + substitute;
            }
            else
            {
               toRep = toRep + c;
            }
         }

         return toRep;
      }

      /// <summary>
      /// Concatenation of the map's characters, filled by the first Normal2EscapeChars call that
      /// gets a non-null name.
      /// </summary>
      private static string illegalChars = null;

      /// <summary>
      /// Inits the XML.
      /// </summary>
      /// <remarks>
      /// Disputable design - what does this functions do? Rather use constants?
      /// </remarks>
      /// <param name="root">The root.</param>
      /// <returns></returns>
      private static string InitXml(string root)
      {
         string xmlData = "<?xml version=\"1.0\"?><";
         xmlData += (string.IsNullOrEmpty(root) ? "Root" : root);
         xmlData += " Copyright=\"Copyright (c) Lornevia AS, Norway 2003\" SoftwareVersion=\"1.0\" FileFormatVersion=\"1.0\"></";
         xmlData += (string.IsNullOrEmpty(root) ? "Root" : root);
         xmlData += ">";
         return xmlData;
      }

      #endregion
   }
}
