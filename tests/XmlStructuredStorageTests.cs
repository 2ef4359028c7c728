/*
 * Checks XmlStructuredStorage, an XML-backed parameter store with a cursor. EnterKey moves into a
 * child element and creates it on an empty storage, LeaveKey moves back, and values are read and
 * written on the current element. The tests cover loading from strings and files, typed values,
 * arrays, CDATA, enumeration and deletion through its interfaces, escaping of names, auto-save,
 * merging and the write-only copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.StructuredParameterStorage;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Xunit;

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class XmlStructuredStorageTests
  {
    [Fact]
    public void StorageFromStringReadsAndSaves()
    {
      XmlStructuredStorage stg = XmlStructuredStorage.CreateFromString("<Root><Sonar Range=\"250\" Name=\"Main\"/></Root>");
      // EnterKey returns true when the child element is found and moves the cursor into it.
      Assert.True(stg.EnterKey("Sonar"));
      // Range is an attribute of Sonar; a missing value returns the given default, as with 7
      // below.
      Assert.Equal(250, stg.GetLongValue("Range", 0));
      Assert.Equal("Main", stg.GetStrValue("Name", ""));
      Assert.Equal(7, stg.GetLongValue("Missing", 7));
      stg.SetLongValue("Range", 500);
      Assert.Contains("Range=\"500\"", stg.Save());

      // An element can also be entered through its name attribute: Item name="alpha" is reached by
      // EnterKey("alpha").
      XmlStructuredStorage legacy = XmlStructuredStorage.CreateFromString("<Root><A><Settings/></A><B/><Item name=\"alpha\" Range=\"5\"/></Root>");
      legacy.EnterKey("alpha");
      Assert.Equal(5, legacy.GetLongValue("Range", 0));
      legacy.LeaveKey();
      legacy.EnterKey("A");
      // LeaveKey after GetFirstKey returns the cursor to Root, so Settings is then entered under
      // B, not A, as the path Root\B\Settings shows.
      legacy.GetFirstKey();
      legacy.LeaveKey();
      legacy.EnterKey("B");
      legacy.EnterKey("Settings");
      Assert.Equal(@"Root\B\Settings", legacy.StoragePath);

      // Malformed xml is reported, by IsOk and by the string storage interface.
      Assert.False(XmlStructuredStorage.CreateFromString("<Root>").IsOk);
      string root, error;
      ((IXmlStringStorage)XmlStructuredStorage.CreateEmpty()).LoadFromXmlString("<Root>", out root, out error);
      Assert.NotEqual("", error);
    }

    [Fact]
    public void TypedValuesRoundTripThroughAFile()
    {
      string file = Path.GetTempFileName();
      XmlStructuredStorage stg = XmlStructuredStorage.CreateEmpty();
      stg.EnterKey("Display");
      stg.SetLongValue("Long", -12);
      stg.SetBoolValue("Bool", true);
      stg.SetStrValue("Str", "text");
      stg.SetDoubleValue("Double", 2.5);
      stg.SetFloatValue("Float", 1.25f);
      // The value 1UL << 40 does not fit in 32 bits, so reading it back shows LongLong keeps the
      // full width.
      stg.SetLongLongValue("LongLong", 1UL << 40);
      stg.Save(file);

      XmlStructuredStorage read = XmlStructuredStorage.CreateFromFile(file);
      read.EnterKey("Display");
      Assert.Equal(-12, read.GetLongValue("Long", 0));
      Assert.True(read.GetBoolValue("Bool", false));
      Assert.Equal("text", read.GetStrValue("Str", null));
      Assert.Equal(2.5, read.GetDoubleValue("Double", 0));
      Assert.Equal(1.25f, read.GetFloatValue("Float", 0));
      Assert.Equal(1UL << 40, read.GetLongLongValue("LongLong", 0));
      // GetVariantValue with VT_R8 returns the value as a boxed double.
      Assert.Equal(2.5, read.GetVariantValue("Double", VarEnum.VT_R8));
      Assert.Equal("x", read.GetStrValue("Missing", "x"));
      Assert.False(read.GetBoolValue("Missing", false));
      // Loading a missing file does not throw; the storage has a null CurrentNode.
      Assert.Null(XmlStructuredStorage.CreateFromFile(file + ".missing").CurrentNode);
    }

    [Fact]
    public void ArraysCDataAndEnumeration()
    {
      XmlStructuredStorage stg = XmlStructuredStorage.CreateEmpty();
      var h3 = (IHierarchicalParameterStg3)stg;
      // The generic SetValue and GetValue store whole arrays under one name; a missing name
      // returns the given default array.
      Assert.True(h3.SetValue("Gains", new[] { 1.5, -2.0 }));
      Assert.True(h3.SetValue("Flags", new[] { true, false }));
      Assert.Equal(new[] { 1.5, -2.0 }, h3.GetValue("Gains", new double[0]));
      Assert.Equal(new[] { true, false }, h3.GetValue("Flags", new bool[0]));
      Assert.Equal(new[] { 9 }, h3.GetValue("Missing", new[] { 9 }));

      var xml = (IStructuredParameterStorageXML)stg;
      // Returns 0 on success, and the text keeps < and & as they were.
      Assert.Equal(0, xml.SetCDataStrValue("Script", "a < b && c"));
      string text;
      Assert.Equal(0, xml.GetCDataStrValue("Script", out text));
      Assert.Equal("a < b && c", text);

      stg.EnterKey("A");
      stg.SetLongValue("x", 1);
      stg.LeaveKey();
      stg.EnterKey("B");
      stg.SetLongValue("y", 2);
      stg.LeaveKey();
      // Keys lists child elements and Values lists stored values, each in the order they were
      // added; the CDATA value counts as a value.
      Assert.Equal(new[] { "A", "B" }, stg.Keys);
      Assert.Equal(new[] { "Gains", "Flags", "Script" }, stg.Values);
      // Adds X under A so the enumeration shows A with one child and B with none.
      stg.EnterKey("A");
      stg.EnterKey("X");
      stg.LeaveKey();
      stg.LeaveKey();
      var visited = new List<string>();
      // SubStorages yields one storage for each child of the current element.
      foreach (XmlStructuredStorage sub in ((IHierarchicalParameterStg2)stg).SubStorages)
        visited.Add(sub.CurrentNode.Name + ":" + string.Join(",", sub.Keys));
      Assert.Equal(new[] { "A:X", "B:" }, visited);

      ((IElementRemover)stg).DeleteValue("Flags");
      ((IElementRemover)stg).DeleteKey("A");
      Assert.Equal(new[] { "Gains", "Script" }, stg.Values);
      Assert.Equal(new[] { "B" }, stg.Keys);
      // DeleteSubStorage returns true once the child is removed.
      Assert.True(h3.DeleteSubStorage("B"));
      Assert.Empty(stg.Keys);
    }

    [Fact]
    public void ForbiddenCharactersInNamesAreEscapedAndReadBack()
    {
      XmlStructuredStorage stg = XmlStructuredStorage.CreateEmpty();
      // Spaces, parentheses and brackets are not allowed in XML names. The storage escapes them
      // when writing, and StoragePath, Keys and Values give back the original text.
      stg.EnterKey("Beam 1 (port)");
      stg.SetStrValue("Gain [dB]", "3");
      Assert.Equal(@"Root\Beam 1 (port)", stg.StoragePath);

      XmlStructuredStorage read = XmlStructuredStorage.CreateFromString(stg.Save());
      Assert.Equal(new[] { "Beam 1 (port)" }, read.Keys);
      Assert.True(((IHierarchicalParameterStg)read).ContainsSubStg("Beam 1 (port)"));
      read.EnterKey("Beam 1 (port)");
      Assert.Equal("3", read.GetStrValue("Gain [dB]", null));
      ((IStructuredParameterStorageXML)read).SetCDataStrValue("Start Script", "run");
      Assert.Equal(new[] { "Gain [dB]", "Start Script" }, read.Values);
    }

    [Fact]
    public void AutoSaveAndSaveNowWriteBackToTheLoadedFile()
    {
      string file = Path.GetTempFileName();
      File.WriteAllText(file, "<Root/>");
      XmlStructuredStorage stg = XmlStructuredStorage.CreateFromFile(file);
      var control = (IXmlStorageControl)stg;
      // With AutoSaveChanges set to 1, each write goes to the loaded file at once; with 0, changes
      // wait for SaveNow.
      control.AutoSaveChanges = 1;
      stg.SetLongValue("Saved", 1);
      Assert.Equal(1, XmlStructuredStorage.CreateFromFile(file).GetLongValue("Saved", 0));

      control.AutoSaveChanges = 0;
      stg.SetLongValue("Later", 2);
      Assert.Equal(0, XmlStructuredStorage.CreateFromFile(file).GetLongValue("Later", 0));
      string error;
      control.SaveNow(out error);
      Assert.Equal(2, XmlStructuredStorage.CreateFromFile(file).GetLongValue("Later", 0));
      // A storage with no file to save to says so.
      ((IXmlStorageControl)XmlStructuredStorage.CreateEmpty()).SaveNow(out error);
      Assert.NotEqual("", error);
    }

    [Fact]
    public void MergeCopiesValuesAndHonoursOverwrite()
    {
      // The merge overwrites matching values (A becomes 2), adds new ones (B), and merges
      // same-named children so that both K and L are kept. MergeOperation="Overwrite" replaces the
      // target's Wipe, dropping its Child.
      XmlStructuredStorage target = XmlStructuredStorage.CreateFromString(
        "<Root A=\"1\"><Keep K=\"1\"/><Wipe Old=\"1\"><Child/></Wipe></Root>");
      XmlStructuredStorage source = XmlStructuredStorage.CreateFromString(
        "<Root A=\"2\" B=\"3\"><Keep L=\"2\"/><Wipe MergeOperation=\"Overwrite\" New=\"1\"/></Root>");
      Assert.True(target.Merge(source, null));
      Assert.Equal(2, target.GetLongValue("A", 0));
      Assert.Equal(3, target.GetLongValue("B", 0));
      target.EnterKey("Keep");
      Assert.Equal(1, target.GetLongValue("K", 0));
      Assert.Equal(2, target.GetLongValue("L", 0));
      target.LeaveKey();
      target.EnterKey("Wipe");
      Assert.Empty(target.Keys);
      Assert.Equal(1, target.GetLongValue("New", 0));
    }

    [Fact]
    public void MergeRulesMatchByIdentityAndAppend()
    {
      XmlStructuredStorage target = XmlStructuredStorage.CreateFromString(
        "<Root><Item Name=\"a\" V=\"1\"/></Root>");
      XmlStructuredStorage source = XmlStructuredStorage.CreateFromString(
        "<Root><Item Name=\"a\" V=\"2\"/><Item Name=\"b\" V=\"3\"/></Root>");
      // The rule matches Item elements under Root by their Name attribute in Append mode, so item
      // a is updated to V=2 and item b is added.
      var rules = new List<MergeRule> { new MergeRule("Root", "Item", "Name", MergeMode.Append) };
      Assert.True(target.Merge(source, rules));
      var items = target.CurrentNode.SelectNodes("Item").Cast<System.Xml.XmlElement>()
        .Select(e => e.GetAttribute("Name") + "=" + e.GetAttribute("V")).ToArray();
      Assert.Equal(new[] { "a=2", "b=3" }, items);
    }

    [Fact]
    public void WriteOnlyCopyReceivesOnlyTheWrites()
    {
      XmlStructuredStorage stg = XmlStructuredStorage.CreateFromString("<Root><Old X=\"1\"/></Root>");
      // Only writes made after this flag is set go into the write-only copy;
      // SaveWriteOnlyToXmlFile saves that copy, so Old is absent from the file.
      stg.UseWriteOnlyCopy = true;
      stg.EnterKey("New");
      stg.SetLongValue("Y", 2);
      string file = Path.GetTempFileName();
      stg.SaveWriteOnlyToXmlFile(file);
      XmlStructuredStorage copy = XmlStructuredStorage.CreateFromFile(file);
      Assert.Equal(new[] { "New" }, copy.Keys);
      copy.EnterKey("New");
      Assert.Equal(2, copy.GetLongValue("Y", 0));
    }
  }
}
