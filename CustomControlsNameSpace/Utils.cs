/*
 * Holds shared settings in public static fields that any code can change at run time: a
 * Localization instance, button size and padding, and button colours for the inactive and
 * mouse-over states. It also declares the ReturnValue outcome codes.
 */
using System.Drawing;

namespace CustomControlsNameSpace {
    public static class Utils {
        public static Localization localization = new Localization();

        // Bouton parameters
        public static int ButtonHeight = 30;
        public static int ButtonWidthMin = 70;
        public static int ButtonPaddingInternal = 20;
        public static int ButtonPaddingExternal = 20;

        /// <summary>
        /// This is opaque light grey, with alpha 0xff and each colour channel at 0xe5 (229).
        /// </summary>
        public static Color ButtonInactiveColorBackground = Color.FromArgb(0xff, 0xe5, 0xe5, 0xe5);
        public static Color ButtonInactiveColorForeground = Color.Black;

        public static Color ButtonMouseOverColorBackground = Color.Black;
        public static Color ButtonMouseOverColorForeground = Color.White;

    }

    public enum ReturnValue { TRUE, FALSE, ALREADYDONE, INPROGRESS, FALSEWITHOUTRETRY }
}
