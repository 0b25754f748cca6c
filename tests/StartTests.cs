/*
 * Checks that the plugin loads and that its file components work: "list" logs each object with its
 * tab and icon, Deconstruct FilePath splits a path, Get Current File reads the opened model after
 * an update press, and List Files filters a temporary folder by mask and subfolder toggle.
 */
using System.IO;
using Xunit;

namespace SelreTo.Tests
{
    public class StartTests
    {
        [Fact]
        public void ListShowsEveryObjectWithItsTabAndIcon()
        {
            var d = new Definition("list");
            var log = d.Log.ToString();
            // The log must name the loaded plugin version exactly, so this string changes with the
            // version.
            Assert.Contains("loaded selreTo 5.1.2", log);
            Assert.Contains("selreTo / 07 Trees: Clean Parallel (CleanP) primary icon 24x24", log);
            Assert.DoesNotContain("FAILED", log);
        }

        [Fact]
        public void DeconstructFilePathSplitsFolderAndNames()
        {
            var d = new Definition("path = Deconstruct FilePath F=/projects/site/plan.3dm");
            Assert.Equal("{0}:/projects/site", d.Tree("path.Fo"));
            Assert.Equal("{0}:plan", d.Tree("path.Fn"));
            Assert.Equal("{0}:plan.3dm", d.Tree("path.Fn+"));
        }

        [Fact]
        public void GetCurrentFileFollowsTheOpenedModelWhenUpdated()
        {
            var model = Path.Combine(Path.GetDirectoryName(typeof(StartTests).Assembly.Location), "../../../../example/models/site.3dm");
            var d = new Definition("current = Get Current File");
            // current exists before the model opens, so it needs the press to pick up the new
            // file.
            d.Run("open " + model);
            d.Run("press current");
            Assert.Equal("{0}:site", d.Tree("current.Fi"));
            Assert.EndsWith("models", d.Tree("current.Fo"));
        }

        [Fact]
        public void ListFilesMatchesTheMaskAndItsToggleLeavesSubfoldersOut()
        {
            // The folder is not deleted; CreateDirectory and WriteAllText overwrite it on reruns,
            // so each run sees the same three files.
            var folder = Path.Combine(Path.GetTempPath(), "selreto-list-files");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.3dm"), "");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "c.3dm"), "");
            var d = new Definition($"files = List Files F={folder} S=*.3dm");
            // Both a.3dm and sub/c.3dm match at first; the toggle leaves only the top-level file.
            Assert.Equal(2, d.Tree("files").Split('|').Length);
            d.Run("menu files Include Subfolders");
            Assert.Equal($"{{0}}:{Path.Combine(folder, "a.3dm")}", d.Tree("files"));
            // The mask a* matches only a.3dm, since b.txt starts with another letter.
            d.Run($"named = List Files F={folder} S=a*");
            Assert.Equal($"{{0}}:{Path.Combine(folder, "a.3dm")}", d.Tree("named"));
        }
    }
}
