using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Utilities
{
    /// <summary>
    /// The Collection Updater interface.
    /// </summary>
    public interface CollectionUpdaterInterface
    {
        /// <summary>
        /// Begins the update of the collection.
        /// </summary>
        void BeginUpdate();

        /// <summary>
        /// Ends the update of the collection.
        /// </summary>
        void EndUpdate();
    }

    /// <summary>
    /// The collection updater class which can be used to block updates to a collection within a "using () {}" block.
    /// </summary>
    /// <remarks>
    /// One use of this is to do the whole sore throat "EnableCollectionSynchronization" stuff to a collection. Eg:
    /// 
    ///                 // enable cross access thread lists
    ///                 lock (MyCollectionLockObject)
    ///                     BindingOperations.EnableCollectionSynchronization(MyCollection, MyLockObject);
    ///
    ///                 // Invoke our handler
    ///                 MyDispatcher.Invoke((Action)(() =>
    ///                 {
    ///                     using (new CollectionUpdater(MyCollection))
    ///                     {
    ///                         lock (MyServices)
    ///                                 foreach (IClassLoaderRequest service in MyServices)
    ///                                     MyCollection.Add(service);
    ///                     }
    ///                 }));
    /// In this ^^ case the CollectionUpdater class uses CollectionUpdate.BeginsUpdate, BeginUpdate, and EndUpdate to block and
    /// then unblock updates (so there isn't in this case huge numbers of notifications that the collection has changed).
    /// </remarks>
    public class CollectionUpdater : IDisposable
    {
        /// <summary>
        /// The collection to block updates off. Actually, anything implementing the CollectionUpdaterInterface can be used.
        /// </summary>
        private CollectionUpdaterInterface Collection = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="CollectionUpdater"/> class.
        /// </summary>
        /// <param name="collectionToLockUpdates">The collection to lock updates on.</param>
        public CollectionUpdater(CollectionUpdaterInterface collectionToLockUpdates)
        {
            // The target is kept so Dispose can call EndUpdate on the same object that BeginUpdate
            // was called on.
            Collection = collectionToLockUpdates;
            // BeginUpdate is called as soon as the scope is built, so the update is already open
            // when the using block body starts. A null argument throws here, and no updater is
            // created.
            Collection.BeginUpdate();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            // The null check together with clearing the field below means a second Dispose makes
            // no further EndUpdate call, so one scope ends at most one update.
            if (Collection != null)
                Collection.EndUpdate();

            // Clearing the reference marks this scope as finished, so repeated Dispose calls do
            // nothing.
            Collection = null;
        }
    }

    /// <summary>
    /// The Safe observable collection.
    /// </summary>
    /// <typeparam name="T">The type of the collection.</typeparam>
    /// <remarks>
    /// This collection implements the CollectionUpdaterInterface (ala the comments on the CollectionUpdater above) and paid
    /// attention to and supports the CollectionUpdater methods.
    /// </remarks>
    public class SafeObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, CollectionUpdaterInterface
    {
        #region Private Interface
        /// <summary>
        /// Quick reference boolean for when the collection is updating
        /// </summary>
        private bool Updating = false;

        /// <summary>
        /// The counter to keep track of updates.
        /// </summary>
        /// <remarks>
        /// This is used so that clients can request multiple updates so that notifications don't get sent multiple times as the collection changes.
        /// In this way the updates are deferred and reposted once the last wants to update. See the CollectionUpdater class.
        /// </remarks>
        private int UpdateCount = 0;

        /// <summary>
        /// The lock that guards the update count and the changes held back during an update.
        /// </summary>
        private object LockObject;

        /// <summary>
        /// Whether the collection changed during the current update; the change is announced when
        /// the last update ends.
        /// </summary>
        private bool ChangedWhileUpdating = false;

        /// <summary>
        /// Helper method to initialised the object.
        /// </summary>
        /// <param name="e">The lock object to use.</param>
        private void Init(object e = null)
        {
            LockObject = e ?? new object();
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeObservableCollection{T}"/> class.
        /// </summary>
        public SafeObservableCollection()
        {
            // Init is called with no lock object, so the parameter takes its null default.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="lockObject">The lock object.</param>
        public SafeObservableCollection(object lockObject)
        {
            // This overload starts empty and hands the lock object to Init.
            Init(lockObject);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="lockObject">The lock object.</param>
        public SafeObservableCollection(List<T> list, object lockObject) : base(list)
        {
            // The items come from the given list through the base constructor, and the lock object
            // is handed to Init.
            Init(lockObject);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="collection">The collection.</param>
        public SafeObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            // Items are taken from the sequence by the base constructor before Init runs.
            Init();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SafeObservableCollection{T}"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public SafeObservableCollection(List<T> list) : base(list)
        {
            // The base constructor fills the items from the list before Init runs, and no lock
            // object is given.
            Init();
        }

        /// <summary>
        /// Gets a value indicating whether the collection is currently updating.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is updating; otherwise, <c>false</c>.
        /// </value>
        public bool IsUpdating => UpdateCount > 0;

        /// <summary>
        /// Gets the collection of items in the collection as a List
        /// </summary>
        private List<T> ItemsAsList => Items as List<T>;

        /// <summary>
        /// Begins the update of the collection
        /// </summary>
        public virtual void BeginUpdate()
        {
            lock (LockObject)
            {
                UpdateCount++;
            }
        }

        /// <summary>
        /// Ends the update of the collection.
        /// </summary>
        public virtual void EndUpdate()
        {
            lock (LockObject)
            {
                if (UpdateCount == 0)
                    return;
                if (--UpdateCount > 0)
                    return;
                if (!ChangedWhileUpdating)
                    return;
                ChangedWhileUpdating = false;
            }
            // One reset stands for every change held back, so listeners re-read the collection once.
            base.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// While updating, a change is noted instead of being announced.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            lock (LockObject)
            {
                if (IsUpdating)
                {
                    ChangedWhileUpdating = true;
                    return;
                }
            }
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// While updating, Count and Item[] changes are announced once at the end.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!IsUpdating)
                base.OnPropertyChanged(e);
        }
    }
}
