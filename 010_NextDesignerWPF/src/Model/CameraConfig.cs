/*
 * Plain camera settings: the camera type, a WPF 3D position, a look direction and an up direction.
 */
using System;

namespace NextDesignerWPF.Model
{
    public class CameraConfig
    {
        public CameraType Type { get; set; }

        public System.Windows.Media.Media3D.Point3D Position { get; set; }
        public System.Windows.Media.Media3D.Vector3D LookDirection { get; set; }
        public System.Windows.Media.Media3D.Vector3D UpDirection { get; set; }
    }
}
