// Stand-in for the package MahApps.Metro.IconPacks (not served by NuGet here).
// Holds only PackIconModern and the Kind values that 001_Advanced and 003_Sistemas use, under the XAML namespace their .xaml files use.
// Does: shows each Kind as a plain text glyph scaled to the icon's size, in its Foreground.
// Doesn't: draw the real vector icons; no other icon packs or kinds.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/iconpacks", "MahApps.Metro.IconPacks")]

namespace MahApps.Metro.IconPacks
{
    public enum PackIconModernKind
    {
        Star,
        Exclude,
        ExclamationMarkTriangle,
        ExclamationAlt,
        Information,
        QuestionAlt
    }

    /// <summary>
    /// Unlike MahApps, whose icon also has Flip, RotationAngle and Spin, this stub has only Kind.
    /// </summary>
    public class PackIconModern : ContentControl
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconModernKind), typeof(PackIconModern),
            new PropertyMetadata(PackIconModernKind.Star, (d, e) => ((PackIconModern)d).Exibir()));

        public PackIconModernKind Kind
        {
            get => (PackIconModernKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public PackIconModern() => Exibir();

        private void Exibir()
        {
            var glifo = Kind switch
            {
                PackIconModernKind.Star => "\u2605",
                PackIconModernKind.Exclude => "\u2716",
                PackIconModernKind.ExclamationMarkTriangle => "\u26A0",
                PackIconModernKind.ExclamationAlt => "!",
                PackIconModernKind.Information => "i",
                _ => "?"
            };
            Content = new Viewbox { Child = new TextBlock { Text = glifo } };
        }
    }
}
