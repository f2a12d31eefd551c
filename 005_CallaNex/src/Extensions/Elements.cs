/*
 * Extension helpers for a design solution and its input model. They build daylight and obstruction
 * analysis objects from project data, clone solutions and daylight settings, and compute bounding
 * boxes that drive terrain trimming and moving models to the XY origin. They also drop elements
 * whose parent Guid has no match and save or load solutions as JSON ".ndsolution" files. GetCloned
 * builds on GetClonedEmpty, and MoveToOriginXY needs GetBoundingBox for its vector before Move or
 * HierarchyTools shifts the geometry.
 */
using NextDesignerAnalysis.Daylight;
using NextDesignerAnalysis.Obstructing;
using CallaNex.Solvers;
using NextDesignerMathematics.Data;
using NextDesignerElements;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TimeSpan = NextDesignerElements.TimeSpan;

namespace CallaNex.Extensions
{
    public static class Elements
    {
        /// <summary>
        /// Builds a new DaylightCustom from Clone() results for location, true north and every time
        /// requirement. Step is passed on directly without a Clone call.
        /// </summary>
        public static DaylightCustom GetCloned(this DaylightCustom self)
        {
           LocationOnEarth earth = self.LocationOnEarth.Clone();
           TrueNorth trueNorth = self.TrueNorth.Clone();
           List<TimeRequirement> requirements = self.TimeRequirements.Select(req => req.Clone()).ToList();
           TimeSpan step = self.Step;
           return new DaylightCustom(earth, trueNorth, step, requirements);
        }

        /// <summary>
        /// Location and true north are passed as the same object references held by ProjectData, so
        /// the analysis and the project share them. The step comes from testIntervalInMinutes,
        /// which defaults to 15.
        /// </summary>
        public static DaylightCustom GetDaylightAnalysis(this Solution self, int testIntervalInMinutes = 15)
        {
            LocationOnEarth earth = self.Input.ProjectData.LocationOnEarth;
            TrueNorth trueNorth = self.Input.ProjectData.TrueNorth;
            List<TimeRequirement> requirements = self.Input.ProjectData.DaylightTimeRequirements;
            // When the project has no requirement list, the PL requirements are generated for the
            // current calendar year and the downtown flag, so the result depends on the system
            // clock.
            if (requirements == null) requirements = AnalysisFactory.GetTimeRequirementsPL(DateTime.Now.Year, self.Input.ProjectData.IsDowntown);
            TimeSpan step = new TimeSpan(0, 0, testIntervalInMinutes, 0);
            return new DaylightCustom(earth, trueNorth, step, requirements);
        }

        public static ObstructingPL23 GetObstructionAnalysis(
            this Solution self,
            double windowWidth = 1.0, 
            double wallThickness = 0.3, 
            int rayResolution = 100, 
            double minimalAcceptedFactorOfSamplesForElementToPass = 0.75)
        {
            // Only IsDowntown comes from the solution. Window width 1.0, wall thickness 0.3, 100
            // rays and a 0.75 pass fraction are the defaults passed through unchanged.
            return new ObstructingPL23(self.Input.ProjectData.IsDowntown, windowWidth, wallThickness, rayResolution, minimalAcceptedFactorOfSamplesForElementToPass);
        }

        /// <summary>
        /// Replaces Terrain with its part inside the plan footprint of the other input elements and
        /// does nothing when there is no terrain.
        /// </summary>
        public static void TrimTerrainToNecessaryPart(this InputModel self)
        {
            if (self.Terrain == null) return;

            // false leaves the terrain out of the box; otherwise the box would always enclose the
            // whole terrain and trimming would remove nothing.
            Interval3D boundingBoxNecessaryPart = self.GetBoundingBox(false);

            // A box with a diagonal under 0.0001 is treated as having no usable extent, and the
            // terrain is kept whole.
            if (boundingBoxNecessaryPart.GetDiagonalLength() < 0.0001) return;

            // ToXY drops Z, so the terrain is clipped only in plan.
            self.Terrain = self.Terrain.GetTrimmed(boundingBoxNecessaryPart.ToXY(), false);
        }

        /// <summary>
        /// Combines the input model box (terrain included) with the box of each parcel and building
        /// mass; rails, axes and space masses add nothing.
        /// </summary>
        public static Interval3D GetBoundingBox(this Solution self)
        {
            List<Interval3D> bounds = new List<Interval3D>();
            bounds.Add(self.Input.InputModel.GetBoundingBox(true));

            if(self.PhysicalModel.Parcels != null)
                foreach(Parcel parcel in self.PhysicalModel.Parcels) bounds.Add(parcel.ToInterval3D());
            if (self.PhysicalModel.BuildingMasses != null)
                foreach (BuildingMass mass in self.PhysicalModel.BuildingMasses) bounds.Add(mass.ToInterval3D());

            return Interval3D.Connect(bounds);
        }

        /// <summary>
        /// Shifts input and physical geometry so the minimum X and Y of the combined bounding box
        /// land at zero. Z is left unchanged.
        /// </summary>
        public static void MoveToOriginXY(this Solution self)
        {
            Interval3D boundingBox = self.GetBoundingBox();
            if (boundingBox.GetDiagonalLength() < 0.0001) return;

            Interval2D boundingBoxXY = boundingBox.ToXY();
            // Example: a box with X 120..180 and Y -40..10 gives vector (-120, 40, 0), which puts
            // its corner at (0, 0).
            Vector vector = new Vector(-1.0 * boundingBoxXY.IntervalX.Start, -1.0 * boundingBoxXY.IntervalY.Start, 0.0);

            // The vector was fixed before anything moved, so moving the input first does not
            // change how far the parcels travel.
            self.Input.InputModel.Move(vector);
            // Parcels are moved with their children, so rails, axes, masses and spaces are moved
            // through the hierarchy rather than one by one. Parcels is null-checked here, as in
            // GetBoundingBox.
            if (self.PhysicalModel.Parcels != null)
            for (int j = 0; j < self.PhysicalModel.Parcels.Count; j++)
            {
                // The solution is passed in so the helper can reach each parcel's descendants.
                HierarchyTools.MoveWithChildren(self.PhysicalModel.Parcels[j], self, vector);
            }
        }

        /// <summary>
        /// Each collection that is null is skipped. Building lines contribute the box of their
        /// Shape, and terrain is counted only when includeTerrain is true.
        /// </summary>
        public static Interval3D GetBoundingBox(this InputModel self, bool includeTerrain)
        {
            List<Interval3D> bounds = new List<Interval3D>();
            if(self.BuildingZones != null)
                foreach (BuildingZone zone in self.BuildingZones) bounds.Add(zone.ToInterval3D());
            if (self.CheckZones != null)
                foreach (CheckZone zone in self.CheckZones) bounds.Add(zone.ToInterval3D());
            if (self.ExcludedZones != null)
                foreach (ExcludedZone zone in self.ExcludedZones) bounds.Add(zone.ToInterval3D());
            if (self.BuildingLines != null)
                foreach (BuildingLine line in self.BuildingLines) bounds.Add(line.Shape.ToInterval3D());
            if (self.Surroundings != null) 
                foreach(Surrounding surrounding in self.Surroundings) bounds.Add(surrounding.ToInterval3D());
            if (includeTerrain && self.Terrain != null) bounds.Add(self.Terrain.ToInterval3D());

            return Interval3D.Connect(bounds);
        }

        public static void MoveToOriginXY(this InputModel self)
        {
            // Unlike the Solution overload, only input elements define the box here, with terrain
            // included.
            Interval3D boundingBox = self.GetBoundingBox(true);
            if (boundingBox.GetDiagonalLength() < 0.0001) return;

            Interval2D boundingBoxXY = boundingBox.ToXY();
            Vector vector = new Vector(-1.0 * boundingBoxXY.IntervalX.Start, -1.0 * boundingBoxXY.IntervalY.Start, 0.0);

            self.Move(vector);
        }

        /// <summary>
        /// Translates every zone boundary, line shape, surrounding and the terrain in place,
        /// skipping collections that are null.
        /// </summary>
        public static void Move(this InputModel self, Vector translationVector)
        {
            if (self.BuildingZones != null)
                for (int j = 0; j < self.BuildingZones.Count; j++) self.BuildingZones[j].Boundary.Move(translationVector);
            if (self.CheckZones != null)
                for (int j = 0; j < self.CheckZones.Count; j++) self.CheckZones[j].Boundary.Move(translationVector);
            if (self.ExcludedZones != null)
                for (int j = 0; j < self.ExcludedZones.Count; j++) self.ExcludedZones[j].Boundary.Move(translationVector);
            if (self.BuildingLines != null)
                for (int j = 0; j < self.BuildingLines.Count; j++) self.BuildingLines[j].Shape.Move(translationVector);
            if (self.Surroundings != null)
                for (int j = 0; j < self.Surroundings.Count; j++) self.Surroundings[j].Move(translationVector);
            if (self.Terrain != null) self.Terrain.Move(translationVector);
        }


        /// <summary>
        /// Returns a new Solution that keeps only physical and analytic elements whose ParentGuid
        /// matches an element from correctedSolution.ToHierarchyElements(). The report lists how
        /// many of each kind were dropped.
        /// </summary>
        public static Solution GetWithErrorlessHierarchy(this Solution self, out string report)
        {
            Solution correctedSolution = new Solution();
            StringBuilder infoSB = new StringBuilder();

            correctedSolution.Guid = self.Guid;
            correctedSolution.ResultModels = new List<ResultModel>();

            // The result always starts with one empty AnalyticModel, and the filtered models are
            // appended after it, so it holds one more model than the source.
            correctedSolution.AnalyticModels = new List<AnalyticModel>() { new AnalyticModel(new List<AnalyticElement>()) };
            // A new list holding the same ResultModel objects.
            if (self.ResultModels != null)
                correctedSolution.ResultModels = new List<ResultModel>(self.ResultModels);
            // Input is shared by reference, so moving or editing it later also affects the source
            // solution.
            if (self.Input != null)
                correctedSolution.Input = self.Input;

            if (self.PhysicalModel != null)
            {
                correctedSolution.PhysicalModel = new PhysicalModel();
                // Each filter queries correctedSolution as built so far, so the order of these
                // assignments changes which parents can be matched.
                correctedSolution.PhysicalModel.Parcels = self.PhysicalModel.Parcels.Where(p => correctedSolution.ToHierarchyElements().Any(e => e.Guid == p.ParentGuid)).ToList();
                correctedSolution.PhysicalModel.BuildingRails = self.PhysicalModel.BuildingRails.Where(r => correctedSolution.ToHierarchyElements().Any(e => e.Guid == r.ParentGuid)).ToList();
                correctedSolution.PhysicalModel.BuildingAxes = self.PhysicalModel.BuildingAxes.Where(a => correctedSolution.ToHierarchyElements().Any(e => e.Guid == a.ParentGuid)).ToList();
                correctedSolution.PhysicalModel.BuildingMasses = self.PhysicalModel.BuildingMasses.Where(b => correctedSolution.ToHierarchyElements().Any(e => e.Guid == b.ParentGuid)).ToList();
                correctedSolution.PhysicalModel.SpaceMasses = self.PhysicalModel.SpaceMasses.Where(f => correctedSolution.ToHierarchyElements().Any(e => e.Guid == f.ParentGuid)).ToList();
            }

            // Sums, across all analytic models, the elements whose parent could not be found.
            var totalAnalyticElementsRemoved = 0;
            // Analytic Models
            if (self.AnalyticModels != null && self.AnalyticModels.Count > 0)
                for (int i = 0; i < self.AnalyticModels.Count; i++)
                {
                    List<AnalyticElement> filteredAnalyticElements = self.AnalyticModels[i].AnalyticElements.Where(a => correctedSolution.ToHierarchyElements().Any(e => e.Guid == a.ParentGuid)).ToList();
                    // Obstructions are carried over unfiltered.
                    correctedSolution.AnalyticModels.Add(new AnalyticModel(filteredAnalyticElements, self.AnalyticModels[i].Obstructions));
                    totalAnalyticElementsRemoved += self.AnalyticModels[i].AnalyticElements.Count() - filteredAnalyticElements.Count();
                }

            // Info report
            var parcelsRemoved = (self.PhysicalModel?.Parcels.Count() - correctedSolution.PhysicalModel?.Parcels.Count()) ?? 0;
            // With no PhysicalModel the nullable difference is null, and ?? turns it into 0.
            var railsRemoved = (self.PhysicalModel?.BuildingRails.Count() - correctedSolution.PhysicalModel?.BuildingRails.Count()) ?? 0;
            var axesRemoved = (self.PhysicalModel?.BuildingAxes.Count() - correctedSolution.PhysicalModel?.BuildingAxes.Count()) ?? 0;
            var massesRemoved = (self.PhysicalModel?.BuildingMasses.Count() - correctedSolution.PhysicalModel?.BuildingMasses.Count()) ?? 0;
            var spacesRemoved = (self.PhysicalModel?.SpaceMasses.Count() - correctedSolution.PhysicalModel?.SpaceMasses.Count()) ?? 0;
            // Only non-zero counts are reported, so the report is an empty string when nothing was
            // removed.
            if (parcelsRemoved > 0) infoSB.AppendLine($"Removed {parcelsRemoved} Parcels with bad hierarchy.");
            if (railsRemoved > 0) infoSB.AppendLine($"Removed {railsRemoved} BuildingRails with bad hierarchy.");
            if (axesRemoved > 0) infoSB.AppendLine($"Removed {axesRemoved} BuildingAxes with bad hierarchy.");
            if (massesRemoved > 0) infoSB.AppendLine($"Removed {massesRemoved} BuildingMasses with bad hierarchy.");
            if (spacesRemoved > 0) infoSB.AppendLine($"Removed {spacesRemoved} SpaceMasses with bad hierarchy.");
            // This is the last possible line, so it uses Append and leaves no trailing newline.
            if (totalAnalyticElementsRemoved > 0) infoSB.Append($"Removed {totalAnalyticElementsRemoved} AnalyticElements with bad hierarchy.");
            report = infoSB.ToString();
            return correctedSolution;
        }

        /// <summary>
        /// Returns null for a null source. Guid, Data and Input come from GetClonedEmpty, and
        /// ResultModels is a new list of the same objects.
        /// </summary>
        public static Solution GetCloned(this Solution self, bool createNewGuid = false)
        {
            if (self == null) return null;

            Solution solution = self.GetClonedEmpty(createNewGuid);
            solution.ResultModels = new List<ResultModel>();
            if (self.ResultModels != null) solution.ResultModels.AddRange(self.ResultModels);

            try
            {
                // A null PhysicalModel or AnalyticModels stays null in the copy instead of
                // becoming empty.
                solution.PhysicalModel = self.PhysicalModel?.Clone();
                solution.AnalyticModels = self.AnalyticModels?.Select(x => x.Clone(false)).ToList();
            }
            catch { throw; }

            return solution;
        }


        /// <summary>
        /// Copies identity, Data and a clone of Input but no models. createNewGuid decides between
        /// a fresh Guid and the source Guid.
        /// </summary>
        public static Solution GetClonedEmpty(this Solution self, bool createNewGuid = false)
        {
            if (self == null) return null;

            Solution solution = new Solution();
            solution.Guid = createNewGuid ? Guid.NewGuid() : self.Guid;
            solution.ResultModels = new List<ResultModel>();
            solution.Data = new Dictionary<string, string>();
            // Data is a new dictionary in every case: empty when the source has none, otherwise
            // holding the same key/value pairs.
            if (self.Data != null) solution.Data = new Dictionary<string, string>(self.Data);

            try
            {
                solution.Input = self.Input?.Clone();
            }
            catch { throw; }

            return solution;
        }

        /// <summary>
        /// Writes the solution's JSON to directory/fileName.ndsolution and replaces any existing
        /// file of that name.
        /// </summary>
        public static void SaveToFile(this Solution solution, string directory, string fileName)
        {
            if (string.IsNullOrWhiteSpace(directory)) throw new ArgumentException("Directory not provided.", nameof(directory));
            if (string.IsNullOrWhiteSpace(fileName)) throw new ArgumentException("File name not provided.", nameof(fileName));

            string directoryCopy = string.Copy(directory);
            // A separator is appended when missing, so "out" and "out" plus a separator both lead
            // to the same path.
            if (!directoryCopy.EndsWith(Path.DirectorySeparatorChar.ToString())) directoryCopy += Path.DirectorySeparatorChar.ToString();
            if (!Directory.Exists(directoryCopy)) throw new ArgumentException("Directory does not exist – use only existing directories", nameof(directory));

            // Example: directory "out" and fileName "a" give "out", a separator, then
            // "a.ndsolution".
            directoryCopy += fileName + ".ndsolution";

            using (StreamWriter sw = new StreamWriter(directoryCopy, false))
            {
                string json = solution.ToJson();
                sw.Write(json);
            }
        }

        /// <summary>
        /// Reads Solution from .ndsolution (JSON) at specified folder and returns name and the solution.
        /// </summary>
        /// <param name="directory">Directory to read from.</param>
        /// <exception cref="ArgumentException">If directory not provided or does not exist.</exception>
        public static List<Solution> ReadSolutionsFromFolder(string directory, out List<string> fileNames)
        {
            if (string.IsNullOrWhiteSpace(directory)) throw new ArgumentException("Directory not provided.", nameof(directory));
            if (!Directory.Exists(directory)) throw new ArgumentException("Directory does not exist – use only existing directories", nameof(directory));

            // Only the top-level folder is searched; subfolders are ignored.
            string[] filePaths = Directory.GetFiles(directory, "*.ndsolution", SearchOption.TopDirectoryOnly);

            // fileNames holds names without the extension, in the same order as the returned
            // solutions.
            fileNames = filePaths.Select(f => Path.GetFileNameWithoutExtension(f)).ToList();

            List<Solution> solutions = new List<Solution>();
            // Any file that fails to parse throws and ends the whole read, so no partial list is
            // returned.
            foreach (string path in filePaths) solutions.Add(ReadSolutionFromFile(path, out _));

            return solutions;
        }

        /// <summary>
        /// Reads Solution from .ndsolution (JSON) file and returns read JSON file.
        /// </summary>
        /// <param name="solutionFilePath">Path to the .ndsolition (JSON) file.</param>
        public static Solution ReadSolutionFromFile(string solutionFilePath, out string json)
        {
            if (string.IsNullOrWhiteSpace(solutionFilePath)) throw new ArgumentException("File path not provided.", nameof(solutionFilePath));
            if (!File.Exists(solutionFilePath)) throw new ArgumentException("File does not exist.", nameof(solutionFilePath));

            // This placeholder is always replaced by the parsed result or an exception.
            Solution solution = new Solution();
            json = string.Empty;
            try
            {
                using (StreamReader sr = new StreamReader(solutionFilePath))
                {
                    json = sr.ReadToEnd();
                    solution = Solution.FromJson(json);
                }
            }
            catch (Exception exc)
            {
                // Read and parse errors become InvalidOperationException. The original exception
                // is embedded in the message as text, together with the path.
                throw new InvalidOperationException($"Failed to parse Solution from JSON: {solutionFilePath}\nReason: {exc}");
            }

            return solution;
        }

        /// <summary>
        /// Unites the other parcel's boundary with this parcel's and keeps this parcel's Guid and
        /// ParentGuid.
        /// </summary>
        public static Parcel MergeBoundary(this Parcel parcel, Parcel other)
        {
            // Growing by 0.0002 and then shrinking by 0.00018 leaves the other boundary about
            // 0.00002 larger, so a shared edge overlaps instead of only touching. Only the first
            // polygon of each offset is used.
            Polyline otherBoundary = Geometry.OffsetWithClipper(other.Boundary, 0.0002, false)[0];
            otherBoundary = Geometry.OffsetWithClipper(otherBoundary, -0.00018, false)[0];

            // Only the first region returned by the union is kept.
            Polyline mergedBoundary = Polyline.CalculateRegionsUnion(parcel.Boundary, otherBoundary)[0];

            // The merged outline is simplified with a tolerance of 0.01.
            mergedBoundary = CallaNex.Buildings.Kernel.Extensions.Geometry.GetSimplified(mergedBoundary, 0.01);
            // If simplification yields an invalid polygon, the same parcel instance is returned
            // unmerged.
            if (!mergedBoundary.IsValid2DPolygon()) return parcel;

            // Reusing Guid and ParentGuid keeps the parcel's place in the hierarchy, so children
            // that point to it stay valid.
            return new Parcel(mergedBoundary, parcel.Guid, parcel.ParentGuid);
        }
    }
}
