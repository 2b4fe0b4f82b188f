/*
 * Serializable copy of the input EQ view model's filter list. The Filter objects themselves are
 * shared, not cloned, so later edits show up in both.
 */
using System;
using System.Collections.ObjectModel;

using AmpControl.Core.InputEQ;

namespace AmpControl.Models
{
    [Serializable]
    public class InputEQModel
    {

        #region Properties

        public ObservableCollection<Filter> FiltersList { get; set; }
        #endregion

        #region Constructor

        public InputEQModel(InputEQViewModel viewModel)
        {
            this.FiltersList = new ObservableCollection<Filter>();
            foreach (Filter filter in viewModel.FiltersList)
            {
                this.FiltersList.Add(filter);
            }
        }

        #endregion

    }
}
