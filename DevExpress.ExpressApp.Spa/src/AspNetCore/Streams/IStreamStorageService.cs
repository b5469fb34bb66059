/*
 * Contract for storing binary streams attached to an object property. Writing returns a string,
 * reads and deletes take a stream hash, and reads also return metadata through an out parameter.
 */
using System.IO;
using DevExpress.ExpressApp.Spa.Utils;

namespace DevExpress.ExpressApp.Spa.AspNetCore.Streams {
    public interface IStreamStorageService {
        Stream ReadStream(string objectType, string objectId, string property, string streamHash, out StreamMetadata metadata);
        string WriteStream(string objectType, string objectId, string property, Stream stream);
        void DeleteStream(string objectType, string property, string streamHash);
        string[] GetAdditionalPropertiesToSelect(string propertyName);
    }
}
