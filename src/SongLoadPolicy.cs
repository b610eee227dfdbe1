using System;

namespace RalriTor.Data;

/// <summary>
/// One home for the song-load UI rules: when a wait or a blocking step is
/// long enough to show the progress overlay, and when a load can still be
/// cancelled.
/// </summary>
public static class SongLoadPolicy
{
    /// <summary>How long an asynchronous wait runs before the overlay shows.</summary>
    public static readonly TimeSpan AsyncShowDelay = TimeSpan.FromMilliseconds(300);

    /// <summary>
    /// Size floor below which a local blocking load does not show the
    /// overlay before it starts (see <see cref="ShowBeforeBlocking"/>).
    /// </summary>
    public const long BlockingShowBytes = 2 * 1024 * 1024;

    /// <summary>True once an async wait has earned the overlay.</summary>
    public static bool ShowWhileWaiting(TimeSpan waited) => waited >= AsyncShowDelay;

    /// <summary>
    /// Whether a BLOCKING load should show before it starts: always when it
    /// is browser-backed, otherwise only from <see cref="BlockingShowBytes"/> up.
    /// </summary>
    public static bool ShowBeforeBlocking(long songBytes, bool browser)
        => browser || songBytes >= BlockingShowBytes;

    /// <summary>
    /// True for a stage whose main-thread work blocks the frame, so the
    /// overlay is announced as soon as the load reaches it. Reading and
    /// preparing audio block only for a browser-backed load.
    /// </summary>
    public static bool IsBlocking(SongLoadStage stage, bool browser) => stage switch
    {
        SongLoadStage.Importing => true,
        SongLoadStage.Reading => browser,
        SongLoadStage.PreparingAudio => browser,
        SongLoadStage.Building => true,
        _ => false,
    };

    /// <summary>
    /// Whether a cancel can still take effect: not while the timeline is
    /// being built, and not before the load has a stage.
    /// </summary>
    public static bool CanCancel(SongLoadStage stage)
        => stage != SongLoadStage.Building && stage != SongLoadStage.None;
}
