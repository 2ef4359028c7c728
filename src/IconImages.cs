/*
 * Caches drawing images from the application resources by name: Add fills the cache, Get reads it,
 * and ReloadImages looks up every cached name again in the current resources.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.CommonAndInterfaces.Utility
{
    public static class IconImages
    {
        // Caches iconImages
        private static readonly Dictionary<string, DrawingImage> ListIconImages = new Dictionary<string, DrawingImage>(50);

        internal static void Add(string iconName, DrawingImage drawingImage)
        {
            if (drawingImage != null)
            {
                // Dictionary.Add throws if the name is already cached, so each name can be added
                // once until the cache is cleared.
                ListIconImages.Add(iconName, drawingImage);
            }
            else
            {
                MsgLog.LogExMessage("IconImages.Add: Could not find resource " + iconName, null, MessageType.Warning, true);
            }
        }

        /// <summary>
        /// A missing resource gives null and only logs a warning, but a resource of another type
        /// makes the cast throw.
        /// </summary>
        public static void Add(string iconName)
        {
            // above notification if could not find iconName in DrawingImage resources
            Add(iconName, (DrawingImage)Application.Current.Resources[iconName]);
        }

        public static DrawingImage Get(string iconName)
        {
            DrawingImage icon = null;

            try
            {
                // An empty cache returns null without logging; an unknown name throws
                // KeyNotFoundException, which is logged as an error before null is returned.
                if (ListIconImages.Count > 0)
                {
                    icon = ListIconImages[iconName];
                }
            }
            catch (Exception e)
            {
                MsgLog.LogExMessage("Could not load iconImage " + iconName + " from skin resource file. ", e, MessageType.Error, true);
            }
            return icon;
        }

        public static void ReloadImages()
        {
            // The names are copied first because Clear empties the key collection.
            var iconNames = new List<string>(ListIconImages.Keys);
            ListIconImages.Clear();

            foreach (var item in iconNames)
            {
                Add(item);
            }
        }
    }
}
