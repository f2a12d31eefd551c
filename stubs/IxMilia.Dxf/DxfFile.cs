// Stands in for IxMilia.Dxf: loads and saves ASCII DXF (HEADER $ACADVER, the LAYER table, ENTITIES); unknown entities are skipped.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using IxMilia.Dxf.Entities;

namespace IxMilia.Dxf
{
    public enum DxfAcadVersion { R12, R13, R14, R2000, R2004, R2007, R2010, R2013, R2018 }

    public struct DxfPoint
    {
        public DxfPoint(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class DxfHeader
    {
        public DxfAcadVersion Version { get; set; } = DxfAcadVersion.R12;
    }

    public class DxfLayer
    {
        public DxfLayer(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class DxfFile
    {
        // $ACADVER values, in the order of DxfAcadVersion.
        private static readonly string[] VersionCodes = { "AC1009", "AC1012", "AC1014", "AC1015", "AC1018", "AC1021", "AC1024", "AC1027", "AC1032" };
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public DxfHeader Header { get; } = new DxfHeader();
        public IList<DxfLayer> Layers { get; } = new List<DxfLayer>();
        public IList<DxfEntity> Entities { get; } = new List<DxfEntity>();

        public static DxfFile Load(string path)
        {
            // Group code / value pairs, cut into records at each code 0.
            var lines = File.ReadAllLines(path);
            var records = new List<(string Type, List<(int Code, string Value)> Pairs)>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                // Only ASCII input is read: a binary DXF makes this parse throw, whereas IxMilia's
                // DxfFile.Load also reads binary files.
                int code = int.Parse(lines[i].Trim(), Inv);
                string value = lines[i + 1].Trim();
                if (code == 0)
                {
                    if (value == "EOF") break;
                    records.Add((value, new List<(int, string)>()));
                }
                else if (records.Count > 0)
                    records[^1].Pairs.Add((code, value));
            }

            var file = new DxfFile();
            string section = null;
            DxfPolyline polyline = null;
            foreach (var (type, pairs) in records)
            {
                if (type == "SECTION")
                {
                    section = pairs.FirstOrDefault(p => p.Code == 2).Value;
                    int v = pairs.FindIndex(p => p.Code == 9 && p.Value == "$ACADVER");
                    int index = v >= 0 && v + 1 < pairs.Count ? Array.IndexOf(VersionCodes, pairs[v + 1].Value) : -1;
                    if (index >= 0) file.Header.Version = (DxfAcadVersion)index;
                }
                else if (type == "ENDSEC")
                    section = null;
                else if (section == "TABLES" && type == "LAYER")
                    file.Layers.Add(new DxfLayer(pairs.FirstOrDefault(p => p.Code == 2).Value));
                else if (section == "ENTITIES")
                {
                    // Entity types not handled here are skipped; SEQEND ends a polyline's vertices.
                    if (type is not ("LINE" or "POLYLINE" or "VERTEX" or "LWPOLYLINE" or "SPLINE"))
                    {
                        polyline = null;
                        continue;
                    }
                    var g = new Group(pairs);
                    if (type == "VERTEX")
                    {
                        polyline?.Vertices.Add(new DxfVertex { Location = g.Point(0) });
                        continue;
                    }
                    DxfEntity entity = type switch
                    {
                        "LINE" => new DxfLine { P1 = g.Point(0), P2 = new DxfPoint(g.P2[0], g.P2[1], g.P2[2]) },
                        "POLYLINE" => new DxfPolyline { IsClosed = (g.Flags & 1) != 0, Is3DPolygonMesh = (g.Flags & 16) != 0, IsPolyfaceMesh = (g.Flags & 64) != 0 },
                        "LWPOLYLINE" => new DxfLwPolyline(g.Points.Select(p => new DxfLwPolylineVertex { X = p[0], Y = p[1] })) { IsClosed = (g.Flags & 1) != 0 },
                        _ => g.ToSpline()
                    };
                    polyline = entity as DxfPolyline;
                    entity.Layer = g.Layer;
                    file.Entities.Add(entity);
                }
            }
            return file;
        }

        /// <summary>Writes the file as ASCII DXF; binary DXF is not written.</summary>
        public void Save(string path, bool asText)
        {
            if (!asText) throw new NotSupportedException("Only ASCII DXF is written.");
            bool r13 = Header.Version >= DxfAcadVersion.R13;
            int handle = 0;
            var w = new StringBuilder();
            void P(int code, object value) => w.Append(code.ToString(Inv).PadLeft(3)).Append("\r\n").Append(Convert.ToString(value, Inv)).Append("\r\n");
            void Sub(string marker) { if (r13 && marker != null) P(100, marker); }
            void Start(string type, string layer, string marker)
            {
                P(0, type);
                if (r13) P(5, (++handle).ToString("X"));
                Sub("AcDbEntity"); P(8, layer); Sub(marker);
            }
            void Pt(int code, DxfPoint p) { P(code, p.X); P(code + 10, p.Y); P(code + 20, p.Z); }

            // Every drawing needs layer 0, the default layer of entities.
            var layers = Layers.Any(l => l.Name == "0") ? Layers : Layers.Prepend(new DxfLayer("0")).ToList();
            P(0, "SECTION"); P(2, "TABLES"); P(0, "TABLE"); P(2, "LAYER");
            if (r13) P(5, (++handle).ToString("X"));
            Sub("AcDbSymbolTable"); P(70, layers.Count);
            foreach (var layer in layers)
            {
                P(0, "LAYER");
                if (r13) P(5, (++handle).ToString("X"));
                Sub("AcDbSymbolTableRecord"); Sub("AcDbLayerTableRecord");
                // Each layer is written with flags 0 and colour 7, and Load reads back only the
                // name, whereas IxMilia's DxfLayer keeps its own colour and writes it.
                P(2, layer.Name); P(70, 0); P(62, 7);
            }
            P(0, "ENDTAB"); P(0, "ENDSEC");

            P(0, "SECTION"); P(2, "ENTITIES");
            foreach (var entity in Entities)
            {
                switch (entity)
                {
                    case DxfLine line:
                        Start("LINE", line.Layer, "AcDbLine"); Pt(10, line.P1); Pt(11, line.P2);
                        break;
                    case DxfLwPolyline lw:
                        Start("LWPOLYLINE", lw.Layer, "AcDbPolyline"); P(90, lw.Vertices.Count); P(70, lw.IsClosed ? 1 : 0);
                        foreach (var v in lw.Vertices) { P(10, v.X); P(20, v.Y); }
                        break;
                    case DxfPolyline pl:
                        // Written as a 3D polyline (flag 8) so the vertices keep their Z.
                        Start("POLYLINE", pl.Layer, "AcDb3dPolyline"); P(66, 1); Pt(10, default);
                        P(70, (pl.IsClosed ? 1 : 0) | (pl.Is3DPolygonMesh ? 16 : pl.IsPolyfaceMesh ? 64 : 8));
                        foreach (var v in pl.Vertices)
                        {
                            Start("VERTEX", pl.Layer, "AcDbVertex"); Sub("AcDb3dPolylineVertex"); Pt(10, v.Location); P(70, 32);
                        }
                        Start("SEQEND", pl.Layer, null);
                        break;
                    case DxfSpline s:
                        int n = s.ControlPoints.Count, p = s.DegreeOfCurve;
                        bool rational = s.ControlPoints.Any(c => c.Weight != 1);
                        Start("SPLINE", s.Layer, "AcDbSpline");
                        P(70, (s.IsClosed ? 1 : 0) | (rational ? 4 : 0)); P(71, p); P(72, n + p + 1); P(73, n); P(74, 0);
                        // Clamped uniform knots: p+1 zeros, the inner knots 1..n-p-1, p+1 times n-p.
                        for (int k = 0; k < n + p + 1; k++) P(40, Math.Clamp(k - p, 0, Math.Max(n - p, 0)));
                        foreach (var c in s.ControlPoints) { Pt(10, c.Point); if (rational) P(41, c.Weight); }
                        break;
                }
            }
            P(0, "ENDSEC"); P(0, "EOF");

            var head = new StringBuilder();
            void H(int code, object value) => head.Append(code.ToString(Inv).PadLeft(3)).Append("\r\n").Append(Convert.ToString(value, Inv)).Append("\r\n");
            // The header holds only $ACADVER and, from R13 on, $HANDSEED, and there is no BLOCKS
            // or OBJECTS section, whereas IxMilia's Save writes its full set of header variables
            // and those sections.
            H(0, "SECTION"); H(2, "HEADER"); H(9, "$ACADVER"); H(1, VersionCodes[(int)Header.Version]);
            if (r13) { H(9, "$HANDSEED"); H(5, (handle + 1).ToString("X")); }
            H(0, "ENDSEC");
            File.WriteAllText(path, head.ToString() + w);
        }

        // The group codes of one record that the handled entities use.
        private class Group
        {
            public string Layer = "0";
            public int Flags, Degree = 1;
            public List<double[]> Points = new List<double[]>();
            public List<double> Weights = new List<double>();
            public double[] P2 = new double[3];

            public Group(List<(int Code, string Value)> pairs)
            {
                foreach (var (code, value) in pairs)
                {
                    switch (code)
                    {
                        case 8: Layer = value; break;
                        case 70: Flags = int.Parse(value, Inv); break;
                        case 71: Degree = int.Parse(value, Inv); break;
                        case 10: Points.Add(new[] { D(value), 0, 0 }); break;
                        case 20: Points[^1][1] = D(value); break;
                        case 30: Points[^1][2] = D(value); break;
                        case 11: case 21: case 31: P2[(code - 11) / 10] = D(value); break;
                        case 41: Weights.Add(D(value)); break;
                    }
                }
            }

            private static double D(string value) => double.Parse(value, NumberStyles.Float, Inv);

            public DxfPoint Point(int i) => Points.Count > i ? new DxfPoint(Points[i][0], Points[i][1], Points[i][2]) : default;

            public DxfSpline ToSpline()
            {
                // Group 41 (weight) is only present for rational splines; a missing weight is 1.
                var spline = new DxfSpline { DegreeOfCurve = Degree, IsClosed = (Flags & 1) != 0 };
                for (int i = 0; i < Points.Count; i++)
                    spline.ControlPoints.Add(new DxfControlPoint(Point(i), i < Weights.Count ? Weights[i] : 1));
                return spline;
            }
        }
    }
}
