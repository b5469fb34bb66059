namespace RenbeTo.PlciDotNet
{
    using System.Collections.Generic;

    /// <summary>
    /// The interface for the device data access services.
    /// </summary>
    public interface IDataAccessService : System.IDisposable
    {
        /// <summary>
        /// Gets the values of variables on the PLC.
        /// </summary>
        /// <param name="variableNames">The list of the variable names (absolute hierarchical path).</param>
        /// <returns>List of objects that contains the value of the variable.</returns>
        IList<object> ReadVariables(IList<string> variableNames);

        /// <summary>
        /// Sets the value of a variables on the PLC.
        /// </summary>
        /// <param name="variableNames">List of variable names (absolute hierarchical path).</param>
        /// <param name="values">List of objects(data values) used for the write transfer.</param>
        void WriteVariables(IList<string> variableNames, IList<object> values);

        /// <summary>
        /// Creates a subscription for a list of variables.
        /// </summary>
        /// <param name="variableNames">List of variable names (absolute hierarchical path).</param>
        /// <returns>Subscription object.</returns>
        Subscription CreateSubscription(IList<string> variableNames);

        /// <summary>
        /// Gets the values of subscribed variables from the PLC.
        /// </summary>
        /// <param name="subscriptionHandle">Handle to the subscription.</param>
        /// <returns>List of objects that contains the value of the variables.</returns>
        IList<object> GetResponse(Subscription subscriptionHandle);

        /// <summary>
        /// Destroys a subscription
        /// </summary>
        /// <param name="subscriptionHandle">Handle to the subscription.</param>
        void DestroySubscription(Subscription subscriptionHandle);
    }
}
