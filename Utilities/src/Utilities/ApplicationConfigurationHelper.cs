using System;
using System.IO;
using Opc.Ua;
using Utilities.Logger;

namespace Utilities
{
    public static class ApplicationConfigurationHelper
    {
        /// <summary>
        /// The OPC UA application configuration stored in a file, or null when the file is missing
        /// or cannot be read (the failure is logged).
        /// </summary>
        public static ApplicationConfiguration LoadConfiguration(string filePath)
        {
            if (!File.Exists(filePath))
                return null;
            try
            {
                return ApplicationConfiguration.Load(filePath);
            }
            catch (Exception ex)
            {
                Logger.Logger.GetDestinationLog(LoggerDestination.Log).Error(string.Format("{0}: {1}", filePath, ex.Message), ex);
                return null;
            }
        }
    }
}
