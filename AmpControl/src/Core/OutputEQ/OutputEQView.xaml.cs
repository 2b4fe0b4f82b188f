using System.Windows.Controls;

namespace AmpControl.Core.OutputEQ;

/// <summary>
/// Interaction logic for OutputEQView.xaml
/// </summary>
public partial class OutputEQView : UserControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OutputEQView" /> class.
    /// </summary>
    public OutputEQView()
        => InitializeComponent();
}
