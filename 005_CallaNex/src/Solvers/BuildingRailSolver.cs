/*
 * Turns a parcel boundary into BuildingRail lines or polylines by four strategies: parallel rows
 * cut into alternating rail and gap pieces, one regression line fitted to points sampled inside an
 * inward-offset boundary, inward offsets of the perimeter with a per-edge depth chosen by a
 * daylight check, and perimeter pieces split at corners with their ends trimmed back there.
 * Overloads that take settings objects only unpack values and delegate to the numeric overloads.
 * The linear-segment settings overload chains two strategies, running the perimeter offset first
 * and then splitting each resulting ring. All methods are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using NextDesignerElements.Interfaces;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Wrappers;
using NextDesignerMathematics.Data;

namespace CallaNex.Solvers
{
    public static class BuildingRailSolver
    {
		#region Input_RailSettings_BuildingSettings

        public static List<BuildingRail> SolveByRows(Parcel inputParcel, RailSettings railSettings, BuildingSettings buildingSettings)
        {
			// Settings values are only cast to double here; the numeric overload does all the
			// geometry.
			var rotationAngle = (double)railSettings.RailRowOrientationAngle;
			var buildingRailLength = (double)railSettings.RailRowLength;
			var buildingGapsLength = (double)buildingSettings.BuildingGapWidth;
			var distanceBetweenRows = (double)railSettings.RailRowSpacing;

			return SolveByRows(inputParcel, rotationAngle, buildingRailLength, buildingGapsLength, distanceBetweenRows);
        }

        #endregion

        #region Railing_by_rows

        /// <summary>
        ///     Generates list of BuildingRail by splitting Buildings by rows
        /// </summary>
        /// <returns>
		/// List of BuildingRail
		/// </returns>
        public static List<BuildingRail> SolveByRows(Parcel inputParcel, double rotationAngle, double buildingRailLength, double buildingGapsLength, double distanceBetweenRows)
        {
			#region RotateToAxis, CreateDumpGridMap2D, CreateHorizontalLines, GetPatternsFromLines

			// The alignment plane's X axis is world X turned by rotationAngle about world Z, in
			// the same unit as the Math.PI / 2 used for its second axis, so rows run along the
			// rotated X direction.
			var rotationVector = Vector.CreateXUnit();
			var rotationAxis = Vector.CreateZUnit();
			var rotatedVector = rotationVector.GetRotated(rotationAxis, rotationAngle);
			var alignPlane = new Plane(new Point(0, 0, 0), rotatedVector, rotatedVector.GetRotated(Vector.CreateZUnit(), Math.PI / 2));

			// Boxing the boundary in the aligned plane gives extents measured along and across the
			// rows, which the grid below is built from.
			var parcelBoundingBox = new Box(alignPlane, inputParcel.Boundary);

			GridMap2D localGrid;
			try
			{
				// Columns are a third of the box's along-row length and rows are
				// distanceBetweenRows apart; the grid is built in local XY and its lines are
				// mapped onto alignPlane afterwards.
				localGrid = parcelBoundingBox.Bounds.ToXY().ToDumbGridMap2D(parcelBoundingBox.Bounds.IntervalX.GetLength() / 3.0, distanceBetweenRows);
			}
			catch(ArgumentException excps) when(excps.Message== "Grid2D should have at least 2 rows" ||excps.Message== "Grid2D should have at least 2 columns")
			{
				// A parcel too small to give two rows or two columns yields an empty result; any
				// other ArgumentException still propagates.
				return new List<BuildingRail>();
			}

			var horizontalLines = localGrid.ToHorizontalLines().Select(line =>
			{
				return new Line(line.StartPoint.GetTransformedTo(alignPlane), line.EndPoint.GetTransformedTo(alignPlane));
			}).ToList();

			var patternsFromLinesList = new List<Line>();
			// The first and last horizontal lines are skipped, so a grid with only two rows yields
			// no rails.
			for(int i = 1; i < horizontalLines.Count - 1; i++)
			{
				// Each line is cut from its middle into alternating rail-length and gap-length
				// pieces, which are then filtered by index.
				var patternsFromLine = horizontalLines[i].GetPatternFromMiddle(new List<double> { buildingRailLength, buildingGapsLength });

				if(patternsFromLine.Count > 0)
				{
					// Add first
					patternsFromLinesList.Add(patternsFromLine[0]);
				}
				if(patternsFromLine.Count > 1)
				{
					var saveSegment = false; // We don't need every segment - skip one
					// Piece 0 is always kept; after that the toggle keeps the pair at j and j + 1
					// on every other step, so for nine pieces indices 0, 3, 4, 7 and 8 are kept
					// and 1, 2, 5 and 6 are dropped.
					for(int j = 1; j < patternsFromLine.Count; j += 2)
					{
						if(saveSegment)
						{
							patternsFromLinesList.Add(patternsFromLine[j]);       // Add our saved segment
							patternsFromLinesList.Add(patternsFromLine[j + 1]);   // Add segment
						}
						saveSegment = !saveSegment;
					}
				}
			}
			#endregion

			#region RemoveLinesOutsideOfBoundary

			// ExplodedLines
			var fragmentedLines = new List<Line>();
			// A piece survives only if every one of its points is classified as Inside the parcel
			// boundary; pieces touching or crossing it are discarded, not clipped.
			foreach(var pattern in patternsFromLinesList)
			{
				if(pattern.ToPoints().TrueForAll(x => x.WhereIsOn(inputParcel.Boundary) == WherePointOnPolyline.Inside))
				{
					fragmentedLines.Add(pattern);
				}
			}
			#endregion

			return fragmentedLines.Select(x => new BuildingRail(x, inputParcel)).ToList();
        }
		#endregion

		#region Railing_by_fit

		/// <summary>
		/// Reads sample spacing and offset from the settings and delegates to the numeric overload.
		/// </summary>
		public static List<BuildingRail> SolveByFit(Parcel inputParcel, RailSettings settings)
		{
			var sampleStepLength = settings.RailFitSampleSpacing.Value;
			var offset = settings.RailFitOffset.Value;

			return SolveByFit(inputParcel, sampleStepLength, offset);
		}

		public static List<BuildingRail> SolveByFit(Parcel inputParcel, RailSettings settings, Vector guide)
		{
			var sampleStepLength = settings.RailFitSampleSpacing.Value;
			var offset = settings.RailFitOffset.Value;

			return SolveByFit(inputParcel, sampleStepLength, offset, guide);
		}

		/// <summary>
		///     Create Railing lines along the boundary stripped with provided offset
		/// </summary>
		public static List<BuildingRail> SolveByFit(Parcel inputParcel, double sampleStepLength, double offset)
		{
			#region Linear_Regression

			// The boundary is offset (the second item of the returned pair is used) and wrapped in
			// a temporary parcel with a fresh Guid, and only points inside it, spaced
			// sampleStepLength apart, feed the regression.
			var parcelInsideSamples = new Parcel(inputParcel.Boundary.CreateOffsetsForClosed(offset, inputParcel.Boundary.GetXYPlane()).Item2, Guid.NewGuid(), inputParcel.ParentGuid).ToSamplePointsInside(sampleStepLength);
			// This single regression line is the only rail returned; its parent is the input
			// parcel's Guid, not the temporary parcel's.
			var fitLine = Point.FitLineByLinearRegression2D(parcelInsideSamples);

			#endregion

			#region Result

			var resultList = new List<BuildingRail>
			{
				new BuildingRail(fitLine, Guid.NewGuid(), inputParcel.Guid)
			};

			return resultList;

			#endregion
		}

		/// <summary>
		///     Create Railing lines along the boundary stripped with provided offset
		/// </summary>
		public static List<BuildingRail> SolveByFit(Parcel inputParcel, double sampleStepLength, double offset, Vector guide)
		{
			// guide becomes the X axis of a plane at the origin; boundary points are expressed in
			// that plane before fitting and the rail points are mapped back afterwards, so the
			// regression runs in a frame where the guide lies along local X.
			var guidePlane = new Plane(new Point(0, 0, 0), guide, guide.GetRotated(Vector.CreateZUnit(), Math.PI / 2));

			return SolveByFit(new Parcel(new Polyline(inputParcel.Boundary.Points.Select(pt => pt.GetTransformedFrom(guidePlane)).ToList()), inputParcel.Guid, inputParcel.ParentGuid),
							  sampleStepLength, offset)
					.Select(rail => new BuildingRail(new Polyline(rail.Shape.Points.Select(pt => pt.GetTransformedTo(guidePlane)).ToList()), rail.Guid, rail.ParentGuid)).ToList();
		}

		#endregion

		#region Railing_by_offset_perimeter

		/// <summary>
		///     Generates list of BuildingRail by offsetting the Parcel perimeter inwards
		/// </summary>
		/// <returns>
		/// List of BuildingRail
		/// </returns>
		public static List<BuildingRail> SolveByOffsetPerimeter(Parcel inputParcel, BuildingSettings buildingSettings, ProjectSettings projectSettings)
		{
			#region Analysis

			var location = new LocationOnEarth((double)projectSettings.Latitude, (double)projectSettings.Longitude);
			var northAngle = new TrueNorth((double)projectSettings.NorthAngle);
			var analysisInterval = new NextDesignerElements.TimeSpan(0, 0, 15, 0);

			// This analysis decides, per boundary segment, which of the two building depths
			// applies.
			var daylightAnalysis = AnalysisFactory.GetPL23(projectSettings);

			#endregion

			#region Prepare_for_offset

			var geomParcel = inputParcel.Boundary.Clone();
			// Segments are read from the simplified clone, so offsetArray is built from the same
			// segments the offset call receives.
			geomParcel = geomParcel.GetSimplified(0.001);

			var offsetArray = geomParcel.GetSegments().Select(segment =>
			{
				DirectionRange2D directionRangeConstraint;

				var check = daylightAnalysis.DoesContain(segment, out directionRangeConstraint);

				// Segments the analysis contains get minus half BuildingDepthNS, all others minus
				// half BuildingDepthEW; e.g. NS 12 and EW 10 give -6 and -5.
				return check ? (-1 * (double)buildingSettings.BuildingDepthNS / 2) : (-1 * (double)buildingSettings.BuildingDepthEW / 2);
			}).ToArray();

			#endregion

			#region Polyline_perimiter

			var geometryPerimeterList = new List<Polyline>();

			try
			{
				// If the per-segment offset throws, a uniform Clipper offset by minus half the
				// larger depth is tried (-6 in the example above); if that also throws, an
				// InvalidOperationException is raised.
				geometryPerimeterList = geomParcel.VariableOffsetMultiple(offsetArray);
			}
			catch(Exception)
			{

				try
				{
					geometryPerimeterList = geomParcel.OffsetWithClipper(-1 * Math.Max((double)buildingSettings.BuildingDepthEW, (double)buildingSettings.BuildingDepthNS) / 2);
				}
				catch(Exception)
				{

					throw new InvalidOperationException("Unable to offset Parcel for perimeter Building Rail in SolveByOffsetPerimeter");
				}
			}

			#endregion

			#region Result_list

			// One rail per resulting polyline, as the offset may return several rings.
			var resultList = geometryPerimeterList.Select(polyline => new BuildingRail(polyline, Guid.NewGuid(), inputParcel.Guid)).ToList();

			#endregion

			return resultList;
		}
		#endregion

		#region Railing_Linear_Segments

		public static List<BuildingRail> SolveByLinearSegments(Parcel inputParcel, RailSettings railSettings, BuildingSettings buildingSettings, ProjectSettings projectSettings)
        {
			// With bayDepth zero the boundary is not offset again and every corner trim depends on
			// the gap width alone.
			var bayDepth = 0.0;
			var minGapWidth = (double)buildingSettings.BuildingGapWidth;
			var linearAxisAngleTreshold = (double)railSettings.RailLinearSplitCornerAngle;

			// Each perimeter ring is rewrapped as a parcel carrying the input parcel's Guid and
			// ParentGuid, split, and all pieces are flattened into one list.
			return SolveByOffsetPerimeter(inputParcel, buildingSettings, projectSettings)
			.Select(r => new Parcel(r.Shape, inputParcel.Guid, inputParcel.ParentGuid))
			.SelectMany(p => SolveByLinearSegments(p, bayDepth, minGapWidth, linearAxisAngleTreshold)).ToList();
		}

		/// <summary>
		///     Create Railing lines along the boundary stripped with provided offset
		/// </summary>
		public static List<BuildingRail> SolveByLinearSegments(Parcel inputParcel, double bayDepth, double minGapWidth, double linearAxisAngleTreshold = (150 * Math.PI) / 180)
		{
			var resultLines = new List<Polyline>();

			// The gap width is used as a magnitude, so a negative setting acts like its positive
			// value.
			minGapWidth = Math.Abs(minGapWidth);

			var solveShape = inputParcel.Boundary.Clone();
			// A positive bayDepth offsets the boundary by half the depth before splitting; zero or
			// negative uses the boundary as is.
			if(bayDepth > 0)
			{
				solveShape = inputParcel.Boundary.CreateOffsetsForClosed(bayDepth / 2).Item2;
			}

			//split by corners with given angle treshold
			var polyLines = solveShape.SplitByAngleBetweenSegments((Math.PI - linearAxisAngleTreshold), true);
			// Pieces come from splitting at corners with π − threshold as the angle limit (30° for
			// the default 150°). For each piece the angle at its start, against the previous
			// piece's last segment, and at its end, against the next piece's first segment, is
			// stored, wrapping around the closed boundary.
			var anglePairs = new (double, double) [polyLines.Count];
			for(int i = 0; i < polyLines.Count; i++)
			{
				var prevIndex = i - 1;
				var nextIndex = i + 1;
				if(prevIndex < 0) prevIndex = polyLines.Count - 1;
				if(nextIndex == polyLines.Count) nextIndex = 0;

				var currentSegments = polyLines[i].GetSegments();
				var previousLineLastSegment = polyLines[prevIndex].GetSegments().Last();
				var nextLineFirstSegment = polyLines[nextIndex].GetSegments().First();

				var anglePrevious = Line.CalculateAngle(previousLineLastSegment, currentSegments.First());
				var angleNext = Line.CalculateAngle(currentSegments.Last(), nextLineFirstSegment);

				anglePairs[i] = (anglePrevious, angleNext);
			}

			// First pass marks separators: pieces too short to survive their own trims.
			// Odd-indexed pieces are trimmed at both ends and the last piece at its end, so trims
			// fall on alternating pieces.
			var separatornesses = new bool[polyLines.Count];
			for(int i = 0; i < polyLines.Count; i++)
			{
				var cutsPrev = false;
				var cutsNext = false;
				var currentPolyline = polyLines[i];
				if(i % 2 == 1)
				{
					cutsPrev = true;
					cutsNext = true;
				}
				else if(i == polyLines.Count - 1)
				{
					cutsNext = true;
				}
				var currentLength = currentPolyline.GetLength();
				var offsetValuePrev = cutsPrev ? calculateOffsetValue(anglePairs[i].Item1) : 0;
				var offsetValueNext = cutsNext ? calculateOffsetValue(anglePairs[i].Item2) : 0;

				// A piece whose length minus its trims is at most 0.0001 yields no rail.
				if(currentLength - offsetValuePrev - offsetValueNext <= 0.0001)
				{
					separatornesses[i] = true;
				}
			}

			// Second pass applies the same trims, except that ends bordering a separator are left
			// untrimmed.
			for(int i = 0; i < polyLines.Count; i++)
			{
				if(!separatornesses[i])
				{
					var currentPolyline = polyLines[i];
					var cutsPrev = false;
					var cutsNext = false;
					var prevIndex = i - 1;
					var nextIndex = i + 1;
					if(prevIndex == -1) prevIndex = polyLines.Count - 1;
					if(nextIndex == polyLines.Count) nextIndex = 0;

					if(i % 2 == 1)
					{
						cutsPrev = true;
						cutsNext = true;
					}
					else if(i == polyLines.Count - 1)
					{
						cutsNext = true;
					}

					if(separatornesses[prevIndex]) cutsPrev = false;
					if(separatornesses[nextIndex]) cutsNext = false;

					var currentLength = currentPolyline.GetLength();
					var offsetValuePrev = cutsPrev ? calculateOffsetValue(anglePairs[i].Item1) : 0;
					var offsetValueNext = cutsNext ? calculateOffsetValue(anglePairs[i].Item2) : 0;

					if(currentLength - offsetValuePrev - offsetValueNext >= 0.0001)
					{
						var segment = currentPolyline.GetShortened(offsetValuePrev, offsetValueNext);
						// A single piece whose closing angle is at or below π − threshold is kept
						// whole instead of shortened.
						if(polyLines.Count == 1 && anglePairs[i].Item2 <= Math.PI - linearAxisAngleTreshold)
						{
							segment = currentPolyline;
						}

						resultLines.Add(segment);
					}
				}
			}

			// Trim at a corner: up to 90° it is bayDepth/2 · sin(angle) + gap; above, with a = π −
			// angle, it is (bayDepth/2 + gap)/sin(a) + (bayDepth/2)/tan(a). With depth 12 and gap
			// 10, 60° gives about 15.2 and 120° gives about 18.5 + 3.5 = 21.9.
			double calculateOffsetValue(double angle)
			{
				double result = 0.0;

				if(angle <= Math.PI / 2)
				{
					result = bayDepth * 0.5 * Math.Sin(angle);
					result += minGapWidth;
				}

				else
				{
					// As angle nears π, sin(a) and tan(a) near zero and the trim grows without
					// bound, so such corners readily turn a piece into a separator.
					var anglePart = (Math.PI - angle);
					var angleDepthPort = 0.5 * bayDepth / Math.Sin(anglePart);
					var angleGapWidthPart = minGapWidth / Math.Sin(anglePart);
					var angleNotPartStraight = (0.5 * bayDepth) / Math.Tan(anglePart);

					result = angleDepthPort + angleGapWidthPart + angleNotPartStraight;
				}
				return result;
			}

			// Each kept polyline becomes a rail linked to the input parcel.
			var resultRails = resultLines.Select(x => new BuildingRail(x, inputParcel)).ToList();

			return resultRails;
		}

		#endregion
	}
}
