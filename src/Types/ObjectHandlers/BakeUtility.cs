using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using SelreTo.Utilities;

namespace SelreTo.Types.ObjectHandlers
{
    /// <summary>
    /// Collects bake-ready goos from the visitors below, then bakes them in order; entry i of
    /// _bakeReadyGoos is baked with the attributes paired to selreToDatas[i].
    /// </summary>
    class BakeUtility : ObjectCourier
    {
        private RhinoDoc _targetDoc;
        private List<IGH_BakeAwareData> _bakeReadyGoos = new List<IGH_BakeAwareData>();
        private List<(IGH_GeometricGoo, SelreToData)> _bakeReadyTuples = new List<(IGH_GeometricGoo, SelreToData)>();

        /// <summary>
        /// Ghost source files are opened once as headless documents, keyed by file path, and
        /// disposed after all goos are baked.
        /// </summary>
        private Dictionary<String, RhinoDoc> _rhinoDocDictionary = new Dictionary<string, RhinoDoc>();

        /// <summary>
        /// This is the main public facing API for selreTo to bake a list of IGH Geometery (Rhino Geometry Goo) and Attributes (SelreToData) into Rhino
        /// It processes the list of Goo and attributes to differentiate between geometry, blocks, dimGeo, etc.
        /// It also handles updating the Rhino Document with the necessary layers and dimStyles prior to baking geometry
        /// </summary>
        /// <typeparam name="T">Generic Geometric Container. Generally speaking this will be an EFGeometricGoo of some kind</typeparam>
        /// <param name="rhinoDoc">The Rhino Document to bake into</param>
        /// <param name="geometricGoos">A list of geometric Goo matching to number of Attributes</param>
        /// <param name="selreToDatas">A list of SelreToData</param>
        /// <param name="bakeName"> Optional parameter that overrides the bake name provided in the SelreToData</param>
        /// <param name="bakeSettings">Optional paraameter that overrides the settings used for a bake operations</param>
        /// <param name="overwriteBakeNames">Optional parameter that can overwrite previous bakes that share the same bakeName</param>
        /// <returns>Returns a list of baked guids</returns>
        public List<Guid> Bake<T>(RhinoDoc rhinoDoc, List<T> geometricGoos, List<SelreToData> selreToDatas,
    string bakeName = "", BakeSettings bakeSettings = null, bool overwriteBakeNames = true)
    where T : IGH_GeometricGoo
        {
            List<Guid> bakedGuids = new List<Guid>();
            // Inputs that are equal share one copy, so shared attributes are synced once and the
            // caller's SelreToData is never modified.
            Dictionary<SelreToData, SelreToData> distinctDataDict = new Dictionary<SelreToData, SelreToData>(); // Maps original to merged for consistent bakeName
            HashSet<SelreToData> mergedDataSet = new HashSet<SelreToData>(); // Only processed merged objects

            _targetDoc = rhinoDoc;
            BakeSettings = bakeSettings;

            // An empty attribute list is allowed and means every goo gets the same generated data;
            // otherwise the counts must match.
            if (selreToDatas.Count > 0)
            {
                if (geometricGoos.Count != selreToDatas.Count)
                {
                    throw new ArgumentException($"There must be an equal number of objects and attributes.");
                }
            }
            RhinoObject[] existingObjects = Array.Empty<RhinoObject>();

            if (selreToDatas.Count == 0)
            {
                // One SelreToData carrying bakeName is shared by every goo. The caller's list is
                // filled in place so that selreToDatas[i] lines up with goo i.
                SelreToData tempSelreToData = new SelreToData();
                tempSelreToData.Attributes.SetUserString("BakeName", bakeName);
                selreToDatas.AddRange(geometricGoos.Select(geoGoo => tempSelreToData));

                distinctDataDict.Add(tempSelreToData, tempSelreToData);
                mergedDataSet.Add(tempSelreToData); // <-- add this so it'll be synced
            }
            else
            {
                foreach (SelreToData geoData in selreToDatas)
                {
                    if (distinctDataDict.ContainsKey(geoData))
                        continue;

                    SelreToData newGeoData = new SelreToData(geoData);

                    if (!string.IsNullOrEmpty(bakeName))
                    {
                        // Every key containing "BakeName" is cleared first, so the override
                        // replaces all earlier bake-name keys rather than sitting beside them.
                        foreach (string s in geoData.Attributes.GetUserStrings().AllKeys)
                        {
                            if (s.Contains("BakeName"))
                                newGeoData.Attributes.SetUserString(s, null);
                        }
                        newGeoData.Attributes.SetUserString("BakeName", bakeName);
                    }

                    distinctDataDict.Add(geoData, newGeoData);
                    mergedDataSet.Add(newGeoData);
                }
            }


            // Earlier bakes are collected before anything new is baked, so the new objects are not
            // among them. They are deleted only at the end, so a failed bake leaves them in place.
            if (overwriteBakeNames)
            {
                existingObjects = Utilities.Bake.GetExistingObjects(rhinoDoc, bakeName);
            }


            //The Editor Document from any SelreTo Document should already have instance definitions and dimstyles loaded, which will be added to when baking geometry
            //The SelreTo Doc doesn't contain the geometry but we sync all layers/instanceDefs/dimStyles to make sure everything is in order before baking
            foreach (var mergedData in mergedDataSet)
            {
                // Layers, block definitions and dim styles must exist in the target before the
                // goos are processed and baked, since both refer to them.
                mergedData.SyncToDocument(rhinoDoc, bakeSettings);
            }

            foreach (T geometricGoo in geometricGoos)
            {
                Utilities.Bake.CheckGeometricGooIsValid(geometricGoo);
                ProcessGeometricGoo(geometricGoo);
            }

            if (geometricGoos.Count != selreToDatas.Count)
            {
                throw new Exception("Geometry could not be resolved.");
            }

            //Bake everything
            Guid newGuid = new Guid();
            // Relies on each goo adding exactly one entry to _bakeReadyGoos, in input order, so
            // that index i matches selreToDatas[i].
            for (int i = 0; i < _bakeReadyGoos.Count; i++)
            {
                // new Guid() is Guid.Empty. The attributes object may be shared by several goos,
                // so its id is reset before each bake instead of carrying the previous one.
                newGuid = new Guid();
                distinctDataDict[selreToDatas[i]].Attributes.ObjectId = newGuid;

                var result = _bakeReadyGoos[i].BakeGeometry(_targetDoc, distinctDataDict[selreToDatas[i]].Attributes,
                    out newGuid);

                if (newGuid != Guid.Empty & result)
                {
                    bakedGuids.Add(newGuid);
                }
                else
                {
                    throw new Exception($"selreTo could not bake an object: {_bakeReadyGoos[i]}");
                }
            }
            // Manifested ghosts may still refer to their source documents, so these are disposed
            // only after every goo is baked.
            foreach (RhinoDoc sourceDoc in _rhinoDocDictionary.Values)
                sourceDoc.Dispose();
            _rhinoDocDictionary.Clear();

            var userName = System.Environment.UserName;
            var date = DateTime.UtcNow;
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // UtcNow is paired with the universal sortable pattern, which marks the time as UTC.
            var formattedDate = date.ToString(culture.DateTimeFormat.UniversalSortableDateTimePattern);
            string filePath = Grasshopper.Instances.ActiveCanvas.Document.FilePath;
            filePath = string.IsNullOrEmpty(filePath) ? "Unnamed File" : filePath;



            // Iterate through the objects found with the specified bake id
            foreach (var guid in bakedGuids)
            {
                var rhObj = rhinoDoc.Objects.FindId(guid);
                // Objects not found in rhinoDoc are skipped and get no bake stamps.
                if (rhObj == null)
                    continue;

                // Store properties in user strings
                rhObj.Geometry.SetUserString("OBJECT_GUID", guid.ToString());
                rhObj.Geometry.SetUserString("BAKE_USER", userName);
                rhObj.Geometry.SetUserString("BAKE_DATE", formattedDate);
                rhObj.Geometry.SetUserString("BAKE_SCRIPT", filePath);
                rhObj.CommitChanges();
            }

            DeleteObjects(rhinoDoc, existingObjects);

            return bakedGuids;
        }

        internal void DeleteObjects(RhinoDoc rhinoDoc, RhinoObject[] existingObjects)
        {
            foreach (var rhObj in existingObjects)
            {
                // Hidden or locked objects are shown and unlocked first so the delete can remove
                // them.
                rhinoDoc.Objects.Show(rhObj, true);
                rhinoDoc.Objects.Unlock(rhObj, true);
                rhinoDoc.Objects.Delete(rhObj);
            }
        }


        /// <summary>
        /// C# switch takes the first matching case. Ghost, attributed geometry and block must come
        /// before the generic SelreToGeometricGoo cases, because a block is itself a
        /// SelreToGeometricGoo.
        /// </summary>
        public void ProcessGeometricGoo(IGH_GeometricGoo geometricGoo)
        {
            switch (geometricGoo)
            {
                case SelreToGhost efGhost:
                    Visit(efGhost);
                    return;
                case SelreToAttributedGeometry efAttGeo:
                    Visit(efAttGeo);
                    return;
                case SelreTo.Types.Blocks.SelreToBlock efBlock:
                    Visit(efBlock);
                    break;
                case SelreToGeometricGoo<GeometryBase> efGeo:
                    Visit(efGeo);
                    break;
                case SelreToGeometricGoo<AnnotationBase> efDimGeo:
                    Visit(efDimGeo);
                    break;
                case SelreToGeometricGoo<TextEntity> efTextGeo:
                    Visit(efTextGeo);
                    break;
                case SelreToGeometricGoo<LinearDimension> efLinDimGoo:
                    Visit(efLinDimGoo);
                    break;
                case SelreToGeometricGoo<AngularDimension> efAngularDimGeo:
                    Visit(efAngularDimGeo);
                    break;
                case SelreToGeometricGoo<RadialDimension> efRadDimGeo:
                    Visit(efRadDimGeo);
                    break;
                case SelreToGeometricGoo<Leader> efLeaderGeo:
                    Visit(efLeaderGeo);
                    break;
                case IGH_BakeAwareData efBakeReady:
                    if (geometricGoo is SelreToGeometricGoo<AnnotationBase> annotationGoo)
                    {
                        Visit(annotationGoo);
                    }
                    _bakeReadyGoos.Add((IGH_BakeAwareData)geometricGoo.DuplicateGeometry());
                    break;
                default:
                    throw new ArrayTypeMismatchException(
                        $"The object is type {geometricGoo.TypeName} and cannot be baked.");
            }
        }

        public void Visit(SelreToGhost efGhost)
        {
            // Ghosts are only baked when AutoManifest is on; otherwise baking stops here.
            if (!BakeSettings.AutoManifest)
                throw new ArrayTypeMismatchException(
                    "Ghost Geometry needs to be Manifested before baking, or set your Bake Settings to Auto-Manifest.");
            if (!_rhinoDocDictionary.ContainsKey(efGhost.SourceFilePath))
            {
                _rhinoDocDictionary.Add(efGhost.SourceFilePath, RhinoDoc.CreateHeadless(efGhost.SourceFilePath));
            }
            IGH_GeometricGoo newGoo = efGhost.Manifest(_rhinoDocDictionary[efGhost.SourceFilePath]);
            // The manifested goo is dispatched again so it follows the same path as any other goo.
            ProcessGeometricGoo(newGoo);
        }

        public void Visit(SelreTo.Types.Blocks.SelreToBlock efBlock)
        {
            var doc = GlobalModelReference.GetOrLoadSelreToModel(_targetDoc, false);

            if (!doc.InstanceDefinitionTable.Contains(efBlock.SelreToInstanceDefinition))
            {
                if (BakeSettings.AutoPush)
                {
                    efBlock.SelreToInstanceDefinition.SyncToDocument(_targetDoc, BakeSettings.DuplicateBlockNameMethod);
                }
                else
                {
                    throw new Exception(
                        $"selreTo could not find block Definition {efBlock.SelreToInstanceDefinition.Name}. Consider setting Auto-Push to true, or otherwise create the block definition.");
                }

                _bakeReadyGoos.Add(efBlock);
            }
            else
            {
                _bakeReadyGoos.Add(efBlock);
            }

            efBlock.SelreToInstanceDefinition.SyncToDocument(_targetDoc,
                BakeSettings.DuplicateBlockNameMethod);
        }

        /// <summary>
        /// Blocks and annotations inside the wrapper go to their own visitors. Nested wrappers are
        /// unwrapped recursively, and anything else is baked as a duplicate of the wrapper.
        /// </summary>
        public void Visit(SelreToAttributedGeometry efAttGeo)
        {
            IGH_GeometricGoo innerValue = efAttGeo.Value;
            switch (innerValue)
            {
                case SelreTo.Types.Blocks.SelreToBlock efBlock:
                    Visit(efBlock);
                    return;
                case SelreToGeometricGoo<AnnotationBase> annotationGoo:
                    Visit(annotationGoo);
                    return;

            }

            if (efAttGeo.Value is SelreToAttributedGeometry nestedEfAttGeo)
                Visit(nestedEfAttGeo);
            else
            {
                _bakeReadyGoos.Add(efAttGeo.DuplicateGeometry() as IGH_BakeAwareData);
            }
        }


        /// <summary>
        /// Modifies an SelreTo Geometric Container to have the correct Rhobjs and types for baking into Rhino.
        /// </summary>
        public void Visit<T>(SelreToGeometricGoo<T> efGeoBase) where T : GeometryBase
        {
            // A referenced block instance is rebuilt from the active document by its reference id,
            // so that its definition can be synced into the target.
            if (efGeoBase.IsReferencedGeometry && efGeoBase.Value is InstanceReferenceGeometry)
            {
                var newBlock =
                    new SelreTo.Types.Blocks.SelreToBlock(efGeoBase.ReferenceID, RhinoDoc.ActiveDoc);
                newBlock.SelreToInstanceDefinition.SyncToDocument(_targetDoc, BakeSettings);
                _bakeReadyGoos.Add(newBlock);
            }
            else if (efGeoBase is SelreTo.Types.Blocks.SelreToBlock efBlock)
            {
                Visit(efBlock);
            }
            else if (efGeoBase.Value is AnnotationBase annotationBase)
            {
                // Duplicated so that remapping the style id does not change the input annotation.
                var annotation = annotationBase.Duplicate() as AnnotationBase;

                //DimensionStyles need to be a part of the current object table to modify their linetypes
                annotation.DimensionStyleId = FindOrAddDimStyle(annotationBase.DimensionStyleId, RhinoDoc.ActiveDoc, _targetDoc, BakeSettings.DuplicateDimStyle);

                _bakeReadyGoos.Add(new SelreToGeometricGoo<AnnotationBase>(annotation));
            }
            else
            {
                _bakeReadyGoos.Add((IGH_BakeAwareData)efGeoBase.DuplicateGeometry());
            }
        }

        //DimStyles must refer back to the same textstyles, even if they're duplicates.
        //This requires all three parts (dimGeo, dimStyle, textStyle) to be generated together or sourced from the "same" doc, and then relink old references to new ones.
        public void Visit(SelreToGeometricGoo<AnnotationBase> efAnnoBase)
        {
            // Duplicated so that the input goo keeps its original style id. The style is looked up
            // in the active document and mapped into the target.
            SelreToGeometricGoo<AnnotationBase> newDim = (SelreToGeometricGoo<AnnotationBase>)efAnnoBase.DuplicateGeometry();
            newDim.Value.DimensionStyleId = FindOrAddDimStyle(efAnnoBase.Value.ParentDimensionStyle.Id, RhinoDoc.ActiveDoc, _targetDoc, BakeSettings.DuplicateDimStyle);
                _bakeReadyGoos.Add(newDim);
        }
    }
}
