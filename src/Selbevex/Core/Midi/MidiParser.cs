namespace Selbevex.Core.Midi;

public static class MidiParser
{
    /// <summary>
    /// Decodes a packed short message: the status in the low byte, then the data bytes that
    /// status carries. False when the status byte is below 0x80 or a data byte is 0x80 or more.
    /// </summary>
    public static bool TryDecodePacked(int packed, out MidiMessage message)
    {
        message = default;
        byte status = (byte)packed;
        if (status < 0x80)
        {
            return false;
        }

        int length = DataLength(status);
        byte data1 = length > 0 ? (byte)(packed >> 8) : (byte)0;
        byte data2 = length > 1 ? (byte)(packed >> 16) : (byte)0;
        if (data1 >= 0x80 || data2 >= 0x80)
        {
            return false;
        }

        message = new MidiMessage(status, data1, data2);
        return true;
    }

    /// <summary>How many data bytes follow a status byte in a short message.</summary>
    private static int DataLength(byte status) => status switch
    {
        < 0xC0 => 2,    // note off, note on, key pressure, control change
        < 0xE0 => 1,    // program change, channel pressure
        < 0xF0 => 2,    // pitch bend
        0xF2 => 2,      // song position
        0xF1 or 0xF3 => 1, // time code quarter frame, song select
        _ => 0,         // tune request, real-time and the rest
    };
}
