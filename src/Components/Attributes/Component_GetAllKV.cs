using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Lists the user text of attributes or attributed geometry. The bake name is kept apart from
    /// the other keys.
    /// </summary>
    public class Component_GetAllKV : SelreToComponent
    {
        public Component_GetAllKV()
          : base("Get All Keys/Values", "GetKV", 
                "Get all Keys, Values, and BakeName from Attributes", 
                "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.secondary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Attributes or Attributed Geometry", "A", 
                "Attributes or Attributed Geometry", GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Keys", "K", "Keys", GH_ParamAccess.list);
            pManager.Register_StringParam("Values", "V", "Values", GH_ParamAccess.list);
            pManager.Register_StringParam("BakeName", "B", "Bake Name", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Grasshopper.Kernel.Types.IGH_Goo? rhinoGoo = null;
            if (!DA.GetData(0, ref rhinoGoo)) return;

            ObjectAttributes attributes = Utilities.Attributes.GetAttributes(rhinoGoo);

            // The bake name is a single value, but it is wrapped in a one-item list to match the
            // list output.
            var bakeNames = new List<string>() { Utilities.Attributes.GetBakeName(attributes) };
            var keys = new List<string>();
            var values = new List<string>();

            foreach (var key in attributes.GetUserStrings().AllKeys)
            {
                // Avoid BakeName which will be separated in the output
                if (key.Equals("BakeName") || key.StartsWith("BakeName("))
                {
                    continue;
                }
                keys.Add(key);
                // Added right after its key, so keys and values stay paired by index.
                values.Add(attributes.GetUserString(key));
            }

            DA.SetDataList(0, keys);
            DA.SetDataList(1, values);
            DA.SetDataList(2, bakeNames);
        }
        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Get_All_Keys_Values;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("B3A1317D-4E0C-43A1-B3A5-200F8B81D8EA");
    }
}
