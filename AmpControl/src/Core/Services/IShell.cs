/*
 * Contract for the main shell: it holds the active options, admin mode and selected model, returns
 * the document screens and switches the active one.
 */
using Caliburn.Micro;

namespace AmpControl.Core.Services
{
    public interface IShell
    {
        object ActiveOptions { get; set; }
        bool IsAdminMod { get; set; }
        string SelectedModel { get; set; }

        IObservableCollection<IScreen> GetDocuments();
        void ChangeCurrentActiveItem(IScreen view);
        void ChangeCurrentActiveItem(IScreen view, object value);

        void ShowAllViews();
    }
}
