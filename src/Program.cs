/*
 * Starts the studio by wrapping the console writer in a ControlLogSink, finding the content folder
 * and installing a fresh ServiceRegistry, then building and running the game. The `using` disposes
 * the game once Run returns. The content search tries two folders relative to the program, then
 * walks up to a folder holding ralritor.sln. It throws MissingContentException when none of these
 * has a data folder.
 */
using System;
using System.IO;
using RalriTor.Data;
using Selbevex.Services;

namespace RalriTor;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        Console.SetOut(new ControlLogSink(Console.Out));
        string content = FindContent(AppDomain.CurrentDomain.BaseDirectory);
        ServiceHost.Registry = new ServiceRegistry();
        using var game = new RalriTorGame(content);
        QuitGuard.Install(game);
        game.Run();
    }

    /// <summary>
    /// The content folder: data beside the program, then ../Resources/data for a .app bundle,
    /// then data beside the first ralritor.sln in the folders above the program.
    /// </summary>
    internal static string FindContent(string baseDirectory)
    {
        foreach (string candidate in new[] { Path.Combine(baseDirectory, "data"), Path.Combine(baseDirectory, "..", "Resources", "data") })
        {
            if (Directory.Exists(candidate))
            {
                return Path.GetFullPath(candidate);
            }
        }

        for (var folder = new DirectoryInfo(baseDirectory).Parent; folder != null; folder = folder.Parent)
        {
            if (File.Exists(Path.Combine(folder.FullName, "ralritor.sln")))
            {
                string data = Path.Combine(folder.FullName, "data");
                if (Directory.Exists(data))
                {
                    return data;
                }

                // Only the nearest folder that holds ralritor.sln is checked. If it has no data
                // folder, the search stops there instead of climbing further.
                break;
            }
        }

        throw new MissingContentException(baseDirectory);
    }
}
