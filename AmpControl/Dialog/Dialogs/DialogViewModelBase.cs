using System;

using Caliburn.Micro;

namespace Dialog.Dialogs
{
    /// <summary>
    /// A dialog's title and the result it closes with; T is the type of that result.
    /// </summary>
    public abstract class DialogViewModelBase<T> : PropertyChangedBase
    {
        protected DialogViewModelBase(string title)
        {
            this.Title = title;
        }

        /// <summary>
        /// Raised when the dialog has its result, so that its window closes.
        /// </summary>
        public event EventHandler RequestClose;

        public string Title { get; }

        /// <summary>
        /// The default of T until the dialog closes with a result.
        /// </summary>
        public T DialogResult { get; private set; }

        protected void Close(T result)
        {
            this.DialogResult = result;
            this.RequestClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
