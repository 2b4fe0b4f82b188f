/*
 * Code-behind for a user control whose constructor loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Dialog.Dialogs.UpdateDialog
{
    public partial class UpdateDialogView : UserControl
    {
        public UpdateDialogView()
        {
            this.InitializeComponent();
        }
    }
}
