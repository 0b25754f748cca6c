using System;
using System.Collections.Generic;
using System.IO;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Rhino;
using Rhino.DocObjects;

namespace SelreTo.Types.Components;

/// <summary>
/// Base of the components that reference objects from the active document, or from model files named by an
/// optional path input that can be inserted in front of the component's own inputs (zoomable UI).
/// </summary>
public abstract class SelreToReferenceComponent : SelreToComponent, IGH_VariableParameterComponent
{
	/// <summary>Number of inputs with the model-file input.</summary>
	protected int MaxNumberOfInputs;
	/// <summary>Number of the component's own inputs.</summary>
	protected int BaseNumberOfInputs;

	protected bool _validInputs = true;
	protected RhinoDoc _rhinoDoc;
	protected Dictionary<string, RhinoDoc> modelDictionary = new Dictionary<string, RhinoDoc>();

	protected ObjectEnumeratorSettings FilterSettings { get; } = new ObjectEnumeratorSettings
	{
		ActiveObjects = true,
		ReferenceObjects = true,
		LockedObjects = true,
		HiddenObjects = true
	};

	/// <summary>True when the model-file input is present (it is the first input).</summary>
	protected bool _hasFilePaths => MaxNumberOfInputs > BaseNumberOfInputs && Params.Input.Count > BaseNumberOfInputs;

	/// <summary>
	/// ignoreCase defaults to true, so matching ignores case unless it is turned off.
	/// </summary>
	protected bool CaseSensitive => !GetValue("ignoreCase", true);

	protected bool UseGhostGeometry => booleanToggles[0].State;

	protected SelreToReferenceComponent(string name, string nickname, string description, string category, string subCategory)
		: base(name, nickname, description, category, subCategory)
	{
		AddToggleState("ghostGeometry", "Use Ghost Geometry", "", "Ghost",
			"When checked, lightweight Ghost Geometry is returned instead of the geometry. Use Manifest Ghost Geometry to get the geometry back.", false);
	}

	protected override void BeforeSolveInstance()
	{
		base.BeforeSolveInstance();
		// Documents opened in the previous solution are unregistered from the live models and
		// disposed before the dictionary is replaced. Each solution therefore opens each path
		// afresh.
		foreach (var doc in modelDictionary.Values)
		{
			GlobalModelReference.RemoveLiveModel(doc);
			doc.Dispose();
		}
		modelDictionary = new Dictionary<string, RhinoDoc>();
		_validInputs = true;

		if (_hasFilePaths)
		{
			foreach (var goo in Params.Input[0].VolatileData.AllData(true))
			{
				string path = goo?.ToString();
				// Null or empty paths are skipped because AssignRhinoDoc uses the active document
				// for them. Only a non-empty path to a missing file sets _validInputs to false.
				if (string.IsNullOrEmpty(path) || File.Exists(path)) continue;
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Model file '{path}' does not exist.");
				_validInputs = false;
			}
		}
		else if (RhinoDoc.ActiveDoc == null)
		{
			AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "There is no active Rhino document.");
			_validInputs = false;
		}
	}

	/// <summary>
	/// The document to reference from: the model named by the path input of this iteration, else the active document.
	/// </summary>
	protected void AssignRhinoDoc(ref RhinoDoc rhinoDoc, IGH_DataAccess DA)
	{
		string path = null;
		// Input 0 is read as a path only when the file input is present; otherwise index 0 is the
		// component's own first input.
		rhinoDoc = _hasFilePaths && DA.GetData(0, ref path) && !string.IsNullOrEmpty(path)
			? GetRhinoDoc(ref modelDictionary, path, true)
			: RhinoDoc.ActiveDoc;
	}

	/// <summary>
	/// Opens the model at filePath headless, once per dictionary. With useActiveDoc, an empty path or the active
	/// document's own path gives the active document.
	/// </summary>
	public static RhinoDoc GetRhinoDoc(ref Dictionary<string, RhinoDoc> modelDictionary, string filePath, bool useActiveDoc)
	{
		// The path comparison ignores case, so the active document's own file is returned directly
		// and not opened headless.
		if (useActiveDoc && RhinoDoc.ActiveDoc != null
			&& (string.IsNullOrEmpty(filePath) || string.Equals(RhinoDoc.ActiveDoc.Path, filePath, StringComparison.OrdinalIgnoreCase)))
			return RhinoDoc.ActiveDoc;

		modelDictionary ??= new Dictionary<string, RhinoDoc>();
		// The cache is keyed by the exact path string, so two spellings of one file open two
		// documents.
		if (modelDictionary.TryGetValue(filePath, out RhinoDoc rhinoDoc)) return rhinoDoc;

		if (!File.Exists(filePath)) throw new FileNotFoundException($"Model file '{filePath}' does not exist.", filePath);
		rhinoDoc = RhinoDoc.CreateHeadless(filePath);
		modelDictionary[filePath] = rhinoDoc;
		return rhinoDoc;
	}

	#region model-file input (zoomable UI)
	public bool CanInsertParameter(GH_ParameterSide side, int index)
	{
		// Insertion is allowed only at index 0 and only below MaxNumberOfInputs, so at most one
		// file input exists.
		return side == GH_ParameterSide.Input && index == 0 && Params.Input.Count < MaxNumberOfInputs;
	}

	public bool CanRemoveParameter(GH_ParameterSide side, int index)
	{
		return side == GH_ParameterSide.Input && index == 0 && _hasFilePaths;
	}

	public IGH_Param CreateParameter(GH_ParameterSide side, int index)
	{
		return new Param_String
		{
			Name = "Model File",
			NickName = "F",
			Description = "Path of a Rhino model to reference the objects from, instead of the active document.",
			Access = GH_ParamAccess.item,
			Optional = true
		};
	}

	public bool DestroyParameter(GH_ParameterSide side, int index) => true;

	public void VariableParameterMaintenance()
	{
	}
	#endregion
}
