/*
 * Lets a WebBrowser user learn the status code of a failed navigation. CreateSink first does the
 * base setup and then connects an EventSink to the ActiveX instance's DWebBrowserEvents2
 * connection point. Each NavigateError callback goes from the sink to OnNavigateError, which
 * raises the public event. DetachSink disconnects that cookie before the base detaches its own
 * sink.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Quarono
{
    public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

    public class WebBrowserNavigateErrorEventArgs : EventArgs
    {
        public WebBrowserNavigateErrorEventArgs(int nStatusCode) { StatusCode = nStatusCode; }
        public int StatusCode { get; }
    }

    /// <summary>
    /// A WebBrowser that also raises the browser's own NavigateError event, which WebBrowser does
    /// not pass on. The event arrives through a connection to the browser's DWebBrowserEvents2.
    /// </summary>
    public class WebBrowser2 : WebBrowser
    {
        private AxHost.ConnectionPointCookie cookie;

        public event WebBrowserNavigateErrorEventHandler NavigateError;

        protected override void CreateSink()
        {
            base.CreateSink();
            // The cookie is kept so that DetachSink can disconnect this connection. Until then,
            // the connection holds the sink, and the sink holds this control.
            cookie = new AxHost.ConnectionPointCookie(ActiveXInstance, new EventSink(this), typeof(DWebBrowserEvents2));
        }

        protected override void DetachSink()
        {
            // Clearing the cookie makes a repeated DetachSink do nothing. The null check also
            // covers a DetachSink that runs when no cookie was made.
            if (cookie != null) { cookie.Disconnect(); cookie = null; }
            base.DetachSink();
        }

        protected virtual void OnNavigateError(WebBrowserNavigateErrorEventArgs e)
        {
            NavigateError?.Invoke(this, e);
        }

        /// <summary>
        /// With no class interface, the sink is exposed through the interfaces it implements, which
        /// is what the connection point expects here.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        private class EventSink : DWebBrowserEvents2
        {
            private readonly WebBrowser2 parent;
            public EventSink(WebBrowser2 parent) { this.parent = parent; }
            public void NavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
            {
                // statusCode arrives boxed, and the cast throws InvalidCastException unless it
                // holds an int. cancel is never changed, so the browser continues as it would
                // without the sink.
                parent.OnNavigateError(new WebBrowserNavigateErrorEventArgs((int)statusCode));
            }
        }
    }

    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface DWebBrowserEvents2
    {
        /// <summary>
        /// The browser calls the sink through IDispatch by dispatch id, so this method is reached
        /// by the id 271 and not by its name.
        /// </summary>
        [DispId(271)]
        void NavigateError([In, MarshalAs(UnmanagedType.IDispatch)] object pDisp, [In] ref object url, [In] ref object frame, [In] ref object statusCode, [In, Out] ref bool cancel);
    }
}
