/*
 * Declares a visitor pair in which visitable SelreTo types hand themselves to an ISelreToVisitor,
 * whose overloads cover ghosts, blocks, attributed geometry and generic geometric goo.
 */
using Rhino.Geometry;

namespace SelreTo.Types.Visitors
{
    interface ISelreToVisitable
    {
        void AcceptVisitor(ISelreToVisitor efVisitor);
    }

    interface ISelreToVisitor
    {
        void Visit(SelreToGhost efGhost);

        void Visit(Blocks.SelreToBlock efBlock);

        void Visit(SelreToAttributedGeometry efAttGeo);

        void Visit<T>(SelreToGeometricGoo<T> efGeoBase)
            where T : GeometryBase;
    }
}
