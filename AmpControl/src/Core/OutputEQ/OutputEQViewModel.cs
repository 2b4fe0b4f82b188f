/*
 * Caliburn.Micro conductor that owns one OutputEQ and adds preset loading, edit unlocking and
 * reset on top of it. Admin mode, read from the shell at construction, decides whether presets are
 * marked as base presets and whether loading one locks the view through IsBlocked.
 */
using Core.RelayCommand.Command;
using Dialog.Dialogs;
using Dialog.Dialogs.PresetDialog;
using Dialog.Dialogs.Service;
using AmpControl.Models;
using AmpControl.Core.Types;
using Caliburn.Micro;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using AmpControl.Core.OutputEQ;
using AmpControl.Core.Services;

namespace AmpControl.Core.OutputEQ
{
    [Export(typeof(OutputEQViewModel))]
    public class OutputEQViewModel : Conductor<IScreen>.Collection.OneActive
    {
        private IDialogService _dialogService = new DialogService();
        private OutputEQ _outputEQ;
        private bool _isAdminMod;
        private bool _isBlocked;

        public OutputEQ OutputEQ
        {
            get => _outputEQ;
            set => _outputEQ = value;
        }

        public bool IsAdminMod
        {
            get => _isAdminMod;
            set
            {
                _isAdminMod = value;
                NotifyOfPropertyChange(() => IsAdminMod);
            }
        }

        public bool IsBlocked
        {
            get => _isBlocked;
            set
            {
                _isBlocked = value;
                NotifyOfPropertyChange(() => IsBlocked);
            }
        }

        public ICommand OpenPresetDialogCommand { get; }
        public ICommand EditCommand { get; }
        public ICommand ResetCommand { get; }

        /// <summary>
        /// Both constructors wire the same three commands; the preset starts flagged as base only
        /// in admin mode.
        /// </summary>
        public OutputEQViewModel(OutputEQTypes type)
        {
            OpenPresetDialogCommand = new RelayCommand(OpenPresetDialog, false);
            EditCommand = new RelayCommand(Edit, false);
            ResetCommand = new RelayCommand(Reset, false);
            this.IsAdminMod = IoC.Get<IShell>().IsAdminMod;
            this.OutputEQ = new OutputEQ(type);
            this.OutputEQ.IsBasePreset = IsAdminMod;
        }
        public OutputEQViewModel(OutputEQModel model)
        {
            OpenPresetDialogCommand = new RelayCommand(OpenPresetDialog, false);
            EditCommand = new RelayCommand(Edit, false);
            ResetCommand = new RelayCommand(Reset, false);
            this.IsAdminMod = IoC.Get<IShell>().IsAdminMod;
            this.OutputEQ = new OutputEQ(model);
            this.OutputEQ.IsBasePreset = IsAdminMod;
        }

        /// <summary>
        /// The file extension for the preset dialog depends on the output type. An admin's preset
        /// is marked as base before it is captured into the model for the dialog.
        /// </summary>
        private void OpenPresetDialog()
        {
            var fileExt = OutputEQ.OutputEQType == OutputEQTypes.OutputTopEQ ? ".spkt" : ".spks";

            if (IsAdminMod)
            {
                OutputEQ.IsBasePreset = true;
            }

            var dialog = new PresetDialogViewModel("Speaker Preset Manager", OutputEQ.PresetName, new OutputEQModel(OutputEQ), fileExt, "BELSAVIK Control", IsAdminMod);

            // A non-null result is expected to hold the loaded model at index 0 and the preset
            // name at index 1.
            object[] result = _dialogService.OpenDialog<object>(dialog) as object[];

            if (result != null)
            {
                try
                {
                    OutputEQModel model = result[0] as OutputEQModel;
                    OutputEQ.RefresData(model);
                    OutputEQ.PresetName = result[1] as string;
                    if (IsAdminMod)
                    {
                        IsBlocked = false;
                        return;
                    }
                    // Non-admins are locked out of editing whenever the loaded preset is a base
                    // preset; admins are always left unlocked.
                    IsBlocked = model.IsBasePreset;
                }
                catch
                {
                    // Any failure while applying the result, for example a result[0] that is not
                    // an OutputEQModel and therefore null, ends here.
                    _ = MessageBox.Show("This preset is not suitable for this device.", "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// For admins this command changes nothing.
        /// </summary>
        private void Edit()
        {
            if (!IsAdminMod)
            {
                IsBlocked = false;
                OutputEQ.IsBasePreset = false;
            }
        }
        /// <summary>
        /// The lock is lifted before OutputEQ.Reset asks for confirmation, so it stays lifted even
        /// if the user answers No.
        /// </summary>
        private void Reset()
        {
            if (IsBlocked)
            {
                IsBlocked = false;
                OutputEQ.IsBasePreset = false;
            }
            OutputEQ.Reset();
        }
    }
}
