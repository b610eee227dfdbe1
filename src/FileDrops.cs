using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace RalriTor.Data;

/// <summary>What the import code shares about dropped files.</summary>
internal static class FileDrops
{
    /// <summary>The audio file types, with their dots, as Windows Search is asked for them.</summary>
    public static readonly string[] AudioExtensions = { ".wav", ".mp3", ".ogg", ".oga", ".flac", ".aiff", ".aif", ".wv" };

    /// <summary>The pointer's position in the game window.</summary>
    public static Point MousePoint() => Mouse.GetState().Position;
}
