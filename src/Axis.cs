/*
 * Maps data values to pixel positions along one chart axis and owns that axis's ticks and label
 * text. The scale comes from one of three places: explicit linear, log or date calls; auto-scaling
 * of a data range through AxisScaler in RefreshLabels; or another axis followed through syncAxis,
 * syncScale or copyAxis with a value * slope + intercept mapping. Ticks live in a sorted map from
 * axis position to LabelFormat. ApplyLabelFormats fills their text from the format rules or from a
 * default number or date format. Coordinate conversion reads the current scale, margins and indent
 * on every call, and any method that follows a sync source recurses into it behind the inSync
 * guard. Layout, drawing and image-map output are handed to an AxisPainter.
 */
namespace ChartDirector
{
	using System;
	using System.Collections.Generic;
	using ChartDirector.Internal;

	/// <summary>
	/// An axis in a Cartesian coordinate system. 
	/// </summary>
	public class Axis
	{
		/// <summary>
		/// Sentinel meaning "no value" across the class: unset fixed limits, ticks that carry only
		/// text, rules that are format rules rather than conditions, and the "no edge" result of
		/// GetIndentEdgeValue.
		/// </summary>
		private const double NoValue = 1.7e+308;

		internal const int XDimension = 1;
		internal const int YDimension = 2;
		internal const int ZDimension = 3;
		internal const int ColorDimension = 4;
		internal DrawArea Area;
		internal BaseChart Chart;
		internal NumberFormatter Formatter;
		private TemplateParser template;
		/// <summary>
		/// Records how the scale was last set: 0 untouched, 1 auto-scaled (possibly with fixed
		/// limits), 2 index range from setLabels, 3 linear, 4 logarithmic, 5 date, 6 synced, 7
		/// copied. RefreshLabels only auto-scales in modes 0 and 1, and for those two modes
		/// GetScaleType reports 3, 4 or 5 from the scaler's type.
		/// </summary>
		private int scaleMode;
		/// <summary>
		/// Chooses how ToCoordinate and ToValue use the sync source: when this flag differs from
		/// the source's, or when it is set, values go through the source's fraction and are placed
		/// along this axis's own length, not the source's.
		/// </summary>
		private bool labelDrawn;
		private double fixedMax;
		private double fixedMin;
		private bool reversed; // whether the axis direction is reversed
		/// <summary>
		/// Wanted pixel spacing between major and between minor ticks. A value of 0 or below means
		/// unset, and GetTickSpacing then falls back to the painter's label spacing.
		/// </summary>
		private int majorSpacing;
		private int minorSpacing;
		private double tickIncrement;
		/// <summary>
		/// Axis this one follows. A source value v appears here as v * syncSlope + syncIntercept,
		/// and coordinate lookups invert that mapping before asking the source.
		/// </summary>
		private Axis syncSource;
		private double syncSlope;
		private double syncIntercept;
		/// <summary>
		/// True after syncScale. Only the value mapping is shared: ticks are not copied from the
		/// source, and ToCoordinate spreads the source's fraction over this axis's own length and
		/// margins.
		/// </summary>
		private bool syncScaleOnly;
		/// <summary>
		/// Re-entry guard for every method that recurses into syncSource. If two axes follow each
		/// other, the second visit returns a default (0, or 3 in GetScaleType) instead of recursing
		/// without end.
		/// </summary>
		private bool inSync;
		/// <summary>
		/// Tick shift in value units. Magnitudes between 1E+194 and 1E+206 are read by
		/// GetTickOffsetPx as multiples of 1E+200 of the tick increment rather than as plain
		/// values.
		/// </summary>
		private double tickOffset;
		private double labelOffset;
		private CDMLTable labelTable;
		private bool multiFormat;
		/// <summary>
		/// Axis length in pixels. Both margins are subtracted from it to give the span that values
		/// are spread over.
		/// </summary>
		private int axisLength;
		private int marginTop;
		private int marginBottom;
		/// <summary>
		/// Set to -1 until setIndent is called, then 1 for indented or 0 for not. Only 1 changes
		/// coordinate mapping, range checks and edge ticks.
		/// </summary>
		private int indentMode;
		private AxisPainter painter;
		/// <summary>
		/// Set on the first SyncFromParent call so that later or cyclic calls return at once.
		/// </summary>
		private bool synced;
		private AxisScale scale = new AxisScale();
		private AxisScaler scaler = new AxisScaler();
		/// <summary>
		/// Ticks keyed by axis position in ascending order. Lookups need the exact key, and adding
		/// at an existing position replaces the earlier LabelFormat.
		/// </summary>
		private SortedList<double, LabelFormat> ticks = new SortedList<double, LabelFormat>();
		/// <summary>
		/// Label format rules and conditions in the order they were added; MapFormats evaluates
		/// them front to back.
		/// </summary>
		private List<FormatRule> formatRules = new List<FormatRule>();

		/// <summary>
		/// Starts with no scale (mode 0), no fixed limits, a 100-pixel length and unset tick
		/// spacings. Ticks stay empty until an explicit scale call, RefreshLabels or SyncFromParent
		/// fills them.
		/// </summary>
		internal Axis (BaseChart chart, DrawArea drawArea, NumberFormatter formatter)
		{
			Chart = chart;
			Area = drawArea;
			Formatter = formatter;
			painter = new AxisPainter(drawArea);
			template = new TemplateParser(null, 0);
			scaleMode = 0;
			labelDrawn = false;
			synced = false;
			syncSource = null;
			syncSlope = 0.0;
			syncIntercept = 0.0;
			inSync = false;
			fixedMax = NoValue;
			fixedMin = NoValue;
			reversed = false;
			majorSpacing = -1;
			minorSpacing = -1;
			tickIncrement = 0.0;
			axisLength = 100;
			marginTop = 0;
			marginBottom = 0;
			indentMode = -1;
			labelTable = null;
		}

		/// <summary>
		/// Pins one or both ends of an auto-scaled range. A descending pair is swapped into
		/// ascending order and the axis direction is flipped instead: (10, 0) becomes min 0, max 10
		/// with reversed toggled. The scaler is then told to use no extension (0) on a fixed side
		/// and NoValue on a free side.
		/// </summary>
		private void SetFixedRange (double lowerLimit, double upperLimit)
		{
			if (lowerLimit != NoValue && upperLimit != NoValue && lowerLimit > upperLimit) {
				double temp = lowerLimit;
				lowerLimit = upperLimit;
				upperLimit = temp;
				reversed = !reversed;
			}
			fixedMin = lowerLimit;
			fixedMax = upperLimit;
			scaler.SetGaps(fixedMax == NoValue ? NoValue : 0, 
				fixedMin == NoValue ? NoValue : 0, NoValue);
		}

		/// <summary>
		/// Auto-scales from a data range: fixed limits replace the data ends, and an inverted or
		/// incomplete range leaves the scale and ticks untouched.
		/// </summary>
		private void AutoScaleRange (double minValue, double maxValue)
		{
			if (fixedMax != NoValue) {
				maxValue = fixedMax;
			}
			if (fixedMin != NoValue) {
				minValue = fixedMin;
			}
			if (minValue > maxValue || minValue == NoValue
					|| maxValue == NoValue) {
				return;
			}
			// An axis still set to automatic becomes a date scale only when both ends pass
			// IsChartTime; otherwise it becomes linear. This choice is kept for later calls.
			if (scaler.GetScaleType() == AxisScaler.AutoScale) {
				if (ImageMapUtil.IsChartTime(minValue) && ImageMapUtil.IsChartTime(maxValue)) {
					scaler.SetScaleType(AxisScaler.DateScale);
				} else {
					scaler.SetScaleType(AxisScaler.LinearScale);
				}
			}
			// Tick counts come from the usable pixel span. With length 300, no margins and spacing
			// 50 there are 6 majors; with minorSpacing 10 the next line gives 300 / 6 / 10 = 5
			// minors. Both counts are at least 1.
			int majorCount = Math.Max(1, (axisLength - marginTop - marginBottom) / GetTickSpacing());
			int minorCount = ((minorSpacing <= 0) ? 1 : Math.Max(1, (axisLength - marginTop - marginBottom) / majorCount / minorSpacing));
			AxisScaler.AxisRange range = scaler.ComputeRange(minValue, maxValue, majorCount, minorCount);
			minValue = range.Min;
			maxValue = range.Max;
			switch (scaler.GetScaleType()) {
			case AxisScaler.LogScale :
				scale.SetLogarithmic(minValue, maxValue);
				scaleMode = 4;
				break;
			case AxisScaler.LinearScale :
				scale.SetLinear(minValue, maxValue);
				scaleMode = 3;
				break;
			case AxisScaler.DateScale :
				scale.SetLinear(minValue, maxValue);
				scaleMode = 5;
				break;
			}
			// The scaler's major and minor lists from this ComputeRange become the axis ticks.
			ApplyAutoScale(scaler);
		}

		/// <summary>
		/// Builds ticks for an axis synced to another whose ticks are not copied. It uses this
		/// axis's own mapped min and max with no end extension and no rounding overrides, and keeps
		/// a log scale if the source is logarithmic. It only adds ticks and leaves scale and
		/// scaleMode alone.
		/// </summary>
		private void AutoScaleFromSync ()
		{
			int majorCount = Math.Max(1, (axisLength - marginTop - marginBottom) / 
				GetTickSpacing());
			int minorCount = ((minorSpacing <= 0) ? 1 : 
				Math.Max(1, (axisLength - marginTop - marginBottom) / majorCount / minorSpacing));
			AxisScaler autoScaler = new AxisScaler();
			autoScaler.SetGaps(0.0, 0.0, 0.0);
			autoScaler.SetOverrides(false, false);
			if (syncSource.scaler.GetScaleType() == AxisScaler.LogScale) {
				autoScaler.SetScaleType(AxisScaler.LogScale);
			} else if (ImageMapUtil.IsChartTime(getMinValue())
					&& ImageMapUtil.IsChartTime(getMaxValue())) {
				autoScaler.SetScaleType(AxisScaler.DateScale);
			} else {
				autoScaler.SetScaleType(AxisScaler.LinearScale);
			}
			autoScaler.ComputeRange(getMinValue(), getMaxValue(), majorCount, minorCount);
			ApplyAutoScale(autoScaler);
		}

		/// <summary>
		/// Adds the scaler's ticks, but first inserts a tick at zero when a linear axis got exactly
		/// two majors on opposite sides of zero and no minors. For example, majors -20 and 80 on a
		/// 200-pixel span with tick spacing 30 give min(0.2, 0.8) * 200 = 40 pixels to the nearer
		/// end, which is at least 30, so 0 is added.
		/// </summary>
		internal void ApplyAutoScale(AxisScaler autoScaler)
		{
			double[] majorTicks = autoScaler.GetMajorTicks();
			double[] minorTicks = autoScaler.GetMinorTicks();
			if ((MathUtil.ArrayLength(majorTicks) == 2)
					&& (((majorTicks[0] * majorTicks[1]) < 0))
					&& (MathUtil.ArrayLength(minorTicks) == 0)
					&& autoScaler.GetScaleType() == AxisScaler.LinearScale) {
				double span = majorTicks[1] - majorTicks[0];
				int length = axisLength - marginTop - marginBottom;
				if (Math.Min(-majorTicks[0] / span, majorTicks[1] / span) * length 
					>= GetTickSpacing()) {
					majorTicks = new double[] { majorTicks[0] , 0.0, majorTicks[1] };
				}
			}
			AddTicks(majorTicks, minorTicks);
		}

		/// <summary>
		/// Stores major ticks with flag 8 and minor ticks with flag 13. SyncFromParent tests for
		/// flag 8 when copying ticks. tickIncrement is taken from the first two majors and is 0
		/// with fewer than two; FormatValue and the relative offsets read it.
		/// </summary>
		internal void AddTicks(double[] majorTicks, double[] minorTicks)
		{
			tickIncrement = ((majorTicks.Length > 1)) ? Math.Abs(majorTicks[1] - majorTicks[0]) : 0.0;
			for (int i = 0; i < majorTicks.Length; i++) {
				AddTick(majorTicks[i], majorTicks[i], 8);
			}
			// Minors are added after majors, so a minor at the same position as a major replaces
			// it in the map.
			if (minorTicks != null) {
				for (int i = 0; i < minorTicks.Length; i++) {
					AddTick(minorTicks[i], minorTicks[i], 13);
				}
			}
		}

		/// <summary>
		/// labelDrawn becomes true whatever value is passed; only the painter sees value. From then
		/// on, ToCoordinate and ToValue go through the sync source's fraction.
		/// </summary>
		internal void SetLabelDrawn (bool value)
		{
			labelDrawn = true;
			painter.SetInverted(value);
		}

		/// <summary>
		/// The shorter overloads fill in size 8, angle 0 and the color code -65534, and each
		/// returns the painter's label box so the caller can style it further.
		/// </summary>
		public virtual TextBox setLabelStyle (string font, 
				double fontSize, int fontColor, double fontAngle)
		{
			return painter.ConfigureLabelFont(font, fontSize, fontColor, fontAngle);
		}

		public virtual TextBox setLabelStyle(string font, 
				double fontSize, int fontColor)
		{
			return setLabelStyle(font, fontSize, fontColor, 0.0);
		}
		public virtual TextBox setLabelStyle(string font, 
				double fontSize)
		{
			return setLabelStyle(font, fontSize, -65534, 0.0);
		}

		public virtual TextBox setLabelStyle (string font)
		{
			return setLabelStyle(font, 8.0, -65534, 0.0);
		}

		public virtual TextBox setLabelStyle ()
		{
			return setLabelStyle((string) null, 8.0, -65534, 0.0);
		}

		internal TextBox GetLabelBox ()
		{
			return painter.GetLabelBox();
		}

		/// <summary>
		/// Until setMultiFormat or setFormatCondition has been called, this replaces the single
		/// rule. After either of them it appends another rule with filter 0 and span 1.
		/// </summary>
		public virtual void setLabelFormat (string formatString)
		{
			if (!multiFormat) {
				formatRules.Clear();
			}
			formatRules.Add(new FormatRule(formatString, 0, 1, false));
		}

		/// <summary>
		/// If a tick exists at v, a text-only tick returns its stored text; otherwise v is replaced
		/// by the tick's own value before formatting.
		/// </summary>
		public virtual string getFormattedLabel(double v, 
					string formatString)
		{
			LabelFormat tick = FindTick(v);
			if (tick != null) {
				if ((v = tick.GetValue()) == NoValue)
					return tick.GetText(); 
			}
			// With no format, a value in the checked range gets a date format: date-only when it
			// is a whole multiple of 86400, date and time otherwise.
			if (MathUtil.IsNullOrEmpty(formatString)
					&& v != NoValue && v >= 5.67709344e+10 && 
					v <= 6.93937152e+10) {
				formatString = ((v % 86400.0) == 0) ? "mmm dd, yyyy" : "mmm dd, yyyy hh:nn:ss";
			}
			return Formatter.Format(formatString, v);
		}

		public virtual string getFormattedLabel (double v)
		{
			return getFormattedLabel(v, (string) null);
		}

		/// <summary>
		/// Returns the first rule's format string, which for a condition rule is its operator text;
		/// null when there are no rules.
		/// </summary>
		internal string GetFirstFormat()
		{
			if (formatRules.Count > 0) {
				return formatRules[0].Format;
			}
			return null;
		}

		/// <summary>
		/// Adds two rules in order with the same span and promotion setting, so the first filter
		/// takes priority in MapFormats.
		/// </summary>
		public virtual void setMultiFormat(int filter1, 
					string format1, int filter2, string format2, 
					int labelSpan, bool promoteFirst)
		{
			setMultiFormat(filter1, format1, labelSpan, promoteFirst);
			setMultiFormat(filter2, format2, labelSpan, promoteFirst);
		}

		public virtual void setMultiFormat(int filter1, 
					string format1, int filter2, string format2, 
					int labelSpan)
		{
			setMultiFormat(filter1, format1, filter2, format2, labelSpan, 
				true);
		}

		public virtual void setMultiFormat(int filter1, 
					string format1, int filter2, string format2)
		{
			setMultiFormat(filter1, format1, filter2, format2, 1, true);
		}

		/// <summary>
		/// Switches to multi-format mode and appends a format rule; labelSpan is raised to at least
		/// 1 because MapFormats uses it as a window width.
		/// </summary>
		public virtual void setMultiFormat(int filterId, 
					string formatString, int labelSpan, bool promoteFirst)
		{
			multiFormat = true;
			formatRules.Add(new FormatRule(formatString, filterId, 
				Math.Max(1, labelSpan), promoteFirst));
		}

		public virtual void setMultiFormat(int filterId, 
					string formatString, int labelSpan)
		{
			setMultiFormat(filterId, formatString, labelSpan, true);
		}

		public virtual void setMultiFormat(int filterId, 
					string formatString)
		{
			setMultiFormat(filterId, formatString, 1, true);
		}

		/// <summary>
		/// The setMultiFormat2 overloads behave exactly like the matching setMultiFormat overloads.
		/// </summary>
		public virtual void setMultiFormat2 (int filterId, 
				string formatString, int labelSpan, bool promoteFirst)
		{
			setMultiFormat(filterId, formatString, labelSpan, promoteFirst);
		}

		public virtual void setMultiFormat2 (int filterId, 
				string formatString, int labelSpan)
		{
			setMultiFormat(filterId, formatString, labelSpan, true);
		}

		public virtual void setMultiFormat2 (int filterId, 
				string formatString)
		{
			setMultiFormat(filterId, formatString, 1, true);
		}

		/// <summary>
		/// Adds a condition rule that gates the format rules after it in MapFormats. Multi-format
		/// mode is switched on even when an empty condition or a NoValue operand stops the rule
		/// being added. The one-argument overload uses operand 0.
		/// </summary>
		public virtual void setFormatCondition(string condition, 
					double operand)
		{
			multiFormat = true;
			if (!MathUtil.IsNullOrEmpty(condition) 
					&& operand != NoValue) {
				formatRules.Add(new FormatRule(condition.Trim(), operand));
			}
		}

		public virtual void setFormatCondition(string condition)
		{
			setFormatCondition(condition, 0.0);
		}

		public virtual void setLabelGap(int d)
		{
			painter.SetTickOffset(d);
		}

		public virtual TextBox setTitle(string text, string font, 
					double fontSize, int fontColor)
		{
			return painter.ConfigureTitle(text, font, fontSize, fontColor);
		}

		public virtual TextBox setTitle(string text, string font, 
					double fontSize)
		{
			return setTitle(text, font, fontSize, -65534);
		}

		public virtual TextBox setTitle(string text, string font)
		{
			return setTitle(text, font, 8.0, -65534);
		}

		public virtual TextBox setTitle(string text)
		{
			return setTitle(text, (string) null, 8.0, -65534);
		}

		public virtual void setTitlePos(int alignment, int titleGap)
		{
			painter.SetTitleAlignment(alignment, titleGap);
		}

		public virtual void setTitlePos(int alignment)
		{
			setTitlePos(alignment, 3);
		}

		public virtual void setColors (int axisColor, int labelColor, 
				int titleColor, int tickColor)
		{
			painter.SetColors(axisColor, labelColor, titleColor, tickColor);
		}

		public virtual void setColors (int axisColor, int labelColor, 
				int titleColor)
		{
			setColors(axisColor, labelColor, titleColor, -1);
		}

		public virtual void setColors (int axisColor, int labelColor)
		{
			setColors(axisColor, labelColor, -1, -1);
		}

		public virtual void setColors (int axisColor)
		{
			setColors(axisColor, -65534, -1, -1);
		}

		public virtual void setTickLength (int majorTickLen)
		{
			painter.SetTickLength(majorTickLen);
		}

		public virtual void setTickLength(int majorTickLen, int minorTickLen)
		{
			painter.SetTickLengths(majorTickLen, minorTickLen);
		}

		public virtual void setTickLength2(int majorTickLen, int minorTickLen)
		{
			setTickLength(majorTickLen, minorTickLen);
		}

		public virtual void setTickWidth(int majorTickWidth, int minorTickWidth)
		{
			painter.SetInnerTickLengths(majorTickWidth, minorTickWidth);
		}

		public virtual void setTickWidth(int majorTickWidth)
		{
			setTickWidth(majorTickWidth, -1);
		}

		public virtual void setTickColor(int majorTickColor, int minorTickColor)
		{
			painter.SetMajorTickColors(majorTickColor, minorTickColor);
		}

		public virtual void setTickColor(int majorTickColor)
		{
			setTickColor(majorTickColor, -1);
		}

		public virtual void setWidth (int width)
		{
			painter.SetLineWidth(width);
		}

		/// <summary>
		/// Changes the pixel span used by every coordinate conversion and by the tick-count
		/// estimate in auto-scaling.
		/// </summary>
		public virtual void setLength (int length)
		{
			axisLength = length;
		}

		public virtual void setOffset (int x, int y)
		{
			painter.SetOriginOffset(x, y);
		}

		internal void SetLayoutBoxDefault(int x, int y)
		{
			SetLayoutBox(x, y, 0);
		}

		internal void SetLayoutBox(int x, int y, int flags)
		{
			painter.SetOrigin(x, y, flags);
		}

		internal void SetAlignmentCode(int code)
		{
			painter.SetDirection(code);
		}

		internal int GetAlignmentCode()
		{
			return painter.GetDirection();
		}

		internal bool IsVertical()
		{
			return painter.IsReversedAxis();
		}

		internal void SetPadding(int start, int end)
		{
			painter.SetExcludedRange(start, end);
		}

		internal void SetTickPosition(double value)
		{
			painter.SetViewAngle(value);
		}

		/// <summary>
		/// Set the top and bottom margins of the axis, in pixels.
		/// </summary>
		/// By default, the top and bottom margins of an axis are 0.
		/// @param topMargin the top margin of the axis, in pixels.
		/// @param bottomMargin the bottom margin of the axis, in pixels.
		public virtual void setMargin(int topMargin, int bottomMargin)
		{
			// marginBottom also shifts every coordinate: a value at fraction 0 lands marginBottom
			// pixels from the axis origin, and ToValue subtracts it back.
			marginTop = topMargin;
			marginBottom = bottomMargin;
		}

		public virtual void setMargin (int topMargin)
		{
			setMargin(topMargin, 0);
		}

		public virtual void setTopMargin (int topMargin)
		{
			setMargin(topMargin);
		}

		/// <summary>
		/// Indenting shrinks the mapped span by half a unit at each end and widens InRange by 0.5
		/// on each side, as used for category axes built by setLabels.
		/// </summary>
		public virtual void setIndent (bool indent)
		{
			indentMode = ((indent) ? 1 : 0);
		}

		internal int GetIndentFlag ()
		{
			return indentMode;
		}

		public virtual void setTickOffset (double offset)
		{
			tickOffset = offset;
		}

		/// <summary>
		/// Synced axes with copied ticks take the source's offset times syncSlope. Otherwise a
		/// relative offset becomes a fraction of tickIncrement: 5E+199 with increment 20 gives 0.5
		/// * 20 = 10. Any other value is returned as set.
		/// </summary>
		internal double GetTickOffsetPx ()
		{
			if (syncSource != null && IsSyncedTicks()) {
				if (inSync) {
					return 0.0;
				}
				inSync = true;
				double offset = syncSource.GetTickOffsetPx() * syncSlope;
				inSync = false;
				return offset;
			}
			if (IsRelativeOffset(tickOffset)) {
				return tickOffset / 1E+200 * tickIncrement;
			}
			return tickOffset;
		}

		public virtual void setLabelOffset (double offset)
		{
			labelOffset = offset;
		}

		/// <summary>
		/// Same rules as GetTickOffsetPx, applied to labelOffset.
		/// </summary>
		internal double GetLabelOffsetPx ()
		{
			if (syncSource != null && IsSyncedTicks()) {
				if (inSync) {
					return 0.0;
				}
				inSync = true;
				double offset = syncSource.GetLabelOffsetPx() * syncSlope;
				inSync = false;
				return offset;
			}
			if (IsRelativeOffset(labelOffset)) {
				return labelOffset / 1E+200 * tickIncrement;
			}
			return labelOffset;
		}

		public virtual void setLabelAlignment(int alignment, 
					int minLabelSpace)
		{
			painter.SetMinLabelGap(alignment, minLabelSpace);
		}

		public virtual void setLabelAlignment (int alignment)
		{
			setLabelAlignment(alignment, 3);
		}

		/// <summary>
		/// Selects auto-scaling (mode 1) with the given end extensions and zero affinity. The
		/// shorter overloads default to 0.1, 0.1 and 0.8.
		/// </summary>
		public virtual void setAutoScale(double topExtension, 
					double bottomExtension, double zeroAffinity)
		{
			scaler.SetGaps(topExtension, bottomExtension, zeroAffinity);
			scaleMode = 1;
		}

		public virtual void setAutoScale (double topExtension, 
				double bottomExtension)
		{
			setAutoScale(topExtension, bottomExtension, 0.8);
		}

		public virtual void setAutoScale (double topExtension)
		{
			setAutoScale(topExtension, 0.1, 0.8);
		}

		public virtual void setAutoScale ()
		{
			setAutoScale(0.1, 0.1, 0.8);
		}

		/// <summary>
		/// Sets the scaler's rounding overrides. The internal SetRounding below sets the scaler's
		/// defaults instead, so it cannot undo what a caller sets here.
		/// </summary>
		public virtual void setRounding(bool roundMin, 
					bool roundMax)
		{
			scaler.SetOverrides(roundMin, roundMax);
		}

		internal void SetScaleParams(double topExtension, double bottomExtension, double zeroAffinity)
		{
			scaler.SetDefaultGaps(topExtension, bottomExtension, zeroAffinity);
		}

		internal void SetRounding(bool roundMin, bool roundMax)
		{
			scaler.SetDefaults(roundMin, roundMax);
		}

		internal void SetAxisVisible(bool visible)
		{
			painter.SetAlwaysDraw(visible);
		}

		/// <summary>
		/// True if the painter holds any content or any tick exists.
		/// </summary>
		internal bool HasCustomLabels()
		{
			return (painter.HasContent() || (ticks.Count > 0));
		}

		public virtual void setTickDensity(int majorTickSpacing, 
					int minorTickSpacing)
		{
			majorSpacing = majorTickSpacing;
			minorSpacing = minorTickSpacing;
		}

		public virtual void setTickDensity(int majorTickSpacing)
		{
			setTickDensity(majorTickSpacing, -1);
		}

		/// <summary>
		/// Major tick spacing in pixels, taken from setTickDensity when that value is positive and
		/// from the painter's label spacing otherwise.
		/// </summary>
		internal int GetTickSpacing()
		{
			if (majorSpacing <= 0) {
				return painter.GetLabelSpacing();
			}
			return majorSpacing;
		}

		internal int GetMinorTickSpacing ()
		{
			return minorSpacing;
		}

		public virtual void setMinTickInc (double inc)
		{
			scaler.SetMinValue(inc);
		}

		public virtual void setReverse (bool b)
		{
			reversed = b;
		}

		public virtual void setReverse ()
		{
			setReverse(true);
		}

		/// <summary>
		/// True when getMinValue exceeds getMaxValue, which is how a reversed axis reports its
		/// ends.
		/// </summary>
		internal bool IsReversedRange()
		{
			return getMinValue() > getMaxValue();
		}

		/// <summary>
		/// Thins existing labels by their order in the tick map, not by value. Ticks at major-step
		/// positions stay untouched. Skipped ticks that fall on a minor step get flag 5; the rest
		/// get flag 6.
		/// </summary>
		public virtual void setLabelStep(int majorTickStep, int minorTickStep, 
					int majorTickOffset, int minorTickOffset)
		{
			// -2147483647 marks "not given" and makes the minor offset follow the major one.
			if (minorTickOffset == -2147483647) {
				minorTickOffset = majorTickOffset;
			}
			majorTickStep = Math.Max(1, majorTickStep);
			majorTickOffset = MathUtil.b(majorTickOffset, majorTickStep);
			if (minorTickStep > 0) {
				if (minorTickOffset < 0) {
					minorTickOffset = majorTickOffset;
				}
				minorTickOffset %= minorTickStep;
			}
			int index = -1;
			// For example, majorTickStep 3, offset 0 and minorTickStep 1 leave indices 0, 3 and 6
			// as they are and give flag 5 to every other index.
			foreach (KeyValuePair<double, LabelFormat> entry in ticks) {
				index++;
				if ((index - majorTickOffset) % majorTickStep != 0) {
					int flag;
					if (minorTickStep > 0 && 
							(index - minorTickOffset) % minorTickStep == 0) {
						flag = 5;
					} else {
						flag = 6;
					}
					entry.Value.AddFlags(flag);
				}
			}
		}

		public virtual void setLabelStep(int majorTickStep, 
					int minorTickStep, int majorTickOffset)
		{
			setLabelStep(majorTickStep, minorTickStep, majorTickOffset, 
						-2147483647);
		}

		public virtual void setLabelStep(int majorTickStep, 
					int minorTickStep)
		{
			setLabelStep(majorTickStep, minorTickStep, 0, 
						-2147483647);
		}

		public virtual void setLabelStep (int majorTickStep)
		{
			setLabelStep(majorTickStep, 0, 0, -2147483647);
		}

		/// <summary>
		/// Puts one label per index 0 .. n-1 on a linear range of that size (mode 2). An empty or
		/// null label removes the tick at its index, and an empty array leaves the axis unchanged.
		/// Returns the painter's label box.
		/// </summary>
		public virtual TextBox setLabels (string[] labels)
		{
			labels = Chart.filterData(labels);
			if (labels != null && labels.Length != 0) {
				SetLinearRange(0.0, labels.Length - 1);
				for (int i = 0; i < labels.Length; i++) {
					SetTickLabel(i, labels[i]);
				}
			}
			return painter.GetLabelBox();
		}

		/// <summary>
		/// Like the string form, but each index stores a number. A NoValue entry removes its tick,
		/// and a non-empty format pre-renders the text through FormatValue.
		/// </summary>
		public virtual TextBox setLabels(double[] labels, 
					string formatString)
		{
			labels = Chart.filterData(labels);
			if (labels != null && labels.Length != 0) {
				SetLinearRange(0.0, labels.Length - 1);
				for (int i = 0; i < labels.Length; i++) {
					LabelFormat tick = AddTick(i, labels[i], 0);
					if (tick != null && 
							!MathUtil.IsNullOrEmpty(formatString)) {
						tick.ParseText(FormatValue(labels[i], formatString));
					}
				}
			}
			return painter.GetLabelBox();
		}

		public virtual TextBox setLabels(double[] labels)
		{
			return setLabels(labels, (string) null);
		}

		public virtual TextBox setLabels2(double[] labels, 
					string formatString)
		{
			return setLabels(labels, formatString);
		}

		public virtual TextBox setLabels2 (double[] labels)
		{
			return setLabels(labels);
		}

		/// <summary>
		/// DateTime labels are converted with Chart.CTime and then follow the numeric path.
		/// </summary>
		public virtual void setLabels(System.DateTime[] labels, 
					string formatString)
		{
			setLabels(ChartDirector.Chart.CTime(labels), formatString);
		}

		public virtual void setLabels (System.DateTime[] labels)
		{
			setLabels(labels, (string) null);
		}

		public virtual void setLabels2(System.DateTime[] labels, 
					string formatString)
		{
			setLabels(labels, formatString);
		}

		public virtual void setLabels2(System.DateTime[] labels)
		{
			setLabels(labels);
		}

		/// <summary>
		/// Builds a table of the visible labels with one cell per tick that passes GetTableTick. It
		/// first turns on indenting with a half-step tick offset and runs ApplyLabelFormats so tick
		/// text exists. The table is kept for getLabelTable.
		/// </summary>
		public virtual CDMLTable makeLabelTable()
		{
			setIndent(true);
			setTickOffset(0.5);
			ApplyLabelFormats();
			double[] tickValues = getTicks();
			int count = 0;
			for (int i = 0; i < tickValues.Length; i++) {
				if (GetTableTick(tickValues[i]) != null) {
					count++;
				}
			}
			if (IsVertical()) {
				labelTable = new CDMLTable(Area, 1, count);
				labelTable.getColStyle(0).setText("*!0");
				int row = 0;
				for (int i = 0; i < tickValues.Length; i++) {
					// Vertical tables list rows from the top down, so values are taken largest
					// first unless the range is reversed; horizontal tables take them smallest
					// first.
					double value = tickValues[IsReversedRange() ? i : tickValues.Length - i - 1];
					LabelFormat tick = GetTableTick(value);
					if (tick != null) {
						labelTable.setText(0, row, tick.GetText());
						labelTable.getRowStyle(row++).setText("*!" + MathUtil.b(value));
					}
				}
			} else {
				labelTable = new CDMLTable(Area, count, 1);
				labelTable.getRowStyle(0).setText("*!0");
				int col = 0;
				for (int i = 0; i < tickValues.Length; i++) {
					double value = tickValues[IsReversedRange() ? tickValues.Length - i - 1 : i];
					LabelFormat tick = GetTableTick(value);
					if (tick != null) {
						labelTable.setText(col, 0, tick.GetText());
						labelTable.getColStyle(col++).setText("*!" + MathUtil.b(value));
					}
				}
			}
			return labelTable;
		}

		/// <summary>
		/// A tick qualifies for the label table when its position plus labelOffset is in range, it
		/// lacks flag 4 and it has non-empty text.
		/// </summary>
		private LabelFormat GetTableTick(double value) 
		{
			if (!InRange(value + labelOffset)) {
				return null;
			}
			LabelFormat tick = FindTick(value);
			if (tick == null || tick.HasFlag(4) 
					|| MathUtil.IsNullOrEmpty(tick.GetText())) {
				return null;
			}
			return tick;
		}

		public virtual CDMLTable getLabelTable()
		{
			return labelTable;
		}

		/// <summary>
		/// Sets a plain linear range without touching ticks and marks it as mode 2, so
		/// RefreshLabels will not auto-scale over it.
		/// </summary>
		internal void SetLinearRange(double lowerLimit, double upperLimit)
		{
			scale.SetLinear(lowerLimit, upperLimit);
			scaleMode = 2;
		}

		/// <summary>
		/// Only selects the scaler's scale type, plus an optional label format; limits and ticks
		/// come later from auto-scaling.
		/// </summary>
		public virtual void setLinearScale (string formatString)
		{
			scaler.SetScaleType(AxisScaler.LinearScale);
			if (!MathUtil.IsNullOrEmpty(formatString)) {
				setLabelFormat(formatString);
			}
		}

		public virtual void setLinearScale ()
		{
			setLinearScale((string) null);
		}

		public virtual void setLinearScale3 (string formatString)
		{
			setLinearScale(formatString);
		}

		public virtual void setLinearScale3 ()
		{
			setLinearScale();
		}

		/// <summary>
		/// Replaces all ticks with labels spread evenly from lowerLimit to upperLimit: 0 to 100
		/// with five labels gives 0, 25, 50, 75 and 100. A single label sits at lowerLimit.
		/// </summary>
		public virtual void setLinearScale(double lowerLimit, double upperLimit, 
					string[] labels)
		{
			scale.SetLinear(lowerLimit, upperLimit);
			scaleMode = 3;
			ClearTicks();
			if (labels != null) {
				double step = (upperLimit - lowerLimit) / Math.Max(1, labels.Length 
									- 1);
				for (int i = 0; i < labels.Length; i++) {
					SetTickLabel(lowerLimit + step * i, labels[i]);
				}
			}
		}

		public virtual void setLinearScale2 (double lowerLimit, 
				double upperLimit, string[] labels)
		{
			setLinearScale(lowerLimit, upperLimit, labels);
		}

		/// <summary>
		/// With both limits and a non-zero increment, the scale is fixed and ticks are generated.
		/// Otherwise the limits given are pinned and the rest is auto-scaled.
		/// </summary>
		public virtual void setLinearScale(double lowerLimit, 
					double upperLimit, double majorTickInc, 
					double minorTickInc)
		{
			// Falls back to auto-scaling with fixed ends. Zero affinity is set to 0 only when a
			// single lower limit is at or above zero, or a single upper limit is at or below zero;
			// otherwise NoValue is passed.
			if (lowerLimit == NoValue || 
					upperLimit == NoValue || 
					majorTickInc == 0.0) {
				SetFixedRange(lowerLimit, upperLimit);
				scaleMode = 1;
				scaler.SetScaleType(AxisScaler.LinearScale);
				if (lowerLimit != NoValue && 
						upperLimit != NoValue) {
					scaler.SetGaps(0, 0, 0);
				} else if (lowerLimit != NoValue) {
					scaler.SetGaps(NoValue, 0, lowerLimit >= 0
					? 0 : NoValue);
				} else if (upperLimit != NoValue) {
					scaler.SetGaps(0, NoValue, 
							upperLimit <= 0 ? 0 : NoValue);
				}
				return;
			}
			scale.SetLinear(lowerLimit, upperLimit);
			scaleMode = 3;
			if (majorTickInc != NoValue) {
				// Unless scaler.ResolveFlag(true, true) holds, ticks start at lowerLimit minus its
				// remainder: 7 with increment 5 starts at 5. C# % keeps the sign of the dividend,
				// so -7 starts at -5. Nothing is added when the generator reports failure.
				double start = scaler.ResolveFlag(true, true) ? lowerLimit : 
							lowerLimit - lowerLimit % majorTickInc;
				LinearTickGenerator generator = new LinearTickGenerator();
				if (generator.GenerateTicks(lowerLimit, upperLimit, start, 
						majorTickInc, minorTickInc)) {
					AddTicks(generator.MajorTicks(), generator.MinorTicks());
				}
			}
		}

		public virtual void setLinearScale(double lowerLimit, 
					double upperLimit, double majorTickInc)
		{
			setLinearScale(lowerLimit, upperLimit, majorTickInc, 0);
		}

		public virtual void setLinearScale (double lowerLimit, 
				double upperLimit)
		{
			setLinearScale(lowerLimit, upperLimit, 0, 0);
		}

		public virtual void setLogScale (string formatString)
		{
			scaler.SetScaleType(AxisScaler.LogScale);
			if (!MathUtil.IsNullOrEmpty(formatString)) {
				setLabelFormat(formatString);
			}
		}

		public virtual void setLogScale ()
		{
			setLogScale((string) null);
		}

		public virtual void setLogScale3 (string formatString)
		{
			setLogScale(formatString);
		}

		public virtual void setLogScale3 ()
		{
			setLogScale();
		}

		/// <summary>
		/// Both limits must be non-zero and share a sign, or the call does nothing. Labels are
		/// spaced evenly in log terms: 1 to 1000 with four labels gives 1, 10, 100 and 1000.
		/// </summary>
		public virtual void setLogScale(double lowerLimit, double upperLimit, 
					string[] labels)
		{
			if (lowerLimit * upperLimit <= 0.0) {
				return;
			}
			scale.SetLogarithmic(lowerLimit, upperLimit);
			scaleMode = 4;
			ClearTicks();
			if (labels != null) {
				double step = Math.Log(upperLimit / lowerLimit) 
								/ Math.Max(1, labels.Length - 1);
				for (int i = 0; i < labels.Length; i++) {
					SetTickLabel(lowerLimit * Math.Exp(step * i), labels[i]);
				}
			}
		}

		public virtual void setLogScale2 (double lowerLimit, double upperLimit, 
				string[] labels)
		{
			setLogScale(lowerLimit, upperLimit, labels);
		}

		/// <summary>
		/// The fallback path mirrors setLinearScale, except zero affinity is always 0. Explicit
		/// limits must be non-zero with the same sign, and ticks are only generated for a positive,
		/// non-NoValue major increment.
		/// </summary>
		public virtual void setLogScale(double lowerLimit, double upperLimit, 
					double majorTickInc, double minorTickInc)
		{
			if (lowerLimit == NoValue || upperLimit == NoValue 
				|| majorTickInc == 0.0) {
				SetFixedRange(lowerLimit, upperLimit);
				scaleMode = 1;
				scaler.SetScaleType(AxisScaler.LogScale);
				scaler.SetGaps(upperLimit == NoValue
						? NoValue : 0, lowerLimit == NoValue
						? NoValue : 0, 0);
				return;
			}
			if (lowerLimit * upperLimit <= 0.0) {
				return;
			}
			scale.SetLogarithmic(lowerLimit, upperLimit);
			scaleMode = 4;
			if (majorTickInc > 0 && 
					majorTickInc != NoValue) {
				// Two negative limits are mirrored to positive values so logarithms exist; the
				// generated ticks are negated back below.
				bool negative = lowerLimit < 0.0 && upperLimit < 0.0;
				if (negative) {
					lowerLimit = -lowerLimit;
					upperLimit = -upperLimit;
				}
				// Increments are converted to log10 steps (a major increment of 10 becomes 1),
				// except the values 1.6e+308 and 1.5e+308, which pass through unchanged. A
				// negative minor increment becomes 0.
				if (minorTickInc < 0.0) {
					minorTickInc = 0.0;
				} else if (minorTickInc != 1.6e+308 && minorTickInc 
					!= 1.5e+308) {
					minorTickInc = Math.Log10(minorTickInc);
				}
				if (majorTickInc != 1.6e+308 && 
						majorTickInc != 1.5e+308) {
					majorTickInc = Math.Log10(majorTickInc);
				}
				// For a descending range only those two special increment values are negated.
				if (lowerLimit > upperLimit) {
					if (majorTickInc == 1.6e+308 ||
							majorTickInc == 1.5e+308) {
						majorTickInc = -majorTickInc;
					}
					if (minorTickInc == 1.6e+308 ||
							minorTickInc == 1.5e+308) {
						minorTickInc = -minorTickInc;
					}
				}
				// The start is log10(lowerLimit): floored for the special increments, otherwise
				// moved back to a multiple of the step unless ResolveFlag holds. For 1 to 1000
				// with step 1 the generator yields 0, 1, 2 and 3.
				double start = Math.Log10(lowerLimit);
				double absInc = Math.Abs(majorTickInc);
				if (absInc == 1.6e+308 || absInc == 1.5e+308) {
					start = Math.Floor(start);
				} else if (!scaler.ResolveFlag(true, true)) {
					start -= start % absInc;
				}
				LogTickGenerator generator = new LogTickGenerator();
				if (generator.GenerateTicks(Math.Log10(lowerLimit), 
						Math.Log10(upperLimit), start, majorTickInc, 
						minorTickInc)) {
					double[] majorTicks = generator.MajorTicks();
					double[] minorTicks = generator.MinorTicks();
					// Converts generated positions back from log space: 0, 1, 2 and 3 become 1,
					// 10, 100 and 1000.
					for (int i = 0; i < majorTicks.Length; i++) {
						majorTicks[i] = Math.Pow(10, majorTicks[i]);
					}
					for (int i = 0; i < minorTicks.Length; i++) {
						minorTicks[i] = Math.Pow(10, minorTicks[i]);
					}
					if (negative) {
						for (int i = 0; i < majorTicks.Length; i++) {
							majorTicks[i] = -majorTicks[i];
						}
						for (int i = 0; i < minorTicks.Length; i++) {
							minorTicks[i] = -minorTicks[i];
						}
					}
					AddTicks(majorTicks, minorTicks);
				}
			}
		}

		public virtual void setLogScale(double lowerLimit, double upperLimit, 
					double majorTickInc)
		{
			setLogScale(lowerLimit, upperLimit, majorTickInc, 0);
		}

		public virtual void setLogScale (double lowerLimit, double upperLimit)
		{
			setLogScale(lowerLimit, upperLimit, 0, 0);
		}

		public virtual void setDateScale (string formatString)
		{
			scaler.SetScaleType(AxisScaler.DateScale);
			if (!MathUtil.IsNullOrEmpty(formatString)) {
				setLabelFormat(formatString);
			}
		}

		public virtual void setDateScale ()
		{
			setDateScale((string) null);
		}

		public virtual void setDateScale3 (string formatString)
		{
			setDateScale(formatString);
		}

		public virtual void setDateScale3 ()
		{
			setDateScale();
		}

		/// <summary>
		/// Lays the labels out exactly as setLinearScale does, then marks the axis as a date scale
		/// (mode 5).
		/// </summary>
		public virtual void setDateScale(double lowerLimit, double upperLimit, 
					string[] labels)
		{
			setLinearScale(lowerLimit, upperLimit, labels);
			scaleMode = 5;
		}

		public virtual void setDateScale2 (double lowerLimit, double upperLimit, 
					string[] labels)
		{
			setDateScale(lowerLimit, upperLimit, labels);
		}

		public virtual void setDateScale (System.DateTime lowerLimit, 
				System.DateTime upperLimit, string[] labels)
		{
			setDateScale(ChartDirector.Chart.CTime(lowerLimit), ChartDirector.Chart.CTime(upperLimit), 
						labels);
		}

		public virtual void setDateScale2(System.DateTime lowerLimit, 
					System.DateTime upperLimit, string[] labels)
		{
			setDateScale(lowerLimit, upperLimit, labels);
		}

		/// <summary>
		/// Same structure as the linear version, but the fallback sets no scaler gaps. Tick starts
		/// are floored with ChartTimeMath.FloorToInterval and ticks come from a TimeTickGenerator.
		/// </summary>
		public virtual void setDateScale(double lowerLimit, double upperLimit, 
					double majorTickInc, double minorTickInc)
		{
			if (lowerLimit == NoValue || upperLimit == NoValue 
					|| majorTickInc == 0.0) {
				SetFixedRange(lowerLimit, upperLimit);
				scaleMode = 1;
				scaler.SetScaleType(AxisScaler.DateScale);
				return;
			}
			scale.SetLinear(lowerLimit, upperLimit);
			scaleMode = 5;
			if (majorTickInc != NoValue) {
				double start = scaler.ResolveFlag(true, true) ? lowerLimit : 
						ChartTimeMath.FloorToInterval(lowerLimit, majorTickInc);
				TimeTickGenerator generator = new TimeTickGenerator();
				if (generator.GenerateTicks(lowerLimit, upperLimit, start, majorTickInc, 
						minorTickInc)) {
					AddTicks(generator.MajorTicks(), generator.MinorTicks());
				}
			}
		}

		public virtual void setDateScale(double lowerLimit, double upperLimit, 
					double majorTickInc)
		{
			setDateScale(lowerLimit, upperLimit, majorTickInc, 0);
		}

		public virtual void setDateScale (double lowerLimit, double upperLimit)
		{
			setDateScale(lowerLimit, upperLimit, 0, 0);
		}

		public virtual void setDateScale(System.DateTime lowerLimit, 
					System.DateTime upperLimit, double majorTickInc, 
					double minorTickInc)
		{
			setDateScale(ChartDirector.Chart.CTime(lowerLimit), ChartDirector.Chart.CTime(upperLimit), 
						majorTickInc, minorTickInc);
		}

		public virtual void setDateScale(System.DateTime lowerLimit, 
					System.DateTime upperLimit, double majorTickInc)
		{
			setDateScale(lowerLimit, upperLimit, majorTickInc, 0);
		}

		public virtual void setDateScale(System.DateTime lowerLimit, 
					System.DateTime upperLimit)
		{
			setDateScale(lowerLimit, upperLimit, 0, 0);
		}

		/// <summary>
		/// Makes this axis follow axis's values through slope and intercept, with ticks copied when
		/// IsSyncedTicks holds. Passing this axis itself, or null, clears the link and returns to
		/// auto-scaling (mode 1). With slope 2 and intercept 10, a source running 0 to 100 shows
		/// here as 10 to 210.
		/// </summary>
		public virtual void syncAxis(Axis axis, double slope, 
					double intercept)
		{
			if ((object)axis == (object)this) {
				axis = null;
			}
			syncSource = axis;
			syncSlope = slope;
			syncIntercept = intercept;
			syncScaleOnly = false;
			scaleMode = (axis == null) ? 1 : 6;
		}

		public virtual void syncAxis(Axis axis, double slope)
		{
			syncAxis(axis, slope, 0);
		}

		public virtual void syncAxis (Axis axis)
		{
			syncAxis(axis, 1, 0);
		}

		/// <summary>
		/// Like syncAxis, but only the value mapping is shared: no ticks are copied, and positions
		/// are laid out along this axis's own length.
		/// </summary>
		public virtual void syncScale(Axis axis, double slope, 
					double intercept)
		{
			syncAxis(axis, slope, intercept);
			syncScaleOnly = true;
		}

		public virtual void syncScale(Axis axis, double slope)
		{
			syncScale(axis, slope, 0);
		}

		public virtual void syncScale (Axis axis)
		{
			syncScale(axis, 1, 0);
		}

		/// <summary>
		/// Links to another axis with an identity mapping in mode 7; SyncFromParent then clones all
		/// of the source's ticks, hidden ones included.
		/// </summary>
		public virtual void copyAxis (Axis axis)
		{
			if ((object)axis == (object)this) {
				axis = null;
			}
			syncSource = axis;
			syncSlope = 1;
			syncIntercept = 0;
			scaleMode = (axis == null) ? 1 : 7;
		}

		/// <summary>
		/// Marks are held and drawn by the painter; the shorter overloads default the font size to
		/// 8 and pass null text and font.
		/// </summary>
		public virtual Mark addMark(double value, int lineColor, 
					string text, string font, double fontSize)
		{
			return painter.AddMark(Area, this, value, lineColor, text, font,
				fontSize);
		}

		public virtual Mark addMark(double value, int lineColor, 
					string text, string font)
		{
			return addMark(value, lineColor, text, font, 8.0);
		}

		public virtual Mark addMark (double value, int lineColor, string text)
		{
			return addMark(value, lineColor, text, (string) null, 8.0);
		}

		public virtual Mark addMark (double value, int lineColor)
		{
			return addMark(value, lineColor, (string) null,
				(string) null, 8.0);
		}

		internal Mark GetMarkAt (int index)
		{
			return painter.GetMark(index);
		}

		public virtual void addZone(double startValue, 
					double endValue, int color)
		{
			painter.AddBand(startValue, endValue, color);
		}

		/// <summary>
		/// Rounds the coordinate to whole pixels. Vertical axes negate before and after rounding,
		/// so halfway values round the opposite way from horizontal ones.
		/// </summary>
		internal int ToPixel (double value)
		{
			if (IsVertical()) {
				return -(int)MathUtil.Round(-ToCoordinate(value));
			}
			return (int)MathUtil.Round(ToCoordinate(value));
		}

		/// <summary>
		/// Converts a value to a pixel offset from the axis origin. A fully synced axis asks its
		/// source after undoing the mapping: with slope 2 and intercept 10, value 110 becomes
		/// source value 50. Otherwise the value goes through a scale fraction, reversal and indent,
		/// then is spread over the usable span.
		/// </summary>
		internal double ToCoordinate (double value)
		{
			// Independent means this axis uses its own length and margins even though it follows a
			// source: either syncScale was used or labelDrawn differs from the source's.
			bool independent = syncScaleOnly || (((syncSource != null) && (labelDrawn != syncSource.labelDrawn)));
			if (syncSource != null && !independent) {
				if (inSync) {
					return 0.0;
				}
				inSync = true;
				double coordinate = syncSource.ToCoordinate((value - syncIntercept) / syncSlope);
				inSync = false;
				return coordinate;
			}
			double fraction = independent ? ToSourceFraction(value) : scale.ToFraction(value);
			if (reversed) {
				fraction = 1.0 - fraction;
			}
			// Indenting moves the ends in by half a unit: with a range of 4, fraction 0 becomes
			// 0.5 / 5 = 0.1 and fraction 1 becomes 4.5 / 5 = 0.9.
			if (indentMode == 1) {
				double range = Math.Abs(getMaxValue() - getMinValue());
				fraction = ((0.5 + fraction * range) / (1 + range));
			}
			// With length 300 and margins 20 at the top and 10 at the bottom, fraction 0.5 gives
			// 0.5 * 270 + 10 = 145.
			return fraction * (axisLength - marginTop - marginBottom) + marginBottom;
		}

		/// <summary>
		/// Follows the sync chain to the last axis that has its own scale and returns that scale's
		/// fraction for the inversely mapped value.
		/// </summary>
		private double ToSourceFraction (double value)
		{
			if (syncSource != null) {
				if (inSync) {
					return 0.0;
				}
				inSync = true;
				double fraction = syncSource
						.ToSourceFraction((value - syncIntercept) / syncSlope);
				inSync = false;
				return fraction;
			}
			return scale.ToFraction(value);
		}

		/// <summary>
		/// Inverse of ToCoordinate: removes the bottom margin, the indent and the reversal, then
		/// maps the fraction back through the scale. Once labelDrawn is set it resolves the
		/// fraction along the sync chain instead of delegating the whole call to the source.
		/// </summary>
		internal double ToValue (double coordinate)
		{
			if (syncSource != null && !labelDrawn) {
				if (inSync) {
					return 0.0;
				}
				inSync = true;
				double value = syncSource.ToValue(coordinate) * syncSlope
						+ syncIntercept;
				inSync = false;
				return value;
			}
			double fraction = (coordinate - marginBottom)
					/ (axisLength - marginTop - marginBottom);
			if (indentMode == 1) {
				double range = Math.Abs(getMaxValue() - getMinValue());
				// Inverse of the indent step: with a range of 4, fraction 0.1 gives (0.1 * 5 -
				// 0.5) / 4 = 0.
				fraction = (fraction * (1 + range) - 0.5) / range;
			}
			if (reversed) {
				fraction = 1 - fraction;
			}
			if (!labelDrawn) {
				return scale.FromFraction(fraction);
			}
			return FromSourceFraction(fraction);
		}

		/// <summary>
		/// Turns a fraction into a value on the root axis's scale, then applies each link's slope
		/// and intercept on the way back.
		/// </summary>
		private double FromSourceFraction (double fraction)
		{
			if (syncSource != null) {
				if (inSync) {
					return 0;
				}
				inSync = true;
				double value = syncSource
						.FromSourceFraction(fraction) * syncSlope + syncIntercept;
				inSync = false;
				return value;
			}
			return scale.FromFraction(fraction);
		}

		/// <summary>
		/// Returns how far the laid-out axis extends past its origin on the side given by its
		/// direction code, never less than 0. Unlisted directions return 0.
		/// </summary>
		public virtual int getThickness ()
		{
			DataBounds bounds = GetBounds();
			switch (painter.GetDirection()) {
			case 4 :
				return Math.Max(0, -bounds.MinX);
			case 6 :
				return Math.Max(0, bounds.MaxX);
			case 8 :
				return Math.Max(0, -bounds.MinY);
			case 2 :
				return Math.Max(0, bounds.MaxY);
			}
			return 0;
		}

		internal int GetLabelSize ()
		{
			return painter.GetLineWidth();
		}

		internal int GetLength()
		{
			return axisLength;
		}

		/// <summary>
		/// Runs the painter's layout without a draw area to get the axis extent; RenderAxis runs
		/// the same layout with the real area.
		/// </summary>
		internal DataBounds GetBounds()
		{
			return painter.LayoutAxis(this, (DrawArea)null);
		}

		internal int GetLeft()
		{
			return painter.GetX();
		}

		internal int GetTop()
		{
			return painter.GetY();
		}

		public virtual int getX ()
		{
			return GetLeft();
		}

		public virtual int getY ()
		{
			return GetTop();
		}

		public virtual int getAlignment ()
		{
			return painter.GetDirection();
		}

		/// <summary>
		/// A synced axis returns the source minimum through the slope and intercept. Otherwise a
		/// reversed axis reports the scale's maximum here, which is what IsReversedRange detects.
		/// </summary>
		public virtual double getMinValue()
		{
			if (syncSource != null) {
				if (inSync) {
					return 0.0;
				}
				inSync = true;
				double value = syncSource.getMinValue() * syncSlope + syncIntercept;
				inSync = false;
				return value;
			}
			if (reversed) {
				return scale.Max();
			}
			return scale.Min();
		}

		public virtual double getMaxValue()
		{
			if (syncSource != null) {
				if (inSync) {
					return 0.0;
				}
				inSync = true;
				double value = syncSource.getMaxValue() * syncSlope + syncIntercept;
				inSync = false;
				return value;
			}
			if (reversed) {
				return scale.Min();
			}
			return scale.Max();
		}

		/// <summary>
		/// In indent mode the accepted range is widened by 0.5 at each end so half-unit tick
		/// offsets stay inside. Both forms pass a tolerance of 0.0001.
		/// </summary>
		internal bool InRange(double value)
		{
			if (indentMode == 1) {
				return MathUtil.a(Math.Min(getMinValue(), getMaxValue()) - 0.5, 
					value, Math.Max(getMinValue(), getMaxValue()) + 0.5, 0.0001);
			}
			return MathUtil.a(getMinValue(), value, getMaxValue(), 0.0001);
		}

		internal bool IsRelativeOffset (double value)
		{
			return MathUtil.IsBetween(1E+194, Math.Abs(value), 1E+206);
		}

		/// <summary>
		/// With indenting on and a tick offset of exactly +0.5 or -0.5, returns the lower or upper
		/// end of the range. The tick routines then add an extra tick at that end so the outer band
		/// is closed. Otherwise it returns NoValue.
		/// </summary>
		internal double GetIndentEdgeValue ()
		{
			double offset = GetTickOffsetPx();
			if (GetIndentFlag() == 1 && offset == 0.5) {
				return Math.Min(getMaxValue(), getMinValue());
			}
			if (GetIndentFlag() == 1 && offset == -0.5) {
				return Math.Max(getMaxValue(), getMinValue());
			}
			return NoValue;
		}

		internal int GetScaleKind ()
		{
			return scaleMode;
		}

		/// <summary>
		/// Follows the sync chain to its root. A root in mode 0 or 1 reports 5, 4 or 3 from the
		/// scaler's type; any other mode is returned as the scale type.
		/// </summary>
		internal int GetScaleType()
		{
			if (syncSource != null) {
				if (inSync) {
					return 3;
				}
				inSync = true;
				int type = syncSource.GetScaleType();
				inSync = false;
				return type;
			}
			int mode = GetScaleKind();
			if (mode == 0 || mode == 1) {
				int scaleType = scaler.GetScaleType();
				if (scaleType == AxisScaler.DateScale) {
					return 5;
				}
				if (scaleType == AxisScaler.LogScale) {
					return 4;
				}
				return 3;
			}
			return mode;
		}

		internal bool IsLogScale()
		{
			return GetScaleType() == 4;
		}

		public virtual double[] getTicks()
		{
			return GetTickValues(false);
		}

		/// <summary>
		/// With includeAll every stored position is returned. Otherwise positions must be in range
		/// and must not have both flag 2 and flag 4.
		/// </summary>
		internal double[] GetTickValues (bool includeAll)
		{
			double[] values = new double[ticks.Count];
			int count = 0;
			double[] result;
			foreach (KeyValuePair<double, LabelFormat> entry in ticks) {
				double pos = entry.Key;
				LabelFormat tick = entry.Value;
				if (includeAll || (InRange(pos) && (!tick.HasFlag(2) || !tick.HasFlag(4)))) {
					values[count++] = pos;
				}
			}
			if (count == values.Length) {
				return values;
			}
			result = new double[count];
			Array.Copy(values, 0, result, 0, count);
			return result;
		}

		/// <summary>
		/// Pixel positions of ticks shifted by tickOffset, skipping flag-2 ticks. Room is reserved
		/// for one extra edge tick, and the array is trimmed when fewer are written.
		/// </summary>
		internal int[] GetTickPixels (bool includeMinor)
		{
			double edge = GetIndentEdgeValue();
			int tickCount = ticks.Count;
			int extra;
			if (edge == NoValue) {
				extra = 0;
			} else {
				extra = 1;
			}
			int[] pixels = new int[tickCount + extra];
			int count = 0;
			int[] result;
			foreach (KeyValuePair<double, LabelFormat> entry in ticks) {
				LabelFormat tick = entry.Value;
				if (!tick.HasFlag(2)) {
					double pos = entry.Key;
					// At the indent edge, a mirrored tick at edge - tickOffset is added before the
					// tick for a positive offset and after it for a negative one, keeping the
					// output in order. With edge 0 and offset 0.5, ticks land at -0.5 and 0.5.
					if (pos == edge && tickOffset > 0.0) {
						pixels[count++] = ToPixel(edge - tickOffset);
					}
					if (InRange(pos + tickOffset)) {
						int pixel = ToPixel(pos + tickOffset);
						if (!tick.HasFlag(1)) {
							pixels[count++] = pixel;
						} else if (includeMinor) {
							// Minor ticks are only emitted when requested, with the sign bit set
							// so callers can tell them from major pixels.
							pixels[count++] = pixel | int.MinValue;
						}
					}
					if (pos == edge && tickOffset < 0.0) {
						pixels[count++] = ToPixel(edge - tickOffset);
					}
				}
			}
			if (count == pixels.Length) {
				return pixels;
			}
			result = new int[count];
			Array.Copy(pixels, 0, result, 0, count);
			return result;
		}

		/// <summary>
		/// Same selection and edge handling as GetTickPixels, but returns value positions with a
		/// parallel array that is true for flag-1 ticks; the result is an object array holding the
		/// double[] and then the bool[].
		/// </summary>
		internal object[] GetTickValuesWithFlags()
		{
			double edge = GetIndentEdgeValue();
			int tickCount = ticks.Count;
			int extra;
			if (edge == NoValue) {
				extra = 0;
			} else {
				extra = 1;
			}
			double[] values = new double[tickCount + extra];
			bool[] minorFlags = new bool[values.Length];
			int count = 0;
			double[] resultValues;
			bool[] resultFlags;
			foreach (KeyValuePair<double, LabelFormat> entry in ticks) {
				LabelFormat tick = entry.Value;
				if (!tick.HasFlag(2)) {
					double pos = entry.Key;
					if (pos == edge && tickOffset > 0.0) {
						values[count] = edge - tickOffset;
						minorFlags[count] = false;
						count++;
					}
					if (InRange(pos + tickOffset)) {
						values[count] = pos + tickOffset;
						minorFlags[count] = tick.HasFlag(1);
						count++;
					}
					if (pos == edge && tickOffset < 0.0) {
						values[count] = edge - tickOffset;
						minorFlags[count] = false;
						count++;
					}
				}
			}
			if (count == values.Length) {
				return new object[] { values, minorFlags };
			}
			resultValues = new double[count];
			Array.Copy(values, 0, resultValues, 0, count);
			resultFlags = new bool[count];
			Array.Copy(minorFlags, 0, resultFlags, 0, count);
			return new object[] { resultValues, resultFlags };
		}

		/// <summary>
		/// Ticks that take formatted text: in range, numeric (value not NoValue) and without flag 4
		/// or flag 16. They come back in position order, which MapFormats relies on for spans.
		/// </summary>
		private List<LabelFormat> GetLabelledTicks ()
		{
			List<LabelFormat> result = new List<LabelFormat>();
			foreach (KeyValuePair<double, LabelFormat> entry in ticks) {
				double pos = entry.Key;
				LabelFormat tick = entry.Value;
				if (InRange(pos) && (!tick.HasFlag(4))
						&& (!tick.HasFlag(16))
						&& tick.GetValue() != NoValue) {
					result.Add(tick);
				}
			}
			return result;
		}

		/// <summary>
		/// Stores the tick, unless it has no text, no value and flag 2; such a tick removes
		/// whatever is at that position and null is returned.
		/// </summary>
		private LabelFormat PutTick(double pos, LabelFormat tick)
		{
			if ((MathUtil.IsNullOrEmpty(tick.GetText()) &&
				tick.GetValue() == NoValue && tick.HasFlag(2))) {
				ticks.Remove(pos);
				return null;
			}
			ticks[pos] = tick;
			return tick;
		}

		/// <summary>
		/// Adding NoValue deletes the tick at pos; otherwise a new numeric tick replaces any
		/// existing one.
		/// </summary>
		private LabelFormat AddTick(double pos, double value, int flags)
		{
			if (value == NoValue) {
				ticks.Remove(pos);
				return null;
			}
			return PutTick(pos, new LabelFormat(value, flags));
		}

		/// <summary>
		/// An empty label deletes the tick at pos. Otherwise a text-only tick (value NoValue) is
		/// stored, which ApplyLabelFormats then leaves alone.
		/// </summary>
		private LabelFormat SetTickLabel (double pos, string label)
		{
			if (MathUtil.IsNullOrEmpty(label)) {
				ticks.Remove(pos);
				return null;
			}
			LabelFormat tick = new LabelFormat(NoValue, 0);
			tick.ParseText(label);
			return PutTick(pos, tick);
		}

		public virtual string getLabel(double pos)
		{
			LabelFormat tick = FindTick(pos);
			if (tick != null) {
				return tick.GetText();
			}
			return null;
		}

		public virtual void addLabel(double pos, string label)
		{
			SetTickLabel(pos, label);
		}

		/// <summary>
		/// Image-map output is produced by the painter from this axis's labels; the shorter
		/// overloads pass null attributes and zero offsets.
		/// </summary>
		public virtual string getHTMLImageMap(string url, string queryFormat,
			string extraAttr, int offsetX, int offsetY)
		{
			return painter.FormatLabels(this, url, queryFormat, extraAttr, offsetX, offsetY);
		}

		public virtual string getHTMLImageMap (string url, string queryFormat, 
				string extraAttr)
		{
			return getHTMLImageMap(url, queryFormat, extraAttr, 0, 0);
		}

		public virtual string getHTMLImageMap (string url, string queryFormat)
		{
			return getHTMLImageMap(url, queryFormat, (string) null, 0, 0);
		}

		public virtual string getHTMLImageMap (string url)
		{
			return getHTMLImageMap(url, (string) null, (string) null, 0, 0);
		}

		/// <summary>
		/// Produces a segmented image map for the axis through the painter; the shorter overloads
		/// pass null query and attributes and zero offsets.
		/// </summary>
		public virtual string getAxisImageMap (int noOfSegments, int mapWidth, 
				string url, string queryFormat, string extraAttr, int offsetX, 
				int offsetY)
		{
			return painter.FormatLabelSteps(this, noOfSegments, mapWidth, url, queryFormat, extraAttr, 
				offsetX, offsetY);
		}

		public virtual string getAxisImageMap (int noOfSegments, int mapWidth, 
				string url, string queryFormat, string extraAttr)
		{
			return getAxisImageMap(noOfSegments, mapWidth, url, queryFormat, 
					extraAttr, 0, 0);
		}

		public virtual string getAxisImageMap (int noOfSegments, int mapWidth, 
				string url, string queryFormat)
		{
			return getAxisImageMap(noOfSegments, mapWidth, url, queryFormat, 
					(string) null, 0, 0);
		}

		public virtual string getAxisImageMap (int noOfSegments, int mapWidth, 
				string url)
		{
			return getAxisImageMap(noOfSegments, mapWidth, url, (string) null, 
					(string) null, 0, 0);
		}

		/// <summary>
		/// Writes a JSON object with the axis geometry, scale type, value range, and the end
		/// coordinates measured rightward from painter X for directions 8 and 2 and upward from
		/// painter Y otherwise. It then lists every stored tick, hidden ones included, as position
		/// → [text, value].
		/// </summary>
		internal void WriteXml(JsonWriter writer)
		{
			writer.BeginObject();
			int direction = painter.GetDirection();
			bool horizontal = direction == 8 || direction == 2;
			writer.AddIntProperty("x", painter.GetX()).AddIntProperty("y", painter.GetY()).AddIntProperty("l", GetLength())
					.AddIntProperty("dir", direction).AddIntProperty("th", getThickness())
					.AddIntProperty("st", GetScaleType()).AddNumberProperty("minV", getMinValue())
					.AddNumberProperty("maxV", getMaxValue()).AddIntProperty("minC",
					(int)MathUtil.Round(horizontal
							? painter.GetX() + ToCoordinate(getMinValue())
							: painter.GetY() - ToCoordinate(getMinValue())))
					.AddIntProperty("maxC", (int)MathUtil.Round(horizontal
							? painter.GetX() + ToCoordinate(getMaxValue())
							: painter.GetY() - ToCoordinate(getMaxValue())));
			writer.WriteKey("labels").BeginObject();
			foreach (KeyValuePair<double, LabelFormat> entry in ticks) {
				LabelFormat tick = entry.Value;
				writer.WriteNumberKey(entry.Key).BeginArray().AddString(tick.GetText()).AddNumber(tick.GetValue()).EndArray();
			}
			writer.EndObject();
			writer.EndObject();
		}

		/// <summary>
		/// Exact-key lookup in the tick map with null as the fallback, so positions must match the
		/// stored doubles exactly.
		/// </summary>
		internal LabelFormat FindTick(double pos)
		{
			return MathUtil.lookupValue<double, LabelFormat>((IDictionary<double, LabelFormat>)ticks, pos, (LabelFormat)null);
		}

		private void ClearTicks()
		{
			ticks.Clear();
		}

		/// <summary>
		/// Renders a value for use as tick text: NoValue gives null and -1.7e+308 gives "-". The
		/// formats "@", "{value}" and empty use the formatter's default. Any other format is
		/// expanded as a template whose {value} and {tickInc} tags take the value and the current
		/// tick increment.
		/// </summary>
		private string FormatValue(double value, string format)
		{
			if (value == NoValue) {
				return null;
			}
			if (value == -1.7e+308) {
				return "-";
			}
			bool isDefault = format != null && format.Equals("@");
			if (isDefault || MathUtil.IsNullOrEmpty(format) || 
						format.Equals("{value}")) {
				string text = Formatter.Format(isDefault ? "@" : null, value);
				// Default output that begins with '-' gets a backslash prefix before it is stored
				// as tick text.
				if (text[0] != '-') {
					return text;
				}
				return "\\" + text;
			}
			template.Reset(format, 4);
			string tag;
			while ((tag = template.NextDirective()) != null) {
				string param = template.GetValue();
				if (tag.Equals("value")) {
					template.ReplaceCurrentTag(Formatter.Format(param, value));
				} else if (tag.Equals("tickInc")) {
					template.ReplaceCurrentTag(Formatter.Format(param, tickIncrement));
				}
			}
			string result = template.ApplyFormat(Formatter);
			// Template output that begins with '-' is escaped the same way, unless the format
			// itself starts with '-'.
			if (result.Length > 0 && result[0] == '-' && format[0] != '-') {
				result = "\\" + result;
			}
			return result;
		}

		/// <summary>
		/// Expands a custom template for this axis: {value} formats the number, {label} inserts the
		/// tick label at that position, and any other tag is passed to the chart with the value
		/// rounded to an integer.
		/// </summary>
		internal string FormatCustom(string format, double value, int flags)
		{
			template.Reset(format, flags);
			string tag;
			while ((tag = template.NextDirective()) != null) {
				string param = template.GetValue();
				if (tag.Equals("value")) {
					template.ReplaceCurrentTag(Formatter.Format(param, value));
				} else if (tag.Equals("label")) {
					template.ReplaceCurrentTag(FormatTickLabel(param, value));
				} else {
					Chart.formatCustomAttr(template, Formatter, 0, (int)MathUtil.Round(value), 
						tag);
				}
			}
			return template.ApplyFormat(Formatter);
		}

		/// <summary>
		/// Returns null when no tick exists at pos. With no format, stored text wins, then a date
		/// or number rendering of the value. With a format, the value is formatted and the text is
		/// used only for text-only ticks.
		/// </summary>
		internal string FormatTickLabel(string format, double pos)
		{
			LabelFormat tick = FindTick(pos);
			if (tick == null) {
				return (string)null;
			}
			string label;
			if (MathUtil.IsNullOrEmpty(format)) {
				label = tick.GetText();
				if (MathUtil.IsNullOrEmpty(label)) {
					double value = tick.GetValue();
					if (value != NoValue) {
						if (ImageMapUtil.IsChartTime(value)) {
							label = Formatter.Format(((value % 86400.0) == 0) 
								? "mmm dd, yyyy" : "mmm dd, yyyy hh:nn:ss",
								value);
						} else {
							label = Formatter.Format((string)null, value);
						}
					}
				}
			} else {
				double value = tick.GetValue();
				if (value != NoValue) {
					label = Formatter.Format(format, value);
				} else {
					label = tick.GetText();
				}
			}
			return label;
		}

		/// <summary>
		/// Tests whether a value sits on an interval boundary. Two interval values are checked
		/// against calendar dates; whole-number intervals need an exact remainder of 0. For others,
		/// a remainder within interval / 1E+08 of 0 or of the interval counts as aligned: 0.3 with
		/// interval 0.1 leaves about 0.09999999999999998, so it passes. NoValue always passes.
		/// </summary>
		private bool IsAligned (double value, double interval)
		{
			if (value == NoValue) {
				return true;
			}
			if (interval == 2.592e+06) {
				return new ChartDateTime((long)value).Day() == 1 && value % 86400.0 == 0;
			}
			if (interval == 3.1104e+07) {
				ChartDateTime date = new ChartDateTime((long) value);
				if (date.Month() == 1 && date.Day() == 1 && value % 86400.0 == 0) {
					return true;
				}
				return false;
			}
			if (MathUtil.IsBetween(-2.147483647e+09, interval, 2.147483647e+09) && 
					Math.Floor(interval) == interval) {
				return value % interval == 0;
			}
			double remainder = Math.Abs(value) % Math.Abs(interval);
			double tolerance = interval / 1E+08;
			if (MathUtil.IsBetween(tolerance, remainder, interval - 
				tolerance)) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// True when every value is aligned, including for an empty array.
		/// </summary>
		private bool AllAligned(double[] values, double interval)
		{
			for (int i = 0; i < values.Length; i++) {
				if (!IsAligned(values[i], interval)) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Compares a difference against zero with the given operator; MapFormats passes max
		/// |value| - operand. Unknown operators and null count as true.
		/// </summary>
		private bool TestCondition(string condition, double value)
		{
			if (condition != null) {
				switch (condition) {
				case ">" :
					return (value > 0);
				case "<" :
					return (value < 0);
				case ">=" :
					return (value >= 0);
				case "<=" :
					return (value <= 0);
				case "=" :
				case "==" :
					return (value == 0);
				case "<>" :
				case "!=" :
					return !(value == 0);
				}
			}
			return true;
		}

		/// <summary>
		/// Chooses a rule index for each labelled value: -1 when no rule applies, int.MaxValue when
		/// a value is blocked by a nearby span, otherwise the rule's index. Condition rules set a
		/// running flag that decides whether the following format rules are active. Active format
		/// rules claim values that their filter keeps.
		/// </summary>
		private int[] MapFormats(double[] values)
		{
			int[] formatIndex = new int[values.Length];
			bool[] covered = new bool[values.Length];
			bool[] active = new bool[formatRules.Count];
			MathUtil.Fill<int>(formatIndex, -1);
			bool condition = true;
			for (int i = 0; i < formatRules.Count; i++) {
				FormatRule rule = formatRules[i];
				// Condition rules are never active themselves. "align", "else", "true" and "false"
				// set or flip the flag directly; any other operator compares the largest absolute
				// value with the operand, so ">" with operand 1000 and a largest value of 5000
				// gives true.
				if (rule.Operand != NoValue) {
					active[i] = false;
					if (rule.Format == "align") {
						condition = AllAligned(values, rule.Operand);
					} else if (rule.Format == "else") {
						condition = !condition;
					} else if (rule.Format == "true") {
						condition = true;
					} else if (rule.Format == "false") {
						condition = false;
					} else {
						condition = TestCondition(rule.Format, new ArrayMath(values).abs().max() - rule.Operand);
					}
				} else {
					active[i] = condition;
					if (condition && !MathUtil.IsNullOrEmpty(rule.Format)) {
						// A null filter result means the rule covers every value.
						double[] filtered = ChartDirector.Chart.FilterValues(rule.Filter, values);
						if (filtered == null) {
							filtered = values;
						}
						for (int j = 0; j < filtered.Length; j++) {
							if (filtered[j] != NoValue && (formatIndex[j] == -1 ||
								formatIndex[j] == int.MaxValue)) {
								// A rule with span 3 claiming value j reserves j-2 through j+2. If
								// any value in that window already has a rule, or j itself is
								// already covered, j is marked int.MaxValue instead.
								int start = Math.Max(0, j - rule.Span + 1);
								int end = Math.Min(j + rule.Span, filtered.Length);
								int k = start;
								if (!covered[j]) {
									for (; k < end && (formatIndex[k] == -1 
										|| formatIndex[k] == int.MaxValue); k++) {
									}
								}
								if (k < end) {
									formatIndex[j] = int.MaxValue;
								} else {
									formatIndex[j] = i;
									MathUtil.Fill<bool>(covered, start, end, true);
								}
							}
						}
						// An unfiltered rule has been offered every value, so no later rule is
						// evaluated.
						if (filtered == values) {
							break;
						}
					}
				}
			}
			// Only the first value whose rule has PromoteFirst is changed. It moves down to the
			// nearest earlier active rule without PromoteFirst, or, when none exists, to the
			// earliest active rule. For example, with rules year then month, both active and
			// promoted, a first label mapped to month takes the year format.
			for (int i = 0; i < formatIndex.Length; i++) {
				int index = formatIndex[i];
				if (index >= 0 && index < formatRules.Count && formatRules[index].PromoteFirst) {
					while (index > 0 && (!active[index] || formatRules[index].PromoteFirst)) {
						index--;
					}
					while (!active[index] && index < formatIndex[i]) {
						index++;
					}
					formatIndex[i] = index;
					break;
				}
			}
			return formatIndex;
		}

		/// <summary>
		/// Rewrites the text of every labelled tick. Without rules it uses a date format when all
		/// values are chart times and "@" otherwise. With rules it uses MapFormats, writing "~~"
		/// for unmatched values and "-" for blocked ones.
		/// </summary>
		private void ApplyLabelFormats()
		{
			List<LabelFormat> labelled = GetLabelledTicks();
			if (labelled.Count == 0) {
				return;
			}
			double[] values = new double[labelled.Count];
			bool allDates;
			int savedIndex;
			for (int i = 0; i < values.Length; i++) {
				values[i] = labelled[i].GetValue();
			}
			allDates = AllDates(values);
			// The formatter's argument index is swapped for the computed decimal count (or -1 for
			// dates) and restored after formatting.
			savedIndex = Formatter.SwapArgumentIndex(allDates ? -1 : GetDecimalPlaces(values));
			if (formatRules.Count == 0) {
				string format = allDates ? GetDateFormat(values) : "@";
				for (int i = 0; i < values.Length; i++) {
					labelled[i].ParseText(FormatValue(values[i], format));
				}
			} else {
				int[] formatIndex = MapFormats(values);
				for (int i = 0; i < formatIndex.Length; i++) {
					int index = formatIndex[i];
					LabelFormat tick = labelled[i];
					// Level counts back from the last rule, so earlier rules get higher levels.
					tick.SetLevel(formatRules.Count - 1 - index);
					if (index < 0) {
						tick.ParseText("~~");
					} else if (index >= formatRules.Count) {
						tick.ParseText("-");
					} else {
						tick.ParseText(FormatValue(values[i], formatRules[index].Format));
					}
				}
			}
			Formatter.SwapArgumentIndex(savedIndex);
		}

		/// <summary>
		/// Auto-scales only for modes 0 and 1, then formats labels; the order matters because
		/// auto-scaling creates the ticks that ApplyLabelFormats labels.
		/// </summary>
		internal void RefreshLabels(double minValue, double maxValue)
		{
			if (GetScaleKind() == 0 || GetScaleKind() == 1) {
				AutoScaleRange(minValue, maxValue);
			}
			ApplyLabelFormats();
		}

		/// <summary>
		/// Pulls scale information from the sync source once. The source is synced first, so chains
		/// resolve from their root outward.
		/// </summary>
		internal void SyncFromParent()
		{
			if (synced) {
				return;
			}
			synced = true;
			if (syncSource == null) {
				return;
			}
			syncSource.SyncFromParent();
			if (scaleMode != 7) {
				if (IsSyncedTicks()) {
					double[] sourceTicks = syncSource.getTicks();
					if (sourceTicks == null) {
						return;
					}
					for (int i = 0; i < sourceTicks.Length; i++) {
						// Copied ticks are mapped through the slope and intercept. Only flag-8
						// source ticks are copied, positions already present are kept, and flag 16
						// is cleared on the copy.
						double pos = sourceTicks[i] * syncSlope + syncIntercept;
						if (FindTick(pos) == null) {
							LabelFormat sourceTick = syncSource.FindTick(sourceTicks[i]);
							if (sourceTick.HasFlag(8)) {
								AddTick(pos, pos, sourceTick.GetFlags() & ~16);
							}
						}
					}
				} else {
					AutoScaleFromSync();
				}
				ApplyLabelFormats();
				return;
			}
			// For copyAxis every source tick, hidden ones included, is cloned at the same
			// position, and existing positions are kept. Label formatting is not rerun on this
			// path.
			double[] allTicks = syncSource.GetTickValues(true);
			if (allTicks == null) {
				return;
			}
			for (int i = 0; i < allTicks.Length; i++) {
				double pos = allTicks[i];
				if (!ticks.ContainsKey(pos)) {
					ticks[pos] = syncSource.FindTick(pos).Clone();
				}
			}
		}

		/// <summary>
		/// Lays out and draws the axis into the chart's draw area through the painter.
		/// </summary>
		internal void RenderAxis()
		{
			painter.LayoutAxis(this, Area);
		}

		internal void RenderMarked(Scene3D scene, int flag)
		{
			painter.LayoutAxisLabels3D(this, Area, scene, flag);
		}

		internal void RenderAxisLines(Scene3D scene)
		{
			painter.DrawAxis3D(this, Area, scene);
		}

		/// <summary>
		/// These drawing methods forward the given rectangle or center and radii to the painter
		/// together with this axis and its draw area.
		/// </summary>
		internal void DrawGridStyle(int x, int y, int width, int height, int color, bool onTop, 
				bool drawGrid)
		{
			painter.DrawMarkGridX(Area, this, x, y, width, height, color, onTop, drawGrid);
		}

		internal void DrawMarkLines(int x, int y, int width, int height, int color, bool onTop, 
				bool drawGrid)
		{
			painter.DrawMarkGridY(Area, this, x, y, width, height, color, onTop, drawGrid);
		}

		internal void DrawZoneBands(int centerX, int centerY, double[] radii, bool onTop)
		{
			painter.DrawRadialMarks(Area, this, centerX, centerY, radii, onTop);
		}

		internal void DrawPlotArea(int x, int y, int width, int height, int color)
		{
			painter.DrawBandsX(Area, this, x, y, width, height, color);
		}

		internal void DrawTitle(int x, int y, int width, int height, int color)
		{
			painter.DrawBandsY(Area, this, x, y, width, height, color);
		}

		internal void DrawDataBars(int centerX, int centerY, double[] radii)
		{
			painter.DrawRadialBands(Area, this, centerX, centerY, radii);
		}

		/// <summary>
		/// Ticks are copied from the sync source only for syncAxis links, and only when
		/// scaler.ResolveFlag(true, true) holds.
		/// </summary>
		private bool IsSyncedTicks()
		{
			return (!syncScaleOnly && scaler.ResolveFlag(true, true));
		}

		/// <summary>
		/// True when every value passes IsChartTime, including for an empty array.
		/// </summary>
		private bool AllDates(double[] values)
		{
			for (int i = 0; i < values.Length; i++) {
				if (!ImageMapUtil.IsChartTime(values[i])) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Estimates how many decimals labels need, from both the values' fractional parts (to at
		/// most four places) and the steps between them. Fewer than two values, or log-scale steps
		/// that vary by nearly a factor of ten, return -1.
		/// </summary>
		private int GetDecimalPlaces(double[] values)
		{
			if (values == null || values.Length < 2) {
				return -1;
			}
			int fractionDigits = 0;
			int stepDigits = 0;
			double maxStep = 0.0;
			double minStep = 1.7e+300;
			bool isLog = IsLogScale();
			for (int i = 0; i < values.Length; i++) {
				double value = values[i];
				if (fractionDigits < 4) {
					// The fraction in ten-thousandths sets the digits: 2.25 gives 2500, which is a
					// multiple of 100 but not 1000, so 2 digits.
					int fraction = (int)Math.Round((value - Math.Floor(value)) * 10000);
					if (fraction > 0 && fraction < 10000) {
						if (fraction % 1000 == 0) {
							fractionDigits = Math.Max(fractionDigits, 1);
						} else if (fraction % 100 == 0) {
							fractionDigits = Math.Max(fractionDigits, 2);
						} else if (fraction % 10 == 0) {
							fractionDigits = Math.Max(fractionDigits, 3);
						} else {
							fractionDigits = Math.Max(fractionDigits, 4);
						}
					}
				}
				if (i != 0) {
					double step = Math.Abs(value - values[i - 1]);
					int digits;
					if (isLog) {
						maxStep = Math.Max(step, maxStep);
						minStep = Math.Min(step, minStep);
						if (minStep * 9.9999 < maxStep) {
							return -1;
						}
					}
					// A step of 0.25 gives ceil(0.602) = 1, and scaled 250 is not a multiple of
					// 100 but is a multiple of 10, so 2 digits. A step of 5 gives 0 digits. Steps
					// of 10 or more give negative digits and are ignored.
					digits = (int)(Math.Ceiling(-Math.Log10(step)));
					if (digits > -1) {
						int scaled = (int)Math.Round(step * Math.Pow(10, digits + 2));
						if (scaled >= 1000) {
							digits--;
						} else if (scaled % 100 != 0) {
							digits++;
							if (scaled % 10 != 0) {
								digits++;
							}
						}
						stepDigits = Math.Max(stepDigits, digits);
					}
				}
			}
			return Math.Max(fractionDigits, stepDigits);
		}

		/// <summary>
		/// Picks the shortest date format that loses no information. Any time of day gives date and
		/// time, on one line when label spacing is 20 or less. Otherwise it uses full date unless
		/// all days are the 1st, month and year unless all months are January, and year alone when
		/// every value falls on 1 January.
		/// </summary>
		private string GetDateFormat(double[] values)
		{
			bool noTime = true;
			bool firstOfMonth = true;
			bool firstOfYear = true;
			for (int i = 0; i < values.Length; i++) {
				double value = values[i];
				if (value != NoValue) {
					ChartDateTime date = new ChartDateTime((long) value);
					if (date.Hour() != 0 || date.Minute() != 0 || date.Second() != 0) {
						noTime = false;
						break;
					}
					if (date.Day() != 1) {
						firstOfMonth = false;
					}
					if (date.Month() != 1) {
						firstOfYear = false;
					}
				}
			}
			if (!noTime) {
				if (painter.GetLabelSpacing() <= 20) {
					return "{value|mm/dd/yy hh:nn:ss}";
				}
				return "{value|mm/dd/yy\nhh:nn:ss}";
			}
			if (!firstOfMonth) {
				return "{value|mm/dd/yyyy}";
			}
			if (!firstOfYear) {
				return "{value|mm/yyyy}";
			}
			return "{value|yyyy}";
		}

		/// <summary>
		/// Holds either a format rule (Operand is NoValue) with its filter, span and promotion
		/// setting, or a condition rule whose Format holds the operator or keyword and whose
		/// Operand is the threshold.
		/// </summary>
		private class FormatRule
		{

			internal string Format;
			internal int Filter;
			internal int Span;
			internal bool PromoteFirst;
			internal double Operand;

			internal FormatRule(string format, int filter, int span, bool promoteFirst)
			{
				Format = format;
				Filter = filter;
				Span = span;
				PromoteFirst = promoteFirst;
				this.Operand = NoValue;
			}

			/// <summary>
			/// Condition rules use filter 0, span 1 and PromoteFirst true; MapFormats reads only
			/// their Format and Operand.
			/// </summary>
			internal FormatRule(string format, double operand)
			{
				Format = format;
				Filter = 0;
				Span = 1;
				PromoteFirst = true;
				this.Operand = operand;
			}
		}
	}
}
