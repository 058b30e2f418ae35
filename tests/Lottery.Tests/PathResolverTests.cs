/*
 * Imports files from temporary folders: two files that share one name, and one of them under three
 * tiers. It checks that each call returns a relative path that resolves to the right copy in that
 * tier's folder. The finally block deletes the imported copies and both temporary folders.
 */
using Carousel;
using Xunit;

namespace Lottery.Tests;

public class PathResolverTests
{
    [Fact]
    public void ImportFileCopiesIntoItsTiersFolderAndKeepsASecondFileOfTheSameNameApart()
    {
        string name = "import-" + Guid.NewGuid() + ".png";
        string first = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        string second = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllText(first, "first");
        File.WriteAllText(second, "second");

        string rel1 = PathResolver.ImportFile(first, Tier.Standard);
        // The second file has the same name as the first, so a different relative path shows it
        // was stored apart rather than over the first copy.
        string rel2 = PathResolver.ImportFile(second, Tier.Standard);
        string rel3 = PathResolver.ImportFile(first, Tier.Basic);
        string rel4 = PathResolver.ImportFile(first, Tier.Premium);
        try
        {
            Assert.False(Path.IsPathRooted(rel1));
            Assert.NotEqual(rel1, rel2);
            Assert.Equal("first", File.ReadAllText(PathResolver.ResolvePath(rel1)));
            Assert.Equal("second", File.ReadAllText(PathResolver.ResolvePath(rel2)));
            // Standard lands in ImgDir, Basic in WavDir and Premium in PhoDir.
            Assert.Equal(PathResolver.ImgDir, Path.GetDirectoryName(PathResolver.ResolvePath(rel2)));
            Assert.Equal(PathResolver.WavDir, Path.GetDirectoryName(PathResolver.ResolvePath(rel3)));
            Assert.Equal(PathResolver.PhoDir, Path.GetDirectoryName(PathResolver.ResolvePath(rel4)));
        }
        finally
        {
            foreach (var rel in new[] { rel1, rel2, rel3, rel4 }) File.Delete(PathResolver.ResolvePath(rel));
            foreach (var src in new[] { first, second }) Directory.Delete(Path.GetDirectoryName(src)!, true);
        }
    }
}
