/*
 * Declares an interface with two parameterless void methods, BeginUpdate and EndUpdate.
 */
using System.Runtime.CompilerServices;


namespace Utilities
{
    public interface CollectionUpdaterInterface
    {
        void BeginUpdate();

        void EndUpdate();
    }
}
