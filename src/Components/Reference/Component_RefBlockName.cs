/*
 * References block instances in a Rhino document whose definition name matches a text pattern, and
 * can also return matching blocks nested inside other blocks. SolveInstance collects the indices
 * of matching definitions into definitionIndices. When the nested toggle is on, it also records
 * definitions that use any of them. It keeps top-level instances of matching definitions and, for
 * instances of a using definition, calls GetNestedBlocks. GetNestedBlocks reads definitionIndices,
 * so it must run only after that set is filled. Top-level matches become ghost or full geometry,
 * and nested results are appended after them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using SelreTo.Types;
using SelreTo.Types.Blocks;
using SelreTo.Types.Components;
using SelreTo.Utilities;


namespace SelreTo.Components.Reference
{
    public class Component_RefBlockName: SelreToReferenceComponent 
    {
        /// <summary>
        /// Holds the indices of the definitions whose names match the current pattern. It is
        /// rebuilt on each solve and serves as the match test inside GetNestedBlocks.
        /// </summary>
        internal HashSet<int> definitionIndices = new HashSet<int>();
        public Component_RefBlockName()
          : base("Reference Block by Name", "RefBlock",
            "Reference Block Instance by Block Name",
            "selreTo", "01 Reference")
        {
            // The second possible input slot moves the name input to index 1 whenever
            // _hasFilePaths is set, as SolveInstance reads it.
            MaxNumberOfInputs = 2;
            BaseNumberOfInputs = 1;

            // Adds the nested-blocks toggle, off by default; SolveInstance reads it as
            // booleanToggles[1].
            AddToggleState("getNestedBlocks", "Get Nested Blocks", "",
                "+ Nested", "If checked, nested blocks will also be returned.", false);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {            
            pManager.AddTextParameter("Block Name", "[]BN", "Block Names to reference. Connect Value list to populate with names of blocks in the active document.", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.Register_GenericParam("Block Instances", "B", "Referenced Block(s)", GH_ParamAccess.list);
            RegisterAutoFills();
        }

        internal override void RegisterAutoFills()
        {
            // Links the name input to a value list of block definition names, so a connected value
            // list can be filled from the document.
            Interaction.AutoFillValueList.RegisterParam(Params.Input[0], Interaction.AutoFillValueList.ValueListType.BlockDefinitions);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!_validInputs) { return; }
            // AssignRhinoDoc sets _rhinoDoc, and every lookup below uses that document.
            AssignRhinoDoc(ref _rhinoDoc, DA);

            // The default is never used as a pattern, because if GetData fails the solve returns
            // immediately.
            string blockName = "*";
            bool getNested = booleanToggles[1].State;

            if ( !DA.GetData(_hasFilePaths ? 1 : 0, ref blockName) ) { return; }

            definitionIndices = new HashSet<int>();
            var nestedDefinitionIndexes = new HashSet<int>();

            foreach (var definition in _rhinoDoc.InstanceDefinitions)
            {
                // IsTextMatch compares each definition name with the pattern and follows the
                // component's case-sensitivity setting.
                if (Utilities.Attributes.IsTextMatch(definition.Name, blockName, CaseSensitive)) 
                {
                    definitionIndices.Add(definition.Index);
                }
            }

            // Records every definition that uses a matched one, so its instances can be searched
            // for nested matches. For example, if definition 3 matches and definition 7 contains a
            // block of 3, index 7 joins nestedDefinitionIndexes.
            if (getNested)
            {
                foreach (var definition in _rhinoDoc.InstanceDefinitions)
                {
                    foreach (var defID in definitionIndices)
                    {
                        if (definition.UsesDefinition(defID) >= 1) 
                        {
                            nestedDefinitionIndexes.Add(definition.Index);
                        }
                    }
                }
            }

            // When no definition name matches, nothing is set on the output.
            if (definitionIndices.Count == 0) { return; }

            // FilterSettings limits which instance objects are fetched, and the result is copied
            // to a list so items can be removed from it in place.
            var getObjects = _rhinoDoc.Objects.GetObjectsByType<Rhino.DocObjects.InstanceObject>(FilterSettings).ToList();

            var output = new List<SelreToAttributedGeometry>();
            // Walking from the end lets RemoveAt drop items without shifting the indices not yet
            // visited.
            for (int i = getObjects.Count() -1; i >= 0; i--)
            {
                // An instance of a using definition contributes its nested matches to output. The
                // instance itself stays in getObjects only if its own definition also matches.
                if (nestedDefinitionIndexes.Contains(getObjects[i].InstanceDefinition.Index) && getNested)
                {
                    output.AddRange(GetNestedBlocks(getObjects[i]));
                }
                
                if (definitionIndices.Contains(getObjects[i].InstanceDefinition.Index)) 
                {
                    continue;              
                }
                else
                {
                    getObjects.RemoveAt(i);
                }
            }        

            // Each remaining top-level instance becomes either a ghost or full geometry, depending
            // on UseGhostGeometry.
            var converted = getObjects.Select<Rhino.DocObjects.InstanceObject, IGH_GeometricGoo>(x =>
            {
                if (UseGhostGeometry)
                    return Utilities.Convert.RhinoObjectToSelreToGhost(x, _rhinoDoc);
                else
                    return Utilities.Convert.RhinoObjectToGeoGoo(x, _rhinoDoc);
            }).ToList();

            // Nested results follow the top-level ones in the output list.
            converted.AddRange(output);
            DA.SetDataList(0, converted);
        }

        protected override Bitmap Icon { get => Properties.Resources.ef_Reference_Block_by_Name; }
        public override Guid ComponentGuid { get => new Guid("773F97ED-F9E3-4C9C-ACA9-FC5062DFC61F"); }

        /// <summary>
        /// Collects matching blocks nested at any depth inside the definition of topInstanceObject,
        /// placed in that instance's space. A direct child whose definition matches becomes a
        /// SelreToBlock with transform xf * child transform. A child whose definition only uses a
        /// match is recursed into, and each block returned from it is transformed by xf, so
        /// transforms compose from outermost to innermost. A matching child is not searched
        /// further, so a match nested inside another match is not returned separately.
        /// </summary>
        private List<SelreToAttributedGeometry> GetNestedBlocks(Rhino.DocObjects.InstanceObject topInstanceObject)
        {
            var instanceBlocks = new List<SelreToAttributedGeometry>();

            Rhino.DocObjects.InstanceDefinition instanceDefinition = topInstanceObject.InstanceDefinition;
            Rhino.Geometry.Transform xf = topInstanceObject.InstanceXform;
            // The model's InstanceDefinitionTable maps each Rhino definition to the
            // SelreToInstanceDefinition that a SelreToBlock is built from.
            SelreToModel model = GlobalModelReference.GetOrLoadSelreToModel(_rhinoDoc);
            for (int i = 0; i < topInstanceObject.InstanceDefinition.ObjectCount; i++) 
            {
                var currentObj = instanceDefinition.Object(i);
                if (currentObj is not null &&
                    currentObj is Rhino.DocObjects.InstanceObject nestedInstance) //Is a Instance Object (Nested Block)
                {
                    if (definitionIndices.Contains(nestedInstance.InstanceDefinition.Index)) //Definition matches search
                    {
                        var def = model.InstanceDefinitionTable[nestedInstance.InstanceDefinition] as SelreToInstanceDefinition;
                        SelreToBlock newBlock = new SelreToBlock(def, xf * nestedInstance.InstanceXform);                    
                        instanceBlocks.Add(new SelreToAttributedGeometry(newBlock, new SelreToData(nestedInstance, _rhinoDoc) ));
                        continue;
                    }

                    // The break after the first used definition stops one child from being
                    // recursed into again when it uses several matched definitions.
                    foreach (var defID in definitionIndices)
                    {
                        if (nestedInstance.InstanceDefinition.UsesDefinition(defID) >= 1) 
                        {
                            var subBlocks = GetNestedBlocks(nestedInstance);
                            foreach (var block in subBlocks)
                            {
                                block.Transform(xf);
                                instanceBlocks.Add(block);
                            }
                            break;
                        }
                    }

                }
            }
            return instanceBlocks;
        }
    }
}
