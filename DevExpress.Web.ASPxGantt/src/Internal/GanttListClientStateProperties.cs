/*
 * Holds string key constants for view settings, editing settings, model info and work time rules
 * in client state.
 */
namespace DevExpress.Web.ASPxGantt.Internal {
    public static class GanttListClientStateProperties {
        public const string GanttViewSettingsKey = "ganttViewSettings";
        public const string GanttSettingsEditingKey = "settingsEditing";
        public const string ClientModelInfoKey = "clientModelInfo";
        public const string WorkTimeRulesKey = "workTimeRules";
    }
}
