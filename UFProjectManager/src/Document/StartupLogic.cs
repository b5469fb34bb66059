using System;
using System.Runtime.Serialization;
using DocumentManager.ComponentService;

namespace Document
{
    /// <summary>
    /// A document the project runs when it starts (a logic, a recipe, ...): its uri relative to the
    /// project folder, the mode its document manager runs it in, and whether a service runs it
    /// instead of the project.
    /// </summary>
    [DataContract(Name = "StartupLogic", Namespace = "http://vendor.example")]
    public class StartupLogic
    {
        [DataMember]
        public Uri Uri { get; set; }

        [DataMember]
        public bool ExecuteAsService { get; set; }

        [DataMember]
        public ExecutionMode ExecutionMode { get; set; }
    }
}
