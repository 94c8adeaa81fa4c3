// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), since Outlook can't
// be had here. Not Microsoft's code: it has only the members the dialer calls. Contact folders are
// folders and contacts are text files (Key=Value lines) under the folder that the environment
// variable OUTLOOK_STUB_DIR names: its subfolders are the stores, "Personal Folders" the default
// one with its "Contacts" folder. Without that variable Outlook counts as not installed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Outlook
{
	public enum OlDefaultFolders
	{
		olFolderContacts = 10
	}

	public enum OlItemType
	{
		olMailItem = 0,
		olContactItem = 2
	}

	public enum OlInspectorClose
	{
		olSave = 0
	}

	public class Application
	{
		internal readonly string Root;

		public Application()
		{
			Root = Environment.GetEnvironmentVariable("OUTLOOK_STUB_DIR");
			if (string.IsNullOrEmpty(Root) || !Directory.Exists(Root))
				throw new COMException("Outlook is not installed", unchecked((int)0x80040154));
		}

		public NameSpace GetNamespace(string type)
		{
			return new NameSpace(this);
		}

		/// <summary>
		/// A new, unsaved item of the default folder of its kind.
		/// </summary>
		public object CreateItem(OlItemType itemType)
		{
			// Every item type except contacts throws here, whereas Outlook also creates mail and
			// other items.
			if (itemType != OlItemType.olContactItem)
				throw new COMException("only contact items are kept here");
			return new ContactItem(new NameSpace(this).GetDefaultFolder(OlDefaultFolders.olFolderContacts).Dir, null);
		}
	}

	public class NameSpace
	{
		private readonly Application m_app;

		internal NameSpace(Application app)
		{
			m_app = app;
		}

		/// <summary>
		/// folderType is ignored: the Contacts folder is always returned and is created if missing,
		/// whereas Outlook returns the folder asked for.
		/// </summary>
		public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType)
		{
			string dir = Path.Combine(Path.Combine(m_app.Root, "Personal Folders"), "Contacts");
			Directory.CreateDirectory(dir);
			return new MAPIFolder(m_app.Root, dir);
		}

		/// <summary>
		/// The stores.
		/// </summary>
		public Folders Folders
		{
			get
			{
				GetDefaultFolder(OlDefaultFolders.olFolderContacts);
				return new Folders(m_app.Root, m_app.Root);
			}
		}

		public object GetItemFromID(string entryID, object entryIDStore)
		{
			string file = Path.Combine(m_app.Root, entryID);
			if (!File.Exists(file))
				throw new COMException("The item could not be found");
			return new ContactItem(Path.GetDirectoryName(file), file);
		}
	}

	public class Folders : IEnumerable
	{
		private readonly List<MAPIFolder> m_folders = new List<MAPIFolder>();

		internal Folders(string root, string dir)
		{
			foreach (string sub in Directory.GetDirectories(dir))
				m_folders.Add(new MAPIFolder(root, sub));
		}

		public IEnumerator GetEnumerator()
		{
			return m_folders.GetEnumerator();
		}
	}

	public class MAPIFolder
	{
		private readonly string m_root;
		internal readonly string Dir;

		internal MAPIFolder(string root, string dir)
		{
			m_root = root;
			Dir = dir;
		}

		public string FolderPath
		{
			get { return "\\\\" + Dir.Substring(m_root.Length).Trim('/', '\\').Replace('/', '\\'); }
		}

		/// <summary>
		/// A store holds mail; the folders in it hold contacts.
		/// </summary>
		public OlItemType DefaultItemType
		{
			get { return Path.GetDirectoryName(Dir.TrimEnd('/')) == m_root.TrimEnd('/') ? OlItemType.olMailItem : OlItemType.olContactItem; }
		}

		public Folders Folders
		{
			get { return new Folders(m_root, Dir); }
		}

		public Items Items
		{
			get { return new Items(m_root, Dir); }
		}
	}

	public class Items : IEnumerable
	{
		private readonly List<ContactItem> m_items = new List<ContactItem>();

		internal Items(string root, string dir)
		{
			foreach (string file in Directory.GetFiles(dir, "*.contact"))
				m_items.Add(new ContactItem(dir, file));
		}

		public IEnumerator GetEnumerator()
		{
			return m_items.GetEnumerator();
		}
	}

	public class ContactItem
	{
		private readonly string m_dir;
		private string m_file;
		private readonly Dictionary<string, string> m_fields = new Dictionary<string, string>();
		private Form m_window;

		internal ContactItem(string dir, string file)
		{
			m_dir = dir;
			m_file = file;
			if (file != null)
				foreach (string line in File.ReadAllLines(file))
				{
					int eq = line.IndexOf('=');
					if (eq > 0)
						m_fields[line.Substring(0, eq)] = line.Substring(eq + 1);
				}
		}

		private string Get(string name)
		{
			string value;
			return m_fields.TryGetValue(name, out value) ? value : "";
		}

		/// <summary>
		/// The file's path under the stand-in's folder; empty until saved.
		/// </summary>
		public string EntryID
		{
			get
			{
				if (m_file == null)
					return "";
				string root = Environment.GetEnvironmentVariable("OUTLOOK_STUB_DIR").TrimEnd('/');
				return m_file.Substring(root.Length + 1);
			}
		}

		public string FullName { get { return Get("FullName"); } set { m_fields["FullName"] = value; } }
		public string CompanyName { get { return Get("CompanyName"); } set { m_fields["CompanyName"] = value; } }
		public string BusinessTelephoneNumber { get { return Get("BusinessTelephoneNumber"); } set { m_fields["BusinessTelephoneNumber"] = value; } }
		public string HomeTelephoneNumber { get { return Get("HomeTelephoneNumber"); } set { m_fields["HomeTelephoneNumber"] = value; } }
		public string MobileTelephoneNumber { get { return Get("MobileTelephoneNumber"); } set { m_fields["MobileTelephoneNumber"] = value; } }

		public void Save()
		{
			if (m_file == null)
				m_file = Path.Combine(m_dir, Guid.NewGuid().ToString("N") + ".contact");
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> field in m_fields)
				lines.Add(field.Key + "=" + (field.Value ?? "").Replace('\n', ' '));
			File.WriteAllLines(m_file, lines.ToArray());
		}

		/// <summary>
		/// Shows the contact's fields in a plain window.
		/// </summary>
		public void Display(object modal)
		{
			if (m_window != null)
			{
				m_window.Activate();
				return;
			}
			m_window = new Form();
			m_window.Text = FullName;
			m_window.ClientSize = new System.Drawing.Size(320, 120);
			Label fields = new Label();
			fields.Dock = DockStyle.Fill;
			fields.Text = "Name: " + FullName + "\nCompany: " + CompanyName + "\nBusiness: " + BusinessTelephoneNumber +
				"\nHome: " + HomeTelephoneNumber + "\nMobile: " + MobileTelephoneNumber;
			m_window.Controls.Add(fields);
			m_window.FormClosed += delegate { m_window = null; };
			if (modal is bool && (bool)modal)
				m_window.ShowDialog();
			else
				m_window.Show();
		}

		public void Close(OlInspectorClose saveMode)
		{
			if (saveMode == OlInspectorClose.olSave)
				Save();
			if (m_window != null)
				m_window.Close();
		}
	}
}
