/*
 * Groups a target address, an execution mode, a captured exception and the owning document for one
 * remote execution.
 */
using DocumentManager.ComponentService;
using System;

namespace CommandManager
{
    public class RemoteExecute
    {
        public Uri uri { get; set; }
        public ExecutionMode executionMode { get; set; }
        public Exception ex { get; set; }
        public IDocument Parent { get; set; }
    }
}
