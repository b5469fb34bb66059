/*
 * Remote execution settings for converter changes, adding nothing to its base type.
 */
using DocumentManager.ComponentService;

namespace CommandManager
{
    public class ChangeConverterRemoteExecute : RemoteExecute
    {
    }
}
