using System.Windows;

namespace AmpControl.Views;

/// <summary>
/// The main window; its DataContext is the shell.
/// </summary>
public partial class ShellView : Window
{
    public ShellView()
        => InitializeComponent();
}
