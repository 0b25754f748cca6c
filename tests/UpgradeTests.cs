/*
 * Runs Grasshopper's upgrade on four hidden attribute components created by id. UpgradeKeepsValues
 * captures chosen output trees, runs the upgrade, and requires identical trees and no failure in
 * the log. Wires then checks the new component's name and its wiring as a "Name<sources |
 * Name>recipients" string. Sources supplies single-branch constants shared by every test.
 */
using System.Linq;
using Grasshopper.Kernel;
using Xunit;

namespace SelreTo.Tests
{
    /// <summary>Grasshopper's "Upgrade components" on the hidden attribute components: wires kept, unwired parameters hidden, same values.</summary>
    public class UpgradeTests
    {
        /// <summary>
        /// The hidden components are created by these ids in script lines, in place of display
        /// names.
        /// </summary>
        private const string DefineLayer = "B243E218-53D0-406B-A787-CBEB312C5ACA";
        private const string DefineAttributes = "20A21525-F49D-4457-B791-86F7CDB13EE6";
        private const string Modify = "C62673E4-31C6-4DB0-9BF1-A183D7BFF935";
        private const string Deconstruct = "6A5E213C-37BB-4DC2-83BD-9CCC72D9B135";
        private static readonly string[] Sources =
        {
            "keys = Create Tree D=type;size P={0};{0}", "vals = Create Tree D=wall;3 P={0};{0}", "name = Create Tree D=W1 P={0}",
            "path = Create Tree D=Walls::Ext P={0}", "col = Create Tree D=255,0,0 P={0}", "mk = Create Tree D=phase P={0}", "mv = Create Tree D=new P={0}",
        };

        private static Definition Build(params string[] lines) => new Definition(Sources.Concat(lines).ToArray());

        /// <summary>The object's visible inputs and outputs, each as "Name&lt;source ids" / "Name&gt;recipient ids".</summary>
        private static string Wires(Definition d, string id)
        {
            var c = (IGH_Component)d[id];
            // Maps a document object back to its test id; First throws if any wired object was
            // created without an id.
            string Id(IGH_DocumentObject o) => d.Host.Ids.First(kv => kv.Value == o).Key;
            // GetTopLevel gives the owning component for component parameters, so a wire from
            // dec.Keys reports "dec".
            var ins = c.Params.Input.Select(p => p.Name + "<" + string.Join(",", p.Sources.Select(s => Id(s.Attributes.GetTopLevel.DocObject))));
            var outs = c.Params.Output.Select(p => p.Name + ">" + string.Join(",", p.Recipients.Select(r => Id(r.Attributes.GetTopLevel.DocObject))));
            return string.Join(" ", ins) + " | " + string.Join(" ", outs);
        }

        /// <summary>Runs the upgrade and checks that every named output gives what it gave before.</summary>
        private static void UpgradeKeepsValues(Definition d, params string[] outputs)
        {
            // The trees are captured before the upgrade replaces the components.
            var before = outputs.Select(d.Tree).ToList();
            d.Run("upgrade");
            Assert.Equal(before, outputs.Select(d.Tree).ToList());
            Assert.DoesNotContain("FAILED", d.Log.ToString());
        }

        [Fact]
        public void DefineLayerBecomesSelreToLayerWithItsNameAsFullPath()
        {
            var d = Build($"layer = {DefineLayer} Name=@path Color=@col", "chk = SelreTo Layer Layer=@layer");
            UpgradeKeepsValues(d, "layer", "chk.P", "chk.C");
            Assert.Equal("SelreTo Layer", d["layer"].Name);
            // The leading Layer input has no source, and the name input becomes Full Path.
            Assert.Equal("Layer< Full Path<path Display Colour<col | Layer>chk", Wires(d, "layer"));
        }

        [Fact]
        public void DefineObjectAttributesBecomesSelreToAttributesWithKeysValuesNameAndLayer()
        {
            var d = Build($"layer = {DefineLayer} Name=@path", $"att = {DefineAttributes} \"User Keys=@keys\" \"User Values=@vals\" Name=@name Layer=@layer Color=@col",
                "chk = SelreTo Attributes Attributes=@att");
            UpgradeKeepsValues(d, "chk.K", "chk.V", "chk.N", "chk.L");
            Assert.Equal("SelreTo Attributes", d["att"].Name);
            // the old component read no colour; its wire goes on to Object Colour
            Assert.Equal("Attributes< Keys<keys Values<vals Name<name Layer<layer Object Colour<col | Attributes>chk", Wires(d, "att"));
        }

        [Fact]
        public void ModifyAttributesKeepsItsAttributesWire()
        {
            var d = Build($"att = {DefineAttributes} \"User Keys=@keys\" \"User Values=@vals\" Name=@name", $"mod = {Modify} A=@att K=@mk V=@mv",
                "chk = SelreTo Attributes Attributes=@mod");
            UpgradeKeepsValues(d, "chk.K", "chk.V", "chk.N");
            // Keys combine type|size from att with phase from the modify component.
            Assert.Equal("{0}:type|size|phase", d.Tree("chk.K"));
            Assert.Equal("Attributes<att Keys<mk Values<mv | Attributes>chk", Wires(d, "mod"));
        }

        [Fact]
        public void DeconstructAttributesKeepsKeyAndValueRecipients()
        {
            var d = Build($"att = {DefineAttributes} \"User Keys=@keys\" \"User Values=@vals\"", $"dec = {Deconstruct} Geometry=@att",
                "kv = Clean Parallel P=@dec.Keys 1=@dec.Values");
            UpgradeKeepsValues(d, "kv.P", "kv.1");
            Assert.Equal("{0}:type|size", d.Tree("kv.P"));
            // The Attributes output has no recipients, and Keys and Values both still feed kv.
            Assert.Equal("Attributes<att | Attributes> Keys>kv Values>kv", Wires(d, "dec"));
        }
    }
}
