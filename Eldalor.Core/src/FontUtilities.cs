using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Eldalor.Orm;
using log4net;

namespace Eldalor.Core
{
    /// <summary>
    /// Activates and deactivates fonts for the session by adding or removing their files as font
    /// resources, then tells the running applications once per call.
    /// </summary>
    public static class FontUtilities
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void ActivateFonts(List<FaFont> fonts, string fontsFolder)
        {
            foreach (var resource in fonts.SelectMany(f => FontResources(f, fontsFolder)))
            {
                if (NativeUtilities.AddFontResource(resource) == 0)
                {
                    logger.Warn("Could not activate " + resource);
                }
            }
            NativeUtilities.NotifyFontChange();
        }

        public static void DeactivateFonts(List<FaFont> fonts, string fontsFolder)
        {
            foreach (var resource in fonts.SelectMany(f => FontResources(f, fontsFolder)))
            {
                // A resource is added once per activation, so it is removed until none is left.
                while (NativeUtilities.RemoveFontResource(resource))
                {
                }
            }
            NativeUtilities.NotifyFontChange();
        }

        /// <summary>
        /// Deactivates the fonts, then deletes their files from the fonts folder.
        /// </summary>
        public static void DeleteFontFiles(List<FaFont> fonts, string fontsFolder)
        {
            DeactivateFonts(fonts, fontsFolder);
            foreach (var file in fonts.SelectMany(f => f.FaFontFiles))
            {
                var path = Path.Combine(fontsFolder, file.FileName);
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        /// <summary>
        /// The resource names of a font's files; a Type 1 pair is one resource, "metrics|outline".
        /// File names are relative to the fonts folder, or full paths for system and third-party
        /// fonts.
        /// </summary>
        private static IEnumerable<string> FontResources(FaFont font, string fontsFolder)
        {
            var files = font.FaFontFiles.Select(f => Path.Combine(fontsFolder, f.FileName)).ToList();
            var pfm = files.FirstOrDefault(f => string.Equals(Path.GetExtension(f), ".pfm", StringComparison.OrdinalIgnoreCase));
            var pfb = files.FirstOrDefault(f => string.Equals(Path.GetExtension(f), ".pfb", StringComparison.OrdinalIgnoreCase));
            if (pfm != null && pfb != null)
            {
                return new[] { pfm + "|" + pfb };
            }
            return files;
        }
    }
}
