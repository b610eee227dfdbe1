using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Selbevex.Core.Midi;

namespace RalriTor.Audio;

/// <summary>
/// MIDI input on Windows through MME (winmm). A USB-MIDI input arrives as packed short messages.
///
/// Delivery is callback-based, so a dispatcher thread drains a queue into <see cref="MidiInput"/>.
/// The callback runs on a driver thread and only enqueues and signals.
/// </summary>
internal static class MidiInputWindows
{
    const uint CallbackFunction = 0x0003_0000;        // CALLBACK_FUNCTION
    const uint MimData = 0x3C3;                        // short MIDI message

    /// <summary>How often attached and removed inputs are looked for. Each one is a short API call.</summary>
    const int PollMs = 2000;

    /// <summary>
    /// Runs at module load. Only Windows installs this backend.
    /// </summary>
    [ModuleInitializer]
    internal static void Install()
    {
        // On other systems the seams are left unset for another backend.
        if (!OperatingSystem.IsWindows()) return;
        MidiInput.BackendName = "Windows MIDI (winmm)";
        MidiInput.DesktopEnumerate = Enumerate;
        MidiInput.DesktopOpen = Open;
        MidiInput.DesktopClose = Close;
    }

    static void EnsureDispatcher()
    {
        // Only called from Enumerate; the dispatcher is started at most once and then runs for the
        // life of the process.
        if (dispatcher is not null) return;
        dispatcher = new Thread(DispatchLoop)
        {
            IsBackground = true,
            Name = "selbevex MIDI input",
            Priority = ThreadPriority.AboveNormal
        };
        dispatcher.Start();
    }

    // Callback instances must be kept reachable: a delegate collected while the driver still holds
    // the function pointer crashes the process in a place that takes a while to notice.
    static readonly MidiInProc Callback = OnMidiIn;
    static readonly object sync = new();
    static readonly Dictionary<string, nint> handles = new(StringComparer.Ordinal);
    static readonly Dictionary<nint, string> idsByHandle = new();
    static readonly ConcurrentQueue<(nint Handle, int Packed)> queue = new();
    static readonly AutoResetEvent signal = new(false);
    static Thread dispatcher;
    static List<MidiDeviceInfo> lastSeen = new();

    #region winmm

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct MidiInCapsW
    {
        public ushort Mid;
        public ushort Pid;
        public uint DriverVersion;
        // MAXPNAMELEN: 32. Truncation is the API's choice; a name cut at 31 is not an error.
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Name;
        public uint Support;
    }

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    delegate void MidiInProc(nint handle, uint message, nint instance, nint param1, nint param2);

    [DllImport("winmm.dll")] static extern uint midiInGetNumDevs();
    [DllImport("winmm.dll", EntryPoint = "midiInGetDevCapsW", CharSet = CharSet.Unicode)]
    static extern uint midiInGetDevCaps(nuint deviceId, ref MidiInCapsW caps, uint size);
    [DllImport("winmm.dll")]
    static extern uint midiInOpen(out nint handle, uint deviceId, MidiInProc callback, nint instance, uint flags);
    [DllImport("winmm.dll")] static extern uint midiInStart(nint handle);
    [DllImport("winmm.dll")] static extern uint midiInStop(nint handle);
    [DllImport("winmm.dll")] static extern uint midiInReset(nint handle);
    [DllImport("winmm.dll")] static extern uint midiInClose(nint handle);

    #endregion

    #region seams

    static IReadOnlyList<MidiDeviceInfo> Enumerate()
    {
        EnsureDispatcher();
        var list = new List<MidiDeviceInfo>();
        // Two devices can share a name and must stay separable, so a repeated name takes a '#n'
        // suffix.
        var names = new Dictionary<string, int>(StringComparer.Ordinal);
        uint count = midiInGetNumDevs();
        for (uint i = 0; i < count; i++)
        {
            var caps = new MidiInCapsW();
            // A device whose capabilities cannot be read is skipped, so list positions and device
            // indices may differ.
            if (midiInGetDevCaps(i, ref caps, (uint)Marshal.SizeOf<MidiInCapsW>()) != 0) continue;
            // A blank driver name falls back to a one-based label, as in "MIDI input 1" for index
            // 0.
            string name = string.IsNullOrWhiteSpace(caps.Name) ? $"MIDI input {i + 1}" : caps.Name.Trim();
            // The first "Keys" stays "Keys", the second becomes "Keys #2", the third "Keys #3".
            int seen = names.TryGetValue(name, out var prior) ? prior + 1 : 1;
            names[name] = seen;
            if (seen > 1) name = $"{name} #{seen}";
            // The id is "index:name", for example "0:Keys" and "1:Keys #2"; Open parses the index
            // back from before the colon.
            list.Add(new MidiDeviceInfo($"{i}:{name}", name));
        }
        // PollForChanges compares against this, so any Enumerate call, including one from the app,
        // resets the baseline.
        lastSeen = list;
        return list;
    }

    /// <summary>
    /// Opens the device with CALLBACK_FUNCTION and starts it. Returns null on success, otherwise
    /// a reason for the user.
    /// </summary>
    static string Open(MidiDeviceInfo device)
    {
        int separator = device.Id.IndexOf(':');
        // The index must have at least one digit before the colon; anything else came from another
        // backend.
        if (separator < 1 || !uint.TryParse(device.Id.AsSpan(0, separator), out uint index)) return "not a winmm device";
        uint rc = midiInOpen(out nint handle, index, Callback, nint.Zero, CallbackFunction);
        // Another program holding the device is the common failure, so it gets a readable reason.
        if (rc == 4 /* MMSYSERR_ALLOCATED */) return "in use by another program";
        if (rc != 0) return $"winmm error {rc}";
        // The maps are filled before midiInStart, so messages only begin arriving once the handle
        // can be resolved to an id.
        lock (sync)
        {
            handles[device.Id] = handle;
            idsByHandle[handle] = device.Id;
        }
        midiInStart(handle);
        return null;
    }

    static void Close(MidiDeviceInfo device)
    {
        nint handle;
        lock (sync)
        {
            // Removing the handle from both maps under the lock before stopping means the
            // dispatcher drops any message still queued for it.
            if (!handles.Remove(device.Id, out handle)) return;
            idsByHandle.Remove(handle);
        }
        midiInStop(handle);
        midiInReset(handle);
        midiInClose(handle);
    }

    static void OnMidiIn(nint handle, uint message, nint instance, nint param1, nint param2)
    {
        // Only short messages are forwarded; open, close and other notifications are ignored here.
        if (message != MimData) return;
        // For a short message param1 carries the packed status and data bytes; the cast keeps only
        // the low 32 bits.
        queue.Enqueue((handle, (int)param1));
        signal.Set();
    }

    static void DispatchLoop()
    {
        var nextPoll = Environment.TickCount64 + PollMs;
        while (true)
        {
            // The 250 ms timeout lets the loop reach the device poll even when no MIDI arrives.
            signal.WaitOne(250);
            while (queue.TryDequeue(out var item))
            {
                string id;
                lock (sync)
                {
                    // A handle closed after its message was queued is no longer in the map, so
                    // that message is dropped rather than delivered under a stale id.
                    if (!idsByHandle.TryGetValue(item.Handle, out id)) continue;
                }
                if (!MidiParser.TryDecodePacked(item.Packed, out var message)) continue;
                try { MidiInput.Receive(id, message); }
                catch (Exception e) { Console.WriteLine($"[midi] {e.GetType().Name}: {e.Message}"); }
            }
            if (Environment.TickCount64 >= nextPoll)
            {
                nextPoll = Environment.TickCount64 + PollMs;
                PollForChanges();
            }
        }
    }

    /// <summary>
    /// Looks for attached and removed inputs; on a change, clears the list and offers the new one.
    /// </summary>
    static void PollForChanges()
    {
        var previous = lastSeen;
        IReadOnlyList<MidiDeviceInfo> now;
        try { now = Enumerate(); } catch (Exception) { return; }
        if (Same(previous, now)) return;
        Console.WriteLine($"[midi] device list changed: {now.Count} input(s)");
        // Offering an empty list first clears every entry, so the new list is taken as a fresh set
        // rather than merged.
        MidiInput.Refresh(Array.Empty<MidiDeviceInfo>());
        MidiInput.Refresh(now);
    }

    static bool Same(List<MidiDeviceInfo> a, IReadOnlyList<MidiDeviceInfo> b)
    {
        if (a.Count != b.Count) return false;
        // Ids embed the device index and the suffixed name, so a reorder or rename counts as a
        // change.
        for (int i = 0; i < a.Count; i++) if (a[i].Id != b[i].Id) return false;
        return true;
    }

    #endregion
}
