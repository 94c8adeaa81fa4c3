/*
 * Combines a number box and a redial button into one control and re-raises their events as its
 * own. Layout comes from the position and size properties and from the two redial images. While
 * RedialState is true, a 500 ms UI timer alternates the button's released image between the two
 * images.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welralin.AUtils
{
	/// <summary>
	/// The number entry of the popup: a number box and a redial button on a background image.
	/// While RedialState is on, the redial button blinks.
	/// </summary>
	public class DialKit : UserControl
	{
		private TextBox m_numberBox = new TextBox();
		private ImageButton m_redial = new ImageButton();
		private Timer m_blinkTimer = new Timer();
		private Image m_redialReleased, m_redialPushed;
		private bool m_redialState, m_blinkOn;

		public event EventHandler NumberChanged;
		public event KeyPressEventHandler NumberKeyPressed;
		public event EventHandler RedialClicked;

		public DialKit()
		{
			BackgroundImageLayout = ImageLayout.None;
			m_numberBox.BorderStyle = BorderStyle.None;
			// Each forwarder replaces the sender with this control, so handlers receive the
			// DialKit rather than the inner box or button.
			m_numberBox.TextChanged += delegate(object s, EventArgs e) { if (NumberChanged != null) NumberChanged(this, e); };
			m_numberBox.KeyPress += delegate(object s, KeyPressEventArgs e) { if (NumberKeyPressed != null) NumberKeyPressed(this, e); };
			m_redial.Clicked += delegate(object s, EventArgs e) { if (RedialClicked != null) RedialClicked(this, e); };
			m_blinkTimer.Interval = 500;
			// Runs on the UI thread; each tick flips the flag, so one full blink cycle takes a
			// second.
			m_blinkTimer.Tick += delegate { m_blinkOn = !m_blinkOn; ShowRedialImage(); };
			Controls.Add(m_numberBox);
			Controls.Add(m_redial);
			ActiveControl = m_numberBox;
		}

		public string Number
		{
			get { return m_numberBox.Text; }
			set { m_numberBox.Text = value; }
		}

		public Point NumberBoxLocation
		{
			get { return m_numberBox.Location; }
			set { m_numberBox.Location = value; }
		}

		public Size NumberBoxSize
		{
			get { return m_numberBox.Size; }
			set { m_numberBox.Size = value; }
		}

		public Point RedialLocation
		{
			get { return m_redial.Location; }
			set { m_redial.Location = value; }
		}

		public Image RedialReleasedImage
		{
			get { return m_redialReleased; }
			// The button takes this image's size, so this setter needs a non-null image.
			set { m_redialReleased = value; m_redial.Size = value.Size; ShowRedialImage(); }
		}

		public Image RedialPushedImage
		{
			get { return m_redialPushed; }
			set { m_redialPushed = value; ShowRedialImage(); }
		}

		public bool RedialState
		{
			get { return m_redialState; }
			set
			{
				m_redialState = value;
				// Clearing the flag first means both starting and stopping begin on the released
				// image.
				m_blinkOn = false;
				m_blinkTimer.Enabled = value;
				ShowRedialImage();
			}
		}

		private void ShowRedialImage()
		{
			// During a blink-on phase the released image is replaced by the pushed one, so the
			// button looks pressed without being clicked.
			m_redial.ImageReleased = m_blinkOn ? m_redialPushed : m_redialReleased;
			m_redial.ImagePushed = m_redialPushed;
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			// Passes focus on to the number box, so typing into the control reaches the number.
			m_numberBox.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_blinkTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
