/*
 * Runs the file components through a Definition and checks what they write: Export to Rhino File,
 * Export Generic, an older export, Merge Rhino Files, Modify Rhino File and Bake Objects To File.
 * Most tests start from the example site model with a baked "plot2" and write into a fresh temp
 * folder. Each file is then read back with an "open" line, and the test inspects the active
 * document's objects, layers, block definitions, dim styles and file version. Open reads
 * RhinoDoc.ActiveDoc right after opening, so document assertions always see the file opened last.
 */
using System;
using System.IO;
using System.Linq;
using Rhino;
using Rhino.DocObjects;
using Xunit;

namespace SelreTo.Tests
{
    /// <summary>09 Files: export, merge and modify model files; 06 Bake: Bake Objects To File. Each file is read back with `open`.</summary>
    public class ModelFilesTests
    {
        /// <summary>
        /// Resolved from the built test assembly's folder by climbing four levels to reach
        /// example/models.
        /// </summary>
        static readonly string Site = Path.Combine(Path.GetDirectoryName(typeof(ModelFilesTests).Assembly.Location), "../../../../example/models/site.3dm");
        const string Plot = "68b88334-b0e7-48b7-94b8-a92cd5e1fecf"; // the site model's plot

        /// <summary>A new, empty folder for the test's files.</summary>
        static string Folder(string name)
        {
            var folder = Path.Combine(Path.GetTempPath(), "selreto-modelfiles-tests", name);
            // Deleting and recreating the folder stops files from an earlier run from triggering
            // "already exists" errors.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>The site model opened, with a plot "plot2" (layer Site::Plots, use=office) baked into it.</summary>
        static Definition SiteWithBakedPlot() => new Definition(
            "open " + Site,
            "att = SelreTo Attributes N=plot2 L=Site::Plots K=use V=office",
            "b = Bake Objects G=polyline{0,0,0}{10,0,0}{10,10,0}{0,0,0} A=@att",
            "press b");

        /// <summary>Opens the file and returns the active document's objects.</summary>
        static RhinoObject[] Open(Definition d, string file)
        {
            // The path is quoted so that a temp path with spaces stays one argument.
            d.Run("open \"" + file + "\"");
            return RhinoDoc.ActiveDoc.Objects.ToArray();
        }

        /// <summary>
        /// Tests compare the minimum x: plot2 starts at x=0, so writing it relative to a base plane
        /// at {5,5,0} puts it at -5.
        /// </summary>
        static double MinX(RhinoObject o) => o.Geometry.GetBoundingBox(true).Min.X;
        /// <summary>
        /// Each definition is listed as "name:objectcount", for example "Tree:1 Tree 01:2".
        /// </summary>
        static string Blocks() => string.Join(" ", RhinoDoc.ActiveDoc.InstanceDefinitions.Select(x => x.Name + ":" + x.GetObjects().Length));

        [Fact]
        public void ExportToRhinoFileWritesTheObjectsWhenPressedAndOverwritesOnlyWhenAsked()
        {
            var file = Path.Combine(Folder("export"), "export.3dm");
            var d = SiteWithBakedPlot();
            var id = RhinoDoc.ActiveDoc.Objects.Single(o => o.Name == "plot2").Id;
            d.Run($"exp = Export to Rhino File D={file} ID=@b.G");
            // Export writes only when pressed, so the file is absent after the first run.
            Assert.False(File.Exists(file));
            d.Run("press exp");
            Assert.Equal("{0}:File saved successfully.", d.Tree("exp"));
            d.Run("press exp");
            // A second press without Overwrite Files refuses the existing file and reports it.
            Assert.Contains("already exists", d.Messages("exp"));
            d.Run("menu exp Overwrite Files");
            d.Run("press exp");
            Assert.Equal("{0}:File saved successfully.", d.Tree("exp"));

            var o = Open(d, file).Single();
            // The exported object keeps its document id, user string and layer path.
            Assert.Equal(id, o.Id);
            Assert.Equal("office", o.Attributes.GetUserString("use"));
            Assert.Equal("Site::Plots", RhinoDoc.ActiveDoc.Layers[o.Attributes.LayerIndex].FullPath);
            // With no V input the file reads back as version 7.
            Assert.Equal(7, RhinoDoc.ActiveDoc.ReadFileVersion());
        }

        [Fact]
        public void ExportToRhinoFileWritesInBasePlaneCoordinatesAndTheVersionGiven()
        {
            var folder = Folder("export-plane");
            var d = SiteWithBakedPlot();
            // The braces are doubled because this is an interpolated string. V=6 picks the file
            // version, and the menu turns Network Save off for this component only.
            d.Run($"exp = Export to Rhino File D={folder}/moved.3dm ID=@b.G P={{5,5,0}} V=6");
            d.Run("menu exp Network Save");
            d.Run("press exp");
            d.Run($"net = Export to Rhino File D={folder}/net.3dm ID=@b.G P={{5,5,0}}");
            d.Run("press net");
            // The 9 is a precision in decimal places, not a tolerance count.
            Assert.Equal(-5, MinX(Open(d, folder + "/moved.3dm").Single()), 9);
            Assert.Equal(6, RhinoDoc.ActiveDoc.ReadFileVersion());
            Assert.Equal(-5, MinX(Open(d, folder + "/net.3dm").Single()), 9);
        }

        [Fact]
        public void ExportToRhinoFileRefusesAPathThatIsNoModelAndReportsAVersionItCannotWrite()
        {
            var folder = Folder("export-bad");
            var d = SiteWithBakedPlot();
            d.Run($"txt = Export to Rhino File D={folder}/plot.txt ID=@b.G");
            d.Run("press txt");
            // A .txt destination is refused with a "No access" message.
            Assert.Contains("No access", d.Messages("txt"));
            d.Run($"v12 = Export to Rhino File D={folder}/v12.3dm ID=@b.G V=12");
            d.Run("menu v12 Network Save");
            d.Run("press v12");
            // With Network Save off, a version the writer cannot produce shows up in the output
            // text and no file is left behind.
            Assert.StartsWith("{0}:Something went wrong", d.Tree("v12"));
            Assert.False(File.Exists(folder + "/v12.3dm"));
            // Network Save (on by default) reports it the same way: no temp file was written, so none is copied
            d.Run($"n12 = Export to Rhino File D={folder}/n12.3dm ID=@b.G V=12");
            d.Run("press n12");
            Assert.StartsWith("{0}:Something went wrong", d.Tree("n12"));
            Assert.Empty(d.Messages("n12"));
        }

        [Fact]
        public void ExportGenericExportsTheObjectsAndTransformedCopiesForAnAxisSystem()
        {
            var folder = Folder("generic");
            var d = SiteWithBakedPlot();
            var id = RhinoDoc.ActiveDoc.Objects.Single(o => o.Name == "plot2").Id;
            // on Linux folder\name.3dm lies beside the folder, not in it: remove what an earlier run left there
            File.Delete(folder + "\\generic.3dm"); File.Delete(folder + "\\axis.3dm");
            // Pressing twice shows that Export Generic also stops at an existing file.
            d.Run($"gen = Export Generic F={folder} N=generic.3dm E=3dm ID=@b.G S=Default");
            d.Run("press gen");
            d.Run("press gen");
            Assert.Contains("generic.3dm' already exists", d.Messages("gen"));
            // A=true exports a transformed copy placed relative to the base plane {5,5,0}.
            d.Run($"axis = Export Generic F={folder} N=axis ID=@b.G P={{5,5,0}} A=true");
            Assert.Contains("successfully saved", d.Tree("axis"));
            // the transformed copy is gone from the model again, and nothing stays selected
            Assert.Equal(2, RhinoDoc.ActiveDoc.Objects.Count());

            // the folder and the name are joined with a backslash (Windows' separator)
            var exported = Open(d, folder + "\\generic.3dm").Single();
            Assert.Equal(id, exported.Id);
            Assert.Equal(0, MinX(exported), 9);
            var moved = Open(d, folder + "\\axis.3dm").Single();
            // The transformed copy is a new object with its own id, shifted to -5 but carrying the
            // same user strings.
            Assert.NotEqual(id, moved.Id);
            Assert.Equal(-5, MinX(moved), 9);
            Assert.Equal("office", moved.Attributes.GetUserString("use"));
            // No Do_Not_Trigger_Update user string is left on the exported copy.
            Assert.Null(moved.Attributes.GetUserString("Do_Not_Trigger_Update"));
        }

        [Fact]
        public void ExportGenericLeavesOutAnObjectDeletedFromTheDocument()
        {
            var folder = Folder("generic-deleted");
            var d = SiteWithBakedPlot();
            var id = RhinoDoc.ActiveDoc.Objects.Single(o => o.Name == "plot2").Id;
            // Passing true makes the delete quiet, so the Plot id now names no document object.
            RhinoDoc.ActiveDoc.Objects.Delete(new[] { new Guid(Plot) }, true);
            File.Delete(folder + "\\gone.3dm"); File.Delete(folder + "\\part.3dm");
            // nothing is left to export (Network Save on): no file, not even an empty one
            d.Run($"gone = Export Generic F={folder} N=gone ID={Plot} A=true");
            Assert.Contains("Error saving file", d.Tree("gone"));
            Assert.False(File.Exists(folder + "\\gone.3dm"));
            // with an axis system the object still there is exported, and undo is recorded again
            d.Run($"part = Export Generic F={folder} N=part ID={Plot};{id} P={{5,5,0}} A=true");
            Assert.Contains("successfully saved", d.Tree("part"));
            // Undo recording is checked after the axis-system export to show it was switched back
            // on.
            Assert.True(RhinoDoc.ActiveDoc.UndoRecordingEnabled);
            Assert.Equal(-5, MinX(Open(d, folder + "\\part.3dm").Single()), 9);
        }

        [Fact]
        public void TheHiddenOlderExportGenericWritesAModelAndStopsAtAnExistingFile()
        {
            var file = Path.Combine(Folder("old-generic"), "old.3dm");
            var d = SiteWithBakedPlot();
            // The component is created by its id rather than a display name.
            d.Run($"old = B24E3CB2-1C7A-457B-9C44-9F70DA8CED0D D={file} ID=@b.G");
            d.Run("press old");
            Assert.Equal("{0}:File saved successfully.", d.Tree("old"));
            d.Run("press old");
            // The message quotes the full path of the file that already exists.
            Assert.Contains("Error: File '" + file + "' already exists", d.Messages("old"));
            Assert.Equal("plot2", Open(d, file).Single().Name);
        }

        /// <summary>a.3dm and b.3dm, each with a block "Tree" (1 and 2 circles) and an instance of it, and their own dim style "Default".</summary>
        static Definition TwoModelsWithTree(string folder) => new Definition(
            "tree1 = Define Embedded Block G=circle{0,0,0}1 N=Tree",
            "tree2 = Define Embedded Block G=circle{0,0,0}2;circle{0,0,0}3 N=Tree",
            $"a = Bake Objects To File F={folder}/a.3dm G=@tree1 B=true",
            $"b = Bake Objects To File F={folder}/b.3dm G=@tree2 B=true");

        [Fact]
        public void MergeRhinoFilesResolvesDuplicateBlockAndDimStyleNamesAsChosen()
        {
            var folder = Folder("merge");
            var d = TwoModelsWithTree(folder);
            // Creates a merge component with the given options, presses it and returns its output
            // tree, so each merge writes its own file into the folder.
            string Merge(string id, string options)
            {
                d.Run($"{id} = Merge Rhino Files S={folder}/a.3dm;{folder}/b.3dm D={folder}/{id}.3dm {options}");
                d.Run("press " + id);
                return d.Tree(id);
            }
            // by default (ThrowError) the second "Default" dim style stops the merge
            Assert.StartsWith("{0}:Something went wrong", Merge("safest", ""));
            Assert.Contains("DimStyle 'Default' already exists", d.Messages("safest"));
            // The output and the messages are concatenated so the block-name clash passes wherever
            // it is reported.
            Assert.Contains("already exists", Merge("blockerror", "[]DS=UseExisting") + d.Messages("blockerror"));

            // Each option pair decides how the second "Tree" and the second "Default" dim style
            // are handled, and V=6 sets the written version.
            Merge("existing", "[]BN=UseExisting []DS=UseExisting V=6");
            Merge("suffix", "[]BN=AddSuffix []DS=AddSuffix");
            Merge("overwrite", "[]BN=Overwrite []DS=Overwrite");
            // an instance that Export to Rhino File wrote (Network Save on) is merged onto its block
            d.Run("kiosk = Define Embedded Block G=circle{0,0,0}1 N=Kiosk");
            d.Run("push = Push Block Definitions O=@kiosk A=true");
            d.Run("ins = Insert Block N=Kiosk P={5,0,0}");
            d.Run("bk = Bake Objects G=@ins B=true");
            d.Run($"k = Export to Rhino File D={folder}/k.3dm ID=@bk.G");
            d.Run("press k");
            d.Run($"kiosks = Merge Rhino Files S={folder}/a.3dm;{folder}/k.3dm D={folder}/kiosks.3dm []DS=UseExisting");
            d.Run("press kiosks");

            // UseExisting keeps a.3dm's one-circle Tree, and both instances point to it.
            Assert.Equal(2, Open(d, folder + "/existing.3dm").Length);
            Assert.Equal("Tree:1", Blocks());
            Assert.Equal(6, RhinoDoc.ActiveDoc.ReadFileVersion());
            Open(d, folder + "/suffix.3dm");
            // AddSuffix renames b's block to "Tree 01" with its two circles.
            Assert.Equal("Tree:1 Tree 01:2", Blocks());
            Assert.Equal(3, RhinoDoc.ActiveDoc.DimStyles.Count());
            var objects = Open(d, folder + "/overwrite.3dm");
            // Overwrite leaves b's two-circle Tree and a single dim style, and every instance
            // refers to it.
            Assert.Equal("Tree:2", Blocks());
            Assert.Single(RhinoDoc.ActiveDoc.DimStyles);
            Assert.All(objects, o => Assert.Equal("Tree", ((InstanceObject)o).InstanceDefinition.Name));
            // The null-conditional prints an empty name if an instance has no definition.
            Assert.Equal("Tree Kiosk", string.Join(" ", Open(d, folder + "/kiosks.3dm").Select(o => ((InstanceObject)o).InstanceDefinition?.Name)));
        }

        [Fact]
        public void MergeRhinoFilesRefusesAMissingSourceAndAnExistingDestination()
        {
            var folder = Folder("merge-bad");
            var d = TwoModelsWithTree(folder);
            d.Run($"m = Merge Rhino Files S={folder}/a.3dm;{folder}/none.3dm D={folder}/m.3dm");
            d.Run("press m");
            // The missing source is named in the message, with the path up to "none.3dm".
            Assert.Contains("none.3dm' is not a valid path to a Rhino model", d.Messages("m"));
            d.Run($"into = Merge Rhino Files S={folder}/b.3dm D={folder}/a.3dm []DS=UseExisting");
            d.Run("press into");
            // The destination a.3dm already exists, so the merge is refused until Overwrite Files
            // is toggled.
            Assert.Contains("already exists", d.Messages("into"));
            d.Run("menu into Overwrite Files");
            d.Run("press into");
            Open(d, folder + "/a.3dm");
            // After the overwrite, a.3dm holds b's content, so its Tree has two circles.
            Assert.Equal("Tree:2", Blocks());
        }

        [Fact]
        public void ModifyRhinoFileAddsAndDeletesObjectsEachAloneOrTogether()
        {
            var folder = Folder("modify");
            // D takes a semicolon list, so one press writes the plot into four separate files.
            var files = string.Join(";", new[] { "add", "delete", "both", "stale" }.Select(n => $"{folder}/{n}.3dm"));
            var d = SiteWithBakedPlot();
            d.Run($"copies = Export to Rhino File D={files} ID={Plot}");
            d.Run("press copies");
            // A adds the baked plot2, D deletes the plot by id, and "both" does both in one press.
            d.Run($"add = Modify Rhino File F={folder}/add.3dm A=@b.G");
            d.Run("press add");
            d.Run($"delete = Modify Rhino File F={folder}/delete.3dm D={Plot}");
            d.Run("press delete");
            d.Run($"both = Modify Rhino File F={folder}/both.3dm A=@b.G D={Plot}");
            d.Run("press both");
            d.Run($"none = Modify Rhino File F={folder}/none.3dm A=@b.G");
            d.Run("press none");
            Assert.Contains("does not exist", d.Messages("none"));
            // an id whose object was deleted from the document is named in the error, and the file stays as it was
            var id = RhinoDoc.ActiveDoc.Objects.Single(o => o.Name == "plot2").Id;
            // The site plot is deleted from the document, so the Plot id in A can no longer be
            // resolved.
            RhinoDoc.ActiveDoc.Objects.Delete(new[] { new Guid(Plot) }, true);
            d.Run($"stale = Modify Rhino File F={folder}/stale.3dm A={Plot};{id}");
            d.Run("press stale");
            // The match ignores case because the id's letter case in the message is not fixed by
            // this test.
            Assert.Contains("could not find a Rhino Object with provided Guid: " + Plot, d.Messages("stale"), System.StringComparison.OrdinalIgnoreCase);

            Assert.Equal("plot plot2", string.Join(" ", Open(d, folder + "/add.3dm").Select(o => o.Name)));
            // The added plot2, the last object, keeps its Site::Plots layer in the modified file.
            Assert.Equal("Site::Plots", RhinoDoc.ActiveDoc.Layers[RhinoDoc.ActiveDoc.Objects.Last().Attributes.LayerIndex].FullPath);
            Assert.Empty(Open(d, folder + "/delete.3dm"));
            Assert.Equal("plot2", Open(d, folder + "/both.3dm").Single().Name);
            // The failed modification leaves stale.3dm with just the copied plot.
            Assert.Equal("plot", string.Join(" ", Open(d, folder + "/stale.3dm").Select(o => o.Name)));
        }

        [Fact]
        public void ModifyRhinoFileAddsGhostsOfAnotherModel()
        {
            var folder = Folder("modify-ghosts");
            var d = new Definition(
                $"other = Bake Objects To File F={folder}/other.3dm G=line{{0,0,0}}{{0,50,0}} N=roads B=true",
                "open " + Site,
                $"copy = Export to Rhino File D={folder}/site.3dm ID={Plot}",
                "press copy",
                $"add = Modify Rhino File F={folder}/site.3dm A=@other.G",
                "press add");
            // The added ghost has an empty Name, so its BakeName user string ("roads") is read
            // instead.
            Assert.Equal("plot roads", string.Join(" ", Open(d, folder + "/site.3dm").Select(o => o.Name.Length > 0 ? o.Name : o.Attributes.GetUserString("BakeName"))));

            // an object of the active document and a ghost of another model, their layers at the same index, each keeps its own
            d.Run("ratt = SelreTo Attributes N=road L=Roads::Main");
            d.Run($"road = Bake Objects To File F={folder}/road.3dm G=line{{0,0,0}}{{0,50,0}} A=@ratt B=true");
            d.Run("open " + Site);
            d.Run("att = SelreTo Attributes N=plot2 L=Site::Plots");
            d.Run("b = Bake Objects G=polyline{0,0,0}{10,0,0}{10,10,0}{0,0,0} A=@att");
            d.Run("press b");
            d.Run($"both = Modify Rhino File F={folder}/site.3dm A=@b.G;@road.G");
            d.Run("press both");
            // Skip(2) passes over the plot and the roads added earlier; the two new objects keep
            // their own layers although their layer indexes in their source models coincide.
            Assert.Equal("Site::Plots Roads::Main", string.Join(" ", Open(d, folder + "/site.3dm").Skip(2).Select(o => RhinoDoc.ActiveDoc.Layers[o.Attributes.LayerIndex].FullPath)));
        }

        [Fact]
        public void BakeObjectsToFileAddsReplacesItsBakeNameOrStartsANewFile()
        {
            var folder = Folder("bake-to-file");
            var file = folder + "/baked.3dm";
            var d = new Definition(
                "open " + Site,
                $"copy = Export to Rhino File D={file} ID={Plot}",
                "press copy",
                "att = SelreTo Attributes N=plot2 L=Site::Plots K=use V=office",
                $"plots = Bake Objects To File F={file} G=polyline{{0,0,0}}{{10,0,0}}{{10,10,0}}{{0,0,0}} A=@att N=plots B=true",
                $"roads = Bake Objects To File F={file} G=line{{0,0,0}}{{0,50,0}} N=roads B=true",
                "menu plots Add to File");
            // Reads the BakeName user string, falling back to Name for the copied plot, which has
            // none.
            string BakeNames() => string.Join(" ", Open(d, file).Select(o => o.Attributes.GetUserString("BakeName") ?? o.Name));
            // The copied plot comes first, then the plots and roads bakes, and the Add to File
            // toggle re-solves plots, adding a second copy.
            Assert.Equal("plot plots roads plots", BakeNames());
            var baked = RhinoDoc.ActiveDoc.Objects.Last();
            Assert.Equal("office", baked.Attributes.GetUserString("use"));
            Assert.Equal("Site::Plots", RhinoDoc.ActiveDoc.Layers[baked.Attributes.LayerIndex].FullPath);

            d.Run("menu plots Overwrite BakeName");
            // Overwrite BakeName removes both earlier "plots" objects before writing the new one.
            Assert.Equal("plot roads plots", BakeNames());
            d.Run("menu plots Overwrite File");
            // Overwrite File starts an empty file, so only plots remains.
            Assert.Equal("plots", BakeNames());
            Assert.Equal("{0}:SelreToGhost:Polyline", d.Tree("plots"));
            d.Run("ghost = Deconstruct Ghost G=@plots");
            // The ghost output remembers the file it was baked to.
            Assert.Equal("{0}:" + file, d.Tree("ghost.F"));
        }

        [Fact]
        public void BakeObjectsToFilePresetsDecideAboutABlockNameTheFileHas()
        {
            var folder = Folder("bake-to-file-presets");
            var d = TwoModelsWithTree(folder);
            d.Run($"big = Bake Objects To File F={folder}/a.3dm G=@tree2 B=true V=6");
            // a.3dm already has a "Tree" block, so the default preset reports the clash.
            Assert.Contains("Tree already exists", d.Messages("big"));
            d.Run("menu big Network Save");
            d.Run("menu big Bulldoze");
            Assert.Equal("Bulldoze\n + Add To File", ((Grasshopper.Kernel.GH_Component)d["big"]).Message);
            // With Bulldoze, b's two-circle Tree replaces the file's block, and V=6 sets the
            // written version.
            Assert.Equal(2, Open(d, folder + "/a.3dm").Length);
            Assert.Equal("Tree:2", Blocks());
            Assert.Equal(6, RhinoDoc.ActiveDoc.ReadFileVersion());
        }

        [Fact]
        public void BakeObjectsToFileBakesOnlyWhenAskedAndRefusesALockedFile()
        {
            var file = Path.Combine(Folder("bake-to-file-locked"), "locked.3dm");
            // Without B=true nothing is baked, so no file appears.
            var d = new Definition($"idle = Bake Objects To File F={file} G={{1,2,3}}");
            Assert.False(File.Exists(file));
            // FileShare.None holds the file exclusively while the bake runs, so it reports the
            // file as locked.
            using (File.Open(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                d.Run($"locked = Bake Objects To File F={file} G={{1,2,3}} B=true");
            Assert.Contains("is either locked", d.Messages("locked"));
        }
    }
}
