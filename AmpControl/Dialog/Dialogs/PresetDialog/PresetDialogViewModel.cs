using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;

using AmpControl.Models;

using Core.RelayCommand.Command;
using Core.Serialization;

namespace Dialog.Dialogs.PresetDialog
{
    /// <summary>
    /// Speaker preset manager: saves the channel's settings as a named preset file in a folder
    /// under Documents, lists the presets there and loads one. Loading closes with
    /// { model, name }, cancel with null.
    /// </summary>
    public class PresetDialogViewModel : DialogViewModelBase<object>
    {
        private readonly OutputEQModel _model;
        private readonly string _fileExt;
        private readonly string _folderPath;
        private string _presetName;
        private string _selectedPreset;

        /// <summary>
        /// The file extension keeps the presets of one channel type apart. An admin's model comes
        /// already marked as a base preset, so isAdminMod asks nothing more of the dialog.
        /// </summary>
        public PresetDialogViewModel(string title, string presetName, OutputEQModel model, string fileExt, string folderName, bool isAdminMod)
            : base(title)
        {
            this._model = model;
            this._fileExt = fileExt;
            this._folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), folderName);
            this._presetName = presetName;
            this.SaveCommand = new RelayCommand(this.Save);
            this.LoadCommand = new RelayCommand(this.Load);
            this.CancelCommand = new RelayCommand(() => this.Close(null));
            this.LoadPresets();
        }

        public ObservableCollection<string> Presets { get; } = new ObservableCollection<string>();

        public string PresetName
        {
            get => this._presetName;
            set
            {
                this._presetName = value;
                this.NotifyOfPropertyChange(() => this.PresetName);
            }
        }

        public string SelectedPreset
        {
            get => this._selectedPreset;
            set
            {
                this._selectedPreset = value;
                this.NotifyOfPropertyChange(() => this.SelectedPreset);
            }
        }

        public ICommand SaveCommand { get; }

        public ICommand LoadCommand { get; }

        public ICommand CancelCommand { get; }

        private void Save()
        {
            // A blank name, or one that a file name can't hold, is ignored.
            if (string.IsNullOrWhiteSpace(this.PresetName) || this.PresetName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return;
            }

            Directory.CreateDirectory(this._folderPath);
            BinarySerialization.Serialize(this._model, Path.Combine(this._folderPath, this.PresetName + this._fileExt));
            this.LoadPresets();
        }

        /// <summary>
        /// A file that holds no preset loads as a null model, which the caller reports as a preset
        /// that does not suit.
        /// </summary>
        private void Load()
        {
            if (this.SelectedPreset == null)
            {
                return;
            }

            object model;
            try
            {
                model = BinarySerialization.Deserialize(Path.Combine(this._folderPath, this.SelectedPreset + this._fileExt));
            }
            catch (Exception)
            {
                model = null;
            }

            this.Close(new object[] { model, this.SelectedPreset });
        }

        private void LoadPresets()
        {
            this.Presets.Clear();
            if (!Directory.Exists(this._folderPath))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(this._folderPath, "*" + this._fileExt))
            {
                this.Presets.Add(Path.GetFileNameWithoutExtension(file));
            }
        }
    }
}
