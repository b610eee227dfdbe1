/*
 * Pins the song-load rules: when SongLoadPolicy shows the loading overlay and allows cancelling,
 * and how SongLoadProgress stores, advances, measures and describes a stage's counts. It also
 * checks how SongLoadTickets lets a newer load make earlier ones stale. The values asserted sit on
 * the boundaries, such as the 300 ms delay and BlockingShowBytes, so moving a threshold changes a
 * result here.
 */
using System;
using RalriTor.Data;
using Xunit;

namespace RalriTor.Tests;

public class SongLoadTests
{
    [Fact]
    public void OverlayShowsAfterTheDelay_BeforeLargeOrBrowserLoads_AndOnBlockingStages()
    {
        // 299 ms stays hidden and 300 ms shows, so the delay counts as reached at exactly 300 ms.
        Assert.False(SongLoadPolicy.ShowWhileWaiting(TimeSpan.FromMilliseconds(299)));
        Assert.True(SongLoadPolicy.ShowWhileWaiting(TimeSpan.FromMilliseconds(300)));

        Assert.False(SongLoadPolicy.ShowBeforeBlocking(SongLoadPolicy.BlockingShowBytes - 1, browser: false));
        Assert.True(SongLoadPolicy.ShowBeforeBlocking(SongLoadPolicy.BlockingShowBytes, browser: false));
        // A browser load shows before blocking even at zero bytes, while any other load needs at
        // least BlockingShowBytes.
        Assert.True(SongLoadPolicy.ShowBeforeBlocking(0, browser: true));

        Assert.True(SongLoadPolicy.IsBlocking(SongLoadStage.Importing, browser: false));
        Assert.True(SongLoadPolicy.IsBlocking(SongLoadStage.Building, browser: false));
        // Reading and PreparingAudio block only browser loads, while Importing and Building block
        // a non-browser load too. Downloading does not block even a browser load.
        Assert.False(SongLoadPolicy.IsBlocking(SongLoadStage.Reading, browser: false));
        Assert.True(SongLoadPolicy.IsBlocking(SongLoadStage.Reading, browser: true));
        Assert.False(SongLoadPolicy.IsBlocking(SongLoadStage.PreparingAudio, browser: false));
        Assert.True(SongLoadPolicy.IsBlocking(SongLoadStage.PreparingAudio, browser: true));
        Assert.False(SongLoadPolicy.IsBlocking(SongLoadStage.Downloading, browser: true));
    }

    [Fact]
    public void ALoadCanBeCancelledOnlyOnceItHasAStageAndUntilItBuilds()
    {
        // default is SongLoadStage.None, the stage before a load starts, so nothing can be
        // cancelled yet.
        Assert.False(SongLoadPolicy.CanCancel(default));
        Assert.True(SongLoadPolicy.CanCancel(SongLoadStage.Downloading));
        Assert.False(SongLoadPolicy.CanCancel(SongLoadStage.Building));
    }

    [Fact]
    public void SnapshotAgreesWithTheReport_AndCountsOnlyClimbWithinAStageAndTotal()
    {
        var progress = new SongLoadProgress();
        progress.Report(SongLoadStage.GettingPacks, 2, 5, 40);
        var packs = progress.Snapshot();
        Assert.Equal((SongLoadStage.GettingPacks, 2L, 5L, 40), (packs.Stage, packs.Done, packs.Total, packs.Percent));
        Assert.Equal(0.4f, packs.Fraction);
        Assert.Equal("Getting packs — 2 of 5", packs.Text);

        progress.Advance(SongLoadStage.Downloading, 5, 10);
        // Advance reports counts with no percent, so Percent reads -1, the same value FractionFor
        // is given when no percent is known.
        Assert.Equal(-1, progress.Snapshot().Percent);
        progress.Advance(SongLoadStage.Downloading, 3, 10);
        // Within the same stage and total, 3 after 5 is ignored and Done stays at 5.
        Assert.Equal(5, progress.Snapshot().Done);
        progress.Advance(SongLoadStage.Downloading, 3, 20);
        // A new total of 20 starts the counts afresh, so Done may fall back to 3.
        Assert.Equal((3L, 20L), (progress.Snapshot().Done, progress.Snapshot().Total));
    }

    [Fact]
    public void FractionsAreClampedAndOnlyDrawnWithinAKnownTotal()
    {
        // A percent of 150 clamps to a fraction of 1, even with no counts.
        Assert.Equal(1f, SongLoadProgress.FractionFor(SongLoadStage.GettingPacks, 0, 0, 150));
        Assert.Null(SongLoadProgress.FractionFor(SongLoadStage.GettingPacks, 0, 0, -1));
        // Downloading with no percent falls back to the counts: 50 of 200 gives 0.25.
        Assert.Equal(0.25f, SongLoadProgress.FractionFor(SongLoadStage.Downloading, 50, 200, -1));
        // A total of 0 gives no fraction, and so does Done past Total, as 201 of 200 shows next.
        Assert.Null(SongLoadProgress.FractionFor(SongLoadStage.GettingModules, 5, 0, -1));
        Assert.Null(SongLoadProgress.FractionFor(SongLoadStage.PreparingAudio, 201, 200, -1));
        // Reading gives no fraction, even with a percent of 50 and counts of 1 of 2.
        Assert.Null(SongLoadProgress.FractionFor(SongLoadStage.Reading, 1, 2, 50));
    }

    [Fact]
    public void EachStageHasItsSentence()
    {
        // Zero bytes gives the plain sentence even with a total of 100.
        Assert.Equal("Downloading…", SongLoadProgress.Describe(SongLoadStage.Downloading, 0, 100));
        // With no total, the bytes so far show in MB with one decimal, 3,500,000 as 3.5. With a
        // total, 1,240,000 of 10,000,000 shows as 1.2 of 10.0, so an MB here is a million bytes.
        Assert.Equal("Downloading — 3.5 MB", SongLoadProgress.Describe(SongLoadStage.Downloading, 3_500_000, 0));
        Assert.Equal("Downloading — 1.2 of 10.0 MB", SongLoadProgress.Describe(SongLoadStage.Downloading, 1_240_000, 10_000_000));
        Assert.Equal("Checking your pack licences…", SongLoadProgress.Describe(SongLoadStage.CheckingLicences, 0, 0));
        Assert.Equal("Checking its modules…", SongLoadProgress.Describe(SongLoadStage.CheckingModules, 0, 0));
        // A total of 1 gives the singular sentence with no counts, whatever Done is, while
        // GettingModules with 1 of 3 shows the counts.
        Assert.Equal("Getting its pack…", SongLoadProgress.Describe(SongLoadStage.GettingPacks, 1, 1));
        Assert.Equal("Getting its module…", SongLoadProgress.Describe(SongLoadStage.GettingModules, 0, 1));
        Assert.Equal("Getting modules — 1 of 3", SongLoadProgress.Describe(SongLoadStage.GettingModules, 1, 3));
        Assert.Equal("Reading the song…", SongLoadProgress.Describe(SongLoadStage.Reading, 0, 0));
        Assert.Equal("Converting the legacy song…", SongLoadProgress.Describe(SongLoadStage.Importing, 0, 0));
        // PreparingAudio with no total drops the count of 7 and shows the plain sentence.
        Assert.Equal("Preparing audio…", SongLoadProgress.Describe(SongLoadStage.PreparingAudio, 7, 0));
        Assert.Equal("Preparing audio — 7 of 9 samples", SongLoadProgress.Describe(SongLoadStage.PreparingAudio, 7, 9));
        Assert.Equal("Building the timeline…", SongLoadProgress.Describe(SongLoadStage.Building, 0, 0));
        Assert.Equal("", SongLoadProgress.Describe(SongLoadStage.None, 0, 0));
    }

    [Fact]
    public void ANewerLoadMakesOlderTicketsStale_AndOnlyTheCurrentOneCanBeAbandoned()
    {
        var tickets = new SongLoadTickets();
        // Each Begin makes the ticket before it stale, so abandoning the first returns false and
        // leaves the second current until it is abandoned.
        int first = tickets.Begin();
        int second = tickets.Begin();
        Assert.False(tickets.IsCurrent(first));
        Assert.False(tickets.Abandon(first));
        Assert.True(tickets.IsCurrent(second));
        Assert.True(tickets.Abandon(second));
        Assert.False(tickets.IsCurrent(second));
    }
}
