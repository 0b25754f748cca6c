/*
 * Holds the settings that govern baking, a Grasshopper goo that carries them between components,
 * and factory methods for the plugin's exception messages. BakeSettings starts from field defaults
 * or from a preset, and SelreToBakeSettingsGoo wraps one instance. SelreToException builds
 * exceptions that callers throw themselves.
 */
using System;
using System.Data;
using System.Linq;
using InstanceNotFoundException = System.Collections.Generic.KeyNotFoundException; // Mono has no System.Management.Instrumentation.InstanceNotFoundException
using SelreTo.Types.Blocks;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.FileIO;

namespace SelreTo.Types
{
    /// <summary>
    /// The field defaults throw on duplicate block names, reuse existing dim styles and materials,
    /// and leave AutoManifest and AutoPush false.
    /// </summary>
    public class BakeSettings
    {
        /// <summary>
        /// The method used to resolve naming conflicts when referencing an Block Definition
        /// </summary>
        public ResolveDuplicateNameMethod DuplicateBlockNameMethod = ResolveDuplicateNameMethod.ThrowError;
        /// <summary>
        /// The method used to resolve naming conflicts when referencing a DimStyle
        /// </summary>
        public ResolveDuplicateNameMethod DuplicateDimStyle = ResolveDuplicateNameMethod.UseExisting;
        /// <summary>
        /// The method used to resolve naming conflicts when referencing a material
        /// </summary>
        public ResolveDuplicateNameMethod DuplicateMaterial = ResolveDuplicateNameMethod.UseExisting;

        /// <summary>
        /// Determines whether to push your object to the rhino manifest automatically - if so, objects no
        /// longer need to be baked to persist between components.
        /// </summary>
        public bool AutoManifest;

        /// <summary>
        /// Determines whether to write your object to the RH document automatically.
        /// </summary>
        public bool AutoPush;

        public BakeSettings() { }

        public BakeSettings(BakeSettingPresets preset)
        {
            // Moderate and Safest share the throw-on-duplicate rules and differ only in the two
            // automatic flags. Custom is set like Safest, and any unlisted value keeps the field
            // defaults.
            switch (preset)
            {
                case BakeSettingPresets.Moderate:
                    DuplicateBlockNameMethod = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateDimStyle = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateMaterial = ResolveDuplicateNameMethod.ThrowError;
                    AutoManifest = true;
                    AutoPush = true;
                    break;
                // Bulldoze overwrites every kind of duplicate and turns both automatic flags on.
                case BakeSettingPresets.Bulldoze:
                    DuplicateBlockNameMethod = ResolveDuplicateNameMethod.Overwrite;
                    DuplicateDimStyle = ResolveDuplicateNameMethod.Overwrite;
                    DuplicateMaterial = ResolveDuplicateNameMethod.Overwrite;
                    AutoPush = true;
                    AutoManifest = true;
                    break;
                case BakeSettingPresets.Safest:
                case BakeSettingPresets.Custom:
                    DuplicateBlockNameMethod = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateDimStyle = ResolveDuplicateNameMethod.ThrowError;
                    DuplicateMaterial = ResolveDuplicateNameMethod.ThrowError;
                    AutoManifest = false;
                    AutoPush = false;
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Carries a BakeSettings reference through Grasshopper; the value is not checked, so IsValid
    /// is true even for null.
    /// </summary>
    public class SelreToBakeSettingsGoo : GH_Goo<BakeSettings>
    {
        public SelreToBakeSettingsGoo(SelreToBakeSettingsGoo initSettings)
        {
            // Both constructors store the settings object by reference, so a Duplicate shares the
            // same BakeSettings, and changing a field through one goo shows in the other.
            m_value = initSettings.m_value;
        }

        public SelreToBakeSettingsGoo(BakeSettings bakeSettings)
        {
            m_value = bakeSettings;
        }

        public override IGH_Goo Duplicate() => new SelreToBakeSettingsGoo(this);

        public override string ToString() => "Bake Settings";

        public override bool IsValid => true;

        public override string TypeName => "BakeSettings";

        public override string TypeDescription => "BakeSettings";
    }

    /// <summary>
    /// Each method except CouldNotCreateLayer returns a new exception for the caller to throw, as
    /// in throw SelreToException.RhinoObjectNotFound(id).
    /// </summary>
    internal static class SelreToException
    {
        /// <summary>
        /// The message names the component type and name; for example, a material called Wood gives
        /// "Material with name Wood already exists...".
        /// </summary>
        public static DuplicateNameException DuplicateComponentName(ModelComponent modelComponent) =>
            new DuplicateNameException(string.Format("{0} with name {1} already exists. Change name or change name resolution options (e.g. Overwrite)",
                modelComponent.ComponentType, modelComponent.Name));
        public static NotImplementedException MissingFeatureException(string featureDescription) => new NotImplementedException(featureDescription + " has not yet been implemented.");

        /// <summary>
        /// These return KeyNotFoundException under the alias, so catch that type to handle them.
        /// </summary>
        public static InstanceNotFoundException InstanceDefinitionNotFoundException(SelreToInstanceDefinition selreToInstanceDefinition) =>
            new InstanceNotFoundException("selreTo could not find a definition with name " + selreToInstanceDefinition.Name + " in the document");

        public static InstanceNotFoundException InstanceDefinitionNotCreated(string name) =>
            new InstanceNotFoundException("selreTo could not create a block definition with the name " + name + ". If you have items that came from another model or from a block, try refreshing the reference.");

        /// <summary>
        /// Arguments are objects first and attributes second, while the message prints attributes
        /// first.
        /// </summary>
        public static IndexOutOfRangeException AttributeCountMismatchException(int numberOfObjects, int numberOfAttributes) =>
            new IndexOutOfRangeException($"The number of Attributes ({numberOfAttributes}) does not match the number of objects ({numberOfObjects}).");

        public static ArgumentNullException MissingModelComponent(ModelComponentType modelComponentType, string intendedName) =>
            new ArgumentNullException($"selreTo could not find a {modelComponentType} with name {intendedName}");

        public static ArgumentNullException RhinoObjectNotFound(Guid guid)
        {
            // An empty Guid gets its own message instead of printing the zero id.
            if(guid.Equals(Guid.Empty)) return new ArgumentNullException("selreTo used an empty Guid when trying to find a Rhino Object, which has caused an error.");
            return new ArgumentNullException($"selreTo could not find a Rhino Object with provided Guid: {guid}");
        }

        public static System.IO.InvalidDataException InvalidObjectException(string isValidWhyNot) =>
            new System.IO.InvalidDataException("selreTo could not complete the operation because of an invalid object. The error message from Rhino is: " + isValidWhyNot);

        public static ArgumentException CouldNotCreateLayer(Layer layer)
        {
            // Unlike the other methods, this throws at once, so the call itself ends the caller's
            // path and no value is returned.
            throw new ArgumentException("selreTo could not create the layer called: " + layer.Name);
        }

        public static ArgumentOutOfRangeException KeyValueCountMismatch() =>
            new ArgumentOutOfRangeException("The number of Keys and Values does not match.");
    }
}
