/*
 * Tests the parameter framework end to end. Typed providers are added to a ParameterServer under a
 * path, and typed proxies subscribe to that path, receive the value with its attributes, stage
 * local edits and send them on AcceptChanges. Further tests cover subscribing through a publisher
 * and reporting failures by cookie, each typed proxy kind, and the provider's range checks, locks,
 * error codes, status and serialization. The rest cover the list, queue and array kinds, a WPF
 * string parameter that translates its value list, and ParamProv's typed reads and writes through
 * a server.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.Host.Stubs;
using Xunit;

namespace Lornevia.CommonAndInterfaces.Utility.Tests
{
  public class ParameterTests
  {
    /// <summary>
    /// Subscribes on the calling thread, so the proxy already holds the first value when this
    /// returns.
    /// </summary>
    private static T Proxy<T>(ParameterServer server, string path) where T : ParameterProxy, new()
    {
      var proxy = new T { Server = server, DataSource = "Sonar", Path = path };
      proxy.Subscribe();
      return proxy;
    }

    [Fact]
    public void ProviderServedThroughTheServerReachesAProxyAndBack()
    {
      var server = new ParameterServer("Sonar");
      var range = new IntParameter();
      // Value 100 with limits 10 and 1000; the description comes back to subscribers as an
      // attribute.
      range.Initialize("Range", "Range in metres", 100, 10, 1000, 200);
      server.Add("Range", range);

      var proxy = Proxy<IntParameterProxy>(server, "Range");
      var events = new List<ParameterProxy.ValueChangeEventArgs>();
      proxy.ValueChangeEvent += (s, e) => events.Add(e);
      Assert.True(proxy.IsValid());
      Assert.Equal(100, proxy.GetValue());

      range.Set(300);
      Assert.Equal(300, proxy.GetValue());
      // Each notification carries the attributes too, so subscribers see Maximum and Description
      // along with the value.
      Assert.Equal(1000, events[0].Attributes["Maximum"].Value);
      Assert.Equal("Range in metres", events[0].Attributes["Description"].Value);

      // SetValue only stages the edit: HasChanged turns true, and the provider keeps 300 until
      // AcceptChanges.
      proxy.SetValue(400);
      Assert.True(proxy.HasChanged());
      Assert.Equal(300, range.Value);
      proxy.AcceptChanges();
      Assert.Equal(400, range.Value);
      // 5000 lies above the maximum of 1000, so accepting it leaves the provider at 400.
      proxy.SetValue(5000);
      proxy.AcceptChanges();
      Assert.Equal(400, range.Value);

      // SetByTime writes the value and its timestamp together.
      proxy.SetByTime(500, 77UL);
      Assert.Equal(77UL, range.TimeStamp);

      // After Unsubscribe the proxy is not valid and keeps 500, its last value, while the provider
      // moves to 600; PollValue then fetches the current value once.
      proxy.Unsubscribe();
      Assert.False(proxy.IsValid());
      range.Set(600);
      Assert.Equal(500, proxy.GetValue());
      proxy.PollValue();
      Assert.Equal(600, proxy.GetValue());

      // A path the server does not have leaves the proxy not valid, without throwing.
      var missing = Proxy<IntParameterProxy>(server, "NoSuchParameter");
      Assert.False(missing.IsValid());
      proxy.Terminate();
    }

    /// <summary>
    /// Never sends anything and hands out fixed cookies, 42 for subscriptions and 43 for reads, so
    /// the test plays the server by calling the proxy's notifications with those cookies.
    /// </summary>
    private class SilentPublisher : IParameterPublisher3, IParameterServerDN
    {
      public void SubscribeEx1(string path, IParameterSubscriber2 subscriber, ref int cookie, ref object additionalInfo) { cookie = 42; }
      public void CloseSubscriptionEx(string path, int cookie) { }
      public void Subscribe_r(string path, object subscriber, ref int cookie, ref int hResult) { cookie = 42; }
      public void CloseSubscriptionNC_r(string path, int cookie, ref int hResult) { }
      public void SetParameterNC_r(string path, object value, ref int hResult) { }
      public void SetParameterByTimeNC_r(string path, object value, ulong time, ref int hResult) { }
      public void GetParameter_r(string path, object subscriber, ref int cookie, ref int hResult) { cookie = 43; }
    }

    [Fact]
    public void ProxySubscribesThroughAPublisher()
    {
      var server = new ParameterServer("Sonar");
      var gain = new DoubleParameter();
      gain.Initialize("Gain", "", 1.5);
      server.Add("Gain", gain);
      // Publisher takes the place of Server and DataSource; values still follow the provider until
      // Unsubscribe.
      var proxy = new DoubleParameterProxy { Publisher = server, Path = "Gain" };
      proxy.Subscribe();
      Assert.Equal(1.5, proxy.GetValue());
      gain.Set(2.5);
      Assert.Equal(2.5, proxy.GetValue());
      proxy.Unsubscribe();
      gain.Set(3.5);
      Assert.Equal(2.5, proxy.GetValue());

      // A failed subscription reported later, then a stray reply under its cookie: the proxy stays not valid.
      var pending = new IntParameterProxy { Publisher = new SilentPublisher(), Path = "Range" };
      pending.Subscribe();
      // -1 reports the operation under cookie 42 as failed.
      pending.NotifyOperationFinished(42, -1, "No such parameter");
      pending.NotifyValueChanged(42, 7, 0UL, null);
      Assert.False(pending.IsValid());
      // A poll that the server reports failed leaves the proxy not valid.
      var polled = new IntParameterProxy { Server = new SilentPublisher(), DataSource = "Sonar", Path = "Range" };
      // With Server set, PollValue goes through GetParameter_r, which hands out cookie 43.
      polled.PollValue();
      polled.NotifyOperationFinished(43, -1, "No such parameter");
      Assert.False(polled.IsValid());
    }

    [Fact]
    public void EachTypedProxyReceivesAndWritesItsProvidersValue()
    {
      var server = new ParameterServer("Sonar");
      // One provider of each value kind, each read through a proxy of the matching type.
      var on = new BoolParameter(); on.Initialize("On", "", true); server.Add("On", on);
      var big = new LongLongParameter(); big.Initialize("Big", "", 1UL << 40); server.Add("Big", big);
      var f = new FloatParameter(); f.Initialize("F", "", 0.5f); server.Add("F", f);
      var s = new StringParameter(); s.Initialize("S", "", "a"); server.Add("S", s);
      var ints = new IntArrayParameter(); ints.Initialize("Ints", "", new[] { 1, 2 }); server.Add("Ints", ints);
      var floats = new FloatArrayParameter(); floats.Initialize("Floats", "", new[] { 1f }); server.Add("Floats", floats);
      var doubles = new DoubleArrayParameter(); doubles.Initialize("Doubles", "", new[] { 1.0 }); server.Add("Doubles", doubles);

      var onProxy = Proxy<BoolParameterProxy>(server, "On");
      var bigProxy = Proxy<LongLongParameterProxy>(server, "Big");
      var fProxy = Proxy<FloatParameterProxy>(server, "F");
      var sProxy = Proxy<StringParameterProxy>(server, "S");
      var intsProxy = Proxy<IntArrayParameterProxy>(server, "Ints");
      var floatsProxy = Proxy<FloatArrayParameterProxy>(server, "Floats");
      var doublesProxy = Proxy<DoubleArrayParameterProxy>(server, "Doubles");
      Assert.True(onProxy.GetValue());
      Assert.Equal(1UL << 40, bigProxy.GetValue());
      Assert.Equal(0.5f, fProxy.GetValue());
      Assert.Equal("a", sProxy.GetValue());
      Assert.Equal(new[] { 1, 2 }, intsProxy.GetValue());
      Assert.Equal(new[] { 1f }, floatsProxy.GetValue());
      Assert.Equal(new[] { 1.0 }, doublesProxy.GetValue());

      // Each edit takes effect once its AcceptChanges is called, and the providers then hold the
      // new values.
      onProxy.SetValue(false); onProxy.AcceptChanges();
      bigProxy.SetValue(5UL); bigProxy.AcceptChanges();
      fProxy.SetValue(1.5f); fProxy.AcceptChanges();
      sProxy.SetValue("b"); sProxy.AcceptChanges();
      intsProxy.SetValue(new[] { 3, 4 }); intsProxy.AcceptChanges();
      floatsProxy.SetValue(new[] { 2f }); floatsProxy.AcceptChanges();
      doublesProxy.SetValue(new[] { 2.0 }); doublesProxy.AcceptChanges();
      Assert.False(on.Value);
      Assert.Equal(5UL, big.Value);
      Assert.Equal(1.5f, f.Value);
      Assert.Equal("b", s.Value);
      Assert.Equal(new[] { 3, 4 }, (int[])ints.GetValue());
      Assert.Equal(new[] { 2f }, (float[])floats.GetValue());
      Assert.Equal(new[] { 2.0 }, (double[])doubles.GetValue());
      // A rejected edit gives way to the value the store reported last.
      fProxy.SetValue(9f); fProxy.RejectChanges();
      sProxy.SetValue("z"); sProxy.RejectChanges();
      Assert.Equal(1.5f, fProxy.GetValue());
      Assert.Equal("b", sProxy.GetValue());

      var level = new IntParameter(); level.Initialize("Level", "", 5); server.Add("Level", level);
      // ObjectParameterProxy carries the value untyped: accepting with no edit keeps 5, and a
      // boxed 7 is written to the int provider.
      var objectProxy = Proxy<ObjectParameterProxy>(server, "Level");
      objectProxy.AcceptChanges();
      Assert.Equal(5, level.Value);
      objectProxy.SetValue(7);
      objectProxy.AcceptChanges();
      Assert.Equal(7, level.Value);
    }

    [Fact]
    public void ProviderRangesLocksErrorCodesAndStatus()
    {
      // Limits are 10 to 1000; the list records every value that ParameterValueChanged reports.
      var p = new IntParameter();
      p.Initialize("Range", "", 100, 10, 1000, 200);
      var changes = new List<int>();
      p.ParameterValueChanged += (sender, e) => changes.Add(e.Value);
      // Set and Update throw when the value is outside the limits, above with 2000 and below with
      // 5.
      Assert.Throws<ArgumentOutOfRangeException>(() => p.Set(2000));
      Assert.Throws<ArgumentOutOfRangeException>(() => p.Update(5));

      int result;
      string info;
      // SetValue_r reports out of range through the result code instead of throwing, also for the
      // double and unsigned long providers given 500 against a maximum of 100.
      p.SetValue_r(2000, 0, out result, out info);
      Assert.Equal((int)ParameterServiceError.VALUE_OUT_OF_RANGE, result);
      var gain = new DoubleParameter();
      gain.Initialize("Gain", "", 1.0, 0.0, 100.0, 0.0);
      gain.SetValue_r(500, 0, out result, out info);
      Assert.Equal((int)ParameterServiceError.VALUE_OUT_OF_RANGE, result);
      var pings = new LongLongParameter();
      pings.Initialize("Pings", "", 1UL, 0UL, 100UL, 0UL);
      pings.SetValue_r(500UL, 0, out result, out info);
      Assert.Equal((int)ParameterServiceError.VALUE_OUT_OF_RANGE, result);
      // Text that parses as a number is accepted, so "50" sets the value with result 0, while
      // "abc" gives ERROR.
      p.SetValue_r("abc", 0, out result, out info);
      Assert.Equal((int)ParameterServiceError.ERROR, result);
      p.SetValue_r("50", 0, out result, out info);
      Assert.Equal(0, result);
      p.Update(50);
      // Both the SetValue_r of 50 and the later Update to the same 50 raised the event, so setting
      // an unchanged value still notifies.
      Assert.Equal(new[] { 50, 50 }, changes);
      // TimedUpdate sets 60 and stamps it with time 9.
      p.TimedUpdate(60, 9UL);
      Assert.Equal(9UL, p.TimeStamp);

      // While locked, SetValue_r returns PARAMETER_LOCKED and SetValue makes no change, so the
      // value stays 60.
      p.Lock();
      p.SetValue_r(70, 0, out result, out info);
      Assert.Equal((int)ParameterServiceError.PARAMETER_LOCKED, result);
      p.SetValue(70, 0);
      Assert.Equal(60, p.Value);
      p.Unlock();

      object status;
      // Attribute names are case sensitive: Status holds the 3 reported here, while status throws
      // a COMException.
      p.NotifyStatusChanged(3);
      p.GetAttribute("Status", out status);
      Assert.Equal(3, status);
      Assert.Throws<System.Runtime.InteropServices.COMException>(() => p.GetAttribute("status", out status));
      // The Type attribute gives the COM variant type, VT_I4 for an int parameter.
      new IntParameter("Depth", "", 3).GetAttribute("Type", out status);
      Assert.Equal(VarEnum.VT_I4, status);

      XmlStructuredStorage stg = XmlStructuredStorage.CreateEmpty();
      // Serialize writes the value as text under value, and the attributes under a child key named
      // attributes.
      p.Serialize(stg);
      Assert.Equal("60", stg.GetStrValue("value", null));
      stg.EnterKey("attributes");
      Assert.Equal(1000, stg.GetLongValue("Maximum", 0));
      XmlStructuredStorage listStg = XmlStructuredStorage.CreateEmpty();
      new IntListParameter("Beams", "", new[] { 1, 2, 3 }).Serialize(listStg);
      // A list parameter serializes its elements joined by commas.
      Assert.Equal("1,2,3", listStg.GetStrValue("value", null));
    }

    [Fact]
    public void ListQueueAndArrayKindsTellSubscribers()
    {
      var server = new ParameterServer("Sonar");
      var list = new IntListParameter("List", "", new[] { 1 });
      var queue = new IntQueueParameter("Queue", "", new int[0]);
      var array = new StringArrayParameter();
      array.Initialize("Names", "", new[] { "a", "b" });
      server.Add("List", list);
      server.Add("Queue", queue);
      server.Add("Names", array);
      // The proxy records each value it is sent, so the last entry shows what the latest list
      // change delivered.
      var listProxy = Proxy<ObjectParameterProxy>(server, "List");
      var seen = new List<object>();
      listProxy.ValueChangeEvent += (s, e) => seen.Add(e.parameterValue);

      // Add makes two elements; RemoveAt(0) then sends subscribers the whole remaining list, here
      // just 2.
      list.Add(2);
      object elements;
      list.GetAttribute("ElementCount", out elements);
      Assert.Equal(2, elements);
      list.RemoveAt(0);
      Assert.Equal(new[] { 2 }, (int[])seen[seen.Count - 1]);
      Assert.Equal(2, list[0]);
      var listCopy = new IntListParameter("Copy", "", new int[0]);
      // Set with another list parameter copies that parameter's elements.
      listCopy.Set((object)list);
      Assert.Equal(new[] { 2 }, (int[])listCopy.GetValue());
      // With client notifications off, Set still replaces the elements, and ElementCount follows
      // with 3.
      listCopy.ClientNotificationsEnabled = false;
      listCopy.Set(new[] { 7, 8, 9 });
      listCopy.GetAttribute("ElementCount", out elements);
      Assert.Equal(3, elements);

      // First in, first out: 5 comes out and only 6 is left, which a copy made with Set then
      // holds.
      queue.Enqueue(5);
      queue.Enqueue(6);
      Assert.Equal(5, queue.Dequeue());
      Assert.Equal(1, queue.Count);
      queue.GetAttribute("ElementCount", out elements);
      Assert.Equal(1, elements);
      var queueCopy = new IntQueueParameter("Copy", "", new int[0]);
      queueCopy.Set((object)queue);
      Assert.Equal(new[] { 6 }, (int[])queueCopy.GetValue());
      var longList = new LongLongListParameter();
      longList.Initialize("Longs", "", new[] { 1UL });
      // A list and a queue of unsigned longs both report an array of 8-byte integers as their
      // type.
      longList.GetAttribute("Type", out elements);
      Assert.Equal(VarEnum.VT_ARRAY | VarEnum.VT_I8, elements);
      var longQueue = new LongLongQueueParameter();
      longQueue.Initialize("Longs", "", new[] { 1UL });
      longQueue.GetAttribute("Type", out elements);
      Assert.Equal(VarEnum.VT_ARRAY | VarEnum.VT_I8, elements);

      // The indexer replaces one element in place.
      array[1] = "c";
      Assert.Equal(new[] { "a", "c" }, (string[])array.GetValue());
      object count;
      array.GetAttribute("ElementCount", out count);
      Assert.Equal(2, count);

      // Array parameters compare and hash by their elements; unset ones are equal and enumerate nothing.
      Assert.True(new IntArrayParameter("Ints", "", new[] { 1, 2 }).Equals(new IntArrayParameter("Ints", "", new[] { 1, 2 })));
      Assert.False(new IntArrayParameter("Ints", "", new[] { 1, 2 }).Equals(new IntArrayParameter("Ints", "", new[] { 1, 3 })));
      Assert.True(new DoubleArrayParameter().Initialize("D", "", new[] { 0.5 }).Equals(new DoubleArrayParameter().Initialize("D", "", new[] { 0.5 })));
      Assert.True(new FloatArrayParameter().Initialize("F", "", new[] { 0.5f }).Equals(new FloatArrayParameter().Initialize("F", "", new[] { 0.5f })));
      Assert.True(new StringArrayParameter().Initialize("S", "", new[] { "a" }).Equals(new StringArrayParameter().Initialize("S", "", new[] { "a" })));
      Assert.True(new DoubleArrayParameter().Equals(new DoubleArrayParameter()));
      Assert.Equal(new DoubleArrayParameter().GetHashCode(), new DoubleArrayParameter().GetHashCode());
      // Assert.Empty enumerates the parameter, so an unset array parameter yields no elements.
      Assert.Empty(new DoubleArrayParameter());
      Assert.Empty(new IntArrayParameter());
      Assert.True(new IntListParameter("L", "", new[] { 1, 2 }).Equals(new IntListParameter("L", "", new[] { 1, 2 })));
      // A string parameter set to null prints, compares and hashes.
      var noText = new StringParameter().Initialize("S", "", null);
      Assert.Equal("", noText.ToString());
      Assert.True(noText.Equals(new StringParameter().Initialize("S", "", null)));
      noText.GetHashCode();
    }

    [Fact]
    public void WpfStringParameterTranslatesItsValueList()
    {
      // Translations are stored per language, namespace and text; the parameter's Namespace
      // attribute names the namespace its values are looked up in.
      var server = new ParameterServer("Sonar");
      var languages = new LanguageManager();
      languages.Add("no", "Mode", "low", "lav");
      languages.Add("no", "Mode", "high", "høy");
      languages.Language = "no";
      server.Add<ILanguageManager>(languages);
      var mode = new StringParameter();
      mode.Initialize("Mode", "Ping mode", "low");
      mode.AddAttribute("Namespace", "Mode");
      // ValueList holds the allowed values separated by semicolons.
      mode.AddAttribute("ValueList", "low;high");
      mode.AddAttribute("Default", "low");
      server.Add("Mode", mode);

      // With AutoApply set, assigning Value below reaches the provider with no call to
      // AcceptChanges.
      var wpf = new WpfStringParameter { Server = server, DataSource = "Sonar", Path = "Mode", AutoApply = true };
      wpf.Subscribe();
      Assert.Equal("Mode", wpf.Name);
      Assert.Equal("Ping mode", wpf.Description);
      Assert.Equal("low", wpf.Default);
      // With language no selected, both the value list and the current value come out translated.
      Assert.Equal(new[] { "lav", "høy" }, wpf.ValueList);
      Assert.Equal("lav", wpf.Value);

      // The translated text assigned here reaches the provider as the untranslated high.
      wpf.Value = "høy";
      Assert.Equal("high", mode.Value);

      // With no entries for en, the list shows the values as stored.
      languages.Language = "en";
      Assert.Equal(new[] { "low", "high" }, wpf.ValueList);
      wpf.Terminate();
    }
      [Fact]
    public void ParamProvReadsAndWritesThroughAProvider()
    {
      var server = new ParameterServer("Sonar");
      var range = new IntParameter(); range.Initialize("Range", "", 250); server.Add("Range", range);
      var name = new StringParameter(); name.Initialize("Name", "", "EK"); server.Add("Name", name);
      // ParamProv reads and writes through the server: the typed getters convert the int 250 to
      // float and double, and the untyped getter returns it boxed.
      var prov = new ParamProv(server);
      Assert.True(prov.IsProviderOK());
      Assert.Equal(250, prov.GetIntParameter("Range"));
      Assert.Equal(250f, prov.GetFloatParameter("Range"));
      Assert.Equal(250.0, prov.GetDoubleParameter("Range"));
      Assert.Equal("EK", prov.GetStringParameter("Name"));
      Assert.Equal(250, prov.GetParameter("Range"));
      prov.SetParameter("Range", 300);
      prov.SetStringParameter("Name", "ES");
      Assert.Equal(300, range.Value);
      Assert.Equal("ES", name.Value);
      // A mismatched type or a missing name gives null from the string and object getters and 0
      // from the int getter; an object that is not a provider makes IsProviderOK false.
      Assert.Null(prov.GetStringParameter("Range"));
      Assert.Null(prov.GetParameter("Missing"));
      Assert.Equal(0, prov.GetIntParameter("Missing"));
      Assert.False(new ParamProv(new object()).IsProviderOK());
    }
}
}
