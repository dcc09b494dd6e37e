using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Xunit;

namespace Quarono.Tests
{
    public class WebView2StandInTests
    {
        public class Host
        {
            public Control Ui;
            public bool CalledOnUi;

            public string Twice(string s, int n)
            {
                CalledOnUi = !Ui.InvokeRequired;
                return s + n * 2;
            }
        }

        [Fact]
        public void PageCallsHostObjectOnUiThreadAndScriptResultComesBackAsJson()
        {
            string dir = Path.Combine(Path.GetTempPath(), "Quarono.Tests.page." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "U"));
            File.WriteAllText(Path.Combine(dir, "U", "p.htm"),
                "<script>chrome.webview.hostObjects.h.Twice('n=', 21).then(function (v) { window.r = v + '!'; });</script>");
            Host host = new Host();
            string result = null;
            Exception error = null;
            Form form = new Form();
            WebView2 wv = new WebView2 { Dock = DockStyle.Fill };
            form.Controls.Add(wv);
            host.Ui = wv;
            var timeout = new System.Windows.Forms.Timer { Interval = 60000 };
            timeout.Tick += (s, e) => form.Close();
            form.Load += async (s, e) =>
            {
                try
                {
                    CoreWebView2Environment env = await CoreWebView2Environment.CreateAsync(null, dir + ".wv2");
                    await wv.EnsureCoreWebView2Async(env);
                    wv.CoreWebView2.AddHostObjectToScript("h", host);
                    // Written as the add-in writes its folder: backslashes and a trailing one.
                    wv.CoreWebView2.SetVirtualHostNameToFolderMapping("test.local", dir + @"\", CoreWebView2HostResourceAccessKind.DenyCors);
                    wv.Source = new Uri("http://test.local/U/p.htm");
                    for (int i = 0; i < 100 && (result == null || result == "null"); i++)
                    {
                        await Task.Delay(100);
                        result = await wv.ExecuteScriptAsync("window.r");
                    }
                }
                catch (Exception x)
                {
                    error = x;
                }
                form.Close();
            };
            timeout.Start();
            Application.Run(form);
            timeout.Stop();
            Directory.Delete(dir, true);
            Assert.Null(error);
            Assert.True(host.CalledOnUi);
            Assert.Equal("\"n=42!\"", result);
        }
    }
}
