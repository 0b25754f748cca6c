/*
 * Positions and creates description parameters on the Grasshopper canvas around existing objects.
 * AddParam creates a hidden description parameter at the left or right edge of a source parameter
 * and adds it to the active document and an optional undo record. AddedParamAdmin then refreshes
 * its layout, expires its solution and selects it. AlignParams shifts a batch of parameters
 * sideways as a group beside a component, and PlaceFloatingParams shifts unconnected ones by a
 * fixed offset. FindParameterNickName picks the name to show for a parameter, preferring
 * description parameters it is wired to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using System.Drawing;

namespace SelreTo.Interaction
{
    static class ParameterUtilities
    {
        //Appoints positions around connected objects
        internal static void AlignParams(IGH_Component component, List<IGH_Param> addedParams, bool left, float offset = 100, GH_UndoRecord undoRecord = null)
        {
            // An empty list returns here because the widest element is read from the end of the
            // sorted array below.
            if (addedParams.Count == 0) return;

            int paramCount = addedParams.Count;
            float[] widths = new float[paramCount];
            IGH_Param[] sortedParams = addedParams.ToArray();
            int index = 0;
            foreach (var param in addedParams)
            {
                widths[index] = param.Attributes.Bounds.Width;
                index++;
            }
            // Sorts the parameters by their current width, ascending, keeping both arrays in step,
            // so the last entry is the widest one and its bounds set the common edge for the
            // group.
            Array.Sort(widths, sortedParams);
            
            int count = sortedParams.Length;
            
            var paramWithFurthestReach = sortedParams[sortedParams.Length - 1];
            var furthestThrowPivot = paramWithFurthestReach.Attributes.Pivot;
            var furthestThrowBounds = paramWithFurthestReach.Attributes.Bounds;

            // Distances from the component pivot to its left and right bounds; the left one is
            // normally negative.
            var compLeftBoundThrow = component.Attributes.Bounds.Left - component.Attributes.Pivot.X;
            var compRightBoundThrow = component.Attributes.Bounds.Right - component.Attributes.Pivot.X;

            foreach (var param in addedParams)
            {
                var currentPivot = param.Attributes.Pivot;
                var currentBounds = param.Attributes.Bounds;
                float newX = 0;

                // Worked case, moving left with offset 100: a parameter that is itself the widest,
                // with pivot X 500 and bounds 480 to 560, beside a component whose left bound lies
                // 50 left of its pivot, gets 500 - 0 - (560 - 500) - 100 - 50 = 290. A narrower
                // parameter first subtracts the gap between its left edge and the widest one's
                // left edge, which lines up the left edges.
                if (left)
                {
                    newX = currentPivot.X - (currentBounds.Left - furthestThrowBounds.Left);
                    newX -= furthestThrowBounds.Right - furthestThrowPivot.X;
                    newX += (-offset);
                    newX += compLeftBoundThrow;
                }
                else
                {
                    // The right-hand case mirrors this with right edges, then adds the offset and
                    // the component's right throw.
                    newX = currentPivot.X - (currentBounds.Right - furthestThrowBounds.Right);
                    newX -= furthestThrowBounds.Left - furthestThrowPivot.X;
                    newX += offset;
                    newX += compRightBoundThrow;
                }
                var correctPivot = new PointF(newX, currentPivot.Y);
                
                if (undoRecord != null)
                {
                    // The pivot action is created before the pivot is assigned, so the record
                    // holds the old position for undo.
                    var undoAction = new GH_PivotAction(param);
                    undoRecord.AddAction(undoAction);
                }
                
                param.Attributes.Pivot = correctPivot;
                // Expiring and then performing the layout recomputes the bounds from the new
                // pivot, so later reads see the moved shape.
                param.Attributes.ExpireLayout();
                param.Attributes.PerformLayout();
            }
        }

        //Adds params w/o connections
        internal static void PlaceFloatingParams(List<IGH_Param> addedParams, float offset = 100)
        {
            foreach (var currentParam in addedParams)
            {
                var currentPivot = currentParam.Attributes.Pivot;
                // Only the X coordinate moves, by offset, with no reference to any other object.
                var correctPivot = new PointF(currentPivot.X + offset, currentPivot.Y);
                currentParam.Attributes.Pivot = correctPivot;
                currentParam.Attributes.ExpireLayout();
                currentParam.Attributes.PerformLayout();
                // Passing false marks the parameter for recomputation without starting a new
                // solution here.
                currentParam.ExpireSolution(false);
            }
        }

        //Create a copy list for reconnecting
        internal static List<T> CopyList<T>(List<T> sourceList) 
        {
            //returns a total copy of the items in the first list
            return sourceList.ToList();
        }

        //Sometimes a param doesnt hold the right nickname
        internal static string FindParameterNickName(IGH_Param param, bool input)
        {
            string name = string.Empty;

            // Priority order: the parameter itself if it is a description parameter, then the
            // first such source for inputs or the first such recipient for outputs, then its Name,
            // and its NickName only when Name is empty.
            if (param.TypeName.Equals("selreToDataDescription")) return param.NickName;
            
            if (input) { foreach (var source in param.Sources) {
                if (source.TypeName.Equals("selreToDataDescription")) return source.NickName; } }

            if (!input) { foreach (var recipient in param.Recipients) {
                if (recipient.TypeName.Equals("selreToDataDescription")) return recipient.NickName; } }

            if (param.Name != "") name = param.Name;
            else name = param.NickName; //catches original
            
            return name;
        }
        
        //Add param at a certain position
        static internal IGH_Param AddParam(IGH_Param sourceParam, bool left, PointF newPivot = new PointF(), GH_UndoRecord undoRecord = null)
        {
            PointF sourceParamPivot = sourceParam.Attributes.Pivot;
            var paramX = 0F;
            
            if (left) paramX = sourceParam.Attributes.Bounds.Left;
            else paramX = sourceParam.Attributes.Bounds.Right;

            // A default point means no position was given, so the pivot goes to the source's left
            // or right edge at the source pivot height; an explicit (0, 0) is treated the same
            // way.
            if (newPivot.IsEmpty) newPivot = new PointF(paramX, sourceParamPivot.Y);

            // The new parameter is hidden and no wires are made here.
            var newParam = new Components.Params.Param_DataDesc() { Hidden = true };
            
            if (undoRecord != null)
            { 
                var undoAction = new GH_AddObjectAction(newParam);
                undoRecord.AddAction(undoAction);
            }
            
            // The parameter goes into the document of the active canvas, so this call needs a
            // canvas with an open document.
            Instances.ActiveCanvas.Document.AddObject(newParam, false, Instances.ActiveCanvas.Document.ObjectCount + 1);
            newParam.Attributes.Pivot = newPivot;
            return newParam;
        }

        internal static void AddedParamAdmin (IGH_Param insertedParam, bool left)
        {
            // Rebuilds the inserted parameter's layout, marks its solution expired without
            // recomputing now, and leaves it selected.
            insertedParam.Attributes.ExpireLayout();
            insertedParam.Attributes.PerformLayout();
            insertedParam.ExpireSolution(false);
            insertedParam.Attributes.Selected = true;
        }
    }
}
