/*
 * Builds a Rhino text entity and outputs it as one text object, or as curves or surfaces,
 * depending on a mode chosen in the context menu. Text, plane and style are fixed inputs. Up to
 * five optional inputs (justification, size, font, mask color, mask margin) can be added only in
 * that order through the variable-parameter interface. SolveInstance reads each extra input only
 * when the input count shows it exists. Otherwise it uses a neutral value that leaves the style's
 * setting alone. The mode is kept under the "OutputType" key with "Text" as default; each menu
 * handler records undo, stores the mode, shows it as the component message and re-solves.
 */
using SelreTo.Interaction;
using SelreTo.Types;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelreTo.Components.Annotations
{
    public partial class Component_DefineText : SelreToComponent, IGH_VariableParameterComponent
    {
        #region constructor
        public Component_DefineText()
          : base("Define Text Object", "Text",
            "Define text object.",
            "selreTo", "04 Annotations")
        {
        }

        #endregion

        #region standard properties
        public override GH_Exposure Exposure => GH_Exposure.primary;

        protected override Bitmap Icon => Properties.Resources.ef_Define_Text_Object;

        public override Guid ComponentGuid => new Guid("7D30185B-CD6B-400F-A790-331385E697E2");

        #endregion

        #region Inputs / Outputs

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("Text", "T", "Text", GH_ParamAccess.item);

            // The plane defaults to World XY.
            pManager.AddPlaneParameter("Plane", "P", "Plane for text placement", GH_ParamAccess.item, Plane.WorldXY);
            pManager.AddTextParameter("Dimension Style", "[]DS", "Dimension style. If none provided, then the active style is used.", GH_ParamAccess.item);

            // Runs before the optional flags but after input 2 is added, since it attaches the
            // dimension-style value list to that input.
            RegisterAutoFills();

            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Text", "T", "Text Object", GH_ParamAccess.item);
        }

        internal override void RegisterAutoFills()
        {
            AutoFillValueList.RegisterParam(Params.Input[2], AutoFillValueList.ValueListType.DimStyles);
        }

        #endregion

        #region context menu
        /// <summary>
        /// Each mode item is checked when the stored OutputType matches its label, so only the
        /// active mode shows a tick.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);

            ToolStripMenuItem text = Menu_AppendItem(menu, "Text Output",
              Text_Clicked, true, GetValue("OutputType", "Text") == "Text");

            ToolStripMenuItem curve = Menu_AppendItem(menu, "Curve Output",
              Curve_Clicked, true, GetValue("OutputType", "Text") == "Curve");

            ToolStripMenuItem surface = Menu_AppendItem(menu, "Surface Output",
             Surface_Clicked, true, GetValue("OutputType", "Text") == "Surface");

            Menu_AppendSeparator(menu);

        }

        /// <summary>
        /// The three handlers differ only in the stored mode. Undo is recorded before SetValue so
        /// it can restore the prior mode.
        /// </summary>
        private void Text_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("output mode");
            SetValue("OutputType", "Text");
            // Reads the value back so the component's message shows the mode now in effect.
            Message = GetValue("OutputType", "Text");
            // Forces a new solve so the output switches type at once.
            ExpireSolution(true);
        }

        private void Curve_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("output mode");
            SetValue("OutputType", "Curve");
            Message = GetValue("OutputType", "Text");
            ExpireSolution(true);
        }

        private void Surface_Clicked(Object sender, EventArgs e)
        {
            RecordUndoEvent("output mode");
            SetValue("OutputType", "Surface");
            Message = GetValue("OutputType", "Text");
            ExpireSolution(true);
        }
        #endregion

        #region solve instance

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            string text = null;
            if (!DA.GetData(0, ref text)) return;

            Plane plane = Plane.Unset;
            // If no plane arrives, the solve ends with nothing output.
            if (!DA.GetData(1, ref plane)) return;

            string dimStyle = string.Empty;
            DA.GetData(2, ref dimStyle);

            string justification = "";
            // Each extra input is read only if it exists. A missing or empty one keeps the neutral
            // default ("" here means no justification override).
            if (Params.Input.Count > 3 && !DA.GetData(3, ref justification)) justification = "";

            double textHeight = 0;
            // A height of 0 means the style's text height is kept, as checked below.
            if (Params.Input.Count > 4 && !DA.GetData(4, ref textHeight)) textHeight = 0;

            string font = string.Empty;
            if (Params.Input.Count > 5 && !DA.GetData(5, ref font)) font = string.Empty;

            Color backgroundMaskColor = Color.Empty;
            // Color.Empty means no background mask is applied.
            if (Params.Input.Count > 6 && !DA.GetData(6, ref backgroundMaskColor)) backgroundMaskColor = Color.Empty;

            double backgroundMaskMargin = 0;
            // The margin only has an effect together with a mask color, since it is applied inside
            // the mask branch.
            if (Params.Input.Count > 7 && !DA.GetData(7, ref backgroundMaskMargin)) backgroundMaskMargin = 0;

            // The entity is filled in step by step. The style is assigned before the height, mask,
            // justification and font overrides are set on it.
            var textEntity = new TextEntity();

            textEntity.PlainText = text;
            textEntity.Plane = plane;

            //get dimension style
            DimensionStyle DS = SelreTo.Utilities.Annotations.GetDimensionStyle(dimStyle);
            //set parent dimension style
            textEntity.ParentDimensionStyle = DS;

            //set text height : if not 0
            if (textHeight != 0)
                textEntity.TextHeight = textHeight;

            //set mask color
            if (backgroundMaskColor != Color.Empty)
            {
                // Switches on the mask and sets its color to come from the entity itself, so the
                // given color and margin take effect.
                textEntity.MaskEnabled = true;
                textEntity.MaskColorSource = DimensionStyle.MaskType.MaskColor;
                textEntity.MaskColor = backgroundMaskColor;
                textEntity.MaskOffset = backgroundMaskMargin;
            }


            // set justification
            if (justification!="")
            {
                TextVerticalAlignment vertical;
                TextHorizontalAlignment horizontal;

                // MapJustification turns the justification text into the vertical and horizontal
                // alignment applied next.
                MapJustification(justification, out vertical, out horizontal);

                textEntity.TextHorizontalAlignment = horizontal;
                textEntity.TextVerticalAlignment = vertical;
            }

            // The font is built from the given name and used only when one was supplied.
            if (font != string.Empty) textEntity.Font = new Rhino.DocObjects.Font(font);


            //create curve(s)
            var outputType = GetValue("OutputType", "Text");

            // An invalid entity ends the solve without setting any output.
            if (textEntity == null || !textEntity.IsValid) return;

            // An OutputType value other than the three listed sets no output.
            switch (outputType)
            {
                case "Text":
                    DA.SetData(0, new SelreToGeometricGoo<TextEntity>(textEntity));
                    break;
                case "Curve":
                    // Curve and Surface modes output lists built from the entity using its own
                    // dimension style, rather than one wrapped entity.
                    var curves = textEntity.CreateCurves(textEntity.DimensionStyle, true, 1, 0);
                    DA.SetDataList(0, curves);
                    break;
                case "Surface":
                    var surfs = textEntity.CreateSurfaces(textEntity.DimensionStyle, 1, 0);
                    DA.SetDataList(0, surfs);
                    break;
            }
        }
        #endregion

        #region variable inputs
        /// <summary>
        /// Inputs can only be appended at the end, and only while fewer than 8 exist. Example: with
        /// 3 inputs, only index 3 is accepted, which creates Justification.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            if (side != GH_ParameterSide.Input) return false;
            if (Params.Input.Count >= 8) return false;

            return Params.Input.Count == index;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            // Only the last input may be removed, and never one of the three fixed inputs. That
            // keeps indices 3–7 bound to their meanings in SolveInstance.
            if (side == GH_ParameterSide.Output) return false;
            if (Params.Input.Count - 1 != index) return false;

            if (Params.Input.Count <= 3) return false;

            return true;
        }

        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            var param = new Param_String();

            // The index decides the kind of parameter and must match the index SolveInstance reads
            // it from: 3 justification, 4 size, 5 font, 6 mask color, 7 mask margin.
            switch (index)
            {
                case 3:
                    return new Param_String
                    {
                        Name = "Justification",
                        NickName = "[]J",
                        Description = "Override justification",
                        Optional = true
                    };

                case 4:
                    return new Param_Number
                    {
                        Name = "Size",
                        NickName = "S",
                        Description = "Override font size",
                        Optional = true
                    };

                case 5:
                    return new Param_String
                    {
                        Name = "Font",
                        NickName = "F",
                        Description = "Override Font",
                        Optional = true
                    };

                case 6:
                    return new Param_Colour
                    {
                        Name = "MaskColor",
                        NickName = "C",
                        Description = "Set text mask color",
                        Optional = true
                    };

                case 7:

                    return new Param_Number
                    {
                        Name = "MaskMargin",
                        NickName = "M",
                        Description = "Set text mask margin",
                        Optional = true
                    };
            }

            // Any other index gets a plain string parameter with no name set.
            return param;
        }

        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            // Removal is always accepted here; CanRemoveParameter already decides which inputs may
            // go.
            return true;
        }

        /// <summary>
        /// Runs after inputs are added or removed. When the justification input exists, it attaches
        /// the text-justification value list to it.
        /// </summary>
        public void VariableParameterMaintenance()
        {
            if (Params.Input.Count > 3)
            {
                AutoFillValueList.RegisterParam(Params.Input[3], AutoFillValueList.ValueListType.TextJustification);
            }
        }
        #endregion
    }

}
