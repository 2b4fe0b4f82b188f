/*
 * Checks that running SaveCommand on a dialog given "Top/Sub", a string containing a slash, leaves
 * the preset list empty and creates no folder under My Documents.
 */
using System;
using System.IO;

using Dialog.Dialogs.PresetDialog;

using Xunit;

namespace AmpControl.Tests
{
    public class PresetDialogTests
    {
        [Fact]
        public void NameThatNoFileNameCanHoldIsIgnored()
        {
            // A fresh GUID in the folder name stops the test from seeing a folder left behind by
            // another run.
            string folderName = "AmpControl.Tests." + Guid.NewGuid().ToString("N");
            PresetDialogViewModel dialog = new PresetDialogViewModel("Presets", "Top/Sub", null, ".spkt", folderName, false);

            dialog.SaveCommand.Execute(null);

            Assert.Empty(dialog.Presets);
            Assert.False(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), folderName)));
        }
    }
}
