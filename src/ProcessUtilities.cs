using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Reflection;

namespace Lornevia.CommonAndInterfaces.Utility
{
    public class ProcessUtilities
    {
        /// <summary>
        /// Disable redirection to allow running 64 bit application when communicating with 32 bit user interface.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);


        /// <summary>
        /// Revert to default when all is done.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        /// <summary>
        /// Start the specified application with a set of arguments.
        /// </summary>
        /// <param name="application">Path to the executable file.</param>
        /// <param name="arguments">A string containing all the arguments to the application.</param>
        /// <param name="showStyle">Determines to hide or show the window.</param>
        /// <param name="wait">True if the script should wait for the application to complete.</param>
        /// <returns>The process object used to start the application.</returns>
        public static Process RunApplication(string application, string arguments, ProcessWindowStyle showStyle, bool wait)
        {
            // Holds the previous redirection state, which must be passed back to
            // Wow64RevertWow64FsRedirection.
            IntPtr ptrWow64 = new IntPtr();
            bool currentWowValue = false;
            Process p = new Process();

            p.EnableRaisingEvents = false;
            p.StartInfo.FileName  = Path.GetFullPath(application);
            // Uses the path as given, so a relative application is resolved against the current
            // directory for FileName and kept relative for WorkingDirectory.
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(application);
            p.StartInfo.Arguments = arguments;
            p.StartInfo.WindowStyle = showStyle;

            if (Environment.Is64BitOperatingSystem)
            {
                // Redirection is turned off only around Start, so a 32-bit process can launch
                // binaries from the real System32. It is restored also when Start throws.
                currentWowValue = Wow64DisableWow64FsRedirection(ref ptrWow64);
            }
            try
            {
                p.Start();
                if (wait == true)
                {
                    p.WaitForExit();
                }
            }
            finally
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    if (currentWowValue == true)
                    {
                        // Revert only when disabling succeeded, otherwise the pointer is meaningless.
                        Wow64RevertWow64FsRedirection(ptrWow64);
                    }
                }
            }
            return p;
        }

        /// <summary>
        /// Return the path to the root directory containing all the
        /// Windows directories.
        /// 
        /// C:
        ///  \ Windows
        ///  \ WINNT
        ///  \ NI_5040_Databases
        ///  .
        ///  .
        ///  .
        /// 
        /// This would return "C:\".
        /// </summary>
        public static string WindowsPath()
        {
            // Drops the last path segment. For example, "C:\Windows\system32" gives "C:\Windows\",
            // not the drive root.
            string[] parentDir = Environment.SystemDirectory.Split('\\');
            string rootDir = "";
            for (int counter = 0; counter < parentDir.Length - 1; counter++ )
            {
                rootDir = rootDir + parentDir[counter] + "\\";
            }
            return rootDir;
        }


        /// <summary>
        /// True if any type carries both a Guid and a ComVisible attribute. The value of ComVisible
        /// is not checked, so ComVisible(false) also counts.
        /// </summary>
        public static bool NeedsComRegistration(Assembly assembly)
        {
            // GetTypes throws ReflectionTypeLoadException if any type in the assembly cannot be
            // loaded.
            foreach (Type type in assembly.GetTypes())
            {
                var attributes = Attribute.GetCustomAttributes(type);
                bool guid = false;
                bool visible = false;

                foreach (Attribute attr in attributes)
                {
                    if (typeof(GuidAttribute) == attr.GetType())
                        guid = true;
                    if (typeof(ComVisibleAttribute) == attr.GetType())
                        visible = true;

                }
                if (guid && visible)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True as soon as any type is marked ComImport.
        /// </summary>
        public static bool IsComInterop(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                var attributes = Attribute.GetCustomAttributes(type);

                foreach (Attribute attr in attributes)
                {
                    if (typeof (ComImportAttribute) == attr.GetType())
                        return true;
                }

            }
            return false;
        }
    }
}
