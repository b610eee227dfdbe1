namespace Selbevex.Core.Midi;

/// <summary>A MIDI input as a backend offers it: its backend's id and a name for the user.</summary>
public sealed class MidiDeviceInfo
{
    public MidiDeviceInfo(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }

    public string Name { get; }
}
