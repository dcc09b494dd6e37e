// Stand-in for the Outlook object model and the VSTO runtime types (Microsoft.Office.Interop.Outlook,
// Microsoft.Office.Core, Microsoft.Office.Tools, Microsoft.Office.Tools.Ribbon), which exist only
// inside Outlook on Windows. It holds only the members the add-in calls, over an in-memory store:
// the contacts folders with their contacts and one mail being written. The program that plays
// Outlook (stubs/Outlook) fills the store, hosts the add-in and saves the store on Changed.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlGender { olUnspecified = 0, olFemale = 1, olMale = 2 }
	public enum OlDefaultFolders { olFolderContacts = 10 }
	public enum OlItemType { olContactItem = 2 }
	public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

	public class Application
	{
		/// <summary>Raised after every change of the store, so that the host can save it.</summary>
		public static event EventHandler Changed;
		internal static void OnChanged() { Changed?.Invoke(null, EventArgs.Empty); }

		public NameSpace Session { get; } = new NameSpace();
		public Inspector Inspector { get; set; } = new Inspector();
		public Inspector ActiveInspector() { return Inspector; }
	}

	public class NameSpace
	{
		public Folder Contacts { get; set; } = new Folder { Name = "Contacts" };
		public Folder GetDefaultFolder(OlDefaultFolders folder) { return Contacts; }
	}

	public class Folder
	{
		public string Name { get; set; }
		public Folder Parent { get; set; }
		public Folders Folders { get; }
		public Items Items { get; }
		public Folder() { Folders = new Folders(this); Items = new Items(this); }
		public string FolderPath { get { return (Parent == null ? "\\\\" : Parent.FolderPath + "\\") + Name; } }
	}

	public class Folders : List<Folder>
	{
		readonly Folder m_owner;
		public Folders(Folder owner) { m_owner = owner; }
		public Folder this[string name] { get { return this.FirstOrDefault(f => f.Name == name); } }
		public Folder Add(string name)
		{
			if (this[name] != null) throw new InvalidOperationException("Folder exists: " + name);
			var f = new Folder { Name = name, Parent = m_owner };
			base.Add(f);
			Application.OnChanged();
			return f;
		}
	}

	public class Items : List<ContactItem>
	{
		readonly Folder m_owner;
		public Items(Folder owner) { m_owner = owner; }
		public object Add(OlItemType type) { return new ContactItem { Parent = m_owner }; }
	}

	/// <summary>A contact: its values kept by schema name, as PropertyAccessor reads and writes them.</summary>
	public class ContactItem
	{
		public Folder Parent { get; set; }
		public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
		public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(this); } }
		public void Save()
		{
			if (!Parent.Items.Contains(this)) Parent.Items.Add(this);
			Application.OnChanged();
		}
		public void Delete() { Parent.Items.Remove(this); Application.OnChanged(); }
	}

	public class PropertyAccessor
	{
		readonly ContactItem m_item;
		public PropertyAccessor(ContactItem item) { m_item = item; }
		void SetProperty(string name, object value) { m_item.Properties[name] = value; }
		object GetProperty(string name)
		{
			object v;
			return m_item.Properties.TryGetValue(name, out v) ? v : null;
		}
		/// <summary>Sets each name to the value at the same index; returns the errors, one per name.</summary>
		public object SetProperties(object names, object values)
		{
			var n = (object[])names;
			var v = (object[])values;
			var errors = new object[n.Length];
			for (int i = 0; i < n.Length; i++)
			{
				if (i < v.Length) SetProperty((string)n[i], v[i]);
				else errors[i] = "no value";
			}
			return errors;
		}
		public object GetProperties(object names)
		{
			return ((object[])names).Select(n => GetProperty((string)n)).ToArray();
		}
	}

	public class Inspector
	{
		public object CurrentItem { get; set; } = new MailItem();
	}

	public class MailItem
	{
		public string Subject { get; set; }
		public Recipients Recipients { get; } = new Recipients();
	}

	public class Recipients : List<Recipient>
	{
		public Recipient Add(string name)
		{
			var r = new Recipient { Name = name };
			base.Add(r);
			Application.OnChanged();
			return r;
		}
	}

	public class Recipient
	{
		int m_type = (int)OlMailRecipientType.olTo;
		public string Name { get; set; }
		public string Address { get; set; }
		public int Type { get { return m_type; } set { m_type = value; Application.OnChanged(); } }
		/// <summary>Splits a display form such as "Name" &lt;address&gt; into its name and address.</summary>
		public bool Resolve()
		{
			var m = Regex.Match(Name, "^\\s*\"?(.*?)\"?\\s*<([^<>]+@[^<>]+)>\\s*$");
			if (m.Success) { Name = m.Groups[1].Value.Trim(); Address = m.Groups[2].Value.Trim(); }
			else if (Regex.IsMatch(Name, "^[^\\s@<>\"]+@[^\\s@<>\"]+$")) Address = Name;
			Application.OnChanged();
			return Address != null;
		}
	}
}

namespace Microsoft.Office.Core
{
	public enum RibbonControlSize { RibbonControlSizeRegular = 0, RibbonControlSizeLarge = 1 }
}

namespace Microsoft.Office.Tools.Outlook
{
	using Microsoft.Office.Tools.Ribbon;

	public interface Factory
	{
		RibbonFactory GetRibbonFactory();
	}

	public class OutlookFactory : Factory
	{
		readonly RibbonFactory m_ribbonFactory = new RibbonFactory();
		public RibbonFactory GetRibbonFactory() { return m_ribbonFactory; }
	}

	/// <summary>
	/// Base of an Outlook add-in. The host calls Start and Stop, as Outlook does when it loads and
	/// unloads the add-in, and CreateRibbonObjects for the ribbons the add-in's assembly holds.
	/// </summary>
	public abstract class OutlookAddInBase
	{
		readonly IServiceProvider m_services;
		public event EventHandler Startup;
		public event EventHandler Shutdown;

		protected OutlookAddInBase(Factory factory, IServiceProvider serviceProvider, string primaryCookie, string identifier)
		{
			m_services = serviceProvider;
		}
		protected virtual void Initialize() { }
		protected virtual void FinishInitialization() { }
		protected virtual void OnStartup() { Startup?.Invoke(this, EventArgs.Empty); }
		protected virtual void OnShutdown() { Shutdown?.Invoke(this, EventArgs.Empty); }
		protected T GetHostItem<T>(Type type, string cookie) { return (T)m_services.GetService(type); }

		public void Start() { Initialize(); FinishInitialization(); }
		public void Stop() { OnShutdown(); }

		/// <summary>Creates the ribbons of the add-in's assembly; the ribbon collection then finds them.</summary>
		public virtual RibbonBase[] CreateRibbonObjects()
		{
			RibbonBase[] ribbons = GetType().Assembly.GetTypes()
				.Where(t => typeof(RibbonBase).IsAssignableFrom(t) && !t.IsAbstract)
				.Select(t => (RibbonBase)Activator.CreateInstance(t, true)).ToArray();
			RibbonCollectionBase.Loaded.Clear();
			RibbonCollectionBase.Loaded.AddRange(ribbons);
			return ribbons;
		}
	}
}

namespace Microsoft.Office.Tools.Ribbon
{
	public enum RibbonControlIdType { Custom = 0, Office = 1 }
	public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);
	public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
	public class RibbonControlEventArgs : EventArgs { public RibbonControl Control { get; set; } }
	public class RibbonUIEventArgs : EventArgs { }

	public class RibbonFactory
	{
		public RibbonTab CreateRibbonTab() { return new RibbonTab(); }
		public RibbonGroup CreateRibbonGroup() { return new RibbonGroup(); }
		public RibbonBox CreateRibbonBox() { return new RibbonBox(); }
		public RibbonSeparator CreateRibbonSeparator() { return new RibbonSeparator(); }
		public RibbonButton CreateRibbonButton() { return new RibbonButton(); }
	}

	public class RibbonControlId { public RibbonControlIdType ControlIdType { get; set; } }

	public abstract class RibbonComponent
	{
		/// <summary>Raised when a property the host shows (Label, Visible) changes.</summary>
		public event EventHandler Changed;
		string m_label;
		bool m_visible = true;
		public string Name { get; set; }
		public string Label { get { return m_label; } set { m_label = value; Changed?.Invoke(this, EventArgs.Empty); } }
		public bool Visible { get { return m_visible; } set { m_visible = value; Changed?.Invoke(this, EventArgs.Empty); } }
		public bool Enabled { get; set; } = true;
		public void SuspendLayout() { }
		public void ResumeLayout(bool performLayout) { }
		public void PerformLayout() { }
	}

	public abstract class RibbonControl : RibbonComponent { }

	public class RibbonTab : RibbonComponent
	{
		public RibbonControlId ControlId { get; } = new RibbonControlId();
		public List<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
	}

	public class RibbonGroup : RibbonComponent
	{
		public List<RibbonControl> Items { get; } = new List<RibbonControl>();
	}

	public class RibbonBox : RibbonControl
	{
		public List<RibbonControl> Items { get; } = new List<RibbonControl>();
	}

	public class RibbonSeparator : RibbonControl { }

	public class RibbonButton : RibbonControl
	{
		public event RibbonControlEventHandler Click;
		public Core.RibbonControlSize ControlSize { get; set; }
		public Image Image { get; set; }
		public bool ShowImage { get; set; }
		public bool ShowLabel { get; set; } = true;
		public void PerformClick() { Click?.Invoke(this, new RibbonControlEventArgs { Control = this }); }
	}

	/// <summary>A ribbon of the add-in; the host raises Load once it shows it.</summary>
	public class RibbonBase : Component
	{
		public event RibbonUIEventHandler Load;
		public RibbonFactory Factory { get; }
		public string Name { get; set; }
		public string RibbonType { get; set; }
		public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
		public RibbonBase(RibbonFactory factory) { Factory = factory; }
		public void PerformLoad() { Load?.Invoke(this, new RibbonUIEventArgs()); }
	}

	public class RibbonCollectionBase
	{
		protected RibbonCollectionBase(RibbonFactory factory) { }
		/// <summary>The ribbons the add-in created, which GetRibbon finds.</summary>
		public static readonly List<RibbonBase> Loaded = new List<RibbonBase>();
		public T GetRibbon<T>() where T : RibbonBase { return Loaded.OfType<T>().FirstOrDefault(); }
	}
}
