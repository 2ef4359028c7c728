/*
 * Creates an object from a COM ProgID and falls back to reflection when the runtime cannot resolve
 * the ProgID. The fallback searches the loaded assemblies first, then every *.dll in the base
 * directory that is not yet loaded. A type matches when its [ProgId] value or its full name equals
 * the ProgID. The first match is built with Activator.CreateInstance, so it needs a public
 * parameterless constructor, and no match ends in a COMException.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility
{
   /// <summary>Creates objects by COM ProgID.</summary>
   public static class Instantiator
   {
      /// <summary>
      /// Creates the object registered under progID. Where COM is missing, the class whose [ProgId] or full name
      /// equals progID is searched among the loaded assemblies and the assemblies beside the program.
      /// </summary>
      public static T CreateInstanceFromProgID<T>(string progID)
      {
         Type type = null;
         // A NotImplementedException from the ProgID lookup is treated like an unknown ProgID, so
         // the reflection search still runs.
         try
         {
            type = Type.GetTypeFromProgID(progID);
         }
         catch (NotImplementedException)
         {
         }
         if (type == null)
            type = FindType(progID);
         if (type == null)
            throw new COMException("Class not registered: " + progID);
         // The result is cast to T, so an object of another type throws InvalidCastException here
         // rather than returning.
         return (T)Activator.CreateInstance(type);
      }

      private static Type FindType(string progID)
      {
         Type type = FindType(AppDomain.CurrentDomain.GetAssemblies(), progID);
         if (type != null)
            return type;
         // Dynamic assemblies are filtered out because they have no file Location. The list keeps
         // the loop below from loading again the files that were already searched.
         var loaded = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).Select(a => a.Location).ToList();
         foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll").Except(loaded))
         {
            // A file that cannot be loaded, such as a native DLL, is skipped. Files that load but
            // do not match stay loaded in the AppDomain.
            try
            {
               type = FindType(new[] { Assembly.LoadFrom(file) }, progID);
            }
            catch (Exception)
            {
            }
            if (type != null)
               return type;
         }
         return null;
      }

      private static Type FindType(Assembly[] assemblies, string progID)
      {
         foreach (Assembly assembly in assemblies)
         {
            Type[] types;
            try
            {
               types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
               // When only some types of an assembly fail to load, the ones that did load are
               // still searched.
               types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types)
            {
               var progId = type.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().FirstOrDefault();
               // Assemblies and types are searched in order and the first match wins, so a
               // [ProgId] value and a full name that both equal progID compete purely by position.
               if ((progId != null && progId.Value == progID) || type.FullName == progID)
                  return type;
            }
         }
         return null;
      }
   }
}
