using System;
using System.Diagnostics;
using Opc.Ua.Server;
using UFUAModel;
using Utilities.Logger;

namespace JalvoVo
{
    public partial class UANodeManager : CustomNodeManager2
    {
        /// <summary>The key selectors and filters the address-space build passes to LINQ.</summary>
        private sealed class DelegateCache
        {
            internal static readonly DelegateCache Instance = new DelegateCache();

            internal Guid GetTagOid(UFUATag tag) => tag.Oid;
            internal int GetEnumStringOid(UFUAEnumString text) => text.Oid;
            internal int GetTagEntityReferenceOid(DorsaNexAliasTag alias) => alias.Oid;
            internal TagEntityReference GetTagEntityOfReference(DorsaNexAliasTag alias) => alias.TagEntity;
            internal bool IsDataProtectionEnabled(UFUAHistorianSettings settings) => settings.EnableDataProtection;

            internal void LogErrorMessage(string message)
            {
                Logger.WriteToEventLog(Properties.Resources.LoggerSource, message, EventLogEntryType.Error, LoggerDestination.EventLog);
            }
        }
    }
}
