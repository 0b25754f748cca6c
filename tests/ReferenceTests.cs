/*
 * Tests reference components that find objects in the active Rhino document or in a model file,
 * the ghost geometry they can emit, the update buttons, and the filter and sort components.
 * Referenced runs Baked first, which bakes two attributed curves into the active document, then
 * the lines under test, then a "names" component that reads attributes from what the given id
 * referenced. Filtered instead attaches four attribute sets to in-memory geometry without baking.
 * AssertFromModelFileAsGeometryThenGhost repeats one check across components: pointed at site.3dm
 * they return its curve, and in ghost mode a ghost polyline.
 */
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

namespace SelreTo.Tests
{
    public class ReferenceTests
    {
        private static readonly string Model = Path.Combine(Path.GetDirectoryName(typeof(ReferenceTests).Assembly.Location), "../../../../example/models/site.3dm");
        /// <summary>
        /// bk pairs the line with tower and the circle with house under the bake name "plan". The
        /// value "Housing" is capitalised so that case tests can tell a match with case ignored
        /// from one without.
        /// </summary>
        private static readonly string[] Baked =
        {
            "tower = SelreTo Attributes Keys=use;zone Values=office;north Name=tower Layer=Site::Towers",
            "house = SelreTo Attributes Keys=use;zone Values=Housing;south Name=house Layer=Site::Houses",
            "bk = Bake Objects G=line{0,0,0}{1,0,0};circle{0,0,0}2 A=@tower;@house N=plan", "press bk",
        };
        /// <summary>
        /// geo pairs line with tower, circle with house, the closed polyline with hut, and the
        /// point {5,5,0} with tree. Only tower and house sit on layers under Site::.
        /// </summary>
        private static readonly string[] Attributed =
        {
            Baked[0], Baked[1],
            "hut = SelreTo Attributes Keys=use Values=housing Name=hut Layer=Misc",
            "tree = SelreTo Attributes Keys=use Values=park Name=tree Layer=Site",
            "geo = Attach Attributes G=line{0,0,0}{1,0,0};circle{0,0,0}2;polyline{0,0,0}{1,0,0}{1,1,0}{0,0,0};{5,5,0} A=@tower;@house;@hut;@tree",
        };
        /// <summary>
        /// Labels for the stream input, so a filter's output 1 shows which geometry passed.
        /// </summary>
        private const string Labels = "1=tower;house;hut;tree";

        /// <summary>The baked objects, then the lines; "names" shows the names of what ID references.</summary>
        private static Definition Referenced(string id, params string[] lines) =>
            new Definition(Baked.Concat(lines).Concat(new[] { $"names = Get Rhino Attributes G=@{id}" }).ToArray());

        private static Definition Filtered(params string[] lines) => new Definition(Attributed.Concat(lines).ToArray());

        /// <summary>
        /// Expected trees when a component reads site.3dm: one referenced curve, or as a ghost a
        /// polyline.
        /// </summary>
        private const string FromFile = "{0}:SelreTo Referenced Curve", Ghost = "{0}:SelreToGhost:Polyline";

        private static void AssertFromModelFileAsGeometryThenGhost(Definition d, string id)
        {
            // Setting F switches the component from the active document to the model file.
            d.Run($"zoom {id} F={Model}");
            Assert.Equal(FromFile, d.Tree(id));
            d.Run($"menu {id} Use Ghost Geometry");
            Assert.Equal(Ghost, d.Tree(id));
        }

        [Fact]
        public void ReferenceByNameMatchesWildcardsInTheActiveDocumentOrTheModelFile()
        {
            // t* matches tower but not house. plot is absent from the active document, so its
            // branch is empty, though the model file has it.
            var d = Referenced("name", "name = Reference by Name N=t*");
            Assert.Equal("{0}:tower", d.Tree("names.N"));
            d.Run("plot = Reference by Name N=plot");
            Assert.Equal("{0}:", d.Tree("plot"));
            AssertFromModelFileAsGeometryThenGhost(d, "plot");
        }

        [Fact]
        public void ReferenceByTypeMatchesTheGeometryType()
        {
            // Both baked objects are curves; neither counts as a Polyline, so that type only
            // matches inside the model file.
            var d = Referenced("type", "type = Reference by Type \"Object Type=Curve\"");
            Assert.Equal("{0}:tower|house", d.Tree("names.N"));
            d.Run("poly = Reference by Type \"Object Type=Polyline\"");
            Assert.Equal("{0}:", d.Tree("poly"));
            AssertFromModelFileAsGeometryThenGhost(d, "poly");
        }

        [Fact]
        public void ReferenceByKeyValueIgnoresCaseUntilUnchecked()
        {
            // Case is ignored at first, so HOUSING matches Housing. Toggling off empties the
            // result, and toggling back restores the default before the file check.
            var d = Referenced("kv", "kv = Reference by Key/Value Key=use Val=HOUSING");
            Assert.Equal("{0}:house", d.Tree("names.N"));
            d.Run("menu kv Ignore Case");
            Assert.Equal("{0}:", d.Tree("kv"));
            d.Run("menu kv Ignore Case");
            AssertFromModelFileAsGeometryThenGhost(d, "kv");
        }

        [Fact]
        public void ReferenceByLayerMatchesTheFullLayerPath()
        {
            // Layer names match against the full path: site::h* reaches Site::Houses when case is
            // ignored, while plain "Site" matches neither Site::Towers nor Site::Houses.
            var d = Referenced("lay", "lay = Reference by Layer \"Layer name=site::h*\"", "site = Reference by Layer \"Layer name=Site\"");
            Assert.Equal("{0}:house", d.Tree("names.N"));
            Assert.Equal("{0}:", d.Tree("site"));
            var menu = new System.Windows.Forms.ToolStripDropDown();
            d["lay"].AppendMenuItems(menu);
            Assert.True(menu.Items.OfType<System.Windows.Forms.ToolStripMenuItem>().Single(i => i.Text == "Ignore Case").Checked);
            AssertFromModelFileAsGeometryThenGhost(d, "site");
        }

        [Fact]
        public void ReferenceByBakeNameFiltersByKeyValueAndCase()
        {
            // PLAN finds "plan" only while case is ignored, and key/value narrows that to tower.
            // "*" then matches both baked objects.
            var d = Referenced("bn", "bn = Reference by BakeName BakeName=PLAN Key=use Val=office");
            Assert.Equal("{0}:tower", d.Tree("names.N"));
            d.Run("menu bn Ignore Case");
            Assert.Equal("{0}:", d.Tree("bn"));
            d.Run("all = Reference by BakeName BakeName=*");
            Assert.Equal(2, d.Tree("all").Split('|').Length);
            AssertFromModelFileAsGeometryThenGhost(d, "all");
        }

        [Fact]
        public void GhostsDeconstructAndManifestFromTheirOwnDocument()
        {
            // type gives ghosts from the active document and plot a ghost from the file, while
            // name stays plain geometry.
            var d = Referenced("type", "type = Reference by Type \"Object Type=Curve\"", "menu type Use Ghost Geometry",
                "plot = Reference by Name N=plot", $"zoom plot F={Model}", "menu plot Use Ghost Geometry", "name = Reference by Name N=tower",
                "dec = Deconstruct Ghost G=@type;@plot", "man = Manifest Ghost Geometry G=@type;@plot;@name");
            var id = Rhino.RhinoDoc.ActiveDoc.Objects.Single(o => o.Name == "tower").Id;
            // The first ghost carries tower's object ID.
            Assert.StartsWith("{0}:" + id + "|", d.Tree("dec.G"));
            // Ghosts from the active document have an empty file path, and the file ghost carries
            // the model path.
            Assert.Equal("{0}:||" + Model, d.Tree("dec.F"));
            // Ghosts from the document manifest as "Referenced Curve", the file ghost as "SelreTo
            // Referenced Curve", and the non-ghost reference as null.
            Assert.Equal("{0}:Referenced Curve|Referenced Curve|SelreTo Referenced Curve|null", d.Tree("man"));
        }

        [Fact]
        public void AMissingModelFileIsAnError()
        {
            // A missing file yields an error message and no tree at all ("" rather than "{0}:").
            var d = Referenced("name", "name = Reference by Name N=*", $"zoom name F={Model}.missing");
            Assert.Contains("does not exist", d.Messages("name"));
            Assert.Equal("", d.Tree("name"));
        }

        [Fact]
        public void UpdateGroupRerunsItsGroupAndTheOneUpdateAllEveryReferenceComponent()
        {
            // bk2 bakes a second tower-attributed object after both name references have already
            // run.
            var d = Referenced("name", "name = Reference by Name N=tower", "other = Reference by Name N=tower", "upd = Update Group",
                "group upd name", "all = Update All Reference Components", "bk2 = Bake Objects G={5,5,0} A=@tower N=extra", "press bk2");
            Assert.Equal("{0}:tower", d.Tree("names.N"));
            // Only upd's group reruns, so "names" sees both towers while "other" still holds one.
            d.Run("press upd");
            Assert.Equal("{0}:tower|tower", d.Tree("names.N"));
            Assert.Single(d.Tree("other").Split('|'));
            d.Run("press all");
            Assert.Equal(2, d.Tree("other").Split('|').Length);
            // A second Update All component is not kept, so the document holds only one.
            d.Run("all2 = Update All Reference Components");
            Assert.Single(d.Host.Document.Objects, o => o.Name == "Update All Reference Components");
        }

        [Fact]
        public void FilterByUserAttributesMakesABranchPerWildcardValueAndInverts()
        {
            // Two wildcard values give one branch each, {0;0} for h* and {0;1} for office.
            // Inverted, each branch holds the items that do not match its value.
            var d = Filtered("fa = Filter by User Attributes Key=use Val=h*;office A=@geo", "zoom fa " + Labels);
            Assert.Equal("{0;0}:house|hut {0;1}:tower", d.Tree("fa.1"));
            Assert.StartsWith("{0;0}:SelreTo Attributed Curve|SelreTo Attributed Curve {0;1}:", d.Tree("fa.G"));
            d.Run("menu fa Invert filter");
            Assert.Equal("{0;0}:tower|tree {0;1}:house|hut|tree", d.Tree("fa.1"));
        }

        [Fact]
        public void FilterByUserAttributesMatchesSeveralKeysIgnoringCaseUntilUnchecked()
        {
            // With two keys, both pairs must match: use=housing and zone=s* leave only house,
            // because hut has no zone. fe uses one key and gets house and hut.
            var d = Filtered("fk = Filter by User Attributes Key=use;zone Val=HOUSING;s* A=@geo", "zoom fk " + Labels, "fe = Filter by User Attributes Key=use Val=HOUSING A=@geo");
            Assert.Equal("{0}:SelreTo Attributed Curve", d.Tree("fk"));
            Assert.Equal("{0}:house", d.Tree("fk.1"));
            Assert.Equal(2, d.Tree("fe").Split('|').Length);
            // Geometry without attributes yields one empty branch.
            d.Run("plain = Filter by User Attributes Key=use Val=housing A=line{0,0,0}{1,0,0}");
            Assert.Equal("{0;0}:", d.Tree("plain"));
            d.Run("menu fk Ignore Case");
            d.Run("menu fe Ignore Case");
            // Once case counts, HOUSING matches nothing; fk collapses to {0} while fe keeps its
            // {0;0} branch.
            Assert.Equal("{0}:", d.Tree("fk"));
            Assert.Equal("{0;0}:", d.Tree("fe"));
        }

        [Fact]
        public void HiddenOlderFilterByUserAttributesIgnoresCaseAndCarriesStreams()
        {
            // The hidden older component is created by its id, and it also ignores case at first.
            var d = Filtered("old = CFA44321-B911-4401-BFCC-6D8329ED2356 Key=use Val=HOUSING A=@geo", "zoom old " + Labels);
            Assert.Equal("{0}:house|hut", d.Tree("old.1"));
            d.Run("menu old Ignore Case");
            Assert.Equal("{0}:", d.Tree("old.1"));
            d.Run("two = CFA44321-B911-4401-BFCC-6D8329ED2356 Key=use Val=h*;office A=@geo");
            d.Run("zoom two " + Labels);
            Assert.Equal("{0;0}:house|hut {0;1}:tower", d.Tree("two.1"));
            var two = (GH_Component)d["two"];
            // Grasshopper's "-" on the stream input: DestroyParameter, then the input goes; its output must go with it
            if ((bool)two.GetType().GetMethod("DestroyParameter").Invoke(two, new object[] { GH_ParameterSide.Input, 3 })) two.Params.UnregisterInputParameter(two.Params.Input[3]);
            Assert.Equal("Geometry", string.Join(" ", two.Params.Output.Select(p => p.Name)));
            // Two keys against one value are rejected.
            d.Run("bad = CFA44321-B911-4401-BFCC-6D8329ED2356 Key=use;zone Val=x A=@geo");
            Assert.Contains("must be the same length", d.Messages("bad"));
        }

        [Fact]
        public void FilterByLayerKeepsListLengthsWithReturnNulls()
        {
            // Only tower and house are on layers under Site::.
            var d = Filtered("fl = Filter By Layer Layer=Site::* G=@geo", "zoom fl " + Labels);
            Assert.Equal("{0}:tower|house", d.Tree("fl.1"));
            // With Return Nulls each list keeps four positions: misses become null in output 1,
            // and matches become null in Ex.
            d.Run("menu fl Return Nulls");
            Assert.Equal("{0}:tower|house|null|null", d.Tree("fl.1"));
            Assert.Equal("{0}:null|null|SelreTo Attributed Curve|SelreTo Attributed Point", d.Tree("fl.Ex"));
            d.Run("pts = Bake Objects G={3,3,0} N=pts Bake=true");
            d.Run("refp = Reference by BakeName BakeName=pts");
            d.Run("wire pts G={4,4,0}"); // the bake replaces the referenced point
            // The referenced point no longer exists after the rebake, so the filter outputs an
            // empty branch.
            d.Run("gone = Filter By Layer Layer=* G=@refp");
            Assert.Equal("{0}:", d.Tree("gone.G"));
        }

        [Fact]
        public void FilterByNameInvertsAndRejectsMismatchedStreams()
        {
            // Inverting h* leaves tower and tree.
            var d = Filtered("fn = Filter By Name Name=h* G=@geo", "zoom fn " + Labels, "menu fn Invert filter");
            Assert.Equal("{0}:tower|tree", d.Tree("fn.1"));
            d.Run("short = Filter By Name Name=h* G=@geo");
            // Two labels against four geometries is rejected, and the output stays empty.
            d.Run("zoom short 1=a;b");
            Assert.Contains("same tree structure", d.Messages("short"));
            Assert.Equal("", d.Tree("short.G"));
        }

        [Fact]
        public void FilterByTypeSeparatesPointsFromCurves()
        {
            // Only tree is a point, and the other three go to Ex.
            var d = Filtered("ft = Filter by Type \"Object Type=Point\" G=@geo", "zoom ft " + Labels);
            Assert.Equal("{0}:tree", d.Tree("ft.1"));
            Assert.Equal(3, d.Tree("ft.Ex").Split('|').Length);
            d.Run("pts = Bake Objects G={3,3,0} N=pts Bake=true");
            d.Run("refp = Reference by BakeName BakeName=pts");
            d.Run("fp = Filter by Type \"Object Type=Point\" G=@refp");
            // A referenced point passes through as its coordinates.
            Assert.Equal("{0}:{3, 3, 0}", d.Tree("fp.G"));
        }

        [Fact]
        public void SortByKeyBranchesByEachValueThenByTheNextKey()
        {
            // Values split case-sensitively, so "housing" (hut) and "Housing" (house) get separate
            // branches.
            var d = Filtered("sk = Sort By Key A=@geo \"Key 1=use\"");
            Assert.Equal("{0}:housing {1}:Housing {2}:office {3}:park", d.Tree("sk.V1"));
            // Only values that also carry a zone get sub-branches: house gives south under {1} and
            // tower gives north under {2}.
            d.Run("zoom sk \"Search Key 2=zone\"");
            Assert.Equal("{1;0}:south {2;0}:north", d.Tree("sk.V2"));
        }
    }
}
