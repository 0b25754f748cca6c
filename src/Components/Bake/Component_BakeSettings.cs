/*
 * Produces a BakeSettings value for the Bake Objects component's Bake Settings input. A preset
 * stored through the context menu sets the starting values, then each optional input that carries
 * data overrides one setting, while inputs left empty keep the preset's value. The three
 * name-handling inputs take text that is parsed into ResolveDuplicateNameMethod and are registered
 * for automatic value lists. The result is wrapped in SelreToBakeSettingsGoo, the type the Bake
 * component accepts.
 */
using SelreTo.Types.Components;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using SelreTo.Types.ObjectHandlers;
using SelreTo.Utilities;
using System;
using System.Drawing;
using System.Windows.Forms;
using Utilities = SelreTo.Utilities;
using GH_IO;
using SelreTo.Types;

namespace SelreTo.Components.Bake
{
    public class Component_BakeSettings : SelreToComponent
    {
        public override GH_Exposure Exposure => GH_Exposure.secondary;

        public Component_BakeSettings()
          : base("Bake Settings", "BkSettings",
              "Select Preset Bake Settings, with options to override for custom settings.",
              "selreTo", "06 Bake")
        {
            // The label starts at Safest because SolveInstance falls back to the Safest preset
            // when no value has been stored.
            Message = "Safest";
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            // Presets are stored in lowercase here, unlike the Bake component, and both the menu's
            // checked test and the switch in SolveInstance compare against these lowercase
            // strings.
            var safestItem = Menu_AppendItem(menu, "Safest", PresetClickedSafest, true, GetValue("preset", "safest").Equals("safest"));
            safestItem.ToolTipText = "Turn off all automatic features, and throw errors on any name conflicts.";
            var moderateItem = Menu_AppendItem(menu, "Moderate", PresetClickedModerate, true, GetValue("preset", "safest").Equals("moderate"));
            moderateItem.ToolTipText = "Try to automatically push blocks and manifest Ghost geometry, but throw errors on any name conflicts.";
            var bulldozeItem = Menu_AppendItem(menu, "Bulldoze", PresetClickedBulldoze, true, GetValue("preset", "safest").Equals("bulldoze"));
            bulldozeItem.ToolTipText = "Automatically push all blocks and manifest all Ghost geometry. Block Definitions or DimStyles with the same name are overwritten. Be careful!";
        }

        protected void PresetClickedSafest(Object sender, EventArgs e)
        {
            // Each handler stores the lowercase key, updates the label under the component and
            // expires the solution so the output is rebuilt with the new preset.
            SetValue("preset", "safest");
            Message = "Safest";
            ExpireSolution(true);
        }
        protected void PresetClickedModerate(Object sender, EventArgs e)
        {
            SetValue("preset", "moderate");
            Message = "Moderate";
            ExpireSolution(true);
        }
        protected void PresetClickedBulldoze(Object sender, EventArgs e)
        {
            SetValue("preset", "bulldoze");
            Message = "Bulldoze";
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Auto-Push Block Definition", "AP",
                "Set to True to automatically push any definitions that are not in the document.", GH_ParamAccess.item);
            pManager.AddBooleanParameter("Auto-Manifest Ghost Geometry", "AM",
                "Set to True to automatically re-read the geometry for Ghost Geometry. Note that this could slow things down if the sources files are large..", GH_ParamAccess.item);
            pManager.AddTextParameter("Block Names Handling", "[]BN", "Choose how to handle duplicate Block Names. Attach ValueList for options.", GH_ParamAccess.item);
            pManager.AddTextParameter("DimStyle Name Handling", "[]DS", "Choose how to handle duplicate DimStyles. Attach ValueList for options.", GH_ParamAccess.item);
            pManager.AddTextParameter("Material Name Handling", "[]MN", "Choose how to handle duplicate Material Names. Attach ValueList for options.", GH_ParamAccess.item);

            // Every input is optional; an input with no data leaves the preset's value for that
            // setting unchanged.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;
            pManager[4].Optional = true;

            // Value-list registration happens after all five inputs exist, since it refers to
            // inputs 2, 3 and 4 by index.
            RegisterAutoFills();
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Bake Settings", "BS", "Bake Settings", GH_ParamAccess.item);
        }

        internal override void RegisterAutoFills()
        {
            // Only the three text inputs get value lists; the two boolean inputs are left without
            // one.
            Interaction.AutoFillValueList.RegisterParam(Params.Input[2], Interaction.AutoFillValueList.ValueListType.BakeSettingOptions);
            Interaction.AutoFillValueList.RegisterParam(Params.Input[3], Interaction.AutoFillValueList.ValueListType.BakeSettingOptions);
            Interaction.AutoFillValueList.RegisterParam(Params.Input[4], Interaction.AutoFillValueList.ValueListType.BakeSettingOptions);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var preset = GetValue("preset", "safest");
            var bakeSettings = new BakeSettings(BakeSettingPresets.Safest);
            // A stored value other than moderate or bulldoze keeps the Safest settings. Moderate
            // is Safest with AutoManifest and AutoPush switched on.
            switch (preset)
            {
                case "moderate":
                    bakeSettings = new BakeSettings(BakeSettingPresets.Safest) { AutoManifest = true, AutoPush = true };
                    break;
                case "bulldoze":
                    bakeSettings = new BakeSettings(BakeSettingPresets.Bulldoze);
                    break;
            }


            bool autoPush = false;
            // GetData returns false for an empty input, so the preset value stays. For example,
            // the bulldoze preset with AP set to false gives Bulldoze settings except that
            // AutoPush is false.
            if(DA.GetData(0, ref autoPush)) bakeSettings.AutoPush = autoPush;
            bool autoManifest = false;
            if (DA.GetData(1, ref autoManifest)) bakeSettings.AutoManifest = autoManifest;
            string blockHandling = "";
            // Enum.Parse with this overload is case-sensitive and needs a
            // ResolveDuplicateNameMethod member name or a numeric string; any other text,
            // including an empty string, throws ArgumentException and the solve stops.
            if(DA.GetData(2, ref blockHandling))
                bakeSettings.DuplicateBlockNameMethod =
                    (ResolveDuplicateNameMethod) Enum.Parse(typeof(ResolveDuplicateNameMethod), blockHandling);
            string dimstyleHandling = "";
            if (DA.GetData(3, ref dimstyleHandling))
                bakeSettings.DuplicateDimStyle =
                    (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), dimstyleHandling);
            string materialHandling = "";
            if (DA.GetData(4, ref materialHandling))
                bakeSettings.DuplicateMaterial =
                    (ResolveDuplicateNameMethod)Enum.Parse(typeof(ResolveDuplicateNameMethod), materialHandling);

            // The settings are wrapped in SelreToBakeSettingsGoo, which is the only type the Bake
            // component's settings input accepts without throwing.
            DA.SetData(0, new SelreToBakeSettingsGoo(bakeSettings));
        }

        /// <summary>
        /// Provides an Icon for the component.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return Properties.Resources.ef_Bake_Settings;
            }
        }

        /// <summary>
        /// Gets the unique ID for this component. Do not change this ID after release.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("5CFE41EA-81FA-450F-A417-1A1CA2ECB8EB"); }
        }
    }
}
