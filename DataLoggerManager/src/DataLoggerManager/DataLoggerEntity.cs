using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DataLoggerModel;
using Opc.Ua;
using Utilities.Converters;

namespace DataLoggerManager
{
    /// <summary>A row to record for a data logger: when, why, by whom, and its column values.</summary>
    public class DataLoggerEntity
    {
        public string dataLoggerName;
        public DateTime recordingTime;
        public DataLoggerRecordingType recordingType;
        public string userName;
        public List<DataColumEntity> listDataColumnEntities;

        /// <summary>A copy whose column values no longer follow the tags.</summary>
        public DataLoggerEntity CreateSnapshot()
        {
            var snapshot = (DataLoggerEntity)MemberwiseClone();
            if (listDataColumnEntities != null)
                snapshot.listDataColumnEntities = listDataColumnEntities.Select(c =>
                {
                    c.columnValue = c.columnValue?.CreateSnapshot();
                    return c;
                }).ToList();
            return snapshot;
        }
    }

    /// <summary>One column of a data logger row: the tag value it holds and which of its extra
    /// columns are written.</summary>
    public struct DataColumEntity
    {
        public NodeId nodeId;
        public string columnName;
        public DataColumnValue columnValue;
        public bool skipDataChange;
        public bool sourceTimeStampColumnEnabled;
        public bool serverTimeStampColumnEnabled;
        public bool statusCodeColumnEnabled;
        public bool userColumnEnabled;
        public bool stringValueColumnEnabled;
        public string expression;
        public string userName;
        public string stringValue;
    }

    /// <summary>
    /// The value of a column fed by one or more tags: the latest value of any of them, through
    /// the column's expression when it has one.
    /// </summary>
    public class DataColumnValue
    {
        private readonly List<NodeId> nodeIds;
        private readonly ExpressionValueConverter converter;
        private DataValue current;

        public DataColumnValue(List<NodeId> nodeIds, ExpressionValueConverter converter)
        {
            this.nodeIds = nodeIds ?? new List<NodeId>();
            this.converter = converter;
        }

        /// <summary>The latest value (converted by the expression); null before the first.</summary>
        public DataValue Value
        {
            get
            {
                if (current == null || converter == null)
                    return current;
                try
                {
                    return new DataValue(current) { Value = converter.Convert(current.Value, typeof(object), null, CultureInfo.InvariantCulture) };
                }
                catch (Exception ex)
                {
                    throw new ExpressionValueConverterException(ex.Message, ex);
                }
            }
        }

        public bool Exists(NodeId nodeId)
        {
            return nodeIds.Contains(nodeId);
        }

        /// <summary>Takes the value of one of the column's tags; true when the value changed.</summary>
        public bool UpdateValue(NodeId nodeId, DataValue value)
        {
            if (!Exists(nodeId))
                return false;
            bool changed = current == null || !Equals(current.Value, value.Value);
            current = value;
            return changed;
        }

        internal DataColumnValue CreateSnapshot()
        {
            return new DataColumnValue(nodeIds, converter) { current = current };
        }
    }
}
