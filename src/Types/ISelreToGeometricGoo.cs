/*
 * Interface exposing the RhinoCommon geometry held by a SelreTo goo.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Render;

namespace SelreTo.Types
{
    public interface ISelreToGeometricGoo
    {
        GeometryBase Geometry { get; }
    }
}
