#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace VirtualPhotoOrganizer.Controls
{
	/// <summary>
	///     Title bar of a pane. While the pane has the focus (Active) the bar is drawn darker and its
	///     text white; otherwise the bar has the BackColor and a paler text.
	/// </summary>
	internal class PaneTitle : Control
	{
		private bool IsActive;

		public PaneTitle()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
			         ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		/// <summary>
		///     Whether the pane this title belongs to has the focus
		/// </summary>
		public bool Active
		{
			get { return IsActive; }
			set
			{
				IsActive = value;
				Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Color back = BackColor;
			Color fore = Color.White;
			if (IsActive)
				back = ControlPaint.Dark(BackColor);
			else
				fore = ControlPaint.LightLight(BackColor);

			using (SolidBrush b = new SolidBrush(back))
				e.Graphics.FillRectangle(b, ClientRectangle);

			// One line, vertically centred, cut off with an ellipsis when the pane is too narrow.
			TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, Width - 4, Height), fore,
			                      TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine |
			                      TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
			base.OnPaint(e);
		}

		protected override void OnTextChanged(EventArgs e)
		{
			Invalidate();
			base.OnTextChanged(e);
		}
	}
}
