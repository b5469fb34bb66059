/*
 * Turns a raw callback argument string into a Gantt command. The string is split into an id and a
 * JSON info table, and the id selects the command class to create.
 */
using System;
using System.Collections;

namespace DevExpress.Web.ASPxGantt.Internal {
    public class GanttCallbackCommandId {
        public const string UpdateData = "UPDATEDATA";
    }
    public static class GanttCommandFactory {

        public static GanttCommand CreateCommandByArgs(GanttCallbackHelper helper, string args) {
            string commandId;
            Hashtable info;
            GanttCallbackArgsReader.ParseCommandArgs(args, out commandId, out info);
            return CreateCommandInstance(helper, commandId, info);
        }

        public static GanttCommand CreateCommandInstance(GanttCallbackHelper helper, string id, Hashtable info) {
            switch (id) {
                case GanttCallbackCommandId.UpdateData:
                    return new GanttUpdateCommand(helper, info);
            }
            // Only "UPDATEDATA" is recognized. Any other id, including an empty one, throws
            // ArgumentException.
            throw new ArgumentException("Unknown command");
        }
    }
}
