using DocumentManager.ComponentService;
using Microsoft.AspNetCore.SignalR;

namespace WebNExTHMI.PlatformComponents
{
    public partial class ScreenData
    {
        /// <summary>
        /// A screen a client opened: screenId is the client's name for it (the first argument of
        /// every message sent back), screenPath the screen file, documentRoot the project it
        /// belongs to. The screen is read and its tags subscribed at once; a missing file is
        /// reported with ScreenNotFound.
        /// </summary>
        public ScreenData(string screenId, IClientProxy messageSender, string screenPath, IDocument documentRoot, WebNExTHMI.Session.Session session, string parameterPath, string token = null, string fullSessionPath = null)
        {
            _connectionId = screenId;
            _messageSender = messageSender;
            _screenPath = screenPath;
            this.documentRoot = documentRoot;
            this.session = session;
            this.parameterPath = parameterPath;
            _token = token;
            _fullSessionPath = fullSessionPath;
            InitializeData();
        }

        /// <summary>The screen's document once read; null when the file was not found.</summary>
        public ScreenSettings.ScreenDocument Document => doc;
    }
}
