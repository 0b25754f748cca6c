/*
 * Carries the non-geometric side of an object: a Rhino ObjectAttributes instance, a SelreTo layer,
 * a linetype, a render material and the path of the file it came from. Instances are built empty,
 * copied, captured from a RhinoObject through the document's SelreToModel tables, or built from
 * key/value user strings. Grasshopper casting copies attributes in from another SelreToData, from
 * ObjectAttributes or from referenced geometry in the active document, and casts out only to
 * ObjectAttributes. SyncToDocument pushes the layer and the material into a target document and
 * rewrites the attribute indices before baking. ToJSON and FromJSON round-trip the user strings
 * and the layer full path through a flat string dictionary.
 */
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;

using System;
using Rhino.Render;
using RhinoLinetype = Rhino.DocObjects.Linetype;

using System.Collections.Generic;
using Newtonsoft.Json;
using SelreTo.Utilities;
using System.Drawing;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace SelreTo.Types
{
    [Serializable]
    public class SelreToData : ISelreToAttObject, IGH_Goo, GH_ISerializable
    {
        #region Properties

        /// <summary>
        /// Usually an owned copy; InheritAttributes with shallowCopy set shares the caller's
        /// instance instead.
        /// </summary>
        public ObjectAttributes Attributes { get; set; }
        public SelreToLayer Layer { get; set; }
        internal SelreToModelComponent<RhinoLinetype> Linetype { get; set; }
        /// <summary>
        /// Null when the source object had no material, i.e. MaterialIndex was -1; GetColor and
        /// SyncToDocument test for this.
        /// </summary>
        internal RenderMaterial renderMaterial;



        /// <summary>
        /// Display color resolved from the source document at capture time; only the RhinoObject
        /// constructor and the copy constructor set it.
        /// </summary>
        internal System.Drawing.Color RememberedReferenceColor { get; }

        /// <summary>
        /// Saved path of the source document, or its template file when the document has no path;
        /// ToJSON writes it under SourceModel.
        /// </summary>
        private string sourceFilePath { get; }

        #endregion





        #region Standard Methods
        public override string ToString()
        {
            return "selreTo Attributes";
        }
        #endregion
        #region Standard Constructors

        public SelreToData()
        {
            Attributes = new ObjectAttributes();
            Layer = new SelreToLayer();
            Linetype = new SelreToModelComponent<RhinoLinetype>();
        }

        public SelreToData(RhinoDoc rhinoDoc)
        {
            // Only the source path is set here; attributes, layer and linetype remain null.
            sourceFilePath = rhinoDoc.Path ?? rhinoDoc.TemplateFileUsed;
        }

        public SelreToData(SelreToData attributes)
        {
            // Attributes are duplicated, while the layer, linetype and material are shared
            // references with the source.
            Attributes = attributes.Attributes.Duplicate();
            Layer = attributes.Layer;
            Linetype = attributes.Linetype;
            RememberedReferenceColor = attributes.RememberedReferenceColor;
            renderMaterial = attributes.renderMaterial;
            sourceFilePath = attributes.sourceFilePath;
        }
        public SelreToData(RhinoObject rhinoObject, RhinoDoc rhinoDoc)
        {
            SelreToModel selreToModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

            Attributes = rhinoObject.Attributes.Duplicate();
            // Layer and linetype are looked up in the model's tables using the Rhino table entries
            // at the attribute indices; the cast gives null if the layer match is not a
            // SelreToLayer.
            Layer = selreToModel.LayerTable.GetMatch(rhinoDoc.Layers.FindIndex(Attributes.LayerIndex)) as SelreToLayer;
            Linetype = selreToModel.LineTypeTable.GetMatch(rhinoDoc.Linetypes.FindIndex(Attributes.LinetypeIndex));

            RememberedReferenceColor = rhinoObject.Attributes.DrawColor(rhinoDoc);
            // -1 means no material is assigned, so renderMaterial stays null.
            if (!(rhinoObject.Attributes.MaterialIndex == -1))
            {
                renderMaterial = selreToModel.GetRenderMaterial(rhinoDoc.Materials[rhinoObject.Attributes.MaterialIndex].RenderMaterialInstanceId);
            }
            
        }
        public SelreToData(List<string> keys, List<string> values, string name, SelreToLayer layer)
        {
            Attributes = new ObjectAttributes();
            // Mismatched lists throw before any user string is written.
            if (keys.Count != values.Count) throw new ArgumentException("Number of Values does not Match Number of Keys");
            for (int i = 0; i < keys.Count; i++)
            {
                // A repeated key overwrites its earlier value, so the last occurrence wins.
                Attributes.SetUserString(keys[i], values[i]);
            }
            Attributes.Name = name;
            Layer = layer;
        }



        #endregion

        #region List Methods

        #endregion

        #region Casting methods

        public bool CastFrom(object source)
        {
            // single attributes

            switch (source)
            {
                // A SelreToData source also passes its layer and linetype, while an
                // ObjectAttributes source replaces only the attributes.
                case SelreToData sourceData:
                    InheritAttributes(sourceData);
                    return true;
                case ObjectAttributes sourceAttributes:
                    InheritAttributes(sourceAttributes);
                    return true;
            }


            // Any other source must be referenced geometry, and its attributes are read from the
            // active document rather than from the goo.
            if (source is not IGH_GeometricGoo geo || !geo.IsReferencedGeometry) return false;

            // referenced geometry
            var referencedObject = RhinoDoc.ActiveDoc.Objects.Find(geo.ReferenceID);
            // If the referenced id is not found in the active document, for example because the
            // object was deleted, the cast fails.
            if (referencedObject is null) return false;

            InheritAttributes(referencedObject.Attributes);
            return true;
        }

        public bool CastTo<T>(out T target)
        {
            // Hands out the live Attributes instance, not a copy, so edits made through the target
            // change this object.
            if (typeof(ObjectAttributes).IsAssignableFrom(typeof(T)))
            {
                target = (T)(object)Attributes;
                return true;
            }

            target = default;
            return false;
        }

        #endregion

        #region IGH_Goo

        public IGH_Goo Duplicate()
        {
            return new SelreToData(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public string IsValidWhyNot => IsValid ? string.Empty : $"This {TypeName} is not valid, but I don't know why.";
        public bool IsValid => true;

        public object ScriptVariable()
        {
            return this;
        }

        public string TypeDescription => "SelreTo Attributes";

        public string TypeName => "SelreToData";

        #endregion

        #region IO

        public bool Read(GH_IReader reader)
        {
            return true;
        }

        public bool Write(GH_IWriter writer)
        {
            return true;
        }
        #endregion

        #region Special Attribute Methods

        /// <summary>
        /// Sets Source Object Attributes in RhinoDocument to Attributes of this SelreToData
        /// </summary>
        /// <param name="rhinoDoc">target Rhino Document</param>
        public void SyncToDocument(RhinoDoc rhinoDoc, BakeSettings bakeSettings = null)
        {
            // The Safest preset is used when the caller passes no settings.
            bakeSettings ??= new BakeSettings(BakeSettingPresets.Safest);


            // A null layer, or a layer sync that returns -1, falls back to the document's current
            // layer.
            int LayerIndex = Layer?.SyncToDocument(rhinoDoc, bakeSettings) ?? -1;
            int MaterialIndex = -1;
            // The linetype index is written back unchanged; the Linetype wrapper is not synced
            // here.
            int LinetypeIndex = Attributes.LinetypeIndex;


            if (LayerIndex == -1)
            {
                LayerIndex = rhinoDoc.Layers.CurrentLayerIndex;
            }
            Attributes.LayerIndex = LayerIndex;
            // Any material index carried over from the source document is cleared; when a render
            // material is present, it is synced and assigned just below.
            Attributes.MaterialIndex = MaterialIndex;
            Attributes.LinetypeIndex = LinetypeIndex;
            if(renderMaterial is not null)
            {
                var syncedMaterial = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc).SyncRenderMaterial(this.renderMaterial, bakeSettings);
                Attributes.RenderMaterial = syncedMaterial;
            }

        }

        /// <summary>
        /// Replaces Attributes with attributes, copy of attributes is created if shallowCopy is false
        /// </summary>
        /// <param name="attributes">Attributes to take over</param>
        /// <param name="shallowCopy">If true, the original object is used, else a copy is created</param>
        public void InheritAttributes(ObjectAttributes attributes, bool shallowCopy = false)
        {
            Attributes = !shallowCopy ? attributes.Duplicate() : attributes;
        }

        /// <summary>
        /// Inherits attributes flat from an existing SelreToData
        /// </summary>
        /// <param name="selreToData">The object to inherit from</param>
        /// <param name="shallowCopy">If True, the Attributes of the provided Attributes will be used, else the Attributes will be copied.</param>
        public void InheritAttributes(SelreToData selreToData, bool shallowCopy = false)
        {
            Attributes = !shallowCopy ? selreToData.Attributes.Duplicate() : selreToData.Attributes;
            // Unlike Attributes, the layer is always copied into a new SelreToLayer, so later
            // edits to this layer don't reach the source.
            Layer = new SelreToLayer(selreToData.Layer);
            Linetype = selreToData.Linetype;
        }

        public string[] GetUserStrings() => Attributes.GetUserStrings().AllKeys;
        public string GetUserString(string key) => Attributes.GetUserString(key);
        public ObjectAttributes GetObjectAttributes() => Attributes;
        public string GetFullPath() => Layer is not null ? Layer.FullPath : null;
        public SelreToData GetSelreToData() => this;
        /// <summary>
        /// Resolves the displayed color from the attribute color source: layer color, object color,
        /// or the base color of the render material converted to physically based. A parent source
        /// or a missing material returns default, which is Color.Empty.
        /// </summary>
        public Color GetColor()
        {
            switch (Attributes.ColorSource)
            {
                case ObjectColorSource.ColorFromLayer:
                    return Layer.Color;
                case ObjectColorSource.ColorFromObject:
                    return Attributes.ObjectColor;
                case ObjectColorSource.ColorFromMaterial:
                    if (renderMaterial is null) break;
                    var convertedMaterial = renderMaterial.ConvertToPhysicallyBased(RenderTexture.TextureGeneration.Skip);
                    return convertedMaterial.BaseColor.AsSystemColor();
                case ObjectColorSource.ColorFromParent:
                    break;
                default:
                    // Values other than the four handled color sources throw.
                    throw new ArgumentOutOfRangeException();
            }

            return default;
        }

        #endregion

        public string GetSourceFile()
        {
            return sourceFilePath;
        }

        #region Serialization

        /// <summary>
        /// Flattens to a single JSON object of strings, e.g.
        /// {"Type":"Wall","SourceModel":"...","LayerFullPath":"A::B"}; the two reserved keys are
        /// set through the indexer and overwrite user strings of the same name.
        /// </summary>
        public string ToJSON()
        {
            var valueDict = new Dictionary<string, string>();

            foreach (string key in Attributes.GetUserStrings())
            {
                valueDict.Add(key, Attributes.GetUserString(key));
            }

            valueDict["SourceModel"] = sourceFilePath;
            valueDict["LayerFullPath"] = Layer == null ? "" : Layer.FullPath;

            return JsonConvert.SerializeObject(valueDict, Formatting.None);
        }

        /// <summary>
        /// Resets this object, then reads the flat dictionary that ToJSON writes: SourceModel is
        /// dropped and not restored to sourceFilePath, LayerFullPath becomes Layer, and the
        /// remaining pairs become user strings.
        /// </summary>
        public void FromJSON(string json)
        {
            Attributes = new ObjectAttributes();
            Layer = null;

            string modifiedJson = json;
            SelreToModel selreToModel = null;
            
            // Input that is itself a quoted JSON string, i.e. an object literal with escaped inner
            // quotes wrapped in outer quotes, is unescaped and stripped of the outer quotes before
            // parsing.
            if (modifiedJson.StartsWith("\""))
            {
                modifiedJson =  Regex.Unescape(modifiedJson);
                modifiedJson = modifiedJson.Substring(1, modifiedJson.Length - 2);
            }

            var valueDict = GetValueDict(modifiedJson);

            // Removed only when non-empty; an empty SourceModel stays in the dictionary and is
            // written back as a user string, and the same holds for an empty LayerFullPath.
            if (valueDict.TryGetValue("SourceModel", out var sourceModel) && !string.IsNullOrEmpty(sourceModel))
            {
                valueDict.Remove("SourceModel");
            }

            if (valueDict.TryGetValue("LayerFullPath", out var layerFullPathValue) && !string.IsNullOrEmpty(layerFullPathValue))
            {
                // With no model, the layer is built from its path alone and not matched against
                // any document.
                if (selreToModel is null)
                {
                    Layer = new SelreToLayer(valueDict["LayerFullPath"]);
                }
                else
                {
                    string LayerFullPath = valueDict["LayerFullPath"];
                    // With a model, the path is matched to an existing document layer whose
                    // wrapper comes from the layer table; an unmatched path falls back to a
                    // path-only layer.
                    var layerIndex = selreToModel.rhinoDocument.Layers.FindByFullPath(LayerFullPath, -1);
                    if (layerIndex != -1)
                    {
                        var layer = selreToModel.rhinoDocument.Layers.FindIndex(layerIndex);
                        Layer = (SelreToLayer)selreToModel.LayerTable.GetMatch(layer);
                    }
                    else Layer = new SelreToLayer(LayerFullPath);
                }
                valueDict.Remove("LayerFullPath");
            }
            
            foreach (var item in valueDict)
            {
                Attributes.SetUserString(item.Key, item.Value);
            }
            


        }

        /// <summary>
        /// Top-level properties become string pairs, and nested objects or arrays are stored as
        /// their JSON text; input that can't be parsed gives an empty dictionary.
        /// </summary>
        private Dictionary<string, string> GetValueDict(string json)
        {
            var valueDict = new Dictionary<string, string>();
            var jsonObject = DeserializeToObject(json);

            if (jsonObject is null) return valueDict;

            var items = jsonObject.Children().ToList();


            foreach (var item in items)
            {
                if (item is not JProperty prop) continue; // skip if item has no prop
                valueDict.Add(prop.Name, prop.Value.ToString()); // add item to return dict
            }
            
            return valueDict;
        }

        /// <summary>
        /// Returns a JObject or null, and never throws.
        /// </summary>
        private JObject DeserializeToObject(string json)
        {
            
            try
            {
                var deserializeObject = JsonConvert.DeserializeObject(json);
                switch (deserializeObject)
                {
                    case JObject jsonObject:
                        return jsonObject;
                    case JArray jsonArray:
                        var jsonObjectGenerated = new JObject();
                        // Arrays are wrapped under an "array" key so callers always get an object;
                        // e.g. [1,2] becomes {"array":[1,2]} and ends up as one user string.
                        jsonObjectGenerated.Add("array", jsonArray);
                        return jsonObjectGenerated;
                }
                
                // Other results, such as a bare value or null, go through a typed JObject parse,
                // and any exception it raises ends in the catch below.
                return JsonConvert.DeserializeObject<JObject>(json);
            }
            catch
            {
                return null;
            }
            
        }
        #endregion
    }
}
