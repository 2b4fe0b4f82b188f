using System.Windows;
using System.Windows.Controls;

namespace AmpControl.Core.InputEQ
{
    /// <summary>
    /// Interaction logic for InputEQView.xaml
    /// </summary>
    public partial class InputEQView : UserControl
    {
        public InputEQView()
        {
            // Loads the XAML; a missing VolumeSlider or EQButton dictionary throws here.
            InitializeComponent();
        }
    }
}
