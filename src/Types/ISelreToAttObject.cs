/*
 * Declares the bake duplicate-name and preset enums, plus an interface for GH_IO-serializable goo
 * that exposes Rhino attributes, user strings, SelreTo data, a full path and a source file.
 */
using GH_IO;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

namespace SelreTo.Types {
	public enum ResolveDuplicateNameMethod { ThrowError, Overwrite, UseExisting, AddSuffix }
	public enum BakeSettingPresets { Safest, Custom, Moderate, Bulldoze }

	public interface ISelreToAttObject: IGH_Goo, GH_ISerializable {

		string[] GetUserStrings();
		string GetUserString(string key);
		Rhino.DocObjects.ObjectAttributes GetObjectAttributes();
		string GetFullPath();
		SelreToData GetSelreToData();
		string GetSourceFile();
	}	
}
