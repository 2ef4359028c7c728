using System;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// This interface is typically used in objects that has client relationship and/or
    /// server relationship in MMI communication.
    /// This interface is typically used in a delegate object, for instance mmi property
    /// and mmi event delegate objects. Calling the Locate method will help the delegate
    /// to locate service objects in the mmi server
    /// 
    /// 1. try locating the service as a global service through IComponentIntegrator
    /// 2. if not found then try locating it through IObjectServiceProvider
    /// 3. if still not found then the object itself is returned
    /// </summary>
    public class ServiceLocator : Lornevia.CommonAndInterfaces.ManagedInterfaces.IServiceLocator
    {
        /// <summary>
        /// Either reference stays null when the object does not implement that interface, and that
        /// step of the lookup is then skipped.
        /// </summary>
        private Interop.ComponentManagement.IComponentIntegrator integrator;
        private Interop.Object.IObjectServiceProvider provider;
        private object obj;

        public ServiceLocator(object o)
        {
            integrator = o as Interop.ComponentManagement.IComponentIntegrator;
            provider = o as Interop.Object.IObjectServiceProvider;
            obj = o;
        }

        public object LocateService(Type t)
        {
            object retVal = null;
            // The lookup key is the type's GUID, so the service type must carry the GUID its
            // provider registers it under.
            Guid serviceType = t.GUID;
            if (integrator != null)
            {
                // Failures from the integrator are swallowed so that the provider can still be
                // tried.
                try
                {
                    integrator.QueryGlobalService(ref serviceType, ref retVal);
                }
                catch (Exception)
                {
                }
                // A null result falls through to the provider rather than being returned.
                if (retVal != null)
                    return retVal;
            }
            if (provider != null)
            {
                try
                {
                    provider.QueryService(ref serviceType, ref retVal);
                }
                catch (Exception)
                {
                }
                if (retVal != null)
                    return retVal;
            }
            // When neither interface yields the service, the wrapped object itself is returned, so
            // callers get a non-null result whenever the constructor received one and must not
            // treat it as proof the service was found.
            return obj;
        }
        #region IServiceLocator Members

        /// <summary>
        /// Static method may be used when there is a need for a static method on a client side object
        /// </summary>
        /// <param name="obj">Proxy object that underlaying exports MMI server services</param>
        /// <param name="t">Type of service to locate</param>
        /// <returns>object or null</returns>
        public static object LocateService(object obj, Type t)
        {
            // Same order as the instance method, but the interfaces are probed on each call
            // instead of being cached.
            object retVal = null;
            Guid serviceType = t.GUID;
            Interop.ComponentManagement.IComponentIntegrator integrator =
                obj as Interop.ComponentManagement.IComponentIntegrator;
            if (integrator != null)
            {
                try
                {
                    integrator.QueryGlobalService(ref serviceType, ref retVal);
                }
                catch (Exception)
                {
                }
                if (retVal != null)
                    return retVal;
            }
            Interop.Object.IObjectServiceProvider provider =
                obj as Interop.Object.IObjectServiceProvider;
            if (provider != null)
            {
                try
                {
                    provider.QueryService(ref serviceType, ref retVal);
                }
                catch (Exception)
                {
                }
                if (retVal != null)
                    return retVal;
            }
            // Returns obj itself, not null, when nothing is found, despite the summary.
            return obj;
        }

        /// <summary>
        /// Static method may be used when there is a need for a static method on a client 
        /// side object using Generic type option
        /// </summary>
        /// <typeparam name="T">Type of service to locate</typeparam>
        /// <param name="obj">Proxy object that underlaying exports MMI server services</param>
        /// <returns>T object or null</returns>
        public static T LocateService<T>(object obj)
        {
            object retVal = null;
            Guid serviceType = typeof(T).GUID;
            Interop.ComponentManagement.IComponentIntegrator integrator =
                obj as Interop.ComponentManagement.IComponentIntegrator;
            if (integrator != null)
            {
                try
                {
                    integrator.QueryGlobalService(ref serviceType, ref retVal);
                }
                catch (Exception)
                {
                }
                if (retVal != null)
                    return (T)retVal;
            }
            Interop.Object.IObjectServiceProvider provider =
                obj as Interop.Object.IObjectServiceProvider;
            if (provider != null)
            {
                try
                {
                    provider.QueryService(ref serviceType, ref retVal);
                }
                catch (Exception)
                {
                }
                if (retVal != null)
                    return (T)retVal;
            }
            // The object itself when it is a T, else default(T).
            return obj is T ? (T)obj : default(T);
        }

        #endregion
    }
}
