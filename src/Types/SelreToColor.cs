/*
 * Grasshopper colour goo that also records where a Rhino object's colour comes from. It takes both
 * colour and source from object attributes or SelreToData, and mode decides how ToString reports
 * them.
 */
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System.Drawing;

namespace SelreTo.Types
{
    public class SelreToColor : GH_Colour
    {
        public ObjectColorSource source { get; set; }

        public ColorMode mode { get; set; }

        public enum ColorMode
        {
            BySource,
            ByObject
        }

        /// <summary>
        /// Plain colours default to a from-object source.
        /// </summary>
        public SelreToColor() => source = ObjectColorSource.ColorFromObject;

        public SelreToColor(Color c) : base(c) => source = ObjectColorSource.ColorFromObject;

        public SelreToColor(SelreToData att)
        {
            source = att.Attributes.ColorSource;
            Value = att.Attributes.ObjectColor;
        }

        public SelreToColor(ObjectAttributes att)
        {
            source = att.ColorSource;
            Value = att.ObjectColor;
        }

        public override string TypeName => "SelreTo Color";
        public override string TypeDescription => "SelreTo Color";

        /// <summary>
        /// Only GH_Colour input is accepted, which includes SelreToColor, and the source is reset
        /// to from-object rather than copied.
        /// </summary>
        public override bool CastFrom(object data)
        {
            if(data is GH_Colour)
            {
                Value = ((GH_Colour)data).Value;
                source = ObjectColorSource.ColorFromObject;
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            var str = base.ToString();
            // mode defaults to BySource, its first value. Example: a layer-sourced colour prints
            // only the source name, while a from-object colour prints the source, " : " and the
            // colour text; ByObject prints only the colour.
            if (mode == ColorMode.BySource)
            {
                return source == ObjectColorSource.ColorFromObject ? source + " : " + str : source.ToString();
            }
            return str;
        }
    }
}
