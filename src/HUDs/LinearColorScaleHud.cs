/*
 * Draws a linear color scale as a shader-colored bar with numeric labels on a background quad. The
 * user can drag the scale and can rotate it with a right click. When ControlEnabled is set, the
 * user can also drag min/max markers or click them to switch between the global and local ranges.
 * Each DoRender first syncs MinValue/MaxValue to the range type, then recomputes the margin and
 * label step that AbsoluteSize depends on, and only then draws. The mouse handlers share
 * _hitComponent, _lastPoint and _minMaxModified across a press-drag-release sequence and
 * coordinate with other HUDs through MovementLock and SelectionLock. Value changes made with the
 * mouse are reported through ScaleChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using OpenGLCanvas2DLib;
using OpenGLCanvas2DProps.Components;
using OpenGLCanvasBase;
using Size = System.Drawing.Size;

namespace OpenGLCanvas2DProps.HUDs
{
	public sealed class LinearColorScaleHud : ColorScaleHudBase
	{
		/// <summary>
		/// The range given to the shader is widened by this amount at both ends, so it is at least
		/// 0.0002 wide even when MinValue equals MaxValue, and the shader's division by (maxValue -
		/// minValue) stays nonzero.
		/// </summary>
		public const float MinMaxOffset = 0.0001f;

		public static readonly AnchorStyles DefaultAnchor = AnchorStyles.Bottom;
		public static readonly float DefaultScaleThickness = 20f;
		public static readonly float DefaultMarkerSize = 7.5f;
		public static readonly Color DefaultCorrectMinMaxColor = Color.LimeGreen;
		public static readonly Color DefaultIncorrectMinMaxColor = Color.Red;

		/// <summary>
		/// End markers for the bar; PositionControlMarkers places them every frame, and
		/// GetHitComponentIfAny tests them only while ControlEnabled is set.
		/// </summary>
		private readonly SimpleMarker _minControlMarker = new SimpleMarker();
		private readonly SimpleMarker _maxControlMarker = new SimpleMarker();

		/// <summary>
		/// The marker grabbed on mouse down, kept until mouse up; it is null while the whole scale
		/// is dragged or nothing is held.
		/// </summary>
		private GLComponentBase _hitComponent;
		/// <summary>
		/// The pointer location of the previous drag step; each move computes its delta from it.
		/// </summary>
		private PointF _lastPoint;
		/// <summary>
		/// Set once a marker drag has changed a value, so that OnMouseClick does not also toggle
		/// the range type; OnMouseUp clears it.
		/// </summary>
		private bool _minMaxModified;

		/// <summary>
		/// Margin between the bar and the HUD edge on each side; AbsoluteSize adds it twice per
		/// axis and the bar is inset by it.
		/// </summary>
		private SizeF _backgroundSize;
		private float _horizontalCenterOffset;
		/// <summary>
		/// Spacing between labels, counted in color steps, as chosen by UpdateLabelStep.
		/// </summary>
		private float _labelStep;

		#region Constructors

		public LinearColorScaleHud(IUserInteractive userInteraction, bool autoRefresh) : base(userInteraction, autoRefresh)
		{
			UserInteractive.RunOnRCThread(() =>
			{
				#region Vertex Shader

				// In circular mode the value is mapped to an angle from -π (minValue) to π
				// (maxValue), and its cosine and sine are passed on, so interpolation runs around
				// the circle instead of across the range.
				const string vertexShader =
					@"#version 110
			#define M_PI 3.1415926535897932384626433832795
			// attribute variables
			attribute float valueAttrib;
			// varying variables
			varying float valueVar;
			varying vec2 valueVec;
			varying vec2 texcoord;
			// uniform variables
			uniform float minValue;
			uniform float maxValue;
			uniform bool circularMapping;
			// main function
			void main()
			{
				if (circularMapping)
				{ // forward float values as vectors
					float valueRadians = (((valueAttrib - minValue) / (maxValue - minValue)) * 2.0 - 1.0) * M_PI;
					valueVec = vec2(cos(valueRadians), sin(valueRadians));
				}
				else
				{ // forward float values as they are
					valueVar = valueAttrib;
				}
				// forward texture coordinates and write vertex position
				texcoord = gl_MultiTexCoord0.st;
				gl_Position = ftransform();
			}
			";

				#endregion

				#region Fragment Shader

				// The value is recovered either from the interpolated vector via atan or from the
				// plain varying, or is read from floatArray. It is normalized to 0..1 and then
				// squeezed into [1/n, (n-1)/n], so lookups avoid the outermost texels; with
				// numColors 10 that maps 0 to 0.1 and 1 to 0.9. A vector shorter than 0.5 falls
				// back to minValue.
				const string fragmentShader =
					@"#version 110
			#define M_PI 3.1415926535897932384626433832795
			// varying variables
			varying float valueVar;
			varying vec2 valueVec;
			varying vec2 texcoord;
			// uniform variables
			uniform sampler1D colorScale;
			uniform sampler2D floatArray;
			uniform int numColors;
			uniform float minValue;
			uniform float maxValue;
			uniform float transparency;
			uniform bool forceOpacity;
			uniform bool readValuesFromFloatArray;
			uniform bool circularMapping;
			// main function
			void main()
			{
				float value;
				if (circularMapping)
				{ // restore float value from passed vector
					if (length(valueVec) < 0.5)
					{ // vector too small - underflow
						value = minValue;
					}
					else
					{
						value = clamp(((atan(valueVec.y, valueVec.x) / M_PI + 1.0) / 2.0), 0.0001, 0.9999) * (maxValue - minValue) + minValue;
					}
				}
				else
				{ // read float value from passed varying
					value = valueVar;
				}
				if (readValuesFromFloatArray)
				{ // read values from float array instead of using the ones passed as attributes
					value = texture2D(floatArray, texcoord).r;
				}
				// normalize incoming value
				value = (value - minValue) / (maxValue - minValue);
				// compute and apply value offset and scale
				if (numColors > 0)
				{ // possible division by zero ahead
					float offset = 1.0 / float(numColors);
					float scale = float(numColors - 2) / float(numColors);
					value = (value * scale) + offset;
				}
				// map color to color scale
				vec4 mappedColor = texture1D(colorScale, value);
				if (forceOpacity)
				{ // force opacity if needed
					mappedColor.a = 1.0;
				}
				// apply transparency and write mapped color
				mappedColor.a = mappedColor.a * (1.0 - transparency);
				gl_FragColor = mappedColor;
			}
			";

				#endregion

				Shader.RecompileShader(vertexShader, fragmentShader);
				// With forceOpacity on, the texel's own alpha is replaced by 1, so only
				// Transparency controls how see-through the bar is.
				Shader.SetUniformBool("forceOpacity", true);
			});

			_minControlMarker.Size = _maxControlMarker.Size = DefaultMarkerSize;
			_minControlMarker.TransformInvariant = _maxControlMarker.TransformInvariant = true;

			Anchor = DefaultAnchor;

			CorrectMinMaxColor = DefaultCorrectMinMaxColor;
			IncorrectMinMaxColor = DefaultIncorrectMinMaxColor;
			ScaleThickness = DefaultScaleThickness;
		}

		#endregion

		#region Public Properties

		public Color CorrectMinMaxColor { get; set; }
		public Color IncorrectMinMaxColor { get; set; }
		public bool ControlEnabled { get; set; }
		public bool IsVertical { get; set; }
		public ScaleRangeType RangeType { get; set; }
		public float MinValue { get; set; }
		public float MaxValue { get; set; }
		public float LocalMin { get; set; }
		public float LocalMax { get; set; }
		public float GlobalMin { get; set; }
		public float GlobalMax { get; set; }
		public float ScaleThickness { get; set; }

		#endregion

		#region Helper Properties

		private string RangeTypeString
		{
			// For example, Global yields "global", which the next two properties turn into "global
			// min" and "global max".
			get { return RangeType.ToString().ToLower(); }
		}

		private string MinTypeString
		{
			get { return RangeTypeString + " min"; }
		}

		private string MaxTypeString
		{
			get { return RangeTypeString + " max"; }
		}

		/// <summary>
		/// In the left half of the canvas the bar is shifted right by the offset, and in the right
		/// half it is shifted left. The offset is nonzero only for vertical scales.
		/// </summary>
		private float HorizontalOffsetSigned
		{
			// fix Position with Anchor injected offsets for consistency
			get { return Position.X >= UserInteractive.CanvasSize.Width / 2f ? -_horizontalCenterOffset : _horizontalCenterOffset; }
		}

		/// <summary>
		/// Recomputed on every read by measuring text through RunOnRCThread. The length along the
		/// scale is one label slot (the wider end label plus one "O") times (NumColors / _labelStep
		/// + 1) / 2. For example, a slot of 50 with 10 colors and step 2 gives 50 * 6 / 2 = 150.
		/// The cross axis is ScaleThickness plus both margins. The value depends on _labelStep and
		/// _backgroundSize being current.
		/// </summary>
		protected override SizeF AbsoluteSize
		{
			get
			{
				var minSizeForText = 0f;
				UserInteractive.RunOnRCThread(() =>
				{
					var minTextSize = RenderService.GetTextSize(DefaultFontType, MinValue.ToString("F3"));
					var maxTextSize = RenderService.GetTextSize(DefaultFontType, MaxValue.ToString("F3"));
					var numberTextSize = RenderService.GetTextSize(DefaultFontType, "O");

					var minTextOffset = Math.Max(minTextSize.Width, maxTextSize.Width) + numberTextSize.Width;
					minSizeForText = minTextOffset * (NumColors / _labelStep + 1) / 2;
				});

				return IsVertical
					? new SizeF(ScaleThickness + _backgroundSize.Width * 2, minSizeForText + _backgroundSize.Height * 2)
					: new SizeF(minSizeForText + _backgroundSize.Width * 2, ScaleThickness + _backgroundSize.Height * 2);
			}
		}

		#endregion

		#region Private Methods

		private void AdjustMinMaxValues()
		{
			// In Custom range type there is no matching case either, so values set by a marker
			// drag are kept.
			if (!ControlEnabled)
			{ // no adjustments needed if scale HUD is not under control
				return;
			}

			switch (RangeType)
			{
				case ScaleRangeType.Global:
					MinValue = GlobalMin;
					MaxValue = GlobalMax;
					break;
				case ScaleRangeType.Local:
					MinValue = LocalMin;
					MaxValue = LocalMax;
					break;
			}
		}

		/// <summary>
		/// The margin width is half of (the wider end label + "O") plus 4, and its height is one
		/// text line. With control enabled, a vertical scale gains a line for the marker labels,
		/// and a horizontal one widens to fit "O" plus the type label plus 8.
		/// </summary>
		private void UpdateBackgroundSizeAndOffsets()
		{
			var minTextSize = RenderService.GetTextSize(DefaultFontType, MinValue.ToString("F3"));
			var maxTextSize = RenderService.GetTextSize(DefaultFontType, MaxValue.ToString("F3"));
			var numberTextSize = RenderService.GetTextSize(DefaultFontType, "O");

			var backgroundWidth = (Math.Max(minTextSize.Width, maxTextSize.Width) + numberTextSize.Width) / 2 + 4;
			var backgroundHeight = numberTextSize.Height;

			_horizontalCenterOffset = IsVertical ? backgroundWidth - numberTextSize.Width : 0f;

			if (ControlEnabled)
			{
				var typeTextSize = RenderService.GetTextSize(DefaultFontType, MaxTypeString);
				if (IsVertical)
				{
					backgroundHeight += typeTextSize.Height + 4;
				}
				else
				{
					backgroundWidth = Math.Max(backgroundWidth, numberTextSize.Width + typeTextSize.Width + 8);
				}
			}

			_backgroundSize = new SizeF(backgroundWidth, backgroundHeight);
		}

		// best effort to make the scale with labels fit the window
		private void UpdateLabelStep()
		{
			for (var divider = 0; divider < NumColors; divider++)
			{
				_labelStep = NumColors / (float)Math.Floor(NumColors / (float)(divider + 1));
				var absoluteSize = AbsoluteSize;
				var canvasSize = UserInteractive.CanvasSize; // "cache" canvas size in current thread
				if (absoluteSize.Width + 2 * Offset <= canvasSize.Width
				    && absoluteSize.Height + 2 * Offset <= canvasSize.Height)
				{ // appropriate step found, so no need to continue
					break;
				}
			}
		}

		/// <summary>
		/// Draws the full background, then the bar inset by _backgroundSize and shifted by
		/// HorizontalOffsetSigned. Vertices 0 and 2 lie at the smaller Y and vertices 0 and 1 at
		/// the smaller X.
		/// </summary>
		private void RenderScale()
		{
			var absoluteSize = AbsoluteSize;
			var halfSize = new SizeF(absoluteSize.Width / 2f, absoluteSize.Height / 2f);
			RenderService.RenderOrthoQuad(Position, AbsoluteSize, BackgroundColor);

			var scaleVertexData = new[]
			{
				Position.X + HorizontalOffsetSigned - halfSize.Width + _backgroundSize.Width, Position.Y - halfSize.Height + _backgroundSize.Height, 0f,
				Position.X + HorizontalOffsetSigned - halfSize.Width + _backgroundSize.Width, Position.Y + halfSize.Height - _backgroundSize.Height, 0f,
				Position.X + HorizontalOffsetSigned + halfSize.Width - _backgroundSize.Width, Position.Y - halfSize.Height + _backgroundSize.Height, 0f,
				Position.X + HorizontalOffsetSigned + halfSize.Width - _backgroundSize.Width, Position.Y + halfSize.Height - _backgroundSize.Height, 0f
			};
			var min = MinValue - MinMaxOffset;
			var max = MaxValue + MinMaxOffset;
			// Horizontal: min at the smaller X, max at the larger X. Vertical: max at the smaller
			// Y, matching the label order in RenderScaleLabels.
			var scaleValuesData = IsVertical ? new[] { max, min, max, min } : new[] { min, min, max, max };
			// Two triangles, 0-1-2 and 1-2-3, cover the quad.
			var scaleIndexData = new uint[] { 0, 1, 2, 1, 2, 3 };
			Shader.ActivateShader();
			// The texture width becomes numColors, which sets the shader's 1/n lookup inset.
			Shader.SetUniformInt("numColors", ColorScaleTextureWidth);
			Shader.SetUniformFloat("transparency", Transparency);
			Shader.SetUniformFloat("minValue", MinValue - MinMaxOffset);
			Shader.SetUniformFloat("maxValue", MaxValue + MinMaxOffset);
			Shader.SetUniformSampler1D("colorScale", ColorScaleTextureId, 1);
			RenderService.RenderValuedTriangles(scaleVertexData, scaleValuesData, scaleIndexData, Shader.GetAttributeLocation("valueAttrib"));
			Shader.DeactivateShader();
		}

		/// <summary>
		/// One label is drawn at each rounded multiple of _labelStep from 0 up to NumColors, with
		/// its value interpolated linearly between MinValue and MaxValue. With 10 colors, step 3.33
		/// and range 0..1, the rounded positions are 0, 3, 7 and 10, giving 0.000, 0.300, 0.700 and
		/// 1.000.
		/// </summary>
		private void RenderScaleLabels()
		{
			var absoluteSize = AbsoluteSize;
			var scaleSize = new SizeF(absoluteSize.Width - _backgroundSize.Width * 2, absoluteSize.Height - _backgroundSize.Height * 2);
			var scaleHalfSize = new SizeF(scaleSize.Width / 2f, scaleSize.Height / 2f);
			if (IsVertical)
			{ // vertical scale with one column of labels on the side facing the window center
				// Labels run from MinValue at the larger-Y end toward MaxValue as labelOffsetY
				// grows.
				var labelOffset = scaleSize.Height / NumColors;
				var startY = Position.Y + scaleHalfSize.Height - 2f;
				var labelLeftX = Position.X + HorizontalOffsetSigned - scaleHalfSize.Width - 4;
				var labelRightX = Position.X + HorizontalOffsetSigned + scaleHalfSize.Width + 4;
				// True when the HUD is in the left half. In that case labels are centered left of
				// the bar's left edge; otherwise they go right of its right edge.
				var putLabelsOnTheRight = HorizontalOffsetSigned > 0;

				for (float divider = 0; Math.Round(divider) <= NumColors; divider += _labelStep)
				{
					var labelOffsetY = (float)Math.Round(divider) * labelOffset;
					var scaleOffsetRatioY = labelOffsetY / scaleSize.Height;
					var num = MinValue * (1 - scaleOffsetRatioY) + MaxValue * scaleOffsetRatioY;
					var size = RenderService.GetTextSize(DefaultFontType, num.ToString("F3"));
					var position = new PointF(putLabelsOnTheRight ? labelLeftX - size.Width * 0.5f : labelRightX + size.Width * 0.5f, startY - labelOffsetY);
					RenderService.RenderCenteredHudText(DefaultFontType, num.ToString("F3"), position, LabelColor, size);
				}
			}
			else
			{ // horizontal scale with labels alternating below and above the scale
				var labelOffset = scaleSize.Width / NumColors;
				var startX = Position.X + HorizontalOffsetSigned - scaleHalfSize.Width;
				var labelTopY = Position.Y - scaleHalfSize.Height - _backgroundSize.Height * 0.5f - 2f;
				var labelBottomY = Position.Y + scaleHalfSize.Height + _backgroundSize.Height * 0.5f - 2f;
				// Labels alternate rows, starting at labelBottomY, so neighbors can sit closer
				// than their width.
				var labelPosOnTop = true;

				for (float divider = 0; Math.Round(divider) <= NumColors; divider += _labelStep)
				{
					var labelOffsetX = (float)Math.Round(divider) * labelOffset;
					var scaleOffsetRatioX = labelOffsetX / scaleSize.Width;
					var num = MinValue * (1 - scaleOffsetRatioX) + MaxValue * scaleOffsetRatioX;
					var position = new PointF(startX + labelOffsetX, labelPosOnTop ? labelBottomY : labelTopY);
					var size = RenderService.GetTextSize(DefaultFontType, num.ToString("F3"));
					RenderService.RenderCenteredHudText(DefaultFontType, num.ToString("F3"), position, LabelColor, size);
					labelPosOnTop = !labelPosOnTop;
				}
			}
		}

		/// <summary>
		/// Places each marker half a text height past its end of the bar, inside the margin: min at
		/// the larger-Y or left end, max at the other, on the same sides RenderScale gives them.
		/// </summary>
		private void PositionControlMarkers()
		{
			var absSize = AbsoluteSize;
			var txtHeight = RenderService.GetTextSize(DefaultFontType, "O").Height;
			_minControlMarker.Position = IsVertical
				? new PointF(Position.X + HorizontalOffsetSigned, Position.Y + absSize.Height * 0.5f - _backgroundSize.Height + txtHeight * 0.5f)
				: new PointF(Position.X + HorizontalOffsetSigned - absSize.Width * 0.5f + _backgroundSize.Width - txtHeight * 0.5f, Position.Y);
			_maxControlMarker.Position = IsVertical
				? new PointF(Position.X + HorizontalOffsetSigned, Position.Y - absSize.Height * 0.5f + _backgroundSize.Height - txtHeight * 0.5f)
				: new PointF(Position.X + HorizontalOffsetSigned + absSize.Width * 0.5f - _backgroundSize.Width + txtHeight * 0.5f, Position.Y);
		}

		private void RenderControlMarkers()
		{
			// The correct color shows only when a value equals the local bound within
			// double.Epsilon, so Global or Custom values that differ from LocalMin/LocalMax show
			// the incorrect color.
			_minControlMarker.MarkerColor = Math.Abs(MinValue - LocalMin) < double.Epsilon ? CorrectMinMaxColor : IncorrectMinMaxColor;
			_maxControlMarker.MarkerColor = Math.Abs(MaxValue - LocalMax) < double.Epsilon ? CorrectMinMaxColor : IncorrectMinMaxColor;
			_minControlMarker.Render(UserInteractive.RenderingSettings, RenderService);
			_maxControlMarker.Render(UserInteractive.RenderingSettings, RenderService);
		}

		/// <summary>
		/// Draws the range type labels (for example "local min") inside the margin at each end,
		/// centered across the scale when vertical and flush with the ends when horizontal.
		/// </summary>
		private void RenderControlMarkerLabels()
		{
			var scaleSize = AbsoluteSize;
			var minTypeString = MinTypeString;
			var maxTypeString = MaxTypeString;
			if (!string.IsNullOrEmpty(minTypeString))
			{ // only render "min" label if not empty string
				var labelMinSize = RenderService.GetTextSize(DefaultFontType, minTypeString);
				var labelMinPos = IsVertical
					? new PointF(Position.X, Position.Y + scaleSize.Height * 0.5f - labelMinSize.Height * 0.5f - 2f)
					: new PointF(Position.X - scaleSize.Width * 0.5f + labelMinSize.Width * 0.5f + 4f, Position.Y - 2f);
				RenderService.RenderCenteredHudText(DefaultFontType, minTypeString, labelMinPos, LabelColor, labelMinSize);
			}

			if (!string.IsNullOrEmpty(maxTypeString))
			{ // only render "max" label if not empty string
				var labelMaxSize = RenderService.GetTextSize(DefaultFontType, maxTypeString);
				var labelMaxPos = IsVertical
					? new PointF(Position.X, Position.Y - scaleSize.Height * 0.5f + labelMaxSize.Height * 0.5f)
					: new PointF(Position.X + scaleSize.Width * 0.5f - labelMaxSize.Width * 0.5f - 4f, Position.Y - 2f);
				RenderService.RenderCenteredHudText(DefaultFontType, maxTypeString, labelMaxPos, LabelColor, labelMaxSize);
			}
		}

		#endregion

		#region Inherited Members

		protected override void DoRender()
		{
			if (ColorScaleTexture == null)
			{ // no color scale set, no rendering
				return;
			}

			// Order matters: the text sizes come from the min/max values, AbsoluteSize reads both
			// the margin and _labelStep, and UpdatePosition runs once all of them are current.
			AdjustMinMaxValues();
			UpdateBackgroundSizeAndOffsets();
			UpdateLabelStep();

			UpdatePosition();

			RenderScale();
			RenderScaleLabels();

			RenderTitles(IsVertical);

			if (ControlEnabled)
			{ // render control markers and labels only if control is enabled
				PositionControlMarkers();
				RenderControlMarkers();
				RenderControlMarkerLabels();
			}
		}

		protected override void OnMouseDown(object sender, CanvasMouseEventArgs e)
		{
			if (UserInteractive.MovementLock != null)
			{ // lock by another component
				return;
			}

			if (e.Button != MouseButtons.Left)
			{ // do nothing
				return;
			}

			// Markers are tested before the body, so a press on a marker grabs that marker rather
			// than the whole scale.
			_hitComponent = GetHitComponentIfAny(e.Location);
			if (_hitComponent != null || HitTest(e.Location))
			{ // hit target, obtain firm lock for movement
				_lastPoint = e.Location;
				UserInteractive.MovementLock = this;
				UserInteractive.SelectionLock = this;

				if (_hitComponent is MarkerComponent castComponent)
				{ // set proper marker states and toggle display for color scale
					castComponent.Grabbed = true;
					UserInteractive.RefreshWindow();
				}
			}
		}

		/// <summary>
		/// First sets the cursor: pan arrows relative to a grabbed marker, a no-move cursor over a
		/// marker, or a hand over the body. Then, while this HUD holds the movement lock, it
		/// changes a value or moves the scale.
		/// </summary>
		protected override void OnMouseMove(object sender, CanvasMouseEventArgs e)
		{
			if (UserInteractive.MovementLock != null
			    && UserInteractive.MovementLock != this)
			{ // do not update cursor if movement lock is owned by another HUD, do not move
				return;
			}

			// During a marker drag this stays the grabbed marker even after the pointer leaves it.
			var newHit = _hitComponent ?? GetHitComponentIfAny(e.Location);
			if (_hitComponent != null)
			{ // show GL user movement if part of the scale is being dragged currently
				var markerPos = ((SimpleMarker)_hitComponent).Position;
				if (IsVertical)
				{
					if (e.Y < markerPos.Y)
					{
						SetCursor(Cursors.PanNorth);
					}
					else if (e.Y > markerPos.Y)
					{
						SetCursor(Cursors.PanSouth);
					}
					else
					{
						SetCursor(Cursors.NoMoveVert);
					}
				}
				else
				{
					if (e.X < markerPos.X)
					{
						SetCursor(Cursors.PanWest);
					}
					else if (e.X > markerPos.X)
					{
						SetCursor(Cursors.PanEast);
					}
					else
					{
						SetCursor(Cursors.NoMoveHoriz);
					}
				}
			}
			else if (newHit != null)
			{ // mouse hovering over a selectable component
				SetCursor(IsVertical ? Cursors.NoMoveVert : Cursors.NoMoveHoriz);
			}
			else if (UserInteractive.MovementLock == this || HitTest(e.Location))
			{ // show hand cursor if color scale component is being dragged or it's mouse is hovering over it
				SetCursor(Cursors.Hand);
			}

			if (UserInteractive.MovementLock == this)
			{
				if (_hitComponent != null)
				{ // change min/max values based on the dragging of one of the markers and whether scale is being rendered as vertical or horizontal
					var hasSameOffset = IsVertical
						? Math.Abs(_lastPoint.Y - e.Y) < double.Epsilon
						: Math.Abs(_lastPoint.X - e.X) < double.Epsilon;
					// Movement only across the scale is ignored, and _lastPoint is left where it
					// was.
					if (hasSameOffset)
					{
						return;
					}
					// Custom keeps AdjustMinMaxValues from overwriting the dragged values.
					RangeType = ScaleRangeType.Custom;
					var valueRange = Math.Max(MaxValue - MinValue, 0.1f); // min offset divider is at least 0.1 value
					// The change grows exponentially with distance. With range 2, 10 px toward max
					// adds (1.01^10 - 1) * 2 ≈ 0.209, and 10 px back subtracts about 0.189.
					// Rightward or upward (smaller Y) movement counts as positive.
					var valueOffset = (float)Math.Pow(1.01f, IsVertical ? _lastPoint.Y - e.Y : e.X - _lastPoint.X) - 1;
					if (newHit == _minControlMarker)
					{
						MinValue += valueOffset * valueRange;
						MinValue = Math.Min(MinValue, MaxValue);
						// Clamped to at most MaxValue and floored to 0.001; max is clamped to at
						// least MinValue and ceiled, so rounding widens the range rather than
						// narrowing it.
						MinValue = (float)Math.Floor(MinValue * 1000) * 0.001f;
					}
					else
					{
						MaxValue += valueOffset * valueRange;
						MaxValue = Math.Max(MinValue, MaxValue);
						MaxValue = (float)Math.Ceiling(MaxValue * 1000) * 0.001f;
					}
					_lastPoint = e.Location;
					_minMaxModified = true;

					OnScaleChanged();
					AutoRefreshWindow();
				}
				else
				{ // the whole scale is being dragged, re-render scale with new offset
					// The pointer is kept inside the window with an Offset margin, and the scale
					// moves by the clamped delta.
					var newPoint = ClampPointCoordsToWindow(e.Location, Offset);
					if (Math.Abs(_lastPoint.X - newPoint.X) < double.Epsilon
					    && Math.Abs(_lastPoint.Y - newPoint.Y) < double.Epsilon)
					{ // no movement, no render
						return;
					}
					Position -= new SizeF(_lastPoint.X - newPoint.X, _lastPoint.Y - newPoint.Y);
					_lastPoint = newPoint;
					OffsetPositionAndUpdateAnchorSettings();
					UserInteractive.RefreshWindow();
				}
			}
		}

		protected override void OnMouseUp(object sender, CanvasMouseEventArgs e)
		{
			// Each lock is released only if this HUD owns it, so locks held by other HUDs survive.
			if (UserInteractive.SelectionLock == this)
			{ // free selection lock
				UserInteractive.SelectionLock = null;
			}
			if (UserInteractive.MovementLock == this)
			{ // only free movement lock if owned by this HUD
				UserInteractive.MovementLock = null;
				
				if (_hitComponent is MarkerComponent castComponent)
				{ // set proper marker states and toggle display for color scale
					castComponent.Grabbed = false;
					UserInteractive.RefreshWindow();
				}

				_hitComponent = null;
				_minMaxModified = false;
			}
		}

		/// <summary>
		/// Clicking a marker that was not dragged toggles the range type: Global becomes Local, and
		/// Local or Custom becomes Global. A right click on the body rotates the scale by 90
		/// degrees.
		/// </summary>
		protected override void OnMouseClick(object sender, CanvasMouseEventArgs e)
		{
			if (UserInteractive.SelectionLock != null
			    && UserInteractive.SelectionLock != this)
			{ // do not work with selection if locked by another component
				return;
			}

			var hitComponent = _hitComponent ?? GetHitComponentIfAny(e.Location);
			if (hitComponent != null
			    && !_minMaxModified)
			{ // mouse clicked on color scale markers, toggle scale adaptation option
				UserInteractive.SelectionLock = this;
				RangeType = RangeType == ScaleRangeType.Global ? ScaleRangeType.Local : ScaleRangeType.Global;
				AdjustMinMaxValues();

				OnScaleChanged();
				AutoRefreshWindow();
			}
			else if (e.Button == MouseButtons.Right)
			{ // mouse button right, rotate scale HUD 90 degrees
				if (UserInteractive.SelectionLock == this || HitTest(e.Location))
				{ // do not work with selection if locked by another component
					UserInteractive.SelectionLock = this;

					// When exactly one of Left/Top is set and the case below matches, XOR swaps
					// that flag for the other. For example, a vertical scale anchored Left becomes
					// anchored Top.
					if (Anchor.HasFlag(AnchorStyles.Left) != Anchor.HasFlag(AnchorStyles.Top))
					{
						if ((Anchor.HasFlag(AnchorStyles.Left) && !Anchor.HasFlag(AnchorStyles.Bottom) && IsVertical)
							|| (Anchor.HasFlag(AnchorStyles.Top) && !Anchor.HasFlag(AnchorStyles.Right) && !IsVertical))
						{ // special handling needed for this one case
							Anchor ^= AnchorStyles.Top | AnchorStyles.Left;
						}
					}
					// The same swap for Right/Bottom. The default horizontal Bottom anchor becomes
					// Right, and a vertical Right becomes Bottom.
					if (Anchor.HasFlag(AnchorStyles.Right) != Anchor.HasFlag(AnchorStyles.Bottom))
					{
						if ((Anchor.HasFlag(AnchorStyles.Right) && !Anchor.HasFlag(AnchorStyles.Top) && IsVertical)
							|| (Anchor.HasFlag(AnchorStyles.Bottom) && !Anchor.HasFlag(AnchorStyles.Left) && !IsVertical))
						{ // special handling needed for this one case
							Anchor ^= AnchorStyles.Bottom | AnchorStyles.Right;
						}
					}

					IsVertical = !IsVertical;

					UpdatePosition();
					OffsetPositionAndUpdateAnchorSettings();
					UserInteractive.RefreshWindow();
				}
			}
		}

		/// <summary>
		/// The min marker is tested first, so if both markers overlap the point, min wins.
		/// </summary>
		private GLComponentBase GetHitComponentIfAny(PointF location)
		{
			if (!ControlEnabled)
			{ // don't have to perform any hit test if control is not enabled
				return null;
			}

			if (_minControlMarker.HitTest(location))
			{
				return _minControlMarker;
			}
			if (_maxControlMarker.HitTest(location))
			{
				return _maxControlMarker;
			}

			return null;
		}

		/// <summary>
		/// Inclusive axis-aligned box of AbsoluteSize centered on Position; it ignores
		/// HorizontalOffsetSigned.
		/// </summary>
		private bool HitTest(PointF location)
		{
			var absSize = AbsoluteSize;
			var halfSize = new SizeF(absSize.Width / 2f, absSize.Height / 2f);
			var headLeft = Position.X - halfSize.Width;
			var headRight = Position.X + halfSize.Width;
			var headBottom = Position.Y - halfSize.Height;
			var headTop = Position.Y + halfSize.Height;

			return location.X >= headLeft && location.X <= headRight && location.Y >= headBottom && location.Y <= headTop;
		}

		#endregion

		#region Events and Event Helpers

		public event EventHandler<ScaleChangedEventArgs> ScaleChanged;

		#region Invokers

		private void OnScaleChanged()
		{
			ScaleChanged?.Invoke(this, new ScaleChangedEventArgs(RangeType, MinValue, MaxValue));
		}

		#endregion

		#endregion
	}
}
