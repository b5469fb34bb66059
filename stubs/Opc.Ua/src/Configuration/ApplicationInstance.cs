// Stand-in for the OPC UA .NET stack: ApplicationInstance, with no members, since nothing calls
// them. It is kept so the namespace Opc.Ua.Configuration exists for the callers' using directives.
namespace Opc.Ua.Configuration
{
    public class ApplicationInstance
    {
    }
}
