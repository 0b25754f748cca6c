/*
 * Checks the attribute and layer components against the materials.3dm model. Most tests start from
 * WithModel, which opens that file and builds a tree holding the document layer Walls before the
 * test's own lines, so names of layers, materials and linetypes can resolve in the document.
 * Values go in through script inputs and are read back either from the component's own outputs or
 * from downstream components fed with @ references. Later Run calls solve the same definition
 * again.
 */
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

namespace SelreTo.Tests
{
    public class AttributesTests
    {
        // materials.3dm: layer Walls (200,0,0, material Brick), render materials Brick and Glass, linetype Dashed
        private static readonly string Model = "open " + Path.Combine(Path.GetDirectoryName(typeof(AttributesTests).Assembly.Location), "../../../../example/models/materials.3dm");
        /// <summary>
        /// Wired into a layer input, this value resolves to the model's layer Walls. That layer
        /// reads back without the trailing asterisk seen on Walls::Inner.
        /// </summary>
        private const string Walls = "walls = Create Tree D=Walls P={0}";
        /// <summary>
        /// Sets every input at once. Because CS and MS are Object, the object colour and the
        /// material Brick are the values in effect.
        /// </summary>
        private const string Att = "att = SelreTo Attributes K=type;level V=wall;2 N=W1 L=Walls::Inner CS=Object C=255,0,0 MS=Object M=Brick LT=Dashed PC=0,0,255 PW=0.5";

        private static Definition WithModel(params string[] lines) => new Definition(new[] { Model, Walls }.Concat(lines).ToArray());

        /// <summary>
        /// Keys and values read back as one branch of pipe-joined items. A colour source of Object
        /// reads as ColorFromObject.
        /// </summary>
        [Fact]
        public void SelreToAttributesCreatesAttributesAndGivesEveryPropertyBack()
        {
            var d = WithModel(Att);
            Assert.Equal("{0}:type|level", d.Tree("att.K"));
            Assert.Equal("{0}:wall|2", d.Tree("att.V"));
            Assert.Equal("{0}:W1", d.Tree("att.N"));
            Assert.Equal("{0}:Layer: Walls::Inner*", d.Tree("att.L"));
            Assert.Equal("{0}:ColorFromObject", d.Tree("att.CS"));
            Assert.Equal("{0}:255,0,0", d.Tree("att.C"));
            Assert.Equal("{0}:MaterialFromObject", d.Tree("att.MS"));
            Assert.Equal("{0}:Brick", d.Tree("att.M"));
            Assert.Equal("{0}:Dashed", d.Tree("att.LT"));
            Assert.Equal("{0}:0,0,255", d.Tree("att.PC"));
            Assert.Equal("{0}:0.5", d.Tree("att.PW"));
        }

        /// <summary>
        /// Modifying merges by key. Starting from type=wall and level=2, adding K=phase;type with
        /// V=new;door updates type to door, keeps level at 2 and appends phase=new. Inputs left
        /// unset, such as LT and M, carry over. An empty N keeps W1, and att.V stays unchanged, so
        /// the upstream attributes are untouched.
        /// </summary>
        [Fact]
        public void SelreToAttributesModifiesItsFirstInputAndKeepsTheNameWhenTheNewOneIsEmpty()
        {
            var d = WithModel(Att, "mod = SelreTo Attributes A=@att K=phase;type V=new;door N=W2", "keep = SelreTo Attributes A=@att N=\"\"");
            Assert.Equal("{0}:type|level|phase", d.Tree("mod.K"));
            Assert.Equal("{0}:door|2|new", d.Tree("mod.V"));
            Assert.Equal("{0}:W2", d.Tree("mod.N"));
            Assert.Equal("{0}:Dashed", d.Tree("mod.LT"));
            Assert.Equal("{0}:Brick", d.Tree("mod.M"));
            Assert.Equal("{0}:W1", d.Tree("keep.N"));
            Assert.Equal("{0}:wall|2", d.Tree("att.V"));
        }

        /// <summary>
        /// With the document layer wired and CS=Layer, the colour output shows the layer's colour
        /// 200,0,0 from the model.
        /// </summary>
        [Fact]
        public void SelreToAttributesTakesADocumentLayerAndShowsItsColourByLayer()
        {
            var d = WithModel("attL = SelreTo Attributes L=@walls CS=Layer");
            Assert.Equal("{0}:Layer: Walls", d.Tree("attL.L"));
            Assert.Equal("{0}:200,0,0", d.Tree("attL.C"));
            Assert.Equal("{0}:ColorFromLayer", d.Tree("attL.CS"));
        }

        /// <summary>
        /// A key/value count mismatch leaves the output empty. An unknown material, or a colour
        /// given with a source other than Object, only adds a message and still outputs attributes.
        /// An unknown linetype also still yields attributes.
        /// </summary>
        [Fact]
        public void SelreToAttributesReportsMismatchedKeysAnUnknownMaterialAndAColourNotByObject()
        {
            var d = WithModel("bad = SelreTo Attributes K=a;b V=1", "nomat = SelreTo Attributes M=Concrete", "notobj = SelreTo Attributes CS=Layer C=1,2,3");
            Assert.Contains("number of Keys and Values does not match", d.Messages("bad"));
            Assert.Equal("", d.Tree("bad.A"));
            Assert.Contains("Material 'Concrete' was not found", d.Messages("nomat"));
            Assert.Equal("{0}:selreTo Attributes", d.Tree("nomat.A"));
            Assert.Contains("Colour Source is not set to 'Object'", d.Messages("notobj"));
            d.Run("nolt = SelreTo Attributes LT=Dotted");
            Assert.Equal("{0}:selreTo Attributes", d.Tree("nolt.A"));
        }

        /// <summary>
        /// A and L are wired but N=W3 is a plain value, so Hide Unconnected keeps only those two
        /// inputs and one output. check.N still reads W1, so the hidden name input no longer
        /// applies. Zoom brings CS and C back, and the new colour reaches check.
        /// </summary>
        [Fact]
        public void HideUnconnectedKeepsOnlyTheFirstAndTheWiredParametersAndZoomShowsTheNextAgain()
        {
            var d = WithModel(Att, "mod = SelreTo Attributes A=@att L=@walls N=W3", "menu mod Hide Unconnected");
            var c = (GH_Component)d["mod"];
            Assert.Equal("Attributes Layer", string.Join(" ", c.Params.Input.Select(p => p.Name)));
            Assert.Equal("Attributes", string.Join(" ", c.Params.Output.Select(p => p.Name)));
            d.Run("check = SelreTo Attributes A=@mod");
            Assert.Equal("{0}:Layer: Walls", d.Tree("check.L"));
            Assert.Equal("{0}:W1", d.Tree("check.N"));
            d.Run("zoom mod CS=Object C=9,9,9");
            Assert.Equal("Attributes Layer Colour Source Object Colour", string.Join(" ", c.Params.Input.Select(p => p.Name)));
            Assert.Equal("{0}:9,9,9", d.Tree("check.C"));
        }

        /// <summary>
        /// lay2 starts from lay and overrides only the path and the hidden flag, so the locked flag
        /// and material carry over. layW reads colour and material from the model's Walls layer.
        /// </summary>
        [Fact]
        public void SelreToLayerCreatesModifiesAndDeconstructsLayers()
        {
            var d = WithModel("lay = SelreTo Layer P=Site::Trees H=true Lk=true C=0,255,0 PC=10,20,30 PW=0.25 LT=Dashed M=Glass",
                "lay2 = SelreTo Layer L=@lay P=Site::Bushes H=false", "layW = SelreTo Layer L=@walls");
            Assert.Equal("{0}:Layer: Site::Trees*", d.Tree("lay.L"));
            Assert.Equal("{0}:True {0}:True {0}:0,255,0 {0}:10,20,30 {0}:0.25 {0}:Dashed {0}:Glass",
                string.Join(" ", new[] { "H", "Lk", "C", "PC", "PW", "LT", "M" }.Select(o => d.Tree("lay." + o))));
            Assert.Equal("{0}:Site::Bushes", d.Tree("lay2.P"));
            Assert.Equal("{0}:False", d.Tree("lay2.H"));
            Assert.Equal("{0}:True", d.Tree("lay2.Lk"));
            Assert.Equal("{0}:Glass", d.Tree("lay2.M"));
            Assert.Equal("{0}:200,0,0", d.Tree("layW.C"));
            Assert.Equal("{0}:Brick", d.Tree("layW.M"));
            Assert.Equal("{0}:Continuous", d.Tree("layW.LT"));
            d.Run("layD = SelreTo Layer L=@lay LT=Dotted"); // no such linetype: Continuous, as Rhino's FindName gives
            Assert.Equal("{0}:Continuous", d.Tree("layD.LT"));
        }

        /// <summary>
        /// With Source=Layer, the output holds only the source, not the colour, and a message says
        /// so. With Source=Object, the colour reaches the attributes.
        /// </summary>
        [Fact]
        public void DefineColorAppliesItsColourOnlyBySourceObject()
        {
            var d = new Definition("col = Define Color C=0,128,255 Source=Object", "colL = Define Color C=0,128,255 Source=Layer",
                "att = SelreTo Attributes C=@col CS=Object");
            Assert.Equal("{0}:ColorFromObject : 0,128,255", d.Tree("col"));
            Assert.Equal("{0}:ColorFromLayer", d.Tree("colL"));
            Assert.Contains("Only the color source will be applied", d.Messages("colL"));
            Assert.Equal("{0}:0,128,255", d.Tree("att.C"));
        }

        /// <summary>
        /// A round trip: detaching the attributed curve gives back a plain Curve and attributes
        /// whose keys and values are intact.
        /// </summary>
        [Fact]
        public void AttachedAttributesDetachAgain()
        {
            var d = WithModel(Att, "attach = Attach Attributes G=polyline{0,0,0}{1,0,0}{1,1,0} A=@att",
                "detach = Detach Attributes G=@attach", "kv = Get All Keys/Values A=@detach.A");
            Assert.Equal("{0}:SelreTo Attributed Curve", d.Tree("attach"));
            Assert.Equal("{0}:Curve", d.Tree("detach.G"));
            Assert.Equal("{0}:type|level", d.Tree("kv.K"));
            Assert.Equal("{0}:wall|2", d.Tree("kv.V"));
        }

        /// <summary>
        /// By default TYPE matches the key type, and a missing key gives a literal null item. After
        /// the Ignore Case menu item is used, TYPE no longer matches.
        /// </summary>
        [Fact]
        public void GetUserValueFindsKeysInAnyCaseAndGivesNullForMissingOnes()
        {
            var d = new Definition("att = SelreTo Attributes K=type;level V=wall;2", "uv = Get User Value G=@att Key=TYPE;none;level");
            Assert.Equal("{0}:wall|null|2", d.Tree("uv"));
            d.Run("menu uv Ignore Case");
            Assert.Equal("{0}:null|null|2", d.Tree("uv"));
            var r = new Definition("pt = SelreTo Attributes K=type V=post", "bk = Bake Objects G={1,2,3} A=@pt N=posts Bake=true",
                "ref = Reference by BakeName BakeName=posts", "wire bk G={4,5,6}", "uvr = Get User Value G=@ref Key=type", "attr = SelreTo Attributes A=@ref");
            Assert.Equal("{0}:null", r.Tree("uvr")); // the referenced point was replaced by the next bake
            // SelreTo Attributes on the same stale reference reports that it could read nothing.
            Assert.Contains("No attributes could be read", r.Messages("attr"));
        }

        /// <summary>
        /// The JSON holds the user keys plus SourceModel and LayerFullPath, and reading it back
        /// restores the keys, values and layer. An empty string gives an empty tree. Text that is
        /// not JSON still yields attributes, with a single empty key item.
        /// </summary>
        [Fact]
        public void AttributesFromJsonReadsBackWhatAttributesToJsonWrote()
        {
            var d = WithModel(Att, "json = AttributesToJSON G=@att", "back = AttributesFromJSON J=@json", "check = SelreTo Attributes A=@back",
                "none = AttributesFromJSON J=\"\"", "junk = AttributesFromJSON J=notjson", "junkKV = Get All Keys/Values A=@junk");
            Assert.Equal("{0}:{\"type\":\"wall\",\"level\":\"2\",\"SourceModel\":null,\"LayerFullPath\":\"Walls::Inner\"}", d.Tree("json"));
            Assert.Equal("{0}:type|level", d.Tree("check.K"));
            Assert.Equal("{0}:wall|2", d.Tree("check.V"));
            Assert.Equal("{0}:Layer: Walls::Inner*", d.Tree("check.L"));
            Assert.Equal("", d.Tree("none"));
            Assert.Equal("{0}:", d.Tree("junkKV.K"));
        }

        /// <summary>
        /// The older hidden components still work with the current ones. Modify appends phase, Get
        /// All Keys/Values puts the BakeName key on its own B output, and SelreTo Attributes reads
        /// the old name, layer and colour.
        /// </summary>
        [Fact]
        public void HiddenOlderAttributeComponentsDefineModifyAndDeconstruct()
        {
            var d = new Definition("oldL = Define Layer N=Old::Layer C=1,2,3",
                "oldA = Define Object Attributes \"User Keys=type;BakeName\" \"User Values=door;D1\" N=old Layer=@oldL",
                "oldM = Modify selreTo Attributes A=@oldA K=phase V=existing", "oldD = Deconstruct Attributes G=@oldM",
                "kv = Get All Keys/Values A=@oldM", "check = SelreTo Attributes A=@oldA");
            Assert.Equal("{0}:Layer: Old::Layer*", d.Tree("oldL"));
            Assert.Equal("{0}:type|phase", d.Tree("oldD.K"));
            Assert.Equal("{0}:door|existing", d.Tree("oldD.V"));
            Assert.Equal("{0}:D1", d.Tree("kv.B"));
            Assert.Equal("{0}:old", d.Tree("check.N"));
            Assert.Equal("{0}:type", d.Tree("check.K")); // SelreTo Attributes drops the BakeName keys
            Assert.Equal("{0}:Layer: Old::Layer*", d.Tree("check.L"));
            Assert.Equal("{0}:1,2,3", d.Tree("check.C"));
        }

        /// <summary>
        /// Each older component reports the count mismatch in its own wording, and the modify
        /// component then outputs nothing.
        /// </summary>
        [Fact]
        public void HiddenOlderAttributeComponentsReportKeysAndValuesOfDifferentCounts()
        {
            var d = new Definition("oldA = Define Object Attributes \"User Keys=a;b\" \"User Values=1\"",
                "ok = Define Object Attributes \"User Keys=a\" \"User Values=1\"", "oldM = Modify selreTo Attributes A=@ok K=a;b V=1");
            Assert.Contains("Number of Values does not Match Number of Keys", d.Messages("oldA"));
            Assert.Contains("Lists of Keys and Values should be the same length", d.Messages("oldM"));
            Assert.Equal("", d.Tree("oldM"));
        }
    }
}
