using System;

namespace RalriTor.Data;

internal enum ToastKind
{
    Problem,
}

/// <summary>Notices kept for the user; each is written to the console log.</summary>
internal static class Toasts
{
    public static void Keep(string text, ToastKind kind) => Console.WriteLine($"[toast] {kind}: {text}");
}

/// <summary>The status line; a transient message is written to the console log.</summary>
internal static class StatusBar
{
    public static void ShowTransient(string text) => Console.WriteLine("[status] " + text);
}
