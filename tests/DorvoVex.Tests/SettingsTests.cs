/*
 * Checks that the setters of ProgramSettings and ChordPadSettings clamp out-of-range values, and
 * that Clone gives each copy lists of its own.
 */
using System.Collections.Generic;
using MIDIKeyboard.DataStructures;
using Xunit;

namespace DorvoVex.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ValuesAreClampedToTheirRanges()
        {
            // Each value is past its upper bound: 7 becomes 5, 12 becomes 11, 16 becomes 15 and
            // 200 keys become 96, while negative durations become 0.
            var prg = new ProgramSettings { Octave = 7, Transpose = 12, Channel = 16, NoteDuration = -5, PianoNoteDuration = -1, PianoKeyCount = 200 };
            Assert.Equal((5, 11, 15, 0, 0, 96), (prg.Octave, prg.Transpose, prg.Channel, prg.NoteDuration, prg.PianoNoteDuration, prg.PianoKeyCount));
            // Lower bounds: Octave -5, Transpose -11, Channel 0 and PianoKeyCount 12.
            prg = new ProgramSettings { Octave = -9, Transpose = -12, Channel = -1, PianoKeyCount = 3 };
            Assert.Equal((-5, -11, 0, 12), (prg.Octave, prg.Transpose, prg.Channel, prg.PianoKeyCount));

            var pad = new ChordPadSettings { Octave = 6, Channel = 16 };
            Assert.Equal((5, 15), (pad.Octave, pad.Channel));
            // A pad's Channel goes down to -1, whereas ProgramSettings stops at 0.
            pad = new ChordPadSettings { Octave = -6, Channel = -2 };
            Assert.Equal((-5, -1), (pad.Octave, pad.Channel));
        }

        [Fact]
        public void ClonesHaveListsOfTheirOwn()
        {
            var prg = new ProgramSettings { Transpose = 4 };
            prg.FileHistory.Add("a");
            // Changing the clone's list and value must leave the original as it was.
            var prgClone = (ProgramSettings)prg.Clone();
            prgClone.FileHistory.Clear();
            prgClone.Transpose = 0;
            Assert.Equal(new[] { "a" }, prg.FileHistory);
            Assert.Equal(4, prg.Transpose);

            var pad = new ChordPadSettings { Notes = new List<int> { 60, 64 } };
            var padClone = (ChordPadSettings)pad.Clone();
            padClone.Notes.Add(67);
            Assert.Equal(new[] { 60, 64 }, pad.Notes);
            // A null Notes list clones as null instead of throwing.
            Assert.Null(((ChordPadSettings)new ChordPadSettings { Notes = null }.Clone()).Notes);
        }
    }
}
