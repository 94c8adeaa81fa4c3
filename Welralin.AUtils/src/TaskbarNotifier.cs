/*
 * Shows a popup through a state machine driven by one timer. Show places a hidden window just
 * below the bottom of the working area, 17 pixels in from its right edge, and starts it appearing.
 * OnTimer moves the window up in STEP_INTERVAL ticks, then sets the state to visible with the
 * timer set to the stay time, then slides the window down and hides it. Any hide, including the
 * close button, stops the timer and resets the state to hidden through OnVisibleChanged. The mouse
 * handlers track which area is under the pointer, for hover painting, the close button and
 * ContentClick. With ReShowOnMouseOver, a pointer over the window restarts the stay or turns a
 * slide away back into a slide up.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Welralin.AUtils
{
	/// <summary>
	/// A borderless, topmost window that slides up at the corner of the screen's working area,
	/// stays for a while and slides away again. It paints its background, close button, title
	/// and content itself.
	/// </summary>
	public class TaskbarNotifier : Form
	{
		public enum TaskbarStates
		{
			hidden = 0,
			appearing = 1,
			visible = 2,
			disappearing = 3
		}

		/// <summary>
		/// Tick length in milliseconds while sliding; a slide of time ms takes time / 10 ticks.
		/// </summary>
		private const int STEP_INTERVAL = 10;

		private Timer m_timer = new Timer();
		private TaskbarStates m_state = TaskbarStates.hidden;
		/// <summary>
		/// Durations in milliseconds from the last Show; OnTimer reuses them whenever it starts the
		/// next phase.
		/// </summary>
		private int m_timeToShow, m_timeToStay, m_timeToHide;
		/// <summary>
		/// Ticks left in the current slide; StartSliding sets it and OnTimer counts it down.
		/// </summary>
		private int m_stepsLeft;
		private string m_titleText = "", m_contentText = "";
		/// <summary>
		/// m_mouseOver feeds ReShowOnMouseOver. The three area flags choose the hover fonts and
		/// colours. m_mouseDown requires the press to begin on this window before a release can
		/// act.
		/// </summary>
		private bool m_mouseOver, m_mouseOverTitle, m_mouseOverContent, m_mouseOverClose, m_mouseDown;

		public Bitmap BackgroundImg;
		public Bitmap CloseImg;
		/// <summary>
		/// These are client coordinates, and the same values place the painted parts and decide
		/// mouse hits, so painting and hit testing agree.
		/// </summary>
		public Point CloseBtnLocation;
		public Rectangle TitleRect;
		public Rectangle ContentRect;
		public Color NormalTitleColor = SystemColors.ControlText;
		public Color HoverTitleColor = SystemColors.ControlText;
		public Color NormalContentColor = SystemColors.ControlText;
		public Color HoverContentColor = SystemColors.HotTrack;
		public Font NormalTitleFont = new Font("Arial", 8.25F, FontStyle.Bold);
		public Font HoverTitleFont = new Font("Arial", 8.25F, FontStyle.Bold);
		public Font NormalContentFont = new Font("Arial", 8.25F);
		public Font HoverContentFont = new Font("Arial", 8.25F, FontStyle.Underline);
		public bool ContentClickable;
		public bool EnableSelectionRectangle = true;
		public bool ReShowOnMouseOver;

		public event EventHandler ContentClick;

		public TaskbarNotifier()
		{
			FormBorderStyle = FormBorderStyle.None;
			StartPosition = FormStartPosition.Manual;
			ShowInTaskbar = false;
			TopMost = true;
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			m_timer.Tick += new EventHandler(OnTimer);
		}

		public string TitleText
		{
			get { return m_titleText; }
			// Refresh repaints at once, unlike Invalidate, which only queues a paint.
			set { m_titleText = value; Refresh(); }
		}

		public string ContentText
		{
			get { return m_contentText; }
			set { m_contentText = value; Refresh(); }
		}

		public TaskbarStates TaskbarState
		{
			get { return m_state; }
		}

		/// <summary>
		/// The popup appears without taking focus from the window the user is working in.
		/// </summary>
		protected override bool ShowWithoutActivation
		{
			get { return true; }
		}

		/// <summary>
		/// Shows the window with the current texts: it slides up in timeToShow ms, stays
		/// timeToStay ms and slides away in timeToHide ms.
		/// </summary>
		public void Show(int timeToShow, int timeToStay, int timeToHide)
		{
			Show(m_titleText, m_contentText, timeToShow, timeToStay, timeToHide);
		}

		public void Show(string title, string content, int timeToShow, int timeToStay, int timeToHide)
		{
			m_titleText = title;
			m_contentText = content;
			m_timeToShow = timeToShow;
			m_timeToStay = timeToStay;
			m_timeToHide = timeToHide;

			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			// From hidden, the window is placed and shown, then slides up. From disappearing, a
			// full-length slide up starts. From visible, the stay starts over. While appearing, no
			// case matches, so the running slide goes on and only the texts and times change.
			switch (m_state)
			{
				case TaskbarStates.hidden:
					// The top is set to area.Bottom, so the window starts entirely below the
					// working area.
					SetBounds(area.Right - Width - 17, area.Bottom, Width, Height);
					base.Show();
					StartSliding(TaskbarStates.appearing, timeToShow);
					break;
				case TaskbarStates.disappearing:
					StartSliding(TaskbarStates.appearing, timeToShow);
					break;
				case TaskbarStates.visible:
					StartStaying();
					break;
			}
			Refresh();
		}

		private void StartSliding(TaskbarStates state, int time)
		{
			m_timer.Stop();
			m_state = state;
			// Integer division with a floor of one: 100 ms gives 10 ticks, and 5 ms gives 1 tick.
			m_stepsLeft = Math.Max(1, time / STEP_INTERVAL);
			m_timer.Interval = STEP_INTERVAL;
			m_timer.Start();
		}

		private void StartStaying()
		{
			m_timer.Stop();
			m_state = TaskbarStates.visible;
			// The floor of 1 is needed because a WinForms Timer throws on an Interval below 1.
			m_timer.Interval = Math.Max(1, m_timeToStay);
			m_timer.Start();
		}

		/// <summary>
		/// Steps the window: a slide step while appearing or disappearing; the end of the stay,
		/// which starts the slide away, while visible.
		/// </summary>
		protected void OnTimer(object sender, EventArgs e)
		{
			Rectangle area = Screen.PrimaryScreen.WorkingArea;
			// This is the Top at which the window's bottom edge meets the bottom of the working
			// area.
			int shown = area.Bottom - Height;
			switch (m_state)
			{
				case TaskbarStates.appearing:
					m_stepsLeft--;
					// For example, with Height 150 and timeToShow 100 there are 10 ticks. After
					// the first tick stepsLeft is 9 and Top = shown + 150*9*10/100 = shown + 135;
					// after the tenth, Top = shown exactly.
					Top = m_stepsLeft <= 0 ? shown : shown + (Height * m_stepsLeft * STEP_INTERVAL) / Math.Max(1, m_timeToShow);
					if (m_stepsLeft <= 0)
						StartStaying();
					break;
				case TaskbarStates.visible:
					// While visible, a tick marks the end of the stay, unless ReShowOnMouseOver
					// holds it open for a pointer over the window.
					if (ReShowOnMouseOver && m_mouseOver)
						StartStaying();
					else
						StartSliding(TaskbarStates.disappearing, m_timeToHide);
					break;
				case TaskbarStates.disappearing:
					if (ReShowOnMouseOver && m_mouseOver)
					{
						StartSliding(TaskbarStates.appearing, m_timeToShow);
						break;
					}
					m_stepsLeft--;
					// With Height 150 and timeToHide 100, 9 ticks left gives Top = Bottom - 135,
					// and 0 ticks left gives Top = Bottom, after which the window is hidden.
					Top = area.Bottom - (Height * m_stepsLeft * STEP_INTERVAL) / Math.Max(1, m_timeToHide);
					if (m_stepsLeft <= 0)
						HideNow();
					break;
			}
		}

		private void HideNow()
		{
			// Hiding makes Visible false, so OnVisibleChanged stops the timer and resets the
			// state.
			base.Hide();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			// This runs for every hide: the end of a slide, the close button, or a caller's own
			// Hide.
			if (!Visible)
			{
				m_timer.Stop();
				m_state = TaskbarStates.hidden;
			}
			base.OnVisibleChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			if (BackgroundImg != null)
				g.DrawImage(BackgroundImg, 0, 0, BackgroundImg.Width, BackgroundImg.Height);
			if (CloseImg != null)
				g.DrawImage(CloseImg, CloseBtnLocation.X, CloseBtnLocation.Y, CloseImg.Width, CloseImg.Height);
			DrawText(g, m_titleText, TitleRect, m_mouseOverTitle ? HoverTitleFont : NormalTitleFont,
				m_mouseOverTitle ? HoverTitleColor : NormalTitleColor, false);
			// The content gets its hover style only when ContentClickable is set, and the focus
			// rectangle also needs EnableSelectionRectangle.
			bool hover = m_mouseOverContent && ContentClickable;
			DrawText(g, m_contentText, ContentRect, hover ? HoverContentFont : NormalContentFont,
				hover ? HoverContentColor : NormalContentColor, hover && EnableSelectionRectangle);
			base.OnPaint(e);
		}

		private static void DrawText(Graphics g, string text, Rectangle rect, Font font, Color color, bool focus)
		{
			// Null or empty text draws nothing, not even a focus rectangle.
			if (string.IsNullOrEmpty(text))
				return;
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			// The text is centred both ways and cut off with an ellipsis where it does not fit the
			// rectangle.
			format.Trimming = StringTrimming.EllipsisCharacter;
			using (SolidBrush brush = new SolidBrush(color))
				g.DrawString(text, font, brush, rect, format);
			if (focus)
				ControlPaint.DrawFocusRectangle(g, rect);
		}

		private Rectangle CloseRect
		{
			// Without CloseImg the rectangle is empty, contains no point, and so can never be hit.
			get { return CloseImg == null ? Rectangle.Empty : new Rectangle(CloseBtnLocation, CloseImg.Size); }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_mouseOver = true;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_mouseOver = m_mouseOverTitle = m_mouseOverContent = m_mouseOverClose = false;
			Refresh();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			m_mouseOver = true;
			bool title = TitleRect.Contains(e.Location), content = ContentRect.Contains(e.Location), close = CloseRect.Contains(e.Location);
			// The window repaints only when one of the area flags changes, not on every mouse
			// move.
			if (title != m_mouseOverTitle || content != m_mouseOverContent || close != m_mouseOverClose)
			{
				m_mouseOverTitle = title;
				m_mouseOverContent = content;
				m_mouseOverClose = close;
				Refresh();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_mouseDown = true;
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Only a left release after a press on this window acts. Where the close rectangle
			// overlaps the content, the close button wins.
			if (m_mouseDown && e.Button == MouseButtons.Left)
			{
				if (CloseRect.Contains(e.Location))
					HideNow();
				else if (ContentClickable && ContentRect.Contains(e.Location) && ContentClick != null)
					ContentClick(this, EventArgs.Empty);
			}
			m_mouseDown = false;
			base.OnMouseUp(e);
		}

		protected override void Dispose(bool disposing)
		{
			// The timer is created by and belongs to this form, so it is disposed with it.
			if (disposing)
				m_timer.Dispose();
			base.Dispose(disposing);
		}
	}
}
