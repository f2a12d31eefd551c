using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry.Graphics
{
    /// <summary>
    /// Camera and screen infrastructure that is compatible with GH procedures. 
    /// 
    /// It allows to create frame - array of ints that represent triangle indices of hit mesh.
    /// 
    /// While rendering frames - colors for triangle model 3D meshes can be passed to the procedure.
    /// </summary>
    public class Camera
    {
        #region Properties
        /// <summary>
        /// Screen resolution - this number determines how many Rays will be placed on screen - and creation of Frame will take seconds according to sample data
        /// </summary>
        private int _widthResolution;
        /// <summary>
        /// Rays is built at construction from these values, and the setters are private, so the
        /// grid never goes out of step with the resolution.
        /// </summary>
        private int _heightResolution;

        /// <summary>
        /// All distances - defined in meters
        /// 
        /// First point is determined on plane pos and offset with z value.
        /// 
        /// Then Position will be transalted in worldXY coordinate system to given plane.
        /// </summary>
        private double _offset;
        private double _screenWidth;
        private double _screenHeight;

        /// <summary>
        /// Plane on which screen - and rays will be placed.
        /// _plane.Z is a direction of Rays - should be negative - pointing down.
        /// 
        /// Default value is worldXY
        /// </summary>
        public Plane ScreenPlane { get; }

        /// <summary>
        /// Defines axes model 3D position - from which -Z is a direction of rays over screen
        /// 
        /// Formula: Plane screenPlane;
        /// _position = (0,0,_offset).Transform(Transform.PlaneToPlane(Plane.WorldXY, screenPlane);
        /// </summary>
        public double Offset
        {
            get { return _offset; }
            private set
            {
                // Offset, width and height must each be at least Tolerance (1e-4).
                if (value < Settings.Tolerance) { throw new ArgumentException("Offset for Camera cannot be < Tolerance"); }
                _offset = value;
            }
        }

        /// <summary>
        /// Width of screen - determines BBox dimensions for Mesh that is observed by camera.
        /// 
        /// If width is 20 and height is 10 - then aspect ratio is 2 to 1
        /// </summary>
        public double ScreenWidth
        {
            get { return _screenWidth; }
            private set
            {
                if (value < Settings.Tolerance) { throw new ArgumentException("Screen Width for Camera cannot be < Tolerance"); }
                _screenWidth = value;
            }
        }

        /// <summary>
        /// Height of screen - determines BBox dimensions for Mesh that is observed by camera.
        /// 
        /// If width is 20 and height is 10 - then aspect ratio is 2 to 1
        /// </summary>
        public double ScreenHeight
        {
            get { return _screenHeight; }
            private set
            {
                if (value < Settings.Tolerance) { throw new ArgumentException("Screen Height for Camera cannot be < Tolerance"); }
                _screenHeight = value;
            }
        }

        /// <summary>
        /// Width resolution
        /// </summary>
        public int WidthResolution
        {
            get { return _widthResolution; }
            private set
            {
                // At least 2 samples per axis are required; the message mentions Tolerance but the
                // real limit is the integer 2.
                if (value < 2) { throw new ArgumentException("Width resolution for Camera cannot be < Tolerance"); }
                _widthResolution = value;
            }
        }

        /// <summary>
        /// Height resolution
        /// </summary>
        public int HeightResolution
        {
            get { return _heightResolution; }
            private set
            {
                if (value < 2) { throw new ArgumentException("Height resolution for Camera cannot be < Tolerance"); }
                _heightResolution = value;
            }
        }

        /// <summary>
        /// Position of Camera. -> from plane pos and offset with _position.Z value.
        /// 
        /// Then Position will be transalted in worldXY coordinate system to given plane.
        /// </summary>
        public Point Position { get; }

        public Ray[,] Rays { get; }
        #endregion

        #region Constructors
        /// <summary>
        /// Create a Camera - that later will be transformed to provide Rays which origina are on it's screen, and directions are poiniting down negative Z value.
        /// 
        /// Default ScreenPlane out of constructor is Plane.WorldXY -> so camera direction is -Z value with is pointed at -Z axis.
        /// </summary>
        public Camera(Plane plane, double offset, double width, double height, int widthResolution, int heightResolution)
        {
            // ScreenPlane and the sizes must be set before Position and CreateRays, which read
            // them.
            ScreenPlane = plane;
            Offset = offset;
            ScreenWidth = width;
            ScreenHeight = height;
            WidthResolution = widthResolution;
            HeightResolution = heightResolution;
            // The camera sits Offset above the plane origin along its local Z, in world
            // coordinates.
            Position = (new Point(0, 0, Offset)).GetTransformedTo(ScreenPlane);
            Rays = CreateRays();
        }
        #endregion

        /// <summary>
        /// Cenerates list of short lines that can be displayed in 3D model
        /// </summary>
        /// <param name="length"></param>
        /// <returns></returns>
        public List<Line> ToLines(double length)
        {
            // ToLines makes one line per ray, HeightResolution by WidthResolution in all.
            if (length < Settings.Tolerance) { throw new ArgumentException("Cannot convert Camera to Lines if distance is < Tolerance"); }
            var lines = new List<Line>();
            foreach(var ray in Rays)
            {
                lines.Add(ray.ToLine(length));
            }
            return lines;
        }

        /// <summary>
        /// Generates Screen verticl and horizontal lines that cen be displayed
        /// </summary>
        public List<Line> ScreenToLines()
        {
            // Grid lines number resolution + 1 per axis so they bound the cells, while sample
            // points sit at cell centres.
            var lines = Line.CreateRectangularGrid(ScreenPlane, ScreenWidth, ScreenHeight, WidthResolution + 1, HeightResolution + 1);

            var returnList = lines.Item1;
            returnList.AddRange(lines.Item2);
            return returnList;
        }

        public List<Point> ScreenToPoints()
        {
            var pointsArray = Point.CreateOddRectangularGrid(ScreenPlane, ScreenWidth, ScreenHeight, WidthResolution, HeightResolution);
            var points = new List<Point>();
            // Points are listed row by row, the same [height, width] order used by Rays and Frame.
            for (int a = 0; a < this.HeightResolution; ++a)
            {
                for (int b = 0; b < this.WidthResolution; ++b)
                {
                    points.Add(pointsArray[a, b]);
                }
            }
            return points;

        }

        /// <summary>
        /// Renders rays on scene -> and returns Frame object with Pixel ids hits (triangle indices from Meshes Family) on scene.
        /// </summary>
        public Frame Raytrace(Scene scene)
        {
            var raysgrid = Rays;
            var frame = new int[HeightResolution, WidthResolution];
            for (int y = 0; y < HeightResolution; y++)
            {
                for (int x = 0; x < WidthResolution; x++)
                {
                    // Each pixel stores the mesh id hit by its ray; Frame.ToBitmap reads -1 as
                    // background.
                    frame[y, x] = scene.FindMeshIdHitByRay(raysgrid[y, x]);
                }
            }
            return new Frame(frame);
        }

        /// <summary>
        /// Span a grid according to screen size and resolution ie. ScreenWidth*HeightResolution plane with resolution being parameterized
        /// </summary>
        /// <returns></returns>
        private Ray[,] CreateRays()
        {
            var rays = new Ray[HeightResolution, WidthResolution];
            var screenPoints = Point.CreateOddRectangularGrid(ScreenPlane, ScreenWidth, ScreenHeight, WidthResolution, HeightResolution);
            for (int y = 0; y < HeightResolution; y++)
            {
                for (int x = 0; x < WidthResolution; x++)
                {
                    // Rays fan out from the single Position through each screen point, giving a
                    // perspective, not parallel, projection.
                    rays[y, x] = new Ray(Position, new Vector(Position, screenPoints[y, x]));
                }
            }
            return rays;
        }
    }
}
