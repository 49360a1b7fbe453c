// Stand-in for .NET Framework's System.ServiceModel.Web attributes, which no package serves on .NET 10.
// Only what TSNS's ITSNS contract names: the attribute marks an operation as an HTTP call and records
// its method, body style and response format; nothing here hosts a web service.
using System;

namespace System.ServiceModel.Web
{
    public enum WebMessageBodyStyle { Bare, Wrapped, WrappedRequest, WrappedResponse }

    public enum WebMessageFormat { Xml, Json }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebInvokeAttribute : Attribute
    {
        public string Method { get; set; }
        public WebMessageBodyStyle BodyStyle { get; set; }
        public WebMessageFormat ResponseFormat { get; set; }
    }
}
