using System;
using System.Globalization;

namespace RalriTor.Data;

/// <summary>
/// A song load read across the two threads a load runs on: the worker
/// reports, the frame takes the picture. A stage, its numerator, and its
/// denominator change TOGETHER under one lock, so nothing shown is older
/// than the report that produced it.
/// </summary>
public readonly struct SongLoadSnapshot
{
    public SongLoadSnapshot(SongLoadStage stage, long done, long total, int percent)
    {
        Stage = stage;
        Done = done;
        Total = total;
        Percent = percent;
    }

    /// <summary>The stage the load is in.</summary>
    public SongLoadStage Stage { get; }

    /// <summary>How many of <see cref="Total"/> — the one measure this stage has.</summary>
    public long Done { get; }

    /// <summary>
    /// What <see cref="Done"/> is counted against. Zero means "working, but
    /// how far along is not known".
    /// </summary>
    public long Total { get; }

    /// <summary>
    /// A 0–100 figure for a stage that counts in packs rather than bytes;
    /// negative when there is none.
    /// </summary>
    public int Percent { get; }

    /// <summary>
    /// The fraction a progress display draws, or <see langword="null"/> for
    /// any picture without one — <see cref="SongLoadProgress.FractionFor"/>
    /// carries the rule.
    /// </summary>
    public float? Fraction => SongLoadProgress.FractionFor(Stage, Done, Total, Percent);

    /// <summary>The sentence, in its stage's own verb.</summary>
    public string Text => SongLoadProgress.Describe(Stage, Done, Total);
}

/// <summary>
/// See <see cref="SongLoadSnapshot"/> — the coherence rule is the type's.
/// </summary>
public sealed class SongLoadProgress
{
    private readonly object gate = new object();

    /// <summary>Where the load is.</summary>
    private SongLoadStage stage;

    private long done;
    private long total;
    /// <summary>
    /// Starts at -1, meaning no percent figure, the same rule the Report default uses.
    /// </summary>
    private int percent = -1;

    /// <summary>What to show now, one coherent picture.</summary>
    public SongLoadSnapshot Snapshot()
    {
        lock (gate)
        {
            return new SongLoadSnapshot(stage, done, total, percent);
        }
    }

    /// <summary>
    /// A stage with no measure: what to show, and no fraction.
    /// </summary>
    public void Report(SongLoadStage newStage)
        => Report(newStage, 0L, 0L);

    public void Report(SongLoadStage newStage, long newDone, long newTotal, int newPercent = -1)
    {
        lock (gate)
        {
            stage = newStage;
            done = newDone;
            total = newTotal;
            percent = newPercent;
        }
    }

    /// <summary>
    /// Moves a counted stage forward. A count that goes backwards within the
    /// same stage and the same total is ignored.
    /// </summary>
    public void Advance(SongLoadStage inStage, long newDone, long newTotal)
    {
        lock (gate)
        {
            // A drop within the same stage and total is ignored; moving from 5 of 10 back to 3 of
            // 10 keeps 5.
            if (stage == inStage && newTotal == total && newDone < done)
            {
                // Counts climb: a new stage or a new total starts a new
                // count, which may begin anywhere.
                return;
            }

            stage = inStage;
            done = newDone;
            total = newTotal;
            // A counted stage never carries a percent, so a leftover one is cleared.
            percent = -1;
        }
    }

    /// <summary>
    /// The fraction a picture's numerator and denominator mean — one rule
    /// for every surface that draws the load.
    /// </summary>
    internal static float? FractionFor(SongLoadStage stage, long done, long total, int percent)
    {
        switch (stage)
        {
            case SongLoadStage.GettingPacks:
                // The percent is clamped, so 150 draws as a full bar instead of overflowing it.
                return percent < 0 ? null : Math.Clamp(percent / 100f, 0f, 1f);

            case SongLoadStage.Downloading:
            case SongLoadStage.GettingModules:
            case SongLoadStage.PreparingAudio:
                // No total, or a count past it, gives no bar rather than a fraction above 1; 50 of
                // 200 draws 0.25.
                return total <= 0 || done > total ? null : done / (float)total;

            default:
                return null;
        }
    }

    /// <summary>The sentence a stage and its measure admit.</summary>
    public static string Describe(SongLoadStage stage, long done, long total)
    {
        switch (stage)
        {
            // Cases are tried in order: no bytes yet gives the bare verb before any total is
            // checked.
            case SongLoadStage.Downloading when done <= 0:
                return "Downloading…";
            // With no usable total only the bytes so far are shown, for example "Downloading — 3.5
            // MB".
            case SongLoadStage.Downloading when total <= 0 || done > total:
                return $"Downloading — {Megabytes(done)} MB";
            case SongLoadStage.Downloading:
                return $"Downloading — {Megabytes(done)} of {Megabytes(total)} MB";

            case SongLoadStage.CheckingLicences:
                return "Checking your pack licences…";

            case SongLoadStage.CheckingModules:
                return "Checking its modules…";

            // A total of 0 or 1 reads as a single pack, so "1 of 1" is never printed.
            case SongLoadStage.GettingPacks when total <= 1:
                return "Getting its pack…";
            case SongLoadStage.GettingPacks:
                return $"Getting packs — {done} of {total}";

            case SongLoadStage.GettingModules when total <= 1:
                return "Getting its module…";
            case SongLoadStage.GettingModules:
                return $"Getting modules — {done} of {total}";

            case SongLoadStage.Reading:
                return "Reading the song…";

            case SongLoadStage.Importing:
                return "Converting the legacy song…";

            case SongLoadStage.PreparingAudio when total <= 0:
                return "Preparing audio…";
            case SongLoadStage.PreparingAudio:
                // Samples of the song's audio, not a file's bytes.
                return $"Preparing audio — {done} of {total} samples";

            case SongLoadStage.Building:
                return "Building the timeline…";

            // An unlisted stage has no sentence, so callers get an empty string.
            default:
                return "";
        }
    }

    /// <summary>The decimal-megabyte figure those sentences print.</summary>
    internal static string Megabytes(long bytes)
        => (bytes / 1e6).ToString("0.0", CultureInfo.InvariantCulture);
}
