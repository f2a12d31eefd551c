/*
 * Lists the three camera modes a renderer can be configured with.
 */
namespace NextDesignerWPF.Model
{
     public enum CameraType
     {
          Perspective,
          Orthographic,
          TopView
     }
}
