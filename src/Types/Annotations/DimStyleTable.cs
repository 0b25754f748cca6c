/*
 * Keeps a static cache of dimension styles keyed by name, shared by every instance, and looks
 * styles up by name in the active Rhino document.
 */
using Rhino.DocObjects;
using System;
using System.Collections.Generic;

namespace SelreTo.Types.Annotations
{
    class DimStyleTable
    {
        protected static Dictionary<string, List<Guid>> AddedTempStyles = new Dictionary<string, List<Guid>>();
        protected static Dictionary<string, DimensionStyle> DimensionStyles = new Dictionary<string, DimensionStyle>();

        public DimensionStyle GetDimensionStyleInDoc(string name)
        {
            return Rhino.RhinoDoc.ActiveDoc.DimStyles.FindName(name);
        }

        public static DimensionStyle StoreDimensionStyle(DimensionStyle dimensionStyle)
        {
            string name = dimensionStyle.Name;
            DimensionStyle duplicate = dimensionStyle.Duplicate();
            // Only the first style stored under a name is kept, so a later call with the same name
            // returns that earlier copy rather than a copy of its argument.
            if (!DimensionStyles.ContainsKey(name))
            {
                DimensionStyles.Add(name, duplicate);
            }

            return DimensionStyles[name];
        }
    }
}
