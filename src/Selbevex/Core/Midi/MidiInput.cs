using System;
using System.Collections.Generic;

namespace Selbevex.Core.Midi;

/// <summary>
/// The program's MIDI inputs. A backend plugs in through the Desktop seams; the open inputs
/// follow the list the backend last offered, and what they send arrives through <see cref="Received"/>.
/// </summary>
public static class MidiInput
{
    private static readonly object gate = new object();
    private static readonly Dictionary<string, MidiDeviceInfo> open = new Dictionary<string, MidiDeviceInfo>(StringComparer.Ordinal);

    /// <summary>The installed backend's name; null when this system has none.</summary>
    public static string BackendName;

    public static Func<IReadOnlyList<MidiDeviceInfo>> DesktopEnumerate;

    /// <summary>Opens an input: null on success, otherwise the reason for the user.</summary>
    public static Func<MidiDeviceInfo, string> DesktopOpen;

    public static Action<MidiDeviceInfo> DesktopClose;

    /// <summary>A message from an input, with that input's id.</summary>
    public static event Action<string, MidiMessage> Received;

    /// <summary>
    /// Makes the open inputs follow the offered list: closes each input that is no longer
    /// offered and opens each new one.
    /// </summary>
    public static void Refresh(IReadOnlyList<MidiDeviceInfo> offered)
    {
        lock (gate)
        {
            var ids = new HashSet<string>(StringComparer.Ordinal);
            foreach (MidiDeviceInfo device in offered)
            {
                ids.Add(device.Id);
            }

            foreach (MidiDeviceInfo device in new List<MidiDeviceInfo>(open.Values))
            {
                if (!ids.Contains(device.Id))
                {
                    open.Remove(device.Id);
                    DesktopClose?.Invoke(device);
                }
            }

            foreach (MidiDeviceInfo device in offered)
            {
                if (open.ContainsKey(device.Id))
                {
                    continue;
                }

                string refusal = DesktopOpen?.Invoke(device);
                if (refusal != null)
                {
                    Console.WriteLine($"[midi] could not open {device.Name}: {refusal}");
                    continue;
                }

                open[device.Id] = device;
                Console.WriteLine($"[midi] opened {device.Name}");
            }
        }
    }

    /// <summary>Hands a message from the input with this id to the program.</summary>
    public static void Receive(string id, MidiMessage message) => Received?.Invoke(id, message);
}
