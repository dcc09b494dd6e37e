/*
 * Tests the settings window, the log viewer it opens and the calendar window through their ribbon
 * buttons. Pages are scripted by polling WebView2, and message boxes are closed by a timer.
 * Settings are saved from the page and read back from storage and from a fresh window. The
 * calendar test checks the user's entries, and that a wrong password leads to the settings instead
 * of the calendar.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Web.WebView2.WinForms;
using Quarono.UI;
using Xunit;

namespace Quarono.Tests
{
	public class SettingsTests
	{
		/// <summary>Waits until the script in the page gives something other than null; page scripts use its $.</summary>
		static async Task<string> Page(WebView2 wv, string js)
		{
			// Polls every 200 ms for up to 40 seconds. The timeout names the script that never
			// gave a result.
			for (DateTime end = DateTime.Now.AddSeconds(40); DateTime.Now < end; await Task.Delay(200))
			{
				string r = wv.CoreWebView2 == null ? "null" : await wv.ExecuteScriptAsync(js);
				if (r != "null") return r;
			}
			throw new TimeoutException(js);
		}

		/// <summary>Clicks the button and runs job on the window of type T once it shows; then every window is closed.</summary>
		static void Open<T>(RibbonButton button, Func<T, WebView2, Task> job) where T : Form
		{
			Task run = null;
			// The job starts only on the first callback, since later calls find run already set.
			// Each call then reports whether the job has finished.
			TestHost.ClickModal<T>(button, f => (run = run ?? job(f, f.Controls.OfType<WebView2>().Single())).IsCompleted);
			// A faulted task wraps its error in an AggregateException, so the inner exception is
			// rethrown with its stack trace.
			if (run != null && run.IsFaulted) ExceptionDispatchInfo.Capture(run.Exception.InnerException).Throw();
		}

		/// <summary>Closes each message box as it opens (under Mono it is a form of its own) and counts them.</summary>
		class MessageBoxes : IDisposable
		{
			public int Count;
			readonly Timer m_timer = new Timer { Interval = 200 };

			public MessageBoxes()
			{
				m_timer.Tick += (s, e) =>
				{
					// A form counts as a message box when its type is nested in MessageBox.
					foreach (Form m in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToArray())
					{
						Count++;
						m.Close();
					}
				};
				m_timer.Start();
			}

			public void Dispose() { m_timer.Dispose(); }
		}

		/// <summary>
		/// Joins the page's fields into one comma-separated string, with checkboxes as true or
		/// false.
		/// </summary>
		const string FIELDS = "[$('srv').value, $('ssl').checked, $('usr').value, $('pwd').value, $('cal').checked, $('dbg').checked].join()";

		[Fact]
		public void SettingsAreReadSavedAndReadBack()
		{
			using (var host = new TestHost(() => TestHost.SaveAccount("old.example", "alice", "pw1")))
			{
				string read = null;
				Open<USetting>(host.Button("Button_Setting"), async (f, wv) =>
				{
					// An empty server field means the page has not loaded the saved settings yet.
					read = await Page(wv, "$('srv').value ? " + FIELDS + " : null");
					await wv.ExecuteScriptAsync("$('srv').value = 'new.example'; $('usr').value = 'bob'; $('pwd').value = 'pw2'; $('cal').checked = true; $('save').click()");
					await Page(wv, "$('msg').textContent == '已儲存' || null");
				});
				Assert.Equal("\"old.example,false,alice,pw1,false,false\"", read);
				Account a = Storage.GetAccountInfo();
				// Name and password are stored encrypted, and the checks compare their decrypted
				// values.
				Assert.Equal(new[] { "new.example", "bob", "pw2" }, new[] { a.GetLoginHost(), Crypt.Decrypt(a.GetName()), Crypt.Decrypt(a.GetData()) });
				Assert.Equal(1, a.GetCalOn());
				// Saving with the calendar switched on shows the Calendar button.
				Assert.True(host.Button("Button_Calendar").Visible);

				// Read back, then the page's Close closes the window.
				Open<USetting>(host.Button("Button_Setting"), async (f, wv) =>
				{
					read = await Page(wv, "$('srv').value ? " + FIELDS + " : null");
					await wv.ExecuteScriptAsync("$('close').click()");
					// Closing the window ends Open before this delay does, so the exception is
					// raised only if the page fails to close it.
					await Task.Delay(20000);
					throw new Exception("the page did not close the window");
				});
				Assert.Equal("\"new.example,false,bob,pw2,true,false\"", read);
			}
		}

		[Fact]
		public void TheLogIsViewedAndCleared()
		{
			using (var host = new TestHost())
			using (new MessageBoxes())
			{
				string shown = null, after = null;
				Open<USetting>(host.Button("Button_Setting"), async (f, wv) =>
				{
					// click() returns undefined, and || 1 makes the script give a value once the
					// button has been clicked.
					await Page(wv, "$('log').click() || 1");
					UViewTextFile v;
					while ((v = Application.OpenForms.OfType<UViewTextFile>().FirstOrDefault()) == null) await Task.Delay(100);
					TextBox text = v.Controls.OfType<TextBox>().Single();
					shown = text.Text;
					((Button)v.Controls.Find("uBn1", true)[0]).PerformClick();
					after = text.Text;
					// The viewer is closed first: under Mono a dialog closed under another one stays open.
					v.Close();
					while (Application.OpenForms.OfType<UViewTextFile>().Any()) await Task.Delay(100);
				});
				Assert.Contains("Startup", shown);
				Assert.Equal("", after);
				// Clearing empties the log file itself, not only the viewer's text box.
				Assert.DoesNotContain("Startup", File.ReadAllText(Log.g_szLogFName));
			}
		}

		[Fact]
		public void TheCalendarShowsTheUsersEntriesAndAWrongPasswordLeadsToTheSettings()
		{
			using (var srv = new M2kServer(@"{""users"":[
				{""user"":""alice"",""password"":""pw"",""calendar"":[{""date"":""2026-12-15"",""time"":""10:00"",""title"":""Team meeting""}]}]}"))
			using (var host = new TestHost(() => TestHost.SaveAccount(srv.Host, "alice", "pw", calOn: 1)))
			using (var boxes = new MessageBoxes())
			{
				string page = null;
				Open<UCalendar>(host.Button("Button_Calendar"), async (f, wv) => page =
					await Page(wv, "location.pathname == '/cgi-bin/cal/cal_main' && document.readyState == 'complete' ? document.body.innerText : null"));
				Assert.Contains(@"Calendar of alice\nDate\tTime\tTitle\n2026-12-15\t10:00\tTeam meeting", page);

				TestHost.SaveAccount(srv.Host, "alice", "wrong", calOn: 1);
				bool calendarOpen = true;
				// With the wrong password, clicking Calendar opens the settings window. At that
				// moment no calendar window may be open.
				Assert.NotNull(TestHost.ClickModal<USetting>(host.Button("Button_Calendar"), f =>
				{
					calendarOpen = Application.OpenForms.OfType<UCalendar>().Any();
					return true;
				}));
				Assert.False(calendarOpen);
				// The wrong password shows exactly one message box.
				Assert.Equal(1, boxes.Count);
			}
		}
	}
}
