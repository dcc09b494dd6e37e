/*
 * Checks the add-in's startup through TestHost: the ribbon's buttons and their order, the Calendar
 * button hidden by default and shown for an account saved with calOn 1, the startup entry in the
 * log file, and the version shown by the About dialog.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Quarono.Tests
{
	public class AddInTests
	{
		[Fact]
		public void StartsWithItsRibbonAndTheCalendarFollowsTheSetting()
		{
			using (var host = new TestHost())
			{
				Assert.Equal(new[] { "Button_Contacts", "Button_Calendar", "Button_Setting", "Button_About" },
					host.Outlook.ComposeButtons().Select(b => b.Name).ToArray());
				Assert.False(host.Button("Button_Calendar").Visible);
				Assert.Contains("Startup", System.IO.File.ReadAllText(Log.g_szLogFName));
			}
			using (var host = new TestHost(() => TestHost.SaveAccount("mail.example", "alice", "pw", calOn: 1)))
			{
				Assert.True(host.Button("Button_Calendar").Visible);
			}
		}

		[Fact]
		public void AboutShowsTheVersion()
		{
			using (var host = new TestHost())
			{
				string text = null;
				TestHost.ClickModal<Form_About>(host.Button("Button_About"), f =>
				{
					// Controls holds only the form's direct children, so the version text must be
					// on a top-level control of Form_About to be found.
					text = string.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text));
					return true;
				});
				Assert.Contains("Quarono " + typeof(ThisAddIn).Assembly.GetName().Version, text);
			}
		}
	}
}
