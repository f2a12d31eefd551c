/*
 * Turns a generated Solution into a localized Markdown report and judges whether a solution is fit
 * to show. ToMarkdownReport writes its sections in a fixed order: title, input scene, optional
 * images, totals with areas, analyses and flats structure, a horizontal rule, then check-zone
 * results. Each table the solution yields is translated through the given IStringLocalizer before
 * it becomes Markdown. IsViewable runs count and area ratio checks on the solution's physical
 * model and returns false at the first one that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Localization;
using Newtonsoft.Json;
using NextDesignerElements;
using NextDesignerImportExport;
using NextDesignerElements.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics;
using NextDesignerAnalysis;

namespace NextDesignerConnector.Extensions
{
    public static class SolutionExtentions
    {
        /// <summary>
        /// Section headings are always written, but a section body is added only when the model
        /// data it reads is present, so a sparse solution still yields the full heading outline.
        /// Image paths are inserted unchanged into Markdown image links.
        /// </summary>
        public static string ToMarkdownReport(
            this NextDesignerElements.Solution solution,
            IStringLocalizer stringLocalizer,
            string pathTo2DBitmap = null,
            string pathTo3DBitmap = null,
            string pathToResources = null)
        {
            // All heading texts are looked up once here and reused, including inside the
            // per-check-zone loop.
            var localizedSolution = stringLocalizer["Solution"];
            var localizedProperties = stringLocalizer["Properties"];
            var localizedPropertyName = stringLocalizer["PropertyName"];
            var localizedPropertyValue = stringLocalizer["PropertyValue"];
            var localizedProjectProperties = stringLocalizer["ProjectProperties"];
            var localizedTotalProjectResults = stringLocalizer["TotalProjectResults"];
            var localizedAreas = stringLocalizer["Areas"];
            var localizedAnalyses = stringLocalizer["Analyses"];
            var localizedFlatsStructure = stringLocalizer["FlatsStructure"];
            var localizedCheckZoneResults = stringLocalizer["CheckZoneResults"];
            var localizedCheckZone = stringLocalizer["CheckZone"];
            var localizedResult = stringLocalizer["Result"];
            var localizedInput = stringLocalizer["Input"];
            var localizedBuildingZone = stringLocalizer["BuildingZone"];
            
            var stringBuilder = new StringBuilder();

            // A null name gives a title of "# " plus the translated word alone; otherwise ": " and
            // the name follow it.
            var heading1 = solution.Name == null ? "# " + localizedSolution : "# " + localizedSolution + ": " + solution.Name;

            // The heading is appended as plain text, so braces in a name or translation are kept
            // as they are.
            stringBuilder.Append(heading1);
            // The format string is the newline itself and holds no placeholders, so each call
            // appends one newline and ignores its argument; each pair of such calls ends the
            // current line and leaves a blank line.
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

            // With no input the whole input-scene section is skipped, and the check-zone details
            // further down are skipped too, because they also require the input.
            if (solution.Input != null)
            {
                stringBuilder.Append(solution
                    .Input
                    .ToElementScene()
                    .GetTranslated(stringLocalizer)
                    .ToMarkdownReport(
                    new HashSet<string>(),
                    localizedProjectProperties,
                    true,
                    localizedProperties,
                    false,
                    localizedPropertyName,
            localizedPropertyValue)
                .ShiftHeadings(1));
            }

            //Site

            if (pathTo2DBitmap != null)
            {
                // These lines end with a literal CRLF pair instead of Environment.NewLine.
                stringBuilder.Append($"![2DBitmap]({pathTo2DBitmap})\r\n\r\n");
            }

            if (pathTo3DBitmap != null)
            {
                stringBuilder.Append($"![3DBitmap]({pathTo3DBitmap})\r\n\r\n");
            }


            // Total Results
            stringBuilder.Append("## " + localizedTotalProjectResults);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

            // Areas
            stringBuilder.Append("### " + localizedAreas);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

            // Only null is tested, so empty mass lists still produce the areas list. PhysicalModel
            // itself is read without a check, so callers must pass a solution whose PhysicalModel
            // is set.
            if (solution.PhysicalModel.BuildingMasses != null && solution.PhysicalModel.SpaceMasses != null)
            {
                stringBuilder.Append(
                    solution
                    .GetAreasTable()
                    .GetTranslated(stringLocalizer)
                    .ToMarkdownUnorderedList());

                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            }

            // Analaysis
            stringBuilder.Append("### " + localizedAnalyses);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

            // The simplified result-model table is rendered as a bullet list, not as a table.
            if (solution.ResultModels != null)
            {
                stringBuilder.Append(
                    solution.GetResultModelsTableSimplified().GetTranslated(stringLocalizer).ToMarkdownUnorderedList());

                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            }

            // Spaces

            stringBuilder.Append("### " + localizedFlatsStructure);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            // Needs at least one space mass, unlike the areas section, which also accepts an empty
            // list.
            if (solution.PhysicalModel.SpaceMasses != null && solution.PhysicalModel.SpaceMasses.Count > 0)
            {
                stringBuilder.Append(
                    solution.GetStructure().GetTable().GetTranslated(stringLocalizer)
                        .ToMarkdownTable(false));
                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            }

            // The blank line before "---" keeps it from being read as a heading underline of the
            // line above; the pair after it ends that line and separates the rule from the next
            // heading.
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat("---");
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

            stringBuilder.Append("## " + localizedCheckZoneResults);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
            stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

            // All eight conditions must hold: both mass lists and the check zones must exist and
            // be non-empty, and the input and its model must be present. If any fails, only the
            // check-zone results heading is written.
            if (solution.PhysicalModel.BuildingMasses != null &&
                solution.PhysicalModel.SpaceMasses != null &&
                solution.Input != null &&
                solution.Input.InputModel != null &&
                solution.Input.InputModel.CheckZones != null &&
                solution.PhysicalModel.BuildingMasses.Count > 0 &&
                solution.PhysicalModel.SpaceMasses.Count > 0 &&
                solution.Input.InputModel.CheckZones.Count > 0)
            {
                stringBuilder.Append(
                    solution
                    .GetCheckZonesTable()
                    .GetTranslated(stringLocalizer)
                    .ToMarkdownTable(false));

                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

                // Each check zone gets its own block. A Result part holds the zone table, its list
                // and the structure table limited to that zone, and an Input part holds the zone's
                // properties followed by those of its building zones.
                foreach (var checkZone in solution.Input.InputModel.CheckZones)
                {
                    stringBuilder.Append("### " + localizedCheckZone + " " + checkZone.Name);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

                    stringBuilder.Append("#### " + localizedResult);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

                    stringBuilder.Append(
                        solution.GetCheckZoneTable(checkZone)
                            .GetTranslated(stringLocalizer)
                            .ToMarkdownTable(false));

                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

                    stringBuilder.Append(
                        solution.GetCheckZoneListTable(checkZone)
                            .GetTranslated(stringLocalizer).ToMarkdownUnorderedList());

                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

                    stringBuilder.Append(
                        solution.GetStructure(checkZone).GetTable().GetTranslated(stringLocalizer)
                            .ToMarkdownTable(false));

                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

                    stringBuilder.Append("#### " + localizedInput);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.Append(checkZone.ToDataTableProperties()
                        .GetTranslated(stringLocalizer)
                        .ToMarkdownTable(false).ShiftHeadings(4));

                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);

                    // Building zones are collected with GetAllChildren, which is given the
                    // solution, and each adds its own property table; if none are found, the Input
                    // part ends after the check zone's own table.
                    foreach (var buildingZone in checkZone.GetAllChildren<BuildingZone>(solution))
                    {
                        stringBuilder.Append(buildingZone.ToDataTableProperties()
                            .GetTranslated(stringLocalizer)
                            .ToMarkdownTable(false).ShiftHeadings(4));

                        stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                        stringBuilder.AppendFormat(Environment.NewLine, Environment.NewLine);
                    }
                }
            }

            return stringBuilder.ToString();
        }


        /// <summary>
        /// Checks run in order, and the first failure returns false. Only the solution itself is
        /// tested for null, so PhysicalModel and its lists must already be set.
        /// </summary>
        public static bool IsViewable(this Solution solution)
        {

            if (solution == null)
            {
                return false;
            }
            if (solution.PhysicalModel.Parcels.Count == 0)
            {
                return false;
            }
            if (solution.PhysicalModel.BuildingAxes.Count == 0)
            {
                return false;
            }
            if (solution.PhysicalModel.BuildingMasses.Count == 0)
            {
                return false;
            }

            // Axes may be at most 70% of the masses: with 10 masses, 7 axes pass and 8 fail. A
            // single mass fails, because its one required axis exceeds 0.7, so at least two masses
            // are needed.
            if (solution.PhysicalModel.BuildingAxes.Count >
                0.7 * solution.PhysicalModel.BuildingMasses.Count)
            {
                return false;
            }

            // Parcels may be at most 70% of the axes: with 7 axes the limit is 4.9, so 4 parcels
            // pass and 5 fail. Together with the previous rule, this needs at least two axes and
            // therefore at least three masses.
            if (solution.PhysicalModel.Parcels.Count > 0.7 * solution.PhysicalModel.BuildingAxes.Count)
            {
                return false;
            }

            // Total parcel area on the XY plane must not exceed 30% of the summed building-zone
            // boundary areas; zones totalling 1000 allow up to 300. If the input, its model or its
            // building zones are null, the limit falls to 0 and any parcel area above 0 fails.
            if (solution.PhysicalModel.Parcels.Sum(x=> x.GetAreaOnXY()) > 0.3 * (solution.Input?.InputModel?.BuildingZones?.Sum(x => x.Boundary.CalculateArea()) ?? 0))
            {
                return false;
            }

            return true;
        }

    }


}
