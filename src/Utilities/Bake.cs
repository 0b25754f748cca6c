/*
 * Supports baking. One helper finds the objects earlier baked under a bake name, and the other
 * rejects invalid geometry with the reason Rhino reports.
 */
using System;
using System.Collections.Generic;
using SelreTo.Types;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;
using Rhino.Geometry;

namespace SelreTo.Utilities
{
    static class Bake
    {
        internal static RhinoObject[] GetExistingObjects(RhinoDoc rhinoDoc, string bakeName)
        {
            // An empty or null bake name returns an empty array without searching.
            if (string.IsNullOrEmpty(bakeName)) return Array.Empty<RhinoObject>();

            // Find objects based on the bake name
            var settings = new ObjectEnumeratorSettings
            {
                ActiveObjects = true,
                HiddenObjects = true,
                LockedObjects = true,
                VisibleFilter = false,
                ReferenceObjects = false
            };
            // Searches the "BakeName" user string, counting hidden and locked objects but not
            // reference objects.
            return rhinoDoc.Objects.FindByUserString("BakeName", bakeName, false, false, true, settings);
        }

        internal static void CheckGeometricGooIsValid(IGH_GeometricGoo geometricGoo)
        {
            // The exception carries IsValidWhyNot, so the user sees why the geometry is invalid.
            if (!geometricGoo.IsValid) throw SelreToException.InvalidObjectException(geometricGoo.IsValidWhyNot);
        }
    }
}
