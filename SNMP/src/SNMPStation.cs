using System;
using DriverCodeBase;

namespace SNMP
{
    /// <summary>A group of an agent's variables; each tag is one job on its OID.</summary>
    public class SNMPStation : Station
    {
        public SNMPStation(CommunicationDriver driver, SNMPStationSettings settings) : base(driver, settings)
        {
        }

        public override CommJob CreateJob(Tag tag)
        {
            return new SNMPCommJob(this, tag);
        }
    }

    /// <summary>
    /// The agent variable of a tag, from its dynamic settings, e.g.
    /// "snmp:Station=Agent;LinkType=ReadWrite;OID=1.3.6.1.2.1.1.5.0;Type=OctetString". Type
    /// (SNMPDATATYPE) is optional: when given, a reply of another type is refused and a write is
    /// sent as that type; else a write goes as an OctetString for a string tag and an Integer
    /// for any other.
    /// </summary>
    public class SNMPCommJob : CommJob
    {
        public SNMPCommJob(Station station, Tag tag) : base(station, tag)
        {
            var settings = new DynTagSettings();
            settings.TryParse(tag.TagNode.DynamicSettings);
            string value;
            Oid = new SNMPOid(settings.Values.TryGetValue("OID", out value) ? value : string.Empty);
            SNMPDATATYPE type;
            if (settings.Values.TryGetValue("Type", out value) && Enum.TryParse(value, true, out type))
                DataType = type;
        }

        public SNMPOid Oid { get; private set; }

        public SNMPDATATYPE? DataType { get; private set; }
    }
}
