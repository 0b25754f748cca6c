/*
 * Inserts new floating parameters into the wires of selected Grasshopper parameters or components,
 * and removes selected floating parameters by wiring their sources straight to their recipients.
 * Each public entry point first calls UpdateSelection, which copies the active canvas selection
 * into SelectedObjects and then clears it. The insertion entry points also set OnlyConnected,
 * which InsertParam reads to decide whether to skip unwired parameters. Each wire change is
 * preceded by an undo action on one shared GH_UndoRecord, which is recorded on the document only
 * if it holds at least one action.
 */
using System.Collections.Generic;
using Grasshopper.Kernel;
using System.Linq;
using Grasshopper.Kernel.Undo;
using Grasshopper;
using Grasshopper.Kernel.Undo.Actions;
using System;
using Grasshopper.GUI;

namespace SelreTo.Interaction
{
    internal static class CanvasComponentManager
    {
        /// <summary>
        /// Null until UpdateSelection first runs, so both Get methods depend on it having been
        /// called.
        /// </summary>
        internal static List<IGH_DocumentObject> SelectedObjects { get; private set; }
        /// <summary>
        /// Shared static flag: when true, InsertParam creates nothing for a parameter with no wires
        /// on the side being extended.
        /// </summary>
        internal static bool OnlyConnected = false;
        internal static List<IGH_Param> GetSelectedParameters()
        {
            var parametersEnumerable = SelectedObjects.Where(p => p is IGH_Param);
            List<IGH_Param> parameters = parametersEnumerable.Cast<IGH_Param>().ToList();

            return parameters;
        }

        internal static List<IGH_Component> GetSelectedComponents()
        {
            var selectedComponentsEnumerable = SelectedObjects.Where(o => o is IGH_Component);
            var selectedComponents = selectedComponentsEnumerable.Cast<IGH_Component>().ToList();

            return selectedComponents;
        }

        internal static void UpdateSelection()
        {
            GH_Document canvasActiveDoc = Instances.ActiveCanvas.Document;
            SelectedObjects = canvasActiveDoc.SelectedObjects();
            // On an empty selection SelectedObjects is still replaced, just with an empty list,
            // and the deselect is skipped.
            if (SelectedObjects.Count == 0)
                return;

            canvasActiveDoc.DeselectAll();
        }

        #region Insert descriptions component
        public static void InsertDescriptionsComponent(GH_Document doc)
        {
            OnlyConnected = true;
            UpdateSelection();
            List<IGH_Component> selectedComponents = GetSelectedComponents();

            GH_UndoRecord undoRecord = new GH_UndoRecord("Insert descriptions components");
            foreach (IGH_Component component in selectedComponents)
            {
                GH_Component selComponent = (GH_Component) component;
                // Inputs take the default isInput of true, and outputs pass false, so each
                // selected component gets new parameters on both sides.
                List<IGH_Param> createdParameters = CreateParams(selComponent.Params.Input, undoRecord);
                ParameterUtilities.AlignParams(selComponent, createdParameters, true);

                createdParameters = CreateParams(selComponent.Params.Output, undoRecord, false);
                ParameterUtilities.AlignParams(selComponent, createdParameters, false);
            }
            if (undoRecord.ActionCount > 0) doc.UndoUtil.RecordEvent(undoRecord);
        }
        #endregion

        #region Insert descriptions left and insert descriptions right
        public static void OnInsertLeftClick(GH_Document doc)
        {
            InsertDescriptions(doc, true);
        }

        public static void OnInsertRightClick(GH_Document doc)
        {
            InsertDescriptions(doc, false);
        }

        private static void InsertDescriptions(GH_Document doc, bool isAddingLeft)
        {
            // The new floating parameters sit 60 canvas units to the left or right of the selected
            // ones.
            float xOffset = isAddingLeft ? -60 : 60;
            OnlyConnected = false;
            UpdateSelection();

            GH_UndoRecord undoRecord = new GH_UndoRecord("Insert descriptions " + (isAddingLeft ? "left" : "right"));

            // Selected standalone parameters get a new parameter on the chosen side; selected
            // components are handled in the loop below.
            List<IGH_Param> createdParameters = CreateParams(GetSelectedParameters(), undoRecord, isAddingLeft);
            ParameterUtilities.PlaceFloatingParams(createdParameters, xOffset);

            foreach (GH_Component component in GetSelectedComponents())
            {
                createdParameters = CreateParams(isAddingLeft ? component.Params.Input : component.Params.Output, undoRecord, isAddingLeft);
                ParameterUtilities.AlignParams(component, createdParameters, isAddingLeft);
            }
            if (undoRecord.ActionCount > 0) doc.UndoUtil.RecordEvent(undoRecord);
        }
        #endregion

        private static List<IGH_Param> CreateParams(List<IGH_Param> parameters, GH_UndoRecord undoRecord, bool isInput = true)
        {
            List<IGH_Param> createdParameters = new List<IGH_Param>();

            if (parameters.Count == 0)
                return createdParameters;

            foreach (IGH_Param parameter in parameters)
            {
                IGH_Param createdParam = InsertParam(parameter, undoRecord, isInput);
                // Null means InsertParam skipped an unwired parameter while OnlyConnected was set.
                if (createdParam == null) continue;
                createdParameters.Add(createdParam);
            }

            return createdParameters;
        }

        private static IGH_Param InsertParam(IGH_Param param, GH_UndoRecord undoRecord, bool addToInput = true)
        {
            string paramNickname = ParameterUtilities.FindParameterNickName(param, addToInput);

            // A copy is taken so the loops below can rewire param without changing the list they
            // iterate.
            List<IGH_Param> originalParameters =
                ParameterUtilities.CopyList((addToInput ? param.Sources : param.Recipients).ToList());

            if (originalParameters.Count == 0 && OnlyConnected) return null;

            IGH_Param createdParam = ParameterUtilities.AddParam(param, addToInput, undoRecord: undoRecord);

            // On the output side the new parameter reads from param; the recipients are moved onto
            // it below.
            if (!addToInput) createdParam.AddSource(param);

            if (paramNickname != string.Empty)
                createdParam.NickName = paramNickname;

            if (addToInput)
            {
                // Moves each original source from param to createdParam at its old index. Example:
                // sources A,B become createdParam's sources A,B, and at the end param's only
                // source is createdParam.
                foreach (IGH_Param originalParam in originalParameters)
                {
                    int originalIndex = originalParameters.IndexOf(originalParam);
                    GH_WireAction wire = new GH_WireAction(param);
                    undoRecord.AddAction(wire);

                    param.RemoveSource(originalParam);
                    createdParam.AddSource(originalParam, originalIndex);
                }
            }
            else
            {
                foreach (IGH_Param outparam in originalParameters)
                {
                    // Each recipient swaps param for createdParam at the same slot. Example:
                    // sources [X, param, Y] become [X, Y] after removal, then [X, createdParam, Y]
                    // after the insert at index 1.
                    int insertIndex = outparam.Sources.IndexOf(param);
                    GH_WireAction wire = new GH_WireAction(outparam);
                    undoRecord.AddAction(wire);

                    outparam.RemoveSource(param);
                    outparam.AddSource(createdParam, insertIndex);
                }
            }


            ParameterUtilities.AddedParamAdmin(createdParam, addToInput);
            param.Attributes.Selected = false;

            // Added only after the old sources have been moved, giving the chain source →
            // createdParam → param.
            if (addToInput)
                param.AddSource(createdParam);

            return createdParam;
        }
        #region Remove selected parameters
        public static void RemoveSelectedParameters(GH_Document doc)
        {
            UpdateSelection();

            GH_UndoRecord undoRecord = new GH_UndoRecord("Remove Selected Parameters");
            foreach (IGH_Param parameter in GetSelectedParameters())
            {
                // Only floating parameters are removed; component inputs and outputs are skipped.
                if (parameter.Kind != GH_ParamKind.floating) continue;
                RemoveParameter(parameter, undoRecord);
            }
            if (undoRecord.ActionCount > 0) doc.UndoUtil.RecordEvent(undoRecord);
        }

        private static void RemoveParameter(IGH_Param param, GH_UndoRecord undoRecord)
        {
            List<IGH_Param> outputs = ParameterUtilities.CopyList(param.Sources.ToList());
            List<IGH_Param> inputs = ParameterUtilities.CopyList(param.Recipients.ToList());
            // A parameter missing wires on either side is left in place.
            if (outputs.Count == 0 || inputs.Count == 0) return;
            foreach (IGH_Param input in inputs)
            {
                GH_WireAction wire = new GH_WireAction(input);
                undoRecord.AddAction(wire);
                // The sources of param replace it in each recipient's source list, in order, at
                // its old index. Example: recipient sources [param] with param's sources A,B:
                // insert A at 0 gives [A, param], the removal gives [A], then B is inserted at 1
                // giving [A, B].
                int insertIndex = input.Sources.IndexOf(param);
                foreach (IGH_Param output in outputs)
                {
                    input.AddSource(output, insertIndex++);
                    input.RemoveSource(param);
                }
            }

            // The object is removed from the active canvas's document, not from the doc argument.
            GH_Document canvasActiveDoc = Instances.ActiveCanvas.Document;
            GH_RemoveObjectAction remove = new GH_RemoveObjectAction(param);
            undoRecord.AddAction(remove);
            canvasActiveDoc.RemoveObject(param, false);
        }
        #endregion
    }
}
