/*
 * Shows a fixed-size dialog with OK and Cancel, listing the path of each Outlook contact folder
 * the dialer reports. The caller sets Folders after construction to check the paths already
 * chosen. After OK it reads Folders and Changed to see whether the selection moved.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Welralin.ADialer
{
	/// <summary>
	/// Lets the user check the Outlook contact folders to search in.
	/// </summary>
	public class FoldersForm : Form
	{
		private CheckedListBox m_list = new CheckedListBox();
		private string[] m_initial = new string[0];

		public FoldersForm(ADialer appl)
		{
			Text = ADialer.m_resMan.GetString("ResFoldersTitle");
			ClientSize = new Size(320, 240);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			m_list.CheckOnClick = true;
			m_list.SetBounds(8, 8, 304, 192);
			foreach (Outlook.MAPIFolder folder in appl.GetContactFolders())
				m_list.Items.Add(folder.FolderPath);
			Button ok = new Button();
			ok.Text = ADialer.m_resMan.GetString("ResConfigBtnOK");
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(156, 208, 75, 23);
			Button cancel = new Button();
			cancel.Text = ADialer.m_resMan.GetString("ResConfigBtnCancel");
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(237, 208, 75, 23);
			Controls.AddRange(new Control[] { m_list, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The paths of the checked folders.
		/// </summary>
		public string[] Folders
		{
			get
			{
				ArrayList paths = new ArrayList();
				foreach (object item in m_list.CheckedItems)
					paths.Add(item);
				return (string[])paths.ToArray(typeof(string));
			}
			set
			{
				// Kept so Changed can compare against it. A path here that is missing from the
				// list can never be checked, so Changed then reports true: given A and X with only
				// A listed, Folders yields one path against two.
				m_initial = value;
				for (int i = 0; i < m_list.Items.Count; i++)
					m_list.SetItemChecked(i, Array.IndexOf(value, m_list.Items[i]) >= 0);
			}
		}

		/// <summary>
		/// Whether the checked folders differ from those given.
		/// </summary>
		public bool Changed
		{
			get
			{
				string[] now = Folders;
				// Order does not matter: equal counts plus every checked path found in the given
				// ones counts as unchanged.
				if (now.Length != m_initial.Length)
					return true;
				foreach (string path in now)
					if (Array.IndexOf(m_initial, path) < 0)
						return true;
				return false;
			}
		}
	}
}
