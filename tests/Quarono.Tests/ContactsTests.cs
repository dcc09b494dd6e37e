/*
 * Drives the contacts feature end to end against a fake server loaded with the DATA users and
 * books. Some tests click the ribbon button and script the WebView2 page through polling helpers,
 * and then check the recipients added to the mail. Others sign a script manager in directly to
 * follow the cache and background-load status codes and search results. One test checks that
 * record fields are decoded in the charset their code names.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Office.Tools.Ribbon;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using Quarono.UI;
using Quarono.XLib;
using Xunit;

namespace Quarono.Tests
{
	public class ContactsTests
	{
		// Book 2 is ISO-2022-JP: the server sends its non-ASCII characters as entities.
		static readonly string DATA = @"{'users':[{'user':'alice','password':'pw','books':[
			{'id':'1','name':'Personal','contacts':[
				{'NickName':'Bob','Email1Address':'bob@example.com'},
				{'path':'/Friends','NickName':'Carol','Email1Address':'carol@example.com','Email2Address':'carol@example.org'},
				{'path':'/Friends/School','NickName':'Dan','Email1Address':'dan@example.net'}]},
			{'id':'2','name':'JIS','charset':'iso2022_jp','contacts':[{'NickName':'王𠮷','Email1Address':'wang@example.com'}]}]}]}".Replace('\'', '"');

		static async Task<string> Until(Func<Task<string>> get)
		{
			// Polls every 200 ms for up to 60 seconds. The step runs after each failed try, so the
			// first call happens at once.
			for (DateTime end = DateTime.Now.AddSeconds(60); DateTime.Now < end; await Task.Delay(200))
			{
				string r = await get();
				// ExecuteScriptAsync returns its result as JSON, so a script that yields null
				// comes back as the text "null", and both forms count as not ready.
				if (r != null && r != "null") return r;
			}
			throw new TimeoutException();
		}

		/// <summary>Waits until the script gives something other than null; page scripts use its $.</summary>
		static Task<string> Page(WebView2 wv, string js)
		{
			// Until the WebView2 control has its core, a null result keeps the polling going
			// instead of running the script too early.
			return Until(() => wv.CoreWebView2 == null ? Task.FromResult<string>(null) : wv.ExecuteScriptAsync(js));
		}

		/// <summary>Clicks the Contacts button and runs job on the contacts window, then closes every window.</summary>
		static void Contacts(RibbonButton button, Func<UContact, WebView2, Task> job)
		{
			Exception error = null;
			// A WinForms timer ticks on the UI thread, so the job can find the contacts window
			// while the click is still being handled.
			var timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += async (s, e) =>
			{
				UContact f = Application.OpenForms.OfType<UContact>().FirstOrDefault();
				if (f == null) return;
				// The timer is stopped before the first await so that later ticks cannot start the
				// job a second time.
				timer.Stop();
				try { await job(f, f.Controls.OfType<WebView2>().Single()); }
				catch (Exception x) { error = x; }
				foreach (Form o in Application.OpenForms.Cast<Form>().ToArray()) o.Close();
			};
			timer.Start();
			button.PerformClick();
			// The job's exception is stored rather than thrown on the UI thread. It is rethrown
			// here with its original stack trace.
			if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
		}

		[Fact]
		public void PicksContactsIntoTheMailAfterAWrongPasswordLedToTheSettings()
		{
			using (var srv = new M2kServer(DATA))
			using (var host = new TestHost(() => TestHost.SaveAccount(srv.Host, "alice", "wrong")))
			{
				string msg = null;
				int next = 0;
				Contacts(host.Button("Button_Contacts"), async (f, wv) =>
				{
					// The login panel is hidden until the sign-in result shows, and only then is
					// the message read.
					msg = await Page(wv, "$('login').hidden ? null : $('msg').textContent");
					await wv.ExecuteScriptAsync("$('set').click()");
					await Until(() => Task.FromResult(Application.OpenForms.OfType<USetting>().Any() ? "" : null));
					next = f.m_next2setting;
				});
				// The expected text is the page's message, in JSON form.
				Assert.Equal("\"帳號或密碼錯誤\"", msg);
				Assert.Equal(1, next);

				TestHost.SaveAccount(srv.Host, "alice", "pw");
				Contacts(host.Button("Button_Contacts"), async (f, wv) =>
				{
					// No cache yet: the page waits for the book's background load.
					Assert.Equal("[\"Personal\",\"Friends\",\"School\"]",
						await Page(wv, "var d = [].map.call(document.querySelectorAll('#dirs li'), x => x.textContent); d.length ? d : null"));
					// The second directory entry is Friends, whose contact has two addresses, one
					// row each.
					await wv.ExecuteScriptAsync("$('dirs').children[1].click()");
					Assert.Equal("[\"carol@example.com\",\"carol@example.org\"]",
						await Page(wv, "var e = [].map.call($('list').rows, r => r.cells[2].textContent); e.length ? e : null"));
					await wv.ExecuteScriptAsync("$('list').querySelector('input').checked = true; $('CC').click()");
					// The page clears the checkbox once the address is added, which is what marks
					// the step as done.
					await Page(wv, "$('list').querySelector('input:checked') ? null : 1");
					// The anchored wildcard must leave Bob as the only row.
					await wv.ExecuteScriptAsync("$('q').value = '^bo*'; $('search').click()");
					await Page(wv, "$('list').rows.length == 1 && $('list').rows[0].cells[1].textContent == 'Bob' || null");
					await wv.ExecuteScriptAsync("$('list').querySelector('input').checked = true; $('CC').click()");
					await Page(wv, "$('list').querySelector('input:checked') ? null : 1");
				});
				// Only the first checked row of the two Friends rows was added. Type 2 is the CC
				// recipient type in Outlook.
				Assert.Equal(new[] { "Carol carol@example.com 2", "Bob bob@example.com 2" },
					host.Outlook.Mail.Recipients.Select(r => r.Name + " " + r.Address + " " + r.Type));
			}
		}

		static ScriptManagerWV2_Contact SignedInScriptManager(TestHost host, M2kServer srv)
		{
			var form = new UWebVw2Base { m_m2k_session = new M2KSession(host.Dir) };
			form.Init();
			// A result r of 0 is the successful sign-in the later calls depend on.
			Assert.Equal(0, form.m_m2k_session.login26(srv.Host, false, "alice", "pw").r);
			return new ScriptManagerWV2_Contact(form, null);
		}

		/// <summary>Waits for a book's background load, with a decimal comma in the thread's culture.</summary>
		static JObject BgOver(ScriptManagerWV2_Contact sm, string id)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// A German culture makes any number formatted or parsed on this thread use a decimal
			// comma during the polling.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// Up to 300 polls, 100 ms apart, about 30 seconds. aRet 1 means the load is still
				// running, and any other value ends the wait.
				for (int i = 0; i < 300; i++, Thread.Sleep(100))
				{
					JObject s = JObject.Parse(sm.nStsABRunBg(id));
					if ((int)s["aRet"] != 1) return s;
				}
			}
			finally { Thread.CurrentThread.CurrentCulture = culture; }
			throw new TimeoutException();
		}

		[Fact]
		public void LoadsABookFromItsCacheAndRefreshesItInTheBackground()
		{
			using (var srv = new M2kServer(DATA))
			using (var host = new TestHost())
			{
				var sm = SignedInScriptManager(host, srv);
				Func<int> dirs = () => (int)JObject.Parse(sm.nGetABDirS("1", 1))["aRet"];
				// Before any cache file exists, the first directory request returns 101 and starts
				// the background load.
				Assert.Equal(101, dirs());
				// A first load reports rslt 1. Once it has finished, the status stays at aRet 4
				// and the directories load straight from the cache, with aRet 0.
				Assert.Equal(1, (int)BgOver(sm, "1")["rslt"]);
				Assert.Equal(4, (int)BgOver(sm, "1")["aRet"]);
				Assert.Equal(0, dirs());
				Assert.Equal("[\"/\",\"/Friends\",\"/Friends/School\"]", (string)JObject.Parse(sm.nGetABDirS("1", 1))["data"]);
				Assert.Equal(4, (int)BgOver(sm, "1")["aRet"]);

				// Stale and unchanged: the refresh only renews it.
				string ulist = Directory.GetFiles(host.Dir + "cache", "*_1.ulist").Single();
				// Moving the cache file's time back an hour makes the next load report 2, the
				// stale case.
				File.SetLastWriteTime(ulist, DateTime.Now.AddHours(-1));
				Assert.Equal(2, dirs());
				Assert.Equal(0, (int)BgOver(sm, "1")["rslt"]);
				Assert.Equal(0, dirs());

				// Stale and changed: the refresh's files are taken by the next load.
				File.WriteAllText(ulist, "");
				File.SetLastWriteTime(ulist, DateTime.Now.AddHours(-1));
				Assert.Equal(2, dirs());
				Assert.Equal(1, (int)BgOver(sm, "1")["rslt"]);
				Assert.Equal(0, dirs());
				Assert.Contains("Carol", sm.nGetDirContactS("1"));
			}
		}

		[Theory]
		[InlineData("utf-16BE", "12")]
		[InlineData("utf-16", "13")]
		[InlineData("gb18030", "14")]
		public void DecodesARecordInTheCharsetItsCodeNames(string charset, string code)
		{
			// Fields as CSV_Parse gives them: each one's bytes and a zero.
			Func<Encoding, string, byte[]> field = (e, s) => e.GetBytes(s).Concat(new byte[] { 0 }).ToArray();
			string[] row;
			// The two nulls are skipped fields, and the last field carries the charset code in
			// UTF-8. "utf-16" means little-endian, and GetBytes writes no byte-order mark, so only
			// the code can tell the decoder how to read the first field.
			Assert.True(Charset.BytesArrayToStrings(new[] { field(Encoding.GetEncoding(charset), "王A𠮷"), null, null, field(Encoding.UTF8, code) }, out row));
			// 𠮷 is a surrogate pair, so the check covers characters outside the Basic Multilingual
			// Plane.
			Assert.Equal("王A𠮷", row[0]);
		}

		[Fact]
		public void SearchesWithAnchorsAndWildcardsAndReadsANonUtf8Book()
		{
			using (var srv = new M2kServer(DATA))
			using (var host = new TestHost())
			{
				var sm = SignedInScriptManager(host, srv);
				foreach (string id in new[] { "2", "1" })
				{
					// Each book is loaded and waited on. Book 2 goes first, so its ISO-2022-JP
					// nickname is read back before book 1 is loaded.
					sm.nGetABDirS(id, 1);
					BgOver(sm, id);
					Assert.Equal(0, (int)JObject.Parse(sm.nGetABDirS(id, 1))["aRet"]);
					if (id == "2") Assert.Equal("王𠮷", (string)JArray.Parse((string)JObject.Parse(sm.nGetDirContactS("0"))["data"])[0]["NickName"]);
				}
				Func<string, int, string> find = (q, n) =>
				{
					JObject r = JObject.Parse(sm.nContactSearch(q, n));
					// Each search is reduced to aRet:nicknames, and the "EmptyResult" marker
					// becomes an empty list.
					return r["aRet"] + ":" + ((string)r["data"] == "EmptyResult" ? "" : string.Join(",", JArray.Parse((string)r["data"]).Select(c => c["NickName"])));
				};
				// A plain query matches anywhere, without regard to case.
				Assert.Equal("0:Carol", find("CAR", 10));
				// ^ anchors the start and * stands for any run of characters.
				Assert.Equal("0:Carol", find("^car*", 10));
				Assert.Equal("0:Bob", find("^bob@example.com$", 10));
				// ? stands for one character.
				Assert.Equal("0:Dan", find("d?n", 10));
				Assert.Equal("0:Dan", find("*.net$", 10));
				// With no match, aRet is 1.
				Assert.Equal("1:", find("^ar", 10));
				// With a limit of 2, only the first two matches come back, also with aRet 1.
				Assert.Equal("1:Bob,Carol", find("example", 2));
			}
		}
	}
}
