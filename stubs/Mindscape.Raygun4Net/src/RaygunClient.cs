// Stand-in for Mindscape.Raygun4Net's RaygunClient: no crash-reporting service is reached; each
// report is written to System.Diagnostics.Trace on this machine.
using System;
using System.Diagnostics;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        private readonly string _apiKey;

        public RaygunClient(string apiKey)
        {
            _apiKey = apiKey;
        }

        public void Send(Exception exception)
        {
            Trace.TraceError("Raygun report{0}: {1}", string.IsNullOrEmpty(_apiKey) ? "" : " (" + _apiKey + ")", exception);
        }
    }
}
