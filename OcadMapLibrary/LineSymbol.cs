/*
 * Renders a line along a path figure one map colour at a time, and computes its bounds. DrawSymbol
 * runs a fixed sequence: the main stroke (solid, pointed or dashed), repeated main symbols, corner
 * symbols, start and end symbols, and last the double line's fill and two offset borders, so later
 * parts paint over earlier ones. Dashed strokes and main symbols use the same plan. The path is
 * split at corners, GetMinNumGapsList shares the required gaps among the parts, and
 * GetCorrectedDashInfo stretches the dashes so each part is filled exactly. Each step skips itself
 * unless its element matches the colour being drawn and the path has length.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace OcadMapLibrary
{
	public class LineSymbol : MapSymbol
	{
		MapStroke mainStroke;
		public MapStroke MainStroke {
			get {
				return mainStroke;
			}
			set {
				mainStroke = value;
			}
		}

		/// <summary>
		/// Dash layout used both for the main stroke and for spacing the main symbols. It is read
		/// without a null check whenever either of those is drawn, and its MinNumGaps is the gap
		/// count required over the whole line.
		/// </summary>
		DashInfo mainDashInfo;
		public DashInfo MainDashInfo {
			get {
				return mainDashInfo;
			}
			set {
				mainDashInfo = value;
			}
		}

		MapStroke doubleLeftStroke;
		public MapStroke DoubleLeftStroke {
			get {
				return doubleLeftStroke;
			}
			set {
				doubleLeftStroke = value;
			}
		}
		MapStroke doubleRightStroke;
		public MapStroke DoubleRightStroke {
			get {
				return doubleRightStroke;
			}
			set {
				doubleRightStroke = value;
			}
		}

		MapColorRef doubleFillColor;
		public MapColorRef DoubleFillColor {
			get {
				return doubleFillColor;
			}
			set {
				doubleFillColor = value;
			}
		}
		/// <summary>
		/// Width of the double line's fill band. Each border is offset from the path by half of
		/// this plus half its own thickness, so the inner edge of the border meets the edge of the
		/// band.
		/// </summary>
		double doubleMiddleWidth;
		public double DoubleMiddleWidth {
			get {
				return doubleMiddleWidth;
			}
			set {
				doubleMiddleWidth = value;
			}
		}
		double doubleDashGap;
		public double DoubleDashGap {
			get {
				return doubleDashGap;
			}
			set {
				doubleDashGap = value;
			}
		}
		double doubleDashLength;
		public double DoubleDashLength {
			get {
				return doubleDashLength;
			}
			set {
				doubleDashLength = value;
			}
		}
		/// <summary>
		/// A border is dashed only if DoubleDashGap and DoubleDashLength are both above zero as
		/// well; otherwise it is drawn solid.
		/// </summary>
		bool doubleIsDashedLeft;
		public bool DoubleIsDashedLeft {
			get {
				return doubleIsDashedLeft;
			}
			set {
				doubleIsDashedLeft = value;
			}
		}
		bool doubleIsDashedRight;
		public bool DoubleIsDashedRight {
			get {
				return doubleIsDashedRight;
			}
			set {
				doubleIsDashedRight = value;
			}
		}

		PointSymbol mainSymbol;
		public PointSymbol MainSymbol {
			get {
				return mainSymbol;
			}
			set {
				mainSymbol = value;
			}
		}
		/// <summary>
		/// Distance along the path between consecutive symbols inside one group of NumMainSymbols.
		/// </summary>
		double mainSymbolSeparation;
		public double MainSymbolSeparation {
			get {
				return mainSymbolSeparation;
			}
			set {
				mainSymbolSeparation = value;
			}
		}
		int numMainSymbols;
		public int NumMainSymbols {
			get {
				return numMainSymbols;
			}
			set {
				numMainSymbols = value;
			}
		}

		PointSymbol cornerSymbol;
		public PointSymbol CornerSymbol {
			get {
				return cornerSymbol;
			}
			set {
				cornerSymbol = value;
			}
		}

		PointSymbol startSymbol;
		public PointSymbol StartSymbol {
			get {
				return startSymbol;
			}
			set {
				startSymbol = value;
			}
		}

		PointSymbol endSymbol;
		public PointSymbol EndSymbol {
			get {
				return endSymbol;
			}
			set {
				endSymbol = value;
			}
		}

		/// <summary>
		/// Pointed ends apply only to a solid main stroke with at least one of the two distances
		/// above zero; a dashed main stroke ignores them.
		/// </summary>
		bool hasPointedEnds;
		public bool HasPointedEnds {
			get {
				return hasPointedEnds;
			}
			set {
				hasPointedEnds = value;
			}
		}
		double pointedStartDistance;
		public double PointedStartDistance {
			get {
				return pointedStartDistance;
			}
			set {
				pointedStartDistance = value;
			}
		}
		double pointedEndDistance;
		public double PointedEndDistance {
			get {
				return pointedEndDistance;
			}
			set {
				pointedEndDistance = value;
			}
		}

		/// <summary>
		/// Does nothing for a hidden symbol. The double line comes last, so where it overlaps
		/// earlier parts in the same colour, it covers them.
		/// </summary>
		public void DrawSymbol(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (IsHidden) {
				return;
			}
			DrawMainLine(data, drawingContext, mapColor);
			DrawMainSymbol(data, drawingContext, mapColor);

			DrawCornerSymbol(data, drawingContext, mapColor);
			DrawStartSymbol(data, drawingContext, mapColor);
			DrawEndSymbol(data, drawingContext, mapColor);

			DrawDoubleLine(data, drawingContext, mapColor);
		}

		/// <summary>
		/// Picks one of three renderings. Dashing applies when main dashes have a main or secondary
		/// gap, or end dashes have an end or main gap. Otherwise a pointed outline is filled if
		/// pointed ends are set, and otherwise the whole path is stroked solid.
		/// </summary>
		private void DrawMainLine(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.MainStroke == null) {
				return;
			}
			if (this.MainStroke.MatchesColor(mapColor) == false || this.MainStroke.Thickness <= 0.0) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}
			if ((this.MainDashInfo.DashMainLength > 0.0 && (this.MainDashInfo.DashMainGap > 0.0 || this.MainDashInfo.DashSecondaryGap > 0.0))
				|| (this.MainDashInfo.DashEndLength > 0.0 && (this.MainDashInfo.DashEndGap > 0.0 || this.MainDashInfo.DashMainGap > 0.0))) {
				// Each corner-free part is dashed on its own, so the pattern restarts at every
				// corner with its own end dashes and its own stretch factor.
				List<MapPathFigure> parts = data.SplitByCorner();
				int minNumGaps = this.MainDashInfo.MinNumGaps;
				// Gaps are shared out using a step of one main dash plus one main gap.
				List<int> minNumGapsList = GetMinNumGapsList(parts, minNumGaps, (this.MainDashInfo.DashMainLength + this.MainDashInfo.DashMainGap));
				for  (int i=0; i<parts.Count; i++) {
					DrawStrokeDashSection(parts[i], minNumGapsList[i], this.MainStroke, drawingContext, mapColor);
				}
				return;
			}

			if (this.HasPointedEnds) {
				if (this.PointedStartDistance > 0 || this.PointedEndDistance > 0) {
					// The tapered outline is filled with a plain brush in mapColor instead of
					// being stroked, so the MainStroke pen is not used. A null outline draws
					// nothing.
					PathFigure pointedPath = data.GetPointedPath(this.MainStroke.Thickness, this.PointedStartDistance, this.PointedEndDistance);
					if (pointedPath == null) {
						return;
					}
					PathGeometry geometry = new PathGeometry(new List<PathFigure>() { pointedPath });
					drawingContext.DrawGeometry(new SolidColorBrush(mapColor.Color), null, geometry);
					return;
				}
			}
			this.MainStroke.DrawGeometry(data.GetGeometry(), drawingContext, mapColor);
		}

		/// <summary>
		/// Returns the index of the first strictly greatest value. If no value is above zero, or
		/// the list is empty, it returns 0.
		/// </summary>
		private int GetLargestIndex(List<double> lengths)
		{
			double largestLength = 0;
			int largestIndex = 0;
			for (int i=0; i<lengths.Count; i++) {
				if (lengths[i] > largestLength) {
					largestLength = lengths[i];
					largestIndex = i;
				}
			}
			return largestIndex;
		}

		/// <summary>
		/// Gives each part its share of minNumGaps by handing the next gap to the part that is
		/// currently longest, then shortening that part by one dash-plus-gap step. Every part
		/// within 0.5 of the longest gets a gap in the same round, so ties can push the total past
		/// minNumGaps. Example: lengths 30 and 10, step 12, three gaps. Part 0 gets a gap (30 to
		/// 18), then another (18 to 6), then part 1 gets one, giving [2, 1].
		/// </summary>
		private List<int> GetMinNumGapsList(List<MapPathFigure> mapPathFigures, int minNumGaps, double totalGapDashLength)
		{
			double DETECT_ALL_MAX_TOLERANCE = 0.5;
			List<int> result = new List<int>();
			for (int i=0; i<mapPathFigures.Count; i++){
				result.Add(0);
			}
			// A value of zero or less sets no requirement: every part gets 0, and
			// GetCorrectedDashInfo keeps its own fitted count.
			if (minNumGaps <= 0) {
				return result;
			}
			int remainingGaps = minNumGaps;
			List<double> lengths = new List<double>();
			for (int i=0; i<mapPathFigures.Count; i++){
				lengths.Add(mapPathFigures[i].GetLength());
			}
			while (remainingGaps > 0) {
				int largestIndex = GetLargestIndex(lengths);
				double largestLength = lengths[largestIndex];
				for (int i=0; i<lengths.Count; i++){
					if (Math.Abs(largestLength - lengths[i]) < DETECT_ALL_MAX_TOLERANCE) {
						lengths[i] -= totalGapDashLength;
						result[i]++;
						remainingGaps--;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Works on a clone, so MainDashInfo is never changed. It picks a main dash count that fits
		/// the length, no lower than minNumGaps minus 1. It then scales the main and end dashes by
		/// one factor so that dashes and gaps fill totalLength exactly, while gaps keep their size.
		/// numGaps is the dash count plus 1. Example: length 100, main 10, gap 2, end 5 gives a
		/// count of round(88/12 + 0.1) = 7 and a factor of (100 − 16)/80 = 1.05, so main becomes
		/// 10.5, end becomes 5.25, and there are 8 gaps.
		/// </summary>
		private DashInfo GetCorrectedDashInfo(double totalLength, DashInfo dashInfo, int minNumGaps, out int numGaps)
		{
			DashInfo dashInfoCopy = dashInfo.Clone();
			numGaps = 0;
			// In both null cases numGaps stays 0, and the callers draw nothing for the part.
			if (totalLength <= 0) {
				return null;
			}
			if (dashInfoCopy.DashMainLength <= 0.0 && dashInfoCopy.DashEndLength <= 0.0) {
				return null;
			}

			double dashEndLength = dashInfoCopy.DashEndLength;
			double dashMainLength = dashInfoCopy.DashMainLength;
			// With no main dash length, one main dash takes what the two end dashes and their gaps
			// leave, clamped at 0. Example: length 100, end 20, gap 5 gives 50.
			if (dashMainLength <= 0.0) {
				dashMainLength = Math.Max(totalLength - (dashEndLength + dashInfoCopy.DashMainGap) * 2, 0);
			}
			int dashCount;
			int minDashCount = Math.Max(minNumGaps, 0) - 1;
			if (dashMainLength > 0) {
				// The added 0.1 moves values just under .5 up to the next integer, e.g. 6.45
				// becomes 7.
				dashCount = (int)Math.Round((totalLength - dashEndLength * 2 - dashInfoCopy.DashMainGap) / (dashMainLength + dashInfoCopy.DashMainGap) + 0.1);
				if (dashCount < minDashCount) {
					dashCount = minDashCount;
				}
			} else {
				dashCount = minDashCount;
			}
			// For a negative count, or zero dashes with no end dash, each end dash takes half the
			// length. The main length is left unscaled.
			if (dashCount < 0 || (dashCount == 0 && dashEndLength <= 0.0)) {
				dashEndLength = totalLength / 2.0;
			} else {
				// The factor is the length left after dashCount + 1 main gaps, divided by the
				// unscaled dash total. A negative factor means the gaps alone exceed the length,
				// so null is returned.
				double magnification = (totalLength - dashInfoCopy.DashMainGap * (dashCount + 1)) / (dashEndLength * 2 + dashMainLength * dashCount);
				if (magnification < 0)
					return null;
				dashMainLength *= magnification;
				dashEndLength *= magnification;
			}
			dashInfoCopy.DashMainLength = dashMainLength;
			dashInfoCopy.DashEndLength = dashEndLength;
			numGaps = dashCount + 1;
			return dashInfoCopy;
		}

		/// <summary>
		/// Cuts an end dash off each end of one corner-free part and dashes the middle. After
		/// correction the middle holds exactly dashCount dashes and dashCount + 1 gaps; in the
		/// example above, 7 × 10.5 + 8 × 2 = 89.5 = 100 − 2 × 5.25.
		/// </summary>
		private void DrawStrokeDashSection(MapPathFigure data, int minNumGaps, MapStroke mapStroke, DrawingContext drawingContext, MapColor mapColor)
		{
			double totalLength = data.GetLength();
			int numGaps;
			DashInfo actualDashInfo = GetCorrectedDashInfo(totalLength, this.MainDashInfo, minNumGaps, out numGaps);
			if (actualDashInfo == null) {
				return;
			}
			double dashEndLength = actualDashInfo.DashEndLength;
			double dashMainLength = actualDashInfo.DashMainLength;

			MapPathFigure startDashPath = null;
			MapPathFigure mainDashPath = null;
			MapPathFigure endDashPath = null;

			// A zero end length leaves the whole part as the dashed middle, with no end dashes.
			if (dashEndLength == 0) {
				mainDashPath = data;
			} else {
				var splitPaths = data.SplitAtLength(dashEndLength);
				startDashPath = splitPaths[0];
				// If the end dashes use up the whole length, only the two halves are kept and
				// nothing lies between them.
				if (totalLength - dashEndLength * 2 > 0) {
					splitPaths = splitPaths[1].SplitAtLength(totalLength - dashEndLength * 2);
					mainDashPath = splitPaths[0];
					endDashPath = splitPaths[1];
				} else {
					endDashPath = splitPaths[1];
				}
			}

			// With a positive DashEndGap, each end dash is cut in its middle by that gap. Example:
			// end 5.25 and gap 1.25 give two pieces of 2. If the pieces would not be positive,
			// both end dashes are skipped.
			if (startDashPath != null && endDashPath != null) {
				if (actualDashInfo.DashEndGap > 0.0) {
					double dashPart = (dashEndLength - actualDashInfo.DashEndGap) / 2.0;
					if (dashPart > 0.0) {
						DoubleCollection dashEndDashes = new DoubleCollection(new double[2] { dashPart, actualDashInfo.DashEndGap });
						this.MainStroke.DrawGeometryWithDashes(startDashPath.GetGeometry(), dashEndDashes, 0.0, drawingContext, mapColor);
						this.MainStroke.DrawGeometryWithDashes(endDashPath.GetGeometry(), dashEndDashes, 0.0, drawingContext, mapColor);
					}

				} else {
					this.MainStroke.DrawGeometry(startDashPath.GetGeometry(), drawingContext, mapColor);
					this.MainStroke.DrawGeometry(endDashPath.GetGeometry(), drawingContext, mapColor);
				}
			}

			if (mainDashPath != null) {
				// With no main dash length the middle is stroked solid.
				if (dashMainLength <= 0.0) {
					this.MainStroke.DrawGeometry(mainDashPath.GetGeometry(), drawingContext, mapColor);
				} else {
					// A secondary gap splits each main dash into two equal pieces, using the
					// pattern piece, secondary gap, piece, main gap. Example: main 10.5 and
					// secondary 1.5 give pieces of 4.5. If the secondary gap is at least as long
					// as the dash, the middle is not drawn.
					if (actualDashInfo.DashSecondaryGap > 0.0) {
						double dashPart = (dashMainLength - actualDashInfo.DashSecondaryGap) / 2.0;
						if (dashPart > 0.0) {
							DoubleCollection dashMainDashesComplex = new DoubleCollection(new double[4] { dashPart, actualDashInfo.DashSecondaryGap, dashPart, actualDashInfo.DashMainGap });
							this.MainStroke.DrawGeometryWithDashes(mainDashPath.GetGeometry(), dashMainDashesComplex, dashMainLength, drawingContext, mapColor);
						}
					} else {
						DoubleCollection dashMainDashesSimple = new DoubleCollection(new double[2] { dashMainLength, actualDashInfo.DashMainGap });
						this.MainStroke.DrawGeometryWithDashes(mainDashPath.GetGeometry(), dashMainDashesSimple, dashMainLength, drawingContext, mapColor);
					}
				}
			}
		}

		/// <summary>
		/// Uses the same corner split, gap sharing and correction as the dashed stroke, so symbols
		/// follow the dash layout. It requires a positive DashMainLength even when the stroke
		/// itself is solid.
		/// </summary>
		private void DrawMainSymbol(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.MainSymbol == null) {
				return;
			}
			if (this.MainSymbol.ContainsColor(mapColor) == false || this.MainDashInfo.DashMainLength <= 0.0) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}
			List<MapPathFigure> parts = data.SplitByCorner();
			int minNumGaps = this.MainDashInfo.MinNumGaps;
			List<int> minNumGapsList = GetMinNumGapsList(parts, minNumGaps, (this.MainDashInfo.DashMainLength + this.MainDashInfo.DashMainGap));

			for (int i=0; i<parts.Count; i++) {
				DrawMainSymbolSection(MainSymbol, parts[i], minNumGapsList[i], drawingContext, mapColor);
			}
		}

		/// <summary>
		/// Starts one end dash and one main gap into the part and places a group of NumMainSymbols
		/// at each step. After each group, the separations already walked are taken back off, so
		/// each group start moves by exactly one dash plus one gap. Example: end 5.25, gap 2, main
		/// 10.5, two symbols 1 apart give positions 7.25 and 8.25, then 19.75 and 20.75. Placement
		/// stops once a whole group would run past the end of the part.
		/// </summary>
		private void DrawMainSymbolSection(PointSymbol symbol, MapPathFigure data, int minNumGaps, DrawingContext drawingContext, MapColor mapColor)
		{
			double totalLength = data.GetLength();
			int numGaps;
			DashInfo actualDashInfo = GetCorrectedDashInfo(totalLength, this.MainDashInfo, minNumGaps, out numGaps);
			if (actualDashInfo == null) {
				return;
			}
			double dashEndLength = actualDashInfo.DashEndLength;
			double dashMainLength = actualDashInfo.DashMainLength;

			double startPos = dashEndLength + actualDashInfo.DashMainGap;
			for (int i=0; i<numGaps; i++) {
				if (startPos + (this.NumMainSymbols - 1) * MainSymbolSeparation > totalLength)
					return;
				for (int n=0; n<this.NumMainSymbols; n++) {
					double angle = 0.0;
					var point = data.GetPointAtLength(startPos);
					// A null point ends only the current group; the outer loop still goes on.
					if (point == null) {
						break;
					}
					// Path angles are in radians, and RotateTransform takes degrees.
					angle = data.GetAngleAtLength(startPos) / Math.PI * 180.0;
					Transform rotateTransform = new RotateTransform(angle);
					Transform transform = new TranslateTransform(point.Value.X, point.Value.Y);
					// The translation is pushed first, so the symbol is rotated about its own
					// origin and then moved onto the path point. Both pushes are popped so the
					// context's stack stays balanced.
					drawingContext.PushTransform(transform);
					drawingContext.PushTransform(rotateTransform);
					symbol.DrawSymbol(drawingContext, mapColor);
					drawingContext.Pop();
					drawingContext.Pop();
					startPos += MainSymbolSeparation;
				}
				startPos += dashMainLength + actualDashInfo.DashMainGap - this.NumMainSymbols * this.MainSymbolSeparation;
			}
		}

		/// <summary>
		/// Draws one symbol at each joint between corner-separated parts, turned to the average of
		/// the incoming and outgoing directions. n parts give n − 1 symbols.
		/// </summary>
		private void DrawCornerSymbol(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.CornerSymbol == null) {
				return;
			}
			if (this.CornerSymbol.ContainsColor(mapColor) == false) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}

			List<MapPathFigure> parts = data.SplitByCorner();

			for (int i = 0; i < parts.Count - 1; i++) {
				double angleAtEnd = parts[i].GetAngleAtEnd();
				double angleAtStart = parts[i + 1].GetAngleAtStart();
				double angle = (angleAtEnd + angleAtStart) / 2.0;
				// If the two angles differ by more than π, the plain average points the opposite
				// way and needs half a turn. Example: 170° and −170° average to 0°, but the
				// bisector is 180°.
				if (Math.Abs(angleAtEnd - angleAtStart) > Math.PI)
					angle += Math.PI;
				angle = angle / Math.PI * 180.0;
				Point point = parts[i + 1].StartPoint;
				Transform rotateTransform = new RotateTransform(angle);
				Transform transform = new TranslateTransform(point.X, point.Y);
				drawingContext.PushTransform(transform);
				drawingContext.PushTransform(rotateTransform);
				this.CornerSymbol.DrawSymbol(drawingContext, mapColor);
				drawingContext.Pop();
				drawingContext.Pop();
			}
		}

		private void DrawStartSymbol(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.StartSymbol == null) {
				return;
			}
			if (this.StartSymbol.ContainsColor(mapColor) == false) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}

			// Turned to the path's direction at its first point, using the same
			// translate-then-rotate order as the main symbols.
			double angle = data.GetAngleAtStart();
			angle = angle / Math.PI * 180.0;
			Point point = data.StartPoint;
			Transform rotateTransform = new RotateTransform(angle);
			Transform transform = new TranslateTransform(point.X, point.Y);
			drawingContext.PushTransform(transform);
			drawingContext.PushTransform(rotateTransform);
			this.StartSymbol.DrawSymbol(drawingContext, mapColor);
			drawingContext.Pop();
			drawingContext.Pop();
		}

		private void DrawEndSymbol(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.EndSymbol == null) {
				return;
			}
			if (this.EndSymbol.ContainsColor(mapColor) == false) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}

			// Turned to the path's direction at its last point.
			double angle = data.GetAngleAtEnd();
			angle = angle / Math.PI * 180.0;
			Point point = data.GetEndPoint();
			Transform rotateTransform = new RotateTransform(angle);
			Transform transform = new TranslateTransform(point.X, point.Y);
			drawingContext.PushTransform(transform);
			drawingContext.PushTransform(rotateTransform);
			this.EndSymbol.DrawSymbol(drawingContext, mapColor);
			drawingContext.Pop();
			drawingContext.Pop();
		}

		private void DrawDoubleLine(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			// The fill is drawn first so that both borders paint over its edges.
			DrawDoubleFill(data, drawingContext, mapColor);
			DrawDoubleLeftLine(data, drawingContext, mapColor);
			DrawDoubleRightLine(data, drawingContext, mapColor);
		}

		private void DrawDoubleFill(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.DoubleFillColor == null) {
				return;
			}
			if (this.DoubleFillColor.Matches(mapColor) == false || this.DoubleMiddleWidth <= 0.0) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}

			// The band is a plain pen of DoubleMiddleWidth along the centre line, built from
			// mapColor directly rather than through a MapStroke.
			Pen doubleFillPen = new Pen(new SolidColorBrush(mapColor.Color), this.DoubleMiddleWidth);

			drawingContext.DrawGeometry(null, doubleFillPen, data.GetGeometry());
		}

		private void DrawDoubleLeftLine(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.DoubleLeftStroke == null) {
				return;
			}
			if (this.DoubleLeftStroke.MatchesColor(mapColor) == false || this.DoubleLeftStroke.Thickness <= 0.0) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}

			// The left border uses a positive offset and the right border the same amount negated.
			// Example: middle width 4 and border thickness 1 give a shift of 2.5.
			PathFigure shiftedData = data.GetShiftedPathFigure(this.DoubleMiddleWidth / 2 + this.DoubleLeftStroke.Thickness/2);

			Geometry geometry = new PathGeometry(new List<PathFigure>() { shiftedData });
			
			if (this.DoubleDashGap > 0.0 && this.DoubleDashLength > 0 && this.DoubleIsDashedLeft) {
				DoubleCollection dashes = new DoubleCollection(new double[2] { this.DoubleDashLength, this.DoubleDashGap });
				this.DoubleLeftStroke.DrawGeometryWithDashes(geometry, dashes, 0.0, drawingContext, mapColor);
			} else {
				this.DoubleLeftStroke.DrawGeometry(geometry, drawingContext, mapColor);
			}
		}

		private void DrawDoubleRightLine(MapPathFigure data, DrawingContext drawingContext, MapColor mapColor)
		{
			if (this.DoubleRightStroke == null) {
				return;
			}
			if (this.DoubleRightStroke.MatchesColor(mapColor) == false || this.DoubleRightStroke.Thickness <= 0.0) {
				return;
			}
			if (data.HasLength() == false) {
				return;
			}

			PathFigure shiftedData = data.GetShiftedPathFigure(-(this.DoubleMiddleWidth / 2 + this.DoubleRightStroke.Thickness / 2));

			Geometry geometry = new PathGeometry(new List<PathFigure>() { shiftedData });

			if (this.DoubleDashGap > 0.0 && this.DoubleDashLength > 0 && this.DoubleIsDashedRight) {
				DoubleCollection dashes = new DoubleCollection(new double[2] { this.DoubleDashLength, this.DoubleDashGap });
				this.DoubleRightStroke.DrawGeometryWithDashes(geometry, dashes, 0.0, drawingContext, mapColor);
			} else {
				this.DoubleRightStroke.DrawGeometry(geometry, drawingContext, mapColor);
			}
		}

		/// <summary>
		/// Unions the render bounds of every element present, whatever its colour, starting from
		/// Rect.Empty. A hidden symbol or a path without length gives Rect.Empty. Only pen widths
		/// and symbol sizes affect the result, so the black brush does not matter.
		/// </summary>
		public Rect GetBoundingRect(MapPathFigure data)
		{
			Rect result = Rect.Empty;
			if (this.IsHidden) {
				return result;
			}
			if (data.HasLength() == false) {
				return result;
			}

			if (this.MainStroke != null && this.MainStroke.Thickness > 0) {
				PathGeometry geometry = data.GetGeometry();
				Pen pen = new Pen(Brushes.Black, this.MainStroke.Thickness);
				result.Union(geometry.GetRenderBounds(pen));
			}

			if (this.DoubleFillColor != null && this.DoubleMiddleWidth > 0) {
				PathGeometry geometry = data.GetGeometry();
				Pen pen = new Pen(Brushes.Black, this.DoubleMiddleWidth);
				result.Union(geometry.GetRenderBounds(pen));
			}

			if (this.DoubleLeftStroke != null && this.DoubleLeftStroke.Thickness > 0) {
				PathFigure shiftedData = data.GetShiftedPathFigure(this.DoubleMiddleWidth / 2 + this.DoubleLeftStroke.Thickness / 2);
				Geometry geometry = new PathGeometry(new List<PathFigure>() { shiftedData });
				Pen pen = new Pen(Brushes.Black, this.DoubleLeftStroke.Thickness);
				result.Union(geometry.GetRenderBounds(pen));
			}
			if (this.DoubleRightStroke != null && this.DoubleRightStroke.Thickness > 0) {
				PathFigure shiftedData = data.GetShiftedPathFigure(-(this.DoubleMiddleWidth / 2 + this.DoubleRightStroke.Thickness / 2));
				Geometry geometry = new PathGeometry(new List<PathFigure>() { shiftedData });
				Pen pen = new Pen(Brushes.Black, this.DoubleRightStroke.Thickness);
				result.Union(geometry.GetRenderBounds(pen));
			}
			// Main and corner symbols are bounded by stroking the whole path with a pen as wide as
			// the diagonal of the symbol's box, wherever the symbols actually end up.
			if (this.MainSymbol != null && this.MainDashInfo.DashMainLength > 0) {
				Rect symbolBoundingBox = this.MainSymbol.GetBoundingRect(new Point(0, 0));
				Geometry geometry = data.GetGeometry();
				Pen pen = new Pen(Brushes.Black, Point.Subtract(symbolBoundingBox.TopLeft, symbolBoundingBox.BottomRight).Length);
				result.Union(geometry.GetRenderBounds(pen));
			}
			if (this.CornerSymbol != null) {
				Rect symbolBoundingBox = this.CornerSymbol.GetBoundingRect(new Point(0, 0));
				Geometry geometry = data.GetGeometry();
				Pen pen = new Pen(Brushes.Black, Point.Subtract(symbolBoundingBox.TopLeft, symbolBoundingBox.BottomRight).Length);
				result.Union(geometry.GetRenderBounds(pen));
			}
			if (this.StartSymbol != null) {
				Rect symbolBoundingBox = this.StartSymbol.GetBoundingRect(new Point(0, 0));
				// The start symbol's box is rotated by the same angle used when drawing, then
				// moved onto the path's first point.
				Transform rotateTransform = new RotateTransform(data.GetAngleAtStart() / Math.PI * 180.0);
				symbolBoundingBox = rotateTransform.TransformBounds(symbolBoundingBox);
				Point point = data.StartPoint;
				symbolBoundingBox.Offset(new Vector(point.X, data.StartPoint.Y));
				result.Union(symbolBoundingBox);
			}
			if (this.EndSymbol != null) {
				Rect symbolBoundingBox = this.EndSymbol.GetBoundingRect(new Point(0, 0));
				// The end symbol's box gets the same treatment, at the last point and with the end
				// angle.
				Transform rotateTransform = new RotateTransform(data.GetAngleAtEnd() / Math.PI * 180.0);
				symbolBoundingBox = rotateTransform.TransformBounds(symbolBoundingBox);
				Point point = data.GetEndPoint();
				symbolBoundingBox.Offset(new Vector(point.X, data.GetEndPoint().Y));
				result.Union(symbolBoundingBox);
			}
			return result;
		}
	}
}
