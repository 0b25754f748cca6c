/*
 * Builds a Rhino leader annotation from text, an ordered list of points, an optional plane and an
 * optional dimension style name, and outputs it wrapped as SelreTo geometric goo. The style starts
 * as the active document's current style. A supplied name replaces it with a lookup in the active
 * model's style table, and an unknown name stops the solve with an error and no output.
 */
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace SelreTo.Components.Annotations
{
    public class Component_DefineLeader : SelreToComponent
    {
        #region constructor
        public Component_DefineLeader()
          : base("Define Leader", "Leader",
            "Define Leader Object",
            "selreTo", "04 Annotations")
        {
        }

        #endregion

        #region standard properties
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Properties.Resources.ef_Define_Leader;

        public override Guid ComponentGuid => new Guid("0B82CD66-C725-415B-A5E4-66B63C952518");

        #endregion

        #region Inputs / Outputs

        /// <summary>
        /// SolveInstance reads the inputs by position, so this order (text 0, points 1, plane 2,
        /// style 3) and the optional flags on 2 and 3 must stay in step with it.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Leader Text", GH_ParamAccess.item);
            pManager.AddPointParameter("Points", "P", "Points defining leader geometry", GH_ParamAccess.list);
            pManager.AddPlaneParameter("Plane", "Pl", "Plane for leader placement. If omitted, World XY will be used.", GH_ParamAccess.item);
            pManager.AddTextParameter("Dimension Style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);

            pManager[2].Optional = true;
            pManager[3].Optional = true;

            // Attaches the dimension-style value list to input 3, so it must run after that input
            // has been added.
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Leaders", "L", "Defined Leaders", GH_ParamAccess.item);
        }

        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.DimStyles);
        }

        #endregion

        #region solve instance

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string sText = "";
            // Without text the solve ends early and the output stays empty.
            if (!DA.GetData(0, ref sText)) return;

            var points = new List<Point3d>();
            // The points are required; if none arrive, nothing is output.
            if (!DA.GetDataList(1, points)) return;

            var plane = Plane.WorldXY;
            // If no plane is wired, GetData leaves the World XY default in place.
            DA.GetData(2, ref plane);

            var dimStyle = RhinoDoc.ActiveDoc.DimStyles.Current;

            var sDimStyle = "";
            // A style name replaces the current-style default only when one is actually supplied.
            if (DA.GetData(3, ref sDimStyle))
            {
                var model = GlobalModelReference.ActiveModel;
                dimStyle = model.DimStyleTable.FindByName(sDimStyle);

                // An unknown name reports an error and returns rather than quietly using the
                // current style.
                if (dimStyle == null)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, SelreToException.MissingModelComponent(ModelComponentType.DimStyle, sDimStyle).Message);
                    return;
                }
            }

            // The points are passed in list order, so their sequence sets the leader's path.
            var leader = Rhino.Geometry.Leader.Create(sText, plane, dimStyle, points.ToArray());

            DA.SetData(0, new SelreToGeometricGoo<Leader>(leader));
        }

        #endregion

    }
}
