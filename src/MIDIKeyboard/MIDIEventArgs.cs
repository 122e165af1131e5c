/*
 * Event data holding a channel with one or two integer values, or an input-active flag; each
 * constructor fills only its own fields, leaving the rest at 0 or false.
 */
namespace MIDIKeyboard
{
    using System;

    public class MIDIEventArgs : EventArgs
    {
        public int Ch { get; set; }
        public int Val1 { get; set; }
        public int Val2 { get; set; }

        public MIDIEventArgs(int Channel, int Control, int Value)
        {
            this.Ch = Channel;
            this.Val1 = Control;
            this.Val2 = Value;
        }

        public MIDIEventArgs(int Channel, int Value)
        {
            this.Ch = Channel;
            this.Val2 = Value;
        }

        public bool IsInAct { get; set; }

        public MIDIEventArgs(bool IsInputActive)
        {
            this.IsInAct = IsInputActive;
        }
    }
}
