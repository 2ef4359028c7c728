// Stand-in for the larger system's parameter server: it holds provider parameters (IParameter2, e.g. the library's
// ParameterBase subclasses) under "dataSource/path" and subscribes, notifies, gets and sets through them
// (IParameterServerDN, IParameterPublisher3 for the bare path, IParameterProvider by path). As the host's object
// service provider it also hands out services (the language manager) by interface GUID.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.Host.Stubs
{
  public class ParameterServer : ServiceHost, IParameterServerDN, IParameterPublisher3, IParameterProvider
  {
    private const int E_FAIL = unchecked((int)0x80004005);
    private readonly string dataSource;
    private readonly Dictionary<string, IParameter2> parameters = new Dictionary<string, IParameter2>();
    private int nextCookie = 1;

    /// <param name="dataSource">The data source name that server paths start with.</param>
    public ParameterServer(string dataSource)
    {
      this.dataSource = dataSource;
    }

    /// <summary>Serves a provider parameter under its path (without the data source).</summary>
    public void Add(string path, IParameter2 parameter)
    {
      parameters[path] = parameter;
    }

    private IParameter2 Find(string serverPath)
    {
      IParameter2 parameter;
      string prefix = dataSource + "/";
      if (serverPath == null || !serverPath.StartsWith(prefix) || !parameters.TryGetValue(serverPath.Substring(prefix.Length), out parameter))
        return null;
      return parameter;
    }

    /// <summary>Subscribes with a new cookie and sends the current value to the subscriber.</summary>
    private int Subscribe(IParameter2 parameter, object subscriber, ref int cookie)
    {
      if (parameter == null)
        return E_FAIL;
      int result;
      string info;
      cookie = nextCookie++;
      parameter.Subscribe_r(cookie, subscriber, out result, out info);
      return result < 0 ? result : Send(parameter, subscriber, cookie);
    }

    private int Send(IParameter2 parameter, object subscriber, int cookie)
    {
      object value;
      ulong time;
      int result;
      string info;
      parameter.GetValue_r(out value, out time, out result, out info);
      if (result >= 0)
        ((IParameterSubscriber2)subscriber).NotifyValueChanged(cookie, value, time, parameter);
      return result;
    }

    private int Set(IParameter2 parameter, object value, ulong time)
    {
      if (parameter == null)
        return E_FAIL;
      int result;
      string info;
      parameter.SetValue_r(value, time, out result, out info);
      return result;
    }

    public void Subscribe_r(string path, object subscriber, ref int cookie, ref int hResult)
    {
      hResult = Subscribe(Find(path), subscriber, ref cookie);
    }

    public void CloseSubscriptionNC_r(string path, int cookie, ref int hResult)
    {
      IParameter2 parameter = Find(path);
      if (parameter == null)
      {
        hResult = E_FAIL;
        return;
      }
      string info;
      parameter.CloseSubscription_r(cookie, null, out hResult, out info);
    }

    public void SetParameterNC_r(string path, object value, ref int hResult)
    {
      hResult = Set(Find(path), value, 0);
    }

    public void SetParameterByTimeNC_r(string path, object value, ulong time, ref int hResult)
    {
      hResult = Set(Find(path), value, time);
    }

    public void GetParameter_r(string path, object subscriber, ref int cookie, ref int hResult)
    {
      IParameter2 parameter = Find(path);
      if (parameter == null)
      {
        hResult = E_FAIL;
        return;
      }
      cookie = nextCookie++;
      hResult = Send(parameter, subscriber, cookie);
    }

    public void SubscribeEx1(string path, IParameterSubscriber2 subscriber, ref int cookie, ref object additionalInfo)
    {
      if (Subscribe(Find(dataSource + "/" + path), subscriber, ref cookie) < 0)
        throw new COMException("Cannot subscribe to " + path, E_FAIL);
    }

    public void CloseSubscriptionEx(string path, int cookie)
    {
      int hResult = 0;
      CloseSubscriptionNC_r(dataSource + "/" + path, cookie, ref hResult);
    }

    public object GetParameter(string name)
    {
      IParameter2 parameter = Find(dataSource + "/" + name);
      if (parameter == null)
        throw new COMException("No parameter " + name, E_FAIL);
      object value;
      ulong time;
      int result;
      string info;
      parameter.GetValue_r(out value, out time, out result, out info);
      return value;
    }

    public void SetParameter(string name, object value)
    {
      int result = Set(Find(dataSource + "/" + name), value, 0);
      if (result < 0)
        throw new COMException("Cannot set " + name, result);
    }
  }
}
