/*
 * Exercises the import and export formats: DXF, dotbim, OBJ, CSV, XYZ, ESRI ASCII grids and
 * Markdown reports. Some tests export a scene and read the file back; others write hand-made file
 * text and check either the parsed result or the ArgumentException message. xUnit builds a new
 * instance for each test, so every test gets its own temporary folder, which Dispose deletes
 * afterwards. Write puts text files in that folder, and Poly and Triangle build the small
 * geometries used throughout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerImportExport;
using Xunit;
using Color = System.Drawing.Color;
using Point = NextDesignerGeometry.Geometry.Point;

namespace NextDesigner.Tests.ImportExport
{
    public class ImportExportTests : IDisposable
    {
        /// <summary>
        /// The GUID in "N" format makes each test's folder unique, so tests that run in parallel
        /// can reuse file names such as "bad.asc" without clashing.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ImportExportTests_" + Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>
        /// The recursive delete also removes every file a test wrote into the folder.
        /// </summary>
        public void Dispose() => Directory.Delete(_dir, true);

        /// <summary>
        /// Returns the full path inside the test folder; writing the same name twice overwrites the
        /// earlier file.
        /// </summary>
        private string Write(string name, string content)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Lifts each (x, y) pair to a point at z = 0.
        /// </summary>
        private static Polyline Poly(params (double x, double y)[] points) => new Polyline(points.Select(p => new Point(p.x, p.y, 0)).ToList());

        /// <summary>
        /// One right-angled triangle at height z, with corners (0,0), (1,0) and (0,1) and a single
        /// face 0,1,2.
        /// </summary>
        private static Mesh Triangle(double z) => new Mesh(new List<Point> { new(0, 0, z), new(1, 0, z), new(0, 1, z) }, new List<int> { 0, 1, 2 });

        [Fact]
        public void Dxf2DExportReadsBackAsTheSamePolylinesOnTheirLayers()
        {
            // As the solution export does: the element's polylines go to a layer named after it.
            var zone = Poly((0, 0), (10, 0), (10, 5), (0, 5), (0, 0));
            var line = Poly((1, 1), (4, 2));
            // Only the first two elements carry polylines, and only their two layers come back, so
            // the Terrain element adds nothing to the 2D DXF.
            var scene = new ElementScene(new List<Element>
            {
                new Element(Triangle(0), Color.Red, new Dictionary<string, string>(), Guid.NewGuid(), "BuildingZone", new List<Polyline> { zone }),
                new Element(line, Color.Blue, new Dictionary<string, string>(), Guid.NewGuid(), "BuildingLine", new List<Polyline> { line }),
                new Element(Triangle(1), Color.Green, "Terrain"),
            });
            string path = Path.Combine(_dir, "scene.dxf");
            DxfTools.ToDxf2DFile(scene).Save(path, true);

            // Anything the reader could not convert is reported as a message in errors instead of
            // being thrown.
            var read = DxfTools.TryGetGeometriesFromDxfFile(path, out var errors);

            Assert.Empty(errors);
            // Entities are read back in the order in which the elements were listed.
            Assert.Equal(new[] { "BuildingZone", "BuildingLine" }, read.Select(x => x.LayerName));
            var readZone = Assert.IsType<Polyline>(read[0].GeometryElement);
            // The closing point (0,0) repeated at the end survives the round trip.
            Assert.True(readZone.IsClosed());
            Assert.True(readZone.ToleranceEquals(zone));
            Assert.True(read[1].GeometryElement.ToleranceEquals(line));
        }

        [Fact]
        public void DxfImportKeepsLinesSkipsOtherEntitiesAndReportsCurvesAndMeshes()
        {
            // DXF is a list of tagged pairs, a group code line followed by a value line, so this
            // puts every argument on its own line.
            string Pairs(params object[] p) => string.Join("\n", p) + "\n";
            // Group code 0 starts an entity, 8 gives its layer, 10/20/30 and 11/21/31 are
            // coordinates, 71 is the spline degree, 70 = 64 marks a polyface mesh and 70 = 1 marks
            // a closed lightweight polyline.
            string dxf = Pairs(0, "SECTION", 2, "ENTITIES",
                0, "LINE", 8, "BuildingLine", 10, 1, 20, 2, 30, 0, 11, 5, 21, 2, 31, 0,
                0, "CIRCLE", 8, "Other", 10, 0, 20, 0, 30, 0, 40, 3,
                0, "SPLINE", 8, "Curve", 70, 0, 71, 3, 10, 0, 20, 0, 30, 0, 10, 1, 20, 1, 30, 0, 10, 2, 20, 0, 30, 0, 10, 3, 20, 1, 30, 0,
                0, "POLYLINE", 8, "Mesh", 66, 1, 70, 64,
                0, "VERTEX", 8, "Mesh", 10, 0, 20, 0, 30, 0,
                0, "VERTEX", 8, "Mesh", 10, 1, 20, 0, 30, 0,
                0, "SEQEND",
                0, "LWPOLYLINE", 8, "Zone", 90, 4, 70, 1, 10, 0, 20, 0, 10, 2, 20, 0, 10, 2, 20, 2, 10, 0, 20, 2,
                0, "ENDSEC", 0, "EOF");

            // The LINE and the LWPOLYLINE are kept; the CIRCLE is dropped without an error, while
            // the SPLINE and the mesh each produce an error.
            var read = DxfTools.TryGetGeometriesFromDxfFile(Write("import.dxf", dxf), out var errors);

            Assert.Equal(2, read.Count);
            var line = Assert.IsType<Line>(read[0].GeometryElement);
            Assert.Equal("BuildingLine", read[0].LayerName);
            Assert.True(line.ToleranceEquals(new Line(new Point(1, 2, 0), new Point(5, 2, 0))));
            // The closed lightweight polyline gets its first point again at the end.
            Assert.True(read[1].GeometryElement.ToleranceEquals(Poly((0, 0), (2, 0), (2, 2), (0, 2), (0, 0))));
            // The errors follow the entity order: the spline first, then the mesh.
            Assert.Equal(2, errors.Count);
            Assert.Contains("Degree of curve is: 3", errors[0]);
            Assert.Contains("mesh", errors[1]);
        }

        [Fact]
        public void DotbimExportReadsBackMeshesPointsAndSceneInfo()
        {
            // Alpha 200 checks that transparency survives, along with the RGB and the property
            // dictionary.
            var mesh = new Element(Triangle(2), Color.FromArgb(200, 10, 20, 30), new Dictionary<string, string> { { "Area", "5" } }, Guid.NewGuid(), "BuildingMass");
            var point = new Element(new Point(3, 4, 5), Color.Yellow, "Sample");
            // The scene-level dictionary comes back as read.Properties.
            var scene = new ElementScene(new List<Element> { mesh, point }, new Dictionary<string, string> { { "Project", "P1" } });
            string path = Path.Combine(_dir, "scene.bim");
            DotbimTools.ToDotbim(scene).Save(path);

            var read = DotbimTools.CreateFromDotbimFile(path);

            Assert.Equal("P1", read.Properties["Project"]);
            Assert.Equal(2, read.Elements.Count);
            // Meshes are compared through their render meshes, ignoring any polyline
            // representation.
            Assert.True(read.Elements[0].ToleranceEqualsUsingRenderMeshesWithoutPolylinesRepresentation(mesh));
            // A point is written as the shared marker mesh moved onto it.
            Assert.Equal(point.Guid, read.Elements[1].Guid);
            // The point's Guid is kept, but its geometry is compared only as a render mesh.
            Assert.True(read.Elements[1].Geometry.ToRenderMesh().ToleranceEquals(new Point(3, 4, 5).ToRenderMesh()));
        }

        [Fact]
        public void DotbimWithUnknownSchemaVersionIsRefused()
        {
            // Schema version 0.9.0 has to be rejected with an ArgumentException, even though the
            // rest of the JSON is well formed.
            string path = Write("old.bim", "{\"schema_version\":\"0.9.0\",\"meshes\":[],\"elements\":[],\"info\":{}}");
            Assert.Throws<ArgumentException>(() => DotbimTools.CreateFromDotbimFile(path));
        }

        [Fact]
        public void ObjTextTurnsZUpAndOffsetsFaceIndicesPerElement()
        {
            // Two single-triangle elements; the second lies at z = 3 with different corners, so
            // both the axis swap and the index offset can be seen.
            var scene = new ElementScene(new List<Element> { new Element(Triangle(0)), new Element(new Mesh(new List<Point> { new(1, 2, 3), new(2, 2, 3), new(1, 3, 3) }, new List<int> { 0, 1, 2 })) });

            // Output lines end with Environment.NewLine, and empty entries are dropped.
            var lines = ObjTools.ToObjText(scene).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

            // Each element gives five lines: a "g <guid>" line, three "v" lines and one "f" line.
            Assert.Equal(10, lines.Length);
            Assert.Equal("g " + scene.Elements[0].Guid, lines[0]);
            // Vertices are written as (x, z, -y) with three decimals: (0,1,0) becomes 0, 0, -1.
            Assert.Equal("v 0.000 0.000 -1.000", lines[3]);
            // Face indices are 1-based.
            Assert.Equal("f 1 2 3", lines[4]);
            // The first vertex of the second element, (1,2,3), becomes 1, 3, -2.
            Assert.Equal("v 1.000 3.000 -2.000", lines[6]);
            // The second element's indices are offset by the first element's three vertices, so
            // 0,1,2 becomes 4 5 6.
            Assert.Equal("f 4 5 6", lines[9]);
        }

        [Fact]
        public void CsvTableHasHeaderAndRowsWithReportFormattedDoubles()
        {
            // Cells are separated by ';' with a trailing ';' after the last cell, and doubles get
            // three decimals: 52.25 becomes 52.250 and 1/3 becomes 0.333.
            var table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Area", typeof(double));
            table.Rows.Add("Flat A", 52.25);
            table.Rows.Add("Flat B", 1.0 / 3);

            string n = Environment.NewLine;
            Assert.Equal("Name;Area;" + n + "Flat A;52.250;" + n + "Flat B;0.333;" + n, CsvTools.ToCsvTable(table));
        }

        [Fact]
        public void XyzFileGivesPointsAndSkipsComments()
        {
            // Lines starting with '#' are skipped; tabs, runs of spaces and exponent notation such
            // as -1e-3 are all accepted.
            var points = XyzTools.CreateFromXyzFile(Write("terrain.xyz", "# x y z\n1 2 3\n4.5\t-1e-3  7\n"));
            Assert.Equal(2, points.Count);
            Assert.True(points[1].ToleranceEquals(new Point(4.5, -0.001, 7)));
        }

        /// <summary>
        /// Each line must hold exactly three dot-decimal numbers; a final newline is fine, but an
        /// empty line between entries is not.
        /// </summary>
        [Theory]
        [InlineData("1 2 3 255\n")]  // extra columns
        [InlineData("1,5 2 3\n")]    // decimal comma
        [InlineData("1 2 3\n\n")]    // blank line
        public void XyzFileWithBadLineIsRefused(string content)
        {
            string path = Write("bad.xyz", content);
            Assert.Throws<ArgumentException>(() => XyzTools.CreateFromXyzFile(path));
        }

        [Fact]
        public void EsriGridParsesValuesNoDataAndOffsets()
        {
            // The grid has 2 columns and 3 rows, a lower-left corner at (10,20), cell size 2, and
            // -9999 meaning no data.
            string path = Write("grid.asc", "ncols 2\nnrows 3\nxllcorner 10\nyllcorner 20\ncellsize 2\nNODATA_value -9999\n0 0\n3 3.5\n-9999 2\n");

            var grid = EsriGridTools.CreateFromEsriGridFile(path);

            // A single cellsize gives the same size on both axes.
            Assert.Equal((2.0, 2.0), grid.CellSize);
            // The Y offset points at the centre of the top (first) row.
            Assert.Equal((11.0, 25.0), grid.Offset);
            // Values are indexed [row, column], with row 0 being the first body line in the file.
            var values = grid.Grid2D.Values;
            Assert.Equal(3.5, values[1, 1]);
            // The -9999 cell in the last row becomes NaN.
            Assert.True(double.IsNaN(values[2, 0]));
            Assert.Equal(2, values[2, 1]);

            // With xllcenter/yllcenter the offsets already point at centres, and dx/dy give
            // separate sizes: y = 0 + (2 - 1) * 3 = 3.
            var centred = EsriGridTools.CreateFromEsriGridFile(Write("centre.asc", "ncols 1\nnrows 2\nxllcenter 0\nyllcenter 0\ndx 1\ndy 3\n1\n2\n"));
            Assert.Equal((1.0, 3.0), centred.CellSize);
            Assert.Equal((0.0, 3.0), centred.Offset);
        }

        /// <summary>
        /// The cases are, in order: no nrows; an unknown keyword; no cell size; no y offset; a
        /// non-integer ncols; fewer body rows than nrows; a row longer than ncols.
        /// </summary>
        [Theory]
        [InlineData("ncols 2\nxllcorner 0\nyllcorner 0\ncellsize 1\n1 2\n", "Header lacks ncols")]
        [InlineData("ncols 2\nnrows 1\nxllcorner 0\nyllcorner 0\ncolour 1\n1 2\n", "Could not recognize header variable")]
        [InlineData("ncols 2\nnrows 1\nxllcorner 0\nyllcorner 0\n1 2\n", "Couldn't get cell sizes")]
        [InlineData("ncols 2\nnrows 1\nxllcorner 0\ncellsize 1\n1 2\n", "Couldn't get the offsets")]
        [InlineData("ncols 2.5\nnrows 1\nxllcorner 0\nyllcorner 0\ncellsize 1\n1 2\n", "comma or a dot")]
        [InlineData("ncols 2\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 1\n1 2\n", "number of rows")]
        [InlineData("ncols 2\nnrows 1\nxllcorner 0\nyllcorner 0\ncellsize 1\n1 2 3\n", "number of columns")]
        public void EsriGridWithMalformedHeaderOrBodyIsRefused(string content, string message)
        {
            string path = Write("bad.asc", content);
            var e = Assert.Throws<ArgumentException>(() => EsriGridTools.CreateFromEsriGridFile(path));
            Assert.Contains(message, e.Message);
        }

        [Fact]
        public void MarkdownBecomesStyledHtml()
        {
            // The CSS file's text is copied into the HTML.
            var style = new Style(Write("report.css", ".markdown-body { color: #123456; }"));
            string md = "# Report\n\n| Key | Value |\n| --- | --- |\n| Area | 5 |\n\n![icon](img\\a.bmp)\n";

            string html = MarkdownReportTools.ConvertMarkdownToHtml(md, style);

            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("color: #123456;", html);
            Assert.Contains("<h1 id=\"report\">Report</h1>", html);
            Assert.Contains("<td>Area</td>", html);
            // The backslash in the image path is turned into a forward slash.
            Assert.Contains("src=\"img/a.bmp\"", html);
            Assert.EndsWith("</article>\n</body>\n</html>\n", html);
            // report.txt does not exist either, so the extension check must happen before the file
            // is read; a missing .css file gives a FileLoadException instead.
            Assert.Throws<ArgumentException>(() => new Style(Path.Combine(_dir, "report.txt")));
            Assert.Throws<FileLoadException>(() => new Style(Path.Combine(_dir, "missing.css")));
        }

        [Fact]
        public void MarkdownTableKeepsBracesInNamesAndValues()
        {
            // Braces in the title, keys and values must appear literally in the table.
            var table = new Dictionary<string, string> { ["Zone {A}"] = "{0}" }.ToMarkdownTable(nameTitle: "Name {1}");

            Assert.Contains("| Name {1} |", table);
            Assert.Contains("| Zone {A} | {0} |", table);
        }
    }
}
