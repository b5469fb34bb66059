/*
 * Declares getting a string-keyed tag dictionary from, and setting a tag list into, a
 * ComunicationSettingsContext2.
 */
using System.Collections.Generic;

namespace DriverSettingsInterfaces
{
    public interface ICrossReferenceAware
    {
        Dictionary<string, string> GetTagList(ComunicationSettingsContext2 settingsContext);

        void SetTagList(List<string> tagMap, ComunicationSettingsContext2 settingsContext);
    }
}
