// Stands in for dotbim: the .bim file (JSON) with its meshes and elements, read and written with Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace dotbim
{
    public class File
    {
        [JsonProperty("schema_version")] public string SchemaVersion { get; set; }
        [JsonProperty("meshes")] public List<Mesh> Meshes { get; set; } = new List<Mesh>();
        [JsonProperty("elements")] public List<Element> Elements { get; set; } = new List<Element>();
        [JsonProperty("info")] public Dictionary<string, string> Info { get; set; } = new Dictionary<string, string>();

        public static File Read(string path)
            => JsonConvert.DeserializeObject<File>(System.IO.File.ReadAllText(path));

        public void Save(string path)
            => System.IO.File.WriteAllText(path, JsonConvert.SerializeObject(this));
    }

    public class Mesh
    {
        [JsonProperty("mesh_id")] public int MeshId { get; set; }
        [JsonProperty("coordinates")] public List<double> Coordinates { get; set; } = new List<double>();
        [JsonProperty("indices")] public List<int> Indices { get; set; } = new List<int>();
    }

    /// <summary>
    /// Unlike the library's Element, this stub has no face_colors list. Per-face colours in a file
    /// are dropped on Read and are not written on Save.
    /// </summary>
    public class Element
    {
        [JsonProperty("info")] public Dictionary<string, string> Info { get; set; } = new Dictionary<string, string>();
        [JsonProperty("mesh_id")] public int MeshId { get; set; }
        [JsonProperty("vector")] public Vector Vector { get; set; }
        [JsonProperty("rotation")] public Rotation Rotation { get; set; }
        [JsonProperty("guid")] public string Guid { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
        [JsonProperty("color")] public Color Color { get; set; }
    }

    public class Color
    {
        [JsonProperty("r")] public int R { get; set; }
        [JsonProperty("g")] public int G { get; set; }
        [JsonProperty("b")] public int B { get; set; }
        [JsonProperty("a")] public int A { get; set; }
    }

    public class Rotation
    {
        [JsonProperty("qx")] public double Qx { get; set; }
        [JsonProperty("qy")] public double Qy { get; set; }
        [JsonProperty("qz")] public double Qz { get; set; }
        [JsonProperty("qw")] public double Qw { get; set; }
    }

    public class Vector
    {
        [JsonProperty("x")] public double X { get; set; }
        [JsonProperty("y")] public double Y { get; set; }
        [JsonProperty("z")] public double Z { get; set; }
    }
}
