// Stand-in for the MahApps.Metro package, which the NuGet registry here does not serve.
// It holds only what VertonUpdater uses: MetroWindow and ThemeManager with its accents and themes.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class Accent
    {
        public Accent(string name, Color color)
        {
            Name = name;
            Resources = new ResourceDictionary { { typeof(Accent), this }, { "AccentBrush", new SolidColorBrush(color) } };
        }

        public string Name { get; }
        public ResourceDictionary Resources { get; }
    }

    public class AppTheme
    {
        public AppTheme(string name, Color background, Color foreground)
        {
            Name = name;
            Resources = new ResourceDictionary
            {
                { typeof(AppTheme), this },
                { "WindowBackgroundBrush", new SolidColorBrush(background) },
                { "WindowForegroundBrush", new SolidColorBrush(foreground) }
            };
        }

        public string Name { get; }
        public ResourceDictionary Resources { get; }
    }

    public static class ThemeManager
    {
        // The accent's colour is the WPF colour of its name, such as "Blue".
        public static Accent GetAccent(string name)
        {
            return new Accent(name, (Color)ColorConverter.ConvertFromString(name));
        }

        public static AppTheme GetAppTheme(string name)
        {
            switch (name)
            {
                case "BaseDark": return new AppTheme(name, Color.FromRgb(0x25, 0x25, 0x25), Colors.White);
                case "BaseLight": return new AppTheme(name, Colors.White, Colors.Black);
                default: return null;
            }
        }

        // The theme and accent now merged into the application's resources, or null where there are none.
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app)
        {
            var dictionaries = app.Resources.MergedDictionaries;
            var theme = dictionaries.Select(d => d[typeof(AppTheme)] as AppTheme).LastOrDefault(t => t != null);
            var accent = dictionaries.Select(d => d[typeof(Accent)] as Accent).LastOrDefault(a => a != null);
            return theme == null && accent == null ? null : Tuple.Create(theme, accent);
        }

        public static void ChangeAppStyle(Application app, Accent accent, AppTheme theme)
        {
            var dictionaries = app.Resources.MergedDictionaries;
            var old = DetectAppStyle(app);
            if (old != null)
            {
                dictionaries.Remove(old.Item1?.Resources);
                dictionaries.Remove(old.Item2?.Resources);
            }
            dictionaries.Add(accent.Resources);
            dictionaries.Add(theme.Resources);
        }
    }
}

namespace MahApps.Metro.Controls
{
    // A window drawn in the brushes of the application's theme and accent.
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            BorderThickness = new Thickness(1);
            SetResourceReference(BackgroundProperty, "WindowBackgroundBrush");
            SetResourceReference(ForegroundProperty, "WindowForegroundBrush");
            SetResourceReference(BorderBrushProperty, "AccentBrush");
        }
    }
}
