/*
 * Wraps the native data-access service in PlciBridge.dll so a Plci connection can read, write and
 * subscribe to PLC variables. InitService must run first: it stores the connection and gets the
 * native service handle that every later call needs. Each read, write and subscription call locks
 * the connection's LockObject, checks the handles, and clears the last error. It then builds a
 * temporary native variable list from the names, makes the native call, deletes the list, and,
 * except in CreateSubscription, turns any recorded error into an exception. Values cross the
 * boundary as CArray<CObject> pointers, converted by the Common helpers, and Dispose releases the
 * service handle once.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using RenbeTo.PlciDotNet.Exception;
using RenbeTo.PlciDotNet.Internal;

namespace RenbeTo.PlciDotNet
{
    /// <summary>
    /// PLCI DataAccess service class
    /// </summary>
    public class DataAccessService : IService, IDataAccessService, IDisposable
    {
        /// <summary>
        /// Null until InitService runs, so any data method called earlier fails at the lock on its
        /// LockObject.
        /// </summary>
        private Plci plcConnection;

        /// <summary>
        /// Set by the first Dispose so the native service is deleted only once.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Pointer to native DataAccessService instance.
        /// </summary>
        private IntPtr dataAccessServicePtr = IntPtr.Zero;

        /// <summary>
        /// Allocates nothing native; ServicePossible stays false until InitService succeeds.
        /// </summary>
        public DataAccessService()
        {
            plcConnection = null;
            ServicePossible = false;
        }

        /// <summary>
        /// Runs only if Dispose was not called, and still releases the native service handle.
        /// </summary>
        ~DataAccessService()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gets a value indicating whether service is allowed
        /// </summary>
        public bool ServicePossible { get; private set; }

        /// <summary>
        /// Initialize DataAccess service instance.
        /// </summary>
        /// <param name="plcHandle">The instance of parent Plci object</param>
        /// <returns>True if DataAccess service can be initialized, False otherwise</returns>
        public bool InitService(Plci plcHandle)
        {
            // Stored before the checks, so even a failed initialization leaves the connection
            // referenced for later locking.
            plcConnection = plcHandle;
            Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "DataAccessService");
            // The native side fills dataAccessServicePtr through the out parameter; a false result
            // hands the connection's last error to PlciException.ThrowSpecializedError.
            if (!DataAccessServiceGetService(plcConnection.PlcIntPtr, out dataAccessServicePtr))
            {
                PlciException.ThrowSpecializedError(plcConnection.GetLastError());
            }
            // Reached only after the native service was obtained.
            ServicePossible = true;
            return true;
        }

        /// <summary>
        /// Read values from PLC over the PLCI service.
        /// </summary>
        /// <param name="variableNames">List of variables to request</param>
        /// <returns>Values of requested variables, empty value of failure</returns>
        public IList<object> ReadVariables(IList<string> variableNames)
        {
            // Serializes native calls with any other code that locks the same connection object,
            // since the bridge handles are shared.
            lock (plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(dataAccessServicePtr, "PlcFileService");
                Common.CheckPlciNotNull(plcConnection);
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");

                // Cleared so the check after the native calls reports only errors raised by this
                // request.
                plcConnection.ResetLastError();

                // An empty native array whose pointer is passed by ref to the read call, which
                // writes the results into it.
                var values = new CArray<CObject>();
                var valueIntPtr = values.ObjectIntPtr;

                var variableList = DataAccessServiceCreateVarList(plcConnection.PlcIntPtr, dataAccessServicePtr);
                foreach (var name in variableNames)
                {
                    // The bridge takes a null-terminated UTF-8 byte array, so "Temp" is sent as
                    // the five bytes 54 65 6D 70 00. A non-ASCII character takes more than one
                    // byte.
                    DataAccessServiceAddItemToVarList(Encoding.UTF8.GetBytes(name + "\0"), variableList);
                }

                DataAccessServiceReadVariables(plcConnection.PlcIntPtr, dataAccessServicePtr, variableList, ref valueIntPtr);
                // The list is deleted before the error check, so it is released even when
                // CheckAndThrowError throws.
                DataAccessServiceDeleteVarList(variableList);

                plcConnection.CheckAndThrowError();

                // Converts the filled native CObject array into managed objects.
                return Common.CObjectArrayToObjectList(values);
            }
        }

        /// <summary>
        /// Send request to PLC to write one or more values.
        /// </summary>
        /// <param name="variableNames"> List of variable names to write </param>
        /// <param name="values"> List of values to write </param>
        public void WriteVariables(IList<string> variableNames, IList<object> values)
        {
            lock (plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(dataAccessServicePtr, "PlcFileService");
                Common.CheckPlciNotNull(plcConnection);
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");

                plcConnection.ResetLastError();

                // The list is built the same way as in ReadVariables, one appended name at a time.
                var variableList = DataAccessServiceCreateVarList(plcConnection.PlcIntPtr, dataAccessServicePtr);
                foreach (var name in variableNames)
                {
                    DataAccessServiceAddItemToVarList(Encoding.UTF8.GetBytes(name + "\0"), variableList);
                }
                // The managed values become a native CObject array, and only its pointer is handed
                // to the write call.
                var valuesToWrite = Common.ObjectListToCArrayOfCObject(values);
                var valueIntPtr = valuesToWrite.ObjectIntPtr;
                DataAccessServiceWriteVariables(plcConnection.PlcIntPtr, dataAccessServicePtr, variableList, ref valueIntPtr);
                // Deleted before the error check, so a failed write does not keep the list alive.
                DataAccessServiceDeleteVarList(variableList);
                
                plcConnection.CheckAndThrowError();
            }
        }

        /// <summary>
        /// Create a subscription object on the PLC for all given variables.
        /// </summary>
        /// <param name="variableNames">List of variable names to subscribe</param>
        /// <returns>Subscription object, NULL in case of failure </returns>
        public Subscription CreateSubscription(IList<string> variableNames)
        {
            lock (plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(dataAccessServicePtr, "PlcFileService");
                Common.CheckPlciNotNull(plcConnection);
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");

                plcConnection.ResetLastError();
            
                var variableList = DataAccessServiceCreateVarList(plcConnection.PlcIntPtr, dataAccessServicePtr);
                foreach (var name in variableNames)
                {
                    DataAccessServiceAddItemToVarList(Encoding.UTF8.GetBytes(name + "\0"), variableList);
                }
                // A zero pointer means the bridge could not create the subscription; no error
                // check follows, so the caller must test the result for null.
                var daSubscriptionPtr = DataAccessServiceCreateSubscription(plcConnection.PlcIntPtr, dataAccessServicePtr, variableList );
                Subscription subscriptionObj = null;
                if (daSubscriptionPtr != IntPtr.Zero)
                {
                    subscriptionObj = new Subscription(daSubscriptionPtr);
                }
                // Safe to delete once the subscription exists, because the Subscription wrapper
                // holds only the subscription pointer.
                DataAccessServiceDeleteVarList(variableList);

                return subscriptionObj;
            }
        }

        /// <summary>
        /// Gets data request from PLC for subscription object and returns
        /// response values read from PLC.
        /// </summary>
        /// <param name="subscriptionHandle">Subscription object</param>
        /// <returns>Values of requested variables, empty value of failure</returns>
        public IList<object> GetResponse(Subscription subscriptionHandle)
        {
            lock (plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(dataAccessServicePtr, "PlcFileService");
                Common.CheckPlciNotNull(plcConnection);
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");

                plcConnection.ResetLastError();

                var values = new CArray<CObject>();
                var valueIntPtr = values.ObjectIntPtr;

                // Uses the subscription's own pointer rather than the service handle, so the
                // subscription must come from CreateSubscription and still be active.
                DataAccessServiceGetResponse(plcConnection.PlcIntPtr, subscriptionHandle.SubscriptionIntPtr, ref valueIntPtr);

                plcConnection.CheckAndThrowError();

                return Common.CObjectArrayToObjectList(values);
            }
        }

        /// <summary>
        /// Cancels active subscription on PLC
        /// </summary>
        /// <param name="subscriptionHandle">Subscription object</param>
        public void DestroySubscription(Subscription subscriptionHandle)
        {
            lock (plcConnection.LockObject)
            {
                Common.ThrowExceptionIfPointerZero(dataAccessServicePtr, "PlcFileService");
                Common.CheckPlciNotNull(plcConnection);
                Common.ThrowExceptionIfPointerZero(plcConnection.PlcIntPtr, "Plci");

                plcConnection.ResetLastError();

                // Cancels the native subscription; the handle's pointer then refers to a cancelled
                // object.
                DataAccessServiceDestroySubscription(plcConnection.PlcIntPtr, subscriptionHandle.SubscriptionIntPtr);

                plcConnection.CheckAndThrowError();
            }
        }

        #region Dispos
        /// <summary>
        /// Release DataAccess service
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The native handle is already released, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This method is dispose the object
        /// </summary>
        /// <param name="disposing">flag indicating whether this method call comes from Dispose method
        /// (its value is true) or from destructor (its value is false)</param>
        protected virtual void Dispose(bool disposing)
        {
            // A repeated Dispose, or the finalizer after Dispose, returns here without touching
            // native memory.
            if (disposed)
            {
                return;
            }

            // Zeroing the pointer makes later data calls fail the pointer check instead of passing
            // a deleted handle to the bridge.
            if (dataAccessServicePtr != IntPtr.Zero)
            {
                DataAccessServiceDeleteService(dataAccessServicePtr);
                dataAccessServicePtr = IntPtr.Zero;
            }

            disposed = true;
        }
        #endregion

        #region PlciBridge.dll definition

        #region DataAccess Service methods
        /// <summary>
        /// The native function returns a one-byte boolean, hence the I1 marshaling.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DataAccessServiceGetService(
            IntPtr plcHandle,
            out IntPtr serviceHandle);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DataAccessServiceDeleteService(IntPtr serviceHandle);
        #endregion
        
        /// <summary>
        /// Frees a list made by DataAccessServiceCreateVarList; every method here calls it once per
        /// list.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DataAccessServiceDeleteVarList(IntPtr variableList);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DataAccessServiceCreateVarList(
            IntPtr plcHandle,
            IntPtr serviceHandle);

        /// <summary>
        /// Expects the name as a null-terminated byte array, as built in the callers.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DataAccessServiceAddItemToVarList(
            byte[] name,
            IntPtr variableList);

        /// <summary>
        /// The values pointer is passed by ref so the bridge can write results through it.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DataAccessServiceReadVariables(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr variableList,
            ref IntPtr values);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DataAccessServiceWriteVariables(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr variableList,
            ref IntPtr values);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr DataAccessServiceCreateSubscription(
            IntPtr plcHandle,
            IntPtr serviceHandle,
            IntPtr variableList);

        /// <summary>
        /// Fills values for an existing subscription; no variable list is needed because the
        /// subscription already holds its variables.
        /// </summary>
        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DataAccessServiceGetResponse(
            IntPtr plcHandle,
            IntPtr subscription,
            ref IntPtr values);

        [DllImport("PlciBridge.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DataAccessServiceDestroySubscription(
            IntPtr plcHandle,
            IntPtr subscription);

        #endregion
    }
}
