/*
 * Checks where Program.FindContent looks. It builds a throwaway tree under the temp folder with
 * the program at root/src/bin, and deletes the tree afterwards.
 */
using System;
using System.IO;
using RalriTor.Data;
using Xunit;

// The drag, MIDI and console tests share static state, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalriTor.Tests;

public class StartTests
{
    [Fact]
    public void ContentIsFoundBesideTheProgramOrTheSolution_ElseItsAbsenceIsReported()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string bin = Directory.CreateDirectory(Path.Combine(root, "src", "bin")).FullName;
        try
        {
            var missing = Assert.Throws<MissingContentException>(() => Program.FindContent(bin));
            Assert.Equal(bin, missing.BaseDirectory);

            File.WriteAllText(Path.Combine(root, "ralritor.sln"), "");
            Directory.CreateDirectory(Path.Combine(root, "data"));
            // With a trailing separator, the walk up still passes src and reaches root, where
            // ralritor.sln and data sit.
            Assert.Equal(Path.Combine(root, "data"), Program.FindContent(bin + Path.DirectorySeparatorChar));

            Directory.CreateDirectory(Path.Combine(bin, "data"));
            // A data folder beside the program wins over the solution's, because it is tried
            // first.
            Assert.Equal(Path.Combine(bin, "data"), Program.FindContent(bin));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
