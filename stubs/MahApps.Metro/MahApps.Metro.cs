// Stand-in for the package MahApps.Metro (not served by NuGet here).
// Holds only the types and members that 001_Advanced calls, under the XAML namespace its .xaml files use.
// Does: plain WPF controls with those members (MetroWindow is a Window that shows its window commands in a bar
// above its content; TimePicker, DateTimePicker and NumericUpDown are text boxes that keep their value).
// Doesn't: Metro styles, themes, animations, title-bar drawing, watermarks or clear buttons (TextBoxHelper only keeps its values).
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public WindowCommands LeftWindowCommands { get; set; }
        public WindowCommands RightWindowCommands { get; set; }

        /// <summary>
        /// Real MahApps draws LeftWindowCommands and RightWindowCommands in the title bar and
        /// updates them whenever they change. This stub moves them into a bar above the content
        /// only once, at initialization, so commands assigned after that are never shown.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (LeftWindowCommands == null && RightWindowCommands == null)
                return;

            var barra = new DockPanel();
            barra.SetResourceReference(Panel.BackgroundProperty, "CorPrincipal");
            if (RightWindowCommands != null)
            {
                DockPanel.SetDock(RightWindowCommands, Dock.Right);
                barra.Children.Add(RightWindowCommands);
            }
            if (LeftWindowCommands != null)
                barra.Children.Add(LeftWindowCommands);

            var conteudo = Content as UIElement;
            Content = null;
            var raiz = new DockPanel();
            DockPanel.SetDock(barra, Dock.Top);
            raiz.Children.Add(barra);
            if (conteudo != null)
                raiz.Children.Add(conteudo);
            Content = raiz;
        }
    }

    public class WindowCommands : ToolBar { }

    public class MetroAnimatedSingleRowTabControl : TabControl { }

    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty SelectedDateTimeProperty = DependencyProperty.Register(
            nameof(SelectedDateTime), typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((TimePicker)d).Exibir()));

        public DateTime? SelectedDateTime
        {
            get => (DateTime?)GetValue(SelectedDateTimeProperty);
            set => SetValue(SelectedDateTimeProperty, value);
        }

        protected virtual string Formato => "HH:mm";
        private bool _sincronizando;

        private void Exibir()
        {
            if (_sincronizando) return;
            _sincronizando = true;
            Text = SelectedDateTime?.ToString(Formato, CultureInfo.InvariantCulture) ?? string.Empty;
            _sincronizando = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_sincronizando) return;
            _sincronizando = true;
            SelectedDateTime = DateTime.TryParseExact(Text, Formato, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data)
                ? data : null;
            _sincronizando = false;
        }
    }

    public class DateTimePicker : TimePicker
    {
        protected override string Formato => "dd/MM/yyyy HH:mm";
    }

    /// <summary>
    /// Real MahApps NumericUpDown is a control with up and down buttons; here it is a plain
    /// TextBox. Text that does not parse in the current culture sets Value to null.
    /// </summary>
    public class NumericUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((NumericUpDown)d).Exibir()));

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        private bool _sincronizando;

        private void Exibir()
        {
            if (_sincronizando) return;
            _sincronizando = true;
            Text = Value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;
            _sincronizando = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_sincronizando) return;
            _sincronizando = true;
            Value = double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out var valor) ? valor : null;
            _sincronizando = false;
        }
    }

    public static class TextBoxHelper
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.RegisterAttached(
            "Watermark", typeof(string), typeof(TextBoxHelper), new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty UseFloatingWatermarkProperty = DependencyProperty.RegisterAttached(
            "UseFloatingWatermark", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false));
        public static readonly DependencyProperty ClearTextButtonProperty = DependencyProperty.RegisterAttached(
            "ClearTextButton", typeof(bool), typeof(TextBoxHelper), new PropertyMetadata(false));

        public static string GetWatermark(DependencyObject obj) => (string)obj.GetValue(WatermarkProperty);
        public static void SetWatermark(DependencyObject obj, string value) => obj.SetValue(WatermarkProperty, value);
        public static bool GetUseFloatingWatermark(DependencyObject obj) => (bool)obj.GetValue(UseFloatingWatermarkProperty);
        public static void SetUseFloatingWatermark(DependencyObject obj, bool value) => obj.SetValue(UseFloatingWatermarkProperty, value);
        public static bool GetClearTextButton(DependencyObject obj) => (bool)obj.GetValue(ClearTextButtonProperty);
        public static void SetClearTextButton(DependencyObject obj, bool value) => obj.SetValue(ClearTextButtonProperty, value);
    }
}
