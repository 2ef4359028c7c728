/*
 * Exercises the library's device and helper classes against local counterparts: a power box and a
 * wake-up power control talking over the loopback address to a PowerSwitch and a WakeUpClient,
 * adapter lookup by IP address, process launching and assembly checks, packed struct
 * serialization, and position-object XML and view updates. Each test builds its own objects. The
 * network tests only pass while their listener is alive, which is why they run inside its using
 * block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.PositionObjects;
using Lornevia.CommonAndInterfaces.Utility.Powers;
using Lornevia.Host.Stubs;
using Xunit;

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class DeviceAndHelperTests
  {
    [Fact]
    public void PowerBoxSwitchesPlugsAndReadsThemBack()
    {
      var box = new PowerBoxControl(IPAddress.Loopback);
      // Nothing is listening yet, so a command reports failure as false, while the PortsOn query
      // reports it by throwing.
      Assert.False(box.On());
      Assert.Throws<Exception>(() => box.PortsOn());
      using (var powerSwitch = new PowerSwitch(IPAddress.Loopback))
      {
        Assert.True(box.On());
        Assert.Equal(new[] { true, true, true, true }, powerSwitch.Plugs);
        Assert.True(box.Off(IpsPlugName.Plug2));
        Assert.Equal(new[] { true, false, true, true }, powerSwitch.Plugs);
        // PortsOn gives pairs in no asserted order, so they are sorted by plug key to line up with
        // the switch's Plugs array of four.
        Assert.Equal(new[] { true, false, true, true }, box.PortsOn().OrderBy(p => p.Key).Select(p => p.Value.IsOn));
        Assert.False(box.IsPortOn(IpsPlugName.Plug2));
        Assert.True(box.Off());
        // After Off() cleared every plug, switching Plug4 alone must give [false, false, false,
        // true]; a per-plug On leaves the other plugs off.
        Assert.True(box.On(IpsPlugName.Plug4));
        Assert.Equal(new[] { false, false, false, true }, powerSwitch.Plugs);
        Assert.True(box.IsPortOn(IpsPlugName.Plug4));
      }
    }

    [Fact]
    public void PowerControlSendsTheWakeUpCommands()
    {
      using (var client = new WakeUpClient(IPAddress.Loopback))
      {
        var control = new PowerControl(IPAddress.Loopback);
        Assert.True(control.On());
        Assert.True(control.Off());
        // On and Off must send command bytes 1 and 2, in that order, and these are the two the
        // client received.
        Assert.Equal(new byte[] { 1, 2 }, client.Commands(2));
      }
    }

    [Fact]
    public void NetworkAdapterIsFoundByAddress()
    {
      var network = new NetworkUtilities();
      string loopback = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
        .First(n => n.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback).Id;
      // The expected Id comes from the platform's loopback interface. An address that no local
      // adapter carries must give null rather than throw.
      Assert.Equal(loopback, network.GetAdapterId("127.0.0.1"));
      Assert.Null(network.GetAdapterId("203.0.113.77"));
    }

    [DllImport("kernel32")]
    private static extern int RedirectionDisabled();

    [Fact]
    public void ProcessUtilitiesRunProgramsAndInspectAssemblies()
    {
      string output = Path.GetTempFileName();
      // With sh -c, the argument after the command string becomes $0, so the script writes "ran"
      // into the temp file. HasExited is asserted at once, so the final true must make
      // RunApplication wait for the exit.
      Process process = ProcessUtilities.RunApplication("/bin/sh", "-c \"echo $0 > " + output + "\" ran", ProcessWindowStyle.Hidden, true);
      Assert.True(process.HasExited);
      Assert.Equal("ran", File.ReadAllText(output).Trim());
      // A program that cannot start leaves file-system redirection as it was.
      Assert.ThrowsAny<Exception>(() => ProcessUtilities.RunApplication("/no/such/program", "", ProcessWindowStyle.Hidden, false));
      // Checked after the failed start above.
      Assert.Equal(0, RedirectionDisabled());
      Assert.EndsWith("\\", ProcessUtilities.WindowsPath() + "\\");
      // The library assembly needs COM registration and the test assembly does not, yet the
      // library assembly is not treated as a COM interop assembly.
      Assert.True(ProcessUtilities.NeedsComRegistration(typeof(XmlStructuredStorage).Assembly));
      Assert.False(ProcessUtilities.NeedsComRegistration(typeof(DeviceAndHelperTests).Assembly));
      Assert.False(ProcessUtilities.IsComInterop(typeof(XmlStructuredStorage).Assembly));
    }

    /// <summary>
    /// Pack = 1 removes padding: 2 + 4 + 8 = 14 bytes. Default packing would place Length at offset
    /// 4 and Range at 8, giving 16.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct Header
    {
      public short Id;
      public int Length;
      public double Range;
    }

    [Fact]
    public void RawSerializingRoundTripsAStruct()
    {
      byte[] raw = RawSerializing.Serialize(new Header { Id = 7, Length = 1024, Range = 12.5 });
      Assert.Equal(14, raw.Length);
      // A 17-byte buffer, 3 bytes too long, still yields the first 14 bytes as the struct. A
      // 13-byte buffer, one short, gives null instead of throwing.
      var back = (Header)RawSerializing.Deserialize(raw.Concat(new byte[3]).ToArray(), typeof(Header));
      Assert.Equal(7, back.Id);
      Assert.Equal(1024, back.Length);
      Assert.Equal(12.5, back.Range);
      Assert.Null(RawSerializing.Deserialize(new byte[13], typeof(Header)));
    }

    /// <summary>
    /// Returns the root element, so the attribute reads in the tests run on the object element
    /// itself.
    /// </summary>
    private static XmlNode Node(string xml)
    {
      var document = new XmlDocument();
      document.LoadXml(xml);
      return document.DocumentElement;
    }

    [Fact]
    public void PositionObjectXmlReadsBack()
    {
      // Arguments follow IPositionObject's property order, as the reads of lat 59.5 and speed 3.5
      // show.
      var target = new PositionObject(PositionObjectType.Target, 7, 1234u, 59.5, 10.75, 30.0, 250.0, 45.0, 0.2, 90.0, 3.5, "wreck", true, SaAlarmState.Alarm);
      XmlNode node = Node(PositionObjectsUtilities.MakePositionObjectXml(target));
      Assert.Equal(PositionObjectType.Target, PositionObjectsUtilities.ConvertToType(node, "type"));
      Assert.Equal(7, PositionObjectsUtilities.ConvertToInt(node, "id"));
      Assert.Equal(1234u, PositionObjectsUtilities.ConvertToUInt(node, "uid"));
      Assert.Equal(59.5, PositionObjectsUtilities.ConvertToDouble(node, "lat"));
      Assert.Equal(3.5, PositionObjectsUtilities.ConvertToDouble(node, "speed"));
      Assert.Equal("wreck", PositionObjectsUtilities.ConvertToString(node, "comments"));
      Assert.True(PositionObjectsUtilities.ConvertToBoolean(node, "isobjecthighlighted"));
      Assert.Equal(SaAlarmState.Alarm, PositionObjectsUtilities.ConvertToAlarmState(node, "alarmstate"));
      // An apostrophe and an ampersand must survive the trip, so the generated XML has to escape
      // them inside attribute text.
      target.Comments = "diver's buoy & chain";
      Assert.Equal("diver's buoy & chain", PositionObjectsUtilities.ConvertToString(Node(PositionObjectsUtilities.MakePositionObjectXml(target)), "comments"));

      var mark = new PositionObject(null, 59.0, 10.0, null);
      // This mark has no range, so that attribute reads back as null. Its alarm state reads back
      // as Attention although none was given, while a missing alarm attribute reads as NoAlarm and
      // an unknown type text as null.
      node = Node(PositionObjectsUtilities.MakePositionObjectRelativePositionXml(mark));
      Assert.Equal(PositionObjectType.Mark, PositionObjectsUtilities.ConvertToType(node, "type"));
      Assert.Null(PositionObjectsUtilities.ConvertToDouble(node, "range"));
      Assert.Null(PositionObjectsUtilities.ConvertToString(node, "missing"));
      Assert.Equal(SaAlarmState.Attention, PositionObjectsUtilities.ConvertToAlarmState(node, "alarmstate"));
      Assert.Equal(SaAlarmState.NoAlarm, PositionObjectsUtilities.ConvertToAlarmState(node, "missing"));
      Assert.Null(PositionObjectsUtilities.ConvertToType(Node("<Object type='X'/>"), "type"));
      Assert.Null(XmlUtilites.GetXmlAttribute(node, "missing"));
    }

    [Fact]
    public void ViewPositionObjectUpdatesAndNotifies()
    {
      var view = new ViewPositionObject(new PositionObject(PositionObjectType.Target, 7, 1234u, 59.5, 10.75, null, 250.0));
      // Id is the type letter plus the reusable identifier. CombinedId appends the unique
      // identifier in parentheses.
      Assert.Equal("T7", view.Id);
      Assert.Equal("T7 (1234)", view.CombinedId);
      var changed = new System.Collections.Generic.List<string>();
      view.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

      // Only Latitude changes (59.5 to 59.6) and Range repeats 250.0, so just one PropertyChanged
      // is raised. Null fields such as Longitude and Type keep their old values. UniqueIdentifier,
      // however, takes the null, which turns CombinedId into "T7 ()".
      view.Update(new PositionObject(null, null, null, 59.6, null, null, 250.0, null, null, null, null, null, false, SaAlarmState.NoAlarm));
      Assert.Equal(new[] { "Latitude" }, changed);
      Assert.Equal(10.75, view.Longitude);
      Assert.Equal(PositionObjectType.Target, view.Type);
      Assert.Null(view.UniqueIdentifier);
      Assert.Equal(SaAlarmState.NoAlarm, view.AlarmState);
      Assert.Equal("T7 ()", view.CombinedId);
      // Manual shares Mark's value, and with no reusable identifier the Id is the letter alone.
      Assert.Equal("M", new ViewPositionObject(new PositionObject(PositionObjectType.Manual, null, null, null)).Id);
    }
  }
}
