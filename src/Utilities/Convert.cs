/*
 * Turns Rhino document objects into Grasshopper geometric goo, and turns goo back into attribute
 * objects. RhinoObjectToGeoGoo picks a wrapper by object type. It sends annotations through
 * RhinoAnnotationToGeoGoo, which rebinds them to a dimension style held by the active document.
 * Comparing document serial numbers decides whether a result is wrapped with source data or just
 * gets a reference id, and GeometricGooToSelreToAttObjects relies on that id to build ghosts.
 * AttGeoCast is a separate generic helper that picks a Grasshopper conversion from the runtime
 * type of the target it receives.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;
using SelreTo.Types;
using SelreTo.Types.Blocks;
using System;
using System.Collections.Generic;

namespace SelreTo.Utilities
{
  internal static class Convert
  {
    public static IGH_GeometricGoo RhinoObjectToGeoGoo(RhinoObject rhinoObject, RhinoDoc sourceRhinoDoc)
    {
      IGH_GeometricGoo gooObject;
      switch (rhinoObject.ObjectType)
      {
        case ObjectType.InstanceReference:
          gooObject = new SelreToBlock(rhinoObject.Id, sourceRhinoDoc);
          break;
        case ObjectType.Annotation:
          gooObject = RhinoAnnotationToGeoGoo((AnnotationObjectBase)rhinoObject, sourceRhinoDoc);
          break;
        case ObjectType.Hatch:
          gooObject = new SelreToGeometricGoo<Hatch>(rhinoObject);
          break;
        case ObjectType.TextDot:
          gooObject = new SelreToGeometricGoo<TextDot>(rhinoObject);
          break;
        case ObjectType.ClipPlane:
          gooObject = new SelreToGeometricGoo<ClippingPlaneSurface>(rhinoObject);
          break;
        default:
          gooObject = GH_Convert.ObjRefToGeometry(new ObjRef(sourceRhinoDoc, rhinoObject.Id));
          break;
      }
      // Objects from a document other than the active one are wrapped with a SelreToData built
      // from the object and its document. Objects of the active document instead get their id as
      // reference id, which lets GeometricGooToSelreToAttObjects later rebuild them as ghosts.
      if (sourceRhinoDoc.RuntimeSerialNumber != RhinoDoc.ActiveDoc.RuntimeSerialNumber)
      {
        SelreToData selreToData = new SelreToData(rhinoObject, sourceRhinoDoc);
        gooObject = new SelreToAttributedGeometry(gooObject, selreToData);
      }
      else if (gooObject != null)
        gooObject.ReferenceID = rhinoObject.Id;

      return gooObject;
    }

    private static IGH_GeometricGoo RhinoAnnotationToGeoGoo(AnnotationObjectBase annoObject, RhinoDoc sourceDoc)
    {
      if (annoObject == null)
        return null;
      var annotationBase = annoObject.AnnotationGeometry;
      var sourceDimStyle = annotationBase.ParentDimensionStyle;
      // Looks for a style of the same name in the active document, then for that name with a "
      // (Block)" suffix. For example, a source style Default missing from the active document is
      // added once as Default (Block) with a fresh id. Later annotations using that style find it
      // through the second lookup, so no further copy is added.
      var activeDimStyle = RhinoDoc.ActiveDoc.DimStyles.FindName(sourceDimStyle.Name) ?? RhinoDoc.ActiveDoc.DimStyles.FindName(sourceDimStyle.Name + " (Block)");
      if (activeDimStyle == null)
      {
        var index = RhinoDoc.ActiveDoc.DimStyles.Add(sourceDimStyle.Duplicate(sourceDimStyle.Name + " (Block)", Guid.NewGuid(), Guid.Empty), false);
        activeDimStyle = RhinoDoc.ActiveDoc.DimStyles.FindIndex(index);
      }
      // The override style is parented to the active style and has its id cleared. It then takes
      // the annotation's effective style values resolved against that parent, so per-object
      // overrides from the source survive the rebinding.
      DimensionStyle newDimStyle = new DimensionStyle();
      newDimStyle.ParentId = activeDimStyle.Id;
      newDimStyle.ClearId();
      newDimStyle.CopyFrom(annotationBase.GetDimensionStyle(activeDimStyle));
      switch (annotationBase)
      {
        // Text and leaders are recreated in the active style, then given the override style and
        // the source's rich text.
        case TextEntity txt:
          var textEntity = TextEntity.Create(txt.PlainText, txt.Plane, activeDimStyle, txt.TextIsWrapped, txt.FormatWidth, txt.TextRotationRadians);
          textEntity.SetOverrideDimStyle(newDimStyle);
          textEntity.SetRichText(annotationBase.RichText, activeDimStyle);
          return new SelreToGeometricGoo<TextEntity>(textEntity, annoObject.Id);
        case Leader leader:
          var leaderAnnotation = Leader.Create(leader.PlainText, leader.Plane, activeDimStyle, leader.Points3D);
          leaderAnnotation.SetOverrideDimStyle(newDimStyle);
          leaderAnnotation.SetRichText(annotationBase.RichText, activeDimStyle);
          return new SelreToGeometricGoo<Leader>(leaderAnnotation, annoObject.Id);
        case AngularDimension angdim:
          // Angular dimensions are rebuilt from the seven 3D points read here. AdjustFromPoints
          // then fits the new dimension to a subset of those points on the source plane.
          angdim.Get3dPoints(out Point3d cpoint, out Point3d ps, out Point3d pe, out Point3d pArcPoint, out Point3d pl, out Point3d pe2, out Point3d dimplanept);
          var angularDimension = AngularDimension.Create(activeDimStyle.Id, angdim.Plane, ps, pe, pArcPoint, pl, pe2);
          angularDimension.AdjustFromPoints(angdim.Plane, cpoint, ps, pe, pe2);
          angularDimension.SetOverrideDimStyle(newDimStyle);
          angularDimension.SetRichText(angdim.RichText, activeDimStyle);
          return new SelreToGeometricGoo<AngularDimension>(angularDimension, annoObject.Id);
        // Linear and radial dimensions are not rebuilt. The geometry read from the source object
        // is repointed at the active style and wrapped, without an override style.
        case LinearDimension dimension:
          dimension.ParentDimensionStyle = activeDimStyle;
          return new SelreToGeometricGoo<LinearDimension>(dimension, annoObject.Id);
        case RadialDimension rad:
          rad.ParentDimensionStyle = activeDimStyle;
          return new SelreToGeometricGoo<RadialDimension>(rad, annoObject.Id);
        default:
          // Any other annotation kind is wrapped unchanged, still bound to its source style.
          return new SelreToGeometricGoo<AnnotationBase>(annotationBase, annoObject.Id);
      }
    }

    public static SelreToGhost RhinoObjectToSelreToGhost(RhinoObject rhinoObject, RhinoDoc rhinoDoc)
    {
      return new SelreToGhost(rhinoObject, rhinoDoc);
    }

    /// <summary>
    /// The result is index-aligned with the input. Goo that already carries attributes passes
    /// through, and referenced geometry becomes a ghost looked up by reference id in the active
    /// document. Anything else leaves a null slot, so results still pair with inputs by position.
    /// </summary>
    public static List<ISelreToAttObject> GeometricGooToSelreToAttObjects(List<IGH_GeometricGoo> geometricGoos)
    {
      List<ISelreToAttObject> attObjects = new List<ISelreToAttObject>();
      foreach (var goo in geometricGoos)
      {
        if (goo is ISelreToAttObject attObj)
          attObjects.Add(attObj);

        else if (goo.IsReferencedGeometry)
          attObjects.Add(new SelreToGhost(goo.ReferenceID, RhinoDoc.ActiveDoc));

        else
          attObjects.Add(null);
      }

      return attObjects;
    }

    /// <summary>
    /// The switch tests the runtime value of target rather than T, so target acts as a template for
    /// the goo type to convert into. Returns false without reassigning target when T is not
    /// geometric goo or the chosen conversion fails.
    /// </summary>
    public static bool AttGeoCast<T>(object data, ref T target)
    {
      if (typeof(IGH_GeometricGoo).IsAssignableFrom(typeof(T)))
      {
        switch (target)
        {
          case GH_Surface tempSurface:
            // GH_Conversion.Both lets Grasshopper use primary and secondary conversions. The
            // converted value is cast through object to reach T.
            if (!GH_Convert.ToGHSurface(data, GH_Conversion.Both, ref tempSurface)) return false;
            target = (T)(object)tempSurface;
            return true;

          case GH_Brep tempBrep:
            if (!GH_Convert.ToGHBrep(data, GH_Conversion.Both, ref tempBrep)) return false;
            target = (T)(object)tempBrep;
            return true;

          case GH_Circle tempCircle:
            if (!GH_Convert.ToGHCircle(data, GH_Conversion.Both, ref tempCircle)) return false;
            target = (T)(object)tempCircle;
            return true;

          case GH_Arc tempArc:
            if (!GH_Convert.ToGHArc(data, GH_Conversion.Both, ref tempArc)) return false;
            target = (T)(object)tempArc;
            return true;

          case GH_Box tempBox:
            if (!GH_Convert.ToGHBox(data, GH_Conversion.Both, ref tempBox)) return false;
            target = (T)(object)tempBox;
            return true;

          case GH_Guid tempGuid:
            if (!GH_Convert.ToGHGuid(data, GH_Conversion.Both, ref tempGuid)) return false;
            target = (T)(IGH_GeometricGoo)tempGuid;
            return true;

          case GH_Line tempLine:
            if (!GH_Convert.ToGHLine(data, GH_Conversion.Both, ref tempLine)) return false;
            target = (T)(object)tempLine;
            return true;

          case GH_Mesh tempMesh:
            if (!GH_Convert.ToGHMesh(data, GH_Conversion.Both, ref tempMesh)) return false;
            target = (T)(object)tempMesh;
            return true;

          case GH_Point tempPoint:
            if (!GH_Convert.ToGHPoint(data, GH_Conversion.Both, ref tempPoint)) return false;
            target = (T)(object)tempPoint;
            return true;

          case GH_Rectangle tempRect:
            if (!GH_Convert.ToGHRectangle(data, GH_Conversion.Both, ref tempRect)) return false;
            target = (T)(object)tempRect;
            return true;

          case GH_SubD tempSubD:
            if (!GH_Convert.ToGHSubD(data, GH_Conversion.Both, ref tempSubD)) return false;
            target = (T)(object)tempSubD;
            return true;

          // A null target, or a goo type not listed above, takes this branch. It accepts data only
          // if data already is geometric goo, and assigns it as is without conversion.
          default:
            {
              if (!(data is IGH_GeometricGoo idata)) return false;

              target = (T)(object)idata;
              return true;
            }
        }
      }
      return false;
    }
  }
}
