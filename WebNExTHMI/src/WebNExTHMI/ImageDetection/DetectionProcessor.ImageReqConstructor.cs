using System;
using Microsoft.AspNetCore.SignalR;

namespace WebNExTHMI.ImageDetection
{
    public abstract partial class DetectionProcessor
    {
        public partial class ImageReq
        {
            /// <summary>
            /// An image of a page to send to the detector; connectionId names the client for the
            /// detector's reply. The time it was taken is kept, so IsExpired can tell an old one.
            /// </summary>
            public ImageReq(byte[] image, string pageId, IClientProxy client, int id, string connectionId)
            {
                _image = image;
                _pId = pageId;
                _client = client;
                _id = id;
                _connectionId = connectionId;
                _timeStamp = DateTime.UtcNow;
            }
        }
    }
}
