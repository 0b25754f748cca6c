using Grasshopper.Kernel.Types;
using GH_IO.Serialization;

namespace SelreTo.Types
{
    public partial class SelreToModel : IGH_Goo, GH_IO.GH_ISerializable
    {
        public SelreToModel()
        {

        }

        public SelreToModel(SelreToModel selreToModel)
        {
            rhinoDocument = selreToModel.rhinoDocument;
        }

        public SelreToModel(Rhino.RhinoDoc rhinoDoc)
        {
            rhinoDocument = rhinoDoc;
        }

        public bool IsValid => this is not null;

        public string IsValidWhyNot
        {
            get
            {
                if (IsValid) return string.Empty;
                return "This " + TypeName + " is not valid, but I don't know why.";
            }
        }

        public string TypeName => "SelreTo Model Reference";

        public string TypeDescription => "SelreTo Model Reference";

        public bool CastFrom(object source)
        {
            if (source is null)
            {
                return false;
            }
            if (source is SelreToModel)
            {
                return true;
            }
            return false;
        }

        public bool CastTo<T>(out T target)
        {
            if (typeof(SelreToModel).IsAssignableFrom(typeof(T)))
            {
                object ptr = rhinoDocument;
                target = (T)ptr;
                return true;
            }
            target = default;
            return false;
        }

        public IGH_Goo Duplicate()
        {
            return new SelreToModel(this);
        }

        public IGH_GooProxy EmitProxy() { return null; }

        public bool Read(GH_IReader reader) { return true; }

        public object ScriptVariable()
        {
            return this;
        }

        public bool Write(GH_IWriter writer) { return true; }
    }
}
