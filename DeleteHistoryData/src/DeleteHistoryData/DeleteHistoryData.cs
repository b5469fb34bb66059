/*
 * Declares enumerations for operation kinds and schema types.
 */
using System.Data;
using System.Data.Common;
using System.Security.Cryptography;

using DevExpress.Xpo;
using DevExpress.Xpo.DB;

using UFUAHistorianModel;

namespace DeleteHistoryData
{
    public enum Operations
    {
        /// <summary>
        /// Zero is an unset enum's default, so it reads as invalid.
        /// </summary>
        OpInvalid = 0,
        OpSection,
        OpInteractive,
    };

    public enum SchemaType
    {
        Historian = 0,
        EventLogger
    }
}
