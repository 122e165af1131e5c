/*
 * Defines two event argument types, one for chord pad events and one for MIDI control change
 * values; neither checks the values it holds.
 */
namespace UserControls
{
    public class ChordPadManagerEventArgs : System.EventArgs
    {
        public bool BreathTriggered { get; set; }
        public int Tag { get; set; }
        public int Octave { get; set; }
        public int Transpose { get; set; }
        public int Channel { get; set; }
        /// <summary>
        /// State and StateOld both start at None until whoever raises the event sets them.
        /// </summary>
        public ChordPadManager.ChordPadState State { get; set; } = ChordPadManager.ChordPadState.None;
        public ChordPadManager.ChordPadState StateOld { get; set; } = ChordPadManager.ChordPadState.None;
        /// <summary>
        /// Starts as an empty list rather than null, so handlers can enumerate it even when no
        /// notes were set.
        /// </summary>
        public System.Collections.Generic.List<int> SelectedNotes { get; set; } = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Defaults to 100 unless the raiser sets another value.
        /// </summary>
        public int Velocity { get; set; } = 100;
    }

    public class MidiCCArgs : System.EventArgs
    {
        public int Channel { get; set; }
        public int Ctrl { get; set; }
        public int Val { get; set; }

        public MidiCCArgs(int channel, int ctrl, int val)
        {
            this.Channel = channel;
            this.Ctrl = ctrl;
            this.Val = val;
        }

    }
}
