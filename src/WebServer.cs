/*
 * Serves HTTP requests through HttpListener, answering each with the text from a responder
 * delegate as JSON, except that one request in each block of thirty is answered on purpose with
 * HTTP 500. A pool thread loops on GetContext and hands each context to another pool work item.
 * Request numbers are shared and counted atomically from 1.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace RadioDataServer
{
    public class WebServer
    {
        /// <summary>
        /// Size of each block of requests that holds one forced failure.
        /// </summary>
        private const int FailingResponseInterval = 30;
        private readonly HttpListener _listener = new HttpListener(); 
        private readonly Func<HttpListenerRequest, string> _responderMethod;
        /// <summary>
        /// Incremented atomically by each request; the new value is that request's number.
        /// </summary>
        private long _requestNumber;

        /// <summary>
        /// The listener starts here, so it accepts connections before Run. A null or empty prefix
        /// list, or a null responder, throws.
        /// </summary>
        public WebServer(IReadOnlyCollection<string> prefixes, Func<HttpListenerRequest, string> method)
        {
            if (!HttpListener.IsSupported)
                throw new NotSupportedException("Needs Windows XP SP2, Server 2003 or later.");

            // URI prefixes are required, for example "http://localhost:8080/radios"
            if (prefixes == null || prefixes.Count == 0)
                throw new ArgumentException("URI prefixes are required");

            if (method == null)
                throw new ArgumentException("responder method required");

            foreach (var s in prefixes)
                _listener.Prefixes.Add(s);

            _responderMethod = method;
            _listener.Start();
        }

        /// <summary>
        /// Overload taking the prefixes as trailing arguments.
        /// </summary>
        public WebServer(Func<HttpListenerRequest, string> method, params string[] prefixes)
            : this(prefixes, method) { }

        public void Run()
        {
            var rnd = new Random();
            ThreadPool.QueueUserWorkItem(o =>
            {
                Console.WriteLine("Running...");
                try
                {
                    // Shared by all request work items through the closure; holds the number of
                    // the request that will fail.
                    long requestNumberWithFailingResponse = 0;
                    // An exception from GetContext, such as after Stop closes the listener, ends
                    // this loop and is swallowed by the outer catch.
                    while (_listener.IsListening)
                    {
                        // GetContext blocks until a request arrives; its context becomes the work
                        // item's state.
                        ThreadPool.QueueUserWorkItem(c =>
                        {
                            var requestNumber = Interlocked.Increment(ref _requestNumber);
                            // Requests 1, 31, 61 and so on pick the failing number for their block
                            // of thirty.
                            if ((requestNumber - 1) % FailingResponseInterval == 0)
                            {
                                Interlocked.Exchange(ref requestNumberWithFailingResponse, GetNextFailingMessageNumber(rnd, requestNumber));
                            }

                            // Example: if request 31 draws 12, request 43 gets the error; a draw
                            // of 0 makes request 31 itself fail.
                            var failingMessageNumber = requestNumberWithFailingResponse;
                            var context = c as HttpListenerContext;
                            try
                            {
                                // Reached only if the state is not a listener context.
                                if (context == null)
                                {
                                    return;
                                }

                                Console.WriteLine(string.Format("Received request {0}: {1}", requestNumber, context.Request.RemoteEndPoint));

                                if (requestNumber == failingMessageNumber)
                                {
                                    Console.WriteLine("Response with error");
                                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                                    
                                    var buf = Encoding.UTF8.GetBytes("It is intentionally thrown error. Client-side application should handle such errors. Simulator force such errors to simulate potential application server issues.");
                                    context.Response.ContentLength64 = buf.Length;
                                    context.Response.ContentType = "text/html";
                                    context.Response.OutputStream.Write(buf, 0, buf.Length);
                                }
                                else
                                { 
                                    var buf = Encoding.UTF8.GetBytes(_responderMethod(context.Request));
                                    context.Response.ContentLength64 = buf.Length;
                                    context.Response.ContentType = "Application/json";
                                    context.Response.OutputStream.Write(buf, 0, buf.Length);
                                }
                            }
                            catch
                            {
                                // Any error while answering becomes status 500; the finally still
                                // closes the stream.
                                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                                return;
                            }
                            finally
                            {
                                // Closing the stream sends the response, including after an early
                                // return or an error, which is answered with HTTP 500.
                                context?.Response.OutputStream.Close();
                            }
                        }, _listener.GetContext());
                    }
                }
                catch (Exception)
                { 
                }
            });
        }

        private static long GetNextFailingMessageNumber(Random random, long requestNumber)
        {
            // Returns a number from requestNumber to requestNumber plus 29.
            return requestNumber + random.Next(FailingResponseInterval);
        }

        /// <summary>
        /// Stops accepting requests and releases the listener, which ends the Run loop.
        /// </summary>
        public void Stop()
        {
            _listener.Stop();
            _listener.Close();
        }
    }
}
