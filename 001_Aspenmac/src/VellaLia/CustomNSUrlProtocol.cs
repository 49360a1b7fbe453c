/*
 * Intercepts URL loading. The protocol claims every request, keeps it unchanged as its canonical
 * form, and in StartLoading replays it through one shared NSUrlSession, then forwards the
 * response, data and completion, or the error, to the protocol's client. The connection data
 * delegate is a second adapter: it forwards NSUrlConnection callbacks to the client of the
 * protocol it wraps. The static Session holds the lazily created session that every load shares.
 */
using Foundation;

namespace VellaLia
{
    public class CustomNSUrlProtocol : NSUrlProtocol
    {
        [Export("canInitWithRequest:")]
        public static bool canInitWithRequest(NSUrlRequest request)
        {
            // Returning true for every request means this protocol handles every load that is
            // routed through it.
            return true;
        }

        [Export("canonicalRequestForRequest:")]
        public static NSUrlRequest GetCanonicalRequest(NSUrlRequest request)
        {
            // The request is returned as is, so requests that differ only in form are treated as
            // distinct.
            return request;
        }
        // initWithRequest:cachedResponse:client:
        [Export("initWithRequest:cachedResponse:client:")]
        public CustomNSUrlProtocol(NSUrlRequest request, NSCachedUrlResponse cachedResponse, INSUrlProtocolClient client)
                    : base(request, cachedResponse, client)
        {
         
        }

        public override void StartLoading()
        {
            var session = Session.CurrentSession;
            // The completion handler gets the whole body at once, so the client receives
            // ReceivedResponse, then DataLoaded with all the data, then FinishedLoading. A missing
            // response counts as a failure.
            session.CreateDataTask(Request, (data, response, error) =>
            {
                if (response == null)
                {
                    Client.FailedWithError(this, error);
                }
                else
                {
                    // Here the response may be cached, while the connection delegate below passes
                    // NotAllowed.
                    Client.ReceivedResponse(this, response, NSUrlCacheStoragePolicy.Allowed);
                    Client.DataLoaded(this, data);
                    Client.FinishedLoading(this);
                }
            }).Resume();
        }
        
    }
    public class CustomNSUrlConnectionDataDelegate : NSUrlConnectionDataDelegate
    {
        public CustomNSUrlConnectionDataDelegate(NSUrlProtocol protocol)
        {
            // The wrapped protocol supplies the client and is passed back as the sender on every
            // forwarded callback.
            Handler = protocol;
        }
        public NSUrlProtocol Handler { get; private set; }

        public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
        {
            Handler.Client.ReceivedResponse(Handler, response, NSUrlCacheStoragePolicy.NotAllowed);
        }
        public override void FinishedLoading(NSUrlConnection connection)
        {
            Handler.Client.FinishedLoading(Handler);
        }
        public override void ReceivedData(NSUrlConnection connection, NSData data)
        {
            Handler.Client.DataLoaded(Handler, data);
        }
        public override void FailedWithError(NSUrlConnection connection, NSError error)
        {
            Handler.Client.FailedWithError(Handler, error);
        }
    }
    public static class Session
    {
        private static NSUrlSession _instance;
        public static NSUrlSession CurrentSession
        {
            get
            {
                if (_instance == null)
                {
                    // The session is built on first access with the default configuration and a
                    // plain delegate. A null delegate queue lets NSUrlSession create its own queue
                    // for callbacks.
                    _instance = NSUrlSession.FromConfiguration(NSUrlSessionConfiguration.DefaultSessionConfiguration, new NSUrlSessionDelegate(), null);
                }
                return _instance;
            }
        }
    }
}
