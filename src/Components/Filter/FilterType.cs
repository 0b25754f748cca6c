/*
 * Filters a list of geometry by object type into included and excluded lists, passing along the
 * base class's return-nulls and invert settings. The type input gets an auto-filled value list
 * derived from the geometry input. Once both outputs are written, FilterParallelStreams is handed
 * the original list and the included items.
 */
using SelreTo.Components.Params;
using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Filter
{
    public class Component_FilterType : SelreToFilterComponent
    {
        public Component_FilterType() : base("Filter by Type", "FilterType", "Filter objects by their Object Type.", "selreTo", "02 Filter")
        {

        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // The "*" default keeps GetData succeeding when the type input is left unconnected.
            pManager.AddTextParameter("Object Type", "[]T", "Object Type to match. Connect ValueList for possible types.", GH_ParamAccess.item, "*");
            pManager.AddParameter(new Param_ExtendedGeometry(), "Geometry", "G", "Geometry to Filter", GH_ParamAccess.list);
            // Needs both inputs registered first, since it indexes Params.Input[0] and
            // Params.Input[1].
            AutoFillValueList.RegisterParam(Params.Input[0], Params.Input[1], AutoFillValueList.ValueListType.Types);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Excluded is output 0 and Included is output 1; SolveInstance relies on this order.
            pManager.Register_GenericParam("Excluded Geometry", "Ex", "Objects that did not pass filter criteria.", GH_ParamAccess.list);
            pManager.Register_GenericParam("Included Geometry", "G", "Objects matching filter criteria", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this.inputsAreValid)
                return;

            var objects = new List<IGH_GeometricGoo>();

            // No geometry means this iteration exits and leaves the outputs unset.
            if (!DA.GetDataList(1, objects))
                return;

            string type = string.Empty;

            if (!DA.GetData(0, ref type))
                return;

            // Returns the matches, and the non-matching items come back through the excluded out
            // parameter.
            List<IGH_GeometricGoo> included = SelreTo.Utilities.Filter.FilterGeoGoo(objects, SelreTo.Utilities.Filter.FilterType.Type, type, out var excluded, false, base.ReturnNulls, base.Invert);

            DA.SetDataList(1, included);
            DA.SetDataList(0, excluded);

            // Runs after the outputs are set, with the unfiltered list and its included subset.
            this.FilterParallelStreams(objects, included, DA);
        }

        protected override Bitmap Icon
        {
            get { return Properties.Resources.ef_Filter_by_Type; }
        }

        public override Guid ComponentGuid => new Guid("8F3DB753-D59C-4B9D-89E1-CEF927AD5F0F");
    }
}
