/*
 * Builds a serializable snapshot of the shell view model. It holds the selected model name, the
 * input routing, the input EQ, and the top and sub output EQs, each copied by that model's own
 * constructor.
 */
using System;

using AmpControl.ViewModels;

namespace AmpControl.Models
{
    [Serializable]
    public class Amplifier
    {
        #region Properties

        public string Model { get; set; }

        public InputRoutingModel InputRouting { get; set; }

        public InputEQModel InputEQ { get; set; }

        public OutputEQModel TopOutputEQ { get; set; }

        public OutputEQModel SubOutputEQ { get; set; }

        #endregion

        #region Constuctor

        public Amplifier(ShellViewModel viewModel)
        {
            this.Model = viewModel.SelectedModel;
            this.InputRouting = new InputRoutingModel(viewModel.InputRouting);
            this.InputEQ = new InputEQModel(viewModel.InputEQ);
            // Both output sections read the OutputEQ member of their view model, not the view
            // model itself.
            this.TopOutputEQ = new OutputEQModel(viewModel.TopOutputEQ.OutputEQ);
            this.SubOutputEQ = new OutputEQModel(viewModel.SubOutputEQ.OutputEQ);
        }

        #endregion
    }
}
