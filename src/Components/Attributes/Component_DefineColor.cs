using SelreTo.Interaction;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using System;
using System.Drawing;
using System.Linq;

namespace SelreTo.Components.Attributes
{
    /// <summary>
    /// Wraps a colour together with an ObjectColorSource, so downstream code knows where the colour
    /// should come from.
    /// </summary>
    public class Component_DefineColor : SelreToComponent
    {
        /// <summary>
        /// Initializes a new instance of the Component_DefineColor class.
        /// </summary>
        public Component_DefineColor()
          : base("Define Color", "Color", 
                "Define Color", "selreTo", "03 Attributes")
        {
        }
        public override GH_Exposure Exposure => GH_Exposure.primary;
        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddColourParameter("Color", "C", "Layer Color", GH_ParamAccess.item);
            pManager.AddTextParameter("Source", "[]S", "Source of Color (Object, Layer, Parent or Material). Connect ValueList for color sources.", GH_ParamAccess.item, "object");
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            // Must run after Source is added, since it reads Params.Input[1].
            RegisterAutoFills();
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.RegisterParam(new Param_GenericObject(), "Color", "C", "Color with source information", GH_ParamAccess.item);
        }
        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[1], AutoFillValueList.ValueListType.ColorSources);
        }
        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        /// <param name="DA">The DA object is used to retrieve from inputs and store in outputs.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            Color c = new Color();
            // The return value is ignored. With no colour connected, c stays the default empty
            // Color.
            DA.GetData("Color", ref c);
            string sourceString = "";
            if (!DA.GetData("Source", ref sourceString)) sourceString = "";
            var output = new Types.SelreToColor(c); // Alpha is incorrect in Rhino layer editor

            // Source accepts either the enum name or the enum's integer value as text, for example
            // "1" for ColorFromLayer. The match is case-sensitive. An empty or unmatched string
            // leaves source as SelreToColor's constructor set it.
            if (sourceString == "Object" || sourceString == ((int)Rhino.DocObjects.ObjectColorSource.ColorFromObject).ToString()) output.source = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
            else if (sourceString == "Layer" || sourceString == ((int)Rhino.DocObjects.ObjectColorSource.ColorFromLayer).ToString()) output.source = Rhino.DocObjects.ObjectColorSource.ColorFromLayer;
            else if (sourceString == "Parent" || sourceString == ((int)Rhino.DocObjects.ObjectColorSource.ColorFromParent).ToString()) output.source = Rhino.DocObjects.ObjectColorSource.ColorFromParent;
            else if (sourceString == "Material" || sourceString == ((int)Rhino.DocObjects.ObjectColorSource.ColorFromMaterial).ToString()) output.source = Rhino.DocObjects.ObjectColorSource.ColorFromMaterial;

            // Only ColorFromObject uses the colour itself. Any other source passes on only the
            // source choice, so the user is warned.
            if(output.source != Rhino.DocObjects.ObjectColorSource.ColorFromObject)
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Object Color will not be applied if the color source is not by object. Only the color source will be applied.");

            DA.SetData(0, output);
        }

        /// <summary>
        /// Provides an Icon for this component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.CreateColor;

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid => new Guid("8FF730E1-8633-4629-A027-0ABC243877BD");
    }
}
