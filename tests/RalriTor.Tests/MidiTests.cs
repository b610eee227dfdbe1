/*
 * Checks MIDI decoding and input tracking. One test decodes packed short messages. The other
 * drives MidiInput.Refresh through delegates that record each open and close call, then sends a
 * message through Receive to a temporary listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selbevex.Core.Midi;
using Xunit;

namespace RalriTor.Tests;

public class MidiTests
{
    [Fact]
    public void PackedShortMessagesDecode_OnlyTheDataBytesTheirStatusCarries()
    {
        // Note on, channel index 3, note 60, velocity 100.
        Assert.True(MidiParser.TryDecodePacked(0x00_64_3C_93, out var noteOn));
        Assert.Equal(new MidiMessage(0x93, 60, 100), noteOn);

        // A program change carries one data byte; the byte above it is not read.
        Assert.True(MidiParser.TryDecodePacked(0xFF_05_C2, out var program));
        Assert.Equal(new MidiMessage(0xC2, 5, 0), program);

        // Status 0x10 is below 0x80, so decoding fails before any data byte is read.
        Assert.False(MidiParser.TryDecodePacked(0x64_3C_10, out _));
        // Status 0x90 is valid, but its first data byte, 0xBC, is 0x80 or more, so decoding fails.
        Assert.False(MidiParser.TryDecodePacked(0x64_BC_90, out _));
    }

    [Fact]
    public void InputsFollowTheOfferedList_AndTheirMessagesReachTheProgram()
    {
        var opened = new List<string>();
        var closed = new List<string>();
        MidiInput.DesktopOpen = device =>
        {
            opened.Add(device.Id);
            // Refusing 2:Busy keeps it out of the open set, so every later Refresh that still
            // offers it tries to open it again.
            return device.Id == "2:Busy" ? "in use by another program" : null;
        };
        MidiInput.DesktopClose = device => closed.Add(device.Id);
        var keys = new MidiDeviceInfo("0:Keys", "Keys");
        var pads = new MidiDeviceInfo("1:Pads", "Pads");
        var busy = new MidiDeviceInfo("2:Busy", "Busy");

        MidiInput.Refresh(new[] { keys, pads, busy });
        Assert.Equal(new[] { "0:Keys", "1:Pads", "2:Busy" }, opened);

        // Keys stays open, Pads is gone, the refused input is asked again.
        MidiInput.Refresh(new[] { keys, busy });
        Assert.Equal(new[] { "0:Keys", "1:Pads", "2:Busy", "2:Busy" }, opened);
        Assert.Equal(new[] { "1:Pads" }, closed);

        // An empty list closes each input still open. Only Keys is left, since Pads was already
        // closed and Busy never opened.
        MidiInput.Refresh(Array.Empty<MidiDeviceInfo>());
        Assert.Equal(new[] { "1:Pads", "0:Keys" }, closed);

        var received = new List<(string, MidiMessage)>();
        Action<string, MidiMessage> listener = (id, message) => received.Add((id, message));
        MidiInput.Received += listener;
        try
        {
            Assert.True(MidiParser.TryDecodePacked(0x64_3C_90, out var noteOn));
            MidiInput.Receive("0:Keys", noteOn);
        }
        finally
        {
            // Received is a static event, so the listener is removed in finally; otherwise it
            // would keep collecting messages in later tests.
            MidiInput.Received -= listener;
        }

        Assert.Equal(("0:Keys", new MidiMessage(0x90, 60, 100)), received.Single());
    }
}
