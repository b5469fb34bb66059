/*
 * Holds the per-type results of applying Gantt changes. DataUpdateResult keeps a list of keys for
 * each GanttDataObjectType and is used for both updates and deletions. DataInsertResult keeps a
 * client-key to server-key table for inserts. Both return null from GetResultByObjectType when
 * nothing was recorded for a type.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Web.ASPxGantt.Internal {
    public abstract class DataUpdateResultBase {
        public abstract object GetResultByObjectType(GanttDataObjectType type);
    }

    public class DataUpdateResult : DataUpdateResultBase {
        public Dictionary<GanttDataObjectType, List<object>> SuccessInfo {
            get;
            private set;
        } = new Dictionary<GanttDataObjectType, List<object>>();
        
        public void AddKeys(ICollection keys, GanttDataObjectType type) {
            foreach(var item in keys)
                AddKey(item, type);
        }
        public void AddKey(object key, GanttDataObjectType type) {
            // The list is created on first use and only appended to, so a key added twice appears
            // twice.
            if(!SuccessInfo.ContainsKey(type))
                SuccessInfo[type] = new List<object>();
            SuccessInfo[type].Add(key);
        }

        public override object GetResultByObjectType(GanttDataObjectType type) {
            if(SuccessInfo.ContainsKey(type))
                return SuccessInfo[type];
            return null;
        }
    }

    public class DataInsertResult : DataUpdateResultBase {
        public Dictionary<GanttDataObjectType, Hashtable> InsertedKeysInfo {
            get;
            private set;
        } = new Dictionary<GanttDataObjectType, Hashtable>();

        /// <summary>
        /// Pairs the keys by position, so client key i maps to server key i. The server sequence
        /// needs at least as many items as the client sequence, or the indexing throws; extra
        /// server keys are ignored.
        /// </summary>
        public void AddKeys(IEnumerable<object> clientKeys, IEnumerable<object> serverKeys, GanttDataObjectType type) {
            var cKeys = clientKeys.ToList();
            var sKeys = serverKeys.ToList();
            for(int i = 0; i < cKeys.Count; i++)
                AddKey(cKeys[i], sKeys[i], type);
        }

        public void AddKey(object clientKey, object serverKey, GanttDataObjectType type) {
            if(!InsertedKeysInfo.ContainsKey(type))
                InsertedKeysInfo[type] = new Hashtable();
            // Hashtable.Add throws ArgumentException if the same client key is added twice for one
            // type.
            InsertedKeysInfo[type].Add(clientKey, serverKey);
        }

        public override object GetResultByObjectType(GanttDataObjectType type) {
            if(InsertedKeysInfo.ContainsKey(type))
                return InsertedKeysInfo[type];
            return null;
        }
    }
}
