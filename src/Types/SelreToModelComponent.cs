/*
 * Wraps a Rhino model component as Grasshopper data and can push it into a RhinoDoc through
 * SyncToDocument, which registers the result in that document's live model.
 */
using System;
using System.Linq;

using Rhino;
using Rhino.DocObjects;
using Rhino.Render;
using Grasshopper.Kernel.Types;


namespace SelreTo.Types
{
    public class SelreToModelComponent<T> : GH_Goo<T> where T:ModelComponent
    {
        public SelreToModelComponent() { }
        public SelreToModelComponent(T modelComponent)
        {
            m_value = modelComponent;
        }
        /// <summary>
        /// Wraps the same component object rather than a copy.
        /// </summary>
        public override IGH_Goo Duplicate()
        {
            return new SelreToModelComponent<T>(m_value);
        }

        public override string ToString()
        {
            // Names ending in "*" lose their last two characters; for example a material named
            // "Oak *" shows as "Material:Oak".
            return Value.ComponentType.ToString() + ":" + (Value.Name.EndsWith("*") ? Value.Name.Substring(0, Value.Name.Length - 2) : Value.Name);
        }

        public override bool IsValid { get { return m_value.IsValid; } }

        public override string TypeName { get { return "SelreTo " + m_value.ComponentType.ToString(); } }

        public override string TypeDescription { get { return "SelreTo " + m_value.ComponentType.ToString(); } }
        /// <summary>
        /// Materials are looked up in the document's live model first so the same one is not added
        /// twice, and their Rhino material index is returned. Layers and instance definitions throw
        /// MissingMethodException, and all other types return -1.
        /// </summary>
        internal virtual int SyncToDocument(RhinoDoc rhinoDoc, BakeSettings bakeSettings)
        {
            SelreToModel liveModel = GlobalModelReference.GetOrLoadSelreToModel(rhinoDoc);

            switch (Value.ComponentType)
            {
                case ModelComponentType.Material:
                    // The cast through object succeeds only when T is ModelComponent itself; for
                    // any other T it throws InvalidCastException.
                    SelreToModelComponent<ModelComponent> material = (SelreToModelComponent<ModelComponent>)(object)this;

                    if (liveModel.MaterialTable.Contains(material)) return liveModel.MaterialTable.GetIndex(material);

                        int index = rhinoDoc.Materials.Add(m_value as Material);

                        // Recording the material with its new index lets the next call take the
                        // early return above instead of adding it again.
                        liveModel.MaterialTable.AddOrUpdate(Value, material, true);
                        liveModel.MaterialTable.SetIndex(material, index);

                    return index;
                case ModelComponentType.LinePattern:
                    break;
                case ModelComponentType.Layer:

                    throw new MissingMethodException("If you're seeing this, something went wrong in selreTo with baking Layer " + Value.Name);

                case ModelComponentType.Group:
                    break;
                case ModelComponentType.TextStyle:
                    break;
                case ModelComponentType.DimStyle:
                    break;
                case ModelComponentType.HatchPattern:
                    break;

                case ModelComponentType.InstanceDefinition:

                    throw new MissingMethodException("If you're seeing this, something went wrong in selreTo with pushing Definition " + Value.Name);

                case ModelComponentType.RenderLight:
                    break;
                case ModelComponentType.ModelGeometry:
                    break;
                case ModelComponentType.HistoryRecord:
                    break;
                case ModelComponentType.Mixed:
                    break;
                default:
                    break;
            }
            return -1;
        }
    }
}
