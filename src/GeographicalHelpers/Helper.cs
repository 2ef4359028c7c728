using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.GeographicalHelpers
{
    /// <summary>
    ///     General helper class
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Converts degree to radian
        /// </summary>
        /// <param name="degrees">degree</param>
        /// <returns>Radian</returns>
        public static float ToRadians(float degrees)
        {
            return degrees * ((float)Math.PI / 180.0f);
        }

        /// <summary>
        /// Converts degree to radian
        /// </summary>
        /// <param name="degrees">degree</param>
        /// <returns>Radian</returns>
        public static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }

        /// <summary>
        /// Converts radian to degrees
        /// </summary>
        /// <param name="radians">radian</param>
        /// <returns>degree</returns>
        public static float ToDegrees(float radians)
        {
            return radians * (180.0f / (float)Math.PI);
        }

        /// <summary>
        /// Converts radian to degrees
        /// </summary>
        /// <param name="radians">radian</param>
        /// <returns>degree</returns>
        public static double ToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        ///     Converts a latitude in rad to a degree string representation, showing
        ///     the last seconds as a real number.
        /// </summary>
        /// <param name="radians">The Latitude in radians.</param>
        /// <param name="showSeconds">If <c>true</c> display degrees, minutes and seconds, otherwise display the minutes as nnn.nnnn min</param>
        public static string Latitude2Text(double radians, bool showSeconds = true)
        {
            return Latitude2Text(radians, null, showSeconds);
        }

        /// <summary>
        ///     Converts a longitude into a text.
        /// </summary>
        /// <param name="radians">The Longitude.</param>
        /// <param name="showSeconds">If <c>true</c> display degrees, minutes and seconds, otherwise display the minutes as nnn.nnnn min</param>
        public static string Longitude2Text(double radians, bool showSeconds = true)
        {
            return Longitude2Text(radians, null, showSeconds);
        }

        /// <summary>
        /// Converts a longitude into a text.
        /// </summary>
        /// <param name="radians">The Longitude in radians.</param>
        /// <param name="languageManager">The language manager.</param>
        /// <param name="showSeconds">If <c>true</c> display degrees, minutes and seconds, otherwise display the minutes as nnn.nnnn min</param>
        public static string Longitude2Text(double radians, ILanguageManager languageManager, bool showSeconds)
        {
            // Converts once to degrees; the hemisphere letter uses the sign, while the degree,
            // minute and second parts are taken from the absolute value.
            double degrees = ToDegrees(radians);
            double absSeconds = ToShownSeconds(degrees, showSeconds);

            if (showSeconds)
            {
                // Example: 0.2 rad is about 11.459156 degrees, which gives "E 11° 27' 32.9612""
                // with seconds shown.
                return String.Format("{0} {1}° {2}' {3:0.0000}\"",
                    GetEastingLetter(degrees, languageManager), GetDegrees(absSeconds), GetMinutes(absSeconds), GetSeconds(absSeconds));
            }
            // Without seconds, the remainder is folded into decimal minutes: 27 + 32.9612 / 60
            // gives "E 11° 27.5494'".
            return String.Format("{0} {1}° {2:0.0000}'",
                GetEastingLetter(degrees, languageManager), GetDegrees(absSeconds), GetMinutes(absSeconds) + (GetSeconds(absSeconds) / 60.0));
        }

        /// <summary>
        /// Converts a latitude into a text.
        /// </summary>
        /// <param name="radians">The Latitude.</param>
        public static string Latitude2Text(double radians, ILanguageManager languageManager, bool showSeconds)
        {
            // The same split as for longitude; a negative latitude only changes the letter, never
            // the numbers.
            double degrees = ToDegrees(radians);
            double absSeconds = ToShownSeconds(degrees, showSeconds);

            if (showSeconds)
            {
                return String.Format("{0} {1}° {2}' {3:0.0000}\"",
                    GetNorthingLetter(degrees, languageManager), GetDegrees(absSeconds), GetMinutes(absSeconds), GetSeconds(absSeconds));
            }
            return String.Format("{0} {1}° {2:0.0000}'",
                GetNorthingLetter(degrees, languageManager), GetDegrees(absSeconds), GetMinutes(absSeconds) + (GetSeconds(absSeconds) / 60));
        }

        private static string GetNorthingLetter(double latitude, ILanguageManager languageManager)
        {
            if (languageManager != null)
            {
                // Exactly zero counts as south, and zero longitude below counts as west, so the
                // equator reads "S" and the prime meridian reads "W".
                return latitude <= 0 ? languageManager.GetString("PositionS") : languageManager.GetString("PositionN");
            }

            // Without a language manager, the fixed English letters are used.
            return latitude <= 0 ? "S" : "N";
        }

        private static string GetEastingLetter(double longitude, ILanguageManager languageManager)
        {
            if (languageManager != null)
            {
                return longitude <= 0 ? languageManager.GetString("PositionW") : languageManager.GetString("PositionE");
            }

            return longitude <= 0 ? "W" : "E";
        }

        /// <summary>
        /// The absolute value in seconds, rounded once at the precision shown (1/10000 of a second, or
        /// of a minute without seconds), so that a carry reaches the minutes and degrees.
        /// </summary>
        private static double ToShownSeconds(double degrees, bool showSeconds)
        {
            return Math.Round(Math.Abs(degrees) * (showSeconds ? 36000000 : 600000)) * (showSeconds ? 1 : 60) / 10000;
        }

        private static int GetDegrees(double value)
        {
            // Truncates toward zero. Callers pass absolute seconds, so this is the same as rounding
            // down.
            return (int)(value / 3600);
        }

        private static int GetMinutes(double value)
        {
            // The seconds within the degree are scaled to minutes and then truncated, so the result stays
            // in the range 0 to 59.
            return (int)((value % 3600) / 60.0);
        }

        private static double GetSeconds(double value)
        {
            // Only the seconds within the minute remain, so the seconds are below 60, already rounded
            // by the caller to the four decimals the formats show.
            return value % 60;
        }

        /// <summary>
        ///  Clamp function, Guarantees that the value will be between Min and Max
        /// </summary>
        /// <typeparam name="T">Type of the value</typeparam>
        /// <param name="value">The value</param>
        /// <param name="min">Minimum</param>
        /// <param name="max">Maximum</param>
        /// <returns>A valid value</returns>
        public static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
        {
            // The max check runs first. If min is greater than max, any value above max returns
            // max, not min.
            if (value.CompareTo(max) > 0)
            {
                return max;
            }

            if (value.CompareTo(min) < 0)
            {
                return min;
            }

            return value;
        }

        /// <summary>
        /// Enumerate childs
        /// </summary>
        /// <typeparam name="T">Type of control</typeparam>
        /// <param name="dependencyObect">Parent</param>
        /// <returns>A collection of  elements</returns>
        public static IEnumerable<T> FindInVisualChildren<T>(DependencyObject dependencyObect) where T : DependencyObject
        {
            if (dependencyObect != null)
            {
                // Searches depth-first in pre-order: each matching child is yielded before its own
                // descendants. The search is lazy and rereads the child count on every pass.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObect); i++)
                {
                    var child = VisualTreeHelper.GetChild(dependencyObect, i);
                    // A match does not stop the search; descendants of a matching element are
                    // still searched and can also be returned.
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    // The recursion covers non-matching children too, so matches nested inside
                    // other element types are found.
                    foreach (T childOfChild in FindInVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Load the state needed to a component
        /// </summary>
        /// <param name="component">the component</param>
        /// <param name="pUnkStateContext">State needed to be loaded</param>
        /// <param name="persistStateFlag">flags</param>
        /// <param name="pIUnkClientsEnum">Private stuff the client needs to distinguish</param>
        /// <returns>An int describing the success of the operation</returns>
        public static int LoadState(object component, object pUnkStateContext, int persistStateFlag, object pIUnkClientsEnum)
        {
            // Stays 0 when the component lacks either interface or the key cannot be opened. In
            // those cases nothing is loaded, yet the result looks the same as a call that
            // succeeded and returned 0.
            int retVal = 0;
            var stateStorage = new ParamStg(pUnkStateContext);
            var persistStateDn = component as CommonAndInterfaces.Interop.PersistState.IPersistStateDN;

            if (persistStateDn != null)
            {
                var componentInfo = component as IComponentInfo;
                if (componentInfo != null)
                {
                    // The component's Name is used as the storage key, so two components with the
                    // same name share a key.
                    var keyContext = stateStorage.OpenKey(componentInfo.Name);
                    if (keyContext != null)
                    {
                       persistStateDn.LoadState_r(keyContext, persistStateFlag, pIUnkClientsEnum, out retVal);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Saves the state of a component to the state storage.
        /// </summary>
        /// <param name="component">the component needing to save its state</param>
        /// <param name="structuredParameterStorageDn">context</param>
        /// <param name="persistStateFlag">flags</param>
        /// <param name="pIUnkClientsEnum">Private stuff the client needs to distinguish</param>
        /// <returns>An int describing the success of the operation</returns>
        public static int SaveState(object component, object structuredParameterStorageDn, int persistStateFlag, object pIUnkClientsEnum)
        {
            int retVal = 0;
            ParamStg stateStorage = new ParamStg(structuredParameterStorageDn);
            var persistStateDn = component as CommonAndInterfaces.Interop.PersistState.IPersistStateDN;

            if (persistStateDn != null)
            {
                var componentInfo = component as IComponentInfo;
                if (componentInfo != null)
                {
                    var keyContext = stateStorage.OpenKey(componentInfo.Name);

                    if (keyContext != null)
                    {
                        persistStateDn.SaveState_r(keyContext, persistStateFlag, pIUnkClientsEnum, out retVal);
                    }
                }
                else
                {
                    // Only a component that persists state but has no IComponentInfo reports -1. A
                    // component without IPersistStateDN still returns 0.
                    retVal = -1;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns the component's own key under the given storage context. Returns null unless the
        /// component implements both IPersistStateDN and IComponentInfo.
        /// </summary>
        public static ParamStg GetComponentKey(object component, object pUnkStateContext)
        {
            var stateStorage = new ParamStg(pUnkStateContext);
            ParamStg keyContext = null;
            var persistStateDn = component as CommonAndInterfaces.Interop.PersistState.IPersistStateDN;

            if (persistStateDn != null)
            {
                var componentInfo = component as IComponentInfo;
                if (componentInfo != null)
                {
                    // OpenKey returns the raw sub-storage, so it is wrapped in a ParamStg; a key
                    // that cannot be opened gives null.
                    var subStorage = stateStorage.OpenKey(componentInfo.Name);
                    keyContext = subStorage == null ? null : new ParamStg(subStorage);
                }
            }

            return keyContext;
        }
    }
}
