// Stand-in for the Ensemble.Xbox.Support library (not served anywhere): an HTTP request made with
// HttpWebRequest whose result or failure is handed back on the dispatcher of the thread that
// created it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;

namespace Ensemble.Xbox.Support
{
    /// <summary>
    /// The request is sent on a worker thread, and its result or failure is queued to the creating
    /// thread's dispatcher, so nothing is delivered before the code that started the request has
    /// returned, and ErrorHandler is read only when a failure is delivered. An HTTP error status
    /// is delivered as a WebException with status UnknownError that carries the response.
    /// </summary>
    public class ServerRequest
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private byte[] body;
        private string contentType;

        public ServerRequest(string url, NamedValues queryArgs)
        {
            if (queryArgs != null && queryArgs.Count > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + queryArgs.ToQueryString();
            }
            WebRequest = (HttpWebRequest)System.Net.WebRequest.Create(url);
        }

        public string Name { get; set; }

        public HttpWebRequest WebRequest { get; private set; }

        public ErrorHandler ErrorHandler { get; set; }

        /// <summary>
        /// In milliseconds.
        /// </summary>
        public int RequestTimeout
        {
            set
            {
                WebRequest.Timeout = value;
                WebRequest.ReadWriteTimeout = value;
            }
        }

        public bool Debug { get; set; }

        public bool DebugRequestData { get; set; }

        /// <summary>
        /// Sends the pairs as a JSON object; numbers stay numbers.
        /// </summary>
        public NamedValues JSONData
        {
            set
            {
                JObject json = new JObject(value.Select(pair => new JProperty(pair.Key, pair.Value)));
                SetBody(json.ToString(Newtonsoft.Json.Formatting.None), "application/json");
            }
        }

        public RequestMethod RequestMethod
        {
            set { WebRequest.Method = value.ToString(); }
        }

        /// <summary>
        /// Sends the pairs form-encoded; a form always goes out as a POST.
        /// </summary>
        public NamedValues FormData
        {
            set
            {
                SetBody(value.ToQueryString(), "application/x-www-form-urlencoded");
                WebRequest.Method = "POST";
            }
        }

        /// <summary>
        /// Delivers the response body parsed as a JSON object, null for an empty body.
        /// </summary>
        public ServerRequest QueryJSON(ResultHandler<JObject> onResult)
        {
            return Start(text => onResult(string.IsNullOrWhiteSpace(text) ? null : JObject.Parse(text)));
        }

        /// <summary>
        /// Delivers the form-encoded response body as decoded pairs.
        /// </summary>
        public ServerRequest QueryForm(ResultHandler<NamedValues> onResult)
        {
            return Start(text => onResult(NamedValues.Parse(text)));
        }

        /// <summary>
        /// Delivers the response body as text, which may be empty.
        /// </summary>
        public ServerRequest Send(ResultHandler<string> onResult)
        {
            return Start(text => onResult(text));
        }

        public static JObject ParseJSON(HttpWebResponse response)
        {
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }

        public static T ToObject<T>(JObject json)
        {
            return (json == null) ? default(T) : json.ToObject<T>();
        }

        private void SetBody(string text, string type)
        {
            body = Encoding.UTF8.GetBytes(text);
            contentType = type;
        }

        private ServerRequest Start(Action<string> onText)
        {
            if (Debug)
            {
                Trace.WriteLine(Name + ": " + WebRequest.Method + " " + WebRequest.RequestUri, "ServerRequest");
            }
            if (DebugRequestData && body != null)
            {
                Trace.WriteLine(Name + " data: " + Encoding.UTF8.GetString(body), "ServerRequest");
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                string text = null;
                Exception failure = null;
                try
                {
                    text = Execute();
                }
                catch (WebException e) when (e.Status == WebExceptionStatus.ProtocolError)
                {
                    failure = new WebException(e.Message, e, WebExceptionStatus.UnknownError, e.Response);
                }
                catch (Exception e)
                {
                    failure = e;
                }
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => Deliver(onText, text, failure)));
            });
            return this;
        }

        private string Execute()
        {
            if (body != null)
            {
                WebRequest.ContentType = contentType;
                WebRequest.ContentLength = body.Length;
                using (Stream stream = WebRequest.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            else if (WebRequest.Method != "GET")
            {
                WebRequest.ContentLength = 0;
            }

            using (WebResponse response = WebRequest.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        private void Deliver(Action<string> onText, string text, Exception failure)
        {
            if (failure == null)
            {
                if (Debug)
                {
                    Trace.WriteLine(Name + " result: " + text, "ServerRequest");
                }
                try
                {
                    onText(text);
                    return;
                }
                catch (Exception e)
                {
                    // anything thrown while the result is handled is the request's failure
                    failure = e;
                }
            }

            ErrorHandler handler = ErrorHandler ?? GlobalErrorHandler.HandleError;
            handler(failure.Message, failure);
        }
    }
}
