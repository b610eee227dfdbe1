namespace RalriTor.Data;

/// <summary>Where a song load is, in the order a load passes through.</summary>
public enum SongLoadStage
{
    /// <summary>No stage yet: the load has not started.</summary>
    None,
    Downloading,
    CheckingLicences,
    GettingPacks,
    CheckingModules,
    GettingModules,
    Reading,
    Importing,
    PreparingAudio,
    Building,
}
