/*
 * Pairs one collection change action with a list of affected items. The list starts empty, and
 * ChangedItems is the only way to reach or fill it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace CollectionChanges
{
    class CollectionChangeSet<T>
    {
        private readonly NotifyCollectionChangedAction m_action;
        private readonly List<T> m_changedItems;

        public CollectionChangeSet(NotifyCollectionChangedAction e)
        {
            this.m_action = e;
            this.m_changedItems = new List<T>();
        }

        public NotifyCollectionChangedAction Action
        {
            get { return m_action; }
        }

        /// <summary>
        /// Through this non-generic view, adding an object that is not a T throws ArgumentException
        /// from List&lt;T&gt;.
        /// </summary>
        public IList ChangedItems
        {
            get { return m_changedItems; }
        }
    }
}
