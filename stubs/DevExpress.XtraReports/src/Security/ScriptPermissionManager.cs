// Stand-in for DevExpress XtraReports' script permission manager. The stand-in runs no report
// scripts; the manager keeps the mode the program chose.
namespace DevExpress.XtraReports.Security
{
    public enum ExecutionMode
    {
        Unrestricted,
        Restricted,
        Deny
    }

    public class ScriptPermissionManager
    {
        public ScriptPermissionManager(ExecutionMode executionMode)
        {
            ExecutionMode = executionMode;
        }

        public ExecutionMode ExecutionMode { get; }

        public static ScriptPermissionManager GlobalInstance { get; set; } = new ScriptPermissionManager(ExecutionMode.Unrestricted);
    }
}
