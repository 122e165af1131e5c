/*
 * Tracks a note's full duration, its remaining time and whether it is playing; a clone copies all
 * three values.
 */
using System;

namespace MIDIKeyboard.DataStructures
{
    [Serializable]
    public class NoteState : ICloneable
    {
        public int Duration { get; set; }
        public int TimeLeft { get; set; }
        public bool IsPlaying { get; set; }

        public NoteState()
        {
        }

        public NoteState(int Duration, bool IsPlaying)
        {
            this.Duration = Duration;
            // Remaining time starts out equal to the full duration.
            this.TimeLeft = Duration;
            this.IsPlaying = IsPlaying;
        }
        #region ICloneable メンバ

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
