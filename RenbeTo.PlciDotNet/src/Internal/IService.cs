/*
 * Declares a single initialisation hook that receives a Plci connection.
 */
namespace RenbeTo.PlciDotNet.Internal
{
    internal interface IService
    {
        bool InitService(Plci plcConnection);
    }
}
