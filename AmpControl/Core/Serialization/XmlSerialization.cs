using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

using Core.Models;

namespace Core.Serialization
{
    public static class XmlSerialization
    {
        /// <summary>
        /// Reads the update list at the address and returns the entry for the model and hardware
        /// version, or null where there is none.
        /// </summary>
        public static Hardware Deserialize(string url, string model, int hwVersion)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<Hardware>));
            using (XmlReader reader = XmlReader.Create(url))
            {
                List<Hardware> updates = (List<Hardware>)serializer.Deserialize(reader);
                return updates.FirstOrDefault(x => x.Model == model && x.HWversion == hwVersion);
            }
        }
    }
}
