// Stand-in for the missing SharedUI UI helper library: cross-thread use of bound collections.
using System.Collections;
using System.Threading;
using System.Windows.Data;

namespace SharedUI.Internal
{
    /// <summary>
    /// Lets worker threads change a bound collection while they hold its lock object.
    /// </summary>
    internal static class Collections
    {
        /// <summary>
        /// Registers the collection with WPF. The registration belongs to the UI thread, so from
        /// another thread it is posted to the UI context; it runs before WPF shows the collection.
        /// </summary>
        public static void EnableSynchronization(IEnumerable collection, object syncObject, SynchronizationContext uiContext)
        {
            if (uiContext is null || uiContext == SynchronizationContext.Current)
                BindingOperations.EnableCollectionSynchronization(collection, syncObject);
            else
                uiContext.Post(x => BindingOperations.EnableCollectionSynchronization(collection, syncObject), null);
        }
    }
}
