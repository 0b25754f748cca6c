/*
 * Tests the plugin's parameter objects: extended geometry pickers, the data description parameter
 * with its shift and link menus, the editor commands that insert or remove descriptions around
 * wires, and value lists that fill themselves from the document. Each test builds a Definition
 * from script lines, may run more lines through Run, and then compares Tree strings of the form
 * "{path}:item|item" or inspects the Grasshopper document through Host. The helpers cast or
 * flatten document objects so that assertions can compare plain strings. Tests that open the
 * example model also read Rhino's active document, so their expected values follow that model's
 * contents.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Xunit;

namespace SelreTo.Tests
{
    public class ParamsTests
    {
        /// <summary>
        /// Used in script lines in place of a component name to create description parameters;
        /// Descs finds them afterwards by type name instead.
        /// </summary>
        private const string Desc = "5BD835D3-A4C1-4922-839B-3A9EBEB78B67";
        /// <summary>
        /// Climbs four folders up from the test assembly's folder to reach the example model, so
        /// the build output must keep that depth.
        /// </summary>
        private static readonly string Model = Path.Combine(Path.GetDirectoryName(typeof(ParamsTests).Assembly.Location), "../../../../example/models/site.3dm");
        /// <summary>
        /// The ReferenceID that "Set one" is expected to pick from the opened model.
        /// </summary>
        private const string Plot = "68b88334-b0e7-48b7-94b8-a92cd5e1fecf";
        /// <summary>
        /// Three items over two branches; with Second and Graft this gives the tree {0;0}:a {0;1}:b
        /// {1;0}:c that several tests assert.
        /// </summary>
        private const string Items = "items = Create Tree D=a;b;c P={0};{0};{1}";
        private const string Second = "second = Create Tree D=1;2 P={0};{1}";
        private const string Graft = "graft = Graft Parallel P=@items 1=@second";

        /// <summary>
        /// Both casts throw InvalidCastException if the id names an object of another kind.
        /// </summary>
        private static IGH_Param P(Definition d, string id) => (IGH_Param)d[id];
        private static IGH_Component C(Definition d, string id) => (IGH_Component)d[id];
        /// <summary>
        /// Matching on TypeName rather than on a test id also counts descriptions that editor
        /// commands create, which have no id.
        /// </summary>
        private static List<IGH_Param> Descs(Definition d) => d.Host.Document.Objects.OfType<IGH_Param>().Where(p => p.TypeName == "selreToDataDescription").ToList();
        /// <summary>
        /// Item names joined with "|", so an empty list gives "".
        /// </summary>
        private static string List(Definition d, string id) => string.Join("|", ((GH_ValueList)d[id]).ListItems.Select(i => i.Name));
        /// <summary>
        /// AllData(true) skips nulls, and the cast throws if any remaining item is not geometry;
        /// IDs are joined with spaces in tree order.
        /// </summary>
        private static string Refs(Definition d, string id) => string.Join(" ", P(d, id).VolatileData.AllData(true).Cast<IGH_GeometricGoo>().Select(g => g.ReferenceID));

        [Fact]
        public void ExtendedGeometrySetOneAndSetMultiplePickTheSelectedRhinoObjects()
        {
            // Baking the line adds a second object next to the model's own, which is why the
            // active document holds exactly two objects below.
            var d = new Definition("open " + Model, "crv = Extended Geometry \"Extended Geometry=line{0,0,0}{10,0,0}\"", "bake crv",
                "all = Reference by Key/Value", "sel = Interact with Rhino Object ID=@all A=true",
                "one = Extended Geometry", "menu one Set one Extended Geometry", "many = Extended Geometry", "menu many Set Multiple Extended Geometries");
            var ids = Rhino.RhinoDoc.ActiveDoc.Objects.Select(o => o.Id.ToString()).ToList();
            Assert.Equal(2, ids.Count);
            // "Set one" yields only the model object, while "Set Multiple" yields every object in
            // the document's enumeration order.
            Assert.Equal(Plot, Refs(d, "one"));
            Assert.Equal(string.Join(" ", ids), Refs(d, "many"));
        }

        [Fact]
        public void ExtendedGeometryPromptsWithNothingSelectedLeaveTheParameterEmpty()
        {
            // Both prompts run with nothing selected; the parameter must stay empty and the log
            // must record no failure.
            var d = new Definition("open " + Model, "one = Extended Geometry", "menu one Set one Extended Geometry", "menu one Set Multiple Extended Geometries");
            Assert.Equal(0, P(d, "one").VolatileDataCount);
            Assert.DoesNotContain("FAILED", d.Log.ToString());
        }

        [Fact]
        public void DataDescriptionShiftsPathsBothWaysAndRemovesTheShift()
        {
            // Four items at depth two. Shift +1 groups items by the second index, so a {0;0} and c
            // {1;0} land in {0}. Two -1 steps from there group by the first index, which shows
            // that shifts add up rather than reset. Remove Shifting restores the original paths.
            var d = new Definition("data = Create Tree D=a;b;c;d P={0;0};{0;1};{1;0};{1;1}", $"desc = {Desc} Data=@data", "menu desc Shift +1");
            Assert.Equal("{0}:a|c {1}:b|d", d.Tree("desc"));
            d.Run("menu desc Shift -1");
            d.Run("menu desc Shift -1");
            Assert.Equal("{0}:a|b {1}:c|d", d.Tree("desc"));
            d.Run("menu desc Remove Shifting");
            Assert.Equal("{0;0}:a {0;1}:b {1;0}:c {1;1}:d", d.Tree("desc"));
        }

        [Fact]
        public void DataDescriptionShiftDeeperThanTheTreeWarnsAndPassesTheDataUnshifted()
        {
            // Second's paths have a single index, so a +1 shift has nothing to drop; the parameter
            // warns and passes the tree through unchanged.
            var d = new Definition(Second, $"desc = {Desc} Data=@second", "menu desc Shift +1");
            Assert.Equal("{0}:1 {1}:2", d.Tree("desc"));
            Assert.Contains("not have enough depth", d.Messages("desc"));
        }

        [Fact]
        public void DataDescriptionTakesItsNameUpstreamAndLinkPropagateWiresANamedNeighbour()
        {
            // desc takes its nickname from graft's primary output, and named takes the value
            // list's name "List".
            var d = new Definition(Items, Second, Graft, $"desc = {Desc} Data=@graft.P", "vl = Value List", $"named = {Desc} Data=@vl");
            Assert.Equal("Primary Data", d["desc"].NickName);
            Assert.Equal("List", d["named"].NickName);
            // Adds one new description wired from desc, placed 200 units to its right, with desc's
            // nickname and data.
            d.Run("menu desc Link/Propagate");
            var linked = Descs(d).Single(p => p.Sources.Contains(P(d, "desc")));
            Assert.Equal("Primary Data", linked.NickName);
            Assert.Equal(d.Tree("graft.P"), d.Tree("desc"));
            Assert.Equal(d["desc"].Attributes.Pivot.X + 200, linked.Attributes.Pivot.X);
            // The linked parameter has no test id, so its tree is formatted here by hand in the
            // same form Tree uses.
            Assert.Equal("{0;0}:a {0;1}:b {1;0}:c", string.Join(" ", Enumerable.Range(0, linked.VolatileData.PathCount)
                .Select(b => linked.VolatileData.Paths[b] + ":" + string.Join("|", linked.VolatileData.get_Branch(b).Cast<object>()))));
        }

        [Fact]
        public void EditorAddParamLeftAndRightPutDescriptionsOnEveryWireOfTheSelectedComponent()
        {
            // "end" already sits downstream of graft, so after "Add param right" graft's first
            // output feeds a new description instead of end directly.
            var d = new Definition(Items, Second, Graft, $"end = {Desc} Data=@graft.P", "editor \"Add param left\" graft");
            var graft = C(d, "graft");
            foreach (var input in graft.Params.Input)
            {
                var desc = Assert.Single(input.Sources);
                Assert.Equal("selreToDataDescription", desc.TypeName);
                Assert.True(desc.Attributes.Pivot.X < graft.Attributes.Pivot.X);
            }
            // The original wire from items now passes through the inserted description.
            Assert.Same(C(d, "items").Params.Output[0], graft.Params.Input[0].Sources[0].Sources[0]);
            d.Run("editor \"Add param right\" graft");
            // Two descriptions on the left (inputs P and 1), two on the right (outputs P and 1),
            // plus end.
            Assert.Equal(5, Descs(d).Count);
            foreach (var output in graft.Params.Output)
            {
                var desc = Assert.Single(output.Recipients);
                Assert.Equal("selreToDataDescription", desc.TypeName);
                Assert.True(desc.Attributes.Pivot.X > graft.Attributes.Pivot.X);
            }
            // end is now fed by the right-hand description, yet its data stays the same.
            Assert.NotSame(graft.Params.Output[0], Assert.Single(P(d, "end").Sources));
            Assert.Equal("{0;0}:a {0;1}:b {1;0}:c", d.Tree("end"));
            // Each editor command leaves exactly one undo record, named as listed.
            Assert.Equal(new[] { "Insert descriptions left", "Insert descriptions right" }, d.Host.Document.UndoUtil.Records.Select(r => r.Name));
        }

        [Fact]
        public void EditorAddComponentParametersSkipsUnwiredParameters()
        {
            // Input D gets a constant and no wire, so only T receives a description.
            var d = new Definition(Second, "shift = Shift To Depth T=@second D=1", "editor \"Add component parameters\" shift");
            Assert.Single(Descs(d));
            Assert.Empty(C(d, "shift").Params.Input[1].Sources);
            Assert.Equal("{0}:1 {1}:2", d.Tree("shift"));
        }

        [Fact]
        public void EditorRemoveSelectedParamsRewiresAroundThemAndKeepsDescriptionsWithoutWires()
        {
            // The chain is graft.P → mid → end → loose. mid has wires on both sides and is
            // removed, with end rewired straight to graft's output. loose has no recipient and
            // stays in the document.
            var d = new Definition(Items, Second, Graft, $"mid = {Desc} Data=@graft.P", $"end = {Desc} Data=@mid", $"loose = {Desc} Data=@end",
                "editor \"Remove selected params\" mid loose");
            Assert.Same(C(d, "graft").Params.Output[0], Assert.Single(P(d, "end").Sources));
            Assert.DoesNotContain(P(d, "mid"), d.Host.Document.Objects);
            Assert.Contains(P(d, "loose"), d.Host.Document.Objects);
            Assert.Equal("{0;0}:a {0;1}:b {1;0}:c", d.Tree("loose"));
        }

        [Fact]
        public void EditorAddParamLeftAndRemoveSelectedParamsKeepTheOrderOfSeveralWires()
        {
            // desc has two source wires; the inserted descriptions keep their order, so items' a|b
            // still comes before second's 1 in {0}.
            var d = new Definition(Items, Second, $"desc = {Desc} Data=@items;@second", "editor \"Add param left\" desc");
            Assert.Equal("{0}:a|b|1 {1}:c|2", d.Tree("desc"));
            d.Run($"mid = {Desc} Data=@items;@second");
            d.Run($"end = {Desc} Data=@mid");
            d.Run("editor \"Remove selected params\" mid");
            Assert.Equal("{0}:a|b|1 {1}:c|2", d.Tree("end"));
        }

        [Fact]
        public void ValueListsFillWithKeysValuesHatchPatternsLayersAndBakeOptions()
        {
            // Each value list is wired to a single input and fills from what the opened model
            // holds.
            var d = new Definition("open " + Model, "all = Reference by Key/Value", "keys = Value List", "wire all Key=@keys", "vals = Value List", "wire all Val=@vals",
                "hatches = Value List", "hatch = Define Hatch Pattern=@hatches", "layers = Value List", "att = SelreTo Attributes Layer=@layers",
                "names = Value List", "settings = Bake Settings \"Block Names Handling=@names\"");
            Assert.Equal("use", List(d, "keys"));
            Assert.Equal("housing", List(d, "vals"));
            Assert.Equal(Rhino.RhinoDoc.ActiveDoc.HatchPatterns.Select(h => h.Name), ((GH_ValueList)d["hatches"]).ListItems.Select(i => i.Name));
            Assert.Equal("Default|Site", List(d, "layers"));
            // Items show the enum names, but their expressions are quoted strings.
            Assert.Equal("ThrowError|Overwrite|UseExisting|AddSuffix", List(d, "names"));
            Assert.Equal("\"Overwrite\"", ((GH_ValueList)d["names"]).ListItems[1].Expression);
        }

        [Fact]
        public void ValueListsFillWithSourcesWithoutMaterialForMaterialsLinetypesTypesAndDimStyles()
        {
            // Replace changes every "site" in the full path, so the folder path must not contain
            // "site" anywhere else.
            var d = new Definition("open " + Model.Replace("site", "materials"), "cs = Value List", "ms = Value List", "lt = Value List", "mn = Value List",
                "att = SelreTo Attributes \"Colour Source=@cs\" \"Material Source=@ms\" Linetype=@lt \"Material Name=@mn\"", "types = Value List", "rt = Reference by Type \"Object Type=@types\"",
                "styles = Value List", "rd = Define Radial Dimension \"Dimension Style=@styles\"");
            Assert.Equal("Layer|Material|Object|Parent", List(d, "cs"));
            // Material Source lists the colour sources without Material.
            Assert.Equal("Layer|Object|Parent", List(d, "ms"));
            Assert.Equal("Continuous|Dashed", List(d, "lt"));
            Assert.Equal("Brick|Glass", List(d, "mn"));
            Assert.StartsWith("Point|Curve|Arc|", List(d, "types"));
            Assert.Equal("Default", List(d, "styles"));
        }

        [Fact]
        public void ValueListsFillOnlyAsTheInputsSingleSourceAndSayWhenNoKeysAreFound()
        {
            // No model is opened, so the key list shows a placeholder. With two lists on one hatch
            // input, only the first fills.
            var d = new Definition("all = Reference by Key/Value", "keys = Value List", "wire all Key=@keys",
                "one = Value List", "two = Value List", "hatch = Define Hatch Pattern=@one;@two");
            Assert.Equal("No valid keys found", List(d, "keys"));
            Assert.NotEmpty(((GH_ValueList)d["one"]).ListItems);
            Assert.Empty(((GH_ValueList)d["two"]).ListItems);
        }
    }
}
