/*
 * Contract for a Caliburn.Micro screen that activates an item chosen by element index.
 */
using Caliburn.Micro;
using System.ComponentModel;

namespace AmpControl.Core.Services
{
    public interface IOption : IScreen, INotifyPropertyChanged
    {
        void ActiveItemByElementIndex(object value);
    }
}
