namespace RenbeTo.PlciDotNet
{
    using System.Collections.Generic;
    using Internal;

    /// <summary>
    /// The interface for the device attribute services.
    /// </summary>
    public interface IDeviceAttributeService : System.IDisposable
    {
        /// <summary>
        /// Gets the value of a one standard device attribute.
        /// </summary>
        /// <param name="attributeId">Identifier of a standard device attribute.</param>
        /// <returns>An object that contains the value of the standard device attribute.</returns>
        object GetAttribute(StandardDeviceAttribute attributeId);

        /// <summary>
        /// Gets the value of a one standard device attribute.
        /// </summary>
        /// <typeparam name="T">The type of an attribute value.</typeparam>
        /// <param name="attributeId">Identifier of a standard device attribute.</param>
        /// <returns>An object that contains the value of the standard device attribute.</returns>
        T GetAttribute<T>(StandardDeviceAttribute attributeId);

        /// <summary>
        /// Gets all values of one or multiple Attributes.
        /// </summary>
        /// <param name="attributes">Identifier of device attributes.</param>
        /// <returns>The values of the specified device attributes.</returns>
        IList<object> GetAttributes(IList<short> attributes);

        /// <summary>
        /// Sets a device attribute value.
        /// </summary>
        /// <typeparam name="T">Type (C#-Type) of the attribute value.</typeparam>
        /// <param name="attributeId">The identifier of the device attribute.</param>
        /// <param name="value">The new value of the device attribute.</param>
        /// <param name="encoding">The type (IEEE-Type) of the attribute value.</param>
        void SetAttribute<T>(StandardDeviceAttribute attributeId, T value, EncodingType encoding);

        /// <summary>
        /// Sets a device attribute value.
        /// </summary>
        /// <typeparam name="T">Type (C#-Type) of the attribute value.</typeparam>
        /// <param name="attributeId">The identifier of the device attribute.</param>
        /// <param name="value">The new value of the device attribute.</param>
        void SetAttribute<T>(StandardDeviceAttribute attributeId, T value);

        /// <summary>
        /// Sets one or multiple attribute values.
        /// </summary>
        /// <param name="attributeIds">Identifier of device attributes.</param>
        /// <param name="values">The new value of the specified device attribute.</param>
        void SetAttributes(IList<short> attributeIds, IList<object> values);
    }
}
