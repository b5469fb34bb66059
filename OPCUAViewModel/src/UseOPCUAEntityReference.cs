/*
 * Ties an OPC UA entity reference's in-use mark to the lifetime of a disposable object. The
 * constructor resolves the reference against a named session and marks it in use by an owner, and
 * disposal clears that mark for the same owner. Event arguments carry a list of blacklisted
 * strings and a flag for instance discovery.
 */
using OPCUAUtilities;
using System;
using UFInterfaces;

namespace OPCUAViewModel
{
    public class UseOPCUAEntityReference : IDisposable
    {
        #region Private Data Members
        private OPCUAEntityReference _tReference;
        private IEntityReference _tOwner;
        #endregion


        #region Constructor
        private UseOPCUAEntityReference()
        {
        }


        /// <summary>
        /// Both reference and owner must be non-null. The reference is resolved before it is marked
        /// in use, so if resolving throws, it stays unmarked.
        /// </summary>
        public UseOPCUAEntityReference(String sessionName, OPCUAEntityReference reference, IEntityReference owner)
        {
            if (reference == null)
                throw new ArgumentNullException(nameof(reference));

            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            _tReference = reference;
            _tOwner = owner;

            _tReference.Resolve(sessionName, null, null);
            _tReference.SetInUse(owner, true);
        }



        #endregion

        #region IDisposable members
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                GC.SuppressFinalize(this);

            // Clears the in-use mark for the same owner that the constructor marked.
            _tReference.SetInUse(_tOwner, false);
        }
        #endregion

        public void Dispose()
        {
            Dispose(false);
        }
    }


    public class BlackListChangedEventArgs : EventArgs
    {
        public BlackListChangedEventArgs(System.Collections.Generic.List<string> list, bool isInstance)
        {
            BlackList = list;
            this.IsInstanceDiscovering = isInstance;
        }

        /// <summary>
        /// A null item returns false without checking the list. Otherwise the list's Contains
        /// decides, which is an exact string match.
        /// </summary>
        public bool IsOnBlackList(string item)
        {
            if (item != null)
            {
                return BlackList.Contains(item);
            }

            return false;
        }

        public bool IsInstanceDiscovering
        {
            get
            {
                return _isInstanceDiscovering;
            }
            private set
            {
                if (_isInstanceDiscovering != value)
                {
                    _isInstanceDiscovering = value;
                }
            }
        }

        private bool _isInstanceDiscovering;

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so later changes the caller makes to
        /// it are seen by IsOnBlackList.
        /// </summary>
        private System.Collections.Generic.List<string> BlackList;
    }
}
