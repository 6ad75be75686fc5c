// Stands in for the phone's network activity indicator: it counts the HTTP requests in flight (from
// .NET's own "http.client.active_requests" meter, which HttpClient and HttpWebRequest both report),
// so the screen can wait for the app's calls to the back office before it prints.
using System.Diagnostics.Metrics;
using System.Threading;

namespace Mobile.Stubs.Phone
{
    public static class HttpActivity
    {
        static readonly object Gate = new object();
        static MeterListener _listener;
        static long _inFlight;

        /// <summary>Requests sent and not yet answered.</summary>
        public static long InFlight
        {
            get { return Interlocked.Read(ref _inFlight); }
        }

        public static void Start()
        {
            lock (Gate)
            {
                if (_listener != null)
                    return;
                var listener = new MeterListener();
                listener.InstrumentPublished = (instrument, l) =>
                {
                    if (instrument.Meter.Name == "System.Net.Http" && instrument.Name == "http.client.active_requests")
                        l.EnableMeasurementEvents(instrument);
                };
                listener.SetMeasurementEventCallback<long>((instrument, value, tags, state) => Interlocked.Add(ref _inFlight, value));
                listener.SetMeasurementEventCallback<int>((instrument, value, tags, state) => Interlocked.Add(ref _inFlight, value));
                listener.Start();
                _listener = listener;
            }
        }
    }
}
