using System.Collections.Generic;

namespace RalriTor.Data;

/// <summary>What is known of a claimed asset, keyed by the "splice-asset:" path it is dropped as.</summary>
internal static class DroppedFileWaveSource
{
    public static readonly Dictionary<string, string> AssetNames = new();

    public static readonly Dictionary<string, float> AssetBpm = new();
}
