/*
 * Wraps layers in a hidden Grasshopper parameter that has no icon and no Rhino picking prompts.
 * Layer values pass through unchanged. A string, plain or wrapped as GH_String, is treated as a
 * full layer path and matched against the active model's layer table. A path with no match, or any
 * string given while no Rhino document is open, becomes a new layer built from that path.
 */
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using System;
using System.Collections.Generic;

namespace SelreTo.Components.Params
{
    /// <summary>
    /// A special parameter that doesn't reside in the canvas
    /// </summary>
    public class Param_Layer : GH_PersistentParam<SelreToLayer>
    {
        #region overrides
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return null; }
        }

        public override string TypeName
        {
            get { return "Layer"; }
        }

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("{3FB43AF7-D691-4A49-9FDD-502ABB1F13F5}"); }
        }

        public Param_Layer()
                :base(new GH_InstanceDescription(
                            "selreToLayer", 
                            "Layer", 
                            "Contains Layer", 
                            "selreTo", 
                            "08 Params"))
        { }

        protected override SelreToLayer InstantiateT()
        {
            return new SelreToLayer();
        }

        protected override SelreToLayer PreferredCast(object data)
        {
            // The lookup runs first so that an existing layer is reused. A fresh layer is made
            // only when the lookup returns null.
            if(data is string s) return this.FindLayer(s) ?? new SelreToLayer(s);
            if(data is SelreToLayer l) return l;
            if(data is GH_String gs) return this.FindLayer(gs.Value) ?? new SelreToLayer(gs.Value);

            return null;
        }

        private SelreToLayer FindLayer(string fullpath)
        {
            // With no active Rhino document the search is skipped, and the caller falls back to
            // creating a new layer.
            if (RhinoDoc.ActiveDoc == null) return null;

            SelreToModel model = GlobalModelReference.ActiveModel;
            // ToArray snapshots the table before the loop. The first layer whose full path equals
            // the string wins, and the comparison is ordinal and case-sensitive.
            foreach (SelreToModelComponent<Rhino.DocObjects.Layer> layer in model.LayerTable.SelreToModelComponents.ToArray())
            {
                if ((layer as SelreToLayer).FullPath == fullpath)
                {
                    return layer as SelreToLayer;
                }
            }
            return null;
        }
        
        protected override GH_GetterResult Prompt_Singular(ref SelreToLayer value)
        {
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<SelreToLayer> values)
        {
            return GH_GetterResult.cancel;
        }
        #endregion
    }
}
