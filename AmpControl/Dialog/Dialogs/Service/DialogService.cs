/*
 * Shows a view model in a modal window owned by the main window, then returns the view model's
 * result once it closes.
 */
using System.Windows;

namespace Dialog.Dialogs.Service
{
    public class DialogService : IDialogService
    {
        public T OpenDialog<T>(DialogViewModelBase<T> viewModel)
        {
            DialogWindow window = new DialogWindow
            {
                DataContext = viewModel,
                Owner = Application.Current.MainWindow,
            };
            // Wired before ShowDialog, which blocks until the window closes.
            viewModel.RequestClose += (sender, e) => window.Close();
            window.ShowDialog();
            return viewModel.DialogResult;
        }
    }
}
