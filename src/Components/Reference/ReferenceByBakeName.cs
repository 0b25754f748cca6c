using SelreTo.Interaction;
using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SelreTo.Components.Reference
{
    /// <summary>
    /// Reference component that finds objects by bake name and can narrow them further by
    /// user-string key/value pairs.
    /// </summary>
    public class Component_ReferenceByBakeName : SelreToReferenceComponent
    {
        public Component_ReferenceByBakeName() : base("Reference by BakeName", "RefBake", "Reference objects based on Bake Name and User Attributes", "selreTo", "01 Reference")
        {
            this.BaseNumberOfInputs = 3;
            this.MaxNumberOfInputs = 4;
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("BakeName", "[]N", "Name with which the objects were baked. Connect ValueList for possible bake names.", GH_ParamAccess.item);
            pManager.AddTextParameter("Key", "[]K", "Key to match with referenced objects.", GH_ParamAccess.list, "*");
            pManager.AddTextParameter("Val", "[]V", "Value to match with referenced objects.", GH_ParamAccess.list, "*");
            // Refills a connected value list with the bake names found in the active document
            // whenever the wiring of the first input changes.
            Params.Input[0].ObjectChanged += BakeNameInputUpdate;
        }

        //Action to update value list of BakeNames with an Active Doc
        private void BakeNameInputUpdate(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            // Only wire (source) changes trigger a refill. Other changes to the input are ignored.
            if (e.Type != GH_ObjectEventType.Sources)
                return;

            var thisParam = sender as IGH_Param;
            if (!AutoFillValueList.ParamHasFillableList(thisParam))
                return;

            // Only the first source is considered, and only if it is a value list.
            var thisValueList = thisParam.Sources[0] as GH_ValueList;
            if (thisValueList == null)
                return;

            if (RhinoDoc.ActiveDoc == null)
                return;

            HashSet<string> bakeNames = new HashSet<string>();

            //if the input doesn't have a file path input
            if (Params.Input.Count == 3)
            {
                foreach (RhinoObject rhinoObject in RhinoDoc.ActiveDoc.Objects.GetObjectList(this.FilterSettings))
                {
                    foreach (string userString in rhinoObject.Attributes.GetUserStrings())
                    {
                        // A plain "BakeName" key holds the name as its value. The break stops
                        // scanning this object's other keys.
                        if (userString == "BakeName")
                        {
                            bakeNames.Add(rhinoObject.Attributes.GetUserString("BakeName"));
                            break;
                        }
                        else if (userString.StartsWith("BakeName("))
                        {
                            Regex bakeNameWithVal = new Regex(@"BakeName\((.*)\)$");
                            Match nameAndVal = bakeNameWithVal.Match(userString);

                            if (nameAndVal.Success)
                            {
                                bakeNames.Add(nameAndVal.Groups[1].Value);
                            }
                        }
                    }
                }
            }
            //if the input does have a file path input
            else if (Params.Input.Count == 4)
            {
            }

            // An empty result leaves the existing list items in place.
            if (bakeNames.Count > 0)
            {
                // The item expression is the name wrapped in double quotes, so the list emits it
                // as text.
                List<GH_ValueListItem> listItems = bakeNames.Select(key => new GH_ValueListItem(key, "\"" + key + "\""))
                    .ToList();

                thisValueList.ListItems.Clear();
                thisValueList.ListItems.AddRange(listItems);
                AutoFillValueList.ResetValueList(thisValueList);

            }
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Geometry", "G", "Referenced Object(s)", GH_ParamAccess.list);
            // Keys sit at input 1 and values at input 2. The values list is driven by the keys
            // input.
            AutoFillValueList.RegisterParam(Params.Input[1], Params.Output[0], AutoFillValueList.ValueListType.Keys);
            AutoFillValueList.RegisterParam(Params.Input[2], Params.Output[0], AutoFillValueList.ValueListType.Values, Params.Input[1]);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Ignore Case", OnMenuClickIgnoreCase, true, GetValue("ignoreCase", true));
        }

        //Solver
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!this._validInputs)
                return;

            AssignRhinoDoc(ref this._rhinoDoc, DA);

            string bakeName = "";
            List<string> refKeys = new List<string>();
            List<string> refValues = new List<string>();

            //grab the remaining inputs. Assigns an offset of 1 if a path input is present
            if (!DA.GetData(this._hasFilePaths ? 1 : 0, ref bakeName))
                return;

            DA.GetDataList(this._hasFilePaths ? 2 : 1, refKeys);
            DA.GetDataList(this._hasFilePaths ? 3 : 2, refValues);

            List<IGH_GeometricGoo> geo = new List<IGH_GeometricGoo>();

            // Without a file-path input the active Rhino document is queried directly.
            if (!this._hasFilePaths)
            {
                geo = SelreTo.Utilities.Reference.ByBakeName(RhinoDoc.ActiveDoc, this.FilterSettings, bakeName, this.CaseSensitive, this.UseGhostGeometry);
            }
            else
            {
                geo = SelreTo.Utilities.Reference.ByBakeName(this._rhinoDoc, this.FilterSettings, bakeName, this.CaseSensitive, this.UseGhostGeometry); 
            }

            //skip the Keys/Vals filter if it only has an asterisk -- this saves us from having to evaluate these lists if no filters are necessary
            if (refKeys == null || refKeys.Count == 0 || (refKeys.Count == 1 && refKeys[0].Equals("*")))
            {
                DA.SetDataList(0, geo);
            }
            else
            {
                // Only non-wildcard keys reach the key/value filter.
                geo = SelreTo.Utilities.Filter.ByKeyValue(geo, refKeys, refValues, out _, this.CaseSensitive);
                DA.SetDataList(0, geo);    
            }
        }

        protected override void AfterSolveInstance()
        {
            base.AfterSolveInstance();

            var thisOutput = Params.Output[0].VolatileData;

            // A single-path output is collapsed to one flat list.
            if (thisOutput.PathCount == 1)
            {
                thisOutput.Flatten();
            }

        }

        /// <summary>
        /// Provides an Icon for every component that will be visible in the User Interface.
        /// Icons need to be 24x24 pixels.
        /// You can add image files to your project resources and access them like this:
        /// return Resources.IconForThisComponent;
        /// </summary>
        protected override System.Drawing.Bitmap Icon => Properties.Resources.ef_Reference_by_BakeName;

        /// <summary>
        /// Each component must have a unique Guid to identify it. 
        /// It is vital this Guid doesn't change otherwise old ghx files 
        /// that use the old ID will partially fail during loading.
        /// </summary>
        public override Guid ComponentGuid => new Guid("DA7236CB-834F-4078-9D8F-6D98450B0E28");
    }
}
