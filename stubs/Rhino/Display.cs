// Stand-in for the host (RhinoCommon): Rhino.Display — the display pipeline of preview calls (draws nothing) and display materials
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
  /// <summary>Preview drawing: there is no viewport, so nothing is drawn.</summary>
  public class DisplayPipeline
  {
    public void DrawAnnotation(AnnotationBase annotation, Color color) { }
    public void DrawBox(BoundingBox box, Color color) { }
    public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor) { }
    public void DrawExtrusionWires(Extrusion extrusion, Color color) { }
    public void DrawHatch(Hatch hatch, Color hatchColor, Color boundaryColor) { }
  }

  public class DisplayMaterial
  {
    public Color Diffuse { get; set; } = Color.White;
  }
}
