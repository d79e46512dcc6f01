namespace ChartDirector
{
    /// <summary>
    /// Holds the shape, size, offset, colours and value of a meter pointer. It has no public
    /// constructor, so only subclasses create instances.
    /// </summary>
    public abstract class MeterPointer : DrawObj
    {
        internal int PointerType;
        /// <summary>
        /// Both ratios start at 1, so a pointer sized without explicit ratios uses the unscaled
        /// shape.
        /// </summary>
        internal double LengthRatio = 1;
        internal double WidthRatio = 1;
        /// <summary>
        /// Null unless a custom shape is set. The first half of the array holds x-coordinates and
        /// the second half holds y-coordinates.
        /// </summary>
        internal int[] PointerCoor;
        internal int FillColor;
        internal int EdgeColor;
        internal double StartOffset;
        internal double Position;

        public override void setZOrder(int z)
        {
            base.setZOrder(z);
        }


        public virtual void setColor(int fillColor, int edgeColor)
        {
            // An edge colour of -1 means the edge is drawn in the fill colour. As a result, the
            // one-argument overload colours the whole pointer uniformly.
            if (edgeColor == -1)
                edgeColor = fillColor;

            FillColor = fillColor;
            EdgeColor = edgeColor;
        }


        public virtual void setColor(int fillColor)
        {
            setColor(fillColor, -1);
        }


        //
        // @void setPos(@value)
        //  @value - the new pos of the pointer.
        // @desc Update the pos of the pointer.
        //
        public virtual void setPos(double value)
        {
            Position = value;
        }


        //
        // @void setShape(@pointerType, @lengthRatio, @widthRatio)
        //  @pointerType - the built-in pointer shape.
        //  @lengthRatio - adjust the length of the pointer.
        //  @widthRatio - adjust the width of the pointer.
        // @desc Set the shape of the pointer.
        //
        public virtual void setShape(int pointerType, double lengthRatio, double widthRatio)
        {
            PointerType = pointerType;
            // 1.7e+308 marks an omitted ratio, which leaves the current LengthRatio or WidthRatio
            // untouched. A caller can therefore change only the shape and keep earlier ratios.
            if (lengthRatio != 1.7e+308)
                LengthRatio = lengthRatio;
            if (widthRatio != 1.7e+308)
                WidthRatio = widthRatio;
            // A built-in shape drops any custom coordinates set earlier. That is why custom-shape
            // callers must store PointerCoor after calling this.
            PointerCoor = null;
        }


        //
        // @param2 setShape(@pointerType, @lengthRatio)
        //  @param {none} See the version above that takes 3 arguments.
        //
        public virtual void setShape(int pointerType, double lengthRatio)
        {
            setShape(pointerType, lengthRatio, 1.7e+308);
        }


        //
        // @param1 setShape(@pointerType)
        //  @param {none} See the version above that takes 3 arguments.
        //
        public virtual void setShape(int pointerType)
        {
            setShape(pointerType, 1.7e+308, 1.7e+308);
        }


        //
        // @void setShape(@pointerCoor, @lengthRatio, @widthRatio)
        //  @pointerCoor - an array of integers, in which the first half is the x-coordinates, and the
        //   second half is the y-coordinates.
        //  @lengthRatio - adjust the length of the pointer.
        //  @widthRatio - adjust the width of the pointer.
        // @desc Set a custom shape for the pointer.
        //
        public virtual void setShape(int[] pointerCoor, double lengthRatio, double widthRatio)
        {
            // This keeps PointerType as it was and does not clear StartOffset. Only the
            // coordinates and any ratios that were given change.
            PointerCoor = pointerCoor;
            if (lengthRatio != 1.7e+308)
                LengthRatio = lengthRatio;
            if (widthRatio != 1.7e+308)
                WidthRatio = widthRatio;
        }


        //
        // @param2 setShape(@pointerCoor, @lengthRatio)
        //  @param {none} See the version above that takes 3 arguments.
        //
        public virtual void setShape(int[] pointerCoor, double lengthRatio)
        {
            setShape(pointerCoor, lengthRatio, 1.7e+308);
        }


        //
        // @param1 setShape(@pointerCoor)
        //  @param {none} See the version above that takes 3 arguments.
        //
        public virtual void setShape(int[] pointerCoor)
        {
            setShape(pointerCoor, 1.7e+308, 1.7e+308);
        }


        //
        // @deprecated setShape2(@pointerCoor, @lengthRatio, @widthRatio)
        // @desc Same as setShape().
        //
        public virtual void setShape2(int[] pointerCoor, double lengthRatio, double widthRatio)
        {
            setShape(pointerCoor, lengthRatio, widthRatio);
        }


        //
        // @deprecated setShape2(@pointerCoor, @lengthRatio)
        // @desc Same as setShape().
        //
        public virtual void setShape2(int[] pointerCoor, double lengthRatio)
        {
            setShape(pointerCoor, lengthRatio, 1.7e+308);
        }


        //
        // @deprecated setShape2(@pointerCoor)
        // @desc Same as setShape().
        //
        public virtual void setShape2(int[] pointerCoor)
        {
            setShape(pointerCoor, 1.7e+308, 1.7e+308);
        }


        //
        // @void setShapeAndOffset(@pointerType, @startOffset, @endOffset, @widthRatio)
        //  @pointerType - the built-in pointer shape.
        //  @startOffset - the offset of where the pointer starts.
        //  @endOffset - the offset of where the pointer ends.
        //  @widthRatio - adjust the width of the pointer. If not specified, the width is 1.
        // @desc Set the shape of the pointer with a starting offset, ending offset and width.
        //
        public virtual void setShapeAndOffset(int pointerType, double startOffset, double endOffset, double widthRatio)
        {
            bool isLinearMeter = (pointerType >= 0) && (pointerType < 6);
            // Each 1.7e+308 argument means "not given" and is replaced by a default. Types 0 to 5
            // default to the span 0 to 1, and every other type to -0.15 to 0.95. Unlike setShape,
            // an omitted width becomes 1 rather than keeping the previous WidthRatio.
            if (startOffset == 1.7e+308)
                startOffset = (isLinearMeter ? 0 : -0.15);
            if (endOffset == 1.7e+308)
                endOffset = (isLinearMeter ? 1 : 0.95);
            if (widthRatio == 1.7e+308)
                widthRatio = 1;

            // The length ratio is the span between the two offsets. For example, defaults on a
            // type outside 0 to 5 give 0.95 - (-0.15) = 1.1, and on types 0 to 5 they give 1 - 0 =
            // 1. If endOffset is below startOffset, the ratio is negative and is passed on
            // unchanged.
            setShape(pointerType, endOffset - startOffset, widthRatio);
            // Stored after setShape, because setShape does not touch StartOffset. The offset
            // therefore persists across later setShape calls.
            StartOffset = startOffset;
        }


        //
        // @param3 setShapeAndOffset(@pointerType, @startOffset, @endOffset)
        //  @param {none} See the version above that takes 4 arguments.
        //
        public virtual void setShapeAndOffset(int pointerType, double startOffset, double endOffset)
        {
            setShapeAndOffset(pointerType, startOffset, endOffset, 1.7e+308);
        }


        //
        // @param2 setShapeAndOffset(@pointerType, @startOffset)
        //  @param {none} See the version above that takes 4 arguments.
        //
        public virtual void setShapeAndOffset(int pointerType, double startOffset)
        {
            setShapeAndOffset(pointerType, startOffset, 1.7e+308, 1.7e+308);
        }


        //
        // @param1 setShapeAndOffset(@pointerType)
        //  @param {none} See the version above that takes 4 arguments.
        //
        public virtual void setShapeAndOffset(int pointerType)
        {
            setShapeAndOffset(pointerType, 1.7e+308, 1.7e+308, 1.7e+308);
        }


        //
        // @void setShapeAndOffset(@pointerCoor, @startOffset, @endOffset, @widthRatio)
        //  @pointerCoor - an array of integers, in which the first half is the x-coordinates, and the
        //   second half is the y-coordinates.
        //  @startOffset - the offset of where the pointer starts.
        //  @endOffset - the offset of where the pointer ends.
        //  @widthRatio - adjust the width of the pointer. If not specified, the width is 1.
        // @desc Set a custom pointer shape with a starting offset, ending offset and width.
        //
        public virtual void setShapeAndOffset(int[] pointerCoor, double startOffset, double endOffset, double widthRatio)
        {
            // Type 6 lies outside 0 to 5, so custom shapes get the -0.15 and 0.95 default offsets.
            // PointerCoor must be assigned after this call, because the built-in setShape overload
            // resets it to null.
            setShapeAndOffset(6, startOffset, endOffset, widthRatio);
            PointerCoor = pointerCoor;
        }


        //
        // @param3 setShapeAndOffset(@pointerCoor, @startOffset, @endOffset)
        //  @param {none} See the version above that takes 4 arguments.
        //
        public virtual void setShapeAndOffset(int[] pointerCoor, double startOffset, double endOffset)
        {
            setShapeAndOffset(pointerCoor, startOffset, endOffset, 1.7e+308);
        }


        //
        // @param2 setShapeAndOffset(@pointerCoor, @startOffset)
        //  @param {none} See the version above that takes 4 arguments.
        //
        public virtual void setShapeAndOffset(int[] pointerCoor, double startOffset)
        {
            setShapeAndOffset(pointerCoor, startOffset, 1.7e+308, 1.7e+308);
        }


        //
        // @param1 setShapeAndOffset(@pointerCoor)
        //  @param {none} See the version above that takes 4 arguments.
        //
        public virtual void setShapeAndOffset(int[] pointerCoor)
        {
            setShapeAndOffset(pointerCoor, 1.7e+308, 1.7e+308, 1.7e+308);
        }


        //
        // @deprecated setShapeAndOffset2(@pointerCoor, @startOffset, @endOffset, @widthRatio)
        // @desc Same as setShapeAndOffset().
        //
        public virtual void setShapeAndOffset2(int[] pointerCoor, double startOffset, double endOffset, double widthRatio)
        {
            setShapeAndOffset(pointerCoor, startOffset, endOffset, widthRatio);
        }


        //
        // @deprecated setShapeAndOffset2(@pointerCoor, @startOffset, @endOffset)
        // @desc Same as setShapeAndOffset().
        //
        public virtual void setShapeAndOffset2(int[] pointerCoor, double startOffset, double endOffset)
        {
            setShapeAndOffset(pointerCoor, startOffset, endOffset, 1.7e+308);
        }


        //
        // @deprecated setShapeAndOffset2(@pointerCoor, @startOffset)
        // @desc Same as setShapeAndOffset().
        //
        public virtual void setShapeAndOffset2(int[] pointerCoor, double startOffset)
        {
            setShapeAndOffset(pointerCoor, startOffset, 1.7e+308, 1.7e+308);
        }


        //
        // @deprecated setShapeAndOffset2(@pointerCoor)
        // @desc Same as setShapeAndOffset().
        //
        public virtual void setShapeAndOffset2(int[] pointerCoor)
        {
            setShapeAndOffset(pointerCoor, 1.7e+308, 1.7e+308, 1.7e+308);
        }

        protected MeterPointer()
        {
        }
    }
}
