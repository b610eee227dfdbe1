namespace Selbevex.Core.Midi;

/// <summary>A short MIDI message: its status byte and up to two data bytes (0 where the status carries fewer).</summary>
public record struct MidiMessage(byte Status, byte Data1, byte Data2);
