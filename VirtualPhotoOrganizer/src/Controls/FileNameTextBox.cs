/*
 * A TextBox that rejects typed characters found in a set of invalid characters: it marks the key
 * handled, beeps and, unless the set was replaced, shows a tooltip listing them. The constructor
 * picks the default set, which accepts a backslash only when isFolder is true. Assigning
 * InvalidCharacters replaces the set and turns the tooltip off, because the tooltip text is built
 * once from the default set.
 */
#region Using directives

using System.Windows.Forms;
using VirtualPhotoOrganizer.Util;

#endregion

namespace VirtualPhotoOrganizer.Controls
{
	internal class FileNameTextBox : TextBox
	{
		private string InvalidChars;
		// disable the tooltip if this property is set

		private bool ShowToolTip;

		private ToolTip TtCharInfo;
		private string TtString;

		public FileNameTextBox(bool isFolder)
		{
			if (!isFolder)
			{
				InvalidChars = @"\/:*?""<>|";
				TtString = "\n\\ / : * ? \" < > |";
			}
			else
			{
				InvalidChars = @"/:*?""<>|";
				TtString = "\n / : * ? \" < > |";
			}
			ShowToolTip = true;
			TtCharInfo = new ToolTip();
			// Localized prefix first, then the newline and spaced character list chosen above.
			TtString = VpoResourceManager.GetString("InvalidPathChars") + TtString;
			TtCharInfo.ShowAlways = true;
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			for (int i = 0; i < InvalidChars.Length; i++)
			{
				if (e.KeyChar == InvalidChars[i])
				{
					e.Handled = true; // the key will not be processed!

					if (ShowToolTip)
						TtCharInfo.SetToolTip(this, TtString);

					WinAPI.MessageBeep(0);
					break;
				}
			}
			// Base handling still runs; the Handled flag is what stops the character.
			base.OnKeyPress(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				TtCharInfo.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		///     Characters that are treated as invalid
		/// </summary>
		public string InvalidCharacters
		{
			set
			{
				InvalidChars = value;
				ShowToolTip = false;
			}
			get { return InvalidChars; }
		}
	}
}
