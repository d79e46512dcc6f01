/*
 * Draws a 3D box-shaped plot area with three axes, up to three walls with thickness, grid lines,
 * borders and a color axis; subclasses supply their own layout and drawing through
 * onLayoutContents and onPaintContents. The view, wall and grid setters only store values.
 * onLayoutChart turns them into a new Scene3D projector and sets the axis lengths. onPaint then
 * projects the eight box corners, picks the corner with the smallest processed Z, and places
 * walls, axes and grids on the faces that meet there. The projector is null until layout runs, so
 * coordinate queries made before then return 0.
 */
using System;
using ChartDirector.Internal;

namespace ChartDirector
{
	public abstract class ThreeDChart : BaseChart
	{
		private const int DefaultMajorGridColor = 13421772;
		private const int DefaultMinorGridColor = 14540253;
		private const int DefaultWallThickness = 10;
		private const int DefaultWallColor = 15658734;
		private const double ZxYzEdgeBrightness = 0.75;
		private const double XyZxEdgeBrightness = 0.55;
		private const double XyYzEdgeBrightness = 0.45;
		private const int DefaultBorderColor = 8947848;
		private const int MajorXGridWidth = 1;
		private const int MinorXGridWidth = 1;
		private const int MajorZGridWidth = 1;
		private const int MajorYGridWidth = 1;
		private const int WallBorderWidth = 1;
		private const int MinorYGridWidth = 1;
		private const int MinorZGridWidth = 1;
		private int centerX;
		private int centerY;
		/// <summary>
		/// Box sizes in pixels: PlotWidth is the first model coordinate (x axis), PlotHeight the
		/// second, vertical one (z axis), and PlotDepth the third (y axis).
		/// </summary>
		internal int PlotWidth;
		internal int PlotHeight;
		internal int PlotDepth;
		private double elevationAngle;
		/// <summary>
		/// Stored negated, so the constructor default of -45 corresponds to a user rotation of 45.
		/// </summary>
		private double rotationAngle;
		private double twistAngle;
		private double perspectiveLevel;
		private Axis xAxisObj;
		private Axis yAxisObj;
		private Axis zAxisObj;
		private ColorAxis colorAxisObj;
		/// <summary>
		/// Picks which of two candidate vertical edges carries the z axis in onPaint. Values 4 and
		/// 6 compare the edges by transformed X, and other values by transformed Z; 4 and 2 invert
		/// the choice.
		/// </summary>
		private int zAxisPos;
		/// <summary>
		/// Created anew by each onLayoutChart and null before the first one.
		/// </summary>
		internal Scene3D Projector;
		private int majorXGridColor;
		private int majorYGridColor;
		private int majorZGridColor;
		private int minorXGridColor;
		private int minorYGridColor;
		private int minorZGridColor;
		private bool xyWallVisible;
		private bool yzWallVisible;
		private bool zxWallVisible;
		private int xyWallThickness;
		private int yzWallThickness;
		private int zxWallThickness;
		private int xyWallColor;
		private int yzWallColor;
		private int zxWallColor;
		private int wallBorderColor;
		/// <summary>
		/// Brightness factors passed to adjustBrightness for the thickness faces where two walls
		/// meet, one factor per wall pair.
		/// </summary>
		private double zxYzBrightness;
		private double xyZxBrightness;
		private double xyYzBrightness;
		internal abstract void onLayoutContents();
		internal abstract void onPaintContents(int origin);
		internal ThreeDChart(int width, int height, int bgColor, int edgeColor, int raisedEffect)
		{
			centerX = width / 2;
			centerY = height / 2;
			PlotWidth = width / 2;
			PlotHeight = height / 2;
			PlotDepth = width / 2;
			elevationAngle = 30;
			rotationAngle = -45;
			twistAngle = 0;
			perspectiveLevel = 12;
			xyWallVisible = true;
			yzWallVisible = true;
			zxWallVisible = true;
			xyWallThickness = 10;
			yzWallThickness = 10;
			zxWallThickness = 10;
			xyWallColor = DefaultWallColor;
			yzWallColor = DefaultWallColor;
			zxWallColor = DefaultWallColor;
			wallBorderColor = DefaultBorderColor;
			zxYzBrightness = ZxYzEdgeBrightness;
			xyZxBrightness = XyZxEdgeBrightness;
			xyYzBrightness = XyYzEdgeBrightness;
			// The x and y axes get the same setup; the z axis differs only in a single tick
			// density value and a left-aligned title.
			xAxisObj = new Axis(this, drawArea, base.numberFormat);
			xAxisObj.setAutoScale(0, 0, 0);
			xAxisObj.setTickDensity(50, 10);
			xAxisObj.setLabelStyle().setMargin(2, 2, 0, 0);
			xAxisObj.setTitle(null, "bold", 8, Chart.TextColor).setAlignment(Chart.Center);
			xAxisObj.setLabelGap(3);
			xAxisObj.setTickLength(0, 0);
			yAxisObj = new Axis(this, drawArea, base.numberFormat);
			yAxisObj.setAutoScale(0, 0, 0);
			yAxisObj.setTickDensity(50, 10);
			yAxisObj.setLabelStyle().setMargin(2, 2, 0, 0);
			yAxisObj.setTitle(null, "bold", 8, Chart.TextColor).setAlignment(Chart.Center);
			yAxisObj.setLabelGap(3);
			yAxisObj.setTickLength(0, 0);
			zAxisObj = new Axis(this, drawArea, base.numberFormat);
			zAxisObj.setAutoScale(0, 0, 0);
			zAxisObj.setTickDensity(20);
			zAxisObj.setLabelStyle().setMargin(2, 2, 0, 0);
			zAxisObj.setTitle(null, "bold", 8, Chart.TextColor).setAlignment(Chart.Left);
			zAxisObj.setLabelGap(3);
			zAxisObj.setTickLength(0, 0);
			// The color axis is synced to the z axis. Its length of -1 is a flag that
			// onLayoutChart replaces with PlotHeight.
			colorAxisObj = new ColorAxis(this, drawArea, base.numberFormat);
			colorAxisObj.syncAxis(zAxisObj);
			colorAxisObj.SetAlignmentCode(6);
			colorAxisObj.setAxisBorder(Chart.Transparent, Chart.cylinderEffect());
			colorAxisObj.setLength(-1);
			zAxisPos = 8;
			Projector = null;
			majorXGridColor = 13421772;
			majorYGridColor = 13421772;
			majorZGridColor = 13421772;
			minorXGridColor = 14540253;
			minorYGridColor = 14540253;
			minorZGridColor = 14540253;
			setSize(width, height);
			setBackground(bgColor, edgeColor, raisedEffect);
		}
		internal ThreeDChart(int width, int height, int bgColor, int edgeColor) : this(width, height, bgColor, edgeColor, 0)
		{
		}
		internal ThreeDChart(int width, int height, int bgColor) : this(width, height, bgColor, Chart.Transparent, 0)
		{
		}
		internal ThreeDChart(int width, int height) : this(width, height, Chart.BackgroundColor, Chart.Transparent, 0)
		{
		}
		/// <summary>
		/// The argument order differs from the field order: the third argument becomes PlotDepth
		/// and the fifth becomes PlotHeight. The new values take effect at the next onLayoutChart.
		/// </summary>
		public virtual void setPlotRegion(int cx, int cy, int xWidth, int yDepth, int zHeight)
		{
			centerX = cx;
			centerY = cy;
			PlotWidth = xWidth;
			PlotHeight = zHeight;
			PlotDepth = yDepth;
		}
		/// <summary>
		/// Reconfigures the single color axis object rather than creating one. A length of zero or
		/// more keeps onLayoutChart from overriding it with PlotHeight.
		/// </summary>
		public virtual ColorAxis setColorAxis(int x, int y, int alignment, int length, int orientation)
		{
			ColorAxis axis = colorAxis();
			axis.setAxisPos(x, y, alignment);
			axis.setLength(length);
			axis.SetAlignmentCode(orientation);
			return axis;
		}
		public virtual Axis xAxis()
		{
			return xAxisObj;
		}
		public virtual Axis yAxis()
		{
			return yAxisObj;
		}
		public virtual Axis zAxis()
		{
			return zAxisObj;
		}
		public virtual ColorAxis colorAxis()
		{
			return colorAxisObj;
		}
		public virtual void setZAxisPos(int pos)
		{
			zAxisPos = pos;
		}
		public virtual void setWallVisibility(bool xyVisible, bool yzVisible, bool zxVisible)
		{
			xyWallVisible = xyVisible;
			yzWallVisible = yzVisible;
			zxWallVisible = zxVisible;
		}
		/// <summary>
		/// -1 means unspecified, and omitted colors cascade: yz takes xy, then zx takes the
		/// resolved yz. So setWallColor(c) gives all three walls color c and leaves the border
		/// color unchanged, and if xy is also -1 nothing changes.
		/// </summary>
		public virtual void setWallColor(int xyColor, int yzColor, int zxColor, int borderColor)
		{
			if (yzColor == -1)
				yzColor = xyColor;
			if (zxColor == -1)
				zxColor = yzColor;
			if (xyColor != -1)
				xyWallColor = xyColor;
			if (yzColor != -1)
				yzWallColor = yzColor;
			if (zxColor != -1)
				zxWallColor = zxColor;
			if (borderColor != -1)
				wallBorderColor = borderColor;
		}
		public virtual void setWallColor(int xyColor, int yzColor, int zxColor)
		{
			setWallColor(xyColor, yzColor, zxColor, -1);
		}
		public virtual void setWallColor(int xyColor, int yzColor)
		{
			setWallColor(xyColor, yzColor, -1, -1);
		}
		public virtual void setWallColor(int xyColor)
		{
			setWallColor(xyColor, -1, -1, -1);
		}
		/// <summary>
		/// Uses the same cascade as setWallColor, but any negative result is ignored, not only -1.
		/// Example: (5, -2) stores 5 for xy and leaves yz and zx unchanged, because zx inherits -2.
		/// </summary>
		public virtual void setWallThickness(int xyThickness, int yzThickness, int zxThickness)
		{
			if (yzThickness == -1)
				yzThickness = xyThickness;
			if (zxThickness == -1)
				zxThickness = yzThickness;
			if (xyThickness >= 0)
				xyWallThickness = xyThickness;
			if (yzThickness >= 0)
				yzWallThickness = yzThickness;
			if (zxThickness >= 0)
				zxWallThickness = zxThickness;
		}
		public virtual void setWallThickness(int xyThickness, int yzThickness)
		{
			setWallThickness(xyThickness, yzThickness, -1);
		}
		public virtual void setWallThickness(int xyThickness)
		{
			setWallThickness(xyThickness, -1, -1);
		}
		/// <summary>
		/// Major colors cascade from X to Y to Z, and each minor color defaults to its own axis's
		/// resolved major color. So setWallGrid(c) sets all six to c, and setWallGrid(a, b) gives a
		/// to the major and minor X lines and b to everything for Y and Z.
		/// </summary>
		public virtual void setWallGrid(int majorXGridColor, int majorYGridColor, int majorZGridColor, int minorXGridColor, int minorYGridColor, int minorZGridColor)
		{
			if (majorYGridColor == -1)
				majorYGridColor = majorXGridColor;
			if (majorZGridColor == -1)
				majorZGridColor = majorYGridColor;
			if (minorXGridColor == -1)
				minorXGridColor = majorXGridColor;
			if (minorYGridColor == -1)
				minorYGridColor = majorYGridColor;
			if (minorZGridColor == -1)
				minorZGridColor = majorZGridColor;
			if (majorXGridColor != -1)
				this.majorXGridColor = majorXGridColor;
			if (majorYGridColor != -1)
				this.majorYGridColor = majorYGridColor;
			if (majorZGridColor != -1)
				this.majorZGridColor = majorZGridColor;
			if (minorXGridColor != -1)
				this.minorXGridColor = minorXGridColor;
			if (minorYGridColor != -1)
				this.minorYGridColor = minorYGridColor;
			if (minorZGridColor != -1)
				this.minorZGridColor = minorZGridColor;
		}
		public virtual void setWallGrid(int majorXGridColor, int majorYGridColor, int majorZGridColor, int minorXGridColor, int minorYGridColor)
		{
			setWallGrid(majorXGridColor, majorYGridColor, majorZGridColor, minorXGridColor, minorYGridColor, -1);
		}
		public virtual void setWallGrid(int majorXGridColor, int majorYGridColor, int majorZGridColor, int minorXGridColor)
		{
			setWallGrid(majorXGridColor, majorYGridColor, majorZGridColor, minorXGridColor, -1, -1);
		}
		public virtual void setWallGrid(int majorXGridColor, int majorYGridColor, int majorZGridColor)
		{
			setWallGrid(majorXGridColor, majorYGridColor, majorZGridColor, -1, -1, -1);
		}
		public virtual void setWallGrid(int majorXGridColor, int majorYGridColor)
		{
			setWallGrid(majorXGridColor, majorYGridColor, -1, -1, -1, -1);
		}
		public virtual void setWallGrid(int majorXGridColor)
		{
			setWallGrid(majorXGridColor, -1, -1, -1, -1, -1);
		}
		/// <summary>
		/// Chart.NoValue leaves an angle unchanged. The rotation is stored with its sign flipped.
		/// </summary>
		public virtual void setViewAngle(double elevation, double rotation, double twist)
		{
			if (elevation != Chart.NoValue)
				elevationAngle = elevation;
			if (rotation != Chart.NoValue)
				rotationAngle = - rotation;
			if (twist != Chart.NoValue)
				twistAngle = twist;
		}
		/// <summary>
		/// The shorter overloads pass 0, not NoValue, so they reset the omitted twist, and rotation
		/// where it is also omitted, to 0.
		/// </summary>
		public virtual void setViewAngle(double elevation, double rotation)
		{
			setViewAngle(elevation, rotation, 0);
		}
		public virtual void setViewAngle(double elevation)
		{
			setViewAngle(elevation, 0, 0);
		}
		/// <summary>
		/// A level of 0 makes ComputeFocalDistance return 0, and onLayoutChart then skips setting a
		/// focal distance.
		/// </summary>
		public virtual void setPerspective(double perspective)
		{
			if (perspective != Chart.NoValue)
				perspectiveLevel = perspective;
		}
		/// <summary>
		/// Maps data values to box coordinates: x along the width, z up the vertical, and y along
		/// the depth measured from the far end (length minus coordinate), the same as
		/// DrawYGridLine. Requires Projector to exist.
		/// </summary>
		private Vector3 ToProjected(double xValue, double yValue, double zValue)
		{
			Vector3 point = new Vector3(xAxisObj.ToCoordinate(xValue), zAxisObj.ToCoordinate(zValue), yAxisObj.GetLength() - yAxisObj.ToCoordinate(yValue));
			return Projector.ProjectPoint(point);
		}
		/// <summary>
		/// Returns 0 until onLayoutChart has created the projector. Otherwise it projects the point
		/// and rounds the mapped pixel position.
		/// </summary>
		public virtual int getXCoor(double xValue, double yValue, double zValue)
		{
			if (Projector == null)
				return 0;
			return (int)MathUtil.Round(Projector.MapX(ToProjected(xValue, yValue, zValue).X));
		}
		public virtual int getYCoor(double xValue, double yValue, double zValue)
		{
			if (Projector == null)
				return 0;
			return (int)MathUtil.Round(Projector.MapY(ToProjected(xValue, yValue, zValue).Y));
		}
		/// <summary>
		/// Empty, so this chart lays out no legend here.
		/// </summary>
		internal override void onLayoutLegend()
		{
		}
		/// <summary>
		/// Rebuilds the projector from the stored angles and sizes on every layout, so setter calls
		/// made before layout take effect.
		/// </summary>
		internal override void onLayoutChart()
		{
			Projector = new Scene3D();
			Projector.SetOrigin(- PlotWidth / 2.0, - PlotHeight / 2.0, - PlotDepth / 2.0);
			double elevation = elevationAngle;
			// Only an elevation of exactly 90 or 270 is nudged, by 0.001 degrees; equivalent
			// angles such as 450 pass through unchanged.
			if (elevation == 90)
				elevation = 89.999;
			else
				if (elevation == 270)
					elevation = 269.999;
			// Rotations apply in the order twist about Z, elevation about X, then rotation about
			// Y, each negated. Because rotationAngle already holds the negated user value, the
			// user's rotation enters with its original sign.
			Matrix3 transform = new Matrix3().RotateZ(MathUtil.toRadians(- twistAngle)).RotateX(MathUtil.toRadians(- elevation)).RotateY(MathUtil.toRadians(- rotationAngle));
			Projector.SetTransform(transform);
			// Zero signals no perspective, and SetFocalDistance is skipped.
			double focalDistance = ComputeFocalDistance();
			if (focalDistance != 0)
				Projector.SetFocalDistance(focalDistance);
			// Centers the projected image on (centerX, centerY), with a scale of -1 applied to the
			// vertical.
			Projector.SetViewport(1, - 1, centerX, centerY);
			xAxisObj.setLength(PlotWidth);
			yAxisObj.setLength(PlotDepth);
			zAxisObj.setLength(PlotHeight);
			// The -1 left by the constructor means the color axis follows the box height.
			if (colorAxisObj.GetLength() < 0)
				colorAxisObj.setLength(PlotHeight);
			// Subclass layout runs only after the axis lengths are known.
			onLayoutContents();
		}
		/// <summary>
		/// The order of drawing matters because later drawing covers earlier: wall thickness edges,
		/// marked axis rendering, wall faces, extra objects, grid lines and marks, borders, axis
		/// lines, more extra objects, subclass content, then the color axis.
		/// </summary>
		internal override void onPaint()
		{
			// In the corner index, bit 1 flips the vertical (PlotHeight) coordinate, bit 2 the
			// depth (PlotDepth) and bit 4 the width (PlotWidth), matching the array order below.
			// So index ^ bit is the neighbor across that dimension; for example, 5 is (PlotWidth,
			// PlotHeight, 0).
			Vector3 origin = Projector.AddPrimaryPoint(0, 0, 0);
			Vector3 xCorner = Projector.AddPrimaryPoint(PlotWidth, 0, 0);
			Vector3 yCorner = Projector.AddPrimaryPoint(0, PlotHeight, 0);
			Vector3 zCorner = Projector.AddPrimaryPoint(0, 0, PlotDepth);
			Vector3 xzCorner = Projector.AddPrimaryPoint(PlotWidth, 0, PlotDepth);
			Vector3 xyCorner = Projector.AddPrimaryPoint(PlotWidth, PlotHeight, 0);
			Vector3 yzCorner = Projector.AddPrimaryPoint(0, PlotHeight, PlotDepth);
			Vector3 xyzCorner = Projector.AddPrimaryPoint(PlotWidth, PlotHeight, PlotDepth);
			// These copies are taken before ProcessPoints and serve where points are projected
			// again (wall faces, slabs, the z axis snap). The corners array holds the objects
			// passed to ProcessPoints and is read for processed Z and Y and for border lines.
			Vector3[] rawCorners = new Vector3[] {origin.Clone(), yCorner.Clone(), zCorner.Clone(), yzCorner.Clone(), xCorner.Clone(), xyCorner.Clone(), xzCorner.Clone(), xyzCorner.Clone()};
			Projector.ProcessPoints();
			Vector3[] corners = new Vector3[] {origin, yCorner, zCorner, yzCorner, xCorner, xyCorner, xzCorner, xyzCorner};
			// The corner with the smallest processed Z. Walls, grids and axes are placed on the
			// three faces that meet at this corner.
			int nearest = 0;
			for (int index = 1; index < corners.Length; ++index)
				if (corners[index].Z < corners[nearest].Z)
					nearest = index;
			// Compares the corner's processed Y with the corner diagonally across its horizontal
			// face (^6), and if those tie, with the corner across the height (^1).
			bool upward = true;
			if (corners[nearest].Y != corners[nearest ^ 6].Y)
				upward = corners[nearest].Y < corners[nearest ^ 6].Y;
			else
				upward = corners[nearest].Y > corners[nearest ^ 1].Y;
			// The parity of nearest's three bits, flipped by upward, sets the sign of the x and y
			// axis alignment codes.
			bool reversed = (nearest & 1) != 0 ^ (nearest & 2) != 0 ^ (nearest & 4) != 0 ^ upward;
			// The x axis runs along the width at the nearest corner's height and the opposite
			// depth. The y axis runs along the depth at the nearest corner's height and the
			// opposite width.
			xAxisObj.SetLayoutBox(0, (nearest & 1) == 0 ? 0 : PlotHeight, (nearest & 2) == 0 ? PlotDepth : 0);
			xAxisObj.SetAlignmentCode(reversed ? 1 : - 1);
			yAxisObj.SetLayoutBox((nearest & 4) == 0 ? PlotWidth : 0, (nearest & 1) == 0 ? 0 : PlotHeight, PlotDepth);
			yAxisObj.SetAlignmentCode(reversed ? - 4 : 4);
			// Two candidate vertical edges for the z axis; B takes the width and depth opposite to
			// A's, so the two sit diagonally across the horizontal face.
			Vector3 zAxisPosA = new Vector3((nearest & 2) != 0 ? PlotWidth : 0, 0, (nearest & 4) != 0 ? 0 : PlotDepth);
			Vector3 zAxisPosB = new Vector3(PlotWidth - zAxisPosA.X, 0, PlotDepth - zAxisPosA.Z);
			bool swapped = (nearest & 4) != 0 ^ (nearest & 2) != 0;
			// With the zx or yz wall hidden, one candidate is moved to the nearest corner's raw
			// width or raw depth respectively.
			if (!zxWallVisible)
				(swapped ? zAxisPosA : zAxisPosB).X = rawCorners[nearest].X;
			if (!yzWallVisible)
				(swapped ? zAxisPosB : zAxisPosA).Z = rawCorners[nearest].Z;
			bool useB;
			// With the default zAxisPos of 8, A wins ties because of the 0.000001 tolerance; with
			// 2, the choice inverts and ties go to B. With 6, B is chosen when A's transformed X
			// is smaller; with 4, the opposite.
			if (zAxisPos == 4 || zAxisPos == 6)
				useB = Projector.ApplyTransform(zAxisPosA.Clone()).X < Projector.ApplyTransform(zAxisPosB.Clone()).X ^ zAxisPos == 4;
			else
				useB = Projector.ApplyTransform(zAxisPosA.Clone()).Z + 0.000001 < Projector.ApplyTransform(zAxisPosB.Clone()).Z ^ zAxisPos == 2;
			Vector3 zAxisBase = useB ? zAxisPosB : zAxisPosA;
			// The coordinates are truncated to int for the layout box.
			zAxisObj.SetLayoutBox((int)zAxisBase.X, (int)zAxisBase.Y, (int)zAxisBase.Z);
			// The z axis goes on the zx wall when that wall is visible and either the yz wall is
			// hidden or swapped and useB differ. Alignment code 3 or 2 follows from this.
			bool zAxisOnZx = zxWallVisible & (!yzWallVisible | swapped ^ useB);
			zAxisObj.SetAlignmentCode(zAxisOnZx ? 3 : 2);
			// Model-space corners relative to nearest: corner1 lies across the height, corner2
			// across the depth, corner4 across the width, and the combined indices are face
			// diagonals.
			Vector3 corner0 = rawCorners[nearest ^ 0];
			Vector3 corner1 = rawCorners[nearest ^ 1];
			Vector3 corner2 = rawCorners[nearest ^ 2];
			Vector3 corner3 = rawCorners[nearest ^ 3];
			Vector3 corner4 = rawCorners[nearest ^ 4];
			Vector3 corner5 = rawCorners[nearest ^ 5];
			Vector3 corner6 = rawCorners[nearest ^ 6];
			// A hidden wall or a thickness of zero gives a null offset, which DrawWallEdges treats
			// as no slab on that side.
			int xyDepth = xyWallVisible ? xyWallThickness : 0;
			int zxDepth = zxWallVisible ? zxWallThickness : 0;
			int yzDepth = yzWallVisible ? yzWallThickness : 0;
			// Each offset is a unit vector along a box edge that points from the far side of the
			// box toward the wall's plane, scaled by thickness, so slabs grow outward. For
			// example, xyOffset points from corner5 to corner4, across the height.
			Vector3 xyOffset = xyDepth != 0 ? corner4.Clone().AddScaled(corner5, - 1).Normalize().Scale(xyDepth) : null;
			Vector3 zxOffset = zxDepth != 0 ? corner4.Clone().AddScaled(corner6, - 1).Normalize().Scale(zxDepth) : null;
			Vector3 yzOffset = yzDepth != 0 ? corner2.Clone().AddScaled(corner6, - 1).Normalize().Scale(yzDepth) : null;
			// edgeFirst holds when the truncated elevation, taken Mod 360, is below 45 or above
			// 315, or when the unwrapped elevationAngle lies between 135 and 225. In that case the
			// zx/yz joint edge is drawn before the axes and can be covered by them; otherwise it
			// is drawn after.
			int elevation = (int)MathUtil.Mod(elevationAngle, 360);
			bool edgeFirst = elevation < 45 || elevation > 315 || MathUtil.IsBetween(135, elevationAngle, 225);
			if (edgeFirst)
				DrawWallEdges(corner5, corner1, corner3, zxOffset, yzOffset, zxWallColor, yzWallColor, zxYzBrightness);
			// Of the two xy joint edges, the one whose neighboring corner has the smaller
			// processed Z is drawn first, so the other paints over it.
			if (corners[nearest ^ 4].Z <= corners[nearest ^ 2].Z)
			{
				DrawWallEdges(corner6, corner4, corner5, xyOffset, zxOffset, xyWallColor, zxWallColor, xyZxBrightness);
				DrawWallEdges(corner6, corner2, corner3, xyOffset, yzOffset, xyWallColor, yzWallColor, xyYzBrightness);
			}
			else
			{
				DrawWallEdges(corner6, corner2, corner3, xyOffset, yzOffset, xyWallColor, yzWallColor, xyYzBrightness);
				DrawWallEdges(corner6, corner4, corner5, xyOffset, zxOffset, xyWallColor, zxWallColor, xyZxBrightness);
			}
			// Axis rendering receives the thickness of the wall it sits on. The x and y axes
			// depend only on the xy wall.
			if (xyWallVisible)
				xAxisObj.RenderMarked(Projector, xyWallThickness);
			if (xyWallVisible)
				yAxisObj.RenderMarked(Projector, xyWallThickness);
			if (zAxisOnZx && zxWallVisible)
				zAxisObj.RenderMarked(Projector, zxWallThickness);
			if (!zAxisOnZx && yzWallVisible)
				zAxisObj.RenderMarked(Projector, yzWallThickness);
			if (!edgeFirst)
				DrawWallEdges(corner5, corner1, corner3, zxOffset, yzOffset, zxWallColor, yzWallColor, zxYzBrightness);
			// Wall faces are filled without an outline; their borders are drawn later from the
			// processed corners.
			if (xyWallVisible)
				FillQuad(corner0, corner2, corner6, corner4, Chart.Transparent, xyWallColor);
			if (zxWallVisible)
				FillQuad(corner0, corner1, corner5, corner4, Chart.Transparent, zxWallColor);
			if (yzWallVisible)
				FillQuad(corner0, corner1, corner3, corner2, Chart.Transparent, yzWallColor);
			drawExtraObjs(8191);
			// GetTickValuesWithFlags returns tick values at [0] and matching minor flags at [1].
			// Minor lines always use width 1, and the axes are processed in the order x, z, y.
			object[] xTickInfo = xAxisObj.GetTickValuesWithFlags();
			double[] xTicks = (double[])xTickInfo[0];
			bool[] xMinorFlags = (bool[])xTickInfo[1];
			for (int xIndex = 0; xIndex < xTicks.Length; ++xIndex)
			{
				double xTick = xTicks[xIndex];
				bool xIsMinor = xMinorFlags[xIndex];
				int xColor = xIsMinor ? minorXGridColor : majorXGridColor;
				int xWidth = xIsMinor ? 1 : MajorXGridWidth;
				DrawXGridLine(xTick, nearest, xColor, xWidth);
			}
			object[] zTickInfo = zAxisObj.GetTickValuesWithFlags();
			double[] zTicks = (double[])zTickInfo[0];
			bool[] zMinorFlags = (bool[])zTickInfo[1];
			for (int zIndex = 0; zIndex < zTicks.Length; ++zIndex)
			{
				double zTick = zTicks[zIndex];
				bool zIsMinor = zMinorFlags[zIndex];
				int zColor = zIsMinor ? minorZGridColor : majorZGridColor;
				int zWidth = zIsMinor ? 1 : MajorZGridWidth;
				DrawZGridLine(zTick, nearest, zColor, zWidth);
			}
			object[] yTickInfo = yAxisObj.GetTickValuesWithFlags();
			double[] yTicks = (double[])yTickInfo[0];
			bool[] yMinorFlags = (bool[])yTickInfo[1];
			for (int yIndex = 0; yIndex < yTicks.Length; ++yIndex)
			{
				double yTick = yTicks[yIndex];
				bool yIsMinor = yMinorFlags[yIndex];
				int yColor = yIsMinor ? minorYGridColor : majorYGridColor;
				int yWidth = yIsMinor ? 1 : MajorYGridWidth;
				DrawYGridLine(yTick, nearest, yColor, yWidth);
			}
			// A mark becomes a grid line only when it is in range, has a line and is not
			// drawOnTop. The loop ends at the first null returned by GetMarkAt.
			int xMarkIndex = 0;
			Mark mark;
			while ((mark = xAxisObj.GetMarkAt(xMarkIndex)) != null)
			{
				if (mark.IsInAxisRange() && mark.HasLine() && !mark.drawOnTop)
					DrawXGridLine(mark.value, nearest, mark.lineColor, mark.lineWidth);
				++xMarkIndex;
			}
			int zMarkIndex = 0;
			while ((mark = zAxisObj.GetMarkAt(zMarkIndex)) != null)
			{
				if (mark.IsInAxisRange() && mark.HasLine() && !mark.drawOnTop)
					DrawZGridLine(mark.value, nearest, mark.lineColor, mark.lineWidth);
				++zMarkIndex;
			}
			int yMarkIndex = 0;
			while ((mark = yAxisObj.GetMarkAt(yMarkIndex)) != null)
			{
				if (mark.IsInAxisRange() && mark.HasLine() && !mark.drawOnTop)
					DrawYGridLine(mark.value, nearest, mark.lineColor, mark.lineWidth);
				++yMarkIndex;
			}
			// Nine box edges border the three walls. An edge shared by two walls is drawn when
			// either is visible; the other edges only when their own wall is.
			if (xyWallVisible || zxWallVisible)
				DrawLine(corners[nearest], corners[nearest ^ 4], wallBorderColor, WallBorderWidth);
			if (xyWallVisible)
				DrawLine(corners[nearest ^ 4], corners[nearest ^ 6], wallBorderColor, WallBorderWidth);
			if (xyWallVisible)
				DrawLine(corners[nearest ^ 6], corners[nearest ^ 2], wallBorderColor, WallBorderWidth);
			if (xyWallVisible || yzWallVisible)
				DrawLine(corners[nearest], corners[nearest ^ 2], wallBorderColor, WallBorderWidth);
			if (yzWallVisible)
				DrawLine(corners[nearest ^ 2], corners[nearest ^ 3], wallBorderColor, WallBorderWidth);
			if (yzWallVisible)
				DrawLine(corners[nearest ^ 3], corners[nearest ^ 1], wallBorderColor, WallBorderWidth);
			if (yzWallVisible || zxWallVisible)
				DrawLine(corners[nearest], corners[nearest ^ 1], wallBorderColor, WallBorderWidth);
			if (zxWallVisible)
				DrawLine(corners[nearest ^ 1], corners[nearest ^ 5], wallBorderColor, WallBorderWidth);
			if (zxWallVisible)
				DrawLine(corners[nearest ^ 5], corners[nearest ^ 4], wallBorderColor, WallBorderWidth);
			if (xyWallVisible)
				xAxisObj.RenderAxisLines(Projector);
			if (xyWallVisible)
				yAxisObj.RenderAxisLines(Projector);
			// The z axis line is drawn if either wall it can sit on is visible.
			if (zxWallVisible || yzWallVisible)
				zAxisObj.RenderAxisLines(Projector);
			drawExtraObjs(65534);
			// Subclass content receives the corner index chosen above.
			onPaintContents(nearest);
			colorAxisObj.RenderAxis();
		}
		/// <summary>
		/// Returns (1 + p/100) * h / (p/100), where h is half the width-depth diagonal, which
		/// equals h * (100 + p) / p. Example: width 400, depth 300 and level 12 give h = 250, ratio
		/// 1.12 and distance 1.12 * 250 / 0.12 ≈ 2333. Larger levels shorten the distance, and
		/// level 0 returns 0.
		/// </summary>
		private double ComputeFocalDistance()
		{
			double halfDiagonal = Math.Sqrt(PlotDepth * PlotDepth + PlotWidth * PlotWidth) / 2;
			double perspectiveRatio = 1 + perspectiveLevel / 100;
			if (perspectiveLevel != 0)
				return perspectiveRatio * halfDiagonal / (perspectiveRatio - 1);
			else
				return 0;
		}
		/// <summary>
		/// Projects a clone of each model-space point, maps it to pixel coordinates, and fills the
		/// result on drawArea.
		/// </summary>
		private void FillPolygon(Vector3[] points, int edgeColor, int fillColor)
		{
			double[] xCoords = new double[points.Length];
			double[] yCoords = new double[xCoords.Length];
			for (int i = 0; i < points.Length; ++i)
			{
				Vector3 projected = Projector.ProjectPoint(points[i].Clone());
				xCoords[i] = Projector.MapX(projected.X);
				yCoords[i] = Projector.MapY(projected.Y);
			}
			drawArea.polygon(xCoords, yCoords, edgeColor, fillColor);
		}
		private void FillQuad(Vector3 point0, Vector3 point1, Vector3 point2, Vector3 point3, int edgeColor, int fillColor)
		{
			FillPolygon(new Vector3[] {point0, point1, point2, point3}, edgeColor, fillColor);
		}
		/// <summary>
		/// Draws the thickness slabs of two walls meeting along startCorner, midCorner and
		/// endCorner. The first slab runs along start to mid, offset by firstOffset, and the second
		/// along mid to end, offset by secondOffset. Nothing is drawn when both offsets are null.
		/// </summary>
		private void DrawWallEdges(Vector3 startCorner, Vector3 midCorner, Vector3 endCorner, Vector3 firstOffset, Vector3 secondOffset, int firstColor, int secondColor, double brightness)
		{
			if (secondOffset == null && firstOffset == null)
				return ;
			// Equal colors are adjusted once and shared. Otherwise only the color of each wall
			// that has a slab is adjusted.
			if (firstColor == secondColor)
				firstColor = secondColor = drawArea.adjustBrightness(firstColor, brightness);
			else
			{
				if (firstOffset != null)
					firstColor = drawArea.adjustBrightness(firstColor, brightness);
				if (secondOffset != null)
					secondColor = drawArea.adjustBrightness(secondColor, brightness);
			}
			Vector3[] firstEdge;
			if (secondOffset == null)
			{
				firstEdge = new Vector3[] {startCorner, startCorner.Clone().Add(firstOffset), midCorner.Clone().Add(firstOffset), midCorner};
				FillPolygon(firstEdge, Chart.Transparent, firstColor);
				DrawPolyline(firstEdge, wallBorderColor, WallBorderWidth);
				return ;
			}
			Vector3[] secondEdge;
			if (firstOffset == null)
			{
				secondEdge = new Vector3[] {midCorner, midCorner.Clone().Add(secondOffset), endCorner.Clone().Add(secondOffset), endCorner};
				FillPolygon(secondEdge, Chart.Transparent, secondColor);
				DrawPolyline(secondEdge, wallBorderColor, WallBorderWidth);
				return ;
			}
			Vector3[] jointEdge;
			// With the same color, one six-point polygon covers both slabs including the outer
			// corner at mid + first + second. Only the path start, start + first, mid + first +
			// second, end + second is outlined.
			if (firstColor == secondColor)
			{
				jointEdge = new Vector3[] {startCorner, startCorner.Clone().Add(firstOffset), midCorner.Clone().Add(firstOffset).Add(secondOffset), endCorner.Clone().Add(secondOffset), endCorner, midCorner};
				FillPolygon(jointEdge, Chart.Transparent, firstColor);
				jointEdge = new Vector3[] {jointEdge[0], jointEdge[1], jointEdge[2], jointEdge[3]};
				DrawPolyline(jointEdge, wallBorderColor, WallBorderWidth);
				return ;
			}
			// With different colors, two quads are drawn. The second reaches from the end edge to
			// mid + first, taking in the corner between the slabs.
			Vector3[] edgePolygon = new Vector3[] {startCorner, startCorner.Clone().Add(firstOffset), midCorner.Clone().Add(firstOffset), midCorner};
			FillPolygon(edgePolygon, Chart.Transparent, firstColor);
			DrawPolyline(edgePolygon, wallBorderColor, WallBorderWidth);
			edgePolygon = new Vector3[] {endCorner, endCorner.Clone().Add(secondOffset), midCorner.Clone().Add(firstOffset).Add(secondOffset), midCorner.Clone().Add(firstOffset)};
			FillPolygon(edgePolygon, Chart.Transparent, secondColor);
			DrawPolyline(edgePolygon, wallBorderColor, WallBorderWidth);
		}
		/// <summary>
		/// Grid lines lie in the planes through the nearest corner: on the xy wall at its height,
		/// running across the depth, and on the zx wall at its depth, running up the height. Hidden
		/// walls get no line.
		/// </summary>
		private void DrawXGridLine(double value, int nearest, int color, int width)
		{
			value = xAxisObj.ToCoordinate(value);
			if (xyWallVisible)
			{
				int heightPos = (nearest & 1) == 0 ? 0 : PlotHeight;
				DrawLine3D(value, heightPos, 0, value, heightPos, PlotDepth, color, width);
			}
			if (zxWallVisible)
			{
				int depthPos = (nearest & 2) == 0 ? 0 : PlotDepth;
				DrawLine3D(value, 0, depthPos, value, PlotHeight, depthPos, color, width);
			}
		}
		/// <summary>
		/// z values are vertical positions. Lines run across the depth on the yz wall and across
		/// the width on the zx wall.
		/// </summary>
		private void DrawZGridLine(double value, int nearest, int color, int width)
		{
			value = zAxisObj.ToCoordinate(value);
			if (yzWallVisible)
			{
				int widthPos = (nearest & 4) == 0 ? 0 : PlotWidth;
				DrawLine3D(widthPos, value, 0, widthPos, value, PlotDepth, color, width);
			}
			if (zxWallVisible)
			{
				int depthPos = (nearest & 2) == 0 ? 0 : PlotDepth;
				DrawLine3D(0, value, depthPos, PlotWidth, value, depthPos, color, width);
			}
		}
		/// <summary>
		/// The depth is measured from the far end, the same as in ToProjected.
		/// </summary>
		private void DrawYGridLine(double value, int nearest, int color, int width)
		{
			value = yAxisObj.GetLength() - yAxisObj.ToCoordinate(value);
			if (yzWallVisible)
			{
				int widthPos = (nearest & 4) == 0 ? 0 : PlotWidth;
				DrawLine3D(widthPos, 0, value, widthPos, PlotHeight, value, color, width);
			}
			if (xyWallVisible)
			{
				int heightPos = (nearest & 1) == 0 ? 0 : PlotHeight;
				DrawLine3D(0, heightPos, value, PlotWidth, heightPos, value, color, width);
			}
		}
		/// <summary>
		/// Passes its points to Projector.DrawLine as they are; callers give processed or already
		/// projected points.
		/// </summary>
		private void DrawLine(Vector3 start, Vector3 end, int color, int width)
		{
			Projector.DrawLine(drawArea, start, end, color, width);
		}
		/// <summary>
		/// Projects the model-space endpoints here before handing them to DrawLine.
		/// </summary>
		private void DrawLine3D(double x0, double y0, double z0, double x1, double y1, double z1, int color, int width)
		{
			Vector3 start = Projector.ProjectPoint(new Vector3(x0, y0, z0));
			Vector3 end = Projector.ProjectPoint(new Vector3(x1, y1, z1));
			DrawLine(start, end, color, width);
		}
		/// <summary>
		/// Draws consecutive segments without closing the loop, so the four-point slab outlines
		/// leave open the side lying on the wall. Empty arrays, a transparent color or a width of
		/// zero or less draw nothing.
		/// </summary>
		private void DrawPolyline(Vector3[] points, int color, int width)
		{
			if (MathUtil.ArrayLength(points) == 0 || color == Chart.Transparent || width <= 0)
				return ;
			Vector3 previous = Projector.ProjectPoint(points[0].Clone());
			for (int i = 1; i < points.Length; ++i)
			{
				Vector3 current = Projector.ProjectPoint(points[i].Clone());
				DrawLine(previous, current, color, width);
				previous = current;
			}
		}
		/// <summary>
		/// Returns null, so this chart type produces no image map areas.
		/// </summary>
		internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
		{
			return null;
		}
	}
}
