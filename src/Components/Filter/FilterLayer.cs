/*
 * Filters a list of geometry by layer into included and excluded lists, passing along the base
 * class's return-nulls and invert settings. The layer input gets an auto-filled value list drawn
 * from the geometry input. After both outputs are set, FilterParallelStreams receives the
 * unfiltered list together with the included items.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SelreTo.Components.Filter
{
    public class Component_FilterLayer : SelreToFilterComponent
    {
        public Component_FilterLayer() : base("Filter By Layer", "FilterLay", "Filter Objects by their Layer", "selreTo", "02 Filter")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The default "*" means an unconnected layer input still yields a value, so GetData in
            // SolveInstance succeeds.
            pManager.AddTextParameter("Layer", "[]L", "Layer to match with referenced objects. Connect ValueList for active layers.", GH_ParamAccess.item, "*");
            pManager.AddParameter(new Param_ExtendedGeometry(), "Geometry", "G", "Geometry to Filter", GH_ParamAccess.list);
            // Must come after both inputs are added, since it indexes Params.Input[0] and
            // Params.Input[1].
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[1], AutoFillValueList.ValueListType.Layers);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Output 0 is Excluded and output 1 is Included, and SolveInstance writes to these
            // indices.
            pManager.Register_GenericParam("Excluded Geometry", "Ex", "Objects that did not pass filter criteria.", GH_ParamAccess.list);
            pManager.Register_GenericParam("Included Geometry", "G", "Objects matching filter criteria", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.inputsAreValid)
                return;

            var objects = new List<IGH_GeometricGoo>();

            // A missing or empty geometry list ends this iteration with no output.
            if (!DA.GetDataList(1, objects))
                return;

            string layerName = string.Empty;

            if (!DA.GetData(0, ref layerName))
                return;

            // The excluded list comes back through the out parameter alongside the returned
            // included list.
            List<IGH_GeometricGoo> included = SelreTo.Utilities.Filter.FilterGeoGoo(objects, SelreTo.Utilities.Filter.FilterType.Layer, layerName, out var excluded, false, base.ReturnNulls, base.Invert);

            DA.SetDataList(1, included);
            DA.SetDataList(0, excluded);

            // Runs last, with the full input list and the included subset.
            this.FilterParallelStreams(objects, included, DA);
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.ef_Filter_by_Layer; }
        }

        public override Guid ComponentGuid => new Guid("626AB3B4-358E-4223-A425-449222E78D98");
    }
}
