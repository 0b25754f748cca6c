/*
 * Looks up user attribute values for a list of keys on either referenced geometry or selreTo
 * attributes, with a context-menu option to ignore key case. The key input receives an auto-filled
 * value list that is registered together with the geometry input. The lookup itself is done by a
 * shared attributes helper. When that helper returns null, a single null is output instead of a
 * list.
 */
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SelreTo.Components.Attributes
{
    public class Component_GetUserValue : SelreToComponent
    {
        public Component_GetUserValue()
            : base
            ("Get User Value", "GetUV",
            "Returns a User Attributes value corresponding to a User Attributes key." +
            "Works on either referenced geometry or SelreTo Attributes",
            "selreTo", "03 Attributes")
        { }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry or attributes to evaluate", GH_ParamAccess.item);
            pManager.AddTextParameter("Key", "[]K", "Key(s) to return Value for. Connect ValueList for possible keys.", GH_ParamAccess.list);
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Values", "V", "Values associated with Keys");
        }

        internal override void RegisterAutoFills()
        {
            // The key input is the list's target, and the geometry input is passed as the second
            // argument.
            AutoFillValueList.RegisterParam(
              Params.Input[1],
              Params.Input[0],
              AutoFillValueList.ValueListType.Keys);
        }
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            GH_DocumentObject.Menu_AppendSeparator(menu);
            // The item's check state comes from the stored ignoreCase value, which defaults to
            // true when it was never set.
            GH_DocumentObject.Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }
        /// <summary>
        /// The body is empty and the base implementation is not called, so nothing from the base
        /// runs before solving.
        /// </summary>
        protected override void BeforeSolveInstance()
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            IGH_Goo iGoo = null;
            if (!DA.GetData(0, ref iGoo)) return;

            List<string> keys = new List<string>();
            // A missing geometry item or an empty key list returns before any output is set.
            if (!DA.GetDataList(1, keys)) return;

            string errorMessage = string.Empty;

            // The helper takes a case-sensitive flag, so the setting is negated: the default of
            // true gives case-insensitive matching.
            var values = SelreTo.Utilities.Attributes.GetUserValues(iGoo, keys, !GetValue("ignoreCase", true));

            if (!string.IsNullOrEmpty(errorMessage))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, errorMessage);
            }
            else if (values != null) DA.SetDataList(0, values); else DA.SetData(0, null);
        }

        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Get_User_Value;

        public override Guid ComponentGuid => new Guid("21D06EA1-0FCD-4728-8F2E-A4AB311D2BD0");
    }
}
