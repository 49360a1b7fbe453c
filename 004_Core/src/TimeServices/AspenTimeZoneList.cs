using System;
using System.Xml;
using System.Xml.Serialization;

namespace SelreVel.Core.TimeServices
{
    /// <summary>
    /// The time-zone configuration file (atz) as read by XmlTimeZoneConfiguration: a list of zone records,
    /// each an element named after the zone with its offset ("time", minutes) and summer-time rule.
    /// </summary>
    [XmlRoot("AspenTimeZoneList")]
    public class AspenTimeZoneList
    {
        [XmlElement("AspenTimeZones")]
        public AspenTimeZones Zones;
    }

    public class AspenTimeZones
    {
        [XmlAttribute("count")]
        public int Count;

        /// <summary>
        /// Every child element lands here whatever its name, since each record is named after its
        /// zone. Count is taken as given, not checked against Records.
        /// </summary>
        [XmlAnyElement]
        public XmlElement[] Records;
    }
}
