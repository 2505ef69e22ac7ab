using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Quavilor.Security
{
    /// <summary>
    /// An immersive colour set of Windows, read through the unnamed uxtheme.dll exports. Where
    /// Windows cannot answer, the calls throw.
    /// </summary>
    public class AccentColorSet
    {
        [DllImport("uxtheme.dll", EntryPoint = "#95")]
        private static extern uint GetImmersiveColorFromColorSetEx(uint colorSet, uint colorType, bool ignoreHighContrast, uint highContrastCacheMode);

        [DllImport("uxtheme.dll", EntryPoint = "#96", CharSet = CharSet.Unicode)]
        private static extern uint GetImmersiveColorTypeFromName(string name);

        [DllImport("uxtheme.dll", EntryPoint = "#98")]
        private static extern uint GetImmersiveUserColorSetPreference(bool forceCheckRegistry, bool skipCheckOnFail);

        private readonly uint _colorSet;

        private AccentColorSet(uint colorSet)
        {
            _colorSet = colorSet;
        }

        /// <summary>
        /// The signed-in user's colour set.
        /// </summary>
        public static AccentColorSet ActiveSet
        {
            get { return new AccentColorSet(GetImmersiveUserColorSetPreference(false, false)); }
        }

        /// <summary>
        /// The set's colour of the given name, e.g. "SystemAccentDark1".
        /// </summary>
        public Color this[string colorName]
        {
            get
            {
                uint colorType = GetImmersiveColorTypeFromName("Immersive" + colorName);
                if (colorType == 0xFFFFFFFF)
                {
                    throw new KeyNotFoundException(colorName);
                }

                // The colour comes as 0xAABBGGRR.
                uint abgr = GetImmersiveColorFromColorSetEx(_colorSet, colorType, false, 0);
                return Color.FromArgb((byte)(abgr >> 24), (byte)abgr, (byte)(abgr >> 8), (byte)(abgr >> 16));
            }
        }
    }
}
