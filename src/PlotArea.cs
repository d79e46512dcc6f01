/*
 * Lays out and paints the plot region of an XY chart. It owns the chart's axes and layers, fits
 * them into a pixel box and draws the background, grid, frame and axes onto one shared DrawArea.
 * The constructor creates four axes, and the swap flags decide which edge each one takes; axes
 * added later are extras that the same loops handle after them. LayoutPlotArea stacks the layers
 * by their gaps on every call, but derives axis scales from the layers' data ranges and symmetry
 * flags only on its first call. DrawBackground, DrawFrame, PaintLayers and DrawPlotFrame read the
 * box, stack offsets and tick pixels that layout leaves in the fields. Pixel-to-value conversion,
 * image maps and JSON export read that same state.
 */
using System;
using ChartDirector.Internal;
using System.Text;

namespace ChartDirector
{
   /// <summary>
   /// Keeps the plot box (mPosX, mPosY, mWidth, mHeight), the stack offsets that stacked layers add
   /// to it, and all style settings. The bottom edge is at mPosY + mHeight, so y grows downward.
   /// </summary>
   public class PlotArea
   {
      /// <summary>
      /// Indexes into mAxes of the four axes the constructor creates. GetYAxis, GetSecondYAxis,
      /// GetXAxis and GetSecondXAxis read indexes 0, 1, 2 and 3 in that order, while initLayout
      /// sets which edge each one sits on from the swap flags.
      /// </summary>
      internal const int LeftAxisIndex = 0;
      internal const int RightAxisIndex = 1;
      internal const int BottomAxisIndex = 2;
      internal const int TopAxisIndex = 3;
      /// <summary>
      /// Axes at this index and above were added after construction; the drawing loops visit them
      /// before the four edge axes.
      /// </summary>
      internal const int ExtraAxisStart = 4;
      internal const int AlignCenter = 5;

      /// <summary>
      /// Marks a colour or width that was not given; drawGrid and the edge-colour choice replace it
      /// with a fallback instead of drawing with it.
      /// </summary>
      private const int Unset = -1;
      /// <summary>
      /// Frame colour used when mEdgeColor is Unset and no axis is placed at the origin.
      /// </summary>
      private const int DefaultEdgeColor = unchecked((int)0xffff0001);
      /// <summary>
      /// Value of Axis.GetScaleType that makes coordToValue interpolate logarithmically.
      /// </summary>
      private const int LogScaleType = 4;
      /// <summary>
      /// Clip margins at or above this value turn clipping off: GetClipRect returns null and
      /// resetClipArea does nothing. The constructor's Int32.MaxValue margin starts in that state.
      /// </summary>
      private const int ClipLimit = 0x3fffffff;

      private XYChart mXYChart;

      private DrawArea mDrawArea;

      private NumberFormatter mFormatter;

      /// <summary>
      /// Axes in creation order; GetAxis and GetAxisIndex work on this index, not on the edge an
      /// axis sits on.
      /// </summary>
      private System.Collections.Generic.List<Axis> mAxes = new System.Collections.Generic.List<Axis>();

      /// <summary>
      /// Layer list that PaintLayers walks from the end to the start; AddLayer, MoveLayerBefore,
      /// MoveLayerAfter and moveGridBefore decide positions in it.
      /// </summary>
      private System.Collections.Generic.List<Layer> mLayers = new System.Collections.Generic.List<Layer>();

      /// <summary>
      /// Layers in the order AddLayer received them; reordering mLayers leaves this list unchanged,
      /// so GetLayerByIndex stays stable.
      /// </summary>
      private System.Collections.Generic.List<Layer> mLayersByIndex = new System.Collections.Generic.List<Layer>();

      private bool mSwapXAxes;

      private bool mSwapYAxes;

      private bool mSwapXY;

      /// <summary>
      /// Bit flags: bits 1 and 2 each ask positionAxesAtOrigin to move one axis onto the other's
      /// zero, and make LayoutPlotArea use scale mode 2 for the matching direction.
      /// </summary>
      private int mAxisAtOrigin;

      /// <summary>
      /// Bit flags that LayoutPlotArea reads to make data ranges symmetric about zero.
      /// </summary>
      private int mSymmetryOptions;

      /// <summary>
      /// Mode set by SetLayoutMode; LayoutPlotArea turns it into scale parameters for each axis.
      /// </summary>
      private int mScaleMode;

      private int mPosX;

      private int mPosY;

      private int mWidth;

      private int mHeight;

      /// <summary>
      /// Sums of all layers' GetGapX and GetGapY, rebuilt by layoutAxes. Nonzero values mean a back
      /// plane shifted right by mStackOffsetX and up by mStackOffsetY, joined to the front box by a
      /// left wall and a floor.
      /// </summary>
      private int mStackOffsetX;

      private int mStackOffsetY;

      /// <summary>
      /// Extra pixels around the plot box that stay visible while layers paint; see ClipLimit.
      /// </summary>
      private int mClipMargin;

      private int mEdgeColor;

      private int mBackgroundColor;

      /// <summary>
      /// Second band colour; Unset or a value equal to mBackgroundColor makes DrawBackground use
      /// one solid fill.
      /// </summary>
      private int mAltBgColor;

      /// <summary>
      /// Chooses which axis pair's ticks cut the bands: true uses the Y-named axes, false the
      /// X-named ones. Together with mSwapXY it also sets the band direction.
      /// </summary>
      private bool mAltBgVertical;

      private string mBgImage;

      /// <summary>
      /// Alignment 1 to 9 places one copy of the image; any other value tiles it.
      /// </summary>
      private int mBgAlign;

      /// <summary>
      /// Major and minor grid colours and widths follow here. Any of them except mHGridColor and
      /// mHGridWidth may be Unset, and drawGrid then resolves it through a chain that ends at the
      /// horizontal major setting.
      /// </summary>
      private int mHGridColor;

      private int mMinorHGridColor;

      private int mVGridColor;

      private int mMinorVGridColor;

      private int mHGridWidth;

      private int mMinorHGridWidth;

      private int mVGridWidth;

      private int mMinorVGridWidth;

      /// <summary>
      /// Splits PaintLayers into two passes. Entries with index at or above mLayers.Count -
      /// mGridLayer paint when drawOnTop is false, and the rest paint when it is true.
      /// </summary>
      private int mGridLayer;

      /// <summary>
      /// Optional axes whose ticks drive the grid in place of the default axes; null means the
      /// default.
      /// </summary>
      private Axis mXGridAxis;

      private Axis mYGridAxis;

      /// <summary>
      /// Set at the end of the first LayoutPlotArea. Scales are derived only while it is false, and
      /// setPos re-lays out only once it is true.
      /// </summary>
      private bool mInitDone;

      /// <summary>
      /// All four axes must exist before initLayout runs, because the edge getters index mAxes 0 to
      /// 3. The default grid is horizontal 0xe0e0e0 at width 1; vertical and minor settings start
      /// Unset so they copy it. Clipping starts off.
      /// </summary>
      internal PlotArea(XYChart xyChart, DrawArea d, NumberFormatter formatter)
      {
         mXYChart = xyChart;
         mDrawArea = d;
         mFormatter = formatter;
         AddAxis();
         AddAxis();
         AddAxis();
         AddAxis();
         mSwapXAxes = false;
         mSwapYAxes = false;
         mSwapXY = false;
         mAxisAtOrigin = 0;
         mSymmetryOptions = 0;
         mScaleMode = 0;
         mPosX = 0;
         mPosY = 0;
         mWidth = 0;
         mHeight = 0;
         mStackOffsetX = 0;
         mStackOffsetY = 0;
         mClipMargin = Int32.MaxValue;
         mEdgeColor = Unset;
         mBackgroundColor = Chart.Transparent;
         mAltBgColor = Chart.Transparent;
         mBgAlign = Chart.Center;
         mAltBgVertical = false;
         mHGridColor = 0xe0e0e0;
         mMinorHGridColor = Unset;
         mVGridColor = Unset;
         mMinorVGridColor = Unset;
         mHGridWidth = 1;
         mMinorHGridWidth = Unset;
         mVGridWidth = Unset;
         mMinorVGridWidth = Unset;
         mGridLayer = 0;
         mXGridAxis = null;
         mYGridAxis = null;
         mInitDone = false;
         initLayout();
      }

      /// <summary>
      /// Returns an edge of the plot box when the code's bits above the low byte equal 0x200 and
      /// the low byte names a side. For example, 0x200 | Chart.Right gives mPosX + mWidth. Any
      /// other code gives 0; a negative code never matches, because widening to long sets its upper
      /// bits.
      /// </summary>
      internal double GetAxisValue(int direction)
      {
         if ((direction & 0xffffff00L) == 0x200L)
         {
            switch (direction & 0xff)
            {
               case Chart.Left:
                  return mPosX;
               case Chart.Top:
                  return mPosY;
               case Chart.Right:
                  return mPosX + mWidth;
               case Chart.Bottom:
                  return mPosY + mHeight;
               default:
                  return 0;
            }
         }
         else
         {
            return 0;
         }
      }

      /// <summary>
      /// The new axis shares this plot area's chart, drawing surface and formatter. It takes the
      /// next index, so calls after construction yield extra axes from ExtraAxisStart on.
      /// </summary>
      internal Axis AddAxis()
      {
         Axis axis = new Axis(mXYChart, mDrawArea, mFormatter);
         mAxes.Add(axis);
         return axis;
      }

      /// <summary>
      /// Returns null past the end, which WriteJson relies on to stop its loop; a negative index
      /// throws from the List indexer.
      /// </summary>
      internal Axis GetAxis(int i)
      {
         return i < mAxes.Count ? mAxes[i] : null;
      }
      /// <summary>
      /// Null maps to BottomAxisIndex, the axis GetXAxis returns; an axis not held in mAxes gives
      /// -1.
      /// </summary>
      internal int GetAxisIndex(Axis axis)
      {
         if (axis == null) return BottomAxisIndex;
         for (int i = 0; i < mAxes.Count; ++i) if (axis == mAxes[i]) return i;
         return -1;
      }

      internal void SetLayoutMode(int mode)
      {
         mScaleMode = mode;
      }

      /// <summary>
      /// The four edge getters form one mapping. With mSwapXY off, left and right are GetXAxis and
      /// GetSecondXAxis (exchanged by mSwapXAxes), and top and bottom are GetSecondYAxis and
      /// GetYAxis (exchanged by mSwapYAxes). With mSwapXY on, the Y pair takes left and right and
      /// the X pair takes top and bottom. For every flag setting the four getters return four
      /// different axes.
      /// </summary>
      private Axis getLeftAxis()
      {
         if (!mSwapXY)
         {
            if (!mSwapXAxes)
            {
               return GetXAxis();
            }
            else
            {
               return GetSecondXAxis();
            }
         }
         else if (!mSwapYAxes)
         {
            return GetYAxis();
         }
         else
         {
            return GetSecondYAxis();
         }
      }

      private Axis getRightAxis()
      {
         if (!mSwapXY)
         {
            if (!mSwapXAxes)
            {
               return GetSecondXAxis();
            }
            else
            {
               return GetXAxis();
            }
         }
         else if (!mSwapYAxes)
         {
            return GetSecondYAxis();
         }
         else
         {
            return GetYAxis();
         }
      }

      private Axis getTopAxis()
      {
         if (!mSwapXY)
         {
            if (!mSwapYAxes)
            {
               return GetSecondYAxis();
            }
            else
            {
               return GetYAxis();
            }
         }
         else if (!mSwapXAxes)
         {
            return GetSecondXAxis();
         }
         else
         {
            return GetXAxis();
         }
      }

      private Axis getBottomAxis()
      {
         if (!mSwapXY)
         {
            if (!mSwapYAxes)
            {
               return GetYAxis();
            }
            else
            {
               return GetSecondYAxis();
            }
         }
         else if (!mSwapXAxes)
         {
            return GetXAxis();
         }
         else
         {
            return GetSecondXAxis();
         }
      }

      /// <summary>
      /// Draws a horizontal line across the back plane, shifted offsetX right and offsetY up. When
      /// either offset is positive, it also draws a diagonal from the front left edge at y to the
      /// start of that line. A transparent colour or non-positive width draws nothing.
      /// </summary>
      private void drawHLine(int y, int color, int width, int offsetX, int offsetY)
      {
         if (color == Chart.Transparent || width <= 0) return;

         mDrawArea.line(mPosX + offsetX, y - offsetY, mPosX + offsetX + mWidth, y - offsetY, color,
             width);

         if (offsetX > 0 || offsetY > 0)
         {
            mDrawArea.line(mPosX, y, mPosX + offsetX, y - offsetY, color, width);
         }
      }

      /// <summary>
      /// Vertical counterpart of drawHLine: a full-height line on the back plane, plus a diagonal
      /// from the front bottom edge at x when either offset is positive.
      /// </summary>
      private void drawVLine(int x, int color, int width, int offsetX, int offsetY)
      {
         if (color == Chart.Transparent || width <= 0) return;

         mDrawArea.line(x + offsetX, mPosY + mHeight - offsetY, x + offsetX, mPosY - offsetY, color, width);

         if (offsetX > 0 || offsetY > 0)
         {
            mDrawArea.line(x, mPosY + mHeight, x + offsetX, mPosY + mHeight - offsetY, color, width);
         }
      }

      /// <summary>
      /// Fills the plot area with a plain colour or bands, then an optional image, then draws every
      /// axis. It uses the current stack offsets, so stacked layers are reflected only after
      /// layoutAxes has set them.
      /// </summary>
      internal void DrawBackground()
      {
         if (mAltBgColor == Unset || mAltBgColor == mBackgroundColor)
         {
            // If there are no other background colors, we can just use a rectangle for
            // the background color.
            if (mBackgroundColor != Chart.Transparent)
            {
               // The fill goes on the back plane. When stacked, the left wall and the floor are
               // extruded from the front box's left and bottom edges by the offsets.
               mDrawArea.rect(mPosX + mStackOffsetX, mPosY + mHeight - mStackOffsetY,
                   mPosX + mStackOffsetX + mWidth, mPosY - mStackOffsetY, Chart.Transparent, mBackgroundColor);
               if (mStackOffsetX != 0 || mStackOffsetY != 0)
               {
                  mDrawArea.surface(mPosX, mPosY + mHeight, mPosX, mPosY, mStackOffsetX, mStackOffsetY,
                      Chart.Transparent, mBackgroundColor);
                  mDrawArea.surface(mPosX, mPosY + mHeight, mPosX + mWidth, mPosY + mHeight, mStackOffsetX,
                      mStackOffsetY, Chart.Transparent, mBackgroundColor);
               }
            }
         }
         else
         {
            // Bands are drawn only if at least one of the two colours is visible; otherwise only
            // the wall fill below could apply.
            if (mBackgroundColor != Chart.Transparent || mAltBgColor != Chart.Transparent)
            {
               // Use the primary axis for drawing the stripes.
               Axis axis = mAltBgVertical ? GetYAxis() : GetXAxis();

               // It is possible that the primary axis has no tick. In this case, we need to use the secondary
               // axis instead.
               int[] ticks = axis.GetTickPixels(false);
               // An axis with no ticks gives no band boundaries, so the secondary axis of the same
               // pair is tried. If it has none either, the loop below does not run.
               if (ticks == null || ticks.Length == 0)
               {
                  axis = mAltBgVertical ? GetSecondYAxis() : GetSecondXAxis();
                  ticks = axis.GetTickPixels(false);
               }

               // stp starts true and flips before the first band, so bands run background colour,
               // alternate colour, background colour and so on from the band start.
               bool stp = true; // Indicate a stripe is needed.
               // On a reversed range the bands start at the axis length and work down toward 0,
               // instead of up from 0.
               bool inv = axis.IsReversedRange(); // Indicate the scale is reversed.
               int axisOrigin = inv ? axis.GetLength() : 0;
               // Runs one step past the last tick so the final band reaches the axis end. Example:
               // ticks 0, 50, 100 on a 150-pixel axis. The tick at 0 equals the start and is
               // skipped, then bands 0–50 (background), 50–100 (alternate) and 100–150
               // (background) are drawn.
               for (int i = 0; ticks != null && i <= ticks.Length; ++i)
               {
                  int t = axisOrigin; // Value of tick.
                  if (i < ticks.Length)
                  {
                     t = ticks[i]; // Regular tick.
                  }
                  else
                  {
                     // Last tick or stripe. Use start or end of axis.
                     t = inv ? 0 : axis.GetLength();
                  }

                  // A tick at the current band start would give an empty band, so it neither draws
                  // nor flips the colour.
                  if (t != axisOrigin)
                  {
                     // Alternate color
                     stp = !stp;

                     int c = stp ? mAltBgColor : mBackgroundColor;

                     if (c != Chart.Transparent)
                     {
                        // When exactly one of mSwapXY and mAltBgVertical is set, tick pixels run
                        // along x and the bands are vertical strips, each with a floor piece.
                        // Otherwise they count up from the bottom edge, and the bands are
                        // horizontal, each with a left-wall piece.
                        if (mSwapXY ^ mAltBgVertical)
                        {
                           mDrawArea.rect(mPosX + mStackOffsetX + t, mPosY + mHeight - mStackOffsetY,
                               mPosX + mStackOffsetX + axisOrigin, mPosY - mStackOffsetY,
                               Chart.Transparent, c);
                           if (mStackOffsetX != 0 || mStackOffsetY != 0)
                           {
                              mDrawArea.surface(mPosX + axisOrigin, mPosY + mHeight, mPosX + t,
                                  mPosY + mHeight, mStackOffsetX, mStackOffsetY, Chart.Transparent, c);
                           }
                        }
                        else
                        {
                           mDrawArea.rect(mPosX + mStackOffsetX,
                               mPosY + mHeight - t - mStackOffsetY, mPosX + mStackOffsetX + mWidth,
                               mPosY + mHeight - mStackOffsetY - axisOrigin, Chart.Transparent, c);
                           if (mStackOffsetX != 0 || mStackOffsetY != 0)
                           {
                              mDrawArea.surface(mPosX, mPosY + mHeight - axisOrigin, mPosX,
                                  mPosY + mHeight - t, mStackOffsetX, mStackOffsetY, Chart.Transparent, c);
                           }
                        }
                     }

                     // The band just drawn ends where the next one begins.
                     axisOrigin = t;
                  }
               }
            }

            // The wall that the bands did not cover gets one surface in the plain background
            // colour.
            if (mBackgroundColor != Chart.Transparent)
            {
               if (mStackOffsetX != 0 || mStackOffsetY != 0)
               {
                  if (mSwapXY ^ mAltBgVertical)
                  {
                     mDrawArea.surface(mPosX, mPosY + mHeight, mPosX, mPosY, mStackOffsetX, mStackOffsetY,
                         Chart.Transparent, mBackgroundColor);
                  }
                  else
                  {
                     mDrawArea.surface(mPosX, mPosY + mHeight, mPosX + mWidth, mPosY + mHeight,
                         mStackOffsetX, mStackOffsetY, Chart.Transparent, mBackgroundColor);
                  }
               }
            }
         }

         if (!MathUtil.IsNullOrEmpty(mBgImage))
         {
            // The rotated area only holds the loaded image; if load returns false, no image is
            // drawn.
            DrawArea bgLogo = mDrawArea.CreateRotatedArea(1, 1);
            if (bgLogo.load(mBgImage))
            {
               // Alignment 1 to 9 places one copy at the matching point of the back plane.
               // DrawArea.AlignOffsetX and AlignOffsetY turn the alignment and box size into the
               // offset.
               if (MathUtil.IsBetween(1, mBgAlign, 9))
               {
                  mDrawArea.merge(bgLogo, mPosX + mStackOffsetX + DrawArea.AlignOffsetX(mWidth + 1, mBgAlign), mPosY - mStackOffsetY + DrawArea.AlignOffsetY(mHeight + 1, mBgAlign), mBgAlign, 0);
               }
               else
               {
                  // Set the clip region to the plot area (including stacking margins, if any)
                  mDrawArea.setClipRect(mPosX + mStackOffsetX, mPosY - mStackOffsetY, mPosX + mWidth + mStackOffsetX, mPosY + mHeight - mStackOffsetY);

                  // Tile the image over the plot area
                  for (int y = 0; y < mHeight; y += bgLogo.getHeight())
                  {
                     // Tiles from the back plane's top-left corner in steps of the image size; the
                     // clip rectangle set above trims the last row and column, and it is reset to
                     // unbounded afterwards.
                     for (int x = 0; x < mWidth; x += bgLogo.getWidth())
                     {
                        mDrawArea.merge(bgLogo, mPosX + mStackOffsetX + x, mPosY - mStackOffsetY + y, Chart.TopLeft, 0);
                     }
                  }

                  // Reset the clip region
                  mDrawArea.setClipRect(0, 0, Int32.MaxValue, Int32.MaxValue);
               }
            }
         }
         // Extra axes are drawn first, from the highest index down, and the bottom edge axis last,
         // so on any overlap the later axes land on top.
         for (int i = mAxes.Count - 1; i >= ExtraAxisStart; --i) drawAxis(GetAxis(i));
         drawAxis(getRightAxis());
         drawAxis(getLeftAxis());
         drawAxis(getTopAxis());
         drawAxis(getBottomAxis());
      }

      /// <summary>
      /// Draws the grid lines, then the back plane outline and both side surface outlines when
      /// stacked, then the axis borders without labels. DrawPlotFrame does the pass with labels.
      /// </summary>
      internal void DrawFrame()
      {
         drawGrid(mStackOffsetX, mStackOffsetY);
         // An explicit mEdgeColor wins. Otherwise the frame is transparent when any axis sits at
         // the origin, and DefaultEdgeColor when none does.
         int color = (mEdgeColor == Unset) ? ((mAxisAtOrigin != 0) ? Chart.Transparent : DefaultEdgeColor) : mEdgeColor;
         if (mStackOffsetX != 0 || mStackOffsetY != 0)
         {
            mDrawArea.rect(mPosX + mStackOffsetX, mPosY + mHeight - mStackOffsetY,
                mPosX + mStackOffsetX + mWidth, mPosY - mStackOffsetY, color, Chart.Transparent);
            mDrawArea.surface(mPosX, mPosY + mHeight, mPosX, mPosY, mStackOffsetX, mStackOffsetY,
                color, Chart.Transparent);
            mDrawArea.surface(mPosX, mPosY + mHeight, mPosX + mWidth, mPosY + mHeight, mStackOffsetX,
                mStackOffsetY, color, Chart.Transparent);
         }
         drawAxisBorder(false, mStackOffsetX, mStackOffsetY);
      }

      /// <summary>
      /// Unset values fall back in this chain: minor horizontal to major horizontal, vertical to
      /// major horizontal, minor vertical to the resolved vertical value. After construction the
      /// vertical grid therefore uses 0xe0e0e0 at width 1. The one-argument setGridColor sets
      /// vertical to Chart.Transparent, and its minor lines inherit that, so both vanish.
      /// </summary>
      private void drawGrid(int offsetX, int offsetY)
      {
         int hColor = mHGridColor;
         int minorHColor = (mMinorHGridColor == Unset) ? mHGridColor : mMinorHGridColor;
         int vColor = (mVGridColor == Unset) ? mHGridColor : mVGridColor;
         int minorVColor = (mMinorVGridColor == Unset) ? vColor : mMinorVGridColor;
         int hWidth = mHGridWidth;
         int minorHWidth = (mMinorHGridWidth == Unset) ? mHGridWidth : mMinorHGridWidth;
         int vWidth = (mVGridWidth == Unset) ? mHGridWidth : mVGridWidth;
         int minorVWidth = (mMinorVGridWidth == Unset) ? vWidth : mMinorVGridWidth;
         // Grid lines from the X-named axes run horizontally unless mSwapXY is set; lines from the
         // Y-named axes run the other way.
         drawGridLines(!mSwapXY, mYGridAxis, GetXAxis(), GetSecondXAxis(), hColor, minorHColor, hWidth,
             minorHWidth, offsetX, offsetY);
         drawGridLines(mSwapXY, mXGridAxis, GetYAxis(), GetSecondYAxis(), vColor, minorVColor, vWidth,
             minorVWidth, offsetX, offsetY);
      }

      private void drawGridLines(bool horizontal, Axis gridAxis, Axis axis, Axis altAxis, int color,
          int minorColor, int width, int minorWidth, int offsetX, int offsetY)
      {
         // Returns early only when both major and minor lines are invisible, because either kind
         // alone may still need drawing.
         if (color == Chart.Transparent || width <= 0)
         {
            if (minorColor == Chart.Transparent || minorWidth <= 0)
            {
               return;
            }
         }

         // Tick source order: an explicit grid axis, else the primary axis, else the secondary
         // axis if the primary has no ticks.
         int[] ticks;
         if (gridAxis != null)
         {
            ticks = gridAxis.GetTickPixels(true);
         }
         else
         {
            ticks = axis.GetTickPixels(true);
            if (MathUtil.ArrayLength(ticks) == 0)
            {
               ticks = altAxis.GetTickPixels(true);
            }
         }
         if (MathUtil.ArrayLength(ticks) == 0)
         {
            return;
         }

         for (int i = 0; i < ticks.Length; ++i)
         {
            int pos = ticks[i] & Int32.MaxValue;
            bool isMinor = (ticks[i] & Int32.MinValue) != 0;
            int c = isMinor ? minorColor : color;
            int w = isMinor ? minorWidth : width;
            if (horizontal)
            {
               drawHLine(mPosY + mHeight - pos, c, w, offsetX, offsetY);
            }
            else
            {
               drawVLine(mPosX + pos, c, w, offsetX, offsetY);
            }
         }
      }

      /// <summary>
      /// With 5 layers and mGridLayer 2, the drawOnTop false pass paints indexes 4 and 3, and the
      /// true pass paints 2, 1 and 0. Each pass walks from the highest index down, so index 0
      /// paints last. The clip from GetClipRect covers both passes; postPaint runs for every layer
      /// after the top pass, outside the clip.
      /// </summary>
      internal void PaintLayers(bool drawOnTop)
      {
         setGridClipArea();
         for (int i = mLayers.Count - 1; i >= 0; --i)
         {
            Layer layer = (Layer)mLayers[i];
            if (mGridLayer + i >= mLayers.Count ^ drawOnTop)
            {
               layer.paint();
            }
         }
         resetClipArea();
         if (drawOnTop)
            for (int i = mLayers.Count - 1; i >= 0; --i)
               ((Layer)mLayers[i]).postPaint();
      }
      /// <summary>
      /// Returns left, top, right, bottom: the plot box widened by the margin on every side, and by
      /// the stack offsets at the top and right. Example: box at (50, 30), 200 by 100, offsets (10,
      /// 5), margin 2 gives (48, 23, 262, 132).
      /// </summary>
      internal int[] GetClipRect()
      {
         return (mClipMargin < ClipLimit) ? new int[] {
                mPosX - mClipMargin, mPosY - mStackOffsetY - mClipMargin,mPosX +
                mWidth + mStackOffsetX + mClipMargin, mPosY + mHeight + mClipMargin } : null;
      }
      void setGridClipArea()
      {
         int[] c = GetClipRect();
         if (c != null)
            mDrawArea.setClipRect(c[0], c[1], c[2], c[3]);
      }
      /// <summary>
      /// Undoes only a clip that setGridClipArea actually set, since both use the same ClipLimit
      /// test.
      /// </summary>
      void resetClipArea()
      {
         if (mClipMargin < ClipLimit)
            mDrawArea.setClipRect(0, 0, Int32.MaxValue, Int32.MaxValue);
      }

      /// <summary>
      /// A dstLayer not in the list counts as index 0, which moves srcLayer to the front of the
      /// list.
      /// </summary>
      internal void MoveLayerBefore(Layer srcLayer, Layer dstLayer)
      {
         setLayerZOrder(srcLayer, Math.Max(0, mLayers.IndexOf(dstLayer)));
      }

      internal void MoveLayerAfter(Layer srcLayer, Layer dstLayer)
      {
         // A dstLayer not in the list gives IndexOf -1, so i becomes 0 and is then replaced by
         // Count, which moves srcLayer to the end.
         int i = mLayers.IndexOf(dstLayer) + 1;
         if (i <= 0) i = mLayers.Count;
         setLayerZOrder(srcLayer, i);
      }

      /// <summary>
      /// newZPosition is a slot counted before removal; removing srcLayer first shifts later slots
      /// down by one, hence the -1 for forward moves. Example: in [A,B,C,D], moving A after C gives
      /// slot 3; removing A leaves [B,C,D], and inserting at 2 gives [B,C,A,D]. A source not in the
      /// list is ignored, and mLayersByIndex and mGridLayer are left unchanged.
      /// </summary>
      void setLayerZOrder(Layer srcLayer, int newZPosition)
      {
         int srcZPosition = mLayers.IndexOf(srcLayer);
         if (srcZPosition < 0 || newZPosition == srcZPosition) return;
         mLayers.RemoveAt(srcZPosition);
         mLayers.Insert(newZPosition - ((newZPosition > srcZPosition) ? 1 : 0), srcLayer);
      }

      /// <summary>
      /// Draws the front outline, then lets each axis render, from the last index down, then draws
      /// the axis borders with labels.
      /// </summary>
      internal void DrawPlotFrame()
      {
         int color = (mEdgeColor == Unset) ? ((mAxisAtOrigin != 0) ? Chart.Transparent : DefaultEdgeColor) : mEdgeColor;

         if (mStackOffsetX != 0 || mStackOffsetY != 0)
         {
            // When stacked, this draws the back plane's right edge, the front left and bottom
            // edges, and the connector from the front bottom-right corner to the back plane.
            mDrawArea.line(mPosX + mStackOffsetX + mWidth, mPosY + mHeight - mStackOffsetY,
                mPosX + mStackOffsetX + mWidth, mPosY - mStackOffsetY, color);
            mDrawArea.line(mPosX, mPosY + mHeight, mPosX, mPosY, color);
            mDrawArea.line(mPosX, mPosY + mHeight, mPosX + mWidth, mPosY + mHeight, color);
            mDrawArea.line(mPosX + mWidth, mPosY + mHeight, mPosX + mStackOffsetX + mWidth,
                mPosY - mStackOffsetY + mHeight, color);
         }
         else
         {
            mDrawArea.rect(mPosX, mPosY + mHeight, mPosX + mWidth, mPosY, color, Chart.Transparent);
         }

         for (int i = mAxes.Count - 1; i >= 0; --i)
         {
            GetAxis(i).RenderAxis();
         }

         drawAxisBorder(true, mStackOffsetX, mStackOffsetY);
      }

      void drawAxisBorder(bool drawAxisLabels, int stackX, int stackY)
      {
         // Same visiting order as DrawBackground: extra axes, then right, left, top and bottom.
         for (int i = mAxes.Count - 1; i >= ExtraAxisStart; --i)
         {
            drawAxisBorder(GetAxis(i), drawAxisLabels, stackX, stackY);
         }
         drawAxisBorder(getRightAxis(), drawAxisLabels, stackX, stackY);
         drawAxisBorder(getLeftAxis(), drawAxisLabels, stackX, stackY);
         drawAxisBorder(getTopAxis(), drawAxisLabels, stackX, stackY);
         drawAxisBorder(getBottomAxis(), drawAxisLabels, stackX, stackY);
      }

      void drawAxisBorder(Axis axis, bool drawAxisLabels, int stackX, int stackY)
      {
         // The alignment code picks the call. Right and Left use DrawGridStyle across the width;
         // Top and Bottom use DrawMarkLines across the height. Right and Top pass drawAxisLabels
         // for both flags, while Left and Bottom pass false for the second. Any other code draws
         // nothing.
         switch (axis.GetAlignmentCode())
         {
            case Chart.Right:
               axis.DrawGridStyle(mPosX, mPosY + mHeight, mWidth, stackX, stackY, drawAxisLabels, drawAxisLabels);
               break;
            case Chart.Left:
               axis.DrawGridStyle(mPosX, mPosY + mHeight, mWidth, stackX, stackY, drawAxisLabels, false);
               break;
            case Chart.Top:
               axis.DrawMarkLines(mPosX, mPosY + mHeight, mHeight, stackX, stackY, drawAxisLabels, drawAxisLabels);
               break;
            case Chart.Bottom:
               axis.DrawMarkLines(mPosX, mPosY + mHeight, mHeight, stackX, stackY, drawAxisLabels, false);
               break;
            default:
               break;
         }
      }

      void drawAxis(Axis axis)
      {
         // Vertical axes get the box width and non-vertical axes the box height, each anchored at
         // the bottom-left corner with the stack offsets.
         if (axis.IsVertical())
            axis.DrawPlotArea(mPosX, mPosY + mHeight, mWidth, mStackOffsetX, mStackOffsetY);
         else
            axis.DrawTitle(mPosX, mPosY + mHeight, mHeight, mStackOffsetX, mStackOffsetY);
      }
      /// <summary>
      /// Fixed index lookups that ignore the swap flags, unlike the edge getters.
      /// </summary>
      internal Axis GetXAxis()
      {
         return GetAxis(BottomAxisIndex);
      }
      internal Axis GetSecondXAxis()
      {
         return GetAxis(TopAxisIndex);
      }
      internal Axis GetYAxis()
      {
         return GetAxis(LeftAxisIndex);
      }
      internal Axis GetSecondYAxis()
      {
         return GetAxis(RightAxisIndex);
      }

      internal void SetSwapXAxes(bool b)
      {
         // Each swap setter reruns initLayout so the alignment codes follow the new edge mapping
         // at once.
         mSwapXAxes = b;
         initLayout();
      }

      internal void SetSwapYAxes(bool b)
      {
         mSwapYAxes = b;
         initLayout();
      }

      internal void SetHorizontalLayout(bool swap)
      {
         mSwapXY = swap;
         initLayout();
      }

      internal void SetFlags(int axisAtOrigin, int symmetryOptions)
      {
         // Only stored here. The symmetry bits act only during the first full LayoutPlotArea,
         // because they are read inside its mInitDone guard.
         mAxisAtOrigin = axisAtOrigin;
         mSymmetryOptions = symmetryOptions;
      }

      public virtual void setPos(int x, int y, int width, int height)
      {
         mPosX = x;
         mPosY = y;
         mWidth = width;
         mHeight = height;
         // Before the first layout this only stores the box. After it, LayoutPlotArea repositions
         // layers and axes but no longer recomputes scales.
         if (mInitDone)
            LayoutPlotArea();
      }

      public virtual int getLeftX()
      {
         return mPosX;
      }

      public virtual int getTopY()
      {
         return mPosY;
      }

      public virtual int getWidth()
      {
         return mWidth;
      }

      public virtual int getHeight()
      {
         return mHeight;
      }

      public virtual int getRightX()
      {
         // Built on the virtual getters, so an override of getLeftX or getWidth also moves these
         // values.
         return getLeftX() + getWidth();
      }

      public virtual int getBottomY()
      {
         return getTopY() + getHeight();
      }

      /// <summary>
      /// Converts a value on GetYAxis to a pixel. With mSwapXY off it is an x pixel measured from
      /// the left edge; with it on, a y pixel counted up from the bottom edge.
      /// </summary>
      internal double GetYCoordinate(double value)
      {
         if (!mSwapXY)
         {
            return mPosX + GetYAxis().ToCoordinate(value);
         }
         else
         {
            return mPosY + mHeight - GetYAxis().ToCoordinate(value);
         }
      }

      /// <summary>
      /// Same for an X-named axis, defaulting to GetXAxis when null. With mSwapXY off the result is
      /// a y pixel counted up from the bottom edge.
      /// </summary>
      internal double GetAxisCoordinate(double value, Axis xAxis)
      {
         xAxis = (xAxis == null) ? GetXAxis() : xAxis;
         if (!mSwapXY)
         {
            return mPosY + mHeight - xAxis.ToCoordinate(value);
         }
         else
         {
            return mPosX + xAxis.ToCoordinate(value);
         }
      }

      /// <summary>
      /// Inverse of GetYCoordinate: the pixels of the axis minimum and maximum become reference
      /// points, and coordToValue interpolates the given pixel between them.
      /// </summary>
      internal double GetYValueCoordinate(double value)
      {
         Axis axis = GetYAxis();
         double minVal = axis.getMinValue();
         double maxVal = axis.getMaxValue();

         return coordToValue(value, GetYCoordinate(minVal), GetYCoordinate(maxVal), minVal, maxVal,
             axis.GetScaleType() == LogScaleType);
      }

      internal double GetAxisValueCoordinate(double value, Axis xAxis)
      {
         xAxis = (xAxis == null) ? GetXAxis() : xAxis;
         double minVal = xAxis.getMinValue();
         double maxVal = xAxis.getMaxValue();
         return coordToValue(value, GetAxisCoordinate(minVal, xAxis), GetAxisCoordinate(
             maxVal, xAxis), minVal, maxVal, xAxis.GetScaleType() == LogScaleType);
      }

      /// <summary>
      /// ret is the pixel's fraction between the reference pixels and goes outside 0–1 for pixels
      /// beyond the ends. Linear example: pixels 100 and 300 for range 0–80 turn pixel 150 into ret
      /// 0.25, giving 20. Log example: range 1–1000 with ret 1/3 gives 10. Equal reference pixels
      /// give the midpoint for a pixel on them and 1.7e308 for any other pixel.
      /// </summary>
      private double coordToValue(double value, double minCoor, double maxCoor, double minVal,
          double maxVal, bool logScale)
      {
         double ret = 0.5;
         if (maxCoor != minCoor)
         {
            ret = (value - minCoor) / (maxCoor - minCoor);
         } else if (value != maxCoor) {
            return 1.7e308;
         }
         // On a log scale maxVal / minVal should be positive, because Math.Pow returns NaN for a
         // negative base with a fractional exponent.
         return logScale ? (Math.Pow(maxVal / minVal, ret) * minVal) :
             (ret * (maxVal - minVal) + minVal);
      }

      public virtual void setAltBgColor(bool horizontal, int color1, int color2, int edgeColor)
      {
         // horizontal true gives horizontal bands. An edgeColor of Unset restores the automatic
         // frame colour chosen in DrawFrame.
         mAltBgVertical = !horizontal;
         mBackgroundColor = color1;
         mAltBgColor = color2;
         mEdgeColor = edgeColor;
      }

      public virtual void setAltBgColor(bool horizontal, int color1, int color2)
      {
         setAltBgColor(horizontal, color1, color2, Unset);
      }

      public virtual void setBackground(int color, int altBgColor, int edgeColor)
      {
         // Plain backgrounds go through the band setter with horizontal bands; an alternate colour
         // of Unset makes DrawBackground use one solid fill.
         setAltBgColor(true, color, altBgColor, edgeColor);
      }

      public virtual void setBackground(int color, int altBgColor)
      {
         setBackground(color, altBgColor, Unset);
      }

      public virtual void setBackground(int color)
      {
         setBackground(color, Unset, Unset);
      }

      public virtual void set4QBgColor(int Q1Color, int Q2Color, int Q3Color, int Q4Color, int edgeColor)
      {
         // The four quadrant colours are passed through mXYChart.yZoneColor and xZoneColor with
         // threshold 0 to form one background value, and bands are turned off.
         int bg = mXYChart.xZoneColor(0, mXYChart.yZoneColor(0, Q3Color, Q2Color),
             mXYChart.yZoneColor(0, Q4Color, Q1Color));
         setBackground(bg, Unset, edgeColor);
      }

      public virtual void set4QBgColor(int Q1Color, int Q2Color, int Q3Color, int Q4Color)
      {
         set4QBgColor(Q1Color, Q2Color, Q3Color, Q4Color, Unset);
      }

      public virtual void setBackground(string img, int align)
      {
         // Only stored; DrawBackground loads the image on each call, placing one copy for
         // alignment 1 to 9 and tiling it otherwise.
         mBgImage = img;
         mBgAlign = align;
      }

      public virtual void setBackground(string img)
      {
         setBackground(img, Chart.Center);
      }

      public virtual void setBackground2(string img, int align)
      {
         setBackground(img, align);
      }

      public virtual void setBackground2(string img)
      {
         setBackground(img);
      }

      public virtual void setGridColor(int hGridColor, int vGridColor, int minorHGridColor,
          int minorVGridColor)
      {
         // Arguments may be Unset; drawGrid resolves them when drawing.
         mHGridColor = hGridColor;
         mVGridColor = vGridColor;
         mMinorHGridColor = minorHGridColor;
         mMinorVGridColor = minorVGridColor;
      }

      public virtual void setGridColor(int hGridColor, int vGridColor, int minorHGridColor)
      {
         setGridColor(hGridColor, vGridColor, minorHGridColor, Unset);
      }

      public virtual void setGridColor(int hGridColor, int vGridColor)
      {
         setGridColor(hGridColor, vGridColor, Unset, Unset);
      }

      public virtual void setGridColor(int hGridColor)
      {
         // This form makes vertical lines transparent, unlike the forms with more arguments, whose
         // Unset minor values copy the major ones.
         setGridColor(hGridColor, Chart.Transparent, Unset, Unset);
      }

      public virtual void setGridWidth(int hGridWidth, int vGridWidth, int minorHGridWidth,
          int minorVGridWidth)
      {
         // Unset widths copy the horizontal major width when drawGrid resolves them.
         mHGridWidth = hGridWidth;
         mMinorVGridWidth = minorVGridWidth;
         mMinorHGridWidth = minorHGridWidth;
         mVGridWidth = vGridWidth;
      }

      public virtual void setGridWidth(int hGridWidth, int vGridWidth, int minorHGridWidth)
      {
         setGridWidth(hGridWidth, vGridWidth, minorHGridWidth, Unset);
      }

      public virtual void setGridWidth(int hGridWidth, int vGridWidth)
      {
         setGridWidth(hGridWidth, vGridWidth, Unset, Unset);
      }

      public virtual void setGridWidth(int hGridWidth)
      {
         // Leaves the vertical width Unset, so vertical lines take hGridWidth.
         setGridWidth(hGridWidth, Unset, Unset, Unset);
      }

      public virtual void setGridAxis(Axis xGridAxis, Axis yGridAxis)
      {
         // A null argument keeps the axis set earlier; this method cannot return either direction
         // to the default axes.
         if (xGridAxis != null)
         {
            mXGridAxis = xGridAxis;
         }
         if (yGridAxis != null)
         {
            mYGridAxis = yGridAxis;
         }
      }

      public virtual void moveGridBefore(Layer layer)
      {
         // Sets mGridLayer to the number of entries from layer's index to the end of mLayers.
         // Example: with 5 layers and layer at index 1 it becomes 4, so indexes 1 to 4 paint in
         // PaintLayers' first pass and index 0 in the drawOnTop pass. Null or an unknown layer
         // puts every current layer in the first pass.
         if (layer != null)
         {
            int i = mLayers.IndexOf(layer);
            if (i >= 0)
            {
               mGridLayer = (mLayers.Count - i);
               return;
            }
         }
         mGridLayer = mLayers.Count;
      }

      public virtual void moveGridBefore()
      {
         moveGridBefore(null);
      }

      internal void SetClipMargin(int margin)
      {
         mClipMargin = margin;
      }

      void setPlotAreaSize(int minW, int maxW, int reqW)
      {
         // An empty or inverted span leaves mPosX and mWidth as they were.
         if (minW >= maxW)
         {
            return;
         }
         reqW = Math.Max(1, reqW);
         int t1 = getLeftAxis().getThickness();
         int t2 = getRightAxis().getThickness();
         // r1 is how many pixels the required width exceeds what the span leaves after the stack
         // offset and both axis thicknesses.
         int r1 = reqW - (maxW - minW - Math.Abs(mStackOffsetX) - t1 - t2);
         if (r1 > 0)
         {
            // The shortfall widens the span outward in proportion to each side's axis thickness,
            // or evenly when both are 0. Example: span 0–500, reqW 450, thicknesses 40 and 20,
            // stack offset 10. The span leaves 430, so r1 is 20, d1 is 13 and d2 is 7, giving span
            // -13 to 507, mPosX 27 and width exactly 450.
            int d1 = (t1 + t2 == 0) ? r1 / 2 : (r1 * t1) / (t1 + t2);
            int d2 = r1 - d1;
            minW -= d1;
            maxW += d2;
         }
         // A negative stack offset is reserved on the left and a positive one on the right; the
         // width never drops below 1.
         mPosX = minW + t1 + Math.Max(0, -mStackOffsetX);
         int right = maxW - t2 - Math.Max(0, mStackOffsetX);
         mWidth = Math.Max(1, right - mPosX);
      }

      void setPlotAreaSize2(int minH, int maxH, int reqH)
      {
         if (minH >= maxH)
         {
            return;
         }
         reqH = Math.Max(1, reqH);
         int t1 = getTopAxis().getThickness();
         int t2 = getBottomAxis().getThickness();
         int r1 = reqH - (maxH - minH - Math.Abs(mStackOffsetY) - t1 - t2);
         if (r1 > 0)
         {
            int d1 = (t1 + t2 == 0) ? r1 / 2 : (r1 * t1) / (t1 + t2);
            int d2 = r1 - d1;
            minH -= d1;
            maxH += d2;
         }
         // Same scheme for height using the top and bottom axes. A positive stack offset moves the
         // top down, since the back plane rises above the front box.
         mPosY = minH + t1 + Math.Max(0, mStackOffsetY);
         int top = maxH - t2 - Math.Max(0, -mStackOffsetY);
         mHeight = Math.Max(1, top - mPosY);
      }

      internal void SetLayout(int left, int top, int right, int bottom, int requiredWidth,
          int requiredHeight)
      {
         // The first LayoutPlotArea computes the stack offsets that the size functions subtract;
         // the second places layers and axes in the final box.
         LayoutPlotArea();
         setPlotAreaSize(left, right, requiredWidth);
         setPlotAreaSize2(top, bottom, requiredHeight);
         LayoutPlotArea();
      }

      internal Layer AddLayer(Layer layer)
      {
         // The new layer goes at index Count - mGridLayer, kept within 0 to Count, so it joins the
         // drawOnTop group just ahead of the entries in the first pass. The index passed to init
         // is its position in mLayersByIndex, the add order.
         mLayers.Insert(MathUtil.Clamp(0, mLayers.Count - mGridLayer, mLayers.Count), layer);
         mLayersByIndex.Add(layer);
         layer.init(mLayers.Count - 1, mXYChart, mDrawArea, mFormatter);
         return layer;
      }
      /// <summary>
      /// Get layer by the order in which it was added
      /// </summary>
      /// <param name="i"></param>
      /// <returns></returns>
      internal Layer GetLayerByIndex(int i)
      {
         // Testing against mLayers.Count works because AddLayer grows both lists together and
         // nothing here removes from either.
         return i < mLayers.Count ? mLayersByIndex[i] : null;
      }
      /// <summary>
      /// Get layer by z-order (0 for top layer)
      /// </summary>
      /// <param name="i"></param>
      /// <returns></returns>
      internal Layer GetLayerFromTop(int i)
      {
         // Index 0 maps to the last entry of mLayers, the one PaintLayers paints first within its
         // pass.
         return i < mLayers.Count ? mLayers[mLayers.Count - i - 1] : null;
      }

      internal int GetLayerCount()
      {
         return mLayers.Count;
      }

      internal void LayoutLegends()
      {
         // Runs in list order, independent of the PaintLayers split.
         for (int i = 0; i < mLayers.Count; ++i)
         {
            mLayers[i].layoutLegend();
         }
      }

      /// <summary>
      /// Positions layers and axes on every call. Only on the first call does it set axis scale
      /// parameters, gather data ranges, apply symmetry, set ranges and sync axes.
      /// positionAxesAtOrigin runs last each time because it depends on the current box.
      /// </summary>
      internal void LayoutPlotArea()
      {
         layoutAxes();
         if (!mInitDone)
         {
            // Mode 1 leaves the vertical direction at 0 and mode 3 leaves the horizontal one at 0.
            // Unless the mode is 4 or 5, origin bit 1 forces vertical mode 2 (except when vertical
            // is 3) and bit 2 forces horizontal mode 2.
            int verticalMode = (mScaleMode == 1) ? 0 : mScaleMode;
            int horizontalMode = (mScaleMode == 3) ? 0 : mScaleMode;
            if (mScaleMode != 4 && mScaleMode != 5)
            {
               if (verticalMode != 3 && (mAxisAtOrigin & 1) != 0)
               {
                  verticalMode = 2;
               }
               if ((mAxisAtOrigin & 2) != 0)
               {
                  horizontalMode = 2;
               }
            }

            for (int i = 0; i < mAxes.Count; ++i)
            {
               Axis a = GetAxis(i);
               // An axis uses the vertical mode when IsVertical differs from mSwapXY. Example:
               // mode 3 gives those axes (0.1, 0.1, 0), while the others fall to the default
               // zeros.
               switch ((a.IsVertical() ^ mSwapXY) ? verticalMode : horizontalMode)
               {
                  case 1:
                  case 2:
                     a.SetScaleParams(0.05, 0.05, 0.25);
                     break;
                  case 3:
                     a.SetScaleParams(0.1, 0.1, 0);
                     break;
                  case 4:
                     a.SetScaleParams(0, 0, 0);
                     break;
                  case 5:
                     a.SetScaleParams(0, 0, 0);
                     a.SetRounding(false, false);
                     break;
                  default:
                     if (a.IsVertical() ^ mSwapXY)
                     {
                        a.SetScaleParams(0.1, 0.1, 0.8);
                     }
                     else
                     {
                        a.SetScaleParams(0, 0, 0);
                     }
                     break;
               }
            }

            // Start values are beyond any real data, so with no layers, or layers reporting
            // nothing, min stays above max, which later steps read as an empty range.
            double minX = 1.69e308;
            double maxX = -1.69e308;
            bool allNoXData = true;
            double minTX = 1.69e308;
            double maxTX = -1.69e308;
            double minRX = 1.69e308;
            double maxRX = -1.69e308;
            bool hasTopXAxis = false;
            bool hasRightXAxis = false;

            for (int i = 0; i < mLayers.Count; ++i)
            {
               Layer layer = (Layer)mLayers[i];
               minX = Math.Min(minX, layer.GetMinX());
               maxX = Math.Max(maxX, layer.GetMaxX());
               if (!layer.HasNoXData())
               {
                  allNoXData = false;
               }
               // The first layer stacked on the axis replaces the range gathered so far and stops
               // further gathering for that axis; until then ranges from every layer are merged.
               if (!hasTopXAxis)
               {
                  if (layer.IsStackedOnAxis(GetXAxis()))
                  {
                     hasTopXAxis = true;
                     minTX = layer.GetMinY(GetXAxis());
                     maxTX = layer.GetMaxY(GetXAxis());
                  }
                  else
                  {
                     minTX = Math.Min(minTX, layer.GetMinY(GetXAxis()));
                     maxTX = Math.Max(maxTX, layer.GetMaxY(GetXAxis()));
                  }
               }
               if (!hasRightXAxis)
               {
                  if (layer.IsStackedOnAxis(GetSecondXAxis()))
                  {
                     hasRightXAxis = true;
                     minRX = layer.GetMinY(GetSecondXAxis());
                     maxRX = layer.GetMaxY(GetSecondXAxis());
                  }
                  else
                  {
                     minRX = Math.Min(minRX, layer.GetMinY(GetSecondXAxis()));
                     maxRX = Math.Max(maxRX, layer.GetMaxY(GetSecondXAxis()));
                  }
               }
            }

            // Bit 16 always, and bit 32 only when a range crosses zero, makes both ranges span -m
            // to m using their shared largest magnitude. An empty range is untouched, since the
            // min <= max test fails.
            if ((mSymmetryOptions & 16) != 0 || (mSymmetryOptions & 32) != 0)
            {
               double m = Math.Max(Math.Abs(Math.Min(minX, minTX)), Math.Abs(Math.Max(maxX,
                   maxTX)));

               if (minTX <= maxTX)
               {
                  if ((mSymmetryOptions & 16) != 0 || minTX * maxTX < 0)
                  {
                     maxTX = m;
                     minTX = -maxTX;
                  }
               }

               if (minX <= maxX)
               {
                  if ((mSymmetryOptions & 16) != 0 || minX * maxX < 0)
                  {
                     maxX = m;
                     minX = -maxX;
                  }
               }
            }
            // Bit 1 always, and bit 2 only for a range crossing zero, mirrors the X data range
            // alone. Example: -3 to 5 with bit 2 becomes -5 to 5.
            if ((mSymmetryOptions & 1) != 0 || (mSymmetryOptions & 2) != 0)
            {
               if (minX <= maxX)
               {
                  if ((mSymmetryOptions & 1) != 0 || minX * maxX < 0)
                  {
                     maxX = Math.Max(Math.Abs(minX), Math.Abs(maxX));
                     minX = -maxX;
                  }
               }
            }
            // Bits 4 and 8 apply the same rule to the range gathered for GetXAxis.
            if ((mSymmetryOptions & 4) != 0 || (mSymmetryOptions & 8) != 0)
            {
               if (minTX <= maxTX)
               {
                  if ((mSymmetryOptions & 4) != 0 || minTX * maxTX < 0)
                  {
                     maxTX = Math.Max(Math.Abs(minTX), Math.Abs(maxTX));
                     minTX = -maxTX;
                  }
               }
            }

            // The X data range goes to the axes at indexes 0 and 1, and each value range goes to
            // its own axis; syncAxes then runs after all ranges are set.
            layoutMainAxes(allNoXData, minX, maxX);
            layoutAxis(GetXAxis(), hasTopXAxis, minTX, maxTX);
            layoutAxis(GetSecondXAxis(), hasRightXAxis, minRX, maxRX);
            layoutExtraAxes(minX, maxX);
            syncAxes();
            mInitDone = true;
         }
         positionAxesAtOrigin();
      }

      internal void LayoutAll()
      {
         LayoutPlotArea();
         layoutCharts();
      }

      void initLayout()
      {
         // Writes each edge axis's alignment code from the current swap mapping; drawAxisBorder
         // and layoutAxes branch on these codes.
         getBottomAxis().SetAlignmentCode(Chart.Bottom);
         getTopAxis().SetAlignmentCode(Chart.Top);
         getLeftAxis().SetAlignmentCode(Chart.Left);
         getRightAxis().SetAlignmentCode(Chart.Right);
      }

      void layoutAxes()
      {
         // Offsets restart at 0 so repeated layouts do not add the gaps twice.
         mStackOffsetX = 0;
         mStackOffsetY = 0;
         for (int i = 0; i < mLayers.Count; ++i)
         {
            Layer layer = (Layer)mLayers[i];
            // Each layer is placed at the offsets accumulated before it. Example: three layers
            // with gaps (5, 3) sit at (x, y), (x+5, y-3) and (x+10, y-6), and the final offsets
            // are (15, 9).
            layer.setSize(mPosX + mStackOffsetX, mPosY - mStackOffsetY, mWidth, mHeight, mSwapXY);
            mStackOffsetX += layer.GetGapX();
            mStackOffsetY += layer.GetGapY();
         }

         for (int i = 0; i < mAxes.Count; ++i)
         {
            Axis axis = GetAxis(i);
            int a = axis.GetAlignmentCode();
            // Bottom and left axes anchor at the front box's bottom-left corner. Top anchors at
            // the back plane's top-left corner and Right at its bottom-right corner. Other codes
            // keep their layout box.
            switch (a)
            {
               case Chart.Bottom:
                  axis.SetLayoutBoxDefault(mPosX, mPosY + mHeight);
                  break;
               case Chart.Top:
                  axis.SetLayoutBoxDefault(mPosX + mStackOffsetX, mPosY - mStackOffsetY);
                  break;
               case Chart.Left:
                  axis.SetLayoutBoxDefault(mPosX, mPosY + mHeight);
                  break;
               case Chart.Right:
                  axis.SetLayoutBoxDefault(mPosX + mWidth + mStackOffsetX, mPosY + mHeight - mStackOffsetY);
                  break;
            }
            // Vertical axes span the box height and the others its width.
            axis.setLength(axis.IsVertical() ? mHeight : mWidth);
         }
      }

      void layoutMainAxes(bool allNoXData, double xMinValue, double xMaxValue)
      {
         // Synchronize primary and secondary axes.
         if (GetYAxis().GetIndentFlag() == -1 && GetSecondYAxis().GetIndentFlag() != -1)
         {
            GetYAxis().setIndent(GetSecondYAxis().GetIndentFlag() == 1);
         }
         if (GetSecondYAxis().GetIndentFlag() == -1 && GetYAxis().GetIndentFlag() != -1)
         {
            GetSecondYAxis().setIndent(GetYAxis().GetIndentFlag() == 1);
         }

         int xAxisScaling = GetYAxis().GetScaleKind();
         int topScaling = GetSecondYAxis().GetScaleKind();
         // A scale kind of 0 hides the axis, though it is still ranged below.
         GetYAxis().SetAxisVisible(xAxisScaling != 0);
         GetSecondYAxis().SetAxisVisible(topScaling != 0);

         // Kind 2 axes add their own min and max to the data range, and each kind 2 axis then gets
         // the merged range.
         if (xAxisScaling == 2)
         {
            xMinValue = Math.Min(xMinValue, Math.Min(GetYAxis().getMinValue(),
                GetYAxis().getMaxValue()));
            xMaxValue = Math.Max(xMaxValue, Math.Max(GetYAxis().getMinValue(),
                GetYAxis().getMaxValue()));
         }

         if (topScaling == 2)
         {
            xMinValue = Math.Min(xMinValue, Math.Min(GetSecondYAxis().getMinValue(),
                GetSecondYAxis().getMaxValue()));
            xMaxValue = Math.Max(xMaxValue, Math.Max(GetSecondYAxis().getMinValue(),
                GetSecondYAxis().getMaxValue()));
         }

         if (xAxisScaling == 2)
         {
            GetYAxis().SetLinearRange(xMinValue, xMaxValue);
         }

         if (topScaling == 2)
         {
            GetSecondYAxis().SetLinearRange(xMinValue, xMaxValue);
         }

         // When the second axis has kind 0, 6 or 7, GetYAxis is ranged first. The second copies
         // its min and max unless it has kind 6 or 7, and is then adjusted. The next branch swaps
         // the roles; when neither applies, both are ranged on their own.
         if (topScaling == 0 || topScaling == 6 || topScaling == 7)
         {
            if (xAxisScaling == 0 && allNoXData)
            {
               GetYAxis().SetLinearRange(xMinValue, xMaxValue);
            }

            adjustAxisRange(GetYAxis(), false, xMinValue, xMaxValue);
            if (topScaling != 6 && topScaling != 7)
            {
               GetSecondYAxis().setLinearScale(GetYAxis().getMinValue(),
                   GetYAxis().getMaxValue(), 1.7e308);
            }

            adjustAxisRange(GetSecondYAxis(), false, xMinValue, xMaxValue);
         }
         else if (xAxisScaling == 0 || xAxisScaling == 6 || xAxisScaling == 7)
         {
            adjustAxisRange(GetSecondYAxis(), false, xMinValue, xMaxValue);
            if (xAxisScaling != 6 && xAxisScaling != 7)
            {
               GetYAxis().setLinearScale(GetSecondYAxis().getMinValue(),
                   GetSecondYAxis().getMaxValue(), 1.7e308);
            }

            adjustAxisRange(GetYAxis(), false, xMinValue, xMaxValue);
         }
         else
         {
            adjustAxisRange(GetYAxis(), false, xMinValue, xMaxValue);
            adjustAxisRange(GetSecondYAxis(), false, xMinValue, xMaxValue);
         }
      }

      void layoutAxis(Axis a, bool hasOwnData, double minValue, double maxValue)
      {
         // An axis with a layer stacked on it is prepared for its own scale, and it stays visible
         // only when its range is non-empty.
         if (hasOwnData)
            prepareAxisForIndependentScale(a);
         a.SetAxisVisible(minValue <= maxValue);
         adjustAxisRange(a, true, minValue, maxValue);
      }

      void adjustAxisRange(Axis axis, bool isValueAxis, double minValue, double maxValue)
      {
         int s = axis.GetScaleKind();
         // Only kinds 0 and 1 on a log scale are changed here. A range crossing zero keeps its
         // larger side; for example, -20 to 500 becomes 0 to 500.
         if (s == 0 || s == 1)
         {
            if (axis.IsLogScale())
            {
               if (minValue < 0 && maxValue > 0)
               {
                  if (maxValue >= -minValue)
                  {
                     minValue = 0;
                  }
                  else
                  {
                     maxValue = 0;
                  }
               }

               // A zero end becomes one ten-thousandth of the other end, then moves to the
               // smallest positive (or largest negative) value any layer reports. Example: 0 to
               // 500 starts the minimum at 0.05.
               if (minValue == 0)
               {
                  minValue = maxValue / 10000;
                  for (int i = 0; i < mLayers.Count; ++i)
                  {
                     Layer layer = (Layer)mLayers[i];
                     minValue = Math.Min(minValue, isValueAxis ? layer.GetPositiveMinY(axis) :
                         layer.GetMinPositiveX());
                  }
               }
               else if (maxValue == 0)
               {
                  maxValue = minValue / 10000;
                  for (int i = 0; i < mLayers.Count; ++i)
                  {
                     Layer layer = (Layer)mLayers[i];
                     maxValue = Math.Max(maxValue, isValueAxis ? layer.GetNegativeMaxY(axis) :
                         layer.GetMaxNegativeX());
                  }
               }
            }
         }

         axis.RefreshLabels(minValue, maxValue);
      }

      void prepareAxisForIndependentScale(Axis a)
      {
         // Kind 0 gets setAutoScale(0, 0, 0). A label format is set to "{value}%" only when none
         // is given.
         if (a.GetScaleKind() == 0)
         {
            a.setAutoScale(0, 0, 0);
         }

         if (MathUtil.IsNullOrEmpty(a.GetFirstFormat()))
         {
            a.setLabelFormat("{value}%");
         }
      }

      void layoutExtraAxes(double xMinValue, double xMaxValue)
      {
         for (int i = ExtraAxisStart; i < mAxes.Count; ++i)
         {
            Axis axis = GetAxis(i);
            // Extra axes in the value direction gather layer ranges the way GetXAxis does, with
            // the first stacked layer's range replacing the rest. The other extra axes follow
            // GetYAxis's scale when they have kind 0, copy its indent if theirs is unset, and use
            // the X data range.
            if ((mSwapXY ^ axis.IsVertical()))
            {
               double minValue = 1.7e308;
               double maxValue = -1.7e308;
               for (int j = 0; j < mLayers.Count; ++j)
               {
                  Layer layer = (Layer)mLayers[j];
                  if (layer.IsStackedOnAxis(axis))
                  {
                     prepareAxisForIndependentScale(axis);
                     minValue = layer.GetMinY(axis);
                     maxValue = layer.GetMaxY(axis);
                     break;
                  }
                  else
                  {
                     minValue = Math.Min(minValue, layer.GetMinY(axis));
                     maxValue = Math.Max(maxValue, layer.GetMaxY(axis));
                  }
               }
               adjustAxisRange(axis, true, minValue, maxValue);
            }
            else
            {
               if (axis.GetScaleKind() == 0)
               {
                  axis.setLinearScale(GetYAxis().getMinValue(), GetYAxis().
                      getMaxValue(), 1.7e308);
               }

               if (GetYAxis().GetIndentFlag() != -1 && axis.GetIndentFlag() == -1)
               {
                  axis.setIndent(GetYAxis().GetIndentFlag() == 1);
               }

               adjustAxisRange(axis, false, xMinValue, xMaxValue);
            }
         }
      }

      void syncAxes()
      {
         // Runs after every axis has a range, so each SyncFromParent call sees final values.
         for (int i = 0; i < mAxes.Count; ++i)
         {
            GetAxis(i).SyncFromParent();
         }
      }

      void positionAxesAtOrigin()
      {
         // With no origin bits set, axes keep the edges that layoutAxes gave them.
         if (mAxisAtOrigin == 0)
         {
            return;
         }

         Axis hAxis = mSwapXY ? GetXAxis() : GetYAxis();
         Axis vAxis = mSwapXY ? GetYAxis() : GetXAxis();

         // Each axis is placed at the crossing axis's value closest to zero. Example: a range of 5
         // to 20 places it at 5, and -10 to 10 at 0.
         double hOrigin = roundZero(vAxis.getMinValue(), vAxis.getMaxValue());
         double vOrigin = roundZero(hAxis.getMinValue(), hAxis.getMaxValue());
         int hAxisPixel = (int)MathUtil.Round(mSwapXY ? GetYCoordinate(hOrigin) : GetAxisCoordinate(hOrigin,
             GetXAxis()));
         int vAxisPixel = (int)MathUtil.Round(mSwapXY ? GetAxisCoordinate(vOrigin, GetXAxis()) : GetYCoordinate(vOrigin));

         // Unswapped, bit 1 moves hAxis and bit 2 moves vAxis; mSwapXY reverses the bits.
         bool moveHAxis = (mAxisAtOrigin & (mSwapXY ? 2 : 1)) != 0;
         bool moveVAxis = (mAxisAtOrigin & (mSwapXY ? 1 : 2)) != 0;

         if (moveHAxis)
         {
            // The axis is labelled Top only when it lands exactly on the top edge and Bottom
            // otherwise, and its layout box is moved to the pixel.
            hAxis.SetAlignmentCode((hAxisPixel == mPosY) ? Chart.Top : Chart.Bottom);
            hAxis.SetLayoutBoxDefault(mPosX, hAxisPixel);
            if (hAxisPixel != mPosY && hAxisPixel != (mPosY + mHeight))
            {
               // Padding is set only for an axis strictly inside the box. Its first value is the
               // moved vAxis pixel, or the edge vAxis occupies, when vAxis has custom labels, and
               // Int32.MaxValue otherwise.
               int hAxisOppositePixel = Int32.MaxValue;
               if (vAxis.HasCustomLabels())
               {
                  if (moveVAxis)
                  {
                     hAxisOppositePixel = vAxisPixel;
                  }
                  else if (vAxis == getLeftAxis())
                  {
                     hAxisOppositePixel = mPosX;
                  }
                  else
                  {
                     hAxisOppositePixel = mPosX + mWidth;
                  }
               }

               // The second value is the opposite edge when the axis on that side has custom
               // labels, and Int32.MaxValue otherwise.
               int t = Int32.MaxValue;
               if (vAxis == getLeftAxis())
               {
                  if (getRightAxis().HasCustomLabels())
                  {
                     t = mPosX + mWidth;
                  }
               }
               else if (getLeftAxis().HasCustomLabels())
               {
                  t = mPosX;
               }
               hAxis.SetPadding(hAxisOppositePixel, t);
            }
         }

         if (moveVAxis)
         {
            // Mirrors the horizontal case: labelled Right only when the pixel is exactly on the
            // right edge.
            vAxis.SetAlignmentCode((vAxisPixel == (mPosX + mWidth)) ? Chart.Right : Chart.Left);
            vAxis.SetLayoutBoxDefault(vAxisPixel, mPosY + mHeight);
            if (vAxisPixel != mPosX && vAxisPixel != (mPosX + mWidth))
            {
               int vAxisOppositePixel = Int32.MaxValue;
               if (hAxis.HasCustomLabels())
               {
                  if (moveHAxis)
                  {
                     vAxisOppositePixel = hAxisPixel;
                  }
                  else if (hAxis == getBottomAxis())
                  {
                     vAxisOppositePixel = mPosY + mHeight;
                  }
                  else
                  {
                     vAxisOppositePixel = mPosY;
                  }
               }

               int t = Int32.MaxValue;
               if (hAxis == getBottomAxis())
               {
                  if (getTopAxis().HasCustomLabels())
                  {
                     t = mPosY;
                  }
               }
               else if (getBottomAxis().HasCustomLabels())
               {
                  t = mPosY + mHeight;
               }
               vAxis.SetPadding(vAxisOppositePixel, t);
            }
         }
      }

      void layoutCharts()
      {
         // Runs in list order after LayoutPlotArea has placed every layer.
         for (int i = 0; i < mLayers.Count; ++i)
         {
            mLayers[i].layoutChart();
         }
      }

      internal string GetImageMap(string url, string queryFormat, string extraAttr,
          int offsetX, int offsetY)
      {
         // No layers gives null. One layer returns its map as is, even null. With more, the
         // non-null maps are joined in list order, giving an empty string if all are null.
         if (mLayers.Count == 0)
         {
            return null;
         }
         if (mLayers.Count == 1)
         {
            return mLayers[0].getHTMLImageMap(url, queryFormat, extraAttr, offsetX, offsetY);
         }
         StringBuilder buffer = new StringBuilder();
         for (int i = 0; i < mLayers.Count; ++i)
         {
            string map = mLayers[i].getHTMLImageMap(url, queryFormat, extraAttr, offsetX, offsetY);
            if (map != null)
            {
               buffer.Append(map);
            }
         }
         return buffer.ToString();
      }

      internal void WriteJson(JsonWriter writer)
      {
         writer.WriteKey("axes").BeginArray();
         Axis axis;
         Layer layer;
         // Axes are written in index order until GetAxis returns null, and layers from
         // GetLayerFromTop(0) onward. The plot box comes from the virtual getters.
         for (int i = 0; (axis = GetAxis(i)) != null; ++i)
         {
            axis.WriteXml(writer);
         }
         writer.EndArray();

         writer.WriteKey("layers").BeginArray();
         for (int i = 0; (layer = GetLayerFromTop(i)) != null; ++i)
         {
            layer.WriteChartData(writer);
         }
         writer.EndArray();

         writer.WriteKey("plotarea").BeginObject();
         writer.AddIntProperty("x", getLeftX()).AddIntProperty("y", getTopY()).AddIntProperty("w",
              getWidth()).AddIntProperty("h", getHeight());
         writer.EndObject();
      }

      double roundZero(double val, double other)
      {
         // Returns 0 when zero lies between val and other. Otherwise it returns the end nearer
         // zero: 5 and 20 give 5, and -30 and -4 give -4.
         if (MathUtil.IsBetween(val, 0, other))
         {
            return 0;
         }
         else if (val > 0)
         {
            return Math.Min(val, other);
         }
         else
         {
            return Math.Max(val, other);
         }
      }
   }
}
