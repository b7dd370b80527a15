/*
 * Shows a dialog with one rounded button for each entry in Opcoes and returns the key of the one
 * clicked. The buttons are built only in Window_Loaded, so Opcoes must be filled before the window
 * is shown. A click stores the key in OpcaoSelecionada and sets DialogResult, which closes the
 * dialog. Escape closes it without a selection.
 */
#region Includes

using Advanced.Functions;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#endregion Includes

namespace Advanced.View;

/// <summary>
/// Lógica interna para OpcoesWindow.xaml
/// </summary>
public partial class OpcoesWindow : MetroWindow
{
    #region Classes

    public int OpcaoSelecionada { get; set; }

    /// <summary>
    /// Each key becomes the Tag of its button and later the selected value. The matching value is
    /// shown in upper case as the button text.
    /// </summary>
    public Dictionary<int, string> Opcoes { get; set; } = [];

    #endregion Classes

    public OpcoesWindow()
    {
        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            foreach (var opcao in this.Opcoes)
            {
                var border = new Border
                {
                    BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FAFAFA")),
                    BorderThickness = new Thickness(0),
                    CornerRadius = new CornerRadius(20),
                    Tag = opcao.Key,
                    Width = 360,
                    Background = (SolidColorBrush)FindResource("CorPrincipal"),
                    Margin = new Thickness(4),
                    Child = new Label
                    {
                        Content = opcao.Value.ToUpper(),
                        FontSize = 20,
                        Tag = opcao.Key,
                        Width = 360,
                        HorizontalContentAlignment = HorizontalAlignment.Center,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FAFAFA")),
                        Background = (SolidColorBrush)FindResource("SemCor"),
                        Margin = new Thickness(4),
                    },
                };
                // Only the inner Label handles MouseUp, so a click on the border's margin outside
                // the label selects nothing.
                var boLabel = (Label)border.Child;
                boLabel.MouseUp += new MouseButtonEventHandler(SelecionarOpcao);

                wrapPanel.Children.Add(border);
            }
        }
        catch (Exception ex)
        {
            // If FindResource can't find CorPrincipal or SemCor, it throws. The loop stops there
            // and the remaining options are not shown.
            Auxiliar.RecuperarErro(ex);
        }
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            this.Close();
    }

    private void SelecionarOpcao(object sender, MouseButtonEventArgs e)
    {
        var label = sender as Label;
        if (label == null)
            return;

        // The key comes back from the label's Tag through its string form, e.g. key 3 becomes "3"
        // and is read back as 3.
        OpcaoSelecionada = Auxiliar.IsInt(label.Tag.ToString());
        DialogResult = true;
    }
}
