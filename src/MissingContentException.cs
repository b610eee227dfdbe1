using System.IO;

namespace RalriTor.Data;

/// <summary>
/// Thrown when the content directory is missing. It carries the place the
/// search started from, so the report says where ralritor looked.
/// </summary>
public sealed class MissingContentException : DirectoryNotFoundException
{
    /// <summary>
    /// The message builds the expected path from the base directory, so the report names the exact
    /// folder that was missing.
    /// </summary>
    public MissingContentException(string baseDirectory)
        : base($"ralritor can't start: its data folder is missing. Looked for {Path.Combine(baseDirectory, "data")} (and ../Resources/data for a .app bundle), and for ralritor.sln in the folders above it.")
    {
        // Kept separately so a handler can read the start point without parsing the message.
        BaseDirectory = baseDirectory;
    }

    /// <summary>The directory the search started in.</summary>
    public string BaseDirectory { get; }
}
