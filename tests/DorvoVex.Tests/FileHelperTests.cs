/*
 * Checks that FileHelper writes a settings file that reads back, and that LoadFile refuses a
 * missing file, a file with another root element, and a file holding a value that does not parse.
 * Each test uses a random name in the temp folder with FileHelper.FILE_EXT, and deletes the file
 * in finally.
 */
using System.Collections.Generic;
using System.IO;
using MIDIKeyboard;
using MIDIKeyboard.DataStructures;
using Xunit;

namespace DorvoVex.Tests
{
    public class FileHelperTests
    {
        [Fact]
        public void SavedSettingsAndPadsLoadBack()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + FileHelper.FILE_EXT);
            // The values differ from the defaults, so a field that fails to load shows up as a
            // mismatch.
            var prg = new ProgramSettings { MIDIOutName = "Synth", Transpose = -3, Instrument = 25, BreathExpo = 0.5, CtrlNoteNext = 60, InstrumentInFile = 9, NoteDurationEndless = true };
            prg.FileHistory.Add("a.midikeys.xml");
            var pads = new List<ChordPadSettings>
            {
                new ChordPadSettings { Name = "C", Notes = new List<int> { 60, 64, 67 }, Left = 10, Top = 20, Channel = 3, PrgChangeVal = 25, ChordVelo = 50 },
                new ChordPadSettings { Name = "Dm", Notes = new List<int> { 62, 65, 69 }, IgnoreQueue = true, CCHiVal = 90 },
            };
            try
            {
                // Saving and loading use separate instances, so the loaded values can only have
                // come from the file.
                new FileHelper { ProgramSet = prg, ChordPadSets = pads }.SaveFile(path);
                var loaded = new FileHelper();
                Assert.True(loaded.LoadFile(path));

                Assert.Equal("Synth", loaded.ProgramSet.MIDIOutName);
                Assert.Equal(-3, loaded.ProgramSet.Transpose);
                Assert.Equal(25, loaded.ProgramSet.Instrument);
                Assert.Equal(0.5, loaded.ProgramSet.BreathExpo);
                Assert.Equal(60, loaded.ProgramSet.CtrlNoteNext);
                Assert.Equal(new[] { "a.midikeys.xml" }, loaded.ProgramSet.FileHistory);
                // InstrumentInFile and NoteDurationEndless are expected back as 0 and false, not
                // the 9 and true that were saved, so the test pins that these two do not
                // round-trip.
                Assert.Equal(0, loaded.ProgramSet.InstrumentInFile);
                Assert.False(loaded.ProgramSet.NoteDurationEndless);

                Assert.Equal(2, loaded.ChordPadSets.Count);
                Assert.Equal("C", loaded.ChordPadSets[0].Name);
                Assert.Equal(new[] { 60, 64, 67 }, loaded.ChordPadSets[0].Notes);
                // Left and Top are compared together as a tuple of doubles.
                Assert.Equal((10d, 20d), (loaded.ChordPadSets[0].Left, loaded.ChordPadSets[0].Top));
                Assert.Equal(3, loaded.ChordPadSets[0].Channel);
                Assert.Equal(25, loaded.ChordPadSets[0].PrgChangeVal);
                // Likewise, ChordVelo comes back as 100 rather than the 50 that was saved.
                Assert.Equal(100, loaded.ChordPadSets[0].ChordVelo);
                Assert.True(loaded.ChordPadSets[1].IgnoreQueue);
                Assert.Equal(90, loaded.ChordPadSets[1].CCHiVal);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void MissingOrForeignFileIsRefused()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + FileHelper.FILE_EXT);
            // Nothing has been written to the path yet, so this covers the missing-file case.
            Assert.False(new FileHelper().LoadFile(path));
            try
            {
                File.WriteAllText(path, "<?xml version=\"1.0\"?><Other><ProgramSettings /></Other>");
                var fh = new FileHelper();
                Assert.False(fh.LoadFile(path));
                // ProgramSet stays null after a refusal, so a failed load leaves no partial
                // settings behind.
                Assert.Null(fh.ProgramSet);

                // The root element is right, but Transpose holds text where a number is expected.
                File.WriteAllText(path, "<?xml version=\"1.0\"?><MidiKeysFile><ProgramSettings><Transpose>two</Transpose></ProgramSettings></MidiKeysFile>");
                Assert.False(new FileHelper().LoadFile(path));
            }
            finally { File.Delete(path); }
        }
    }
}
