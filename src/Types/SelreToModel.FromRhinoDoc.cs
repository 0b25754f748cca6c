/*
 * Builds a model from a live Rhino document: the constructor creates empty component maps and a
 * geometry cache, keeps the document, stamps the read time, then calls CopyFromReference with it.
 * GetMatch finds the document component paired with a given model component.
 */
using SelreTo.Types.Blocks;
using Grasshopper.Kernel.Types;
using GH_IO;
using GH_IO.Serialization;
using Rhino;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreTo.Types
{
    internal partial class SelreToModel : IGH_Goo, GH_ISerializable
    {
        public SelreToModel(RhinoDoc rhinoDoc)
        {
            InstanceDefinitionTable = new ModelComponentMap<InstanceDefinition>();
            LayerTable = new ModelComponentMap<Layer>();
            MaterialTable = new ModelComponentMap<ModelComponent>();
            DimStyleTable = new ModelComponentMap<DimensionStyle>();
            LineTypeTable = new ModelComponentMap<Linetype>();
            HatchPatternTable = new ModelComponentMap<ModelComponent>();
            cachedGeoDict = new Dictionary<Guid, SelreToAttributedGeometry>();

            rhinoDocument = rhinoDoc;

            // The read time is taken in UTC, while the modified date is copied as-is from the
            // document's DateLastEdited.
            readTime = DateTime.UtcNow;
            sourceFileModifiedDate = rhinoDoc.DateLastEdited;
            CopyFromReference(rhinoDoc);
        }

        internal partial class ModelComponentMap<T> where T : ModelComponent
        {
            internal T GetMatch(SelreToModelComponent<T> selreToModelComponent)
            {
                // Returns null instead of throwing when the component has no entry in
                // selreToToDoc.
                return selreToToDoc.ContainsKey(selreToModelComponent) ? selreToToDoc[selreToModelComponent] : null;
            }
        }
    }
}
