/*
 * Covers four small rules. A FrameGate wait completes on the second Tick after it is asked for. A
 * ControlLogSink forwards text while keeping its newest thousand lines. WindowsFileSearch returns
 * null for blank text or no roots. ServiceRegistry hands out the handle of the first service that
 * claims a drag.
 */
using System.IO;
using RalriTor.Data;
using Selbevex.Services;
using Xunit;

namespace RalriTor.Tests;

public class RulesTests
{
    [Fact]
    public void AFrameWaitCompletesOnTheSecondTickAfterItWasAsked()
    {
        var gate = new FrameGate();
        var wait = gate.NextPresented();
        gate.Tick();
        Assert.False(wait.IsCompleted);
        gate.Tick();
        Assert.True(wait.IsCompleted);
        Assert.Equal(0, gate.Pending);
    }

    [Fact]
    public void TheLogTeeForwardsLinesAndKeepsTheLatestThousand()
    {
        var inner = new StringWriter();
        var sink = new ControlLogSink(inner);
        sink.Write("partial ");
        sink.WriteLine("first");
        sink.WriteLine((string)null);
        Assert.Equal("partial first\n\n", inner.ToString().Replace("\r\n", "\n"));
        Assert.Equal(new[] { "first", "" }, sink.Snapshot());

        // Writing 1000 more lines on top of the two kept makes 1002, so the oldest two, "first"
        // and the empty line, drop out, leaving 0 through 999.
        for (int i = 0; i < 1000; i++)
        {
            sink.WriteLine(i.ToString());
        }

        string[] kept = sink.Snapshot();
        Assert.Equal(1000, kept.Length);
        Assert.Equal(("0", "999"), (kept[0], kept[999]));
    }

    [Fact]
    public void WindowsSearchAsksNothingOfBlankTextOrNoRoots()
    {
        Assert.Null(WindowsFileSearch.Search(new[] { "/samples" }, "  ", 10));
        Assert.Null(WindowsFileSearch.Search(new string[0], "kick", 10));
        Assert.Null(WindowsFileSearch.Search(null, "kick", 10));
    }

    [Fact]
    public void TheFirstServiceToClaimADragGetsItsHandle()
    {
        var registry = new ServiceRegistry();
        // This service claims with null, so the registry moves on and the second service's claim
        // wins.
        registry.Register(new Claims(null));
        var asset = new Claims("asset 7");
        registry.Register(asset);

        string handle = registry.ClaimDrag("asset://7");
        Assert.Equal((asset, "asset 7"), registry.ResolveDragHandle(handle));
        Assert.Equal(default, registry.ResolveDragHandle("unknown"));
    }

    /// <summary>
    /// Claims every text with the fixed source it was built with, so a null source makes it decline
    /// all drags.
    /// </summary>
    private sealed class Claims : IDragService
    {
        private readonly object source;

        public Claims(object source) => this.source = source;

        public object ClaimDrag(string text) => source;

        public DraggedItem DescribeDrag(object claimed) => null;
    }
}
