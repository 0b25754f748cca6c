using System;
using Grasshopper;
using Grasshopper.Kernel;

namespace SelreTo.Types.Upgraders
{
    /// <summary>
    /// Contains default methods for unchanged params upgrading.
    /// </summary>
    public abstract class SelreTo_ParamUpgrader : IGH_UpgradeObject
    {
        #region Properties
        /// <summary>
        /// Stores the <see cref="Guid"/> of the component that is being upgraded from. Same as the former component.
        /// </summary>
        public abstract Guid UpgradeFrom { get; }
        /// <summary>
        /// Stores the <see cref="Guid"/> of the component that is being upgraded to. Same as the current component.
        /// </summary>
        public abstract Guid UpgradeTo { get; }
        /// <summary>
        /// The Upgrade method is invoked on every canvas for every object that requires an upgrade. 
        /// If you have components on a canvas that share input connections and these common input connections
        /// have different sources, then calling document.ClearUndoRecords() may be appropriate. 
        /// Please note that clearing the undo queue will make the Grasshopper definition stateless - 
        /// the user will not be able to undo anything past the upgrade operation after clearing the undo queue. 
        /// </summary>
        /// <param name="target"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public IGH_DocumentObject Upgrade(IGH_DocumentObject target, GH_Document document)
        {
            // Cast the target into its original instance type; in the case of a generic parameter
            // it should always be an instance of Param_GenericObject.

            var oldTarget = target as Grasshopper.Kernel.Parameters.Param_GenericObject;

            // Create a new instance of the target type
            var newTarget = (IGH_Param)Instances.ComponentServer.EmitObject(UpgradeTo);

            // Transfer the sources
            GH_UpgradeUtil.MigrateSources(oldTarget, newTarget);

            // Transfer the recipients
            GH_UpgradeUtil.MigrateRecipients(oldTarget, newTarget);

            // transfer user defined nickname.
            newTarget.NickName = oldTarget.NickName;

            // Reset the attributes so that the object is positioned to floating
            // and reposition the target by transfering the pivot position of the old object.
            newTarget.CreateAttributes();
            // CreateAttributes must run first because it supplies the Attributes object. Copying
            // the pivot keeps the new param at the old one's place on the canvas.
            newTarget.Attributes.Pivot = oldTarget.Attributes.Pivot;
            // Bounds are recomputed from the new pivot on the next layout pass.
            newTarget.Attributes.ExpireLayout();

            // The index is read before removal so the new param can take the old one's slot in the
            // object list and keep its draw order.
            var index = document.Objects.IndexOf(oldTarget);
            // The cached attributes and object table are dropped before the object list changes,
            // so they are rebuilt afterwards.
            document.DestroyAttributeCache();
            document.DestroyObjectTable();
            // Passing false defers the document update until the swap is complete.
            document.RemoveObject(oldTarget, false);
            document.AddObject(newTarget, false, index);
            
            return newTarget;
        }
        /// <summary>
        /// Get version of upgrader
        /// </summary>
        public virtual DateTime Version => new DateTime(2023, 2, 15, 16, 0, 0);
        #endregion
    }
}
