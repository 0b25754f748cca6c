/*
 * Writes objects into an existing Rhino file and deletes others from it. ModifyFile checks the
 * path, then SortInput splits the inputs into ids to copy from the active document, referenced ids
 * grouped by their source file, and ids to delete. Execute opens the target headlessly, copies
 * everything through the inherited AddRhinoObjectToFile, then deletes. The target is saved and
 * disposed in a finally block, while source files opened along the way stay cached in
 * _modelDictionary until Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelreTo.Utilities;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;

namespace SelreTo.Types.ObjectHandlers;

internal class FileModifier : ObjectCourier
{
	private string _currentTargetFilePath;

	private RhinoDoc _targetDoc;

	private List<Guid> _guidsToAdd = new List<Guid>();

	private List<Guid> _guidsToDelete = new List<Guid>();

	/// <summary>
	/// Maps a source file path to the ids of referenced objects that were not found in the active
	/// document. It is rebuilt on each call.
	/// </summary>
	private Dictionary<string, List<Guid>> _objectDictionary = new Dictionary<string, List<Guid>>();

	/// <summary>
	/// Holds headless documents opened per source path. They are kept across ModifyFile calls and
	/// released only by Dispose.
	/// </summary>
	private Dictionary<string, RhinoDoc> _modelDictionary = new Dictionary<string, RhinoDoc>();

	/// <summary>
	/// Only the two duplicate-name choices are copied into the inherited settings.
	/// </summary>
	public FileModifier(BakeSettings bakeSettings)
	{
		BakeSettings.DuplicateBlockNameMethod = bakeSettings.DuplicateBlockNameMethod;
		BakeSettings.DuplicateDimStyle = bakeSettings.DuplicateDimStyle;
	}

	public bool ModifyFile(string filePath, List<IGH_Goo> itemsToAdd, List<IGH_Goo> itemsToDelete, bool networkSave = false)
	{
		_currentTargetFilePath = filePath;
		// Fails before any input is sorted or any document is opened.
		if (!Files.FilePathIsValidToWriteRhinoFile(filePath, createFolder: false))
		{
			throw new AccessViolationException("File cannot be written to. Either it is locked, or is not a valid Rhino filepath.");
		}
		SortInput(itemsToAdd, itemsToDelete);
		bool result;
		try
		{
			Execute();
			result = (networkSave ? Files.NetworkSave(_targetDoc, _currentTargetFilePath, 7) : _targetDoc.SaveAs(_currentTargetFilePath));
		}
		finally
		{
			// Runs even if Execute or the save throws, so the headless target is released on
			// failure too.
			_targetDoc.Dispose();
		}
		return result;
	}

	private void SortInput(List<IGH_Goo> itemsToAdd, List<IGH_Goo> itemsToDelete)
	{
		_guidsToAdd = new List<Guid>();
		_guidsToDelete = new List<Guid>();
		_objectDictionary = new Dictionary<string, List<Guid>>();
		foreach (IGH_Goo item in itemsToAdd)
		{
			string key;
			if (item is SelreToGhost selreToGhost)
			{
				// An object still present in the active document is copied from there. Otherwise
				// it is grouped under the file it came from.
				if (RhinoDoc.ActiveDoc.Objects.FindId(selreToGhost.ReferenceID) != null)
				{
					_guidsToAdd.Add(selreToGhost.ReferenceID);
					continue;
				}
				key = selreToGhost.SourceFilePath;
				if (!_objectDictionary.ContainsKey(key))
				{
					_objectDictionary.Add(key, new List<Guid>());
				}
				_objectDictionary[key].Add(selreToGhost.ReferenceID);
			}
			else if (item is SelreToAttributedGeometry { IsReferencedGeometry: not false } selreToAttributedGeometry)
			{
				if (RhinoDoc.ActiveDoc.Objects.FindId(selreToAttributedGeometry.ReferenceID) != null)
				{
					_guidsToAdd.Add(selreToAttributedGeometry.ReferenceID);
					continue;
				}
				key = selreToAttributedGeometry.GetSourceFile();
				if (!_objectDictionary.ContainsKey(key))
				{
					_objectDictionary.Add(key, new List<Guid>());
				}
				_objectDictionary[key].Add(selreToAttributedGeometry.ReferenceID);
			}
			else if (GH_Convert.ToGUID(item, out var guid, GH_Conversion.Both))
			{
				_guidsToAdd.Add(guid);
			}
		}
		// Ids to delete are taken as given, with no lookup, and are removed from the target file.
		foreach (IGH_Goo item in itemsToDelete)
		{
			switch (item)
			{
			case SelreToGhost selreToGhost:
				_guidsToDelete.Add(selreToGhost.ReferenceID);
				continue;
			case SelreToAttributedGeometry { IsReferencedGeometry: not false } selreToAttributedGeometry:
				_guidsToDelete.Add(selreToAttributedGeometry.ReferenceID);
				continue;
			}
			if (GH_Convert.ToGUID(item, out var guid, GH_Conversion.Both))
			{
				_guidsToDelete.Add(guid);
			}
		}
	}

	private bool Execute()
	{
		_targetDoc = RhinoDoc.CreateHeadless(_currentTargetFilePath);
		// The lookup is lazy, so a missing id throws partway through, after earlier objects were
		// already added to the target.
		foreach (RhinoObject rhinoObject in _guidsToAdd.Select((Guid g) => RhinoDoc.ActiveDoc.Objects.FindId(g) ?? throw SelreToException.RhinoObjectNotFound(g)))
		{
			AddRhinoObjectToFile(rhinoObject, RhinoDoc.ActiveDoc, _targetDoc);
		}
		foreach (string filePath in _objectDictionary.Keys.ToList())
		{
			if (!_modelDictionary.ContainsKey(filePath))
			{
				_modelDictionary.Add(filePath, RhinoDoc.CreateHeadless(filePath));
			}
			RhinoDoc doc = _modelDictionary[filePath];
			foreach (Guid guid in _objectDictionary[filePath])
			{
				// Checks the active document first, then the cached source file.
				RhinoObject rhinoObject = RhinoDoc.ActiveDoc.Objects.FindId(guid) ?? doc.Objects.FindId(guid) ?? throw SelreToException.RhinoObjectNotFound(guid);
				AddRhinoObjectToFile(rhinoObject, doc, _targetDoc);
			}
		}
		// Deletion runs after all additions.
		_targetDoc.Objects.Delete(_guidsToDelete, quiet: true);
		return true;
	}

	public void Dispose()
	{
		foreach (string key in _modelDictionary.Keys)
		{
			_modelDictionary[key].Dispose();
		}
	}
}
