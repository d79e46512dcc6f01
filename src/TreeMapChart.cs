namespace ChartDirector
{
    /// <summary>
    /// Represents a tree map chart.
    /// </summary>
    public class TreeMapChart : BaseChart
    {
        private int debugMode;
        private TreeMapNode rootNode = new TreeMapNode(null, Chart.NoValue);
        private TreeMapNode[] levelPrototypes = new TreeMapNode[20];
        private int maxLevel = 20;
        private int mapLevel = -1;

        ///<exclude/>
        public TreeMapChart(int width, int height, int bgColor, int edgeColor, int raisedEffect)
        {
            setSize(width, height);
            setBackground(bgColor, edgeColor, raisedEffect);
            getLevelPrototype(0).setColors(Chart.Transparent, Chart.Transparent, 0);
            getLevelPrototype(1).setColors(-65528, -65535, 0);
            setPlotArea(1, 1, width - 2, height - 2);
        }

        ///<exclude/>
        public TreeMapChart(int width, int height, int bgColor, int edgeColor) :
            this(width, height, bgColor, edgeColor, 0)
        {
        }

        ///<exclude/>
        public TreeMapChart(int width, int height, int bgColor) :
            this(width, height, bgColor, Chart.Transparent, 0)
        {
        }

        /// <summary>
        /// Creates a TreeMapChart object.
        /// </summary>
        /// <param name="width">The width of the tree map chart in pixels.</param>
        /// <param name="height">The height of the tree map chart in pixels.</param>
        public TreeMapChart(int width, int height) :
            this(width, height, -65536, Chart.Transparent, 0)
        {
        }

        ///<exclude/>
        public void setDebugMode(int mode)
        {
            debugMode = mode;
        }

        internal override double getProperty(int propertyId)
        {
            if ((propertyId & ~0xff) == 0x200)
            {
                switch (propertyId & 0xff)
                {
                    case 4:
                        return rootNode.getLeftX();
                    case 8:
                        return rootNode.getTopY();
                    case 6:
                        return rootNode.getRightX();
                    case 2:
                        return rootNode.getBottomY();
                    default:
                        return 0;
                }
            }
            else
                return base.getProperty(propertyId);
        }

        /// <summary>
        /// Obtains the level prototypes for the tree map. A level prototype is a <see cref="TreeMapNode"/> object that
        /// specifies the default attributes for a given tree map level. At rendering time, any undefined attributes in
        /// a particular tree map node will be copied from the level prototype of that node.
        ///
        /// <para>The level prototypes are "virtual" tree map nodes that are not part of the tree map, so they will
        /// not appear visually on the tree map.</para>
        /// </summary>
        /// <param name="i">The level to obtain the level prototype.</param>
        /// <returns>The level prototype of the given level.</returns>
        public virtual TreeMapNode getLevelPrototype(int i)
        {
            //
            // Level prototypes are allocated as needed. The last level prototype is used for all deeper levels.
            //
            i = ChartDirector.Internal.MathUtil.Clamp(0, i, levelPrototypes.Length - 1);

            TreeMapNode ret = levelPrototypes[i];
            if (ret == null)
            {
                ret = levelPrototypes[i] = new TreeMapNode(null, 0);
                ret.setColors(Chart.Transparent, -65535, 0);
            }
            return ret;
        }

        /// <summary>
        /// Sets the tree map level at which the image map areas are generated.
        /// </summary>
        /// <param name="level">The level of the nodes to use for the image map.</param>
        public virtual void setMapLevel(int level)
        {
            mapLevel = level;
        }

        ///<exclude/>
        public virtual void setPlotArea(int x, int y, int width, int height)
        {
            getRootNode().SetBounds(x, y, x + width - 1, y + height - 1);
        }

        ///<exclude/>
        public virtual TreeMapNode getRootNode()
        {
            return rootNode;
        }

        //
        // Layout legend for tree map.
        //
        internal override void onLayoutLegend()
        {
        }

        //
        // Layout the tree map region
        //
        internal override void onLayoutChart()
        {
            layoutNode(rootNode, 0);
        }

        //
        // Render the chart image.
        //
        internal override void onPaint()
        {
            paintNode(rootNode, 0);
        }

        private int getLayoutMethod(TreeMapNode node, int levelIndex)
        {
            if ((node == null) || (0 > levelIndex))
                return 2;

            int method = node.LayoutMethod;
            if (method <= 0)
                method = getLevelPrototype(levelIndex).LayoutMethod;
            if (method <= 0)
                method = getLayoutMethod(node.parent, levelIndex - 1);
            return method;
        }

        private int getLayoutDirection(TreeMapNode node, int levelIndex)
        {
            if ((node == null) || (0 > levelIndex))
                return 7;

            int direction = node.LayoutDirection;
            if (direction <= 0)
                direction = getLevelPrototype(levelIndex).LayoutDirection;
            if (direction <= 0)
                direction = getLayoutDirection(node.parent, levelIndex - 1);
            return direction;
        }

        private double getAspectRatio(TreeMapNode node, int levelIndex)
        {
            if ((node == null) || (0 > levelIndex))
                return 0;

            double aspectRatio = node.AspectRatio;
            if (aspectRatio == Chart.NoValue)
                aspectRatio = getLevelPrototype(levelIndex).AspectRatio;
            if (aspectRatio == Chart.NoValue)
                aspectRatio = getAspectRatio(node.parent, levelIndex - 1);
            return aspectRatio;
        }

        private int getSortMode(TreeMapNode node, int levelIndex)
        {
            if ((node == null) || (0 > levelIndex))
                return 2;

            int sortMode = node.SortMode;
            if (sortMode < -1)
                sortMode = getLevelPrototype(levelIndex).SortMode;
            if (sortMode < -1)
                sortMode = getSortMode(node.parent, levelIndex - 1);
            return sortMode;
        }

        private bool getSwapXY(TreeMapNode node, int levelIndex)
        {
            if ((node == null) || (0 > levelIndex))
                return false;

            int swapXY = node.SwapXY;
            if (swapXY == 0)
                swapXY = getLevelPrototype(levelIndex).SwapXY;
            if (swapXY == 0)
                return getSwapXY(node.parent, levelIndex - 1);
            return swapXY > 0;
        }

        //
        // Layout the children of a tree map node recursively. Assume the node itself has already been laid out.
        //
        private void layoutNode(TreeMapNode node, int levelIndex)
        {
            //
            // Nothing to lay out for this layout method or without children
            //
            int layoutMethod = getLayoutMethod(node, levelIndex);
            if (layoutMethod == 6)
                return;

            TreeMapNode[] children = node.GetChildArray();
            if (children == null)
                return;

            for (int i = 0; i < children.Length; ++i)
                children[i].SetOrder(i);

            //
            // Perform sort
            //
            int sortMode = getSortMode(node, levelIndex);
            if (!ChartDirector.Internal.MathUtil.IsBetween(-1, sortMode, 1) && (layoutMethod == 2))
                sortMode = -1;
            if ((sortMode == 1) || (sortMode == -1))
            {
                children = (TreeMapNode[])children.Clone();
                System.Array.Sort(children);
                if (sortMode == -1)
                    System.Array.Reverse(children);
            }
            node.childCache = children;

            //
            // Use the appropriate layout algorithm. 
            //
            ChartDirector.Internal.TreeMapLayout layout;
            switch (layoutMethod)
            {
                case 1:
                    {
                        layout = new ChartDirector.Internal.SliceAndDiceLayout(levelIndex, false);
                        break;
                    }

                case 3:
                    {
                        layout = new ChartDirector.Internal.AdaptiveSquarifiedLayout(true);
                        break;
                    }

                case 4:
                    {
                        layout = new ChartDirector.Internal.BinaryTreeLayout(true);
                        break;
                    }

                case 5:
                    {
                        layout = new ChartDirector.Internal.BinaryTreeLayout(false);
                        break;
                    }

                default:
                    {
                        layout = new ChartDirector.Internal.SquarifiedLayout();
                        break;
                    }
            }
            double left = node.GetLeft();
            double top = node.GetTop();
            double right = node.GetRight();
            double bottom = node.GetBottom();

            //
            // Mirror the layout box according to the layout direction.
            //
            int direction = getLayoutDirection(node, levelIndex);
            bool mirrorX = (direction == 3) || (direction == 6) || (direction == 9);
            bool mirrorY = (direction >= 1) && (direction <= 3);
            if (mirrorX)
                ChartDirector.Internal.MathUtil.Swap(ref left, ref right);
            if (mirrorY)
                ChartDirector.Internal.MathUtil.Swap(ref top, ref bottom);

            bool swapXY = getSwapXY(node, levelIndex);
            if (swapXY)
            {
                ChartDirector.Internal.MathUtil.Swap(ref left, ref top);
                ChartDirector.Internal.MathUtil.Swap(ref right, ref bottom);
            }
            layout.SetLevel(debugMode);

            //
            // Perform aspect ratio scaling
            //
            double aspectRatio = getAspectRatio(node, levelIndex);
            if (aspectRatio != 0)
            {
                double scale = System.Math.Abs(aspectRatio);
                if (aspectRatio > 0)
                    scale *= (bottom - top) / (right - left);

                //
                // Lay out in a horizontally scaled box, then scale back.
                //
                layout.Layout(children, 0, top, scale * (right - left), bottom);
                for (int i = 0; i < children.Length; ++i)
                {
                    TreeMapNode child = children[i];
                    child.SetBounds(left + child.GetLeft() / scale, child.GetTop(), left + child.GetRight() / scale,
                        child.GetBottom());
                }
            }
            else
                layout.Layout(children, left, top, right, bottom);

            //
            // Swap coordinates back if requested.
            //
            if (swapXY)
            {
                for (int i = 0; i < children.Length; ++i)
                {
                    TreeMapNode child = children[i];
                    child.SetBounds(child.GetTop(), child.GetLeft(), child.GetBottom(), child.GetRight());
                }
            }

            //
            // Undo the mirroring for the children.
            //
            if (mirrorX)
            {
                for (int i = 0; i < children.Length; ++i)
                {
                    TreeMapNode child = children[i];
                    child.SetBounds(child.GetRight(), child.GetTop(), child.GetLeft(), child.GetBottom());
                }
            }
            if (mirrorY)
            {
                for (int i = 0; i < children.Length; ++i)
                {
                    TreeMapNode child = children[i];
                    child.SetBounds(child.GetLeft(), child.GetBottom(), child.GetRight(), child.GetTop());
                }
            }

            //
            // Layout children recursively
            //
            int childrenLevelIndex = levelIndex + 1;
            if (childrenLevelIndex < maxLevel)
            {
                for (int i = 0; i < children.Length; ++i)
                    layoutNode(children[i], childrenLevelIndex);
            }
        }

        //
        // Render the nodes of a tree map recursively.
        //
        private void paintNode(TreeMapNode node, int levelIndex)
        {
            //
            // Nodes with zero value are not drawn, nor are their children.
            //
            if (node.getValue() == 0)
                return;

            int xMin = node.getLeftX();
            int yMin = node.getTopY();
            int xMax = node.getRightX();
            int yMax = node.getBottomY();
            TreeMapNode levelPrototype = getLevelPrototype(levelIndex);
            int fillColor = node.fillColor;
            if (fillColor == -1)
            {
                //
                // Fallback to level prototype, offset by the node order if it uses the data colors
                //
                if ((fillColor = levelPrototype.fillColor) == -65528)
                    fillColor += node.order;
            }

            int edgeColor = node.edgeColor;
            if (edgeColor == -1)
            {
                //
                // Fallback to level prototype, offset by the node order if it uses the data colors
                //
                if ((edgeColor = levelPrototype.edgeColor) == -65528)
                    edgeColor += node.order;
            }

            int raisedEffect = (node.raisedEffect != -2147483647) ? node.raisedEffect : levelPrototype.raisedEffect;
            if (raisedEffect == -2147483647)
                raisedEffect = 0;

            drawArea.SetColorTableEntry(fillColor, -65529);
            TreeMapNode[] children = node.childCache;
            if (children != null)
            {
                if (fillColor != Chart.Transparent)
                    drawArea.rect(xMin, yMin, xMax, yMax, Chart.Transparent, fillColor);
                for (int i = 0; i < children.Length; ++i)
                {
                    paintNode(children[i], levelIndex + 1);
                }
                drawArea.SetColorTableEntry(fillColor, -65529);
                if ((edgeColor != Chart.Transparent) || (raisedEffect != 0))
                    drawArea.rect(xMin, yMin, xMax, yMax, edgeColor, Chart.Transparent, raisedEffect);
            }
            else
            {
                //
                // No children.
                //
                drawArea.rect(xMin, yMin, xMax, yMax, edgeColor, fillColor, raisedEffect);
            }

            //
            // Get the label format. Fallback to the level prototype if necessary
            //
            ChartDirector.Internal.TreeMapLabelBox label = node.LabelBox;
            if (label == null)
                label = levelPrototype.LabelBox;

            if (label != null)
            {
                //
                // Substitute tags in the label if necessary.
                //
                string text = label.getText();
                label.setText(FormatNodeText(node, text, 0));

                //
                // We always clip the label to within the node boundary.
                //
                int[] oldClip = drawArea.GetClipRect();
                drawArea.setClipRect(xMin, yMin, xMax, yMax);

                //
                // Draw label to fit in the node boundary.
                //
                int alignment = label.GetAlignment();
                label.SetOffset(xMin + DrawArea.AlignOffsetX(xMax - xMin, alignment), yMin + DrawArea.AlignOffsetY(yMax - yMin, alignment), -1);
                label.HorizontalMaxWidth = xMax - xMin;
                label.VerticalMaxWidth = yMax - yMin;
                label.paint(drawArea);
                drawArea.setClipRect(oldClip[0], oldClip[1], oldClip[2], oldClip[3]);
                label.setText(text);
            }
        }

        ///<exclude/>
        internal override string onGetHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
        {
            queryFormat = ChartDirector.Internal.ImageMapUtil.ValueOrDefault(queryFormat, "index={index}&label={label}&value={value}");
            url = ChartDirector.Internal.ImageMapUtil.AppendQuery(url, queryFormat);

            //
            // Scan through all nodes in the tree map and output their image map entries
            //
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            addImageMapArea(buffer, getRootNode(), 0, url, extraAttr, offsetX, offsetY);
            return buffer.ToString();
        }

        private void addImageMapArea(System.Text.StringBuilder buffer, TreeMapNode node, int level, string url, string extraAttr,
            int offsetX, int offsetY)
        {
            int nodeCount = node.getNodeCount();
            if ((level != mapLevel) && (nodeCount > 0) && (level < maxLevel))
            {
                //
                // Not at the level yet, so we recursively process the children nodes.
                //
                for (int i = 0; i < nodeCount; ++i)
                    addImageMapArea(buffer, node.getNode(i), level + 1, url, extraAttr, offsetX, offsetY);
            }
            else
            {
                //
                // At the right level to show the ImageMap entry. Use the current node.
                //
                string href = FormatNodeText(node, url, 2);
                string extra = FormatNodeText(node, extraAttr, 1);
                ChartDirector.Internal.ImageMapUtil.a(buffer, new int[] {
                    node.getLeftX(), node.getTopY(), node.getRightX(), node.getBottomY() }, offsetX, offsetY, href, extra);
            }
        }

        ///<exclude/>
        internal string FormatNodeText(TreeMapNode node, string text, int mode)
        {
            ChartDirector.Internal.TemplateParser urlExp = new ChartDirector.Internal.TemplateParser(text, mode);
            string s;
            while ((s = urlExp.NextDirective()) != null)
                FormatNodeAttr(urlExp, node, s);
            return urlExp.ApplyFormat(numberFormat);
        }

        ///<exclude/>
        internal void FormatNodeAttr(ChartDirector.Internal.TemplateParser parser, TreeMapNode node, string key)
        {
            if (key.Equals("label"))
                parser.ReplaceCurrentTag(node.getLabel());
            else if (key.Equals("value"))
                parser.ReplaceCurrentTag(numberFormat.Format(parser.GetValue(), node.getValue()));
            else if (key.Equals("index"))
                parser.ReplaceCurrentTag(numberFormat.Format(parser.GetValue(), (double)node.order));
            else if (key.StartsWith("parent."))
            {
                if (node.parent != null) FormatNodeAttr(parser, node.parent, key.Substring(7));
            }
            else if (!((node.parent != null) && (node.parent.ExtraFields != null) && node.parent.ExtraFields.WriteField(parser, numberFormat, node.parent.order, node.order, key)))
                formatCustomAttr(parser, numberFormat, (node.parent == null) ? -1 : node.parent.order, node.order, key);
        }
    }
}
