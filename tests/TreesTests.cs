/*
 * Tests the tree components on small trees built by Create Tree. Data puts four items on three
 * paths, two of them sharing {0;0}, and E adds an empty branch {2;0}. Second holds five items,
 * including the path {3;0}, which Data lacks.
 */
using Xunit;

namespace SelreTo.Tests
{
    public class TreesTests
    {
        private const string Data = "data = Create Tree D=a;b;c;d P={0;0};{0;0};{0;1};{1;0} E={2;0}";
        private const string Second = "second = Create Tree D=1;2;3;4;5 P={0;0};{0;1};{0;1};{1;0};{3;0}";

        [Fact]
        public void CreateTreePlacesItemsAtTheirPathsEnsuresPathsAndReportsUnequalCounts()
        {
            var d = new Definition(Data);
            // a and b share {0;0}, and the E path shows up as an empty branch.
            Assert.Equal("{0;0}:a|b {0;1}:c {1;0}:d {2;0}:", d.Tree("data"));
            // Two items on one path are rejected.
            d.Run("bad = Create Tree D=a;b P={0}");
            Assert.Contains("equal number of items", d.Messages("bad"));
        }

        [Fact]
        public void GetMatchingBranchesKeepsSecondaryBranchesOfThePrimaryAndItsToggleRemovesEmpty()
        {
            // Output 1 keeps Second's branches whose paths exist in Data, so {3;0}:5 is dropped.
            // The primary keeps its empty {2;0} until the toggle.
            var d = new Definition(Data, Second, "match = Get Matching Branches P=@data 1=@second");
            Assert.Equal("{0;0}:1 {0;1}:2|3 {1;0}:4", d.Tree("match.1"));
            Assert.Contains("{2;0}:", d.Tree("match.P"));
            d.Run("menu match Remove Empty Branches");
            Assert.DoesNotContain("{2;0}", d.Tree("match.P"));
        }

        [Fact]
        public void CleanParallelRemovesNullsInStepAndRejectsMismatchedTrees()
        {
            // Both streams are the same tree, with an empty branch {2} that stays until Remove
            // Empty Branches.
            var d = new Definition("data = Create Tree D=a;b P={0};{1} E={2}", "clean = Clean Parallel P=@data 1=@data");
            Assert.Equal("{0}:a {1}:b {2}:", d.Tree("clean.1"));
            d.Run("menu clean Remove Empty Branches");
            Assert.Equal("{0}:a {1}:b", d.Tree("clean.1"));
            d.Run("other = Create Tree D=x P={5}");
            // other's single path {5} does not match data's paths, so the component reports an
            // error.
            d.Run("clean2 = Clean Parallel P=@data 1=@other");
            Assert.Contains("must match", d.Messages("clean2"));
        }

        [Fact]
        public void GraftParallelGraftsPrimaryAndRepeatsSecondaryBranchPerItem()
        {
            // Each primary item gets its own branch, and the secondary branch is repeated once per
            // item, so 1 appears twice under {0}.
            var d = new Definition("data = Create Tree D=a;b;c P={0};{0};{1}", "second = Create Tree D=1;2 P={0};{1}", "graft = Graft Parallel P=@data 1=@second");
            Assert.Equal("{0;0}:a {0;1}:b {1;0}:c", d.Tree("graft.P"));
            Assert.Equal("{0;0}:1 {0;1}:1 {1;0}:2", d.Tree("graft.1"));
        }

        [Fact]
        public void ShiftToDepthKeepsTheLastIndicesOrWithItsToggleTheFirst()
        {
            // By default items group by the first index: {0;0} and {0;1} merge into {0}. Shift
            // From Start groups by the last index instead, so 1, 4 and 5 (last index 0) share {0}.
            var d = new Definition(Second, "depth = Shift To Depth T=@second D=1");
            Assert.Equal("{0}:1|2|3 {1}:4 {3}:5", d.Tree("depth"));
            d.Run("menu depth Shift From Start");
            Assert.Equal("{0}:1|4|5 {1}:2|3", d.Tree("depth"));
        }

        [Fact]
        public void ShiftMatchShiftsSecondaryToTheGuideDepth()
        {
            // The guide has depth one, so Second is regrouped to one index, the same result as
            // Shift To Depth with D=1.
            var d = new Definition("guide = Create Tree D=a;b P={0};{1}", Second, "shift = ShiftMatch G=@guide 1=@second");
            Assert.Equal("{0}:1|2|3 {1}:4 {3}:5", d.Tree("shift.1"));
        }
    }
}
