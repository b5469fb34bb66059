/*
 * Extends the settings context with a Guid protection code.
 */
using System;

namespace DriverSettingsInterfaces
{
    public class ComunicationSettingsContext2 : ComunicationSettingsContext
    {
        public Guid protectionCode { get; set; }
    }
}
