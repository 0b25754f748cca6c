/*
 * Filters a list of geometry by object name into included and excluded lists, passing along the
 * base class's return-nulls and invert settings. The name input gets an auto-filled value list
 * built from the geometry input. After both outputs are written, FilterParallelStreams receives
 * the original list and the included items.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Filter
{
    public class Component_FilterName : SelreToFilterComponent
    {
        public Component_FilterName() : base("Filter By Name", "FilterName", "Filter Objects by their Name", "selreTo", "02 Filter")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Defaults to "*", so GetData still succeeds when nothing is connected.
            pManager.AddTextParameter("Name", "[]N", "Name to match with referenced objects", GH_ParamAccess.item, "*");
            pManager.AddParameter(new Param_ExtendedGeometry(), "Geometry", "G", "Geometry to Filter", GH_ParamAccess.list);
            // Placed after both inputs exist, because it indexes Params.Input[0] and
            // Params.Input[1].
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[1], AutoFillValueList.ValueListType.Names);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Registration order fixes the indices: Excluded is 0 and Included is 1.
            pManager.Register_GenericParam("Excluded Geometry", "Ex", "Objects that did not pass filter criteria.", GH_ParamAccess.list);
            pManager.Register_GenericParam("Included Geometry", "G", "Objects matching filter criteria", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.inputsAreValid)
                return;

            var objects = new List<IGH_GeometricGoo>();//GenericObject will hold both Hosts and NonHosts

            // Stops this iteration without output when the geometry list is missing or empty.
            if (!DA.GetDataList(1, objects))
                return;

            string name = String.Empty;

            if (!DA.GetData(0, ref name))
                return;

            // Included items are returned, and the rest come back through the excluded out
            // parameter.
            List<IGH_GeometricGoo> included = SelreTo.Utilities.Filter.FilterGeoGoo(objects, SelreTo.Utilities.Filter.FilterType.Names, name, out var excluded, false, base.ReturnNulls, base.Invert);

            DA.SetDataList(1, included);
            DA.SetDataList(0, excluded);

            // Called after both outputs are set, with the full list and the included subset.
            this.FilterParallelStreams(objects, included, DA);
        }
        protected override Bitmap Icon
        {
            get { return Properties.Resources.ef_Filter_by_Name; }
        }

        public override Guid ComponentGuid => new Guid("1706A906-CF60-4290-A458-4BD7D7DE5AB6");
    }
}
