/*
 * Copies Rhino objects from one document into another, bringing along the layers, block
 * definitions and dimension styles they use. AddRhinoObjectToFile maps the object's layer first.
 * It then resolves a block definition or dimension style if the object needs one, and finally adds
 * the geometry and attributes to the target. Each resolved item is cached, so a source layer,
 * definition or style is handled once. Layer and definition caches are keyed by source document
 * and index, and the style cache by source id. No cache records the destination document, so
 * ReInit clears them for reuse with another target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelreTo.Utilities;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Render;
using Rhino.Runtime;

namespace SelreTo.Types.ObjectHandlers;

internal abstract class ObjectCourier
{
	/// <summary>
	/// Maps a source layer, as (source document, layer index), to its layer index in the
	/// destination.
	/// </summary>
	private Dictionary<(RhinoDoc, int), int> _layerMap = new Dictionary<(RhinoDoc, int), int>();

	/// <summary>
	/// Maps a source block definition, as (source document, definition index), to its index in the
	/// destination.
	/// </summary>
	private Dictionary<(RhinoDoc, int), int> _instanceDefinitionMap = new Dictionary<(RhinoDoc, int), int>();

	/// <summary>
	/// Maps a source dimension style id to the id used in the destination.
	/// </summary>
	private Dictionary<Guid, Guid> _dimStyleMap = new Dictionary<Guid, Guid>();

	internal BakeSettings BakeSettings = new BakeSettings();

	/// <summary>
	/// Returns the destination layer index for a source layer, matched by full path after
	/// Attributes.RemoveFileNameFromLayer. An existing match is reused and, unless
	/// defaultLayerSettingsToExisting is set, overwritten with the source layer's settings. A
	/// missing layer is created, with its parent resolved first by recursion. For example, copying
	/// A::B::C into a file with none of them adds A, then B under A, then C under B, caching each.
	/// </summary>
	internal int FindOrAddLayerToRhino(Layer layer, RhinoDoc sourceDoc, RhinoDoc destinationRhinoDoc, bool defaultLayerSettingsToExisting = false)
	{
		if (_layerMap.ContainsKey((sourceDoc, layer.Index)))
		{
			return _layerMap[(sourceDoc, layer.Index)];
		}
		string layerPath = Attributes.RemoveFileNameFromLayer(layer.FullPath);
		int layerIndex = destinationRhinoDoc.Layers.FindByFullPath(layerPath, -1);
		if (layerIndex != -1)
		{
			_layerMap.Add((sourceDoc, layer.Index), layerIndex);
			if (defaultLayerSettingsToExisting)
			{
				return layerIndex;
			}
			Layer existingLayer = destinationRhinoDoc.Layers.FindIndex(layerIndex);
			// Keeps the destination layer's parent, so applying the source settings does not move
			// it in the layer tree.
			layer.ParentLayerId = (existingLayer.ParentLayerId.Equals(Guid.Empty) ? Guid.Empty : existingLayer.ParentLayerId);
			destinationRhinoDoc.Layers.Modify(layer, layerIndex, quiet: true);
			return layerIndex;
		}
		string parentName = Layer.GetParentName(layerPath);
		if (string.IsNullOrEmpty(parentName))
		{
			// A top-level layer is added as it is.
			layerIndex = destinationRhinoDoc.Layers.Add(layer);
		}
		else
		{
			int parentIndex;
			// The parent is found in the source document by path, so it resolves through the same
			// cache and recursion.
			int sourceParentIndex = sourceDoc.Layers.FindByFullPath(parentName, -1);
			if (_layerMap.ContainsKey((sourceDoc, sourceParentIndex)))
			{
				parentIndex = _layerMap[(sourceDoc, sourceParentIndex)];
			}
			else
			{
				Layer sourceParentLayer = sourceDoc.Layers.FindIndex(sourceParentIndex);
				parentIndex = FindOrAddLayerToRhino(sourceParentLayer, sourceDoc, destinationRhinoDoc, defaultLayerSettingsToExisting);
			}
			// The new layer copies the source settings but takes its parent id from the
			// destination, because the source parent id belongs to the other document.
			Layer newLayer = new Layer();
			newLayer.CopyAttributesFrom(layer);
			newLayer.ParentLayerId = destinationRhinoDoc.Layers.FindIndex(parentIndex).Id;
			layerIndex = destinationRhinoDoc.Layers.Add(newLayer);
		}
		_layerMap.Add((sourceDoc, layer.Index), layerIndex);
		return layerIndex;
	}

	/// <summary>
	/// Returns the destination index for a source block definition, matched by name. With no name
	/// clash the definition is copied. On a clash the chosen method throws, reuses the existing
	/// definition, copies it under a free name, or replaces its contents. Every outcome that does
	/// not throw is cached.
	/// </summary>
	internal int FindOrAddInstanceDefinition(InstanceDefinition incomingDefinition, RhinoDoc sourceDoc, RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)
	{
		int result;
		if (_instanceDefinitionMap.ContainsKey((sourceDoc, incomingDefinition.Index)))
		{
			result = _instanceDefinitionMap[(sourceDoc, incomingDefinition.Index)];
		}
		else
		{
			InstanceDefinition instanceDefinition = destinationDoc.InstanceDefinitions.Find(incomingDefinition.Name);
			if (instanceDefinition == null)
			{
				int definitionIndex = MigrateInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc);
				_instanceDefinitionMap.Add((sourceDoc, incomingDefinition.Index), definitionIndex);
				result = definitionIndex;
			}
			else
			{
				switch (duplicateNameHandling)
				{
				case ResolveDuplicateNameMethod.ThrowError:
					throw new AccessViolationException("Definition with name '" + incomingDefinition.Name + "' already exists.");
				case ResolveDuplicateNameMethod.UseExisting:
					_instanceDefinitionMap.Add((sourceDoc, incomingDefinition.Index), instanceDefinition.Index);
					result = instanceDefinition.Index;
					break;
				case ResolveDuplicateNameMethod.AddSuffix:
				{
					int definitionIndex = MigrateInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc, addSuffix: true);
					_instanceDefinitionMap.Add((sourceDoc, incomingDefinition.Index), definitionIndex);
					result = definitionIndex;
					break;
				}
				case ResolveDuplicateNameMethod.Overwrite:
				{
					int definitionIndex = OverwriteInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc);
					_instanceDefinitionMap.Add((sourceDoc, incomingDefinition.Index), definitionIndex);
					result = definitionIndex;
					break;
				}
				default:
					throw new ArgumentOutOfRangeException();
				}
			}
		}
		return result;
	}

	internal int MigrateInstanceDefinition(InstanceDefinition instanceDefinition, RhinoDoc sourceDoc, RhinoDoc destinationDoc, bool addSuffix = false)
	{
		int definitionIndex = -1;
		string definitionName = (addSuffix ? destinationDoc.InstanceDefinitions.GetUnusedInstanceDefinitionName(instanceDefinition.Name) : instanceDefinition.Name);
		// A linked definition is created with a unit sphere at the origin as placeholder geometry,
		// then pointed at its source archive with the same update type.
		if (!string.IsNullOrEmpty(instanceDefinition.SourceArchive))
		{
			definitionIndex = destinationDoc.InstanceDefinitions.Add(definitionName, string.Empty, Point3d.Origin, new List<GeometryBase> { new Sphere(Plane.WorldXY, 1.0).ToBrep() });
			destinationDoc.InstanceDefinitions.ModifySourceArchive(definitionIndex, instanceDefinition.SourceArchive, instanceDefinition.UpdateType, false);
			return definitionIndex;
		}
		RhinoObject[] objects = instanceDefinition.GetObjects();
		List<ObjectAttributes> attributesList = new List<ObjectAttributes>();
		// Each member object's attributes are duplicated and given the destination layer index.
		// The list stays aligned one-to-one with the geometry passed below.
		foreach (RhinoObject rhinoObject in objects)
		{
			ObjectAttributes objectAttributes = rhinoObject.Attributes.Duplicate();
			objectAttributes.LayerIndex = FindOrAddLayerToRhino(sourceDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex), sourceDoc, destinationDoc);
			attributesList.Add(objectAttributes);
		}
		definitionIndex = destinationDoc.InstanceDefinitions.Add(definitionName, instanceDefinition.Description, Point3d.Origin, objects.Select((RhinoObject x) => x.Geometry), attributesList);
		return definitionIndex;
	}

	/// <summary>
	/// Replaces the contents of the destination definition with the same name and keeps its index.
	/// The caller reaches this only after finding that name in the destination.
	/// </summary>
	internal int OverwriteInstanceDefinition(InstanceDefinition instanceDefinition, RhinoDoc sourceDoc, RhinoDoc destinationDoc)
	{
		InstanceDefinition existingDefinition = destinationDoc.InstanceDefinitions.Find(instanceDefinition.Name);
		int index = existingDefinition.Index;
		if (!string.IsNullOrEmpty(instanceDefinition.SourceArchive))
		{
			destinationDoc.InstanceDefinitions.ModifySourceArchive(index, instanceDefinition.SourceArchive, instanceDefinition.UpdateType, false);
			return index;
		}
		RhinoObject[] objects = instanceDefinition.GetObjects();
		List<ObjectAttributes> attributesList = new List<ObjectAttributes>();
		foreach (RhinoObject rhinoObject in objects)
		{
			ObjectAttributes objectAttributes = rhinoObject.Attributes.Duplicate();
			objectAttributes.LayerIndex = FindOrAddLayerToRhino(sourceDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex), sourceDoc, destinationDoc);
			attributesList.Add(objectAttributes);
		}
		// The existing archive link is removed before the geometry is replaced.
		destinationDoc.InstanceDefinitions.DestroySourceArchive(existingDefinition, quiet: true);
		destinationDoc.InstanceDefinitions.ModifyGeometry(existingDefinition.Index, objects.Select((RhinoObject x) => x.Geometry), attributesList);
		return index;
	}

	/// <summary>
	/// Returns the destination id for a source style id. When the destination model's style table
	/// already holds a match, the id is recorded and returned. Otherwise the style is resolved by
	/// name in the overload below.
	/// </summary>
	internal Guid FindOrAddDimStyle(Guid dimStyleGuid, RhinoDoc sourceDoc, RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)
	{
		if (_dimStyleMap.ContainsKey(dimStyleGuid))
		{
			return _dimStyleMap[dimStyleGuid];
		}
		DimensionStyle dimensionStyle = sourceDoc.DimStyles.FindId(dimStyleGuid);
		SelreToModel destinationModel = GlobalModelReference.GetOrLoadSelreToModel(destinationDoc);
		if (destinationModel.DimStyleTable.GetMatch(dimensionStyle) != null)
		{
			_dimStyleMap.Add(dimStyleGuid, dimensionStyle.Id);
			return dimensionStyle.Id;
		}
		return FindOrAddDimStyle(dimensionStyle, destinationDoc, duplicateNameHandling);
	}

	/// <summary>
	/// Resolves a style by name in the destination. A missing style is added as a copy, and a clash
	/// is handled by the chosen method. A null style throws; it also arrives here when the source
	/// id was not found.
	/// </summary>
	internal Guid FindOrAddDimStyle(DimensionStyle incomingStyle, RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)
	{
		if (incomingStyle == null)
		{
			throw new ArgumentException("Could not find DimStyle in the source file.");
		}
		DimensionStyle dimensionStyle = destinationDoc.DimStyles.FindName(incomingStyle.Name);
		Guid result;
		if (dimensionStyle == null)
		{
			int styleIndex = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(), false);
			dimensionStyle = destinationDoc.DimStyles.FindIndex(styleIndex);
			_dimStyleMap.Add(incomingStyle.Id, dimensionStyle.Id);
			result = dimensionStyle.Id;
		}
		else
		{
			switch (duplicateNameHandling)
			{
			case ResolveDuplicateNameMethod.ThrowError:
				throw new AccessViolationException("DimStyle '" + incomingStyle.Name + "' already exists.");
			case ResolveDuplicateNameMethod.Overwrite:
				destinationDoc.DimStyles.Modify(incomingStyle, dimensionStyle.Id, quiet: false);
				_dimStyleMap.Add(incomingStyle.Id, dimensionStyle.Id);
				result = dimensionStyle.Id;
				break;
			case ResolveDuplicateNameMethod.UseExisting:
				_dimStyleMap.Add(incomingStyle.Id, dimensionStyle.Id);
				result = dimensionStyle.Id;
				break;
			case ResolveDuplicateNameMethod.AddSuffix:
			{
				// The copy gets a free name from GetUnusedStyleName and is passed an empty id and
				// parent id.
				string unusedName = destinationDoc.DimStyles.GetUnusedStyleName(incomingStyle.Name);
				int styleIndex = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(unusedName, Guid.Empty, Guid.Empty), false);
				dimensionStyle = destinationDoc.DimStyles.FindIndex(styleIndex);
				_dimStyleMap.Add(incomingStyle.Id, dimensionStyle.Id);
				result = dimensionStyle.Id;
				break;
			}
			default:
				throw new ArgumentOutOfRangeException("duplicateNameHandling", duplicateNameHandling, null);
			}
		}
		return result;
	}

	/// <summary>
	/// Copies one object into targetDoc and returns the id of the added object. The mapped layer
	/// index is written into the object's own attributes, which are then handed to Add. Existing
	/// destination layers keep their settings on this path.
	/// </summary>
	internal Guid AddRhinoObjectToFile(RhinoObject rhinoObject, RhinoDoc sourceDoc, RhinoDoc targetDoc)
	{
		Layer incomingLayer = sourceDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex);
		rhinoObject.Attributes.LayerIndex = FindOrAddLayerToRhino(incomingLayer, sourceDoc, targetDoc, defaultLayerSettingsToExisting: true);
		Guid addedId = Guid.Empty;
		if (rhinoObject is InstanceObject instanceObject)
		{
			int definitionIndex = FindOrAddInstanceDefinition(instanceObject.InstanceDefinition, sourceDoc, targetDoc, BakeSettings.DuplicateBlockNameMethod);
			// Block instances are added by the destination definition index, with the source
			// transform.
			addedId = targetDoc.Objects.AddInstanceObject(definitionIndex, instanceObject.InstanceXform, instanceObject.Attributes);
		}
		else if (rhinoObject is AnnotationObjectBase annotationObjectBase)
		{
			Guid dimensionStyleId = annotationObjectBase.AnnotationGeometry.DimensionStyleId;
			// Annotations have their style id switched to the destination style before the
			// geometry is added.
			annotationObjectBase.AnnotationGeometry.DimensionStyleId = FindOrAddDimStyle(dimensionStyleId, sourceDoc, targetDoc, BakeSettings.DuplicateDimStyle);
			addedId = targetDoc.Objects.Add(annotationObjectBase.Geometry, annotationObjectBase.Attributes);
		}
		else
		{
			addedId = targetDoc.Objects.Add(rhinoObject.Geometry, rhinoObject.Attributes);
		}
		return addedId;
	}

	/// <summary>
	/// Clears all three caches. This is needed before the courier is reused with other documents,
	/// because cached indices and ids refer to one destination.
	/// </summary>
	internal void ReInit()
	{
		_instanceDefinitionMap = new Dictionary<(RhinoDoc, int), int>();
		_layerMap = new Dictionary<(RhinoDoc, int), int>();
		_dimStyleMap = new Dictionary<Guid, Guid>();
	}
}
