// Stand-in for Outlook, the program that loads the add-in. It does Outlook's part and no more:
// it creates the Application over a store kept in a JSON file (the contacts folders with their
// contacts and one mail being written), loads Quarono's ThisAddIn and runs its startup, and shows
// the window where the mail is written: the add-in's ribbon buttons (a click raises the button's
// Click), the mail's recipients by type, and the contacts folders. The store file is read at start
// and written after every change.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Tools.Outlook;
using Microsoft.Office.Tools.Ribbon;
using Newtonsoft.Json.Linq;

namespace OutlookStandIn
{
	public class OutlookHost : IServiceProvider
	{
		public Microsoft.Office.Interop.Outlook.Application Application { get; } = new Microsoft.Office.Interop.Outlook.Application();
		public OutlookAddInBase AddIn { get; private set; }
		public RibbonBase[] Ribbons { get; private set; }
		readonly string m_storePath;

		public object GetService(Type type) { return type == typeof(Microsoft.Office.Interop.Outlook.Application) ? Application : null; }

		public OutlookHost(string storePath)
		{
			m_storePath = storePath;
			if (File.Exists(storePath)) Read(JObject.Parse(File.ReadAllText(storePath)));
			Microsoft.Office.Interop.Outlook.Application.Changed += Save;
		}

		/// <summary>Unloads the add-in, as Outlook does when it closes; the store is no longer written.</summary>
		public void Stop()
		{
			AddIn.Stop();
			Microsoft.Office.Interop.Outlook.Application.Changed -= Save;
		}

		/// <summary>Loads the add-in from the given dll, runs its startup, and loads its ribbons.</summary>
		public void LoadAddIn(string dll)
		{
			Type t = Assembly.LoadFrom(dll).GetTypes().First(x => typeof(OutlookAddInBase).IsAssignableFrom(x));
			AddIn = (OutlookAddInBase)Activator.CreateInstance(t, new OutlookFactory(), this);
			AddIn.Start();
			Ribbons = AddIn.CreateRibbonObjects();
			foreach (var r in Ribbons) r.PerformLoad();
		}

		/// <summary>The buttons of the ribbons for the window where a mail is written.</summary>
		public IEnumerable<RibbonButton> ComposeButtons()
		{
			return Ribbons.Where(r => r.RibbonType == "Microsoft.Outlook.Mail.Compose")
				.SelectMany(r => r.Tabs).SelectMany(t => t.Groups).SelectMany(g => g.Items)
				.SelectMany(i => i is RibbonBox ? ((RibbonBox)i).Items : new List<RibbonControl> { i })
				.OfType<RibbonButton>();
		}

		public MailItem Mail { get { return (MailItem)Application.ActiveInspector().CurrentItem; } }

		void Read(JObject j)
		{
			Mail.Subject = (string)j["mail"]?["subject"];
			foreach (var r in j["mail"]?["recipients"] ?? new JArray())
				Mail.Recipients.Add(new Recipient { Name = (string)r["name"], Address = (string)r["address"], Type = (int)r["type"] });
			if (j["contacts"] != null) ReadFolder(Application.Session.Contacts, (JObject)j["contacts"]);
		}

		static void ReadFolder(Folder f, JObject j)
		{
			f.Name = (string)j["name"] ?? f.Name;
			foreach (JObject c in j["items"] ?? new JArray())
			{
				var item = new ContactItem { Parent = f };
				foreach (var p in c) item.Properties[p.Key] = p.Value.ToObject<object>();
				f.Items.Add(item);
			}
			foreach (JObject sub in j["folders"] ?? new JArray())
			{
				var s = new Folder { Parent = f };
				f.Folders.Add(s);
				ReadFolder(s, sub);
			}
		}

		static JObject WriteFolder(Folder f)
		{
			return new JObject(new JProperty("name", f.Name),
				new JProperty("items", new JArray(f.Items.Select(c => JObject.FromObject(c.Properties)))),
				new JProperty("folders", new JArray(f.Folders.Select(WriteFolder))));
		}

		void Save(object sender, EventArgs e)
		{
			var j = new JObject(
				new JProperty("mail", new JObject(new JProperty("subject", Mail.Subject),
					new JProperty("recipients", new JArray(Mail.Recipients.Select(r => new JObject(
						new JProperty("name", r.Name), new JProperty("address", r.Address), new JProperty("type", r.Type))))))),
				new JProperty("contacts", WriteFolder(Application.Session.Contacts)));
			File.WriteAllText(m_storePath, j.ToString());
		}
	}

	/// <summary>The window where a mail is written, with the add-in's ribbon above it.</summary>
	public class ComposeWindow : Form
	{
		readonly OutlookHost m_host;
		readonly FlowLayoutPanel m_ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40 };
		readonly TextBox m_mail = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };
		readonly TreeView m_contacts = new TreeView { Dock = DockStyle.Right, Width = 300 };

		public ComposeWindow(OutlookHost host)
		{
			m_host = host;
			Text = "Outlook - Untitled - Message";
			ClientSize = new Size(900, 500);
			Controls.Add(m_mail);
			Controls.Add(m_contacts);
			Controls.Add(m_ribbon);
			foreach (var b in host.ComposeButtons())
			{
				var button = new Button { Text = b.Label, AutoSize = true, Visible = b.Visible, Name = b.Name };
				button.Click += (s, e) => b.PerformClick();
				b.Changed += (s, e) => { button.Text = b.Label; button.Visible = b.Visible; };
				m_ribbon.Controls.Add(button);
			}
			Microsoft.Office.Interop.Outlook.Application.Changed += (s, e) => BeginInvoke((MethodInvoker)ShowStore);
			Load += (s, e) => ShowStore();
		}

		void ShowStore()
		{
			var types = new Dictionary<int, string> { { (int)OlMailRecipientType.olTo, "To" }, { (int)OlMailRecipientType.olCC, "CC" }, { (int)OlMailRecipientType.olBCC, "BCC" } };
			m_mail.Text = "Subject: " + m_host.Mail.Subject + Environment.NewLine + string.Join(Environment.NewLine,
				m_host.Mail.Recipients.Select(r => (types.ContainsKey(r.Type) ? types[r.Type] : r.Type.ToString()) + ": " + r.Name + " <" + r.Address + ">"));
			m_contacts.Nodes.Clear();
			m_contacts.Nodes.Add(FolderNode(m_host.Application.Session.Contacts));
			m_contacts.ExpandAll();
		}

		static TreeNode FolderNode(Folder f)
		{
			var n = new TreeNode(f.Name);
			foreach (var sub in f.Folders) n.Nodes.Add(FolderNode(sub));
			foreach (var c in f.Items)
				n.Nodes.Add(string.Join(" ", c.Properties.Values.Where(v => v is string && ((string)v).Length > 0).Take(3)));
			return n;
		}
	}

	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			var host = new OutlookHost(args.Length > 0 ? args[0] : "outlook-store.json");
			host.LoadAddIn(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Quarono.dll"));
			System.Windows.Forms.Application.Run(new ComposeWindow(host));
			host.Stop();
		}
	}
}
