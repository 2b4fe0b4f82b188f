/*
 * Serializable snapshot of the input routing view model, keeping the selected routing menu index
 * and the priority value taken at construction.
 */
using System;

using AmpControl.Core.InputRouting;

namespace AmpControl.Models
{
    [Serializable]
    public class InputRoutingModel
    {

        #region Properties

        public int SelectedInputRoutingMenuIndex { get; set; }

        public Priority PriorityValue { get; set; }

        #endregion

        #region Constructor

        public InputRoutingModel(InputRoutingViewModel viewModel)
        {
            this.SelectedInputRoutingMenuIndex = viewModel.SelectedInputRoutingMenuIndex;
            this.PriorityValue = viewModel.PriorityValue;
        }

        #endregion
    }
}
