/*
 * Holds block values in a Grasshopper parameter that is kept off the ribbon and cannot pick data
 * from Rhino. An incoming instance definition is turned into a block placed with the identity
 * transform, and any other input is refused by the preferred cast.
 */
using SelreTo.Types.Blocks;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;

namespace SelreTo.Components.Params
{
    /// <summary>
    /// A special parameter that doesn't reside in the canvas
    /// </summary>
    public class Param_Block : GH_PersistentParam<SelreToBlock>
    {
        #region overrides
        public override GH_Exposure Exposure
        {
            get { return GH_Exposure.hidden; }
        }

        protected override System.Drawing.Bitmap Icon
        {
            get { return null; }
        }

        public override string TypeName
        {
            get { return "Block"; }
        }

        public override System.Guid ComponentGuid
        {
            get { return new System.Guid("{877A63A0-03B5-4C4C-90F9-65F1B7F86F65}"); }
        }

        public Param_Block() 
                :base(new GH_InstanceDescription(
                            "selreTo Block", 
                            "Block", 
                            "Contains selreTo Block", 
                            "selreTo", 
                            "08 Params"))
        { }

        protected override SelreToBlock InstantiateT()
        {
            return new SelreToBlock();
        }

        protected override SelreToBlock PreferredCast(object data)
        {
            // Transform.Identity leaves coordinates unchanged, so the block sits exactly where the
            // definition does. Any other kind of data returns null and is not accepted by this
            // cast.
            if (data is SelreToInstanceDefinition o) return new SelreToBlock(o, Transform.Identity);

            return null;
        }

        protected override GH_GetterResult Prompt_Singular(ref SelreToBlock value)
        {
            // Both prompts return cancel, so the set-one and set-multiple menu actions never
            // assign anything.
            return GH_GetterResult.cancel;
        }

        protected override GH_GetterResult Prompt_Plural(ref List<SelreToBlock> values)
        {
            return GH_GetterResult.cancel;
        }
        #endregion
    }
}
