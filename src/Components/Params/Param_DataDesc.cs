using SelreTo.Properties;
using SelreTo.Types.Components;
using SelreTo.Utilities;
using GH_IO.Serialization;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace SelreTo.Components.Params
{
    /// <summary>
    /// Descriptive Parameter
    /// </summary>
    public class Param_DataDesc : Param_GenericObject
    {
        /// <summary>
        /// Nickname seen at the end of the previous ObjectChanged event; it is refreshed after
        /// every event, whatever its type.
        /// </summary>
        private string _oldNick;
        /// <summary>
        /// Signed number of path elements to drop. A positive value culls leading indices and a
        /// negative value culls trailing ones. It is stored as "ShiftDepth".
        /// </summary>
        internal int shift = 0;
        /// <summary>
        /// Set only by the shift menu actions, so the next collection expires the solution exactly
        /// once.
        /// </summary>
        private bool expire = false;
        /// <summary>
        /// Once the nickname has been edited, a plain upstream source's Name is no longer copied
        /// in. The flag is stored as "isNameSet".
        /// </summary>
        private bool nameHasBeenChanged = false;

        #region overrides
        public override void CreateAttributes()
        {
            // These attributes display the shift value, which is copied into them after every
            // shift change.
            m_attributes = new DescMessage(this);
        }

        /// <summary>
        /// Adds the shifting items and the link/propagate item to the context menu.
        /// </summary>
        /// <param name="menu"></param>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            Menu_AppendSeparator(menu);
            ToolStripMenuItem shiftTreeUpMenu = Menu_AppendItem(
                menu,
                "Shift +1",
                IncreaseShift);
            ToolStripMenuItem shiftTreeDownMenu = Menu_AppendItem(
                menu,
                "Shift -1",
                DecreaseShift);

            ToolStripMenuItem resetShiftMenu = Menu_AppendItem(
                menu,
                "Remove Shifting",
                ResetShift);

            shiftTreeUpMenu.Image = Resources.ShiftFromStart;
            shiftTreeDownMenu.Image = Resources.ShiftFromEnd;

            Menu_AppendSeparator(menu);
            base.AppendAdditionalMenuItems(menu);
            var editorLinkMenu = Menu_AppendItem(
                menu,
                "Link/Propagate",
                Propagate);

            editorLinkMenu.ToolTipText = "Add another description to the canvas and connect to this instance";
        }

        /// <summary>
        /// A stock Param_GenericObject only accepts IGH_Gooo-compliant types,
        /// and attempts to cast the input data to Grasshopper data structures.
        /// This Param needs to only read what its reading.
        /// </summary>
        protected override IGH_Goo PreferredCast(object data)
        {
            if (data == null) return null;
            else return GH_Convert.ToGoo(data);
        }

        /// <summary>
        /// When added to document, these should be hidden by default.
        /// Only able to reference what is in input connection. 
        /// It's a member of the component.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            base.AddedToDocument(document);
            // Removing the handler before adding it keeps a single subscription if this runs more
            // than once for the same instance.
            this.Hidden = true;
            ObjectChanged -= OnObjectChanged;
            ObjectChanged += OnObjectChanged;
        }

        /// <summary>
        /// Provides the name of this component, as it would appear in the TypeName of the registerred component.
        /// </summary>
        public override string TypeName
        {
            get { return "selreToDataDescription"; }
        }

        /// <summary>
        /// Must provide a unique ID.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("{5BD835D3-A4C1-4922-839B-3A9EBEB78B67}"); }
        }

        /// <summary>
        /// No icon.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get 
            {
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Describes the special escape methods for accessing what this component is doing.
        /// Users can shift references forward or backward with an attachment to the descriptor but
        /// the shifting data is managed here.
        /// </summary>
        protected override void CollectVolatileData_FromSources()
        {
            // The base collects the data first, and the paths are then rewritten on top of that
            // result.
            base.CollectVolatileData_FromSources();
            var absShift = Math.Abs(shift);
            if(absShift > 0)
            {
                var sourceData = m_data.ShallowDuplicate();
                var newData = new GH_Structure<IGH_Goo>();
                for (int i = 0; i < sourceData.PathCount; i++)
                {
                    var currPath = sourceData.Paths[i];

                    /* verify path indices are of the appropriate length for shifting */
                    if(currPath.Indices.Count() <= absShift)
                    {
                        newData = sourceData;
                        this.AddRuntimeMessage(
                            GH_RuntimeMessageLevel.Warning,
                            "Tree does not have enough depth to shift.");
                        break;
                    }

                    for (int s = 0; s < absShift; s++)
                    {
                        // With shift +1, {0;1;2} becomes {1;2}. With shift -1, it becomes {0;1}.
                        // Branches that end up on the same path are merged by AppendRange.
                        currPath = shift < 0 ? currPath.CullElement() : currPath.CullFirstElement();
                    }
                    newData.AppendRange(sourceData.Branches[i], currPath);
                }
                m_data = newData;

                // The flag is cleared before ExpireSolution, because the new solution collects
                // again and must not expire a second time.
                if (expire)
                {
                    expire = false;
                    ExpireSolution(true);
                }
            }
            else
            {
                if (expire)
                {
                    expire = false;
                    ExpireSolution(true);
                }
            }

            // The event is raised whether or not any shift was applied.
            OnVolatileDataCollected();
        }

        protected void IncreaseShift(object sender, EventArgs e)
        {
            Shift(sender, e, true);
        }

        protected void DecreaseShift(object sender, EventArgs e)
        {
            Shift(sender, e, false);
        }

        protected void ResetShift(object sender, EventArgs e)
        {
            // Collecting right away applies the new shift without waiting for an upstream change.
            shift = 0;
            expire = true;
            CollectData();
            CollectVolatileData_FromSources();

            if (m_attributes is DescMessage atts)
            {
                atts.shift = shift;
                atts.ExpireLayout();
                atts.PerformLayout();
            }
        }

        /// <summary>
        /// Shifts the tree depth forward or backward when applied.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="increase"></param>
        protected void Shift(object sender, EventArgs e, bool increase)
        {
            // Shift has no bounds here; a depth too large for the tree is caught during collection
            // with a warning.
            shift = increase ? shift + 1 : shift - 1;
            expire = true;
            CollectData();
            CollectVolatileData_FromSources();

            var atts = m_attributes as DescMessage;
            if (atts != null)
            {
                atts.shift = shift;
                atts.ExpireLayout();
                atts.PerformLayout();
            }
        }

        /// <summary>
        /// Propagate a network of components to be linked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Propagate(object sender, EventArgs e)
        {
            GH_Canvas currCanvas = Instances.ActiveCanvas;
            GH_Document currDocument = Instances.ActiveCanvas.Document;
            System.Drawing.PointF currPivot = Attributes.Pivot;

            // The new parameter goes 200 units to the right, and 125 lower when this one already
            // has recipients. The offset is the same for any number of recipients.
            var out_y = currPivot.Y + (Recipients.Count > 0 ? 125 : 0);
            var out_x = currPivot.X + 200;
            var currLocation = new System.Drawing.PointF(out_x, out_y);
            var new_param = AddParam(currLocation, currCanvas, currDocument);
            // Connecting raises a Sources change on the new parameter, which then copies this
            // nickname because its source is a description.
            new_param.AddSource(this);
            new_param.ExpireSolution(true);
        }

        /// <summary>
        /// Creates a hidden description parameter at the given location
        /// </summary>
        /// <returns></returns>
        static IGH_Param AddParam(System.Drawing.PointF myPt, GH_Canvas myCanvas, GH_Document grasshopperDocument)
        {
            Param_DataDesc p = new Param_DataDesc { Hidden = true };
            // The index places the new object after all existing objects.
            grasshopperDocument.AddObject(p, false, Instances.ActiveCanvas.Document.ObjectCount + 1);
            p.Attributes.Pivot = myPt;
            return p;
        }

        /// <summary>
        /// This should propagate name changes whenever nicknames have been changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnObjectChanged(IGH_DocumentObject sender, GH_ObjectChangedEventArgs e)
        {
            var eventType = e.Type;
            switch (eventType)
            {
                // New wiring pulls a name from upstream, while a nickname edit pushes the name
                // across the whole connected chain.
                case GH_ObjectEventType.Sources:
                    InheritNameFromUpstream(this);
                    break;
                case GH_ObjectEventType.NickName:
                    PropagateUpstream(this, _oldNick);
                    Attributes.ExpireLayout();
                    Attributes.PerformLayout();
                    Instances.ActiveCanvas.Refresh();
                    nameHasBeenChanged = true;
                    break;
            }
            _oldNick = NickName;
        }

        /// <summary>
        /// Spawning from Nickname, check to see what the data is connecting to, and inherit the data from the parent description
        /// </summary>
        /// <param name="currParam"></param>
        private void InheritNameFromUpstream(IGH_Param currParam)
        {
            var numSources = currParam.SourceCount;

            if (numSources <= 0) return;
            // Only the last source is considered when a parameter has several.
            var currSource = currParam.Sources[numSources - 1];
            var newNick = string.Empty;
            var conString = currSource.ToString();
            // Names pass on from other descriptions and from Grasshopper.Kernel.Special objects,
            // which are detected through their ToString text.
            if (currSource.TypeName.Equals("selreToDataDescription") ||
                conString.Contains("Grasshopper.Kernel.Special"))
            {
                newNick = currSource.NickName;
            }

            else if (currSource is GH_ProxyParameter)
            {
                // Proxy sources leave both the nickname and the recipients untouched.
                return;
            }

            else if (currSource != null && !nameHasBeenChanged)
            {
                newNick = currSource.Name;
            }

            else newNick = NickName; //Any other circumstances, just keep it currently named

            if (newNick != string.Empty)
            {
                // Returning when nothing changed skips renaming everything downstream again.
                if (currParam.NickName == newNick) return;
                currParam.NickName = newNick;
            }
            RenameDownstream(currParam, newNick);
        }

        private void PropagateUpstream(IGH_Param currParam, string oldNick)
        {
            List<IGH_Param> descriptionRoots = new List<IGH_Param>();
            // The walk climbs through descriptions to their roots, so every branch of a linked
            // chain gets the edited name, not only this parameter's recipients.
            GetUpstreamDescriptionSources(this, ref descriptionRoots);
            foreach (var root in descriptionRoots)
            {
                RenameDownstream(root, NickName);
            }
            descriptionRoots.Clear();
        }

        private static void GetUpstreamDescriptionSources(IGH_Param currParam, ref List<IGH_Param> descriptionRoots)
        {
            var numSources = currParam.SourceCount;

            // Descriptions are walked through; the first source that is not a description becomes
            // a root. A description with no sources is a root itself. The same root can be added
            // more than once.
            if (numSources > 0)
            {
                foreach (var sourceParam in currParam.Sources)
                {
                    if (sourceParam.TypeName.Equals("selreToDataDescription"))
                    {
                        GetUpstreamDescriptionSources(sourceParam, ref descriptionRoots);
                    }
                    else
                    {
                        descriptionRoots.Add(sourceParam);
                    }
                }
            }
            else
            {
                descriptionRoots.Add(currParam);
            }
        }

        private void RenameDownstream(IGH_Param currParam, string newNickName)
        {
            foreach (var recipient in currParam.Recipients)
            {
                // Only descriptions are renamed, and the recursion stops at any other recipient,
                // so nothing past a non-description recipient changes.
                if (!recipient.TypeName.Equals("selreToDataDescription")) continue;

                recipient.NickName = newNickName;
                recipient.Attributes.ExpireLayout();
                RenameDownstream(recipient, newNickName);
            }
        }
        #region io
        public override bool Write(GH_IWriter writer)
        {
            // These keys must match the ones read in Read.
            writer.SetInt32("ShiftDepth", shift);
            writer.SetBoolean("isNameSet", nameHasBeenChanged);
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // If either item is missing or unreadable, both values fall back to their defaults,
            // including a shift that had already been read.
            try
            {
                shift = reader.GetInt32("ShiftDepth");
                nameHasBeenChanged = reader.GetBoolean("isNameSet");
            }
            catch(Exception)
            {
                shift = 0;
                nameHasBeenChanged = false;
            }
            return base.Read(reader);
        }
        #endregion
    }
}
