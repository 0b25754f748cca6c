/*
 * Runs the block components through a Definition and checks the results: defining embedded and
 * linked blocks, pushing definitions into the active Rhino document, inserting, exploding, baking
 * and referencing by name. Each test checks output trees, runtime messages and the document's
 * instance definitions. Later Run calls extend the same solved definition, so each assertion reads
 * state that earlier lines left behind. Box and Nested are shared line sets replayed as prefixes.
 * Corners turns geometry into rounded bounding-box maxima so positions compare as text. Kit writes
 * a model into a fresh temp folder, which the linked-block tests read and then delete.
 */
using System;
using System.IO;
using System.Linq;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Xunit;

namespace SelreTo.Tests
{
    /// <summary>05 Blocks and Reference Block by Name, run through the example host.</summary>
    public class BlocksTests
    {
        /// <summary>
        /// The triangle spans 0..1 in x and y, and the circle of radius 0.5 is centred on the
        /// origin, so exploding gives box maxima 1,1,0 and 0.5,0.5,0.
        /// </summary>
        private const string Box = "box = Define Embedded Block G=polyline{0,0,0}{1,0,0}{1,1,0}{0,0,0};circle{0,0,0}0.5 N=box";
        /// <summary>
        /// Box is pushed and inserted at {5,0,0}, and that instance is wrapped into "outer", which
        /// is pushed and inserted at {0,10,0}. The inner triangle's corner therefore lands at
        /// 1+5,1+10 = 6,11,0 in world coordinates.
        /// </summary>
        private static readonly string[] Nested =
        {
            Box, "push = Push Block Definitions O=@box A=true", "ins = Insert Block N=box P={5,0,0}",
            "outer = Define Embedded Block G=@ins N=outer", "pushout = Push Block Definitions O=@outer A=true", "ins2 = Insert Block N=outer P={0,10,0}",
        };

        /// <summary>The upper corners of the output's items' bounding boxes, "x,y,z" joined by spaces.</summary>
        private static string Corners(Definition d, string reference) => string.Join(" ", d.Host.FindOutput(reference).VolatileData.AllData(true)
            .Cast<IGH_GeometricGoo>().Select(g => g.Boundingbox.Max).Select(c => $"{c.X:0.##},{c.Y:0.##},{c.Z:0.##}"));

        /// <summary>
        /// Returns null for a name that is not in the active document, which the tests use to show
        /// that a definition was never pushed.
        /// </summary>
        private static InstanceDefinition Block(string name) => RhinoDoc.ActiveDoc.InstanceDefinitions.Find(name);

        /// <summary>A folder holding kit.3dm, a model with one instance of "box" at {2,0,0}, written by Bake Objects To File.</summary>
        private static string Kit(Definition d)
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets its own
            // folder.
            var folder = Path.Combine(Path.GetTempPath(), "selreTo-blocks-" + Guid.NewGuid().ToString("N"));
            d.Run(Box);
            // Insert Block looks its name up in the document, so the push must come before the
            // insert.
            d.Run("kpush = Push Block Definitions O=@box A=true");
            d.Run("kins = Insert Block N=box P={2,0,0}");
            // The path is quoted as one argument so a temp path with spaces stays whole, and
            // B=true bakes at once.
            d.Run($"kfile = Bake Objects To File \"F={folder}/kit.3dm\" G=@kins B=true");
            return folder;
        }

        [Fact]
        public void DefineEmbeddedBlockTakesGeometryRelativeToItsBasePlaneAndIsAnInstanceAtTheOrigin()
        {
            // With base plane {3,0,0}, geometry at x 3..4 is stored as 0..1, so the exploded
            // corners match Box's.
            var d = new Definition("box = Define Embedded Block G=polyline{3,0,0}{4,0,0}{4,1,0}{3,0,0};circle{3,0,0}0.5 N=box P={3,0,0}",
                "info = Get Block Info B=@box", "exp = Explode Block B=@box");
            // The trailing asterisk appears on definitions that have not been pushed; after a push
            // it is gone, as at push2.O below.
            Assert.Equal("{0}:Block Definition: box*", d.Tree("box"));
            Assert.Equal("{0}:box", d.Tree("info.N"));
            Assert.Equal("{0}:Static", d.Tree("info.T"));
            Assert.Equal("{0}:False", d.Tree("info.D"));
            Assert.Equal("1,1,0 0.5,0.5,0", Corners(d, "exp.G"));
            Assert.Null(Block("box"));
            // a block (which stays where it was inserted) and exploded geometry, both relative to the base plane
            d.Run("push = Push Block Definitions O=@box A=true");
            d.Run("ins = Insert Block N=box P={5,0,0}");
            // The base plane {1,0,0} shifts every part by -1 in x: the instance's 6,1,0 becomes
            // 5,1,0, the triangle's 1,1,0 becomes 0,1,0 and the circle's 0.5 becomes -0.5.
            d.Run("moved = Define Embedded Block G=@ins;@exp.G N=moved P={1,0,0}");
            d.Run("exp2 = Explode Block B=@moved");
            Assert.Equal("5,1,0 0,1,0 -0.5,0.5,0", Corners(d, "exp2.G"));
            // Using the instance inside another block leaves the original instance where it was
            // inserted.
            Assert.Equal("6,1,0", Corners(d, "ins"));
        }

        [Fact]
        public void DefineEmbeddedBlockGivesEachObjectItsAttributesAndRejectsACountMismatch()
        {
            // Two attributes pair with two geometries by index. "three" has three geometries
            // against two attributes, and a single attribute ("one") is applied to every object.
            var d = new Definition("att = SelreTo Attributes Name=a;b", "two = Define Embedded Block G=line{0,0,0}{1,0,0};line{0,0,0}{0,1,0} A=@att N=two",
                "push = Push Block Definitions O=@two A=true", "three = Define Embedded Block G=line{0,0,0}{1,0,0};line{0,0,0}{0,1,0};{0,0,1} A=@att N=three",
                "one = SelreTo Attributes Name=c", "all = Define Embedded Block G=line{0,0,0}{1,0,0};{0,0,1} A=@one N=all", "pushall = Push Block Definitions O=@all A=true");
            Assert.Equal(new[] { "a", "b" }, Block("two").GetObjects().Select(o => o.Attributes.Name));
            Assert.Equal(new[] { "c", "c" }, Block("all").GetObjects().Select(o => o.Attributes.Name));
            // "three" fails before any push, so only its message is checked.
            Assert.Contains("must be the same length as the Geometry input", d.Messages("three"));
        }

        [Fact]
        public void PushBlockDefinitionsByInputAddsTheDefinitionOnlyWhenActivated()
        {
            // With A=false the definition still flows to the output but the document is left
            // untouched.
            var d = new Definition(Box, "push = Push Block Definitions O=@box A=false");
            Assert.Null(Block("box"));
            Assert.Equal("{0}:Block Definition: box*", d.Tree("push.O"));
            d.Run("push2 = Push Block Definitions O=@box A=true");
            // The count of 2 is the triangle and the circle.
            Assert.Equal(2, Block("box").ObjectCount);
            Assert.Equal("{0}:Block Definition: box", d.Tree("push2.O"));
        }

        [Fact]
        public void PushBlockDefinitionsButtonPreservesAnExistingNameUnlessToggledToOverwrite()
        {
            // push2 has no A input, so it waits for a press, and its definition reuses the name
            // "box" with a single line.
            var d = new Definition(Box, "push = Push Block Definitions O=@box A=true",
                "line = Define Embedded Block G=line{0,0,0}{0,0,3} N=box", "push2 = Push Block Definitions O=@line");
            Assert.Equal("", d.Messages("push2"));
            d.Run("press push2");
            // On a name clash the existing definition is kept, so it still has two objects.
            Assert.Contains("box already exists", d.Messages("push2"));
            Assert.Equal(2, Block("box").ObjectCount);
            // After toggling Overwrite Blocks, the press replaces "box" with the definition
            // holding one line.
            d.Run("menu push2 Overwrite Blocks");
            d.Run("press push2");
            Assert.Equal("", d.Messages("push2"));
            Assert.Single(Block("box").GetObjects(), o => o.Geometry is Rhino.Geometry.LineCurve);
        }

        [Fact]
        public void InsertBlockPlacesAPushedDefinitionOnItsPlaneAndReportsAMissingOne()
        {
            var d = new Definition(Box, "push = Push Block Definitions O=@box A=true", "ins = Insert Block N=box P={5,0,0}", "info = Get Block Info B=@ins");
            Assert.Equal("{0}:Block: box", d.Tree("ins"));
            // its box spans its geometry only (the circle reaches back to x=4.5), not the origin
            Assert.Equal(4.5, ((IGH_GeometricGoo)d.Host.FindOutput("ins").VolatileData.AllData(true).Single()).Boundingbox.Min.X);
            Assert.Equal("{0}:box", d.Tree("info.N"));
            // StartsWith is used because the plane text goes on with the axes after the origin.
            Assert.StartsWith("{0}:Origin=5,0,0", d.Tree("info.P"));
            Assert.Equal("{0}:True", d.Tree("info.D"));
            // D is True because the block is in the document, and F is empty because an embedded
            // block has no file.
            Assert.Equal("{0}:", d.Tree("info.F"));
            d.Run("none = Insert Block N=nothing");
            Assert.Contains("'nothing' could not be found", d.Messages("none"));
        }

        [Fact]
        public void ExplodeBlockGivesOneLevelOrWithItsToggleTheGeometryOfNestedBlocks()
        {
            // One level gives the inner box instance, whose box maximum is 1,1,0 moved by 5,0,0
            // and 0,10,0, which is 6,11,0.
            var d = new Definition(Nested.Concat(new[] { "exp = Explode Block B=@ins2" }).ToArray());
            Assert.Equal("{0}:SelreTo Attributed Block: box", d.Tree("exp.G"));
            Assert.Equal("6,11,0", Corners(d, "exp.G"));
            d.Run("menu exp Explode Recursively");
            // Recursing reaches the triangle (6,11,0) and the circle (0.5+5, 0.5+10 = 5.5,10.5,0).
            Assert.Equal("6,11,0 5.5,10.5,0", Corners(d, "exp.G"));
            // exploding again does not move the nested block inside its definition
            d.Run("exp2 = Explode Block B=@ins2");
            d.Run("menu exp2 Explode Recursively");
            Assert.Equal("6,11,0 5.5,10.5,0", Corners(d, "exp2.G"));
            // curves fail the block cast: an error of that object, and the document goes on solving
            d.Run("bad = Explode Block B=@exp2.G");
            Assert.Contains("cast is not valid", d.Messages("bad"));
        }

        [Fact]
        public void BakeObjectsBakesABlockInstanceOfAPushedDefinitionOnly()
        {
            var d = new Definition(Nested.Concat(new[] { "bk = Bake Objects G=@ins2 B=true" }).ToArray());
            // Only the outer instance is baked, so the document holds exactly one InstanceObject.
            var baked = RhinoDoc.ActiveDoc.Objects.OfType<InstanceObject>().Single();
            Assert.Equal("outer", baked.InstanceDefinition.Name);
            // The second row of the transform carries the y translation of 10 from P={0,10,0}.
            Assert.Contains("R1=(0, 1, 0, 10)", baked.InstanceXform.ToString());
            Assert.Equal("{0}:SelreToGhost:InstanceReference", d.Tree("bk.G"));
            // "loose" is never pushed, so baking it must fail and leave the document's single
            // object alone.
            d.Run("loose = Define Embedded Block G=line{0,0,0}{1,0,0} N=loose");
            d.Run("bk2 = Bake Objects G=@loose B=true");
            Assert.Contains("could not find block Definition loose", d.Messages("bk2"));
            Assert.Single(RhinoDoc.ActiveDoc.Objects);
        }

        [Fact]
        public void ReferenceBlockByNameFindsInstancesAndWithNestedThoseInsideOtherInstances()
        {
            var d = new Definition(Nested.Concat(new[] { "bk = Bake Objects G=@ins2 B=true", "ref = Reference Block by Name \"[]BN=box\"", "refo = Reference Block by Name \"[]BN=outer\"" }).ToArray());
            Assert.Equal("{0}:Referenced Block: outer", d.Tree("refo"));
            // The only "box" instance lies inside "outer", so without nesting the output branch is
            // empty.
            Assert.Equal("{0}:", d.Tree("ref"));
            d.Run("menu ref Get Nested Blocks");
            Assert.Equal("{0}:SelreTo Attributed Block: box", d.Tree("ref"));
            Assert.Equal("6,11,0", Corners(d, "ref"));
            // inside "hi", "up" uses both matching definitions: its "outer" comes once
            d.Run("up = Define Embedded Block G=@outer N=up");
            d.Run("hi = Define Embedded Block G=@up N=hi");
            d.Run("pushhi = Push Block Definitions O=@hi A=true");
            d.Run("bkhi = Bake Objects G=@hi B=true");
            // The wildcard *o* matches "outer" and "box" but not "up" or "hi".
            d.Run("both = Reference Block by Name \"[]BN=*o*\"");
            d.Run("menu both Get Nested Blocks");
            Assert.Equal("{0}:Referenced Block: outer|SelreTo Attributed Block: outer|SelreTo Attributed Block: box", d.Tree("both"));
        }

        [Fact]
        public void DefineLinkedBlockReadsTheFolderAndPushesWithNestedReferenceDefinitions()
        {
            var d = new Definition();
            var folder = Kit(d);
            // With no N, every model in the folder becomes a linked definition named after its
            // file.
            d.Run($"lnk = Define Linked Block \"F={folder}\"");
            d.Run("pushl = Push Block Definitions O=@lnk A=true");
            d.Run("info = Get Block Info B=@lnk");
            d.Run("exp = Explode Block B=@lnk");
            Assert.Equal("{0}:Linked", d.Tree("info.T"));
            Assert.Equal($"{{0}}:{folder}/kit.3dm", d.Tree("info.F"));
            Assert.Equal("{0}:True", d.Tree("info.D"));
            // The box maximum 1,1,0 moved by the kit's insertion point {2,0,0} gives 3,1,0.
            Assert.Equal("3,1,0", Corners(d, "exp.G"));
            // The nested block from kit.3dm is added as a reference definition under the name
            // "kit.3dm : box", and kit's first object is an instance of it.
            var nested = Block("kit.3dm : box");
            Assert.True(nested.IsReference);
            Assert.Equal(nested.Id, ((InstanceObject)Block("kit").Object(0)).InstanceDefinition.Id);

            d.Run("names = List Blocks In Document");
            Assert.Equal("{0}:box|kit|kit.3dm : box", d.Tree("names"));
            // Return Full Name drops the "kit.3dm : " part and lists just "box".
            d.Run("menu names Return Full Name");
            Assert.Equal("{0}:box|kit|box", d.Tree("names"));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DefineLinkedBlockUpdateButtonRereadsTheFolderAndTogglesSetTypeAndLayerStyle()
        {
            var d = new Definition();
            var folder = Kit(d);
            d.Run($"lnk = Define Linked Block \"F={folder}\"");
            // The second file is copied after the component has solved, so it only appears once
            // the Update button is pressed.
            File.Copy(Path.Combine(folder, "kit.3dm"), Path.Combine(folder, "pole.3dm"));
            Assert.Equal("{0}:Block Definition: kit*", d.Tree("lnk"));
            d.Run("press lnk");
            // Substring(4) drops "{0}:", and the names are sorted because file order is not
            // checked.
            Assert.Equal(new[] { "Block Definition: kit*", "Block Definition: pole*" }, d.Tree("lnk").Substring(4).Split('|').OrderBy(s => s));

            d.Run("menu lnk Set Layer Style to Reference");
            Assert.Equal("Linked\nOnly\nStyle: Reference", ((Grasshopper.Kernel.GH_Component)d["lnk"]).Message);
            // N=kit limits the definition to kit.3dm.
            d.Run($"one = Define Linked Block \"F={folder}\" N=kit");
            d.Run("menu one Set Layer Style to Reference");
            d.Run("pushl = Push Block Definitions O=@one A=true");
            Assert.Equal(InstanceDefinitionLayerStyle.Reference, Block("kit").LayerStyle);
            // A Reference layer style imports the file's layers under a "kit.3dm::" parent.
            Assert.True(RhinoDoc.ActiveDoc.Layers.FindByFullPath("kit.3dm::Default", -1) >= 0);

            d.Run("menu one Embedded and Linked");
            Assert.Equal("Embedded\n+ Linked", ((Grasshopper.Kernel.GH_Component)d["one"]).Message);
            // Changing the update type re-solves the push without Overwrite, so it reports the
            // clash; the menu toggle then re-solves it and the new type takes effect.
            Assert.Contains("kit already exists", d.Messages("pushl"));
            d.Run("menu pushl Overwrite Blocks");
            Assert.Equal(InstanceDefinitionUpdateType.LinkedAndEmbedded, Block("kit").UpdateType);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void DefineLinkedBlockRejectsAFilePathAMissingFolderAndNoMatchingFile()
        {
            // The three inputs cover a path naming a .3dm file, a folder that does not exist, and
            // the current folder, which holds no nothing.3dm.
            var d = new Definition("a = Define Linked Block F=example/models/site.3dm", "b = Define Linked Block F=no/such/folder", "c = Define Linked Block F=. N=nothing");
            Assert.Contains("should not include .3dm", d.Messages("a"));
            Assert.Contains("does not exist", d.Messages("b"));
            Assert.Contains("no files that match file name nothing.3dm", d.Messages("c"));
        }
    }
}
