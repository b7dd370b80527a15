// Stand-in for the WPF Toolkit's AutoCompleteBox (assembly System.Windows.Controls.Input.Toolkit; not served by NuGet here).
// Holds only the members that 001_Advanced (EnderecoWindow, SelecaoEntidadeWindow) uses, in the clr-namespace its .xaml names.
// Does: an editable ComboBox (Text, ItemsSource, SelectedItem, ItemTemplate, Focus) whose typed text matches items by ValueMemberPath.
// Doesn't: filter the drop-down list while typing (FilterMode is kept only).
namespace System.Windows.Controls
{
    public enum AutoCompleteFilterMode
    {
        Contains
    }

    public class AutoCompleteBox : ComboBox
    {
        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(
            nameof(ValueMemberPath), typeof(string), typeof(AutoCompleteBox),
            new PropertyMetadata(null, (d, e) => TextSearch.SetTextPath(d, (string)e.NewValue)));

        public string ValueMemberPath
        {
            get => (string)GetValue(ValueMemberPathProperty);
            set => SetValue(ValueMemberPathProperty, value);
        }

        public AutoCompleteFilterMode FilterMode { get; set; }

        public AutoCompleteBox() => IsEditable = true;
    }
}
