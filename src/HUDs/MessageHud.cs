/*
 * Draws a multi-line text message over the canvas, either centered or stacked from the top-left,
 * with an optional background strip behind each line. Setting the message, placement or any font
 * property refreshes the window through AutoRefreshWindow. The font is replaced rather than
 * changed in place, and the current one is disposed in Destroy.
 */
using System;
using System.Drawing;
using OpenGLCanvas2DLib;
using OpenGLCanvasBase;

namespace OpenGLCanvas2DProps.HUDs
{
	public class MessageHud : GLScreenOverlayBase
	{
		public static readonly Color DefaultTextColor = Color.Red;

		/// <summary>
		/// Owned by this HUD; ChangeFont disposes it before creating the next one, and Destroy
		/// disposes the last one.
		/// </summary>
		private Font _textFont = new Font("Trebuchet MS", 12, FontStyle.Regular);

		private string _message;
		private MessagePlacementType _placement;

		#region Constructors

		public MessageHud(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
		{
		}

		#endregion

		#region Public Properties

		public string Message
		{
			get { return _message; }
			set { _message = value; AutoRefreshWindow(); }
		}

		public MessagePlacementType Placement
		{
			get { return _placement; }
			set { _placement = value; AutoRefreshWindow(); }
		}

		public string FontFamilyName
		{
			get { return _textFont.FontFamily.Name; }
			set { ChangeFont(value, FontEmSize, FontStyle); }
		}

		public float FontEmSize
		{
			get { return _textFont.Size; }
			set { ChangeFont(FontFamilyName, value, FontStyle); }
		}

		public FontStyle FontStyle
		{
			get { return _textFont.Style; }
			set { ChangeFont(FontFamilyName, FontEmSize, value); }
		}

		public Color TextColor { get; set; } = DefaultTextColor;
		public Color BackgroundColor { get; set; } = Color.FromArgb(100, Color.Black);
		public bool BackgroundEnabled { get; set; }

		#endregion

		#region Inherited Members

		protected override void DoRender()
		{
			if (string.IsNullOrEmpty(Message))
			{ // empty message, no rendering
				return;
			}

			// split message into lines
			var lines = Message.Split(new[] {Environment.NewLine}, StringSplitOptions.RemoveEmptyEntries);

			// render message depending on text placement
			var height = 0f;
			for (var i = 0; i < lines.Length; i++)
			{
				var line = lines[i];
				var size = RenderService.GetTextSize(_textFont, line);

				PointF position;
				switch (Placement)
				{
					case MessagePlacementType.Center:
						// The block starts half its total line spacing above center. With three
						// lines of height 20, the lines land at center - 20, center and center +
						// 20.
						if (i == 0)
						{ // compute total height middle offset for the first line
							height -= size.Height * 0.5f * (lines.Length - 1);
						}
						position = new PointF(UserInteractive.CanvasSize.Width * 0.5f, UserInteractive.CanvasSize.Height * 0.5f + height);
						break;
					case MessagePlacementType.TopLeft:
						// Each line is centered so that its left edge sits 5 px from the canvas
						// edge.
						position = new PointF(size.Width * 0.5f + 5, size.Height * 0.5f + height);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(Placement));
				}

				if (BackgroundEnabled)
				{ // render background if needed
					RenderService.RenderOrthoQuad(position, new SizeF(size.Width + 10f, size.Height), BackgroundColor);
				}
				// The text is drawn 4 px above the background strip's center.
				RenderService.RenderCenteredHudText(_textFont, line, new PointF(position.X, position.Y - 4), TextColor, size);
				height += size.Height;
			}
		}

		protected override void Destroy()
		{
			_textFont.Dispose();
		}

		#endregion

		#region Private Helpers

		/// <summary>
		/// Each font property setter passes the other two current values, so only one attribute
		/// changes per call.
		/// </summary>
		private void ChangeFont(string fontFamily, float emSize, FontStyle style)
		{
			_textFont.Dispose();
			_textFont = new Font(fontFamily, emSize, style);

			AutoRefreshWindow();
		}

		#endregion
	}
}
