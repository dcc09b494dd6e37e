// Stands in for Microsoft's WebView2 control (Microsoft.Web.WebView2.WinForms and .Core): it hands
// each control on to a page of Debian's headless Chromium, driven over the Chrome DevTools Protocol.
// Only the members the add-in calls are here.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Web.WebView2.WinForms
{
    /// <summary>
    /// In WebView2 this class carries settings such as the browser and user data folders. Here it
    /// has no members, and CreationProperties is never read.
    /// </summary>
    public class CoreWebView2CreationProperties
    {
    }

    /// <summary>
    /// The control shows the frames Chromium renders of its page (the address until the first one)
    /// and hands the mouse and keyboard on to the page.
    /// </summary>
    public class WebView2 : Control, ISupportInitialize
    {
        Uri m_source;
        Task m_init;
        Image m_frame;

        public WebView2()
        {
            SetStyle(ControlStyles.Selectable, true);
        }

        /// <summary>
        /// AllowExternalDrop and ZoomFactor are only stored in this stub: drops are not handled and
        /// the page is never zoomed, whereas WebView2 applies both.
        /// </summary>
        public bool AllowExternalDrop { get; set; }
        public CoreWebView2CreationProperties CreationProperties { get; set; }
        /// <summary>
        /// Only the control's own BackColor is set here. The page in Chromium keeps its own
        /// background, while WebView2 uses this color behind the page.
        /// </summary>
        public Color DefaultBackgroundColor { get { return BackColor; } set { BackColor = value; } }
        public double ZoomFactor { get; set; } = 1;

        /// <summary>
        /// Null until EnsureCoreWebView2Async has completed.
        /// </summary>
        public CoreWebView2 CoreWebView2 { get; private set; }

        public Uri Source
        {
            // Gives the last address set, not the one the page has since navigated to, which
            // WebView2's Source follows.
            get { return m_source; }
            set
            {
                m_source = value;
                Invalidate();
                // Before CoreWebView2 exists, the address is only kept for Init, and nothing loads
                // until EnsureCoreWebView2Async is called. WebView2 instead starts its own
                // initialization when Source is set.
                CoreWebView2?.Navigate(value.AbsoluteUri);
            }
        }

        public void BeginInit() { }
        public void EndInit() { }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment)
        {
            // A null environment fails here in NewPage, where WebView2 would create a default
            // environment. Any later call returns the first task, whatever environment it is
            // given.
            return m_init ?? (m_init = Init(environment));
        }

        async Task Init(CoreWebView2Environment environment)
        {
            CoreWebView2 = await CoreWebView2.Create(environment, this);
            if (m_source != null)
                CoreWebView2.Navigate(m_source.AbsoluteUri);
        }

        /// <summary>
        /// Runs the script in the page; the result comes back as JSON, "null" for undefined or a throw.
        /// </summary>
        public Task<string> ExecuteScriptAsync(string script)
        {
            if (CoreWebView2 == null)
                throw new InvalidOperationException("CoreWebView2 is not ready yet.");
            return CoreWebView2.ExecuteScript(script);
        }

        /// <summary>
        /// Takes a frame of the page, on the UI thread.
        /// </summary>
        internal void SetFrame(Image frame)
        {
            m_frame?.Dispose();
            m_frame = frame;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_frame != null)
                e.Graphics.DrawImageUnscaled(m_frame, 0, 0);
            else
                TextRenderer.DrawText(e.Graphics, m_source?.ToString() ?? "", Font, ClientRectangle, ForeColor,
                    TextFormatFlags.Left | TextFormatFlags.Top);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            CoreWebView2?.SetViewport(ClientSize);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            CoreWebView2?.Mouse("mousePressed", e, ModifierKeys);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            CoreWebView2?.Mouse("mouseReleased", e, ModifierKeys);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            CoreWebView2?.Mouse("mouseMoved", e, ModifierKeys);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            CoreWebView2?.Mouse("mouseWheel", e, ModifierKeys);
        }

        /// <summary>
        /// Tab, Enter and the arrows go to the page, not to the form.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            return CoreWebView2.KeyName(keyData & Keys.KeyCode) != null || base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (CoreWebView2?.Key(e.KeyCode, e.Modifiers) == true)
                e.Handled = true;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!char.IsControl(e.KeyChar) && (ModifierKeys & (Keys.Control | Keys.Alt)) == 0)
            {
                CoreWebView2?.Post("Input.insertText", new { text = e.KeyChar.ToString() });
                e.Handled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CoreWebView2?.Close();
                m_frame?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Deny, Allow, DenyCors }

    /// <summary>
    /// One headless Chromium with its user data folder; it is killed when the program exits.
    /// </summary>
    public class CoreWebView2Environment
    {
        static readonly List<Process> s_browsers = new List<Process>();
        int m_port;

        /// <summary>
        /// Chromium is Debian's (/usr/bin/chromium), so browserExecutableFolder is not used.
        /// WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS is appended to Chromium's arguments, as WebView2 does.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateAsync(string browserExecutableFolder = null, string userDataFolder = null)
        {
            return Task.Run(() =>
            {
                string dir = (userDataFolder ?? Path.Combine(Path.GetTempPath(), "WebView2")).Replace('\\', '/');
                Directory.CreateDirectory(dir);
                string portFile = Path.Combine(dir, "DevToolsActivePort");
                File.Delete(portFile);
                string extra = Environment.GetEnvironmentVariable("WEBVIEW2_ADDITIONAL_BROWSER_ARGUMENTS") ?? "";
                Match fixedPort = Regex.Match(extra, @"--remote-debugging-port=([1-9][0-9]*)");
                string args = "--headless --no-sandbox --disable-gpu --disable-quic --no-first-run --disable-background-networking"
                    + " --disable-component-update --disable-sync --remote-debugging-port=0 \"--user-data-dir=" + dir + "\" "
                    + extra + " about:blank";
                // Chromium ends with the program, however the program ends: a shell started beside it
                // kills it once the program's end of its input is closed.
                Process p = Process.Start(new ProcessStartInfo("/bin/sh",
                    "-c \"exec 3<&0 >/dev/null 2>&1; (read x <&3; kill $$) & exec /usr/bin/chromium \\\"$@\\\"\" sh " + args)
                    { UseShellExecute = false, RedirectStandardInput = true });
                lock (s_browsers)
                    s_browsers.Add(p);
                // A port given in the extra arguments is used as it is; for port 0 Chromium writes the
                // port it chose (first line) to DevToolsActivePort.
                for (int i = 0; i < 300 && !p.HasExited; i++)
                {
                    Thread.Sleep(100);
                    string[] lines = File.Exists(portFile) ? File.ReadAllLines(portFile) : new string[0];
                    int port = fixedPort.Success ? int.Parse(fixedPort.Groups[1].Value) : lines.Length >= 2 ? int.Parse(lines[0]) : 0;
                    if (port != 0 && Listens(port))
                        return new CoreWebView2Environment { m_port = port };
                }
                try { p.Kill(); } catch (Exception) { }
                throw new InvalidOperationException("Chromium did not start DevTools in " + dir);
            });
        }

        static bool Listens(int port)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens a new page target and gives its DevTools WebSocket address.
        /// </summary>
        internal async Task<Uri> NewPage()
        {
            using (WebClient wc = new WebClient { Proxy = null })
            {
                string json = await wc.UploadStringTaskAsync("http://127.0.0.1:" + m_port + "/json/new?about:blank", "PUT", "");
                return new Uri((string)JObject.Parse(json)["webSocketDebuggerUrl"]);
            }
        }
    }

    /// <summary>
    /// One Chromium page, spoken to over its own DevTools WebSocket.
    /// </summary>
    public class CoreWebView2
    {
        const string BINDING = "__webview2host";
        // Defines chrome.webview.hostObjects.NAME: each method call goes to the binding and returns a
        // promise that chrome.webview.__calls[id] settles.
        const string HOST_SCRIPT = @"(function (name) {
  var w = window, v = w.chrome = w.chrome || {};
  v = v.webview = v.webview || {};
  var calls = v.__calls = v.__calls || { n: 0 };
  (v.hostObjects = v.hostObjects || {})[name] = new Proxy({}, { get: function (t, m) {
    return m === 'then' ? undefined : function () {
      var a = Array.prototype.slice.call(arguments);
      return new Promise(function (res, rej) {
        var id = ++calls.n;
        calls[id] = function (ok, r) { delete calls[id]; (ok ? res : rej)(r); };
        w." + BINDING + @"(JSON.stringify({ id: id, o: name, m: m, a: a }));
      });
    };
  } });
})";
        static readonly JsonSerializerSettings s_json = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        readonly ClientWebSocket m_ws = new ClientWebSocket();
        readonly ConcurrentDictionary<int, TaskCompletionSource<JObject>> m_calls = new ConcurrentDictionary<int, TaskCompletionSource<JObject>>();
        readonly ConcurrentDictionary<string, object> m_hosts = new ConcurrentDictionary<string, object>();
        readonly ConcurrentDictionary<string, string> m_folders = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        readonly WinForms.WebView2 m_control;
        Task m_sending = Task.CompletedTask;
        int m_lastId;
        volatile bool m_closed;

        public CoreWebView2CookieManager CookieManager { get; }

        CoreWebView2(WinForms.WebView2 control)
        {
            m_control = control;
            CookieManager = new CoreWebView2CookieManager(this);
        }

        internal static async Task<CoreWebView2> Create(CoreWebView2Environment environment, WinForms.WebView2 control)
        {
            CoreWebView2 core = new CoreWebView2(control);
            await core.m_ws.ConnectAsync(await environment.NewPage(), CancellationToken.None);
            _ = Task.Run(core.Receive);
            // New documents get their scripts and bindings only with these enabled.
            await core.Send("Page.enable");
            await core.Send("Runtime.enable");
            await core.Send("Runtime.addBinding", new { name = BINDING });
            // The page is as big as the control, has the focus, and sends a frame whenever it changes.
            core.SetViewport(control.ClientSize);
            core.Post("Emulation.setFocusEmulationEnabled", new { enabled = true });
            core.Post("Page.startScreencast", new { format = "png" });
            return core;
        }

        internal void SetViewport(Size size)
        {
            Post("Emulation.setDeviceMetricsOverride", new { width = Math.Max(size.Width, 1), height = Math.Max(size.Height, 1), deviceScaleFactor = 1, mobile = false });
        }

        static int Modifiers(Keys keys)
        {
            return ((keys & Keys.Alt) != 0 ? 1 : 0) | ((keys & Keys.Control) != 0 ? 2 : 0) | ((keys & Keys.Shift) != 0 ? 8 : 0);
        }

        internal void Mouse(string type, MouseEventArgs e, Keys modifiers)
        {
            bool pressOrRelease = type == "mousePressed" || type == "mouseReleased";
            string button = !pressOrRelease ? "none" : e.Button == MouseButtons.Left ? "left" : e.Button == MouseButtons.Right ? "right" : e.Button == MouseButtons.Middle ? "middle" : "none";
            Post("Input.dispatchMouseEvent", new
            {
                type, x = e.X, y = e.Y, button, clickCount = pressOrRelease ? Math.Max(e.Clicks, 1) : 0,
                deltaX = 0, deltaY = type == "mouseWheel" ? -e.Delta : 0, modifiers = Modifiers(modifiers)
            });
        }

        /// <summary>
        /// The DOM key name of the keys that go to the page as key events; null for the others.
        /// </summary>
        internal static string KeyName(Keys key)
        {
            // Only these keys reach the page as key events. OnKeyPress also drops characters typed
            // with Ctrl or Alt, so shortcuts such as Ctrl+C or Home never reach the page, unlike
            // WebView2, which passes every key on.
            switch (key)
            {
                case Keys.Enter: return "Enter";
                case Keys.Back: return "Backspace";
                case Keys.Delete: return "Delete";
                case Keys.Tab: return "Tab";
                case Keys.Left: return "ArrowLeft";
                case Keys.Right: return "ArrowRight";
                case Keys.Up: return "ArrowUp";
                case Keys.Down: return "ArrowDown";
                default: return null;
            }
        }

        /// <summary>
        /// Presses and releases the key in the page; Enter also types its "\r".
        /// </summary>
        internal bool Key(Keys key, Keys modifiers)
        {
            string name = KeyName(key);
            if (name == null)
                return false;
            Post("Input.dispatchKeyEvent", new
            {
                type = key == Keys.Enter ? "keyDown" : "rawKeyDown", key = name, code = name, windowsVirtualKeyCode = (int)key,
                text = key == Keys.Enter ? "\r" : "", modifiers = Modifiers(modifiers)
            });
            Post("Input.dispatchKeyEvent", new { type = "keyUp", key = name, code = name, windowsVirtualKeyCode = (int)key, modifiers = Modifiers(modifiers) });
            return true;
        }

        /// <summary>
        /// Page script calls obj's public methods as chrome.webview.hostObjects.name.Method(args...);
        /// they run on the control's UI thread.
        /// </summary>
        public void AddHostObjectToScript(string name, object rawObject)
        {
            m_hosts[name] = rawObject;
            Post("Page.addScriptToEvaluateOnNewDocument", new { source = HOST_SCRIPT + "(" + JsonConvert.SerializeObject(name) + ");" });
        }

        /// <summary>
        /// http://hostName/... is answered with the files of folderPath.
        /// </summary>
        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
        {
            m_folders[hostName] = folderPath.Replace('\\', '/');
            Post("Fetch.enable", new { patterns = m_folders.Keys.Select(h => new { urlPattern = "http://" + h + "/*" }).ToArray() });
        }

        public void Stop()
        {
            Post("Page.stopLoading");
        }

        internal void Navigate(string url)
        {
            Post("Page.navigate", new { url });
        }

        internal void Close()
        {
            Post("Page.close");
            m_closed = true;
        }

        internal async Task<string> ExecuteScript(string script)
        {
            JObject r;
            try
            {
                r = await Send("Runtime.evaluate", new { expression = script, returnByValue = true });
            }
            catch (InvalidOperationException x) when (!(x is ObjectDisposedException))
            {
                return "null";   // a value Chromium cannot return, or a page navigating away meanwhile
            }
            JToken value = r["result"]["value"];
            return r["exceptionDetails"] != null || value == null ? "null" : value.ToString(Formatting.None);
        }

        internal Task<JObject> Send(string method, object parameters = null)
        {
            if (m_closed)
                return Task.FromException<JObject>(new ObjectDisposedException("CoreWebView2", "The page is closed."));
            int id = Interlocked.Increment(ref m_lastId);
            TaskCompletionSource<JObject> call = new TaskCompletionSource<JObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            m_calls[id] = call;
            ArraySegment<byte> data = new ArraySegment<byte>(Encoding.UTF8.GetBytes(
                JsonConvert.SerializeObject(new { id, method, @params = parameters ?? new object() })));
            // One send at a time, in the order of the calls.
            lock (m_calls)
                m_sending = m_sending.ContinueWith(async t =>
                {
                    try { await m_ws.SendAsync(data, WebSocketMessageType.Text, true, CancellationToken.None); }
                    catch (Exception x) { if (m_calls.TryRemove(id, out var c)) c.TrySetException(x); }
                }, TaskScheduler.Default).Unwrap();
            return call.Task;
        }

        internal void Post(string method, object parameters = null)
        {
            Send(method, parameters).ContinueWith(t =>
            {
                if (!(t.Exception.InnerException is ObjectDisposedException))
                    Console.Error.WriteLine("WebView2: " + method + ": " + t.Exception.InnerException.Message);
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        async Task Receive()
        {
            byte[] buf = new byte[65536];
            MemoryStream msg = new MemoryStream();
            try
            {
                while (true)
                {
                    WebSocketReceiveResult r = await m_ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close)
                        break;
                    msg.Write(buf, 0, r.Count);
                    if (!r.EndOfMessage)
                        continue;
                    JObject m = JsonConvert.DeserializeObject<JObject>(Encoding.UTF8.GetString(msg.ToArray()), s_json);
                    msg.SetLength(0);
                    Dispatch(m);
                }
            }
            catch (Exception)
            {
            }
            m_closed = true;
            m_ws.Dispose();
            foreach (int id in m_calls.Keys)
                if (m_calls.TryRemove(id, out TaskCompletionSource<JObject> call))
                    call.TrySetException(new ObjectDisposedException("CoreWebView2", "The page is closed."));
        }

        void Dispatch(JObject m)
        {
            if (m["id"] != null)
            {
                if (!m_calls.TryRemove((int)m["id"], out TaskCompletionSource<JObject> call))
                    return;
                if (m["error"] != null)
                    call.TrySetException(new InvalidOperationException((string)m["error"]["message"]));
                else
                    call.TrySetResult((JObject)m["result"]);
                return;
            }
            try
            {
                JObject p = (JObject)m["params"];
                switch ((string)m["method"])
                {
                    case "Runtime.bindingCalled": OnHostCall(p); break;
                    case "Fetch.requestPaused": OnRequest(p); break;
                    case "Page.screencastFrame": OnFrame(p); break;
                }
            }
            catch (Exception x)
            {
                Console.Error.WriteLine("WebView2: " + m["method"] + ": " + x.Message);
            }
        }

        /// <summary>
        /// Runs a host object's method on the UI thread and settles the page's promise with its result.
        /// </summary>
        void OnHostCall(JObject p)
        {
            if ((string)p["name"] != BINDING)
                return;
            JObject call = JsonConvert.DeserializeObject<JObject>((string)p["payload"], s_json);
            m_control.BeginInvoke((MethodInvoker)delegate
            {
                string settle;
                try
                {
                    object target = m_hosts[(string)call["o"]];
                    JArray args = (JArray)call["a"];
                    var method = target.GetType().GetMethods().FirstOrDefault(x => x.Name == (string)call["m"] && x.GetParameters().Length == args.Count);
                    if (method == null)
                        throw new MissingMethodException(target.GetType().Name, (string)call["m"]);
                    object ret = method.Invoke(target, method.GetParameters().Select((q, i) => args[i].ToObject(q.ParameterType)).ToArray());
                    settle = "true," + (method.ReturnType == typeof(void) ? "undefined" : JsonConvert.SerializeObject(ret));
                }
                catch (Exception x)
                {
                    settle = "false,new Error(" + JsonConvert.SerializeObject((x.InnerException ?? x).Message) + ")";
                }
                Post("Runtime.evaluate", new { expression = "chrome.webview.__calls[" + call["id"] + "](" + settle + ")", contextId = p["executionContextId"] });
            });
        }

        void OnFrame(JObject p)
        {
            Post("Page.screencastFrameAck", new { sessionId = (int)p["sessionId"] });
            Image frame = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)p["data"])));
            if (m_control.IsHandleCreated && !m_control.IsDisposed)
                m_control.BeginInvoke((MethodInvoker)delegate { m_control.SetFrame(frame); });
        }

        void OnRequest(JObject p)
        {
            Uri url = new Uri((string)p["request"]["url"]);
            string file = null;
            if (m_folders.TryGetValue(url.Host, out string folder))
            {
                file = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/')));
                if (!file.StartsWith(Path.GetFullPath(folder).TrimEnd('/') + "/") || !File.Exists(file))
                    file = null;
            }
            Post("Fetch.fulfillRequest", new
            {
                requestId = (string)p["requestId"],
                responseCode = file != null ? 200 : 404,
                responseHeaders = new[] { new { name = "Content-Type", value = file != null ? ContentType(file) : "text/plain" } },
                body = Convert.ToBase64String(file != null ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("Not found"))
            });
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".htm": case ".html": return "text/html";
                case ".js": return "text/javascript";
                case ".css": return "text/css";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".jpg": return "image/jpeg";
                case ".ico": return "image/x-icon";
                case ".json": return "application/json";
                case ".svg": return "image/svg+xml";
                default: return "application/octet-stream";
            }
        }
    }

    public class CoreWebView2Cookie
    {
        public string Name { get; internal set; }
        public string Value { get; internal set; }
        public string Domain { get; internal set; }
        public string Path { get; internal set; }
    }

    public class CoreWebView2CookieManager
    {
        readonly CoreWebView2 m_core;

        internal CoreWebView2CookieManager(CoreWebView2 core)
        {
            m_core = core;
        }

        public CoreWebView2Cookie CreateCookie(string name, string value, string Domain, string Path)
        {
            return new CoreWebView2Cookie { Name = name, Value = value, Domain = Domain, Path = Path };
        }

        /// <summary>
        /// A cookie has no port, so a port written after the host in Domain is left out.
        /// </summary>
        public void AddOrUpdateCookie(CoreWebView2Cookie cookie)
        {
            m_core.Post("Network.setCookie", new { name = cookie.Name, value = cookie.Value, domain = cookie.Domain.Split(':')[0], path = cookie.Path });
        }
    }
}
