// Stand-in for the host program's service registry: the component integrator (IComponentIntegrator), object service
// provider (IObjectServiceProvider) and System.IServiceProvider that the library asks for services by interface GUID.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Utility.Interop.ComponentManagement;
using Lornevia.CommonAndInterfaces.Utility.Interop.Object;

namespace Lornevia.Host.Stubs
{
  /// <summary>Holds services by the GUID of the interface they are asked for under.</summary>
  public class ServiceHost : IComponentIntegrator, IObjectServiceProvider, IServiceProvider
  {
    private readonly Dictionary<Guid, object> services = new Dictionary<Guid, object>();

    /// <summary>Registers a service under the GUID of interface T.</summary>
    public void Add<T>(T service)
    {
      services[typeof(T).GUID] = service;
    }

    public void QueryGlobalService(ref Guid serviceType, ref object service)
    {
      services.TryGetValue(serviceType, out service);
    }

    public void QueryService(ref Guid serviceType, ref object service)
    {
      services.TryGetValue(serviceType, out service);
    }

    public object GetService(Type serviceType)
    {
      object service;
      services.TryGetValue(serviceType.GUID, out service);
      return service;
    }
  }
}
