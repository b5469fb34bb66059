/*
 * Holds three flags for the project document passed to the constructor: starting, running and
 * terminating. The setters do no checks and raise no events, so two flags can be true at once and
 * callers must keep them consistent.
 */
namespace UFProjectManager
{
    public class ProjectStatus
    {
        bool starting, stopping, runnig;
        UFProjectDocument pDoc;
                public ProjectStatus(UFProjectDocument p)
        {
            pDoc = p;
        }
                public bool Running
        {
            get
            {
                return runnig;
            }
            set
            {
                runnig = value;
            }
        }
                public bool Starting
        {
            get
            {
                return starting;
            }
            set
            {
                    starting = value;
            }
        }
                public bool Terminating
        {
            get
            {
                return stopping;
            }
            set
            {
                    stopping = value;
            }
        }
    }
}
