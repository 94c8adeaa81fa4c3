/*
 * Tests the rules of the custom controls. Two tests drive real windows. The DialKit test types
 * through FarEnd.Xdotool and waits until Enter reaches the number box. The notifier test polls
 * TaskbarState through FarEnd.WaitFor, recording each change of state and the time it happened.
 * The other tests call the controls' methods directly, with no window shown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Welralin.AUtils;
using Xunit;

namespace Welralin.Tests
{
	/// <summary>
	/// The rules of the popup's controls and the settings dialog's hotkey box.
	/// </summary>
	public class ControlsTests
	{
		/// <summary>
		/// The subclass exposes the protected OnKeyDown, so key presses reach the box without a
		/// focused window.
		/// </summary>
		private class HotKeyBox : EditHotKeyBox
		{
			public void Press(Keys keys) { OnKeyDown(new KeyEventArgs(keys)); }
		}

		[Fact]
		public void TypingInTheDialKitRaisesItsEvents()
		{
			using (Form form = new Form())
			{
				DialKit kit = new DialKit();
				kit.NumberBoxLocation = new Point(2, 2);
				kit.NumberBoxSize = new Size(90, 13);
				kit.RedialReleasedImage = new Bitmap(20, 20);
				kit.RedialPushedImage = new Bitmap(20, 20);
				form.Controls.Add(kit);
				form.Show();
				int changed = 0;
				List<char> pressed = new List<char>();
				kit.NumberChanged += delegate { changed++; };
				kit.NumberKeyPressed += delegate(object s, KeyPressEventArgs e) { pressed.Add(e.KeyChar); };
				kit.Focus();
				FarEnd.WaitFor(() => form.Visible, "the form");
				FarEnd.Xdotool("mousemove " + (form.Left + 20) + " " + (form.Top + 20));
				FarEnd.Xdotool("type --delay 20 12");
				FarEnd.Xdotool("key Return");
				FarEnd.WaitFor(() => pressed.Contains((char)Keys.Enter), "Enter in the number box");
				FarEnd.Xdotool("mousemove 0 0");
				Assert.Equal("12", kit.Number);
				// Two changes, one for each typed digit; Enter reaches NumberKeyPressed but leaves
				// Number as it was.
				Assert.Equal(2, changed);
			}
		}

		[Fact]
		public void TheHotKeyBoxTakesAPressedCombinationAndDeleteClearsIt()
		{
			HotKeyBox box = new HotKeyBox();
			int changed = 0;
			box.TextChanged += delegate { changed++; };
			box.Press(Keys.Control | Keys.Alt | Keys.D);
			Assert.Equal(Keys.Control | Keys.Alt | Keys.D, box.Hotkey);
			Assert.Equal("Ctrl + Alt + D", box.Text);
			// A modifier pressed alone leaves the stored combination unchanged.
			box.Press(Keys.ShiftKey | Keys.Shift);
			Assert.Equal(Keys.Control | Keys.Alt | Keys.D, box.Hotkey);
			box.Press(Keys.Delete);
			Assert.Equal(Keys.None, box.Hotkey);
			// The count is two, one for setting the combination and one for clearing it; the lone
			// Shift press changed no text.
			Assert.Equal(2, changed);
		}

		[Fact]
		public void ADisabledImageButtonRaisesNoClick()
		{
			ImageButton button = new ImageButton();
			int clicks = 0;
			button.Clicked += delegate { clicks++; };
			// A new ImageButton is enabled, so this first click is counted and the second is not.
			button.PerformClick();
			button.Enabled = false;
			button.PerformClick();
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void TheNotifierAppearsStaysAndDisappearsInTheTimesGiven()
		{
			using (TaskbarNotifier notifier = new TaskbarNotifier())
			{
				// The size gives the slides a real Height to move through.
				notifier.ClientSize = new Size(150, 150);
				List<TaskbarNotifier.TaskbarStates> states = new List<TaskbarNotifier.TaskbarStates>();
				DateTime start = DateTime.Now;
				// The window slides up over 100 ms, stays for 300 ms and slides away over 100 ms.
				notifier.Show("title", "content", 100, 300, 100);
				TimeSpan visibleAt = TimeSpan.Zero, hiddenAt = TimeSpan.Zero;
				FarEnd.WaitFor(() =>
				{
					TaskbarNotifier.TaskbarStates s = notifier.TaskbarState;
					// Only changes are recorded, so the list holds the sequence of distinct states
					// the notifier went through.
					if (states.Count == 0 || states[states.Count - 1] != s)
					{
						states.Add(s);
						if (s == TaskbarNotifier.TaskbarStates.visible) visibleAt = DateTime.Now - start;
						if (s == TaskbarNotifier.TaskbarStates.hidden) hiddenAt = DateTime.Now - start;
					}
					return s == TaskbarNotifier.TaskbarStates.hidden;
				}, "the notifier to hide again");
				Assert.Equal(new[] { TaskbarNotifier.TaskbarStates.appearing, TaskbarNotifier.TaskbarStates.visible,
					TaskbarNotifier.TaskbarStates.disappearing, TaskbarNotifier.TaskbarStates.hidden }, states.ToArray());
				Assert.True(visibleAt.TotalMilliseconds >= 100, "visible after " + visibleAt);
				// The notifier cannot be hidden before 100 + 300 + 100 = 500 ms have passed, and
				// cannot be visible before the 100 ms slide up ends.
				Assert.True(hiddenAt.TotalMilliseconds >= 500, "hidden after " + hiddenAt);
				Assert.False(notifier.Visible);
			}
		}
	}
}
