using System;
using System.IO;
using Microsoft.Xna.Framework;
using RalriTor.Data;
using Xunit;

namespace RalriTor.Tests;

public class ExternalDragTests
{
    /// <summary>
    /// The drop target is installed once per process, so this one test owns the order:
    /// before the game's window installs it, then through it.
    /// </summary>
    [Fact]
    public void DroppedFilesReachTheGameFrameAtTheirPoints()
    {
        Assert.Throws<InvalidOperationException>(() => ExternalFileDrag.Simulate("early.wav", 0, 0));

        TextWriter console = Console.Out;
        var log = new ControlLogSink(console);
        Console.SetOut(log);
        try
        {
            using var game = new RalriTorGame(Path.GetTempPath());
            game.RunOneFrame();
            Assert.Contains("[drag] external drag tracking installed", log.Snapshot());

            (string Path, Point Point)? seen = null;
            var moved = ExternalFileDrag.DragMoved;
            ExternalFileDrag.DragMoved = (path, x, y) =>
            {
                moved(path, x, y);
                seen = game.LiveDrag;
            };
            Assert.Equal((true, true), ExternalFileDrag.Simulate("/samples/kick.wav", 40, 60));
            Assert.Equal(("/samples/kick.wav", new Point(40, 60)), seen);
            Assert.Null(game.LiveDrag);

            // Not audio: taken as an import, with no live tracking.
            seen = null;
            Assert.Equal((true, true), ExternalFileDrag.Simulate("/songs/tune.mid", 10, 20));
            Assert.Null(seen);

            game.RunOneFrame();
            Assert.Contains("[drop] kick.wav at 40,60", log.Snapshot());
            Assert.Contains("[drop] tune.mid at 10,20", log.Snapshot());
        }
        finally
        {
            Console.SetOut(console);
        }
    }
}
