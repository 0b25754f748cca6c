/*
 * Keeps block definitions per Grasshopper document in a static two-level dictionary, keyed first
 * by the active canvas document ID and then by definition ID. Every access goes through
 * CurrentTable, which creates the inner table for the current document on first use and subscribes
 * to Rhino's instance definition table events at that point. Definitions are added from geometry,
 * from a file path or as existing objects, and are read back by ID or by name. When Rhino reports
 * a deletion, matching definitions in the current table have their Index set to -1.
 */
using System;
using System.Collections.Generic;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects.Tables;
using Rhino.FileIO;

namespace SelreTo.Types.Blocks
{
    /// <summary>
    /// SelreTo instance definition table. Instance definition table manages multiple
    /// Blocks existing in one Grasshopper session, kept per Grasshopper document.
    /// </summary>
    static class SelreToInstanceDefinitionTable
    {
        // ghDocID,  <blockDefinitionID, blockDefinition>
        static Dictionary<Guid, Dictionary<Guid, SelreToInstanceDefinition>> _sessionDictionary = new Dictionary<Guid, Dictionary<Guid, SelreToInstanceDefinition>>();

        // Easy access to current Grasshopper Document.
        static Dictionary<Guid, SelreToInstanceDefinition> CurrentTable
        {
            get
            {
                // Registering first means the indexer below cannot throw for a document that has
                // not been seen before.
                RegisterCurrentSessionDictionary();
                return _sessionDictionary[GetGHDocID()];
            }
        }

        static private Guid _runningComponentGuid { get; set; }
        static Guid GetGHDocID()
        {
            return Instances.ActiveCanvas.Document.DocumentID;
        }
        public static void RegisterComponentGuid(Guid guid)
        {
            _runningComponentGuid = guid;
        }

        public static void RegisterCurrentSessionDictionary()
        {
            if (!_sessionDictionary.ContainsKey(GetGHDocID()))
            {
                _sessionDictionary.Add(GetGHDocID(), new Dictionary<Guid, SelreToInstanceDefinition>());
                // The handler is attached each time a new document ID is registered, not once
                // overall.
                RhinoDoc.InstanceDefinitionTableEvent += OnDefinitionDeleteByUser;
            }
        }

        public static SelreToInstanceDefinition AddEmbeddedBlockDefinition(
            List<IGH_GeometricGoo> geometricGoos,
            List<SelreToData> selretoDatas,
            string blockName,
            Rhino.Geometry.Plane basePlane)
        {
            SelreToInstanceDefinition blockDefinition =
                new SelreToInstanceDefinition(geometricGoos, selretoDatas, blockName, basePlane);
            // Dictionary.Add throws ArgumentException if a definition with the same Id is already
            // in this document's table.
            CurrentTable.Add(blockDefinition.Id, blockDefinition);
            return blockDefinition;
        }

        public static SelreToInstanceDefinition AddDefinition(SelreToInstanceDefinition selreToInstanceDefinition)
        {
            // With a duplicate ID the stored instance is kept and refreshed, and the argument is
            // returned even when it is not the stored one.
            if (!CurrentTable.ContainsKey(selreToInstanceDefinition.Id))
                CurrentTable.Add(selreToInstanceDefinition.Id, selreToInstanceDefinition);
            else
                CurrentTable[selreToInstanceDefinition.Id].Refresh();
            return selreToInstanceDefinition;
        }

        public static SelreToInstanceDefinition GetDefinition(Guid guid)
        {
            var ghDocID = GetGHDocID();
            CurrentTable.TryGetValue(guid, out SelreToInstanceDefinition insDef);
            var ins = RhinoDoc.ActiveDoc.InstanceDefinitions.FindId(guid);
            if (ins != null)
            {
                // A definition that Rhino marks as a reference gives null even if the table holds
                // it; an ID that Rhino does not know falls back to the table result, which is null
                // when absent.
                if (ins.IsReference)
                    return null;
            }
            return insDef;
        }

        public static SelreToInstanceDefinition FindByName(string blockName)
        {
            SelreToInstanceDefinition blockDefinition = null;
            // The loop does not stop at the first match, so with duplicate names the last one in
            // enumeration order wins; no match gives null.
            foreach (var key in CurrentTable.Keys)
            {
                if (CurrentTable[key].Name.Equals(blockName))
                {
                    blockDefinition = CurrentTable[key];
                }
            }
            return blockDefinition;
        }

        public static Guid AddLinkedBlockDefinition(string blockName, string filePath, bool embedded=false)
        {
            Guid insID = Guid.Empty;
            // insID was just set to Empty, so this branch always runs and each call adds a new
            // definition.
            if (insID == Guid.Empty)
            {
                SelreToInstanceDefinition insDef = new SelreToInstanceDefinition(filePath, embedded);
                CurrentTable.Add(insDef.Id, insDef);
                insID = insDef.Id;
            }
            return insID;
        }

        public static void OnDefinitionDeleteByUser(object sender, InstanceDefinitionTableEventArgs e)
        {
            if (e.EventType != InstanceDefinitionTableEventType.Deleted)
            {
                return;
            }
            // Only the current Grasshopper document's table is scanned, and matching entries stay
            // in the table with Index set to -1.
            foreach (var definition in CurrentTable.Values)
            {
                if (definition.Index == e.InstanceDefinitionIndex)
                {
                    definition.Index = -1;
                }
            }
        }

        /// <summary>
        /// Ping function. Looks up the given definition in the table of the current document
        /// and compares it with the given one.
        /// </summary>
        /// <param name="testDef"></param>
        public static void Ping(SelreToInstanceDefinition testDef)
        {
            // Both results are kept only in locals, so nothing is returned.
            SelreToInstanceDefinition fromTab = GetDefinition(testDef.Id);
            bool equals =  testDef.Equals(fromTab);
            int defCount = CurrentTable.Keys.Count;
        }
    }
}
