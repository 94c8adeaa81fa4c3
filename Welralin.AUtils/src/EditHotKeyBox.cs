using System;
using System.Windows.Forms;

namespace Welralin.AUtils
{
	/// <summary>
	/// A text box that takes the key combination pressed in it as its Hotkey and shows it as text.
	/// Back or Delete alone clear it.
	/// </summary>
	public class EditHotKeyBox : TextBox
	{
		private Keys m_hotkey = Keys.None;

		public EditHotKeyBox()
		{
			ShortcutsEnabled = false;
		}

		public Keys Hotkey
		{
			get { return m_hotkey; }
			set
			{
				m_hotkey = value;
				Text = value == Keys.None ? "" : Describe(value);
			}
		}

		private static string Describe(Keys keys)
		{
			string text = "";
			if ((keys & Keys.Control) != 0) text += "Ctrl + ";
			if ((keys & Keys.Shift) != 0) text += "Shift + ";
			if ((keys & Keys.Alt) != 0) text += "Alt + ";
			return text + (keys & Keys.KeyCode);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			e.Handled = e.SuppressKeyPress = true;
			if ((e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete) && e.Modifiers == Keys.None)
				Hotkey = Keys.None;
			else if (e.KeyCode != Keys.ControlKey && e.KeyCode != Keys.ShiftKey && e.KeyCode != Keys.Menu)
				Hotkey = e.KeyData;
			base.OnKeyDown(e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			e.Handled = true;
			base.OnKeyPress(e);
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Alt combinations would otherwise go to the menu and mnemonics.
			if ((keyData & Keys.Alt) != 0)
			{
				OnKeyDown(new KeyEventArgs(keyData));
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}
	}
}
