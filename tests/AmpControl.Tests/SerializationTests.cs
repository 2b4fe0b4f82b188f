/*
 * Tests finding an update entry by model and hardware version in an XML list. It also tests
 * BinarySerialization: round-tripping an object that has a change subscriber, reading back a flag,
 * and the results for a file in another format and for a missing file.
 */
using System;
using System.IO;

using Caliburn.Micro;

using Core.Models;
using Core.Serialization;

using Xunit;

namespace AmpControl.Tests
{
    public class SerializationTests
    {
        [Theory]
        [InlineData("AXS4000", 10, "1.4", "AXS4000_FW14.bin")]
        [InlineData("AXS4000", 11, null, null)]
        public void UpdateListGivesTheEntryForTheModelAndHardwareVersion(string model, int hwVersion, string fwVersion, string file)
        {
            // The list path is relative to the test's working directory; a hardware version with
            // no entry yields null, so ?. makes both expected values null.
            Hardware update = XmlSerialization.Deserialize(Path.Combine("updates", "ListUpdater_AXS.xml"), model, hwVersion);

            Assert.Equal(fwVersion, update?.FWversion);
            Assert.Equal(file, update?.FileUpdater);
        }

        [Fact]
        public void ModelWithSubscriberRoundTripsAndStillNotifies()
        {
            string path = Path.GetTempFileName();
            SampleModel saved = new SampleModel { Value = 4.5 };
            // The saved object has a handler on its change event when it is written; the test
            // expects the save to succeed and the loaded object to raise PropertyChanged for
            // handlers added afterwards.
            saved.PropertyChanged += this.OnSavedChanged;

            BinarySerialization.Serialize(saved, path);
            SampleModel loaded = (SampleModel)BinarySerialization.Deserialize(path);
            string changed = null;
            loaded.PropertyChanged += (sender, e) => changed = e.PropertyName;
            loaded.Value = 1;

            Assert.Equal("Value", changed);
            File.Delete(path);
        }

        /// <summary>
        /// Empty on purpose; it only gives the saved object a subscriber.
        /// </summary>
        private void OnSavedChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }

        [Fact]
        public void FlagRoundTripsForeignFileGivesNullAndMissingFileThrows()
        {
            string path = Path.GetTempFileName();
            BinarySerialization.Serialize(true, path);
            Assert.True((bool)BinarySerialization.Deserialize(path));

            // Plain text must make Deserialize return null, while a deleted file must make it
            // throw.
            File.WriteAllText(path, "not a saved object");
            Assert.Null(BinarySerialization.Deserialize(path));
            File.Delete(path);
            Assert.ThrowsAny<Exception>(() => BinarySerialization.Deserialize(path));
        }

        /// <summary>
        /// Marked Serializable so the binary serializer can write it; Value raises PropertyChanged
        /// on every set, even when the value does not change.
        /// </summary>
        [Serializable]
        private class SampleModel : PropertyChangedBase
        {
            private double _value;

            public double Value
            {
                get => this._value;
                set
                {
                    this._value = value;
                    this.NotifyOfPropertyChange(nameof(this.Value));
                }
            }
        }
    }
}
