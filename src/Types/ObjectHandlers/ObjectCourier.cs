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
	private Dictionary<(RhinoDoc, int), int> _layerMap = new Dictionary<(RhinoDoc, int), int>();

	private Dictionary<(RhinoDoc, int), int> _instanceDefinitionMap = new Dictionary<(RhinoDoc, int), int>();

	private Dictionary<Guid, Guid> _dimStyleMap = new Dictionary<Guid, Guid>();

	internal BakeSettings BakeSettings = new BakeSettings();

	internal int FindOrAddLayerToRhino(Layer layer, RhinoDoc sourceDoc, RhinoDoc destinationRhinoDoc, bool defaultLayerSettingsToExisting = false)
	{
		if (_layerMap.ContainsKey((sourceDoc, layer.Index)))
		{
			return _layerMap[(sourceDoc, layer.Index)];
		}
		string text = Attributes.RemoveFileNameFromLayer(layer.FullPath);
		int num = destinationRhinoDoc.Layers.FindByFullPath(text, -1);
		if (num != -1)
		{
			_layerMap.Add((sourceDoc, layer.Index), num);
			if (defaultLayerSettingsToExisting)
			{
				return num;
			}
			Layer layer2 = destinationRhinoDoc.Layers.FindIndex(num);
			layer.ParentLayerId = (layer2.ParentLayerId.Equals(Guid.Empty) ? Guid.Empty : layer2.ParentLayerId);
			destinationRhinoDoc.Layers.Modify(layer, num, quiet: true);
			return num;
		}
		string parentName = Layer.GetParentName(text);
		if (string.IsNullOrEmpty(parentName))
		{
			num = destinationRhinoDoc.Layers.Add(layer);
		}
		else
		{
			int num3;
			int key = sourceDoc.Layers.FindByFullPath(parentName, -1);
			if (_layerMap.ContainsKey((sourceDoc, key)))
			{
				num3 = _layerMap[(sourceDoc, key)];
			}
			else
			{
				Layer layer3 = sourceDoc.Layers.FindIndex(key);
				num3 = FindOrAddLayerToRhino(layer3, sourceDoc, destinationRhinoDoc, defaultLayerSettingsToExisting);
			}
			Layer layer4 = new Layer();
			layer4.CopyAttributesFrom(layer);
			layer4.ParentLayerId = destinationRhinoDoc.Layers.FindIndex(num3).Id;
			num = destinationRhinoDoc.Layers.Add(layer4);
		}
		_layerMap.Add((sourceDoc, layer.Index), num);
		return num;
	}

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
				int num = MigrateInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc);
				_instanceDefinitionMap.Add((sourceDoc, incomingDefinition.Index), num);
				result = num;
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
					int num2 = MigrateInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc, addSuffix: true);
					_instanceDefinitionMap.Add((sourceDoc, incomingDefinition.Index), num2);
					result = num2;
					break;
				}
				case ResolveDuplicateNameMethod.Overwrite:
				{
					int num2 = OverwriteInstanceDefinition(incomingDefinition, sourceDoc, destinationDoc);
					_instanceDefinitionMap.Add((sourceDoc, incomingDefinition.Index), num2);
					result = num2;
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
		int num = -1;
		string text = (addSuffix ? destinationDoc.InstanceDefinitions.GetUnusedInstanceDefinitionName(instanceDefinition.Name) : instanceDefinition.Name);
		if (!string.IsNullOrEmpty(instanceDefinition.SourceArchive))
		{
			num = destinationDoc.InstanceDefinitions.Add(text, string.Empty, Point3d.Origin, new List<GeometryBase> { new Sphere(Plane.WorldXY, 1.0).ToBrep() });
			destinationDoc.InstanceDefinitions.ModifySourceArchive(num, instanceDefinition.SourceArchive, instanceDefinition.UpdateType, false);
			return num;
		}
		RhinoObject[] objects = instanceDefinition.GetObjects();
		List<ObjectAttributes> list = new List<ObjectAttributes>();
		foreach (RhinoObject rhinoObject in objects)
		{
			ObjectAttributes objectAttributes = rhinoObject.Attributes.Duplicate();
			objectAttributes.LayerIndex = FindOrAddLayerToRhino(sourceDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex), sourceDoc, destinationDoc);
			list.Add(objectAttributes);
		}
		num = destinationDoc.InstanceDefinitions.Add(text, instanceDefinition.Description, Point3d.Origin, objects.Select((RhinoObject x) => x.Geometry), list);
		return num;
	}

	internal int OverwriteInstanceDefinition(InstanceDefinition instanceDefinition, RhinoDoc sourceDoc, RhinoDoc destinationDoc)
	{
		InstanceDefinition instanceDefinition2 = destinationDoc.InstanceDefinitions.Find(instanceDefinition.Name);
		int index = instanceDefinition2.Index;
		if (!string.IsNullOrEmpty(instanceDefinition.SourceArchive))
		{
			destinationDoc.InstanceDefinitions.ModifySourceArchive(index, instanceDefinition.SourceArchive, instanceDefinition.UpdateType, false);
			return index;
		}
		RhinoObject[] objects = instanceDefinition.GetObjects();
		List<ObjectAttributes> list = new List<ObjectAttributes>();
		foreach (RhinoObject rhinoObject in objects)
		{
			ObjectAttributes objectAttributes = rhinoObject.Attributes.Duplicate();
			objectAttributes.LayerIndex = FindOrAddLayerToRhino(sourceDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex), sourceDoc, destinationDoc);
			list.Add(objectAttributes);
		}
		destinationDoc.InstanceDefinitions.DestroySourceArchive(instanceDefinition2, quiet: true);
		destinationDoc.InstanceDefinitions.ModifyGeometry(instanceDefinition2.Index, objects.Select((RhinoObject x) => x.Geometry), list);
		return index;
	}

	internal Guid FindOrAddDimStyle(Guid dimStyleGuid, RhinoDoc sourceDoc, RhinoDoc destinationDoc, ResolveDuplicateNameMethod duplicateNameHandling)
	{
		if (_dimStyleMap.ContainsKey(dimStyleGuid))
		{
			return _dimStyleMap[dimStyleGuid];
		}
		DimensionStyle dimensionStyle = sourceDoc.DimStyles.FindId(dimStyleGuid);
		SelreToModel orLoadSelreToModel = GlobalModelReference.GetOrLoadSelreToModel(destinationDoc);
		if (orLoadSelreToModel.DimStyleTable.GetMatch(dimensionStyle) != null)
		{
			_dimStyleMap.Add(dimStyleGuid, dimensionStyle.Id);
			return dimensionStyle.Id;
		}
		return FindOrAddDimStyle(dimensionStyle, destinationDoc, duplicateNameHandling);
	}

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
			int num = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(), false);
			dimensionStyle = destinationDoc.DimStyles.FindIndex(num);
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
				string text = destinationDoc.DimStyles.GetUnusedStyleName(incomingStyle.Name);
				int num2 = destinationDoc.DimStyles.Add(incomingStyle.Duplicate(text, Guid.Empty, Guid.Empty), false);
				dimensionStyle = destinationDoc.DimStyles.FindIndex(num2);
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

	internal Guid AddRhinoObjectToFile(RhinoObject rhinoObject, RhinoDoc sourceDoc, RhinoDoc targetDoc)
	{
		Layer incomingLayer = sourceDoc.Layers.FindIndex(rhinoObject.Attributes.LayerIndex);
		rhinoObject.Attributes.LayerIndex = FindOrAddLayerToRhino(incomingLayer, sourceDoc, targetDoc, defaultLayerSettingsToExisting: true);
		Guid empty = Guid.Empty;
		RhinoObject rhinoObject2 = rhinoObject;
		if (rhinoObject2 is InstanceObject instanceObject)
		{
			int definitionIndex = FindOrAddInstanceDefinition(instanceObject.InstanceDefinition, sourceDoc, targetDoc, BakeSettings.DuplicateBlockNameMethod);
			empty = targetDoc.Objects.AddInstanceObject(definitionIndex, instanceObject.InstanceXform, instanceObject.Attributes);
		}
		else if (rhinoObject2 is AnnotationObjectBase annotationObjectBase)
		{
			Guid dimensionStyleId = annotationObjectBase.AnnotationGeometry.DimensionStyleId;
			annotationObjectBase.AnnotationGeometry.DimensionStyleId = FindOrAddDimStyle(dimensionStyleId, sourceDoc, targetDoc, BakeSettings.DuplicateDimStyle);
			empty = targetDoc.Objects.Add(annotationObjectBase.Geometry, annotationObjectBase.Attributes);
		}
		else
		{
			empty = targetDoc.Objects.Add(rhinoObject.Geometry, rhinoObject.Attributes);
		}
		return empty;
	}

	internal void ReInit()
	{
		_instanceDefinitionMap = new Dictionary<(RhinoDoc, int), int>();
		_layerMap = new Dictionary<(RhinoDoc, int), int>();
		_dimStyleMap = new Dictionary<Guid, Guid>();
	}
}
