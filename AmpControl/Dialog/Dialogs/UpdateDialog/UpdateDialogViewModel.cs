using System.Windows.Input;

using Core.RelayCommand.Command;

namespace Dialog.Dialogs.UpdateDialog
{
    /// <summary>
    /// Tells of the firmware versions; where a newer one is out, the user chooses to update (true)
    /// or not (false).
    /// </summary>
    public class UpdateDialogViewModel : DialogViewModelBase<bool>
    {
        public UpdateDialogViewModel(string title, string message, bool isOldVersion)
            : base(title)
        {
            this.Message = message;
            this.IsOldVersion = isOldVersion;
            this.UpdateCommand = new RelayCommand(() => this.Close(true));
            this.CloseCommand = new RelayCommand(() => this.Close(false));
        }

        public string Message { get; }

        public bool IsOldVersion { get; }

        public ICommand UpdateCommand { get; }

        public ICommand CloseCommand { get; }
    }
}
