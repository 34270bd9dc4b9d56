/*
 * Keeps a table of description symbols loaded from an XML file and turns objects into WPF elements
 * that show their control descriptions, either as symbol tables or as text. The objects are either
 * all objects of the planner data or the ordered objects of one course. Each public
 * GetDescriptions or GetTextDescriptions method builds a horizontal StackPanel of bordered grids.
 * The first grid gets an optional title and a header, then one row per object is added until
 * maxRows is reached, and the rest spills into further grids to the right. Rows come from
 * GetDescriptionRow or GetTextDescriptionRow, which resolve each object's description codes to
 * symbols through GetSymbolByCode, so Load must fill the table before symbols can appear. Object
 * roles are queried with GetObject(typeof(...)), and a null result is treated as the role being
 * absent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Windows;
using System.Windows.Shapes;

namespace OPlanner
{
    /// <summary>
    /// Owns the symbol table. The layout methods only read it through GetSymbolByCode, so one Load
    /// before rendering is enough.
    /// </summary>
    public class DescriptionManager
    {
        /// <summary>
        /// Symbols in file order. Only those whose own Load succeeded are kept, and lookups scan it
        /// front to back, so the first of several symbols sharing a code wins.
        /// </summary>
        List<DescriptionSymbol> symbols;

        public DescriptionManager()
        {
            symbols = new List<DescriptionSymbol>();
        }

        public void Clear()
        {
            symbols.Clear();
        }

        /// <summary>
        /// Resolves fileName against the application's site of origin through a pack URI. Returns
        /// false if the stream cannot be opened, the XML cannot be parsed, or the root element is
        /// not DescriptionSymbols. Returns true even when no child symbol loads, leaving an empty
        /// table.
        /// </summary>
        public bool Load(string fileName)
        {
            // Clearing happens first, so every false return leaves the table empty rather than
            // holding the previous symbols.
            Clear();

            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources the document refers to, such as a DTD, are not
            // fetched during parsing.
            doc.XmlResolver = null;
            try
            {
                // The using block disposes the stream once parsing ends. Any exception from
                // opening or parsing is caught below and reported as false.
                using (Stream stream = Application.GetRemoteStream(new Uri("pack://siteoforigin:,,,/" + fileName)).Stream)
                {
                    doc.Load(stream);
                }
            }
            catch (Exception)
            {
                return false;
            }

            XmlElement root = doc.DocumentElement;
            if (root.Name != "DescriptionSymbols")
                return false;
            // Only direct children named DescriptionSymbol are read; other child elements are
            // ignored.
            XmlNodeList symbolNodes = root.SelectNodes("DescriptionSymbol");
            DescriptionSymbol symbol;
            for (int i = 0; i < symbolNodes.Count; i++)
            {
                // Each symbol gets a reference back to this manager. A node whose Load returns
                // false is skipped without failing the whole file.
                symbol = new DescriptionSymbol(this);
                if (symbol.Load(symbolNodes[i]))
                    symbols.Add(symbol);
            }

            return true;
        }

        /// <summary>
        /// Returns a new list, in table order, of the symbols whose TargetColumns contain the given
        /// column, or an empty list if none do. Changing the returned list does not affect the
        /// table.
        /// </summary>
        public List<DescriptionSymbol> GetSymbols(int column)
        {
            List<DescriptionSymbol> ds = new List<DescriptionSymbol>();
            for (int i = 0; i < symbols.Count; i++)
            {
                if (symbols[i].TargetColumns.Contains(column))
                    ds.Add(symbols[i]);
            }
            return ds;
        }

        /// <summary>
        /// Exact, case-sensitive match on SymbolCode. Null or empty codes return null at once, so a
        /// blank description slot never resolves to a symbol.
        /// </summary>
        public DescriptionSymbol GetSymbolByCode(string code)
        {
            if (code == null || code == "")
                return null;
            for (int i = 0; i < symbols.Count; i++)
            {
                if (symbols[i].SymbolCode == code)
                    return symbols[i];
            }
            return null;
        }

        /// <summary>
        /// Lays out symbol descriptions for every planner object as one or more bordered grids side
        /// by side. Each pass of the outer loop builds one grid and consumes objects from idx
        /// onward. With maxRows above zero, a grid stops once rowStart reaches it and the next pass
        /// starts a new grid. With maxRows zero or below, everything goes into one grid.
        /// </summary>
        public FrameworkElement GetDescriptions(OPlannerData data, Brush mainBrush, double descriptionSize, int maxRows, string title)
        {
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;

            // s numbers the grids being built, and idx is the next object to process; idx carries
            // over from one grid to the next.
            int s = 0;
            int idx = 0;
            RowDefinition rd;

            // Sorting a copy leaves data.OObjects in its own order;
            // OPlannerHelper.CompareOBaseObjects decides the display order.
            List<OBaseObject> os = new List<OBaseObject>(data.OObjects);
            os.Sort(new Comparison<OBaseObject>(OPlannerHelper.CompareOBaseObjects));

            while (true)
            {
                // rowStart counts the title, the header and every object examined in this grid,
                // and it is what maxRows is compared against.
                int rowStart = 0;
                Border b = new Border();
                b.Background = Brushes.White;
                b.BorderBrush = mainBrush;
                b.BorderThickness = new Thickness(1.0);
                b.SnapsToDevicePixels = true;
                b.HorizontalAlignment = HorizontalAlignment.Left;
                b.VerticalAlignment = VerticalAlignment.Top;
                // A 3-pixel left margin separates each later grid from the one before it.
                if (s > 0)
                    b.Margin = new Thickness(3, 0, 0, 0);
                stack.Children.Add(b);

                Grid g = new Grid();
                b.Child = g;
                int actIdx = 0;
                int rowIdx = 0;
                // Only the first grid gets the title and header. With a title the rows are: 0 the
                // title at descriptionSize, 1 a 1-pixel line, 2 the header, which leaves rowIdx at
                // 3 and rowStart at 2. Without a title the header sits at row 0, with rowIdx 1 and
                // rowStart 1.
                if (s == 0) {
                    // add title
                    FrameworkElement element = GetDescriptionTitle(mainBrush, descriptionSize, title);
                    if (element != null)
                    {
                        Grid.SetRow(element, 0);
                        g.Children.Add(element);

                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        rowIdx++;
                        rowStart++;

                        // add line
                        rd = new RowDefinition();
                        // A 1-pixel row filled by a Rectangle in mainBrush serves as the
                        // horizontal rule under the title.
                        rd.Height = new GridLength(1);
                        g.RowDefinitions.Add(rd);
                        Rectangle r = new Rectangle();
                        r.Fill = mainBrush;
                        Grid.SetRow(r, rowIdx);
                        g.Children.Add(r);

                        rowIdx++;
                    }

                    // A null course makes the header show "All Controls" across the full width.
                    element = GetDescriptionHeader(null, mainBrush, descriptionSize);
                    Grid.SetRow(element, rowIdx);
                    g.Children.Add(element);

                    rd = new RowDefinition();
                    rd.Height = new GridLength(descriptionSize);
                    g.RowDefinitions.Add(rd);

                    rowIdx++;
                    rowStart++;
                }

                // Resumes at idx, so a new grid continues where the previous one stopped.
                for (int i = idx; i < os.Count; i++)
                {
                    // The limit is checked before an object is processed, so the object that hits
                    // it is left for the next grid.
                    if (maxRows > 0 && rowStart >= maxRows)
                        break;

                    bool isRowAdded = false;

                    // When rowStart is above zero the content goes one row below rowIdx, leaving
                    // rowIdx for the 1-pixel separator added below. Traced with a title: rowIdx is
                    // 3, so the separator takes row 3 and the first object row 4, and rowIdx ends
                    // at 5.
                    int actRowIdx = rowIdx;
                    if (rowStart > 0)
                        actRowIdx++;

                    ISymbolDescription d = (ISymbolDescription)os[i].GetObject(typeof(ISymbolDescription));
                    ITextDescription t = (ITextDescription)os[i].GetObject(typeof(ITextDescription));
                    // Only objects with a symbol description produce a row here; objects without
                    // one still use up a slot in rowStart.
                    if (d != null)
                    {
                        // symbol description
                        FrameworkElement row = GetDescriptionRow(os[i], mainBrush, descriptionSize, true);
                        if (row != null)
                        {
                            isRowAdded = true;
                            Grid.SetRow(row, actRowIdx);
                            g.Children.Add(row);
                        }
                    }

                    if (isRowAdded)
                    {
                        // A separator row is only added when something already sits above, so the
                        // first row of a later grid, with rowIdx 0, has no line over it.
                        if (rowIdx > 0)
                        {
                            rd = new RowDefinition();
                            rd.Height = new GridLength(1);
                            g.RowDefinitions.Add(rd);
                            Rectangle r = new Rectangle();
                            r.Fill = mainBrush;
                            Grid.SetRow(r, rowIdx);
                            g.Children.Add(r);
                            rowIdx++;
                        }
                        // The content row definition is added after the separator's, so their
                        // indexes match the actRowIdx and rowIdx values used above.
                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        actIdx++;
                        rowIdx++;
                    }

                    // idx and rowStart advance for every object examined, including ones that
                    // added no row, so skipped objects still count toward maxRows.
                    idx++;
                    rowStart++;
                }

                // Ends when all objects are consumed. With no objects at all, the first grid holds
                // only the title and header. Later grids start with rowStart 0, so each takes at
                // least one object whenever maxRows is 1 or more, and the loop always ends.
                if (idx >= os.Count)
                    break;
                s++;
            }

            return stack;
        }

        /// <summary>
        /// Same grid-splitting layout as the planner-data overload, but it walks
        /// course.OrderedObjects in course order with the course header. Objects without a symbol
        /// description can still get a row: a centered text description, or a drawn finish row.
        /// </summary>
        public FrameworkElement GetDescriptions(Course course, Brush mainBrush, double descriptionSize, int maxRows, string title)
        {
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;
            // first column always width of 8 descriptionSizes
            int tw = 8;

            RowDefinition rd;
            int s = 0;
            int idx = 0;
            while (true)
            {
                int rowStart = 0;

                Border b = new Border();
                b.Background = Brushes.White;
                b.BorderBrush = mainBrush;
                b.BorderThickness = new Thickness(1.0);
                b.SnapsToDevicePixels = true;
                b.HorizontalAlignment = HorizontalAlignment.Left;
                b.VerticalAlignment = VerticalAlignment.Top;
                if (s > 0)
                    b.Margin = new Thickness(3, 0, 0, 0);
                stack.Children.Add(b);

                Grid g = new Grid();
                b.Child = g;

                int actIdx = 0;
                int rowIdx = 0;
                if (s == 0)
                {
                    // add title
                    FrameworkElement element = GetDescriptionTitle(mainBrush, descriptionSize, title);
                    if (element != null)
                    {
                        Grid.SetRow(element, 0);
                        g.Children.Add(element);

                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        rowIdx++;
                        rowStart++;

                        // add line
                        rd = new RowDefinition();
                        rd.Height = new GridLength(1);
                        g.RowDefinitions.Add(rd);
                        Rectangle r = new Rectangle();
                        r.Fill = mainBrush;
                        Grid.SetRow(r, rowIdx);
                        g.Children.Add(r);

                        rowIdx++;
                    }

                    element = GetDescriptionHeader(course, mainBrush, descriptionSize);
                    Grid.SetRow(element, rowIdx);
                    g.Children.Add(element);

                    rd = new RowDefinition();
                    rd.Height = new GridLength(descriptionSize);
                    g.RowDefinitions.Add(rd);

                    rowIdx++;
                    rowStart++;
                }

                // OrderedObjects is used as given, with no sorting.
                for (int i = idx; i < course.OrderedObjects.Count; i++)
                {
                    if (maxRows > 0 && rowStart >= maxRows)
                        break;

                    bool isRowAdded = false;

                    int actRowIdx = rowIdx;
                    if (rowStart > 0)
                        actRowIdx++;

                    ISymbolDescription d = (ISymbolDescription)course.OrderedObjects[i].GetObject(typeof(ISymbolDescription));
                    ITextDescription t = (ITextDescription)course.OrderedObjects[i].GetObject(typeof(ITextDescription));
                    // Priority per object: a symbol description wins, then a non-empty text
                    // description, then the finish drawing. An object matching none of these adds
                    // no row.
                    if (d != null)
                    {
                        // symbol description
                        FrameworkElement row = GetDescriptionRow(course.OrderedObjects[i], mainBrush, descriptionSize, false);
                        if (row != null)
                        {
                            isRowAdded = true;
                            Grid.SetRow(row, actRowIdx);
                            g.Children.Add(row);
                        }
                    }
                    else if (t != null)
                    {
                        // text description
                        if (t.TextDescription != null && t.TextDescription != "")
                        {
                            isRowAdded = true;
                            TextBlock tb = new TextBlock();
                            // The main grid has no column definitions, so the text centers across
                            // the full grid width.
                            tb.Text = t.TextDescription;
                            tb.HorizontalAlignment = HorizontalAlignment.Center;
                            tb.VerticalAlignment = VerticalAlignment.Center;
                            tb.Foreground = mainBrush;
                            Grid.SetRow(tb, actRowIdx);
                            g.Children.Add(tb);
                        }
                    }
                    else if (course.OrderedObjects[i].GetObject(typeof(OFinish))!=null)
                    {
                        isRowAdded = true;

                        Grid gf = new Grid();
                        Grid.SetRow(gf, actRowIdx);
                        g.Children.Add(gf);

                        // Left circle, descriptionSize minus 2 across, inset 2 pixels from the
                        // left edge.
                        Ellipse ef = new Ellipse();
                        ef.Stroke = mainBrush;
                        ef.StrokeThickness = 1.0;
                        ef.Margin = new Thickness(2, 0, 0, 0);
                        ef.Width = descriptionSize - 2;
                        ef.Height = descriptionSize - 2;
                        ef.HorizontalAlignment = HorizontalAlignment.Left;
                        ef.VerticalAlignment = VerticalAlignment.Center;
                        gf.Children.Add(ef);

                        // Right outer circle, the same size as the left one.
                        ef = new Ellipse();
                        ef.Stroke = mainBrush;
                        ef.StrokeThickness = 1.0;
                        ef.Margin = new Thickness(0, 0, 2, 0);
                        ef.Width = descriptionSize - 2;
                        ef.Height = descriptionSize - 2;
                        ef.HorizontalAlignment = HorizontalAlignment.Right;
                        ef.VerticalAlignment = VerticalAlignment.Center;
                        gf.Children.Add(ef);

                        // Right inner circle, 6 pixels smaller and with a 5-pixel right margin.
                        // With a 2-pixel outer inset this centers it inside the outer circle, so
                        // the right side shows a double ring.
                        ef = new Ellipse();
                        ef.Stroke = mainBrush;
                        ef.StrokeThickness = 1.0;
                        ef.Margin = new Thickness(0, 0, 5, 0);
                        ef.Width = descriptionSize - 8;
                        ef.Height = descriptionSize - 8;
                        ef.HorizontalAlignment = HorizontalAlignment.Right;
                        ef.VerticalAlignment = VerticalAlignment.Center;
                        gf.Children.Add(ef);

                        // Line to finish

                        Polyline line;
                        // Without tapes, a 10-pixel wide '<' shaped polyline starts one
                        // descriptionSize from the left, just past the left circle.
                        if (!course.TapesToFinish)
                        {
                            line = new Polyline();
                            line.Stroke = mainBrush;
                            line.StrokeThickness = 1;

                            Point[] pInfo = new Point[3];
                            pInfo[0] = new Point(10, 2);
                            pInfo[1] = new Point(0, descriptionSize / 2);
                            pInfo[2] = new Point(10, descriptionSize - 2);

                            line.Points = new PointCollection(pInfo);
                            line.Margin = new Thickness(descriptionSize, 0, 0, 0);
                            line.HorizontalAlignment = HorizontalAlignment.Left;
                            gf.Children.Add(line);
                        }
                        else
                        {
                            // With tapes, a dashed horizontal line at mid height runs from x =
                            // descriptionSize to descriptionSize * 7. With descriptionSize 20 it
                            // runs from 20 to 140 inside a row 167 pixels wide, which is 8 cells
                            // of 20 plus 7 separator pixels.
                            line = new Polyline();
                            line.Stroke = mainBrush;
                            line.StrokeThickness = 1;

                            Point[] pInfo = new Point[2];
                            pInfo[0] = new Point(descriptionSize, descriptionSize / 2);
                            pInfo[1] = new Point(descriptionSize * (tw - 1), descriptionSize / 2);

                            line.Points = new PointCollection(pInfo);
                            line.HorizontalAlignment = HorizontalAlignment.Left;

                            // Dash pattern of 16 units drawn then 6 gaps; units are multiples of
                            // StrokeThickness, which is 1 here.
                            line.StrokeDashArray = new DoubleCollection(new double[] { 16, 6 });
                            gf.Children.Add(line);
                        }

                        // A '>' shaped polyline is drawn in both cases, its right edge one
                        // descriptionSize in from the right so it sits just left of the right
                        // circles.
                        line = new Polyline();
                        line.Stroke = mainBrush;
                        line.StrokeThickness = 1;

                        Point[] pInfo2 = new Point[3];
                        pInfo2[0] = new Point(0, 2);
                        pInfo2[1] = new Point(10, descriptionSize / 2 );
                        pInfo2[2] = new Point(0, descriptionSize - 2);

                        line.Points = new PointCollection(pInfo2);
                        line.Margin = new Thickness(0, 0, descriptionSize, 0);
                        line.HorizontalAlignment = HorizontalAlignment.Right;
                        gf.Children.Add(line);

                        // The white background and padding blank out the line behind the text, so
                        // the distance stays readable over the dashed line.
                        TextBlock txt = new TextBlock();
                        txt.Text = course.GetDistanceToFinish().ToString() + " m";
                        txt.HorizontalAlignment = HorizontalAlignment.Center;
                        txt.VerticalAlignment = VerticalAlignment.Center;
                        txt.Foreground = mainBrush;
                        txt.Background = Brushes.White;
                        txt.Padding = new Thickness(2);
                        gf.Children.Add(txt);

                    }

                    if (isRowAdded)
                    {
                        if (rowIdx > 0)
                        {
                            rd = new RowDefinition();
                            rd.Height = new GridLength(1);
                            g.RowDefinitions.Add(rd);
                            Rectangle r = new Rectangle();
                            r.Fill = mainBrush;
                            Grid.SetRow(r, rowIdx);
                            g.Children.Add(r);
                            rowIdx++;
                        }
                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        actIdx++;
                        rowIdx++;
                    }

                    idx++;
                    rowStart++;
                }

                if (idx >= course.OrderedObjects.Count)
                    break;
                s++;
            }

            return stack;
        }

        /// <summary>
        /// Builds one symbol-table row: 8 cells, each descriptionSize wide, with 1-pixel separators
        /// between them. Cell 1 holds the course control number or a start triangle, cell 2 the
        /// code, and cells 3 to 8 the symbols for description slots 3 to 8. Returns null for a null
        /// object or one with no symbol description.
        /// </summary>
        private FrameworkElement GetDescriptionRow(IBaseObject obj, Brush mainBrush, double descriptionSize, bool alwaysShowCode)
        {
            if (obj == null)
                return null;
            ISymbolDescription d = (ISymbolDescription)obj.GetObject(typeof(ISymbolDescription));
            // add design descriptions
            if (d == null)
                return null;
            // courses have a fixed width of eight descriptionSize
            int tw = 8;

            Grid g = new Grid();

            // Produces 15 columns: cell k (1 to 8) is grid column 2(k-1), and the separator before
            // cell k is column 2(k-1)-1. For example, cell 3 is column 4 and the line before it is
            // column 3.
            for (int i = 0; i < tw; i++)
            {
                if (i > 0)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = new GridLength(1);
                    g.ColumnDefinitions.Add(cd);
                }
                ColumnDefinition cd2 = new ColumnDefinition();
                cd2.Width = new GridLength(descriptionSize);
                g.ColumnDefinitions.Add(cd2);
            }

            // vertical lines
            for (int i = 1; i < tw; i++)
            {
                Rectangle r = new Rectangle();
                r.Fill = mainBrush;
                Grid.SetColumn(r, i * 2 - 1);
                g.Children.Add(r);
            }

            // Slot i is placed in grid column 2i-2, the cell numbered i. Slots whose code is empty
            // or unknown leave their cell blank.
            for (int i = 3; i <= tw; i++)
            {
                DescriptionSymbol s = GetSymbolByCode(d.GetDescription(i));
                if (s != null)
                {
                    FrameworkElement fe = s.GetSymbol(descriptionSize, mainBrush);
                    Grid.SetColumn(fe, i * 2 - 2);
                    g.Children.Add(fe);
                }

                // Slot 6 also shows the feature size as one or two stacked numbers, width above
                // height, each only if non-zero. It is placed in the same cell as any slot-6
                // symbol, so the two overlap when both exist.
                if (i == 6)
                {
                    Size size = d.GetFeatureSize();
                    if (size.Width != 0 || size.Height != 0)
                    {
                        StackPanel sp = new StackPanel();
                        sp.VerticalAlignment = VerticalAlignment.Center;
                        if (size.Width != 0)
                        {
                            TextBlock t = new TextBlock();
                            t.Text = size.Width.ToString();
                            t.HorizontalAlignment = HorizontalAlignment.Center;
                            t.Foreground = mainBrush;
                            sp.Children.Add(t);
                        }
                        if (size.Height != 0)
                        {
                            TextBlock t = new TextBlock();
                            t.Text = size.Height.ToString();
                            t.HorizontalAlignment = HorizontalAlignment.Center;
                            t.Foreground = mainBrush;
                            sp.Children.Add(t);
                        }
                        Grid.SetColumn(sp, i * 2 - 2);
                        g.Children.Add(sp);
                    }
                }
            }


            // The number shown is the course's GetControlNum for this control. It appears only
            // when the control belongs to a course and the number is positive.
            OCourseControl occ = (OCourseControl)obj.GetObject(typeof(OCourseControl));
            if (occ != null && occ.GetCourse() != null)
            {
                int num = occ.GetCourse().GetControlNum(occ);
                if (num > 0)
                {
                    TextBlock t = new TextBlock();
                    t.Text = num.ToString();
                    t.HorizontalAlignment = HorizontalAlignment.Center;
                    t.VerticalAlignment = VerticalAlignment.Center;
                    t.Foreground = mainBrush;
                    Grid.SetColumn(t, 0);
                    g.Children.Add(t);
                }
            }

            OControl ctrl = (OControl)obj.GetObject(typeof(OControl));
            ICodeObject code = (ICodeObject)obj.GetObject(typeof(ICodeObject));
            // The code goes in cell 2 for OControl objects, or for any object carrying a code when
            // alwaysShowCode is set.
            if (ctrl != null || alwaysShowCode)
            {
                if (code != null)
                {
                    TextBlock t = new TextBlock();
                    t.Text = code.ObjectCode;
                    t.HorizontalAlignment = HorizontalAlignment.Center;
                    t.VerticalAlignment = VerticalAlignment.Center;
                    t.Foreground = mainBrush;
                    Grid.SetColumn(t, 2);
                    g.Children.Add(t);
                }
            }

            // Start sign: a triangle
            if (obj.GetObject(typeof(OStart))!=null)
            {
                Polygon poly = new Polygon();
                poly.Stroke = mainBrush;
                poly.StrokeThickness = 1;

                Point[] pInfo = new Point[3];
                pInfo[0] = new Point(Math.Sqrt(3), 1);
                pInfo[1] = new Point(0, 2);
                pInfo[2] = new Point(0, 0);

                // Both transforms rewrite the array in place. With descriptionSize 20 the scale is
                // floor(8) = 8, giving (13.86, 8), (0, 16) and (0, 0), and the 5-pixel shift gives
                // (18.86, 8), (5, 16) and (5, 0). It shares column 0 with any control number.
                ScaleTransform st = new ScaleTransform(Math.Floor(descriptionSize / 2.5), Math.Floor(descriptionSize / 2.5), 0, 0);
                st.Value.Transform(pInfo);
                TranslateTransform tt = new TranslateTransform(5, 0);
                tt.Value.Transform(pInfo);

                poly.Points = new PointCollection(pInfo);
                poly.VerticalAlignment = VerticalAlignment.Center;
                Grid.SetColumn(poly, 0);
                g.Children.Add(poly);
            }

            return g;
        }

        /// <summary>
        /// Returns null for a null or empty title, and the callers then skip both the title row and
        /// its rule.
        /// </summary>
        private FrameworkElement GetDescriptionTitle(Brush mainBrush, double descriptionSize, string title)
        {
            if (title == null || title == "")
                return null;

            Grid g = new Grid();

            // title
            TextBlock t = new TextBlock();
            t.Text = title;
            t.HorizontalAlignment = HorizontalAlignment.Center;
            t.VerticalAlignment = VerticalAlignment.Center;
            t.Foreground = mainBrush;
            g.Children.Add(t);

            return g;
        }

        /// <summary>
        /// Builds the header row on the same 15-column layout as GetDescriptionRow so that the
        /// columns line up. It shows "All Controls" for a null course; otherwise it shows three
        /// sections: name, length and climb.
        /// </summary>
        private FrameworkElement GetDescriptionHeader(Course course, Brush mainBrush, double descriptionSize)
        {
            Grid g = new Grid();
            // courses have a fixed width of eight descriptionSize
            int tw = 8;

            for (int i = 0; i < tw; i++)
            {
                if (i > 0)
                {
                    ColumnDefinition cd = new ColumnDefinition();
                    cd.Width = new GridLength(1);
                    g.ColumnDefinitions.Add(cd);
                }
                ColumnDefinition cd2 = new ColumnDefinition();
                cd2.Width = new GridLength(descriptionSize);
                g.ColumnDefinitions.Add(cd2);
            }

            if (course == null)
            {
                TextBlock t = new TextBlock();
                t.Text = "All Controls";
                t.HorizontalAlignment = HorizontalAlignment.Center;
                t.VerticalAlignment = VerticalAlignment.Center;
                t.Foreground = mainBrush;
                // Spans all 15 columns; no separator rectangles are added in this case.
                Grid.SetColumnSpan(t, tw * 2 - 1);
                g.Children.Add(t);
                return g;
            }

            // lines
            Rectangle r = new Rectangle();
            r.Fill = mainBrush;
            Grid.SetColumn(r, 5);
            g.Children.Add(r);
            r = new Rectangle();
            r.Fill = mainBrush;
            Grid.SetColumn(r, 11);
            g.Children.Add(r);

            // print course name
            TextBlock t2 = new TextBlock();
            t2.Text = course.Name;
            t2.HorizontalAlignment = HorizontalAlignment.Center;
            t2.VerticalAlignment = VerticalAlignment.Center;
            t2.Foreground = mainBrush;
            Grid.SetColumn(t2, 0);
            // The name spans columns 0 to 4, the first three cells with their inner separator
            // columns.
            Grid.SetColumnSpan(t2, 5);
            g.Children.Add(t2);

            // print course length
            t2 = new TextBlock();
            // The length is shown with a " km" suffix in columns 6 to 10.
            t2.Text = course.GetLength().ToString() + " km";
            t2.HorizontalAlignment = HorizontalAlignment.Center;
            t2.VerticalAlignment = VerticalAlignment.Center;
            t2.Foreground = mainBrush;
            Grid.SetColumn(t2, 6);
            Grid.SetColumnSpan(t2, 5);
            g.Children.Add(t2);

            //print course climb
            t2 = new TextBlock();
            // The climb is shown with a " m" suffix in the last section, columns 12 to 14.
            t2.Text = course.Climb.ToString() + " m";
            t2.HorizontalAlignment = HorizontalAlignment.Center;
            t2.VerticalAlignment = VerticalAlignment.Center;
            t2.Foreground = mainBrush;
            Grid.SetColumn(t2, 12);
            Grid.SetColumnSpan(t2, 3);
            g.Children.Add(t2);

            return g;
        }

        /// <summary>
        /// Builds a text row with four columns: the control number (descriptionSize wide), the code
        /// or "Start" (1.5 times descriptionSize), the text (star width, taking the rest) and a
        /// 5-pixel right gap. Returns null for a null object, or when there is neither a non-empty
        /// text description nor a symbol description.
        /// </summary>
        private FrameworkElement GetTextDescriptionRow(IBaseObject obj, Brush mainBrush, double descriptionSize, bool alwaysShowCode)
        {
            if (obj == null)
                return null;
            // courses have a fixed width of eight descriptionSize
            int tw = 8;

            Grid g = new Grid();

            ColumnDefinition cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(descriptionSize);
            g.ColumnDefinitions.Add(cd2);
            cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(descriptionSize * 1.5);
            g.ColumnDefinitions.Add(cd2);

            cd2 = new ColumnDefinition();
            g.ColumnDefinitions.Add(cd2);
            cd2 = new ColumnDefinition();
            cd2.Width = new GridLength(5);
            g.ColumnDefinitions.Add(cd2);

            // hasData records whether the number or code columns hold anything. It decides whether
            // the description text sits in column 2 or centers across columns 0 to 2.
            bool hasData = false;

            OCourseControl occ = (OCourseControl)obj.GetObject(typeof(OCourseControl));
            if (occ != null)
            {
                // Course membership alone sets hasData, even when no positive number is shown.
                hasData = true;
                if (occ.GetCourse() != null)
                {
                    int num = occ.GetCourse().GetControlNum(occ);
                    if (num > 0)
                    {
                        TextBlock t = new TextBlock();
                        t.Text = num.ToString();
                        t.HorizontalAlignment = HorizontalAlignment.Center;
                        t.VerticalAlignment = VerticalAlignment.Center;
                        t.Foreground = mainBrush;
                        Grid.SetColumn(t, 0);
                        g.Children.Add(t);
                    }
                }
            }


            OControl ctrl = (OControl)obj.GetObject(typeof(OControl));
            ICodeObject code = (ICodeObject)obj.GetObject(typeof(ICodeObject));
            bool codeShown = false;
            if (ctrl != null || alwaysShowCode)
            {
                if (code != null)
                {
                    hasData = true;
                    codeShown = true;
                    TextBlock t = new TextBlock();
                    t.Text = code.ObjectCode;
                    t.HorizontalAlignment = HorizontalAlignment.Center;
                    t.VerticalAlignment = VerticalAlignment.Center;
                    t.Foreground = mainBrush;
                    Grid.SetColumn(t, 1);
                    g.Children.Add(t);
                }
            }
            // "Start" takes the code column only when no code was shown there.
            if (!codeShown && obj.GetObject(typeof(OStart))!=null) // START sign
            {
                hasData = true;
                TextBlock t = new TextBlock();
                t.Text = "Start";
                t.HorizontalAlignment = HorizontalAlignment.Center;
                t.VerticalAlignment = VerticalAlignment.Center;
                t.Foreground = mainBrush;
                Grid.SetColumn(t, 1);
                g.Children.Add(t);
            }

            bool textFound = false;

            ITextDescription td = (ITextDescription)obj.GetObject(typeof(ITextDescription));
            if (td != null)
            {
                // A text description that is null or empty falls through to the symbol-based text
                // below.
                if (td.TextDescription != "" && td.TextDescription != null)
                {
                    textFound = true;
                    TextBlock t = new TextBlock();
                    t.Text = td.TextDescription;
                    t.VerticalAlignment = VerticalAlignment.Center;
                    t.Foreground = mainBrush;
                    // With data present the text starts left-aligned in column 2 with 5 pixels of
                    // padding; otherwise it centers over the first three columns.
                    if (hasData)
                    {
                        t.HorizontalAlignment = HorizontalAlignment.Left;
                        t.Padding = new Thickness(5, 0, 0, 0);
                        Grid.SetColumn(t, 2);
                        Grid.SetColumnSpan(t, 1);
                    }
                    else
                    {
                        t.HorizontalAlignment = HorizontalAlignment.Center;
                        Grid.SetColumn(t, 0);
                        Grid.SetColumnSpan(t, 3);
                    }
                    g.Children.Add(t);
                }
            }

            if (!textFound)
            {
                // A symbol description always counts as found, even when it yields no text, so the
                // row is still returned with just its number or code.
                ISymbolDescription sd = (ISymbolDescription)obj.GetObject(typeof(ISymbolDescription));
                if (sd != null)
                {
                    textFound = true;
                    string text = "";
                    for (int i = 3; i <= tw; i++)
                    {
                        DescriptionSymbol s = GetSymbolByCode(sd.GetDescription(i));
                        // Slot 6 is used for the feature size only when slot 6 has no code and the
                        // width is non-zero. A height given without a width shows nothing.
                        if (s != null || (i == 6 && sd.GetDescription(6) == null && sd.GetFeatureSize().Width != 0))
                        {
                            if (text != "")
                                text += " ";
                            // Width 2 and height 1.5 give "2m by 1.5m"; width 2 and height 0 give
                            // "2m". The size is appended in slot order among the symbol texts,
                            // separated by single spaces.
                            if (i == 6 && sd.GetDescription(6) == null)
                            {
                                // print width and height
                                Size size = sd.GetFeatureSize();
                                if (size.Width != 0)
                                    text += size.Width.ToString() + "m";
                                if (size.Height != 0 && size.Width != 0)
                                    text += " by " + size.Height.ToString() + "m";
                            }
                            else
                                text += s.Text;
                        }
                    }
                    if (text != "")
                    {
                        TextBlock t = new TextBlock();
                        t.Text = text;
                        t.VerticalAlignment = VerticalAlignment.Center;
                        t.Foreground = mainBrush;
                        if (hasData)
                        {
                            t.HorizontalAlignment = HorizontalAlignment.Left;
                            t.Padding = new Thickness(5, 0, 0, 0);
                            Grid.SetColumn(t, 2);
                            Grid.SetColumnSpan(t, 1);
                        }
                        else
                        {
                            t.HorizontalAlignment = HorizontalAlignment.Center;
                            Grid.SetColumn(t, 0);
                            Grid.SetColumnSpan(t, 3);
                        }
                        g.Children.Add(t);
                    }
                }
            }

            if (textFound)
                return g;

            return null;
        }

        /// <summary>
        /// Text version of the course layout, using the same grid splitting and maxRows counting as
        /// GetDescriptions. Each object goes through GetTextDescriptionRow, and a finish object
        /// with no description row gets a sentence giving the distance to finish.
        /// </summary>
        public FrameworkElement GetTextDescriptions(Course course, Brush mainBrush, double descriptionSize, int maxRows, string title)
        {
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;
            // first column always width of 8 descriptionSizes
            int tw = 8;
            RowDefinition rd;
            int s = 0;
            int idx = 0;
            while (true)
            {
                int rowStart = 0;

                Border b = new Border();
                b.Background = Brushes.White;
                b.BorderBrush = mainBrush;
                b.BorderThickness = new Thickness(1.0);
                b.SnapsToDevicePixels = true;
                b.HorizontalAlignment = HorizontalAlignment.Left;
                b.VerticalAlignment = VerticalAlignment.Top;
                if (s > 0)
                    b.Margin = new Thickness(3, 0, 0, 0);
                stack.Children.Add(b);

                Grid g = new Grid();
                b.Child = g;
                // The minimum width of 8 descriptionSize keeps each text grid at least as wide as
                // the symbol table.
                g.MinWidth = 8 * descriptionSize;

                int actIdx = 0;
                int rowIdx = 0;
                if (s == 0)
                {
                    // add title
                    FrameworkElement element = GetDescriptionTitle(mainBrush, descriptionSize, title);
                    if (element != null)
                    {
                        Grid.SetRow(element, 0);
                        g.Children.Add(element);

                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        rowIdx++;
                        rowStart++;

                        // add line
                        rd = new RowDefinition();
                        rd.Height = new GridLength(1);
                        g.RowDefinitions.Add(rd);
                        Rectangle r = new Rectangle();
                        r.Fill = mainBrush;
                        Grid.SetRow(r, rowIdx);
                        g.Children.Add(r);

                        rowIdx++;
                    }

                    element = GetDescriptionHeader(course, mainBrush, descriptionSize);
                    Grid.SetRow(element, rowIdx);
                    g.Children.Add(element);

                    rd = new RowDefinition();
                    rd.Height = new GridLength(descriptionSize);
                    g.RowDefinitions.Add(rd);

                    rowIdx++;
                    rowStart++;
                }

                for (int i = idx; i < course.OrderedObjects.Count; i++)
                {
                    if (maxRows > 0 && rowStart >= maxRows)
                        break;

                    bool isRowAdded = false;

                    int actRowIdx = rowIdx;
                    // Unlike the symbol layouts, only the course's first object is placed below a
                    // separator. Later rows stack directly, and later grids never start with a
                    // line.
                    if (i == 0)
                        actRowIdx++;

                    // alwaysShowCode is false, so codes appear only for OControl objects.
                    FrameworkElement row = GetTextDescriptionRow(course.OrderedObjects[i], mainBrush, descriptionSize, false);
                    if (row != null)
                    {
                        isRowAdded = true;
                        Grid.SetRow(row, actRowIdx);
                        g.Children.Add(row);
                    }
                    else if (course.OrderedObjects[i].GetObject(typeof(OFinish))!=null)
                    {
                        isRowAdded = true;
                        
                        Grid grFinish = new Grid();
                        Grid.SetRow(grFinish, actRowIdx);
                        g.Children.Add(grFinish);

                        string fText = "";
                        if (!course.TapesToFinish)
                            fText = "Navigate";
                        else 
                            fText = "Follow tapes";
                        
                        // For example, tapes to finish with a distance of 150 gives "Follow tapes
                        // 150 m to finish"; without tapes it gives "Navigate 150 m to finish".
                        fText += " " + course.GetDistanceToFinish().ToString() + " m to finish";

                        TextBlock tb = new TextBlock();
                        tb.Text = fText;
                        tb.HorizontalAlignment = HorizontalAlignment.Center;
                        tb.VerticalAlignment = VerticalAlignment.Center;
                        tb.Foreground = mainBrush;
                        Grid.SetColumn(tb, 0);
                        Grid.SetColumnSpan(tb, tw);
                        grFinish.Children.Add(tb);
                    }

                    if (isRowAdded)
                    {
                        // The separator row is added only for the first object, so it lies between
                        // the header and that object's row; if the first object has no row, no
                        // separator is drawn.
                        if (i == 0)
                        {
                            rd = new RowDefinition();
                            rd.Height = new GridLength(1);
                            g.RowDefinitions.Add(rd);
                            Rectangle r = new Rectangle();
                            r.Fill = mainBrush;
                            Grid.SetRow(r, rowIdx);
                            g.Children.Add(r);
                            rowIdx++;
                        }
                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        actIdx++;
                        rowIdx++;
                    }

                    idx++;
                    rowStart++;
                }

                if (idx >= course.OrderedObjects.Count)
                    break;
                s++;
            }

            return stack;
        }


        /// <summary>
        /// Text version of the all-objects layout: it sorts a copy of the planner objects, uses the
        /// "All Controls" header and shows codes for every object with one. There is no finish row,
        /// and objects that produce no text row are skipped but still count toward maxRows.
        /// </summary>
        public FrameworkElement GetTextDescriptions(OPlannerData data, Brush mainBrush, double descriptionSize, int maxRows, string title)
        {
            StackPanel stack = new StackPanel();
            stack.Orientation = Orientation.Horizontal;
            RowDefinition rd;

            int s = 0;
            int idx = 0;

            // Same ordering as the symbol version, so both lists present the objects in the same
            // sequence.
            List<OBaseObject> os = new List<OBaseObject>(data.OObjects);
            os.Sort(new Comparison<OBaseObject>(OPlannerHelper.CompareOBaseObjects));

            while (true)
            {
                int rowStart = 0;

                Border b = new Border();
                b.Background = Brushes.White;
                b.BorderBrush = mainBrush;
                b.BorderThickness = new Thickness(1.0);
                b.SnapsToDevicePixels = true;
                b.HorizontalAlignment = HorizontalAlignment.Left;
                b.VerticalAlignment = VerticalAlignment.Top;
                if (s > 0)
                    b.Margin = new Thickness(3, 0, 0, 0);
                stack.Children.Add(b);

                Grid g = new Grid();
                b.Child = g;

                int actIdx = 0;
                int rowIdx = 0;
                if (s == 0)
                {
                    // add title
                    FrameworkElement element = GetDescriptionTitle(mainBrush, descriptionSize, title);
                    if (element != null)
                    {
                        Grid.SetRow(element, 0);
                        g.Children.Add(element);

                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        rowIdx++;
                        rowStart++;

                        // add line
                        rd = new RowDefinition();
                        rd.Height = new GridLength(1);
                        g.RowDefinitions.Add(rd);
                        Rectangle r = new Rectangle();
                        r.Fill = mainBrush;
                        Grid.SetRow(r, rowIdx);
                        g.Children.Add(r);

                        rowIdx++;
                    }

                    element = GetDescriptionHeader(null, mainBrush, descriptionSize);
                    Grid.SetRow(element, rowIdx);
                    g.Children.Add(element);

                    rd = new RowDefinition();
                    rd.Height = new GridLength(descriptionSize);
                    g.RowDefinitions.Add(rd);

                    rowIdx++;
                    rowStart++;
                }

                for (int i = idx; i < os.Count; i++)
                {
                    if (maxRows > 0 && rowStart >= maxRows)
                        break;

                    bool isRowAdded = false;

                    int actRowIdx = rowIdx;
                    // As in the course text layout, only the first object in sorted order is
                    // placed below a separator.
                    if (i == 0)
                        actRowIdx++;

                    FrameworkElement row = GetTextDescriptionRow(os[i], mainBrush, descriptionSize, true);
                    if (row != null)
                    {
                            isRowAdded = true;
                            Grid.SetRow(row, actRowIdx);
                            g.Children.Add(row);
                    }

                    if (isRowAdded)
                    {
                        if (i == 0)
                        {
                            rd = new RowDefinition();
                            rd.Height = new GridLength(1);
                            g.RowDefinitions.Add(rd);
                            Rectangle r = new Rectangle();
                            r.Fill = mainBrush;
                            Grid.SetRow(r, rowIdx);
                            g.Children.Add(r);
                            rowIdx++;
                        }
                        rd = new RowDefinition();
                        rd.Height = new GridLength(descriptionSize);
                        g.RowDefinitions.Add(rd);

                        actIdx++;
                        rowIdx++;
                    }

                    idx++;
                    rowStart++;
                }

                if (idx >= os.Count)
                    break;
                s++;
            }

            return stack;
        }
    }

}
