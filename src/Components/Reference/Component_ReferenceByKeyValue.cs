/*
 * References objects in a Rhino document whose attribute key/value pairs match the given keys and
 * values. It fetches every object that FilterSettings allows, as ghosts or full geometry, and then
 * narrows them with Filter.ByKeyValue. Both list inputs default to "*". The key and value inputs
 * are linked to auto-filled value lists, and the value list is also tied to the key input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using SelreTo.Interaction;

namespace SelreTo.Components.Reference
{
    public class Component_ReferenceByKeyValue : SelreToReferenceComponent
    {
        public Component_ReferenceByKeyValue() 
            : base("Reference by Key/Value", "RefKV",
                "Reference objects based on Key/Value pairs",
                "selreTo", "01 Reference")
        {
            // The two base inputs can be preceded by one extra input; when _hasFilePaths is set,
            // keys and values shift to indices 1 and 2.
            BaseNumberOfInputs = 2;
            MaxNumberOfInputs = 3;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects.", GH_ParamAccess.list, "*");
            pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects.", GH_ParamAccess.list, "*");
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {

            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
            
            // This is registered here because the calls reference Params.Output[0], which exists
            // only after the output above has been added.
            AutoFillValueList.RegisterParam(Params.Input[0], 
                Params.Output[0], AutoFillValueList.ValueListType.Keys, null);
            AutoFillValueList.RegisterParam(Params.Input[1], Params.Output[0], 
                AutoFillValueList.ValueListType.Values, Params.Input[0]);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);
            // The entry's tick comes from the stored "ignoreCase" value, which defaults to true,
            // and clicking the entry calls OnMenuClickIgnoreCase.
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!_validInputs) { return; }
            AssignRhinoDoc(ref _rhinoDoc, DA);

            var keys = new List<string>();
            var vals = new List<string>();

            // The return values are not checked; an unconnected input supplies its "*" default.
            DA.GetDataList(_hasFilePaths ? 1 : 0, keys);
            DA.GetDataList(_hasFilePaths ? 2 : 1, vals);

            var objects = Utilities.Reference.GetObjectsAsGeoGoo(_rhinoDoc, FilterSettings, UseGhostGeometry);

            // The whole key and value lists are passed to ByKeyValue, so how keys pair with values
            // is decided there, with matching governed by CaseSensitive.
            objects = Utilities.Filter.ByKeyValue(objects, keys, vals, out _, CaseSensitive, false);

            DA.SetDataList(0, objects);
        }

        protected override Bitmap Icon { get => Properties.Resources.ef_Reference_by_Key_Value; }
        public override Guid ComponentGuid { get => new Guid("FEBB015C-BCF2-41C9-BBF9-BC5B8C8CFA63"); }
    }
}
