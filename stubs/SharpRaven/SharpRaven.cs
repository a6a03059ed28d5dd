// Stand-in for the SharpRaven package (Sentry error reporting), which is not served here.
// Only the members the program calls: RavenClient.Capture and SentryEvent(Exception).
// Nothing is sent anywhere: a captured event is kept in memory, written to Trace, and given an id.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using SharpRaven.Data;

namespace SharpRaven
{
    public class RavenClient
    {
        private readonly List<SentryEvent> captured = new List<SentryEvent>();

        public string Capture(SentryEvent @event)
        {
            var id = Guid.NewGuid().ToString("N");
            lock (captured) captured.Add(@event);
            Trace.TraceError("Captured {0}: {1}", id, @event.Exception);
            return id;
        }
    }
}

namespace SharpRaven.Data
{
    public class SentryEvent
    {
        public SentryEvent(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }
}
