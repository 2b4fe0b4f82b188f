using System.Windows;

namespace Dialog.Dialogs.Service
{
    /// <summary>
    /// The window a dialog is shown in; its view comes from the dialog view model's DataTemplate.
    /// </summary>
    public partial class DialogWindow : Window
    {
        public DialogWindow()
        {
            this.InitializeComponent();
        }
    }
}
