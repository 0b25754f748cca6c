/*
 * Fills Grasshopper value lists with choices that match what a parameter expects. Each parameter
 * is registered once with a list kind and a data source. From then on, whenever its wiring changes
 * and its only source is an unlocked value list, FillList builds strings for that kind and
 * replaces the list's items. Choices come from the incoming data (user-string keys, values stored
 * under given keys, object names), from tables in the active Rhino document, or from fixed lists.
 * After refilling, the list is re-laid out and shifted so its right edge stays put.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Render;
using SelreTo.Types;
using SelreTo.Utilities;

namespace SelreTo.Interaction
{
    static class AutoFillValueList
    {
        /// <summary>
        /// Each kind selects one branch in FillList.
        /// </summary>
        public enum ValueListType
        {
            Keys,
            Values,
            Layers,
            Materials,
            BlockDefinitions,
            DimStyles,
            TextJustification,
            HatchPatterns,
            Types,
            Names,
            ColorSources,
            MaterialSources,
            BakeSettingOptions,
            Linetypes
        }
        /// <summary>
        /// Maps each registered parameter to the parameter whose data feeds its choices; an entry
        /// here also means the parameter is already subscribed.
        /// </summary>
        static Dictionary<IGH_Param, IGH_Param> paramDictionary = new Dictionary<IGH_Param, IGH_Param>();
        /// <summary>
        /// Maps parameters of the Values kind to the parameter that supplies the user-string keys
        /// to look up.
        /// </summary>
        static Dictionary<IGH_Param, IGH_Param> keyValueParamDictionary = new Dictionary<IGH_Param, IGH_Param>();

        public static void RegisterParam(IGH_Param sender, ValueListType valueListType)
        {
            // With this overload the parameter reads choices from its own data.
            RegisterParam(sender, sender, valueListType);
        }

        public static void RegisterParam(IGH_Param sender, IGH_Param dataSource, ValueListType valueListType, IGH_Param keyParam = null)
        {
            // Both checks test the same key, so only the first registration of a parameter
            // subscribes and records a source; later calls with another kind or source leave the
            // first ones in force.
            if (!paramDictionary.ContainsKey(sender))
                sender.ObjectChanged += (send, e) => FillList(send, e, valueListType);

            if (!paramDictionary.ContainsKey(sender)) paramDictionary.Add(sender, dataSource);
            // The key parameter is stored only for the Values kind, and FillList reads this entry
            // on each Values refill.
            if (keyParam != null && valueListType.Equals(ValueListType.Values))
            {
                if (!keyValueParamDictionary.ContainsKey(sender)) keyValueParamDictionary.Add(sender, keyParam);
            }
        }
       
        private static void FillList(object sender, GH_ObjectChangedEventArgs e, ValueListType valueListType)
        {
            // Only changes to the parameter's wiring start a refill; other object events are
            // ignored.
            if (e.Type != GH_ObjectEventType.Sources) return;

            IGH_Param param = (IGH_Param)sender;
            // Requires exactly one source, and that source must be an unlocked GH_ValueList, so
            // locked lists are never overwritten.
            if (!ParamHasFillableList(param)) return;

            IGH_Param sourceParam = paramDictionary[param];

            List<string> keySet = new List<string>();
            switch (valueListType)
            {
                case ValueListType.Keys:
                    GetKeys(sourceParam, ref keySet);
                    break;
                case ValueListType.Values:
                    IGH_Param keyParam = keyValueParamDictionary[param];
                    GetValues(sourceParam, keyParam, ref keySet);
                    break;
                case ValueListType.DimStyles:
                    // Deleted entries in the Rhino tables are skipped here and in the layer, hatch
                    // pattern and linetype branches.
                    keySet.AddRange(RhinoDoc.ActiveDoc.DimStyles.Where(dimStyle => !dimStyle.IsDeleted).Select(dimStyle => dimStyle.Name));
                    break;
                case ValueListType.Layers:
                    keySet.AddRange(RhinoDoc.ActiveDoc.Layers.Where(layer => !layer.IsDeleted).Select(l => l.FullPath.RemoveFileNameFromLayer()));
                    break;
                case ValueListType.Materials:
                    // Render materials are listed by name with no filtering.
                    keySet.AddRange(RhinoDoc.ActiveDoc.RenderMaterials.Select(mat => mat.Name));
                    break;
                case ValueListType.BlockDefinitions:
                    GetAllComponentNames(ModelComponentType.InstanceDefinition, ref keySet);
                    break;
                case ValueListType.ColorSources:
                    GetColorSources(ref keySet);
                    break;
                case ValueListType.MaterialSources:
                    // The same four sources as ColorSources minus "Material", leaving Layer,
                    // Object and Parent in sorted order.
                    GetColorSources(ref keySet);
                    keySet.Remove("Material");
                    break;
                case ValueListType.HatchPatterns:
                    // An empty hatch pattern table is first seeded with nine Rhino default
                    // patterns, so this list has entries to show.
                    if (RhinoDoc.ActiveDoc.HatchPatterns.Count == 0) LoadDefaultHatches();
                    keySet.AddRange(RhinoDoc.ActiveDoc.HatchPatterns.Where(hatchPattern => !hatchPattern.IsDeleted).Select(hatchPattern => hatchPattern.Name));
                    break;
                case ValueListType.TextJustification:
                    GetJustifications(ref keySet);
                    break;
                case ValueListType.Names:
                    GetNames(sourceParam, ref keySet);
                    break;
                case ValueListType.Types:
                    GetTypes(ref keySet);
                    break;
                case ValueListType.BakeSettingOptions:
                    // Lists the member names of the ResolveDuplicateNameMethod enum.
                    keySet.AddRange(Enum.GetValues(typeof(ResolveDuplicateNameMethod)).Cast<ResolveDuplicateNameMethod>().Select(x => x.ToString()));
                    break;
                case ValueListType.Linetypes:
                    foreach (var lineType in RhinoDoc.ActiveDoc.Linetypes)
                    {
                        if (lineType.IsDeleted)
                            continue;
                        keySet.Add(lineType.Name);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(valueListType), valueListType, null);
            }

            // Each string becomes both the item's name and, wrapped in double quotes, its
            // expression, so the list outputs the text itself; for example, Layer gets the
            // expression "Layer" with the quotes included.
            var valueListItems = keySet.Select(key => new GH_ValueListItem(key, "\"" + key + "\"")).ToList();

            // The source count was checked above, so index 0 exists.
            var vl = param.Sources[0] as GH_ValueList;
            if (vl == null) return;

            // All old items are replaced by the new set.
            vl.ListItems.Clear();
            vl.ListItems.AddRange(valueListItems);
            ResetValueList(vl);
        }

        static void GetKeys(IGH_Param sourceParam, ref List<string> keySet)
        {
            // The cast throws InvalidCastException if the source's data is not a GH_Structure of
            // IGH_Goo.
            var data = (GH_Structure<IGH_Goo>)sourceParam.VolatileData;
            foreach (var path in data.Paths)
            {
                if (data.get_Branch(path).Count == 0) continue;
                foreach (var goo in data.get_Branch(path))
                {
                    if (goo == null) continue;
                    var attributes = goo.GetAttributes();
                    if (attributes == null) continue;
                    // Collects distinct user-string keys from every non-null item in every branch,
                    // skipping keys that start with "BakeName".
                    foreach (var key in attributes.GetUserStrings().AllKeys)
                    {
                        if (key.StartsWith("BakeName")) continue;
                        if (keySet.Contains(key)) continue;
                        keySet.Add(key);
                    }
                }
            }

            // Keys are sorted alphabetically, and an empty result is replaced by a single
            // placeholder item, so the list always has an entry.
            keySet.Sort();
            if (keySet.Count == 0) keySet.Add("No valid keys found");
        }

        static void GetAllComponentNames(ModelComponentType componentType, ref List<string> nameSet, bool ActiveOnly = false)
        {
            // Names are sorted, and a placeholder is added when none are found.
            nameSet.AddRange(GlobalModelReference.GetAllComponentNames(componentType, false));
            nameSet.Sort();
            if (nameSet.Count == 0) nameSet.Add("No valid Names found");
        }

        static void GetValues(IGH_Param sourceParam, IGH_Param keyParam, ref List<string> keySet)
        {
            // The HashSet drops repeated key names, and empty key strings are skipped.
            var valueKeyStrings = new HashSet<string>();
            foreach (var key in keyParam.VolatileData.AllData(true))
            {
                var keyString = key.ToString();
                if (string.IsNullOrEmpty(keyString)) continue;
                valueKeyStrings.Add(keyString);
            }

            // Values keep their first-seen order and are neither sorted nor given a placeholder.
            // For example, key "Floor" on objects holding "2", "1", "2" yields "2", "1".
            // AllData(true) skips null items.
            foreach (var goo in sourceParam.VolatileData.AllData(true))
            {
                var attributes = goo.GetAttributes();
                if (attributes == null) continue;
                foreach (var valueKey in valueKeyStrings)
                {
                    var val = attributes.GetUserString(valueKey);
                    if (string.IsNullOrEmpty(val)) continue;
                    if (!keySet.Contains(val)) keySet.Add(val);
                }
            }
        }

        static void GetNames(IGH_Param sourceParam, ref List<string> keySet)
        {
            // Follows the same pattern as GetKeys but reads each object's Name; the cast requires
            // the source data to be a GH_Structure of IGH_GeometricGoo.
            var data = (GH_Structure<IGH_GeometricGoo>)sourceParam.VolatileData;
            foreach (var path in data.Paths)
            {
                if (data.get_Branch(path).Count == 0) continue;
                foreach (var goo in data.get_Branch(path))
                {
                    if (goo == null) continue;
                    var attributes = goo.GetAttributes();
                    if (attributes == null) continue;
                    if (keySet.Contains(attributes.Name) || string.IsNullOrEmpty(attributes.Name)) continue;
                    keySet.Add(attributes.Name);
                }
            }

            keySet.Sort();
            if (keySet.Count == 0) keySet.Add("No valid Names found");
        }

        static void GetJustifications(ref List<string> keySet)
        {
            // Nine fixed names, sorted alphabetically before use.
            var justifications = new string[] { "BottomLeft", "MiddleLeft", "TopLeft", "BottomCenter", "MiddleCenter", "TopCenter", "BottomRight", "MiddleRight", "TopRight" };
            keySet.AddRange(justifications);
            keySet.Sort();
        }

        static void GetTypes(ref List<string> keySet)
        {
            // Fixed type names, added in the order written without sorting.
            var types = new string[] { "Point", "Curve", "Arc", "Circle", "Ellipse", "Line", "Polyline", "Brep", "Surface", "Polysurface", "Extrusion", "Block", "Text", "TextDot", "Dimension", "LinearDimension", "AngularDimension", "RadialDimension", "Hatch", "Leader" };
            keySet.AddRange(types);
        }

        static void GetColorSources(ref List<string> keySet)
        {
            // After sorting, the order is Layer, Material, Object, Parent.
            var colorSources = new string[] { "Object", "Layer", "Parent", "Material" };
            keySet.AddRange(colorSources);
            keySet.Sort();
        }

        static void LoadDefaultHatches()
        {
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Dash);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Grid);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Grid60);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Hatch1);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Hatch2);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Hatch3);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Plus);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Solid);
            RhinoDoc.ActiveDoc.HatchPatterns.Add(HatchPattern.Defaults.Squares);
        }

        internal static bool ParamHasFillableList(IGH_Param param)
        {
            if (param.Sources.Count != 1) return false;
            return param.Sources[0] is GH_ValueList vl && !vl.Locked;
        }

        internal static void ResetValueList(GH_ValueList valueList)
        {
            //Resets position to keep valuelist stabily connected

            float lastWidth = valueList.Attributes.Bounds.Width;
            // Width is measured before and after the relayout because the new item text can widen
            // or narrow the list.
            valueList.Attributes.ExpireLayout();
            valueList.Attributes.PerformLayout();
            float newWidth = valueList.Attributes.Bounds.Width;

            var valueListPivot = valueList.Attributes.Pivot;
            // Moves the pivot left by the change in width so the right edge, where the output grip
            // sits, stays in place; for example, a width change from 80 to 120 moves pivot X from
            // 300 to 260.
            valueListPivot = new System.Drawing.PointF(valueListPivot.X - (newWidth - lastWidth), valueListPivot.Y);
            valueList.Attributes.Pivot = valueListPivot;
            // Passing true starts a new solution so the refilled list's value reaches downstream
            // objects.
            valueList.ExpireSolution(true);
        }
    }
}
