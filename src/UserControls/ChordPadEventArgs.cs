/*
 * Event data for a chord pad change: the bell state after and before, the chord's notes as
 * integers, and a velocity. IsDurationOver is set by neither constructor, so it is false until
 * assigned, and the parameterless constructor leaves ChordNotes null.
 */
using System;
using System.Collections.Generic;

namespace UserControls
{
    public class ChordPadEventArgs : EventArgs
    {
        public ChordPadControl.BellState State { get; set; }
        public ChordPadControl.BellState StateOld { get; set; }
        public List<int> ChordNotes { get; set; }
        public int Velocity { get; set; }
        public bool IsDurationOver { get; set; }

        public ChordPadEventArgs(ChordPadControl.BellState bellstate, ChordPadControl.BellState bellstateold,
            List<int> chordnotes, int velocity )
        {
            State = bellstate;
            StateOld = bellstateold;
            ChordNotes = chordnotes;
            Velocity = velocity;
        }
        public ChordPadEventArgs()
        {

        }
    }
}
