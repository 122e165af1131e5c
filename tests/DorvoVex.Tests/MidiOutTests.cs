/*
 * Drives MidiOut against the first output device, which writes each message to the console as a
 * "kind channel number value" line, and captures the console to compare those lines. Parallel runs
 * are switched off because the device list and Console.Out are shared by the whole process. Each
 * test opens device 0 and closes it again, so the next test finds it closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MIDIKeyboard;
using Xunit;

// MidiOut's devices and the console are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorvoVex.Tests
{
    public class MidiOutTests
    {
        /// <summary>Runs the action and returns the lines the stand-in output device wrote.</summary>
        static string[] Sent(Action action)
        {
            // Console.Out is restored in finally, so a failing action cannot leave later output
            // captured.
            var oldOut = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); } finally { Console.SetOut(oldOut); }
            // Empty entries are removed, so an action that sends nothing gives an empty array.
            return writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void NotesAreTransposedAndThoseOutOfRangeSkipped()
        {
            var mout = new MidiOut();
            Assert.True(mout.Open(0));
            // 121 + 7 = 128 is out of range and is dropped. With transpose -61, 60 becomes -1 and
            // is dropped, while 121 becomes 60.
            var notes = new List<int> { 60, 64, 121 };
            try
            {
                Assert.Equal(new[] { "NoteOn 2 67 90", "NoteOn 2 71 90" }, Sent(() => mout.NotesOn(2, notes, 90, 7)));
                Assert.Equal(new[] { "NoteOff 2 67 0", "NoteOff 2 71 0" }, Sent(() => mout.NotesOff(2, notes, 0, 7)));
                Assert.Equal(new[] { "NoteOn 0 3 100", "NoteOn 0 60 100" }, Sent(() => mout.NotesOn(0, notes, 100, -61)));
                // Transposing must not change the caller's list.
                Assert.Equal(new List<int> { 60, 64, 121 }, notes);
            }
            finally { mout.Close(); }
        }

        [Fact]
        public void SustainStateFollowsCC64AndProgramChangeIsSent()
        {
            var mout = new MidiOut();
            Assert.True(mout.Open(0));
            try
            {
                Assert.Equal(new[] { "ControlChange 3 64 64" }, Sent(() => mout.SendCC(3, 64, 64)));
                Assert.True(mout.SustainCCActive[3]);
                Assert.False(mout.SustainCCActive[4]);
                // A different controller leaves the sustain flag alone.
                mout.SendCC(3, 7, 0);
                Assert.True(mout.SustainCCActive[3]);
                // 63 is just below the threshold, so the flag clears.
                mout.SendCC(3, 64, 63);
                Assert.False(mout.SustainCCActive[3]);
                Assert.Equal(new[] { "ProgramChange 9 24 0" }, Sent(() => mout.ProgramChange(9, 24)));
            }
            finally { mout.Close(); }
        }

        [Fact]
        public void SharedDeviceServesBothOutputsUntilBothClose()
        {
            var mout = new MidiOut();
            // Count is one past the last index, so Open fails and OutNum1 stays -1; Close then
            // succeeds with nothing open.
            Assert.False(mout.Open(mout.DevNames.Count));
            Assert.Equal(-1, mout.OutNum1);
            Assert.True(mout.Close());

            Assert.True(mout.Open(0));
            Assert.True(mout.Open2(0));
            // Both outputs use device 0, so each message is written twice.
            Assert.Equal(new[] { "NoteOn 0 60 100", "NoteOn 0 60 100" }, Sent(() => mout.NoteOn(0, 60, 100)));

            // The main window closes output 1 only while the two differ; here output 2 keeps the device.
            Assert.True(mout.Close());
            Assert.True(Midi.Devices.DeviceManager.OutputDevices[0].IsOpen);
            Assert.Equal(new[] { "NoteOff 0 60 0" }, Sent(() => mout.NoteOff(0, 60, 0)));
            Assert.True(mout.Close2());
            Assert.False(Midi.Devices.DeviceManager.OutputDevices[0].IsOpen);
            // Once both outputs are closed, nothing is written.
            Assert.Empty(Sent(() => mout.NoteOn(0, 60, 100)));
        }
    }
}
