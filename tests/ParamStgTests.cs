/*
 * Exercises ParamStg, which reads and writes named values in a structured storage. The first test
 * covers defaults for missing names, key navigation, CDATA text, the IHierarchicalParameterStg
 * view, and a null storage that is not OK and returns defaults. The second opens memory, XML,
 * XML-file and registry storages through ParamStg's factory methods and reads back what it wrote.
 * The third saves and loads component state with Helper and PersistStateUtil, where the
 * component's Name picks the key its values go under.
 */
using System.IO;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.PersistState;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.GeographicalHelpers;
using Microsoft.Win32;
using Xunit;

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class ParamStgTests
  {
    [Fact]
    public void WrapsAnyStorageWithDefaultsKeysValuesAndCData()
    {
      var stg = new ParamStg(XmlStructuredStorage.CreateFromString("<Root><Sonar Range=\"250\"/><Other/></Root>"));
      Assert.True(stg.IsOk);
      // Keys lists the root's child elements in document order; EnterKey then makes Sonar the
      // current key for the value calls below.
      Assert.Equal(new[] { "Sonar", "Other" }, stg.Keys);
      Assert.True(stg.EnterKey("Sonar"));
      Assert.Equal(250, stg.GetLongValue("Range", 0));
      // A name that is absent returns the default passed in, for each value type tried.
      Assert.Equal(5, stg.GetLongValue("Missing", 5));
      Assert.Equal(1.5, stg.GetDoubleValue("Missing", 1.5));
      Assert.Equal("d", stg.GetStrValue("Missing", "d"));
      stg.SetBoolValue("On", true);
      stg.SetCDataStrValue("Note", "<free text>");
      Assert.True(stg.GetBoolValue("On", false));
      Assert.Equal("<free text>", stg.GetCDataStrValue("Note", null));
      Assert.Equal("dflt", stg.GetCDataStrValue("Missing", "dflt"));
      // Values lists the current key's names in order: the existing Range attribute first, then On
      // and Note in the order they were written.
      Assert.Equal(new[] { "Range", "On", "Note" }, stg.Values);
      // StoragePath joins the element names from the root down to the current key with
      // backslashes.
      Assert.Equal(@"Root\Sonar", stg.StoragePath);

      var h = (IHierarchicalParameterStg)stg;
      Assert.True(h.SetValue("Gain", 2.5));
      Assert.Equal(2.5, h.GetValue("Gain", 0.0));
      // Clone opens a child key named Beam under the current one; once Width is written to it,
      // GetSubStgs reports it.
      IHierarchicalParameterStg child = h.Clone("Beam");
      child.SetValue("Width", 3);
      Assert.Equal(new[] { "Beam" }, h.GetSubStgs());

      // Wrapping null makes IsOk false, makes getters return the given default, and makes
      // IsNullOrEmpty true.
      var empty = new ParamStg(null);
      Assert.False(empty.IsOk);
      Assert.Equal(4, empty.GetLongValue("x", 4));
      Assert.True(ParamStg.IsNullOrEmpty(empty));
    }

    [Fact]
    public void StoragesCreatedByProgIdReadBackWhatIsWritten()
    {
      ParamStg memory = ParamStg.OpenMemoryStg("Settings");
      memory.SetLongValue("Count", 3);
      Assert.Equal(3, memory.GetLongValue("Count", 0));

      ParamStg xml = ParamStg.NewXMLStg("Settings");
      xml.SetStrValue("Name", "x");
      Assert.Equal("x", xml.GetStrValue("Name", null));

      string file = Path.GetTempFileName();
      File.WriteAllText(file, "<Config><Sonar Range=\"100\"/></Config>");
      string root;
      // OpenXMLStg reads the file and passes back the name of its root element.
      ParamStg opened = ParamStg.OpenXMLStg(file, out root);
      Assert.Equal("Config", root);
      opened.EnterKey("Sonar");
      Assert.Equal(100, opened.GetLongValue("Range", 0));

      // Values go under HKEY_CURRENT_USER at this path; the direct registry read below shows the
      // count stored as the integer 7.
      ParamStg registry = ParamStg.OpenRegistryStg(@"Software\LorneviaTests\ParamStg");
      registry.SetLongValue("Count", 7);
      registry.SetDoubleValue("Gain", 0.5);
      Assert.Equal(7, registry.GetLongValue("Count", 0));
      Assert.Equal(0.5, registry.GetDoubleValue("Gain", 0));
      Assert.Equal(-1, registry.GetLongValue("Missing", -1));
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\LorneviaTests\ParamStg"))
        Assert.Equal(7, key.GetValue("Count"));
    }

    /// <summary>
    /// Its Name, Sonar, names the key that Helper saves it under and loads it from; both methods
    /// report 0 as their result.
    /// </summary>
    private class Component : IPersistStateDN, IComponentInfo
    {
      public string Name { get { return "Sonar"; } }
      public int Range;

      public void SaveState_r(object context, int flags, object clientsEnum, out int result)
      {
        new ParamStg(context).SetLongValue("Range", Range);
        result = 0;
      }

      public void LoadState_r(object context, int flags, object clientsEnum, out int result)
      {
        // -1 marks a load that found no Range value.
        Range = new ParamStg(context).GetLongValue("Range", -1);
        result = 0;
      }
    }

    /// <summary>
    /// Keeps only what it is handed, so the test can check the context and flag that
    /// PersistStateUtil passes to the older interface.
    /// </summary>
    private class LegacyComponent : IPersistState
    {
      public bool Leave;
      public object Context;

      public void SaveState(object context, bool leavePropertiesAndFlags, object clientsEnum)
      {
        Context = context;
        Leave = leavePropertiesAndFlags;
      }

      public void LoadState(object context, bool leavePropertiesAndFlags, object clientsEnum)
      {
        Context = context;
        Leave = leavePropertiesAndFlags;
      }
    }

    [Fact]
    public void ComponentStateIsSavedAndLoadedUnderItsName()
    {
      XmlStructuredStorage stg = XmlStructuredStorage.CreateEmpty();
      Assert.Equal(0, Helper.SaveState(new Component { Range = 42 }, stg, 0, null));
      var loaded = new Component();
      Assert.Equal(0, Helper.LoadState(loaded, stg, 0, null));
      Assert.Equal(42, loaded.Range);

      // GetComponentKey returns the key named after the component, which holds the Range of 42
      // just saved; a component without IComponentInfo has no name, so the key is null and
      // SaveState returns -1.
      ParamStg key = Helper.GetComponentKey(new Component(), stg);
      Assert.Equal(42, key.GetLongValue("Range", 0));
      Assert.Null(Helper.GetComponentKey(new LegacyComponent(), stg));
      Assert.Equal(-1, Helper.SaveState(new PersistOnly(), stg, 0, null));

      var again = new Component();
      // Loading straight from that key's raw storage restores the value without going through
      // Helper.
      Assert.Equal(0, PersistStateUtil.LoadPersistState(key.RAWSTG, again, 0, null, 9));
      Assert.Equal(42, again.Range);
      var legacy = new LegacyComponent();
      // For an IPersistState component the call here returns 9, its last argument; a flags value
      // of 4 arrives as leavePropertiesAndFlags true, and 1 arrives as false.
      Assert.Equal(9, PersistStateUtil.SavePersistState(stg, legacy, 4, null, 9));
      Assert.True(legacy.Leave);
      PersistStateUtil.LoadPersistState(stg, legacy, 1, null, 0);
      Assert.False(legacy.Leave);
    }

    /// <summary>
    /// Implements only IPersistStateDN, so it carries no name.
    /// </summary>
    private class PersistOnly : IPersistStateDN
    {
      public void SaveState_r(object context, int flags, object clientsEnum, out int result) { result = 0; }
      public void LoadState_r(object context, int flags, object clientsEnum, out int result) { result = 0; }
    }
  }
}
