/*
 * Relays change notifications from one XPO collection, raising each one again as CollectionChanged
 * with the owning object and the collection name attached, so one handler can tell which master
 * and which collection changed. Callers call Subscribe to start relaying and Unsubscribe or
 * Dispose to stop. Dispose also drops the references to the master object and the collection.
 */
using System;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Spa {
    class CollectionObserver : IDisposable {
        object masterObject;
        string collectionName;
        XPBaseCollection collection;
        bool isDisposed;
        public CollectionObserver(object masterObject, string collectionName, XPBaseCollection collection) {
            this.masterObject = masterObject;
            this.collectionName = collectionName;
            this.collection = collection;
        }
        public void Subscribe() {
            collection.CollectionChanged += Collection_CollectionChanged;
        }
        public void Unsubscribe() {
            collection.CollectionChanged -= Collection_CollectionChanged;
        }
        void Collection_CollectionChanged(object sender, XPCollectionChangedEventArgs e) {
            // The XPO arguments are wrapped rather than copied, so handlers read the original
            // change details through CollectionChangedArgs.
            CollectionChanged(this, new CollectionChangedEventArgs(masterObject, collectionName, e));
        }
        public event EventHandler<CollectionChangedEventArgs> CollectionChanged;
        protected virtual void Dispose(bool disposing) {
            // The isDisposed flag makes every Dispose call after the first do nothing, so the
            // handler is detached only once.
            if (!isDisposed) {
                if (disposing) {
                    Unsubscribe();
                    masterObject = null;
                    collection = null;
                }
                isDisposed = true;
            }
        }
        public void Dispose() {
            Dispose(true);
        }
    }
    class CollectionChangedEventArgs : EventArgs {
        object masterObject;
        string collectionName;
        XPCollectionChangedEventArgs args;
        public CollectionChangedEventArgs(object masterObject, string collectionName, XPCollectionChangedEventArgs e) {
            this.masterObject = masterObject;
            this.collectionName = collectionName;
            args = e;
        }
        public object MasterObject {
            get { return masterObject; }
        }
        public string CollectionName {
            get { return collectionName; }
        }
        public XPCollectionChangedEventArgs CollectionChangedArgs {
            get { return args; }
        }
    }
}
