/*
 * Code-behind for a user control whose constructor loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Dialog.Dialogs.PresetDialog
{
    public partial class PresetDialogView : UserControl
    {
        public PresetDialogView()
        {
            this.InitializeComponent();
        }
    }
}
