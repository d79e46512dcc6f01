/*
 * Lays out and paints a grid of text cells in which one cell may span a rectangle of columns and
 * rows. The grid is a flat row-major array of slots. A spanning cell sits in every slot of its
 * rectangle, and its origin slot is the one whose position equals the cell's own column and row.
 * Formatting is inherited along a chain from a cell to its column and row styles and then to a
 * table-wide default, steered by a column and row selection that the table keeps as shared state.
 * Widths and heights are computed lazily on the first size query after a change, columns before
 * rows because rows are measured at the computed widths. Painting then draws each origin cell
 * across its whole span.
 */
namespace ChartDirector
{
    using ChartDirector.Internal;
    using System;

    public class CDMLTable : DrawObj
    {
        private DrawArea drawArea;
        private int posX;
        private int posY;
        /// <summary>
        /// Alignment code handed to DrawArea.AlignOffsetX and AlignOffsetY when painting; setPos(x,
        /// y) uses this same 7.
        /// </summary>
        private int alignment = 7;
        private int offsetX;
        private int offsetY;
        /// <summary>
        /// Set by layout() and by construction; getColWidth and getRowHeight run DoLayout while it
        /// is true, so every mutation that affects sizes must call layout().
        /// </summary>
        private bool needsLayout = true;
        private bool flipX;
        private bool flipY;
        private int rowCount;
        private int colCount;
        /// <summary>
        /// Row-major slots of rowCount * colCount entries; slot (col, row) is at row * colCount +
        /// col, and a null slot has no cell.
        /// </summary>
        private TableCell[] cells;
        /// <summary>
        /// One shared cell, created on first need, that PaintAt moves onto each empty slot in turn
        /// so empty positions still paint with their row and column styles.
        /// </summary>
        private TableCell scratchCell;
        /// <summary>
        /// Decremented for every new row or column style, so a style created later always has a
        /// smaller styleKind than one created earlier.
        /// </summary>
        private int styleCounter;
        private TableCell defaultStyle;
        private TableCell[] colStyles;
        private TableCell[] rowStyles;
        private int[] colWidths;
        private int[] rowHeights;
        /// <summary>
        /// Position whose column and row styles GetInheritedStyle will consult next; -1 means that
        /// side is skipped.
        /// </summary>
        private int styleCol;
        private int styleRow;

        internal CDMLTable(DrawArea drawArea, int cols, int rows)
        {
            this.drawArea = drawArea;
            this.colCount = cols;
            this.rowCount = rows;
            this.cells = new TableCell[rows * cols];
            // Starts well below the default style's 0x7fffffff, so row and column styles never
            // take the default's kind or the content cells' kind 0.
            this.styleCounter = 0x4fffffff;
            // The table-wide default has no draw area and position (-1, -1); its styleKind of
            // 0x7fffffff makes its getDefault fall through to the base text box default.
            this.defaultStyle = new TableCell(null, this, -1, -1, 0x7fffffff);
            this.defaultStyle.setBackground(-16777216, -65535);
            // With no selection, inheritance lookups resolve straight to the default style until a
            // cell selects its own position.
            this.SelectStyle(-1, -1);
        }

        /// <summary>
        /// No bounds check; callers must pass 0 &lt;= col &lt; colCount and 0 &lt;= row &lt;
        /// rowCount.
        /// </summary>
        private TableCell GetSlot(int col, int row)
        {
            return this.cells[(row * this.colCount) + col];
        }

        private void SetSlot(int col, int row, TableCell cell)
        {
            this.cells[(row * this.colCount) + col] = cell;
        }

        public virtual void setPos(int x, int y, int alignment)
        {
            this.posX = x;
            this.posY = y;
            this.alignment = alignment;
        }

        public virtual void setPos(int x, int y)
        {
            this.setPos(x, y, 7);
        }

        internal void SetOffset(int x, int y)
        {
            this.offsetX = x;
            this.offsetY = y;
        }

        /// <summary>
        /// Places a cell spanning width columns and height rows from (col, row) and returns it, or
        /// null when the position fails the check against the table size.
        /// </summary>
        public virtual TextBox setCell(int col, int row, int width, int height, string text)
        {
            if (!(MathUtil.a(this.colCount, col) && MathUtil.a(this.rowCount, row)))
            {
                return null;
            }
            // The span is cut to the table edge; for example col 3 with width 5 in a 5-column
            // table gives width 2, and a width below 1 becomes 1.
            width = MathUtil.Clamp(1, width, this.colCount - col);
            height = MathUtil.Clamp(1, height, this.rowCount - row);
            // An existing cell is reused only when its origin is exactly here, so a cell that
            // merely covers this slot from elsewhere is replaced by a new one.
            TableCell cell = this.GetCellAt(col, row);
            if (cell == null)
            {
                cell = new TableCell(this.drawArea, this, col, row, 0);
            }
            cell.setText(text);
            // Every cell touching the new rectangle is removed in full first, so no partly
            // overwritten span is left behind; this also drops the reused cell's old span when it
            // shrinks.
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    this.ClearSpan(col + i, row + j);
                }
            }
            // Fills the rectangle with the same instance; for example setCell(1, 1, 2, 2, ...)
            // fills slots (1,1), (2,1), (1,2) and (2,2).
            for (int k = 0; k < width; k++)
            {
                for (int m = 0; m < height; m++)
                {
                    this.SetSlot(col + k, row + m, cell);
                }
            }
            return cell;
        }

        /// <summary>
        /// Clears the whole rectangle of whatever cell covers (col, row), relying on spans being
        /// rectangles of one instance.
        /// </summary>
        private void ClearSpan(int col, int row)
        {
            if (!(MathUtil.a(this.colCount, col) && MathUtil.a(this.rowCount, row)))
            {
                return;
            }
            TableCell cell = this.GetSlot(col, row);
            if (cell != null)
            {
                // Walks left and then up while the same instance continues, ending on the
                // rectangle's top-left slot.
                while (col > 0)
                {
                    if (cell != this.GetSlot(col - 1, row))
                    {
                        break;
                    }
                    col--;
                }
                while (row > 0)
                {
                    if (cell != this.GetSlot(col, row - 1))
                    {
                        break;
                    }
                    row--;
                }
                // Extends right along the top row and down along the left column to find the
                // exclusive end column and end row.
                int endCol = col + 1;
                while (endCol < this.colCount)
                {
                    if (cell != this.GetSlot(endCol, row))
                    {
                        break;
                    }
                    endCol++;
                }
                int endRow = row + 1;
                while (endRow < this.rowCount)
                {
                    if (cell != this.GetSlot(col, endRow))
                    {
                        break;
                    }
                    endRow++;
                }
                for (int i = col; i < endCol; i++)
                {
                    for (int j = row; j < endRow; j++)
                    {
                        this.SetSlot(i, j, null);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts an empty row before row and returns that row's style box, creating it if needed.
        /// </summary>
        public virtual TextBox insertRow(int row)
        {
            // Any index past the end appends; appendRow relies on this by passing 0x7fffffff.
            row = MathUtil.Clamp(0, row, this.rowCount);
            TableCell[] destinationArray = new TableCell[(this.rowCount + 1) * this.colCount];
            Array.Copy(this.cells, 0, destinationArray, 0, row * this.colCount);
            // Copies every slot from row onward one full row further on, leaving the new row's
            // slots null.
            Array.Copy(this.cells, row * this.colCount, destinationArray, (row + 1) * this.colCount, this.cells.Length - (row * this.colCount));
            this.cells = destinationArray;
            if (this.rowStyles != null)
            {
                TableCell[] styles = new TableCell[this.rowCount + 1];
                this.CopyWithGap(this.rowStyles, 0, styles, 0, this.rowCount, row);
                this.rowStyles = styles;
            }
            this.rowCount++;
            // Walks only the rows moved down, fixing each cell's stored origin and stretching
            // spans that cross the new row.
            for (int i = row + 1; i < this.rowCount; i++)
            {
                int num2 = i * this.colCount;
                for (int j = 0; j < this.colCount; j++)
                {
                    TableCell cell = this.cells[j + num2];
                    if (cell != null)
                    {
                        if (cell.row >= row)
                        {
                            // A moved cell is visited in every slot of its span, so its row is
                            // incremented only at the top-left slot: no same cell to its left and
                            // none above.
                            if ((j == 0) || (cell != this.cells[(j + num2) - 1]))
                            {
                                if (cell != this.cells[(j + num2) - this.colCount])
                                {
                                    cell.row++;
                                }
                            }
                        }
                        else if (i == (row + 1))
                        {
                            // This cell starts above the insertion point but continues below it,
                            // so its slot in the new row is filled and the span stays one unbroken
                            // rectangle.
                            destinationArray[(j + num2) - this.colCount] = cell;
                        }
                    }
                }
            }
            // Sizes are now stale; the next size query lays the table out again.
            this.layout();
            return this.getRowStyle(row);
        }

        public virtual TextBox appendRow()
        {
            return this.insertRow(0x7fffffff);
        }

        public virtual int getRowCount()
        {
            return this.rowCount;
        }

        /// <summary>
        /// Inserts an empty column before col and returns that column's style box, creating it if
        /// needed.
        /// </summary>
        public virtual TextBox insertCol(int col)
        {
            col = MathUtil.Clamp(0, col, this.colCount);
            TableCell[] destinationArray = new TableCell[(this.colCount + 1) * this.rowCount];
            for (int i = 0; i < this.rowCount; i++)
            {
                // Each row is copied into a row one wider with a null gap at col; the stride
                // changes from colCount to colCount + 1.
                this.CopyWithGap(this.cells, i * this.colCount, destinationArray, i * (this.colCount + 1), this.colCount, col);
            }
            this.cells = destinationArray;
            if (this.colStyles != null)
            {
                TableCell[] styles = new TableCell[this.colCount + 1];
                this.CopyWithGap(this.colStyles, 0, styles, 0, this.colCount, col);
                this.colStyles = styles;
            }
            this.colCount++;
            // Walks each row's slots right of the new column, with the same origin fix and span
            // stretching as insertRow but on columns.
            for (int j = 0; j < this.rowCount; j++)
            {
                int num2 = j * this.colCount;
                for (int k = col + 1; k < this.colCount; k++)
                {
                    TableCell cell = this.cells[k + num2];
                    if (cell != null)
                    {
                        if (cell.column >= col)
                        {
                            // Increments column once per cell, at its top-left slot; at k == col +
                            // 1 the left neighbour is the new empty slot and never matches.
                            if ((cell != this.cells[(k + num2) - 1]) && ((j == 0) || (cell != this.cells[(k + num2) - this.colCount])))
                            {
                                cell.column++;
                            }
                        }
                        else if (k == (col + 1))
                        {
                            // Fills the new column's slot in this row with a cell that started
                            // left of col and continues past it.
                            destinationArray[col + num2] = cell;
                        }
                    }
                }
            }
            this.layout();
            return this.getColStyle(col);
        }

        public virtual TextBox appendCol()
        {
            return this.insertCol(0x7fffffff);
        }

        public virtual int getColCount()
        {
            return this.colCount;
        }

        /// <summary>
        /// Copies length elements, leaving one empty slot at offset gap; for example [a, b, c] with
        /// gap 1 becomes [a, null, b, c].
        /// </summary>
        private void CopyWithGap(TableCell[] source, int sourceIndex, TableCell[] target, int targetIndex, int length, int gap)
        {
            Array.Copy(source, sourceIndex, target, targetIndex, gap);
            Array.Copy(source, sourceIndex + gap, target, (targetIndex + gap) + 1, length - gap);
        }

        public virtual TextBox getStyle()
        {
            return this.defaultStyle;
        }

        /// <summary>
        /// Returns null for a row that fails the check, otherwise the row's style cell, allocating
        /// the array and the cell lazily.
        /// </summary>
        public virtual TextBox getRowStyle(int row)
        {
            if (!MathUtil.a(this.rowCount, row))
            {
                return null;
            }
            if (this.rowStyles == null)
            {
                this.rowStyles = new TableCell[this.rowCount];
            }
            if (this.rowStyles[row] == null)
            {
                // The style has column -1, so TableCell.setSize on it sets only the height.
                this.rowStyles[row] = new TableCell(null, this, -1, row, --this.styleCounter);
            }
            return this.rowStyles[row];
        }

        public virtual TextBox getColStyle(int col)
        {
            if (!MathUtil.a(this.colCount, col))
            {
                return null;
            }
            if (this.colStyles == null)
            {
                this.colStyles = new TableCell[this.colCount];
            }
            if (this.colStyles[col] == null)
            {
                this.colStyles[col] = new TableCell(null, this, col, -1, --this.styleCounter);
            }
            return this.colStyles[col];
        }

        /// <summary>
        /// Returns the cell covering the slot, which may be a spanning cell whose origin is
        /// elsewhere; an empty slot first gets a new 1x1 cell.
        /// </summary>
        public virtual TextBox getCell(int col, int row)
        {
            if (!(MathUtil.a(this.colCount, col) && MathUtil.a(this.rowCount, row)))
            {
                return null;
            }
            TableCell cell = this.GetSlot(col, row);
            if (cell == null)
            {
                this.setCell(col, row, 1, 1, null);
                cell = this.GetSlot(col, row);
            }
            return cell;
        }

        public virtual TextBox setText(int col, int row, string text)
        {
            TextBox cell = this.getCell(col, row);
            if (cell != null)
            {
                cell.setText(text);
            }
            return cell;
        }

        private void SelectStyle(int col, int row)
        {
            this.styleCol = col;
            this.styleRow = row;
        }

        /// <summary>
        /// Yields the next link of the inheritance chain for the current selection and clears the
        /// side just used, so successive calls walk cell, newer style, older style, default.
        /// </summary>
        private TextBoxImpl2 GetInheritedStyle()
        {
            TableCell colStyle = MathUtil.IsValidIndex(this.colStyles, this.styleCol) ? this.colStyles[this.styleCol] : null;
            TableCell rowStyle = MathUtil.IsValidIndex(this.rowStyles, this.styleRow) ? this.rowStyles[this.styleRow] : null;
            // With at most one of the two styles present, both sides are cleared so the next
            // lookup goes straight to the default.
            if ((colStyle == null) || (rowStyle == null))
            {
                this.styleCol = this.styleRow = -1;
                if (colStyle == null)
                {
                    return (rowStyle == null) ? this.defaultStyle : rowStyle;
                }
                return colStyle;
            }
            // Both exist, so the one with the smaller styleKind, the one created later, takes
            // precedence; clearing only its side makes the next call return the other.
            if (colStyle.styleKind < rowStyle.styleKind)
            {
                this.styleCol = -1;
                return colStyle;
            }
            this.styleRow = -1;
            return rowStyle;
        }

        /// <summary>
        /// Returns the cell only at its origin slot and null for empty slots and for slots covered
        /// from elsewhere, which lets loops visit each cell once.
        /// </summary>
        private TableCell GetCellAt(int col, int row)
        {
            TableCell cell = this.GetSlot(col, row);
            return (((cell != null) && ((col == cell.column) && (row == cell.row))) ? cell : null);
        }

        public virtual void layout()
        {
            this.needsLayout = true;
        }

        internal void SetFlip(bool flipX, bool flipY)
        {
            this.flipX = flipX;
            this.flipY = flipY;
        }

        /// <summary>
        /// Returns -1 when the column has no style; clears the selection first so the style's own
        /// lookup falls back to the default and not to a cell's styles.
        /// </summary>
        private int GetExplicitColWidth(int col)
        {
            if ((this.colStyles == null) || (this.colStyles[col] == null))
            {
                return -1;
            }
            this.SelectStyle(-1, -1);
            return this.colStyles[col].GetExplicitWidth();
        }

        private int GetExplicitRowHeight(int row)
        {
            if ((this.rowStyles == null) || (this.rowStyles[row] == null))
            {
                return -1;
            }
            this.SelectStyle(-1, -1);
            return this.rowStyles[row].GetExplicitHeight();
        }

        /// <summary>
        /// Out-of-range columns report 0; a pending layout is run before reading the cached width.
        /// </summary>
        public virtual int getColWidth(int col)
        {
            if (!MathUtil.a(this.colCount, col))
            {
                return 0;
            }
            if (this.needsLayout)
            {
                this.DoLayout();
            }
            return this.colWidths[col];
        }

        public virtual int getRowHeight(int row)
        {
            if (!MathUtil.a(this.rowCount, row))
            {
                return 0;
            }
            if (this.needsLayout)
            {
                this.DoLayout();
            }
            return this.rowHeights[row];
        }

        public virtual int getWidth()
        {
            int num = 0;
            for (int i = 0; i < this.colCount; i++)
            {
                num += this.getColWidth(i);
            }
            return num;
        }

        public virtual int getHeight()
        {
            int num = 0;
            for (int i = 0; i < this.rowCount; i++)
            {
                num += this.getRowHeight(i);
            }
            return num;
        }

        /// <summary>
        /// Invalidates every cell once through its origin slot, then sizes columns and then rows,
        /// since LayoutRows reads colWidths.
        /// </summary>
        private void DoLayout()
        {
            for (int i = 0; i < this.rowCount; i++)
            {
                for (int j = 0; j < this.colCount; j++)
                {
                    TableCell cell = this.GetCellAt(j, i);
                    if (cell != null)
                    {
                        cell.invalidate();
                    }
                }
            }
            this.LayoutColumns();
            this.LayoutRows();
            this.needsLayout = false;
        }

        /// <summary>
        /// Sizes each column to its style's explicit width or, with none, to the widest cell that
        /// starts in it and does not continue right; multi-column cells are then used to widen only
        /// the auto-sized columns they cover.
        /// </summary>
        private void LayoutColumns()
        {
            if ((this.colWidths == null) || (this.colWidths.Length != this.colCount))
            {
                this.colWidths = new int[this.colCount];
            }
            bool flag = false;
            for (int i = 0; i < this.colCount; i++)
            {
                int num2 = this.GetExplicitColWidth(i);
                // A width of zero or less on the column style means automatic sizing.
                bool flag2 = num2 <= 0;
                for (int k = 0; k < this.rowCount; k++)
                {
                    TableCell cell = this.GetCellAt(i, k);
                    if (cell != null)
                    {
                        // Cells continuing into the next column are not measured here; the flag
                        // only requests the second pass.
                        if ((i < (this.colCount - 1)) && (cell == this.GetSlot(i + 1, k)))
                        {
                            flag = true;
                        }
                        else if (flag2)
                        {
                            // Setting width 0 before reading getWidth yields the cell's own width;
                            // TableCell.setWidth keeps maxWidth and maxLines over this call.
                            cell.setWidth(0);
                            num2 = Math.Max(num2, cell.getWidth());
                        }
                    }
                }
                // A column with no explicit width and no measurable cells gets width 0 because the
                // -1 is raised to 0.
                this.colWidths[i] = Math.Max(0, num2);
            }
            // Widths are raised in a copy so every span is judged against the widths from the
            // first pass, and several spans over one column keep the largest demand.
            if (flag)
            {
                int[] numArray = new int[this.colCount];
                Array.Copy(this.colWidths, 0, numArray, 0, this.colCount);
                for (int j = 0; j < (this.colCount - 1); j++)
                {
                    for (int m = 0; m < this.rowCount; m++)
                    {
                        TableCell cell2 = this.GetCellAt(j, m);
                        if ((cell2 != null) && (cell2 == this.GetSlot(j + 1, m)))
                        {
                            // Finds the exclusive end column of this span along row m.
                            int num6 = j + 2;
                            while (num6 < this.colCount)
                            {
                                if (cell2 != this.GetSlot(num6, m))
                                {
                                    break;
                                }
                                num6++;
                            }
                            int val = 0;
                            int num8 = 0;
                            int num9 = 0;
                            for (int n = j; n < num6; n++)
                            {
                                val += this.colWidths[n];
                                int num11 = this.GetExplicitColWidth(n);
                                if (num11 > 0)
                                {
                                    num8 += num11;
                                }
                                else
                                {
                                    num9++;
                                }
                            }
                            // A span over only explicitly sized columns is left as it is, even if
                            // its text is wider.
                            if (num9 != 0)
                            {
                                cell2.setWidth(0);
                                int width = cell2.getWidth();
                                if (val < width)
                                {
                                    // When val equals the explicit total, every auto column is 0
                                    // wide, so the shortfall is split evenly and rounded up.
                                    if (num8 == val)
                                    {
                                        // For example width 50 over columns totalling 20, all
                                        // explicit, with two auto columns gives (30 + 1) / 2 = 15
                                        // each.
                                        int num13 = (width - val + num9 - 1) / num9;
                                        for (int num14 = j; num14 < num6; num14++)
                                        {
                                            if (this.GetExplicitColWidth(num14) <= 0)
                                            {
                                                numArray[num14] = Math.Max(numArray[num14], num13);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise auto columns grow in proportion to their
                                        // current widths; for example explicit 20 plus auto
                                        // columns 10 and 30 make val 60, so width 100 gives factor
                                        // 80 / 40 = 2 and widths 20 and 60.
                                        double num15 = ((double)(width - num8)) / ((double)(val - num8));
                                        for (int num16 = j; num16 < num6; num16++)
                                        {
                                            if (this.GetExplicitColWidth(num16) <= 0)
                                            {
                                                numArray[num16] = Math.Max(numArray[num16], (int)Math.Ceiling((double)(this.colWidths[num16] * num15)));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.colWidths = numArray;
            }
        }

        /// <summary>
        /// Same two-pass scheme as LayoutColumns for heights, except that a cell's height is
        /// measured after giving it the summed width of the columns it spans.
        /// </summary>
        private void LayoutRows()
        {
            if ((this.rowHeights == null) || (this.rowHeights.Length != this.rowCount))
            {
                this.rowHeights = new int[this.rowCount];
            }
            bool flag = false;
            for (int i = 0; i < this.rowCount; i++)
            {
                int num2 = this.GetExplicitRowHeight(i);
                bool flag2 = num2 <= 0;
                for (int k = 0; k < this.colCount; k++)
                {
                    TableCell cell = this.GetCellAt(k, i);
                    if (cell != null)
                    {
                        if ((i < (this.rowCount - 1)) && (cell == this.GetSlot(k, i + 1)))
                        {
                            flag = true;
                        }
                        else if (flag2)
                        {
                            int num5;
                            for (num5 = k + 1; num5 < this.colCount; num5++)
                            {
                                if (cell != this.GetSlot(num5, i))
                                {
                                    break;
                                }
                            }
                            // Sums the widths of the columns this cell spans on its origin row.
                            int num = 0;
                            for (int n = k; n < num5; n++)
                            {
                                num += this.colWidths[n];
                            }
                            // Cells over zero-width columns are not measured and add no height.
                            if (num > 0)
                            {
                                // Width plus one matches the width PaintCell gives the cell, so
                                // text is measured at the same width it is painted at.
                                cell.setWidth(num + 1);
                                cell.setHeight(0);
                                num2 = Math.Max(num2, cell.getHeight());
                            }
                        }
                    }
                }
                this.rowHeights[i] = Math.Max(0, num2);
            }
            if (flag)
            {
                int[] numArray = new int[this.rowCount];
                Array.Copy(this.rowHeights, 0, numArray, 0, this.rowCount);
                for (int j = 0; j < (this.rowCount - 1); j++)
                {
                    for (int m = 0; m < this.colCount; m++)
                    {
                        TableCell cell2 = this.GetCellAt(m, j);
                        if ((cell2 != null) && (cell2 == this.GetSlot(m, j + 1)))
                        {
                            int num6 = j + 2;
                            while (num6 < this.rowCount)
                            {
                                if (cell2 != this.GetSlot(m, num6))
                                {
                                    break;
                                }
                                num6++;
                            }
                            int val = 0;
                            int num8 = 0;
                            int num9 = 0;
                            for (int n = j; n < num6; n++)
                            {
                                val += this.rowHeights[n];
                                int num11 = this.GetExplicitRowHeight(n);
                                if (num11 > 0)
                                {
                                    num8 += num11;
                                }
                                else
                                {
                                    num9++;
                                }
                            }
                            if (num9 != 0)
                            {
                                int num12;
                                // Finds how many columns the spanning cell covers on its top row,
                                // to measure it at its painted width.
                                for (num12 = m + 1; num12 < this.colCount; num12++)
                                {
                                    if (cell2 != this.GetSlot(num12, j))
                                    {
                                        break;
                                    }
                                }
                                int num13 = 0;
                                for (int num14 = m; num14 < num12; num14++)
                                {
                                    num13 += this.colWidths[num14];
                                }
                                // Past this point the height demand is spread over auto rows
                                // exactly as column widths are spread in LayoutColumns.
                                if (num13 > 0)
                                {
                                    cell2.setWidth(num13 + 1);
                                    cell2.setHeight(0);
                                    int height = cell2.getHeight();
                                    if (val < height)
                                    {
                                        if (num8 == val)
                                        {
                                            int num16 = (height - val + num9 - 1) / num9;
                                            for (int num17 = j; num17 < num6; num17++)
                                            {
                                                if (this.GetExplicitRowHeight(num17) <= 0)
                                                {
                                                    numArray[num17] = Math.Max(numArray[num17], num16);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            double num18 = ((double)(height - num8)) / ((double)(val - num8));
                                            for (int num19 = j; num19 < num6; num19++)
                                            {
                                                if (this.GetExplicitRowHeight(num19) <= 0)
                                                {
                                                    numArray[num19] = Math.Max(numArray[num19], (int)Math.Ceiling((double)(this.rowHeights[num19] * num18)));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.rowHeights = numArray;
            }
        }

        /// <summary>
        /// Computes the top-left corner from the set position plus the offset, minus the alignment
        /// offset for the table's total size.
        /// </summary>
        internal override void paint(DrawArea target)
        {
            this.PaintAt(target, this.posX + this.offsetX - DrawArea.AlignOffsetX(this.getWidth(), this.alignment), this.posY + this.offsetY - DrawArea.AlignOffsetY(this.getHeight(), this.alignment));
        }

        /// <summary>
        /// Paints row by row and column by column, keeping running offsets from the top-left;
        /// flipping mirrors the order of rows or columns inside the same rectangle.
        /// </summary>
        private void PaintAt(DrawArea target, int x, int y)
        {
            int height = this.getHeight();
            int width = this.getWidth();
            // With flipY the running offset starts at -height and cell y becomes -rowHeight -
            // offset, so row 0 lands at the bottom of the rectangle.
            int num3 = this.flipY ? -height : 0;
            for (int i = 0; i < this.rowCount; i++)
            {
                // For example columns 10 and 20 wide with flipX place column 0 at x + 20 and
                // column 1 at x + 0.
                int num5 = this.flipX ? -width : 0;
                if (i > 0)
                {
                    num3 += this.getRowHeight(i - 1);
                }
                for (int j = 0; j < this.colCount; j++)
                {
                    if (j > 0)
                    {
                        num5 += this.getColWidth(j - 1);
                    }
                    TableCell origin = this.GetCellAt(j, i);
                    TextBox cell = origin;
                    if (cell == null)
                    {
                        if (this.GetSlot(j, i) != null)
                        {
                            // The slot belongs to a span whose origin was already painted.
                            continue;
                        }
                        // Empty slots are painted through the shared cell placed at this position,
                        // so its getDefault selects this row's and column's styles.
                        if (this.scratchCell == null)
                        {
                            this.scratchCell = new TableCell(this.drawArea, this, -1, -1, 0);
                        }
                        this.scratchCell.SetPosition(j, i);
                        cell = this.scratchCell;
                    }
                    int colWidth = this.getColWidth(j);
                    int rowHeight = this.getRowHeight(i);
                    // Origin cells are painted across all the columns and rows they span.
                    if (origin != null)
                    {
                        for (int k = j + 1; k < this.colCount; k++)
                        {
                            if (origin != this.GetSlot(k, i))
                            {
                                break;
                            }
                            colWidth += this.getColWidth(k);
                        }
                        for (int m = i + 1; m < this.rowCount; m++)
                        {
                            if (origin != this.GetSlot(j, m))
                            {
                                break;
                            }
                            rowHeight += this.getRowHeight(m);
                        }
                    }
                    // Zero-width columns and zero-height rows are skipped.
                    if ((colWidth > 0) && (rowHeight > 0))
                    {
                        this.PaintCell(target, cell, x + (this.flipX ? (-colWidth - num5) : num5), y + (this.flipY ? (-rowHeight - num3) : num3), colWidth, rowHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Gives the cell a size one pixel larger than its slot in each direction, then positions
        /// and paints it.
        /// </summary>
        private void PaintCell(DrawArea target, TextBox cell, int x, int y, int width, int height)
        {
            cell.setWidth(width + 1);
            cell.setHeight(height + 1);
            cell.setPos(x, y);
            cell.paint(target);
        }

        /// <summary>
        /// Serves both as a content cell (styleKind 0) and as a row, column or table default style;
        /// the table reference lets each instance reach the shared selection and the style arrays.
        /// </summary>
        private class TableCell : TextBoxImpl2
        {
            private CDMLTable table;
            internal int column;
            internal int row;
            /// <summary>
            /// 0 for content cells, 0x7fffffff for the table default, and values from the table's
            /// decrementing counter for row and column styles; smaller non-zero values were created
            /// later.
            /// </summary>
            internal int styleKind;

            internal TableCell(DrawArea drawArea, CDMLTable table, int column, int row, int styleKind) : base(drawArea)
            {
                this.table = table;
                this.column = column;
                this.row = row;
                this.styleKind = styleKind;
            }

            internal void SetPosition(int column, int row)
            {
                this.column = column;
                this.row = row;
            }

            /// <summary>
            /// Supplies the next style up the inheritance chain; the table default ends the chain
            /// at the base text box default.
            /// </summary>
            internal override TextBoxImpl2 getDefault()
            {
                if (this.styleKind == 0x7fffffff)
                {
                    return base.getDefault();
                }
                // Only content cells select their own position, which restarts the chain at this
                // cell's column and row styles.
                if (this.styleKind == 0)
                {
                    this.table.SelectStyle(this.column, this.row);
                }
                return this.table.GetInheritedStyle();
            }

            /// <summary>
            /// Keeps the maxWidth and maxLines in place over base.setWidth, so the layout and paint
            /// code can resize cells freely without changing those limits.
            /// </summary>
            public override void setWidth(int width)
            {
                int num = this.maxWidth;
                int num2 = this.maxLines;
                base.setWidth(width);
                this.maxWidth = num;
                this.maxLines = num2;
            }

            /// <summary>
            /// Takes the first maxWidth other than the sentinel -2147483647 found along the default
            /// chain, unless it was found on the end of the chain; otherwise near-horizontal text
            /// is limited to the explicit width, and all other cases are unlimited.
            /// </summary>
            internal override int getMaxWidth()
            {
                TextBoxImpl2 impl2;
                // Each getDefault call here also moves the table's style selection.
                for (impl2 = this; impl2.maxWidth == -2147483647; impl2 = impl2.getDefault())
                {
                }
                // Reaching an instance that is its own default means the chain ended without a
                // specific value.
                if ((impl2 != impl2.getDefault()) && (impl2.maxWidth != -2147483647))
                {
                    return impl2.maxWidth;
                }
                // Text counts as near horizontal when its angle mod 180 lies outside 5 to 175
                // degrees.
                if (!MathUtil.IsBetween(5.0, MathUtil.Mod(this.getTextAngle(), 180.0), 175.0))
                {
                    int num = this.GetExplicitWidth();
                    if (num > 0)
                    {
                        return num;
                    }
                }
                return 0x7fffffff;
            }

            /// <summary>
            /// Column styles (row -1) take only the width, row styles (column -1) only the height;
            /// content cells and the table default take both.
            /// </summary>
            public override void setSize(int width, int height)
            {
                if ((this.column == -1) || (this.row != -1))
                {
                    this.setHeight(height);
                }
                if ((this.row == -1) || (this.column != -1))
                {
                    this.setWidth(width);
                }
            }
        }
    }
}
