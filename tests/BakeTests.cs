/*
 * Bakes into the active Rhino document and inspects the result through small helpers: a layer
 * path, objects by name, the names of visible objects and the names of selected objects. Walls
 * bakes three attributed objects under the BakeName walls and passes their ids to Manifest Ghost
 * Geometry. Tests that modify, query or interact with document objects use that referenced
 * geometry. Several tests switch bake modes by menu and press again, so the object counts reflect
 * each mode in turn.
 */
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Xunit;

namespace SelreTo.Tests
{
    public class BakeTests
    {
        /// <summary>
        /// The three names spread the one key, value and layer over three attributes, W1, W2 and
        /// W3, one for each geometry item.
        /// </summary>
        private const string Att = "att = SelreTo Attributes Keys=kind Values=wall Name=W1;W2;W3 Layer=Walls::Outer";
        /// <summary>
        /// The polyline and the first point share path {0}, and the second point sits alone in {1}.
        /// Atts repeats this path list, so the attribute tree matches the geometry tree item for
        /// item.
        /// </summary>
        private const string Geo = "geo = Create Tree D=polyline{0,0,0}{1,0,0}{1,1,0};{1,2,3};{4,5,6} P={0};{0};{1}";
        private const string Atts = "atts = Create Tree D=@att.Attributes P={0};{0};{1}";
        private static readonly string Model = Path.Combine(Path.GetDirectoryName(typeof(BakeTests).Assembly.Location), "../../../../example/models/site.3dm");
        /// <summary>
        /// Finds materials.3dm by swapping the file name in Model.
        /// </summary>
        private static readonly string Materials = "open " + Model.Replace("site.3dm", "materials.3dm"); // linetype Dashed, render material Glass

        private static RhinoDoc Doc => RhinoDoc.ActiveDoc;
        private static string Layer(RhinoObject o) => Doc.Layers[o.Attributes.LayerIndex].FullPath;
        private static RhinoObject[] Named(string name) => Doc.Objects.Where(o => o.Name == name).ToArray();
        /// <summary>
        /// Default enumerator settings leave hidden objects out, so only visible objects' names are
        /// listed. An unnamed object gives an empty string.
        /// </summary>
        private static string[] Visible => Doc.Objects.GetObjectList(new ObjectEnumeratorSettings()).Select(o => o.Name).ToArray();
        /// <summary>
        /// Reads the current selection through a get request that accepts an empty pick. Any result
        /// other than Success gives an empty array.
        /// </summary>
        private static string[] Selected => Rhino.Input.RhinoGet.GetMultipleObjects("", true, ObjectType.AnyObject, out var refs) == Rhino.Commands.Result.Success
            ? refs.Select(r => r.Object().Name).ToArray() : new string[0];

        /// <summary>Three baked walls, manifested as referenced geometry in "man".</summary>
        private static Definition Walls(params string[] more) =>
            new Definition(new[] { Att, Geo, Atts, "bk = Bake Objects Geometry=@geo Attributes=@atts BakeName=walls", "press bk", "man = Manifest Ghost Geometry G=@bk.Guids" }.Concat(more).ToArray());

        /// <summary>
        /// Nothing is baked until the press. Branch {0} holds two objects and {1} holds one, and
        /// the group option makes two groups, one per branch. All three baked items come back in G
        /// as SelreToGhost items in branch {0}.
        /// </summary>
        [Fact]
        public void BakeButtonBakesWithTheAttributesAndGroupsEachBranch()
        {
            var d = new Definition(Att, Geo, Atts, "bk = Bake Objects Geometry=@geo Attributes=@atts", "menu bk Group Objects in Same Branch");
            Assert.Empty(Doc.Objects);
            d.Run("press bk");
            var w1 = Named("W1").Single();
            Assert.Equal("Walls::Outer", Layer(w1));
            Assert.Equal("wall", w1.Attributes.GetUserStrings()["kind"]);
            Assert.Equal(ObjectType.Point, Named("W3").Single().ObjectType);
            Assert.Equal("{0}:SelreToGhost:Polyline|SelreToGhost:Point|SelreToGhost:Point", d.Tree("bk.G"));
            Assert.Equal(2, Doc.Groups.Count());
        }

        /// <summary>
        /// Bake=true bakes during solving. bk keeps exactly one pt object, and its id differs from
        /// the first one. free has no BakeName, so nothing replaces its bakes, and after the
        /// further solutions it leaves two objects. Baking the JSON attributes drops OldBakeName
        /// and adds BakeName js, while the attributes themselves keep OldBakeName.
        /// </summary>
        [Fact]
        public void BakeInputBakesOnEverySolutionAndABakeNameReplacesTheEarlierBake()
        {
            var d = new Definition("bk = Bake Objects Geometry={5,5,5} BakeName=pt Bake=true");
            var first = Doc.Objects.Single();
            Assert.Equal("Default", Layer(first));
            Assert.Equal("pt", first.Attributes.GetUserStrings()["BakeName"]);
            d.Run("free = Bake Objects Geometry={1,1,1} Bake=true");
            d.Run("menu bk Moderate");
            d.Run("menu free Moderate");
            Assert.Single(Doc.Objects, o => o.Attributes.GetUserStrings()["BakeName"] == "pt");
            Assert.DoesNotContain(Doc.Objects, o => o.Id == first.Id);
            Assert.Equal(2, Doc.Objects.Count(o => o.Attributes.GetUserStrings()["BakeName"] == null));
            d.Run("json = AttributesFromJSON J={'use':'office','OldBakeName':'x'}");
            d.Run("js = Bake Objects Geometry={2,2,2} Attributes=@json BakeName=js Bake=true");
            var js = Doc.Objects.Single(o => o.Attributes.GetUserStrings()["BakeName"] == "js");
            Assert.Equal("Default", Layer(js));
            Assert.Equal(new[] { "use", "BakeName" }, js.Attributes.GetUserStrings().AllKeys);
            d.Run("kv = Get All Keys/Values A=@json");
            Assert.Equal("{0}:use|OldBakeName", d.Tree("kv.K"));
        }

        /// <summary>
        /// Attributes taken straight from att.Attributes do not follow the geometry tree's paths,
        /// so the bake refuses them. Two BakeNames are refused too, and neither component bakes
        /// anything.
        /// </summary>
        [Fact]
        public void MismatchedAttributesAndSeveralBakeNamesAreReportedAndNothingIsBaked()
        {
            var d = new Definition(Att, Geo, "bad = Bake Objects Geometry=@geo Attributes=@att.Attributes Bake=true", "two = Bake Objects Geometry={1,1,1} BakeName=a;b Bake=true");
            Assert.Contains("Geometry and Attributes tree must match exactly", d.Messages("bad"));
            Assert.Contains("Specify only one BakeName", d.Messages("two"));
            Assert.Empty(Doc.Objects);
        }

        /// <summary>
        /// The referenced plot is ghost geometry. In the default mode the bake asks for it to be
        /// manifested and leaves the single model object. A Moderate press makes 2 objects and a
        /// Bulldoze press leaves 2. Custom settings with AM=true bake a third and set the message
        /// to Custom. An invalid settings value is reported and bakes nothing.
        /// </summary>
        [Fact]
        public void SafestRefusesGhostsWhileModerateBulldozeAndCustomSettingsManifestThem()
        {
            var d = new Definition("open " + Model, "ref = Reference by Name N=plot", "menu ref Use Ghost Geometry", "gh = Bake Objects Geometry=@ref BakeName=copy", "press gh");
            Assert.Contains("needs to be Manifested", d.Messages("gh"));
            Assert.Single(Doc.Objects);
            d.Run("menu gh Moderate");
            d.Run("press gh");
            Assert.Equal(2, Doc.Objects.Count());
            d.Run("menu gh Bulldoze");
            d.Run("press gh");
            Assert.Equal(2, Doc.Objects.Count());
            d.Run("bs = Bake Settings AM=true");
            d.Run("custom = Bake Objects Geometry=@ref S=@bs Bake=true");
            Assert.Equal("Custom", ((Grasshopper.Kernel.GH_Component)d["custom"]).Message);
            Assert.Equal(3, Doc.Objects.Count());
            d.Run("bad = Bake Objects Geometry=@ref S=oops Bake=true");
            Assert.Contains("BakeSettings input is invalid", d.Messages("bad"));
            Assert.Equal(3, Doc.Objects.Count());
        }

        /// <summary>
        /// Grasshopper's own bake of the attributed output still applies the attached layer, user
        /// key and Dashed linetype. The linetype is resolved in the opened model.
        /// </summary>
        [Fact]
        public void GrasshopperBakeOfAttributedGeometryCarriesItsAttributes()
        {
            var d = new Definition(Materials, "slab = SelreTo Attributes Keys=kind Values=slab Name=S1 Layer=Floors::L1 LT=Dashed", "aa = Attach Attributes G=polyline{0,0,0}{2,0,0}{2,2,0} A=@slab.Attributes", "bake aa.AG");
            var o = Named("S1").Single();
            Assert.Equal("Floors::L1", Layer(o));
            Assert.Equal("slab", o.Attributes.GetUserStrings()["kind"]);
            Assert.Equal("Dashed", Doc.Linetypes.FindIndex(o.Attributes.LinetypeIndex).Name);
        }

        /// <summary>
        /// Manifested geometry gives names and layers. Raw baked ids get a message that only
        /// objects in the active document are read.
        /// </summary>
        [Fact]
        public void GetRhinoAttributesReadsReferencedObjectsButNotAttributedData()
        {
            var d = Walls("ra = Get Rhino Attributes Geometry=@man", "ghost = Get Rhino Attributes Geometry=@bk.Guids");
            Assert.Equal("{0}:W1|W2|W3", d.Tree("ra.N"));
            Assert.Equal("{0}:Layer: Walls::Outer|Layer: Walls::Outer|Layer: Walls::Outer", d.Tree("ra.L"));
            Assert.Contains("only retrieves information from objects in the Active document", d.Messages("ghost"));
        }

        /// <summary>
        /// The button form changes nothing until pressed. It then renames, relayers and rekeys all
        /// three objects, while Activate=true applies the change during solving. A point that is
        /// not referenced from the document is refused.
        /// </summary>
        [Fact]
        public void ModifyRhinoAttributesByButtonAndInputOnlyOnReferencedObjects()
        {
            var d = Walls("door = SelreTo Attributes Keys=kind Values=door Name=D1 Layer=Doors", "mod = Modify Rhino Object Attributes O=@man Attributes=@door.Attributes");
            Assert.Empty(Named("D1"));
            d.Run("press mod");
            Assert.Equal(3, Named("D1").Length);
            Assert.All(Named("D1"), o => Assert.Equal("Doors", Layer(o)));
            Assert.Equal("door", Named("D1")[0].Attributes.GetUserStrings()["kind"]);
            d.Run("win = SelreTo Attributes Name=G1");
            d.Run("mod2 = Modify Rhino Object Attributes O=@man Attributes=@win.Attributes Activate=true");
            Assert.Equal(3, Named("G1").Length);
            d.Run("loose = Modify Rhino Object Attributes O={7,7,7} Attributes=@win.Attributes Activate=true");
            Assert.Contains("must be referenced", d.Messages("loose"));
        }

        /// <summary>
        /// The press clears every user key of the three walls, including BakeName. Geometry that is
        /// not referenced is refused even with Activate=true.
        /// </summary>
        [Fact]
        public void RemoveUserTextClearsTheKeysOfReferencedObjectsOnly()
        {
            var d = Walls("rem = Remove User Text Geometry=@man", "loose = Remove User Text Geometry={7,7,7} Activate=true");
            Assert.Equal("wall", Named("W2").Single().Attributes.GetUserStrings()["kind"]);
            d.Run("press rem");
            Assert.All(Doc.Objects, o => Assert.Empty(o.Attributes.GetUserStrings().AllKeys));
            Assert.Contains("only operate on objects referenced", d.Messages("loose"));
        }

        /// <summary>
        /// One Interact component cycles modes: a menu line picks the mode, then a press applies
        /// it. Hide leaves only the unnamed point visible, and Show brings back all four objects.
        /// Isolate on the manifested walls hides the point and leaves nothing selected.
        /// </summary>
        [Fact]
        public void InteractSelectsDeselectsHidesShowsAndIsolates()
        {
            var d = Walls("pt = Bake Objects Geometry={9,9,9}", "press pt", "sel = Interact with Rhino Object ID=@bk.Guids");
            Assert.Empty(Selected);
            d.Run("press sel");
            Assert.Equal(new[] { "W1", "W2", "W3" }, Selected);
            d.Run("menu sel Deselect");
            d.Run("press sel");
            Assert.Empty(Selected);
            d.Run("menu sel Hide");
            d.Run("press sel");
            Assert.Equal(new[] { "" }, Visible);
            d.Run("menu sel Show");
            d.Run("press sel");
            Assert.Equal(4, Visible.Length);
            d.Run("iso = Interact with Rhino Object ID=@man.G");
            d.Run("menu iso Isolate");
            d.Run("press iso");
            Assert.Equal(new[] { "W1", "W2", "W3" }, Visible);
            Assert.Empty(Selected);
        }

        /// <summary>
        /// The layer is absent until the press. Pressing creates Roads::Main and its parent Roads,
        /// with the red colour and the model's Glass material. Attributes that name that path then
        /// read the red colour from the document.
        /// </summary>
        [Fact]
        public void BakeLayersPushesTheLayerDescriptionWhenPressed()
        {
            var d = new Definition(Materials, "lay = SelreTo Layer \"Full Path\"=Roads::Main \"Display Colour\"=255,0,0 M=Glass", "bl = Bake Layers L=@lay.L");
            Assert.Equal(-1, Doc.Layers.FindByFullPath("Roads::Main", -1));
            d.Run("press bl");
            var main = Doc.Layers[Doc.Layers.FindByFullPath("Roads::Main", -1)];
            Assert.Equal(255, main.Color.R);
            Assert.Equal("Glass", main.RenderMaterial?.Name);
            Assert.NotEqual(-1, Doc.Layers.FindByFullPath("Roads", -1));
            d.Run("att = SelreTo Attributes Layer=Roads::Main");
            Assert.Equal("{0}:255,0,0", d.Tree("att.C"));
        }

        /// <summary>
        /// Bake Group presses only the bake components in its group, so only b exists. Bake All
        /// presses both, and b is replaced through its BakeName rather than duplicated. A second
        /// Bake All is not kept, so only one remains in the document.
        /// </summary>
        [Fact]
        public void BakeAllPressesEveryBakeComponentAndBakeGroupThoseOfItsGroup()
        {
            var d = new Definition("a = Bake Objects Geometry={1,0,0} BakeName=a", "b = Bake Objects Geometry={2,0,0} BakeName=b", "grp = Bake Group", "group grp b");
            d.Run("press grp");
            Assert.Equal(new[] { "b" }, Doc.Objects.Select(o => o.Attributes.GetUserStrings()["BakeName"]).ToArray());
            d.Run("all = Bake All selreTo");
            d.Run("press all");
            Assert.Equal(new[] { "a", "b" }, Doc.Objects.Select(o => o.Attributes.GetUserStrings()["BakeName"]).OrderBy(n => n).ToArray());
            d.Run("all2 = Bake All selreTo");
            Assert.Single(d.Host.Document.Objects, o => o.Name == "Bake All selreTo");
        }
    }
}
