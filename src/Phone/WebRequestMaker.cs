/*
 * Issues GET or form POST requests, hands the response stream to a callback, and uses a timer to
 * enforce a timeout. Each call makes a RequestState that both the response callback and the
 * timeout check, so a path that finds the other has already reported stays silent. All requests
 * share one static CookieContainer. The network check runs before any request and calls the
 * failure callback right away when offline.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;

namespace ElmeLin.Phone
{
    public class WebRequestMaker
    {

        private static WebRequestMaker _webRequestMaker;
        public NetworkStatusProvider NetworkStatusProvider { get; set; }
        /// <summary>
        /// Shared by every request, so cookies set by one response are sent with later requests
        /// from either method.
        /// </summary>
        public static CookieContainer MyCookieContainer = new CookieContainer();
        /// <summary>
        /// The latest request; each call's callbacks and timeout keep to the request that call
        /// started, so a second request while one is pending leaves the first one's alone.
        /// </summary>
        public static HttpWebRequest HttpWebRequest;
        public static WebRequestMaker RequestInstance
        {
            get { return _webRequestMaker ?? (_webRequestMaker = new WebRequestMaker()); }
        }

        public void StartWithTimeout(string requestUri, TimeSpan timeout, Action<Stream> onCompleted, Action onTimeoutOrFailed)
        {
            // When offline, the failure callback runs synchronously on the calling thread, and no
            // request or timer is created.
            NetworkStatusProvider = new NetworkStatusProvider();
            if (!NetworkStatusProvider.IsConnected)
            {
                onTimeoutOrFailed();
                return;
            }
            // A fresh state for each call, captured by both the response callback and the timeout
            // closure.
            RequestState state = new RequestState();
            HttpWebRequest request = HttpWebRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            HttpWebRequest.UserAgent = "Mozilla/5.0 (iPhone; U; CPU like Mac OS X; en) AppleWebKit/420+ (KHTML, like Gecko) Version/3.0 Mobile/1A543a Safari/419.3";
            HttpWebRequest.Method = "GET";
            HttpWebRequest.CookieContainer = MyCookieContainer;
            HttpWebRequest.BeginGetResponse(
                    delegate(IAsyncResult result)
                    {
                        // After an abort the callback still runs, but HaveResponse is false. Once
                        // the timer has aborted and set WasFailureInvoked, this branch finds the
                        // flag set and does not call onTimeoutOrFailed a second time.
                        if (!request.HaveResponse)
                        {
                            if (!state.WasFailureOrCompleteInvoked)
                            {
                                onTimeoutOrFailed();
                            }
                            state.WasFailureInvoked = true;
                            return;
                        }

                        try
                        {
                            WebResponse response = request.EndGetResponse(result);
                            Stream stream = response.GetResponseStream();
                            if (stream.CanRead)
                            {
                                if (!state.WasFailureOrCompleteInvoked)
                                {
                                    // onCompleted runs on the thread that delivers the response
                                    // callback, not necessarily the UI thread, and receives the
                                    // stream still open; closing it is left to the callee.
                                    onCompleted(stream);
                                }
                                state.WasCompletedInvoked = true;
                            }
                            else
                            {
                                if (!state.WasFailureOrCompleteInvoked)
                                {
                                    onTimeoutOrFailed();
                                }
                                state.WasFailureInvoked = true;
                            }
                        }
                        catch (Exception)
                        {
                            // Any exception while ending the request, such as an error status or a
                            // network error, counts as failure.
                            if (!state.WasFailureOrCompleteInvoked)
                            {
                                onTimeoutOrFailed();
                            }
                            state.WasFailureInvoked = true;
                        }
                    },
                    null);
            // The one-shot timer starts right after the request, so the timeout counts from the
            // call. It aborts only if no response has arrived and neither callback has run, and
            // then it reports failure itself.
            DispatcherTimerHelper.On(timeout, () =>
                                                  {
                                                      // Once HaveResponse is true the timer stays silent,
                                                      // even if the response callback is still reading,
                                                      // and leaves the reporting to that callback.
                                                      if (!request.HaveResponse && !state.WasFailureOrCompleteInvoked)
                                                      {
                                                          request.Abort();
                                                          state.WasFailureInvoked = true;
                                                          onTimeoutOrFailed();
                                                      }
                                                  }
                );
        }


        /// <summary>
        /// In this POST variant, postStr is written as the body as given, with no encoding applied
        /// here, so it must already be form-urlencoded.
        /// </summary>
        public void StartWithPostAndTimeout(string requestUri, TimeSpan timeout, Action<Stream> onCompleted, Action onTimeoutOrTechFail, string postStr)
        {
            NetworkStatusProvider = new NetworkStatusProvider();
            if (!NetworkStatusProvider.IsConnected)
            {
                onTimeoutOrTechFail();
                return;
            }
            RequestState state = new RequestState();
            HttpWebRequest request = HttpWebRequest = (HttpWebRequest)HttpWebRequest.Create(requestUri);
            HttpWebRequest.Method = "POST";
            HttpWebRequest.ContentType = "application/x-www-form-urlencoded";
            HttpWebRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; rv:9.0.1) Gecko/20100101 Firefox/9.0.1";
            HttpWebRequest.Accept = "utf-8";
            HttpWebRequest.CookieContainer = MyCookieContainer;

            // The body must be written and its stream closed before the response is requested, so
            // BeginGetResponse is nested inside this callback.
            HttpWebRequest.BeginGetRequestStream(
                result =>
                {
                    // A failure opening or writing the body stream, as after the timeout's abort,
                    // reports failure once, as the response's failures do.
                    try
                    {
                        Stream postStream = request.EndGetRequestStream(result);
                        var streamWriter = new StreamWriter(postStream);
                        streamWriter.Write(postStr);
                        // Closing the writer flushes the text and closes the request stream, which
                        // ends the body.
                        streamWriter.Close();
                    }
                    catch (Exception)
                    {
                        if (!state.WasFailureOrCompleteInvoked)
                        {
                            onTimeoutOrTechFail();
                        }
                        state.WasFailureInvoked = true;
                        return;
                    }


                    //发起实际请求
                    request.BeginGetResponse(
                    resultBeginGetResponse =>
                    {
                        // The same guarded reporting as in StartWithTimeout: the first path to
                        // report sets its flag, and later paths stay silent.
                        if (!request.HaveResponse)
                        {
                            if (!state.WasFailureOrCompleteInvoked)
                            {
                                onTimeoutOrTechFail();
                            }
                            state.WasFailureInvoked = true;
                            return;
                        }

                        try
                        {
                            WebResponse response = request.EndGetResponse(resultBeginGetResponse);
                            Stream stream = response.GetResponseStream();
                            if (stream.CanRead)
                            {
                                if (!state.WasFailureOrCompleteInvoked)
                                {
                                    onCompleted(stream);
                                }
                                state.WasCompletedInvoked = true;
                            }
                            else
                            {
                                if (!state.WasFailureOrCompleteInvoked)
                                {
                                    onTimeoutOrTechFail();
                                }
                                state.WasFailureInvoked = true;
                            }
                        }
                        catch (Exception)
                        {
                            if (!state.WasFailureOrCompleteInvoked)
                            {
                                onTimeoutOrTechFail();
                            }
                            state.WasFailureInvoked = true;
                        }
                    },
                null);

                },
                null
            );
            // This timeout spans both writing the body and getting the response; an abort during
            // the body write lands in the catch above.
            DispatcherTimerHelper.On(timeout, () =>
            {
                if (!request.HaveResponse && !state.WasFailureOrCompleteInvoked)
                {
                    request.Abort();
                    state.WasFailureInvoked = true;
                    onTimeoutOrTechFail();
                }
            }
                );
        }
    }

    /// <summary>
    /// Per-request flags shared between a request's callback and its timeout; a path reports only
    /// while neither flag is set.
    /// </summary>
    public class RequestState
    {
        public bool WasFailureOrCompleteInvoked
        {
            get
            {
                // True once either outcome has been reported; both flags start out false.
                return WasCompletedInvoked || WasFailureInvoked;
            }
        }

        public bool WasFailureInvoked { get; set; }

        public bool WasCompletedInvoked { get; set; }
    }
}
