namespace ChartDirector
{
    /// <summary>
    /// 该类用于表示图表上的图例。其中图例是一个包含图例键和相关标签的元素数组。
    /// 该类具有文本框功能。
    /// </summary>
    public class LegendBox : TextBoxImpl
    {
        //
        // 图例 的 是否反转显示
        //
        bool reverseLegend;

        //
        // 图例 的 是否显示线型
        //
        bool lineStyleKey;

        //
        // 图例 的 是否已完成布局
        //
        bool laidOut;

        //
        // 图例 的 键的列表
        //
        System.Collections.Generic.List<ChartDirector.Internal.LegendEntry> keyList = new System.Collections.Generic.List<ChartDirector.Internal.LegendEntry>();

        //
        // 图例 的 非键信息的列表
        //
        System.Collections.Generic.List<ChartDirector.Internal.LegendEntry> nonKeyInfoList = new System.Collections.Generic.List<ChartDirector.Internal.LegendEntry>();

        //
        // 键的 宽度
        //
        internal int KeyWidth = -1;

        //
        // 键的 高度
        //
        internal int KeyHeight = -1;

        //
        // 键的 与文本之间的 距离
        //
        internal int KeyGap = -1;

        //
        // 键间距
        //
        int keySpacing = -1;

        //
        // 行间距
        //
        int lineSpacing = -1;

        //
        // 列的 数量
        // ‘-2’表示：不要调整 列计数
        //
        int noOfCols = 1;

        //
        // 键的 边框颜色
        //
        internal int KeyEdgeColor = -65535;

        //
        // 键的 边框凸起效果
        //
        internal int KeyRaisedEffect;


        /// <summary>
        /// 构造 LegendBox 实例
        /// </summary>
        public LegendBox()
        {
            // 默认的 字体大小
            FontHeight = 10;
            // 默认的 对齐方式：左上
            Alignment = 7;
            // 默认 使用 分列布局
            Vertical = true;
        }

        //
        // 用于判断 该图例 是否 出现在 图表中 —— 是否已设定其 坐标
        //
        bool hasCoor()
        {
            return (PosX > -1048575) && (PosY > -1048575);
        }

        /// <summary>
        /// 获取文本框的HTML图像映射工具 信息(用于 指示可点击图像映射图像所在区域)。
        /// </summary>
        /// <param name="url">热点区域的 URL 信息。</param>
        /// <param name="queryFormat">查询字符串的 格式。</param>
        /// <param name="extraAttr">为 HTML 的 area 标签 提供的 额外的 属性。</param>
        /// <param name="offsetX">图例的 X 偏移。</param>
        /// <param name="offsetY">图例的 Y 偏移。</param>
        /// <returns>返回 HTML 图像映射工具 信息。</returns>
        public virtual string getHTMLImageMap(string url, string queryFormat, string extraAttr, int offsetX, int offsetY)
        {
            if (!hasCoor())
                return null;   // 未设定位置

            if (ChartDirector.Internal.MathUtil.IsNullOrEmpty(queryFormat))
                queryFormat = "dataSet={dataSet}&dataSetName={dataSetName}";   // 提供默认查询

            url = ChartDirector.Internal.ImageMapUtil.AppendQuery(url, queryFormat);
            System.Text.StringBuilder ret = new System.Text.StringBuilder();
            for(int i = 0; i < keyList.Count; i++)
            {
                string coor = getImageCoor(i, offsetX, offsetY);
                if (null != coor)
                {
                    ChartDirector.Internal.LegendEntry key = keyList[ i];
                    ChartDirector.Internal.ImageMapUtil.a(ret, coor, key.ResolveText(url, 2), key.ResolveText(extraAttr, 1));
                }
            }
            return ret.ToString();
        }

        /// <summary>
        /// 获取文本框的 HTML 图像映射 工具的 信息(用于 指示可点击图像映射图像所在区域)。
        /// </summary>
        /// <param name="url">热点区域的 URL 信息。</param>
        /// <param name="queryFormat">查询字符串的 格式。</param>
        /// <param name="extraAttr">为 HTML 的 area 标签 提供的 额外的 属性。</param>
        /// <returns>返回 HTML 图像映射工具 信息。</returns>
        public virtual string getHTMLImageMap(string url, string queryFormat, string extraAttr)
        {
            return getHTMLImageMap(url, queryFormat, extraAttr, 0, 0);
        }

        /// <summary>
        /// 获取文本框的HTML图像映射工具 信息(用于 指示可点击图像映射图像所在区域)。
        /// </summary>
        /// <param name="url">热点区域的 URL 信息。</param>
        /// <param name="queryFormat">查询字符串的 格式。</param>
        /// <returns>返回 HTML 图像映射工具 信息。</returns>
        public virtual string getHTMLImageMap(string url, string queryFormat)
        {
            return getHTMLImageMap(url, queryFormat, null, 0, 0);
        }

        /// <summary>
        /// 获取文本框的HTML图像映射工具 信息(用于 指示可点击图像映射图像所在区域)。 
        /// </summary>
        /// <param name="url">热点区域的 URL 信息。</param>
        /// <returns>返回 HTML 图像映射工具 信息。</returns>
        public virtual string getHTMLImageMap(string url)
        {
            return getHTMLImageMap(url, null, null, 0, 0);
        }

        /// <summary>
        /// 用于 判断 是否使用线型键，线型 该属性只适用于当符号类型键被显示时。
        /// </summary>
        public virtual void setLineStyleKey()
        {
            setLineStyleKey(true);
        }

        /// <summary>
        /// 用于 获取 键的宽度。
        /// </summary>
        internal int GetKeyWidth()
        {
            if (KeyWidth >= 0)
                return KeyWidth;
            else
                return (int)ChartDirector.Internal.MathUtil.Round(getFontHeight());
        }

        /// <summary>
        /// 用于 获取 键的高度。
        /// </summary>
        internal int GetKeyHeight()
        {
            if (KeyHeight >= 0)
                return KeyHeight;
            else
                return (int)ChartDirector.Internal.MathUtil.Round(getFontHeight());
        }

        /// <summary>
        /// 对 图例 进行布局计算。
        /// </summary>
        /// <param name="d">用于计算的 DrawArea 实例。</param>
        internal override void layout(DrawArea d)
        {
            if (laidOut)
                return;   // 避免 二次布局
            else
                laidOut = true;

            keyList.Sort();
            if (reverseLegend)
                keyList.Reverse();

            if (ChartDirector.Internal.MathUtil.IsNullOrEmpty(Text))
                Text = "{dataSetName}";

            if (-1 == EdgeColor)
                EdgeColor = Vertical ? -65535 : unchecked((int)(0xff000000));

            bool has_symbol = false;
            bool has_key = false;
            int max_width = (int)getFontWidth();
            int max_height = (int)getFontHeight();
            int max_symbol_width = (int)getFontWidth() * 2;
            //
            // 统计 非键信息 和 键 的 最大宽度、高度，以及 符号键的宽度的最大值
            //
            for (int i = 0; i < nonKeyInfoList.Count; i++)
            {
                ChartDirector.Internal.LegendEntry key = nonKeyInfoList[ i];
                ChartDirector.Internal.ClipFlags dim = key.MeasureItem(d);
                if ((dim.Rotation != 0) && (dim.Offset != 0))
                {
                    has_key = true;
                    max_width = System.Math.Max(max_width, dim.Rotation);
                    max_height = System.Math.Max(max_height, dim.Offset);
                    max_symbol_width = System.Math.Max(max_symbol_width, dim.Rotation * (dim.Swapped ? 2 : 1));
                }
                has_symbol = has_symbol || dim.Swapped;
                lineStyleKey |= (has_key && has_symbol) || dim.Flipped;
            }

            for (int i = 0; i < keyList.Count; i++)
            {
                ChartDirector.Internal.LegendEntry key = keyList[ i];
                ChartDirector.Internal.ClipFlags dim = key.MeasureItem(d);
                if ((dim.Rotation != 0) && (dim.Offset != 0))
                {
                    has_key = true;
                    max_width = System.Math.Max(max_width, dim.Rotation);
                    max_height = System.Math.Max(max_height, dim.Offset);
                    max_symbol_width = System.Math.Max(max_symbol_width, dim.Rotation * (dim.Swapped ? 2 : 1));
                }
                has_symbol = has_symbol || dim.Swapped;
                lineStyleKey |= (has_key && has_symbol) || dim.Flipped;
            }
            if (lineStyleKey && has_symbol)
                max_width = max_symbol_width;

            if (-1 == KeyWidth)
                KeyWidth = max_width;
            if (-1 == KeyHeight)
                KeyHeight = max_height;
            if (-1 == KeyGap)
                KeyGap = (int)(getFontWidth() / 2);
            if (-1 == keySpacing)
                keySpacing = (int)(getFontWidth() * (Vertical ? 2 : 3));
            if (-1 == lineSpacing)
                lineSpacing = (int)(getFontHeight() * 0.2);
            if (-1 == LeftMargin)
                LeftMargin = (int)getFontWidth();
            if (-1 == RightMargin)
                RightMargin = LeftMargin;
            if (-1 == TopMargin)
                TopMargin = (int)getFontHeight();
            if (-1 == BottomMargin)
                BottomMargin = TopMargin;

            if (hasCoor())
            {
                int width;

                if ((0 == noOfCols) || (1 == noOfCols))
                {
                    width = (TruncateWidth <= 0) ? 1073741823 : (TruncateWidth - LeftMargin - RightMargin);
                }
                else
                {
                    width = calcMaxLegendWidth(d.getWidth()) - LeftMargin - RightMargin;
                    if (Vertical && (noOfCols > 1) && (noOfCols != -2))
                        width = (width - (noOfCols - 1) * keySpacing) / noOfCols;
                }
                // 布局 键中 的 文本
                for (int i = 0; i < keyList.Count; i++)
                    keyList[i].LayoutText(d, width, MaxLines);

                if (Vertical)
                    layoutMultiLine(d.getWidth());
                else
                    layoutCon(d.getWidth());
            }
        }

        /// <summary>
        /// 填充 该图例。
        /// </summary>
        /// <param name="d">填充 该图例的 DrawArea 实例。</param>
        /// <param name="xCoor">填充 该图例的 绘制偏移量 x-坐标。</param>
        /// <param name="yCoor">填充 该图例的 绘制偏移量 y-坐标。</param>
        internal override void paint(DrawArea d, int xCoor, int yCoor)
        {
            if (hasCoor())
            {
                DrawBackground(d, xCoor, yCoor);
                //
                // 填充绘制偏移量 x-坐标、y-坐标
                //
                int offsetX = PosX + LeftMargin + xCoor;
                int offsetY = PosY + TopMargin + yCoor;
                //
                // 遍布 所有的键 及其 对应的图例信息
                //
                for (int i = 0; i < keyList.Count; i++)
                    keyList[i].Draw(d, offsetX, offsetY, TextColor, lineStyleKey);
            }
        }

        //
        // 在给定的 坐标 绘制 键 及其 文本
        //
        internal void DrawKey(DrawArea d, int offsetX, int offsetY, int color, int lineWidth,
            ChartDirector.Internal.DrawLayer symbol, TTFText text, int fontColor)
        {
            if (-999 == lineWidth)
            {
                //
                // 仅包含 文本信息，没有 键
                //
                if (null != text)
                    text.draw(offsetX, offsetY, fontColor, 7);
            }
            else 
            {
                int textHeight = (null != text) ? text.getLineHeight() : 0;
                if ((lineWidth > 0 && lineStyleKey) || (null != symbol))
                {
                    //
                    // 使用 颜色线连接
                    //
                    int midPoint = offsetY + System.Math.Max(textHeight, KeyHeight) / 2;
                    d.line(offsetX, midPoint, offsetX + KeyWidth - 1, midPoint, color, lineWidth);
                    //
                    // 自定义 符号 绘制
                    //
                    if (null != symbol)
                        symbol.Render(d, offsetX + (KeyWidth - symbol.GetZOrder()) / 2, midPoint - symbol.GetLayerCount() / 2);
                }
                else
                {
                    //
                    // 使用 方框绘制
                    //
                    int topY = offsetY + System.Math.Max(0, textHeight - KeyHeight) / 2;
                    d.rect(offsetX, topY, offsetX + KeyWidth - 1, topY + KeyHeight - 1, KeyEdgeColor,
                        color, KeyRaisedEffect);
                }
                //
                // 绘制 关键字 后的 文本信息
                //
                if (null != text)
                    text.draw(offsetX + KeyWidth + KeyGap, offsetY + System.Math.Max(0, KeyHeight - textHeight) / 2, fontColor, 7);
            }
        }

        // 函数用于 返回 布局文本需要的 最大可用宽度。
        int calcMaxLegendWidth(int drawAreaWidth)
        {
            //
            // 如果具有 最大宽度 限制，则使用它
            //
            if (TruncateWidth > 0)
                return TruncateWidth;

            //
            // 如果具有 固定 宽度，则使用固定宽度
            //
            if (Width > 0)
                return Width;

            // 
            // 使用 对齐方式 计算初始 最大可用 宽度
            //
            int maxDimX;
            switch (Alignment)
            {
                // 右对齐
                case 3:	case 6:	case 9:
                    maxDimX = PosX;
                    break;
                case 2:	case 5:	case 8:
                    // 居中 对齐
                    maxDimX = System.Math.Min(PosX, drawAreaWidth - PosX) * 2;
                    break;
                default:
                    maxDimX = drawAreaWidth - PosX;
                    break;
            }
            return maxDimX;
        }

        // 函数用于对 布局方式为 连续格式的文本进行布局
        void layoutCon(int drawAreaWidth)
        {
            int rowMaxWidth = calcMaxLegendWidth(drawAreaWidth) - LeftMargin - RightMargin;
            //
            // 使用 贪婪搜索 算法打包条目 装载 行
            //
            int rowWidth = 0;
            int rowYCoor = 0;
            int rowHeight = 0;
            int maxWidth = 0;
            for (int i = 0; i < keyList.Count; i++)
            {
                ChartDirector.Internal.LegendEntry key = keyList[i];
                //
                // 除第一个键外，判断 是否需要 换行
                //
                if (0 != i)
                {
                    if (rowWidth + keySpacing + key.GetTotalWidth() >= rowMaxWidth)
                    {
                        //
                        // 换行
                        //
                        rowYCoor = rowYCoor + rowHeight + lineSpacing;
                        rowWidth = 0;
                        rowHeight = 0;
                    }
                    else
                    {
                        //
                        // 同一行：添加 键间距
                        //
                        rowWidth = rowWidth + keySpacing;
                    }
                }
                //
                // 为每行 存放键的 布局位置
                key.SetOffset(rowWidth, rowYCoor);
                rowWidth = rowWidth + key.GetTotalWidth();
                //
                // 获取每行的最大高度和当前行的 最大宽度
                rowHeight = System.Math.Max(rowHeight, key.GetLineHeight());
                maxWidth = System.Math.Max(maxWidth, rowWidth);
            }

            // 计算 图例 的边界宽度、高度
            calcBoundingSize(maxWidth, rowYCoor + rowHeight);
        }

        //
        // 函数用于对 布局方式为 分列格式的文本进行布局
        void layoutMultiLine(int drawAreaWidth)
        {
            int classMaxWidth = 0;
            //
            //  统计 所有键的 最大宽度
            //
            for (int i = 0; i < keyList.Count; i++)
                classMaxWidth = System.Math.Max(classMaxWidth, keyList[i].GetTotalWidth());

            //
            // 获取 列的数量
            //
            int colCount = (this.noOfCols > 0 && this.noOfCols != -2) ? this.noOfCols : System.Math.Max(1,
                (calcMaxLegendWidth(drawAreaWidth) - LeftMargin - RightMargin + this.keySpacing) / (classMaxWidth + this.keySpacing));
            //
            // 每个单元格的宽度
            //
            double cellWidth = (Width <= 0) ? classMaxWidth : System.Math.Max(1, 
                (double)(Width - LeftMargin - RightMargin - (colCount - 1) * this.keySpacing) / (double)colCount);

            //
            // 逐个布局键
            //
            int maxHeightInRow = 0;
            int cumulativeY = 0;
            for (int i = 0; i < keyList.Count; i++)
            {
                int colNumber = i % colCount;
                //
                // 开始新行
                //
                if (0 == colNumber && 0 != i)
                {
                    cumulativeY = cumulativeY + maxHeightInRow + this.lineSpacing;
                    maxHeightInRow = 0;
                }
                ChartDirector.Internal.LegendEntry key = keyList[i];
                //
                // 保存布局的x坐标、y坐标
                //
                maxHeightInRow = System.Math.Max(maxHeightInRow, key.GetLineHeight());
                key.SetOffset((int)ChartDirector.Internal.MathUtil.Round(colNumber * (keySpacing + cellWidth)), cumulativeY);
            }
            //
            // 计算 图例 的 边界 宽度和高度
            //
            calcBoundingSize((int)ChartDirector.Internal.MathUtil.Round(System.Math.Min(keyList.Count, colCount) * (cellWidth + this.keySpacing) - this.keySpacing),
                cumulativeY + maxHeightInRow);
        }

        //
        // 函数用于根据 实际文本的宽度和高度重新计算文本框的宽度和高度
        void calcBoundingSize(int layoutWidth, int layoutHeight)
        {
            int offsetX = 0;

            if (Width <= 0)
            {
                //
                // 如果未设定 宽度，则 使用 实际的宽度
                //
                Width = layoutWidth + LeftMargin + RightMargin;
                switch (Alignment)
                {
                    //
                    // 右对齐
                    //
                    case 3:	case 6:	case 9:
                        PosX = PosX - (Width - 1);
                        break;
                    //
                    // 水平居中 对齐
                    //
                    case 2:	case 5:	case 8:
                        PosX = PosX - (layoutWidth / 2 + LeftMargin);
                        break;
                }
            }
            else
            {
                //
                // 当 设定了宽度时
                //
                PosX = PosX - DrawArea.AlignOffsetX(Width, Alignment);
                offsetX = DrawArea.AlignOffsetX(Width - layoutWidth - LeftMargin - RightMargin, Alignment);
            }

            int offsetY = 0;

            if (Height <= 0)
            {
                //
                // 如果未设定 高度，则 使用 实际的高度
                //
                Height = layoutHeight + TopMargin + BottomMargin;
                switch (Alignment)
                {
                    //
                    // 底部 对齐
                    //
                    case 1:	case 2:	case 3:
                        PosY = PosY - (Height - 1);
                        break;
                    //
                    // 垂直居中 对齐
                    //
                    case 4:	case 5:	case 6:
                        PosY = PosY - (layoutHeight / 2 + TopMargin);
                        break;
                }
            }
            else
            {
                //
                // 当 设定了高度时
                //
                PosY = PosY - DrawArea.AlignOffsetY(Height, Alignment);
                offsetY = DrawArea.AlignOffsetY(Height - layoutHeight - TopMargin - BottomMargin, Alignment);
            }

            //
            // 按 文本框的 对齐方式 平移 所有键
            //
            for (int i = 0; i < keyList.Count; i++)
                keyList[i].Translate(offsetX, offsetY);
        }

        /// <summary>
        /// 将 键描述值 设置为列布局方式，并且可以设定列的数量。
        /// </summary>
        /// <param name="noOfCols">列的数量。</param>
        public virtual void setCols(int noOfCols)
        {
            //
            // 正数 或 -2 时 使用 分列布局
            //
            this.Vertical = (noOfCols > 0) || (noOfCols == -2);
            this.noOfCols = noOfCols;
        }

        /// <summary>
        /// 用于 设定 是否反向显示键。
        /// </summary>
        /// <param name="b">true 表示 反向显示键。</param>
        public virtual void setReverse(bool b)
        {
            reverseLegend = b;
        }

        /// <summary>
        /// 用于 设定 反向显示键。
        /// </summary>
        public virtual void setReverse()
        {
            setReverse(true);
        }

        //
        // 在图例 中 增加一个新的 键 
        // - 仅限于内部使用
        //
        internal void AddEntry(int pos, ChartDirector.Internal.TextSource text, int keyColor, int lineWidth, ChartDirector.Internal.DrawLayer symbol)
        {
            if (int.MaxValue == pos || null == text)
                nonKeyInfoList.Add(new ChartDirector.Internal.LegendEntry(this, pos, text, keyColor, lineWidth, symbol));
            else
                keyList.Add(new ChartDirector.Internal.LegendEntry(this, pos, text, keyColor, lineWidth, symbol));
        }

        //
        // 在图例中 增加一个新的键，符号 由 DrawArea 提供
        // - 仅限于内部使用
        //
        internal void AddEntry(int pos, ChartDirector.Internal.TextSource text, int keyColor, int lineWidth, DrawArea symbol)
        {
            AddEntry(pos, text, keyColor, lineWidth, (ChartDirector.Internal.DrawLayer)((null == symbol) ? null : new ChartDirector.Internal.AreaTile(symbol)));
        }

        //
        // 在图例中 增加一个新的键 
        // - 仅限于内部使用
        //
        internal void AddEntry(int pos, ChartDirector.Internal.TextSource text, int keyColor, int lineWidth)
        {
            AddEntry(pos, text, keyColor, lineWidth, (ChartDirector.Internal.DrawLayer)null);
        }

        //
        // 在图例中 增加一个新的键 
        // - 仅限于内部使用
        //
        internal void AddEntry(int pos, ChartDirector.Internal.TextSource text, int keyColor)
        {
            AddEntry(pos, text, keyColor, 0, (ChartDirector.Internal.DrawLayer)null);
        }

        /// <summary>
        /// 在图例中 增加一个关键字，可以通过 向键的末尾增加 DrawArea 它能 充当 CustomSymbol 来创建 CustomSymbol。
        /// </summary>
        /// <param name="text">文本 标签。</param>
        /// <param name="color">实体 颜色。</param>
        /// <param name="lineWidth">线的宽度（像素）。</param>
        /// <param name="symbol">DrawArea 实例包含 符号 的 图像。</param>
        public virtual void addKey(string text, int color, int lineWidth, DrawArea symbol)
        {
            addKey(keyList.Count + 1, text, color, lineWidth, symbol);
        }

        /// <summary>
        /// 在图例中增加一个关键字。
        /// </summary>
        /// <param name="text">文本 标签。</param>
        /// <param name="color">实体颜色。</param>
        /// <param name="lineWidth">线的宽度（像素）。</param>
        public virtual void addKey(string text, int color, int lineWidth)
        {
            addKey(text, color, lineWidth, null);
        }

        /// <summary>
        /// 在图例中 增加一个关键字。
        /// </summary>
        /// <param name="text">文本标签。</param>
        /// <param name="color">实体颜色。</param>
        public virtual void addKey(string text, int color)
        {
            addKey(text, color, 0, null);
        }

        /// <summary>
        /// 在图例 中 增加一个关键字，可以通过向键的末尾增加 DrawArea 来创建 CustomSymbol，
        /// 它能 充当 CustomSymbol。
        /// </summary>
        /// <param name="pos">新增关键字的位置。</param>
        /// <param name="text">文本标签。</param>
        /// <param name="color">实体颜色。</param>
        /// <param name="lineWidth">线的宽度（像素）。</param>
        /// <param name="symbol">DrawArea 实例包含符号的 图像。</param>
        public virtual void addKey(int pos, string text, int color, int lineWidth, DrawArea symbol)
        {
            AddEntry(pos, new ChartDirector.Internal.LabelTextSource(text), color, lineWidth, symbol);
        }

        /// <summary>
        /// 在图例中 增加一个关键字。
        /// </summary>
        /// <param name="pos">新增关键字的位置。</param>
        /// <param name="text">文本标签。</param>
        /// <param name="color">实体颜色。</param>
        /// <param name="lineWidth">线的宽度（像素）。</param>
        public virtual void addKey(int pos, string text, int color, int lineWidth)
        {
            addKey(pos, text, color, lineWidth, null);
        }

        /// <summary>
        /// 在图例中 增加一个关键字。
        /// </summary>
        /// <param name="pos">新增关键字的位置。</param>
        /// <param name="text">文本标签。</param>
        /// <param name="color">实体颜色。</param>
        public virtual void addKey(int pos, string text, int color)
        {
            addKey(pos, text, color, 0, null);
        }

        /// <summary>
        /// 在图例中 增加一个关键字，可以通过向键的末尾增加 DrawArea 来创建 CustomSymbol，
        /// 它能充当 CustomSymbol。
        /// </summary>
        /// <param name="pos">新增关键字的位置。</param>
        /// <param name="text">文本标签。</param>
        /// <param name="color">实体颜色。</param>
        /// <param name="lineWidth">线的宽度（像素）。</param>
        /// <param name="symbol">DrawArea 实例包含符号的图像。</param>
        public virtual void addKey2(int pos, string text, int color, int lineWidth, DrawArea symbol)
        {
            addKey(pos, text, color, lineWidth, symbol);
        }

        /// <summary>
        /// 在图例中 增加一个关键字。
        /// </summary>
        /// <param name="pos">新增关键字的位置。</param>
        /// <param name="text">文本标签。</param>
        /// <param name="color">实体颜色。</param>
        /// <param name="lineWidth">线的宽度（像素）。</param>
        public virtual void addKey2(int pos, string text, int color, int lineWidth)
        {
            addKey(pos, text, color, lineWidth, null);
        }

        /// <summary>
        /// 在图例中 增加一个关键字。
        /// </summary>
        /// <param name="pos">新增关键字的位置。</param>
        /// <param name="text">文本标签。</param>
        /// <param name="color">实体颜色。</param>
        public virtual void addKey2(int pos, string text, int color)
        {
            addKey(pos, text, color, 0, null);
        }

        /// <summary>
        /// 在图例中 添加一个文本，
        /// </summary>
        /// <param name="text">文本</param>
        /// <remarks>
        /// 调用该方法 将 不会 添加 键标记。
        /// </remarks>
        public virtual void addText(string text)
        {
            addKey(text, unchecked((int)(0xff000000)), -999);
        }

        /// <summary>
        /// 在图例中的 给定 位置 添加一个 文本。
        /// </summary>
        /// <param name="pos">文本的 新增位置。</param>
        /// <param name="text">文本。</param>
        /// <remarks>
        /// 调用该方法将不会添加 键标记。
        /// </remarks>
        public virtual void addText(int pos, string text)
        {
            addKey(pos, text, unchecked((int)(0xff000000)), -999);
        }

        /// <summary>
        /// 在图例中给定的 位置添加一个 文本。
        /// </summary>
        /// <param name="pos">文本的 新增位置。</param>
        /// <param name="text">文本。</param>
        public virtual void addText2(int pos, string text)
        {
            addKey(pos, text, unchecked((int)(0xff000000)), -999);
        }

        /// <summary>
        /// 用于 按照图例关键字 符号的宽度和高度进行 定制，其中 CustomSymbol 使用 DrawArea 来创建，且可以用于 纯色符号的情况，对于 100x15 的 图像来说，
        /// 你通常将符号的宽度和高度设定为 100x15。
        /// </summary>
        /// <param name="width">图例键的 宽度(默认为 -1)。</param>
        /// <param name="height">图例键的 高度(默认为 -1)。</param>
        /// <param name="gap">图例键 到 文本 的 距离(默认为-1)。</param>
        public virtual void setKeySize(int width, int height, int gap)
        {
            KeyWidth = width;
            KeyHeight = height;
            KeyGap = gap;
        }

        /// <summary>
        /// 用于 按照图例关键字 符号的宽度和高度进行 定制，其中 CustomSymbol 使用 DrawArea 来创建，且可以用于 纯色符号的情况，对于 100x15 的 图像来说，
        /// 你通常将符号的宽度和高度设定为 100x15。
        /// </summary>
        /// <param name="width">图例键的 宽度(默认为 -1)。</param>
        /// <param name="height">图例键的 高度(默认为 -1)。</param>
        public virtual void setKeySize(int width, int height)
        {
            setKeySize(width, height, -1);
        }

        /// <summary>
        /// 用于 按照图例关键字 符号的宽度和高度进行 定制，其中 CustomSymbol 使用 DrawArea 来创建，且可以用于 纯色符号的情况，对于 100x15 的 图像来说，
        /// 你通常将符号的宽度和高度设定为 100x15。
        /// </summary>
        /// <param name="width">图例键的 宽度(默认为 -1).</param>
        public virtual void setKeySize(int width)
        {
            setKeySize(width, -1, -1);
        }

        /// <summary>
        /// 用于 设置 键 之间的 距离 和 行之间的 距离，在连续的布局格式 和多行布局格式 中可用。
        /// </summary>
        /// <param name="keySpacing">键之间的 距离(像素)。</param>
        /// <param name="lineSpacing">行之间的 距离(像素)。</param>
        public virtual void setKeySpacing(int keySpacing, int lineSpacing)
        {
            this.keySpacing = keySpacing;
            this.lineSpacing = lineSpacing;
        }

        /// <summary>
        /// 用于 设置 键 之间的 距离，在连续的布局格式 和多行布局格式 中可用。
        /// </summary>
        /// <param name="keySpacing">空间距离(像素)。</param>
        public virtual void setKeySpacing(int keySpacing)
        {
            setKeySpacing(keySpacing, -1);
        }

        /// <summary>
        /// 用于 设置 图例键 的 边框的 颜色 和 风格。
        /// </summary>
        /// <param name="edgeColor">图例键的 边框颜色。</param>
        /// <param name="raisedEffect">0 的 值表示图例键平坦，正数表示突起，负数表示凹陷。</param>
        public virtual void setKeyBorder(int edgeColor, int raisedEffect)
        {
            this.KeyEdgeColor = edgeColor;
            this.KeyRaisedEffect = raisedEffect;
        }

        /// <summary>
        /// 用于 设置 图例键的 边框颜色。
        /// </summary>
        /// <param name="edgeColor">图例键的边框颜色。</param>
        public virtual void setKeyBorder(int edgeColor)
        {
            setKeyBorder(edgeColor, 0);
        }

        /// <summary>
        /// 设定 是否使用线型键，线型  该属性只适用于当符号键被显示时。
        /// </summary>
        /// <param name="b">true 使用线型键。</param>
        public virtual void setLineStyleKey(bool b)
        {
            this.lineStyleKey = b;
        }

        /// <summary>
        /// 返回 HTML 图像映射工具的`area`标签 所使用的 坐标数据。
        /// </summary>
        /// <param name="dataItem">值所在元素的 下标。</param>
        /// <param name="offsetX">X坐标的 偏移。</param>
        /// <param name="offsetY">Y坐标的 偏移。</param>
        /// <returns>返回 HTML 图像映射工具的`area`标签 所使用的 坐标数据。</returns>
        public virtual string getImageCoor(int dataItem, int offsetX, int offsetY)
        {
            //
            // 得到 对应的图例 键
            if ((dataItem < 0) || (dataItem >= keyList.Count))
                return null;

            ChartDirector.Internal.LegendEntry key = keyList[dataItem];
            int x1 = key.GetOffsetX() + this.PosX + this.LeftMargin;
            int y1 = key.GetOffsetY() + this.PosY + this.TopMargin;
            return ChartDirector.Internal.ImageMapUtil.a(new int[]{x1, y1, x1 + key.GetTotalWidth() - 1, y1 + key.GetLineHeight() - 1}, offsetX, offsetY);
        }

        /// <summary>
        /// 返回 HTML 图像映射工具的 area 标签 所使用的  坐标数据。
        /// </summary>
        /// <param name="dataItem">值 所在 元素的 下标。</param>
        /// <returns>返回 HTML 图像映射工具的area 标签  所使用的 坐标数据。</returns>
        public virtual string getImageCoor(int dataItem)
        {
            return getImageCoor(dataItem, 0, 0);
        }

        /// <summary>
        /// 返回 HTML 图像映射工具的`area`标签 所使用的 坐标数据。
        /// </summary>
        /// <param name="dataItem">值 所在 元素的 下标。</param>
        /// <param name="offsetX">X坐标的 偏移。</param>
        /// <param name="offsetY">Y坐标的 偏移。</param>
        /// <returns>返回 HTML 图像映射工具的`area`标签 所使用的 坐标数据。</returns>
        public virtual string getImageCoor2(int dataItem, int offsetX, int offsetY)
        {
            return getImageCoor(dataItem, offsetX, offsetY);
        }

        /// <summary>
        /// 返回 HTML 图像映射工具的`area`标签 所使用的 坐标数据。
        /// </summary>
        /// <param name="dataItem">值 所在 元素的 下标。</param>
        /// <returns>返回 HTML 图像映射工具的`area`标签 所使用的 坐标数据。</returns>
        public virtual string getImageCoor2(int dataItem)
        {
            return getImageCoor(dataItem);
        }

        /// <summary>
        /// 设置 文本信息。
        /// </summary>
        /// <param name="text">文本。</param>
        public override void setText(string text)
        {
            base.setText(text);
        }

    }
}
