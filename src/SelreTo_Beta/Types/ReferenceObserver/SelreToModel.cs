using SelreTo.Types.Blocks;
using Grasshopper.Kernel.Types;
using Rhino;
using System.Collections.Concurrent;
using System.Linq;
using GH_IO.Serialization;

namespace SelreTo.Types
{
    public partial class SelreToModel : IGH_Goo, GH_IO.GH_ISerializable
    {
        public SelreToModel() { }

        public SelreToModel(SelreToModel selreToModel)
        {
            rhinoDocument = selreToModel.rhinoDocument;
        }

        public SelreToModel(RhinoDoc rhinoDoc)
        {
            rhinoDocument = rhinoDoc;
        }

        #region IGH_Goo implementation

        public bool IsValid 
        { 
            get 
            {
                if (this == null) return false;
                return true;
            } 
        }

        public string IsValidWhyNot
        { 
            get 
            { 
                if (IsValid)
                    return string.Empty;
                else 
                    return $"This {TypeName} is not valid, but I don't know why.";
            } 
        }

        public string TypeName => "SelreTo Model Reference";

        public string TypeDescription => "SelreTo Model Reference";

        // This function is used when an instance of this type is presented in a
        // Grasshopper GH_Param<T> object, and a source type S is set as a volatile
        // object. Only sources that already are an SelreToModel are accepted.
        public bool CastFrom(object source)
        {
            if (source == null)return false;

            if (source is SelreToModel)return true;

            return false;
        }

        // This function will be used when a BaseType object needs to be extracted from
        // an instance of your type.
        public bool CastTo<T>(out T target)
        {
            if (typeof(SelreToModel).IsAssignableFrom(typeof(T)))
            {
                object blah = rhinoDocument;
                target = (T)blah;
                return true;
            }

            target = default;
            return false;
        }

        public IGH_Goo Duplicate()
        {
            return new SelreToModel(this);
        }

        public IGH_GooProxy EmitProxy()
        {
            return null;
        }

        public object ScriptVariable()
        {
            return this;
        }

        #endregion IGH_Goo implementation

        #region IGH_ISerializable implementation

        public bool Read(GH_IReader reader)
        {
            return true;
        }

        public bool Write(GH_IWriter writer)
        {
            return true;
        }

        #endregion IGH_ISerializable implementation

    }
}
