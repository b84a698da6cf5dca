/*
 * Stand-in for the phone's theme resources, as the phone gives them to every application: the
 * dark theme with the blue accent colour, the normal font and the PhoneText*Style text styles.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PhoneStub
{
    /// <summary>
    /// Fills a resource dictionary with fixed brushes, a font and TextBlock styles setting only
    /// FontSize and Foreground; PhoneTextSubtleStyle reads PhoneSubtleBrush back, so that entry
    /// must come first.
    /// </summary>
    public static class Theme
    {
        public static void Fill(ResourceDictionary resources)
        {
            var foreground = new SolidColorBrush(Colors.White);
            resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x1B, 0xA1, 0xE2));
            resources["PhoneForegroundBrush"] = foreground;
            resources["PhoneBackgroundBrush"] = new SolidColorBrush(Colors.Black);
            resources["PhoneSubtleBrush"] = new SolidColorBrush(Color.FromArgb(255, 0x99, 0x99, 0x99));
            resources["PhoneBackgroundColor"] = Colors.Black;
            resources["PhoneFontFamilyNormal"] = new FontFamily("Segoe WP");
            resources["PhoneFontSizeNormal"] = 20.0;
            resources["PhoneTextNormalStyle"] = TextStyle(20, foreground);
            resources["PhoneTextSubtleStyle"] = TextStyle(20, (Brush)resources["PhoneSubtleBrush"]);
            resources["PhoneTextLargeStyle"] = TextStyle(32.667, foreground);
            resources["PhoneTextExtraLargeStyle"] = TextStyle(42.667, foreground);
            resources["PhoneTextTitle1Style"] = TextStyle(72, foreground);
        }

        private static Style TextStyle(double fontSize, Brush foreground)
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter { Property = "FontSize", Value = fontSize });
            style.Setters.Add(new Setter { Property = "Foreground", Value = foreground });
            return style;
        }
    }
}
