/*
 * Draws a custom-painted push button. OnPaint uses the pushed image while the button is held down
 * and a pushed image exists, and the released image otherwise. It draws that image at its own size
 * at the top-left with TransparencyColor keyed out, then centres the caption over the whole client
 * area. A left mouse-down sets m_pushed, and a mouse-up or a change of Enabled clears it. A
 * release inside the client area after a push goes through PerformClick, which raises Clicked only
 * while the button is enabled.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Welralin.AUtils
{
	/// <summary>
	/// A button painted from two images, released and pushed, with its caption drawn on top.
	/// TransparencyColor is left out of the images.
	/// </summary>
	public class ImageButton : Control
	{
		private Image m_imgReleased, m_imgPushed;
		private Color m_transparency = Color.Magenta;
		private Color m_textColor = SystemColors.ControlText;
		private Color m_disabledTextColor = SystemColors.GrayText;
		private string m_caption = "";
		private bool m_pushed;

		public event EventHandler Clicked;

		public ImageButton()
		{
			// SupportsTransparentBackColor has to be on before the next line, because WinForms
			// throws when a control without that style gets a transparent BackColor.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
		}

		public Image ImageReleased { get { return m_imgReleased; } set { m_imgReleased = value; Invalidate(); } }
		public Image ImagePushed { get { return m_imgPushed; } set { m_imgPushed = value; Invalidate(); } }
		public Color TransparencyColor { get { return m_transparency; } set { m_transparency = value; Invalidate(); } }
		public Color TextColor { get { return m_textColor; } set { m_textColor = value; Invalidate(); } }
		public Color DisabledTextColor { get { return m_disabledTextColor; } set { m_disabledTextColor = value; Invalidate(); } }
		public string Caption { get { return m_caption; } set { m_caption = value; Invalidate(); } }

		/// <summary>
		/// Raises Clicked as a click with the mouse does; a disabled button does nothing.
		/// </summary>
		public void PerformClick()
		{
			if (Enabled && Clicked != null)
				Clicked(this, EventArgs.Empty);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Image img = m_pushed && m_imgPushed != null ? m_imgPushed : m_imgReleased;
			if (img != null)
			{
				using (ImageAttributes attr = new ImageAttributes())
				{
					// The same colour is both the low and the high key, so only pixels of exactly
					// that colour become transparent.
					attr.SetColorKey(m_transparency, m_transparency);
					e.Graphics.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height), 0, 0, img.Width, img.Height,
						GraphicsUnit.Pixel, attr);
				}
			}
			Rectangle rect = ClientRectangle;
			// While pushed, the caption moves one pixel right and down to look pressed in.
			if (m_pushed)
				rect.Offset(1, 1);
			TextRenderer.DrawText(e.Graphics, m_caption, Font, rect, Enabled ? m_textColor : m_disabledTextColor,
				TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			base.OnPaint(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				m_pushed = true;
				Invalidate();
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// The flag is read before it is cleared. A release outside the button gives no click,
			// and so does a release that no left press began.
			bool click = m_pushed && ClientRectangle.Contains(e.Location);
			m_pushed = false;
			Invalidate();
			base.OnMouseUp(e);
			// Clicked fires after base.OnMouseUp, so MouseUp handlers run before Clicked handlers.
			if (click)
				PerformClick();
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			// Clearing here stops a button that is disabled in mid-press from staying drawn
			// pushed.
			m_pushed = false;
			Invalidate();
			base.OnEnabledChanged(e);
		}
	}
}
