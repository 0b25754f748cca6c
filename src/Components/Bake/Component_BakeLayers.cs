/*
 * Adds or updates a single layer in the active Rhino document. Nothing happens until the Bake
 * button is pressed or the Bake input is true. The Layers input is then converted to a
 * SelreToLayer and synced to the document with Bulldoze settings, and a negative result becomes a
 * warning.
 */
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using SelreTo.Components.Params;
using SelreTo.Types;
using SelreTo.Utilities;
using Rhino;
using System;

namespace SelreTo.Components.Bake
{
    public class Component_BakeLayers : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.quarternary;

        public Component_BakeLayers()
          : base("Bake Layers", "BkLay",
              "Bake Layers to Rhino",
              "selreTo", "06 Bake")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Layer(), "Layers", "L", "Object Layers.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Bake", "B", "Bake Layers", GH_ParamAccess.item, false);
            pManager[1].Optional = true;
        }

        public override void CreateAttributes()
        {
            m_attributes = new Types.Components.ComponentButton(this, "Bake");
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool shouldBake = false;
            DA.GetData(1, ref shouldBake);
            // Either the button or the Bake input is enough to trigger the bake.
            if (!IsButtonActive && !shouldBake) return;

            object obj = null;
            // The input is read by its name and as a plain object, so
            // Utilities.Attributes.GetSelreToLayerFromGeneric receives whatever was connected.
            DA.GetData("Layers", ref obj);
            var layer = Utilities.Attributes.GetSelreToLayerFromGeneric(obj);

            // Bake settings will be set to full bulldoze until further notice
            var result = layer.SyncToDocument(RhinoDoc.ActiveDoc, new BakeSettings(BakeSettingPresets.Bulldoze));
            // A negative value from SyncToDocument is treated as failure and reported with the
            // layer's name; other values produce no message.
            if (result < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Could not add layer '{layer.Name}'");
            }
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Bake_Layers;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("3B638F29-566A-45FA-802E-A92D0D64A8DF"); }
        }
    }
}
