/*
 * Internal enum of document event kinds, with None as the default.
 */
namespace SelreTo.Types
{
	internal enum EventType { None, DocumentChanged, Material, Layer, DimStyle, InstanceDefinition, WorksessionModelAdded }
}
