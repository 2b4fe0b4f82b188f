using System.Windows.Controls;

namespace AmpControl.Core.InputRouting;

/// <summary>
/// Interaction logic for InputRoutingView.xaml
/// </summary>
public partial class InputRoutingView : UserControl
{
    /// <summary>
    /// Initializes a new instance of <see cref="InputRoutingView" />.
    /// </summary>
    public InputRoutingView()
        => InitializeComponent();
}
