/*
 * Builds and shows a modal error dialog in code: the message beside an optional system icon, a
 * read-only scrolling box with the exception's full text, and a bottom row of buttons for a
 * MessageBoxButtons value. ResultsOf turns the button set into DialogResult values in reading
 * order, and IconOf turns the icon value into a system icon or none. ShowDialog returns the
 * DialogResult of the button the user picks.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ObroVik.SmartTag{
/// <summary>
/// The error dialog: the message, and a 'Details' section with the exception's text.
/// </summary>
public static class ADXExceptionManager
{
	public enum UserErrorDefaultButton
	{
		/// <summary>The first button is the default one.</summary>
		Default
	}

	public static DialogResult ShowDialog(string caption, string message, Exception exception,
		MessageBoxButtons buttons, MessageBoxIcon icon, UserErrorDefaultButton defaultButton)
	{
		// The using block disposes the form and its controls once ShowDialog returns, so the
		// result is read before disposal.
		using (Form form = new Form())
		{
			form.Text = caption;
			form.FormBorderStyle = FormBorderStyle.FixedDialog;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.MinimizeBox = false;
			form.MaximizeBox = false;
			form.ClientSize = new Size(520, 320);
			// For MessageBoxIcon.None or any unmapped value this is null and no picture box is
			// added, but the message label keeps its x of 56.
			Icon image = IconOf(icon);
			if (image != null)
			{
				form.Controls.Add(new PictureBox { Image = image.ToBitmap(), Location = new Point(12, 12), Size = new Size(32, 32) });
			}
			form.Controls.Add(new Label { Text = message, Location = new Point(56, 12), Size = new Size(452, 52) });
			form.Controls.Add(new Label { Text = "Details", Location = new Point(12, 70), AutoSize = true });
			// A null exception leaves the details box empty; otherwise it shows ToString, which
			// includes the stack trace and inner exceptions.
			form.Controls.Add(new TextBox
			{
				Text = exception == null ? string.Empty : exception.ToString(),
				Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false,
				Location = new Point(12, 90), Size = new Size(496, 180)
			});
			FlowLayoutPanel buttonPanel = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, Height = 40 };
			form.Controls.Add(buttonPanel);
			DialogResult[] results = ResultsOf(buttons);
			// The panel flows right to left, so the first button added sits rightmost; adding the
			// results backwards keeps reading order, e.g. YesNoCancel adds Cancel, No, Yes and
			// shows "Yes No Cancel".
			for (int i = results.Length - 1; i >= 0; i--)
			{
				Button button = new Button { Text = results[i].ToString(), DialogResult = results[i] };
				buttonPanel.Controls.Add(button);
				// The first result, added last, becomes the accept button and takes focus, so
				// Enter picks it, e.g. Yes for YesNoCancel.
				if (i == 0)
				{
					form.AcceptButton = button;
					form.ActiveControl = button;
				}
			}
			// Closing the window from its title bar gives DialogResult.Cancel.
			return form.ShowDialog();
		}
	}

	private static DialogResult[] ResultsOf(MessageBoxButtons buttons)
	{
		switch (buttons)
		{
			case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
			case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
			case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
			case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
			case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
			// MessageBoxButtons.OK and any value not listed above get a single OK button.
			default: return new[] { DialogResult.OK };
		}
	}

	private static Icon IconOf(MessageBoxIcon icon)
	{
		switch (icon)
		{
			case MessageBoxIcon.Error: return SystemIcons.Error;
			case MessageBoxIcon.Warning: return SystemIcons.Warning;
			case MessageBoxIcon.Information: return SystemIcons.Information;
			case MessageBoxIcon.Question: return SystemIcons.Question;
			default: return null;
		}
	}
}
}
