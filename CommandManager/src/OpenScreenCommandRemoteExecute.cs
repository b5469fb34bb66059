/*
 * Defines a remote-execute request with three public fields beyond those RemoteExecute holds.
 */
using System;

namespace CommandManager
{
    public class OpenScreenCommandRemoteExecute : RemoteExecute
    {
        public Uri ParameterFile;
        public bool PreserveCurrentParameterFile;
        public bool OffsetRelativeToScreen;
    }
}
