// Stands in for HelixToolkit.Wpf's MeshBuilder and MeshElement3D: mesh collections to fill, and a visual that shows the mesh its subclass makes.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Collects positions, triangle indices and, when asked, normals and texture coordinates, and
    /// hands them over as one MeshGeometry3D.
    /// </summary>
    public class MeshBuilder
    {
        /// <param name="unused">The callers' third flag; nothing here depends on it.</param>
        public MeshBuilder(bool generateNormals = true, bool generateTextureCoordinates = true, bool unused = false)
        {
            Normals = generateNormals ? new Vector3DCollection() : null;
            TextureCoordinates = generateTextureCoordinates ? new PointCollection() : null;
        }

        public Point3DCollection Positions { get; } = new Point3DCollection();

        public Int32Collection TriangleIndices { get; } = new Int32Collection();

        public Vector3DCollection Normals { get; set; }

        public PointCollection TextureCoordinates { get; set; }

        public MeshGeometry3D ToMesh(bool freeze = false)
        {
            var mesh = new MeshGeometry3D { Positions = Positions, TriangleIndices = TriangleIndices };
            if (Normals != null)
            {
                mesh.Normals = Normals;
            }
            if (TextureCoordinates != null)
            {
                mesh.TextureCoordinates = TextureCoordinates;
            }
            if (freeze)
            {
                mesh.Freeze();
            }
            return mesh;
        }
    }

    /// <summary>
    /// Shows the mesh from Tessellate() with Material on the front and BackMaterial on the back.
    /// Subclasses call UpdateModel() once their data is set, or register GeometryChanged on their
    /// own properties.
    /// </summary>
    public abstract class MeshElement3D : ModelVisual3D
    {
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(
            nameof(Material), typeof(Material), typeof(MeshElement3D), new UIPropertyMetadata(null, MaterialChanged));

        public static readonly DependencyProperty BackMaterialProperty = DependencyProperty.Register(
            nameof(BackMaterial), typeof(Material), typeof(MeshElement3D), new UIPropertyMetadata(null, MaterialChanged));

        private readonly GeometryModel3D _model = new GeometryModel3D();

        protected MeshElement3D()
        {
            Content = _model;
        }

        public Material Material
        {
            get => (Material)GetValue(MaterialProperty);
            set => SetValue(MaterialProperty, value);
        }

        public Material BackMaterial
        {
            get => (Material)GetValue(BackMaterialProperty);
            set => SetValue(BackMaterialProperty, value);
        }

        public void UpdateModel()
        {
            _model.Geometry = Tessellate();
            _model.Material = Material;
            _model.BackMaterial = BackMaterial;
        }

        protected abstract MeshGeometry3D Tessellate();

        protected static void GeometryChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MeshElement3D)d).UpdateModel();
        }

        private static void MaterialChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (MeshElement3D)d;
            element._model.Material = element.Material;
            element._model.BackMaterial = element.BackMaterial;
        }
    }
}
