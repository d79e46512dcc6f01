using System;
using ChartDirector.Internal;

namespace ChartDirector
{
    /// <summary>
    /// StepLineLayer represents a stepped line drawing layer based on a XY dataset. It
    /// draws a step-based line for each dataset in the layer.
    /// </summary>
    public class StepLineLayer : LineLayer
    {
        private int m_stepPos = Chart.Left;

        public StepLineLayer()
        {
        }

        /// <summary>
        /// Sets the alignment of the steps relative to the data points.
        /// </summary>
        /// <param name="a">The alignment of the steps. Left alignments draw the horizontal
        /// step first, center alignments put the vertical step half way between the data
        /// points, and other alignments draw the vertical step first.</param>
        public virtual void setAlignment(int a)
        {
            m_stepPos = a;
        }

        //
        // Create a line object
        //
        internal override PlotLine createLineObj()
        {
            return new StepLineObject();
        }

        //
        // Layout a line object
        //
        internal override void layoutLineObj(int xOffset, int yOffset, PlotLine line)
        {
            ((StepLineObject)line).SetStepMode(m_stepPos);
            base.layoutLineObj(xOffset, yOffset, line);
        }

        //
        // Make the region image map based on the bounding box.
        //
        internal override int[] makeImageMap(int leftX, int leftY, int midX, int midY,
            int rightX, int rightY)
        {
            if (OwnerChart.xAxis().IsReversedRange())
            {
                MathUtil.Swap<int>(ref leftX, ref rightX);
                MathUtil.Swap<int>(ref leftY, ref rightY);
            }
        
            switch (m_stepPos)
            {
                case Chart.BottomLeft:
                case Chart.Left:
                case Chart.TopLeft:
                    leftX = midX;
                    rightX = midX + (rightX - midX) * 2;
                    break;
                case Chart.BottomRight:
                case Chart.Right:
                case Chart.TopRight:
                    leftX = midX + (leftX - midX) * 2;
                    rightX = midX;
                    break;
            } //switch

            if (leftX == rightX)
            {
                // avoid a zero-width box
                -- leftX;
                ++ rightX;
            }

            if ((DepthX == 0) && (DepthY == 0))
                return ClipRectangle(leftX, midY - hotSpotWidth, rightX, midY + hotSpotWidth);
            else
                return BuildSegmentMap(leftX, midY, rightX, midY);
        }



        //
        // StepLineObject - a line object drawing the steps
        //
        private class StepLineObject: PlotLine
        {
            public StepLineObject()
            {
            }

            //the step position
            internal virtual void SetStepMode(int a)
            {
                m_alignment = a;
            }

            // Add all points
            internal override void SetOffset(int leftx, int topy, int rightx, int bottomy)
            {
                base.SetOffset(leftx, topy, rightx, bottomy);
                if (Points.Count <= 0)
                    return;
                
                LinePoint[] rawPoints = Points.ToArray();
                Points.Clear();

                for (int i = 0; i < rawPoints.Length; ++i)
                {
                    LinePoint p = rawPoints[i];
                    p.X = MathUtil.Round(p.X);
                    p.Y = MathUtil.Round(p.Y);
                }

                switch (m_alignment)
                {
                    case Chart.Bottom:
                    case Chart.Center:
                    case Chart.Top:
                    {
                        // Center step aligned
                        addStepPointsCenter(rawPoints, leftx, topy, rightx, bottomy);
                        break;
                    }

                    case Chart.BottomLeft:
                    case Chart.Left:
                    case Chart.TopLeft:
                    {
                        // Left step aligned
                        addStepPointsLeft(rawPoints, leftx, topy, rightx, bottomy);
                        break;
                    }
                        
                    default: 
                    {
                        // Right and other step alignments
                        addStepPointsRight(rawPoints, leftx, topy, rightx, bottomy);
                        break;
                    }
                } //switch
            }

            //
            // Add all points - for center alignment
            //
            private void addStepPointsCenter(LinePoint[] rawPoints, int leftx, int topy, int rightx, int bottomy)
            {
                Points.Add(rawPoints[0]);
                for (int i = 0; i < rawPoints.Length - 1; ++i)
                {
                    LinePoint p0 = rawPoints[i];
                    LinePoint p1 = rawPoints[i + 1];
                    LinePoint last = Points[Points.Count - 1];

                    //x-position should be halfway along the previous and next points
                    int x = (int)((p0.X + p1.X) / 2);

                    bool modifyLast = false;
                    if (Points.Count > 1)
                    {
                        last.IsBreak = p0.IsBreak;
                        LinePoint next = Points[Points.Count - 2];
                        if ((next.Y == p0.Y) && (next.Y == last.Y) && (next.IsBreak == p0.IsBreak))
                        {
                            // can be replaced
                            if (((next.X >= last.X) && (last.X >= x)) || ((next.X <= last.X) && (last.X <= x)))
                                modifyLast = true;
                        }
                    }

                    if (modifyLast)
                        last.X = x;
                    else
                        Points.Add(new LinePoint(x, p0.Y, p0.IsBreak));
                    Points.Add(new LinePoint(x, p1.Y, p0.IsBreak));
                    Points.Add(p1);
                }
            }

            //
            // Add all points - for left alignment
            //
            private void addStepPointsLeft(LinePoint[] rawPoints, int leftx, int topy, int rightx, int bottomy)
            {
                Points.Add(rawPoints[0]);
                for (int i = 1; i < rawPoints.Length; ++i)
                {
                    LinePoint p0 = Points[Points.Count - 1];
                    LinePoint p1 = rawPoints[i];
                    Points.Add(new LinePoint(p1.X, p0.Y, p0.IsBreak));
                    Points.Add(p1);
                }
            }

            //
            // Add all points - for right and other alignments
            //
            private void addStepPointsRight(LinePoint[] rawPoints, int leftx, int topy, int rightx, int bottomy)
            {
                Points.Add(rawPoints[0]);
                for (int i = 0; i < rawPoints.Length - 1; ++i)
                {
                    LinePoint p0 = Points[Points.Count - 1];
                    LinePoint p1 = rawPoints[i + 1];
                    Points.Add(new LinePoint(p0.X, p1.Y, p0.IsBreak));
                    Points.Add(p1);
                }
            }

            private int m_alignment = Chart.Left;
        } //StepLineObject
    } //StepLineLayer
}
