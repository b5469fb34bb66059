/*
 * Supplies the pieces that a Gantt callback passes through. GanttCallbackArgsReader classifies a
 * callback by its prefix and splits "id|json" arguments. GanttCallbackHelper gives commands access
 * to the control's data-update helper, and GanttCommand subclasses do the work.
 * GanttUpdateCommand.Execute calls PerformSelectAll on the control and then asks that helper to
 * apply the client data changes; GetCallbackResult packs the helper's result under "updateResult".
 */
using System;
using System.Collections;

using DevExpress.Web.Internal;


namespace DevExpress.Web.ASPxGantt.Internal {
    #region GanttCallbackArgsReader
    public class GanttCallbackArgsReader {
        /// <summary>
        /// This field is public, static and writable, so changing it changes how every later
        /// ParseCommandArgs call splits its input.
        /// </summary>
        public static string ArgumentSeparator = "|";

        public GanttCallbackArgsReader(string callbackArgs) {
            CallbackArgs = callbackArgs;
        }

        protected string CallbackArgs { get; private set; }
        public bool IsCommandCallback {
            // This is a plain prefix test, so any argument string that begins with "UPDATEDATA"
            // counts, with or without a separator and info.
            get { return CallbackArgs.StartsWith(GanttCallbackCommandId.UpdateData); }
        }
        public bool IsDialogCallback {
            get { return CallbackArgs.StartsWith("DialogForm"); }
        }

        /// <summary>
        /// Splits only at the first separator. "UPDATEDATA|{...}" gives the id "UPDATEDATA" and an
        /// info table parsed from the JSON, while "UPDATEDATA" alone gives an empty table. Any
        /// failure, including a null string or malformed JSON, surfaces as a bare
        /// ArgumentException.
        /// </summary>
        public static void ParseCommandArgs(string args, out string commandId, out Hashtable commandInfo) {
            try {
                int separator = args.IndexOf(ArgumentSeparator);
                string id = separator < 0 ? args : args.Substring(0, separator);
                string info = separator < 0 ? string.Empty : args.Substring(separator + 1);
                commandId = id;
                commandInfo = string.IsNullOrEmpty(info) ? new Hashtable() : HtmlConvertor.FromJSON<Hashtable>(info);
            } catch {
                throw new ArgumentException();
            }
        }

    }
    #endregion

    #region GanttCallbackHelper
    public class GanttCallbackHelper {
        public GanttCallbackHelper(ASPxGantt gantt) {
            Gantt = gantt;
        }

        public ASPxGantt Gantt { get; private set; }
        public void UpdateClientDataChanges() {
            DataHelper.UpdateClientDataChanges();
        }
        public object GetUpdateClientDataChangesResult() {
            return DataHelper.GetUpdateClientDataChangesResult();
        }

        protected GanttDataUpdateHelper DataHelper {
            get { return Gantt.DataUpdateHelper; }
        }
    }
    #endregion

    #region Commands

    #region GanttCommand
    public abstract class GanttCommand {
        protected GanttCommand(GanttCallbackHelper helper, Hashtable info) {
            Helper = helper;
            Info = info;
        }

        protected GanttCallbackHelper Helper { get; private set; }

        protected ASPxGantt Gantt {
            get { return Helper.Gantt; }
        }
        protected GanttDataUpdateHelper DataHelper {
            get { return Gantt.DataUpdateHelper; }
        }
        protected Hashtable Info { get; private set; }

        public abstract void Execute();
        public virtual System.Collections.IDictionary GetCallbackResult() {
            System.Collections.IDictionary result = new Hashtable();
            return result;
        }
    }
    #endregion

    #region GanttUpdateCommand
    public class GanttUpdateCommand : GanttCommand {
        public GanttUpdateCommand(GanttCallbackHelper helper, Hashtable info) : base(helper, info) { }
        public override void Execute() {
            Gantt.PerformSelectAll();
            Helper.UpdateClientDataChanges();
        }

        /// <summary>
        /// Extends the base class's empty table with one entry, which holds whatever the
        /// data-update helper reports from GetUpdateClientDataChangesResult.
        /// </summary>
        public override System.Collections.IDictionary GetCallbackResult() {
            System.Collections.IDictionary result = base.GetCallbackResult();
            result.Add("updateResult", Helper.GetUpdateClientDataChangesResult());
            return result;
        }
    }
    #endregion

    #endregion
}
