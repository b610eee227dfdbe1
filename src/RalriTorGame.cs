using System;
using System.IO;
using Microsoft.Xna.Framework;
using RalriTor.Data;
using Selbevex.Core.Midi;

namespace RalriTor;

/// <summary>The studio's game: its window takes external drags and its frames hand them on.</summary>
internal sealed class RalriTorGame : Game
{
    public RalriTorGame(string contentRoot)
    {
        Content.RootDirectory = contentRoot;
        Current = this;
    }

    /// <summary>The running game.</summary>
    public static RalriTorGame Current { get; private set; }

    /// <summary>The audio drag over the window now, or null when there is none.</summary>
    public (string Path, Point Point)? LiveDrag { get; private set; }

    protected override void Initialize()
    {
        ExternalFileDrag.DragMoved = (path, x, y) => LiveDrag = (path, new Point(x, y));
        ExternalFileDrag.DragCancelled = () => LiveDrag = null;
        ExternalFileDrag.Dropped = (paths, x, y) => DropImport.EnqueuePaths(paths, new Point(x, y));
        ExternalFileDrag.Install(Window.Handle);

        Console.WriteLine(MidiInput.BackendName == null ? "[midi] no MIDI input backend on this system" : "[midi] backend: " + MidiInput.BackendName);
        MidiInput.Received += (id, message) => Console.WriteLine($"[midi] {id}: {message}");
        MidiInput.Refresh(MidiInput.DesktopEnumerate?.Invoke() ?? Array.Empty<MidiDeviceInfo>());
    }

    protected override void Update(GameTime gameTime)
    {
        while (DropImport.TryTake(out var drop))
        {
            string name = DroppedFileWaveSource.AssetNames.TryGetValue(drop.Path, out string asset) ? asset : Path.GetFileName(drop.Path);
            Console.WriteLine($"[drop] {name} at {drop.Point.X},{drop.Point.Y}");
        }
    }

    /// <summary>Counts each presented frame for the frame gate.</summary>
    protected override void Draw(GameTime gameTime) => FrameGate.Game.Tick();

    /// <summary>Runs one frame while an external drag holds the message loop.</summary>
    public void PumpExternalDragFrame() => Tick();
}
