namespace Dialog.Dialogs.Service
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows the dialog modally and returns the result it closed with.
        /// </summary>
        T OpenDialog<T>(DialogViewModelBase<T> viewModel);
    }
}
