using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SelreTo.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;
using Grasshopper.Kernel.Parameters;
using Rhino.Input.Custom;
using Grasshopper.Kernel.Data;
using Grasshopper;
using Grasshopper.Kernel.Special;
using GH_IO;
using GH_IO.Serialization;
using SelreTo.Utilities;
using Grasshopper.Kernel.Attributes;

namespace SelreTo.Utilities
{
    /// <summary>
    /// Referenced geometry is always resolved against RhinoDoc.ActiveDoc here. An ID from another
    /// document gives null.
    /// </summary>
    static class Attributes
    {
        /// <summary>
        /// Get the SelreToData profile from an IGH_Goo
        /// </summary>
        /// <param name="ighGoo">SelreTo Type</param>
        /// <returns>SelreToData if found, or null if not</returns>
        public static SelreToData GetSelreToData(IGH_Goo ighGoo)
        {
            // ISelreToAttObject is tested first, so an object that is also geometric goo answers
            // with its own data rather than a document lookup. A new SelreToData is built on each
            // call.
            switch (ighGoo)
            {
                // if this is an SelreTo object, get the SelreTo data
                case ISelreToAttObject iSelreToAttObject:
                    return iSelreToAttObject.GetSelreToData();

                case IGH_GeometricGoo iGH_GeometricGoo: // is a wrapped IGH_GeometricGoo
                    if (!iGH_GeometricGoo.IsReferencedGeometry) return null;
                    RhinoObject rhObject = RhinoDoc.ActiveDoc.Objects.FindId(iGH_GeometricGoo.ReferenceID);
                    if (rhObject is null) return null;
                    return new SelreToData(rhObject, RhinoDoc.ActiveDoc);

                default: return null;
            }
        }

        /// <summary>
        /// Get the ObjectAttributes from an IGH_Goo including native SelreTo ones
        /// </summary>
        /// <param name="ighGoo">SelreTo type or referencedGeometry</param>
        /// <returns>ObjectAttribute profile if found, or null if not</returns>
        public static ObjectAttributes GetAttributes(this IGH_Goo ighGoo)
        {
            // Case order matters: ISelreToAttObject first, then the generic goo, then any other
            // geometric goo. Unreferenced geometry and unknown types give null.
            switch (ighGoo)
            {
                // if this is an SelreTo object, get the SelreTo data
                case ISelreToAttObject iSelreToAttObject:
                    return iSelreToAttObject.GetObjectAttributes();

                //if by some chance this is an selreToGeometry obj, get the attributes
                case SelreToGeometricGoo<GeometryBase> selreToGeometry:
                    if (!selreToGeometry.IsReferencedGeometry) return null;
                    RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(selreToGeometry.ReferenceID);
                    return rhinoObject?.Attributes;

                case IGH_GeometricGoo iGH_GeometricGoo: // is a wrapped IGH_GeometricGoo
                    if (!iGH_GeometricGoo.IsReferencedGeometry) return null;
                    RhinoObject rhObject = RhinoDoc.ActiveDoc.Objects.FindId(iGH_GeometricGoo.ReferenceID);
                    return rhObject?.Attributes;

                // some other type passed into this component
                default: return null;
            }
        }

        /// <summary>
        /// Returns a user string. May return null upon failure
        /// </summary>
        /// <param name="ighGoo"></param>
        /// <param name="key"></param>
        /// <returns>String if found, OR null</returns>
        public static string GetUserString(IGH_Goo ighGoo, string key)
        {
            switch (ighGoo)
            {
                // if this is an SelreTo object, get the SelreTo data
                case ISelreToAttObject iSelreToAttObject:
                    return iSelreToAttObject.GetUserString(key);

                case IGH_GeometricGoo iGH_GeometricGoo: // is a wrapped IGH_GeometricGoo
                    if (!iGH_GeometricGoo.IsReferencedGeometry) return null;
                    RhinoObject rhObject = RhinoDoc.ActiveDoc.Objects.FindId(iGH_GeometricGoo.ReferenceID);
                    // Null when the object is not found or the key is absent.
                    return rhObject?.Attributes.GetUserString(key);
                default:
                    return null;
            }
        }

        public static SelreToData FromJSON(string json)
        {
            SelreToData data = new SelreToData();
            data.FromJSON(json);
            return data;
        }

        public static string GetFullLayerPath(IGH_Goo ighGoo)
        {
            switch (ighGoo)
            {
                case ISelreToAttObject iSelreToAttObject:
                    return iSelreToAttObject.GetFullPath();
                case IGH_GeometricGoo iGH_GeometricGoo:
                    if (!iGH_GeometricGoo.IsReferencedGeometry) return null;
                    var rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(iGH_GeometricGoo.ReferenceID);
                    if (rhinoObject is null) return null;
                    return RhinoDoc.ActiveDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex).FullPath;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns one entry per search key in the same order, or null when no attributes can be
        /// found. Empty strings become null. With caseSensitive, a key not present in AllKeys in
        /// that exact case gives null; otherwise the lookup is left to GetUserString.
        /// </summary>
        public static List<string> GetUserValues(IGH_Goo ighGoo, List<string> searchKeys, bool caseSensitive = false)
        {
            if (Attributes.GetAttributes(ighGoo) is not { } attributes) return null;
            var values = new List<string>();
            foreach (string result in searchKeys.Select(key => caseSensitive && !attributes.GetUserStrings().AllKeys.Contains(key) ? null : attributes.GetUserString(key)))
            {
                values.Add(result != string.Empty ? result : null);
            }

            return values;
        }

        /// <summary>
        /// A "BakeName" value wins. Otherwise a key of the form BakeName(x) supplies x, and the
        /// last such key wins. "BakeName(Wall)" has length 14, so Substring(9, 4) gives "Wall". If
        /// neither is found, the first lookup's result is returned.
        /// </summary>
        public static string GetBakeName(ObjectAttributes objectAttributes)
        {
            string bakeName = string.Empty;
            bakeName = objectAttributes.GetUserString("BakeName");

            if (!string.IsNullOrEmpty(bakeName)) return bakeName;

            var names = objectAttributes.GetUserStrings().AllKeys;
            foreach (string name in names)
            {
                if (name.StartsWith("BakeName(")) bakeName = name.Substring(9, name.Length - 10);
            }

            return bakeName;
        }

        public static string GetRhinoTypeFromGeometricGoo(IGH_GeometricGoo goo)
        {
            string type;
            switch (goo)
            {
                case null: return null;
                case SelreToAttributedGeometry selreToAttributedGeometry: return selreToAttributedGeometry.TypeName;
                case SelreToGhost selreToGhost: return selreToGhost.TypeName;
                case SelreToGeometricGoo<GeometryBase> selreToGeometricGooGB: return selreToGeometricGooGB.TypeName;
                default:
                    type = Grasshopper.Kernel.GH_Convert.ToGeometryBase(goo).ToString();
                    // Strips the 15-character "Rhino.Geometry." prefix, so "Rhino.Geometry.Brep"
                    // becomes "Brep".
                    if (type.StartsWith("Rhino.Geometry")) type = type.Substring(15, type.Length - 15);
                    return type;
            }
        }

        internal static string GetGeometrySubType(IGH_GeometricGoo ighGeometricGoo)
        {
            if (ighGeometricGoo is SelreToGhost ghost) return ghost.TypeName;
            var geometry = GH_Convert.ToGeometryBase(ighGeometricGoo);

                switch(geometry)
                {
                    case null: return "null";
                // More than one face counts as a polysurface. One face, or none, counts as a
                // surface.
                case Brep asBrep: return asBrep.Faces.Count > 1 ? "Polysurface" : "Surface";
                case PolylineCurve _: return "Polyline";
                default: return geometry.ToString();
            }
        }

        public static bool IsGeometryTypeMatch(IGH_GeometricGoo ighGeometricGoo, string geometryType)
        {
            // All checks against typeName are on lower case. The GetGeometrySubType checks below
            // compare against its own casing.
            var typeName = ighGeometricGoo.ToString().ToLower();
            // ISelreToGeometricGoo overrides the call stack to ToString() and returns a list of json as the type name
            if (typeName.StartsWith("{")) typeName = "point";

            switch (geometryType)
            {
                case "*": return true;
                case "Point": return typeName.Contains("point");
                case "AngularDimension": return typeName.Contains("angular");
                case "Curve": return typeName.Contains("curve");
                case "Arc": return typeName.Contains("arc");
                case "Circle": return typeName.Contains("circ");
                case "Ellipse": return typeName.Contains("ellip");
                // Excludes linear dimensions and polylines, whose names also contain "line".
                case "Line": return typeName.Contains("line") && !typeName.Contains("linear") && !GetGeometrySubType(ighGeometricGoo).EndsWith("polyline", StringComparison.OrdinalIgnoreCase);
                case "Polyline": return GetGeometrySubType(ighGeometricGoo).EndsWith("polyline", StringComparison.OrdinalIgnoreCase);
                case "Brep": return typeName.EndsWith("brep") || typeName.Contains("urface");
                case "Extrusion": return typeName.Contains("extrusion");
                // Ordinal and case-sensitive, so "Polysurface" does not end with "Surface" and
                // only single-face breps match.
                case "Surface": return GetGeometrySubType(ighGeometricGoo).EndsWith("Surface");
                case "Polysurface": return GetGeometrySubType(ighGeometricGoo).EndsWith("Polysurface");
                case "Block": return typeName.Contains("block") || typeName.Contains("instancereference");
                case "Text":
                case "TextEntity": return typeName.EndsWith("textentity");
                case "TextDot": return typeName.Contains("textdot");
                case "Dimension": return typeName.Contains("dimension");
                case "LinearDimension": return typeName.Contains("lineardimension");
                case "Hatch": return typeName.Contains("hatch");
                case "Leader": return typeName.Contains("leader");
                case "SubD": return typeName.Contains("subd");
                case "RadialDimension": return typeName.Contains("radialdimension");
                // geometryType must equal one of the names above exactly, including case. Anything
                // else throws.
                default: throw new ArgumentOutOfRangeException(nameof(geometryType), geometryType, "No valid search type provided");
            }
        }

        /// <summary>
        /// The pattern must match the whole text because of the anchors. "Wall*" matches "Wall_01"
        /// but not "MyWall". Null text never matches.
        /// </summary>
        public static bool IsTextMatch(string text, string searchPattern, bool caseSensitive = false)
        {
            if (text == null) return false;
            string regexPattern = WildcardToRegex(searchPattern);

            if (caseSensitive) return Regex.Match(text, regexPattern).Success;
            return Regex.Match(text, regexPattern, RegexOptions.IgnoreCase).Success;
        }

        /// <summary>
        /// Convert a wildcard string into a proper regex pattern
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string WildcardToRegex(string pattern)
        {
            return
                "^" +
                // to not treat the wildcards as regex characters, Escape all special kinds of characters...
                Regex.Escape(pattern)
                    // ... and then unescape the wildcards into their regex equivalents.

                    // Wildcard '*' is transformed into its regex equivalent '.*' and allows any character.
                    .Replace("\\*", ".*")

                    // Wildcard '?' is transformed into its regex equivalent '.' and allows for exactly one character.
                    .Replace("\\?", ".") +
                "$";
        }

        /// <summary>
        /// Null and unrecognised inputs both give a default layer.
        /// </summary>
        public static SelreToLayer GetSelreToLayerFromGeneric(object boxedData)
        {
            switch (boxedData)
            {
                case null:
                    return new SelreToLayer();

                // treat it like the SelreTo boxed data type
                case SelreToLayer selreToLayer:
                    return selreToLayer;

                // try wrapping the layer name
                case string layerName:

                    // This allows referenced layers, however if the layer already exists in that destination doc it will override any properties from a parent layer
                    // With a * at the end we can avoid this issue
                    if (RhinoDoc.ActiveDoc != null)
                    {
                        // The trailing "*" is stripped only when there is an active document.
                        // "Walls*" becomes "Walls".
                        if(layerName.EndsWith("*")) layerName = layerName.Substring(0, layerName.Length - 1);

                        // get the native layer with this name
                        var nativeLayer = GlobalModelReference.ActiveModel.LayerTable.FindByName(layerName);
                        // The returned layer is looked up by name in the active model, not the
                        // source document.
                        if (nativeLayer == null) return new SelreToLayer(layerName); // Layer doesn't exist yet! (from cache hopefully) just create a dummy
                        if (GlobalModelReference.ActiveModel.LayerTable.GetMatch(nativeLayer) is SelreToLayer selreToNativeLayer) return selreToNativeLayer; // Otherwise it's already in the cache, fetch it from there
                    }
                    return new SelreToLayer(layerName); // fallback

                default:
                    // if all else fails, assume the layer is the same as the parent
                    return new SelreToLayer();
            }
        }

        /// <summary>
        /// Returns the text up to and including the first ".3dm", so "site.3dm::Walls" gives
        /// "site.3dm". Null when the layer path has no ".3dm".
        /// </summary>
        public static string GetParentPathOfObjectFromWorksession(RhinoObject rhinoObject, RhinoDoc sourceDoc)
        {
            var layerIndex = rhinoObject.Attributes.LayerIndex;
            var layerPath = sourceDoc.Layers.FindIndex(layerIndex).FullPath;
            if (!layerPath.Contains(".3dm")) return null;

            var loadedArray = layerPath.Split(new string[] { ".3dm" }, StringSplitOptions.RemoveEmptyEntries);
            return loadedArray[0]+".3dm";
        }

        /// <summary>
        /// "site.3dm::Walls::Inner" gives "Walls::Inner". A path without ".3dm::" is returned
        /// unchanged. Null or empty input gives null.
        /// </summary>
        public static string RemoveFileNameFromLayer(this string layerFullPath)
        {
            if (string.IsNullOrEmpty(layerFullPath)) return null;
            string stripFileName = layerFullPath;
            // Check for file name ("::") in the path to remove it if present
            string[] fileNameSeparator = { ".3dm::" };
            var array = stripFileName.Split(fileNameSeparator, StringSplitOptions.RemoveEmptyEntries);
            return array.Length > 1 ? array[1] : array[0];
        }
    }
}
