/*
 * Declares a hidden component template for baking that registers its inputs and outputs but
 * computes nothing. Its inputs are geometry and attribute trees, a single bake name and a boolean
 * trigger, and its outputs are a status message and a list of GUIDs. SolveInstance is empty, so
 * both outputs stay unset whenever the component runs.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SelreTo.Properties;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Eto.Forms;
using Form = Eto.Forms.Form;
using Grasshopper.GUI;
using Grasshopper.Kernel.Types;
using SelreTo.Utilities;
using Grasshopper;
using SelreTo.Types;
using SelreTo.Utilities.Conversions;
using Component = Grasshopper.Kernel.Special.GH_ValueListItem;
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel.Parameters;
using Rhino.Display;
using Rhino.Render;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Special;
using SelreTo.Types.Components;

namespace SelreTo._Templates
{
    public class Component_Example : SelreToComponent
    {
        /// <summary>
        /// Hidden exposure keeps the template off the Grasshopper toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;
        public Component_Example() : base("Bake Objects", "Bake", "Bake objects to Rhino with Rhino attributes and user attributes", "Selreto", "06 Bake") { }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Geometry", "G", "Geometry to bake", GH_ParamAccess.tree);
            pManager.AddGenericParameter("Attributes", "A", "Attributes to assign to baked geometry", GH_ParamAccess.tree);
            pManager.AddTextParameter("BakeName", "N", "If specified, all objects that were previously baked with the same Bake Name will be deleted! Only supports single item input. Do not assign different Bake Names to different branches. Use Key/Value pair to assign different attributes to each branch.",
                GH_ParamAccess.item);
            // The trigger defaults to false, so nothing would run until it is switched on.
            pManager.AddBooleanParameter("Bake", "B", "Activate. Bake all objects to Rhino", GH_ParamAccess.item, false);

            // Indices 1 to 3 follow the order of the Add calls above. Attributes, BakeName and
            // Bake may therefore be left unconnected, while Geometry stays required.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {


            pManager.Register_StringParam("Message", "S", "Status Message", GH_ParamAccess.item);
            pManager.Register_GenericParam("Guids", "G", "Guids of Baked Geometry", GH_ParamAccess.list);

        }

        /// <summary>
        /// Empty body: no inputs are read and no outputs are set.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            
        }

        protected override Bitmap Icon => null;
        public override Guid ComponentGuid => new Guid();
    }
}
