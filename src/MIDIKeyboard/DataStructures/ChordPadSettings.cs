/*
 * Holds one chord pad's settings as a cloneable, XML-serializable object: notes, clamped octave
 * and channel, position and size, note duration, velocity, transpose, and control change and
 * program change values. Properties marked XmlIgnore are not written to XML, so after loading they
 * come back with their initializer values. Clone copies the fields shallowly and then gives the
 * copy its own Notes list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MIDIKeyboard.DataStructures
{
    [Serializable]
    public class ChordPadSettings : ICloneable
    {
        public string Name { get; set; } = "";

        /// <summary>
        /// The setter stores whatever list it is given, including null; Clone swaps in a fresh
        /// copy, so note edits on a clone do not reach the original.
        /// </summary>
        private List<int> _Notes = new List<int>();
        public List<int> Notes
        {
            get { return (_Notes); }
            set { _Notes = value; }
        }

        private int _Octave;
        public int Octave
        {
            get { return (_Octave); }
            set
            {
                // Out-of-range values are clamped, not rejected: setting 7 stores 5, and setting
                // -9 stores -5.
                if (value < -5) value = -5;
                if (value > 5) value = 5;
                _Octave = value;
            }
        }

        /// <summary>
        /// Starts at -1, which is also the lowest value allowed, unlike ProgramSettings.Channel,
        /// whose floor is 0; input 20 stores 15.
        /// </summary>
        private int _Channel = -1;
        public int Channel
        {
            get { return (_Channel); }
            set
            {
                if (value < -1) value = -1;
                if (value > 15) value = 15;
                _Channel = value;
            }
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Width { get; set; } = 80d;
        public double Height { get; set; } = 80d;

        public bool NoteDurationEnabled { get; set; }
        public bool NoteDurationEndless { get; set; }
        public int NoteDuration { get; set; } = 700;

        /// <summary>
        /// Not saved, and it has no initializer, so a loaded pad has 0 here.
        /// </summary>
        [XmlIgnore]
        public int ChordOffset { get; set; }
        public int ColorID { get; set; } = 7;
        public double ChordNameFontSize { get; set; } = 18d;
        public bool ChordNotesVisible { get; set; } = true;

        [XmlIgnore]
        public int ChordVelo { get; set; } = 100;

        [XmlIgnore]
        public double ChordExpo { get; set; } = 2d;

        [XmlIgnore]
        public int ChordMaxVelocity { get; set; } = 127;

        [XmlIgnore]
        public bool ChordVeloFixed { get; set; } = true;

        public bool TransposeFrozen { get; set; }
        public int Transpose { get; set; }
        public bool SendSustainCC { get; set; }
        public bool IgnoreQueue { get; set; }

        [XmlIgnore]
        public bool MouseOverTrigger { get; set; }
        public bool ToggleMode { get; set; }


        /// <summary>
        /// Excluded from XML, so a loaded pad always starts with this false.
        /// </summary>
        [XmlIgnore]
        public bool IsToggled { get; set; }
        public bool SendCC { get; set; }
        public int CCNum { get; set; }

        public double CCExpo { get; set; } = 1d;
        public int CCLoVal { get; set; }
        public int CCHiVal { get; set; } = 127;
        public bool CCDualValueMode { get; set; }
        public bool CCToggleMode { get; set; }
        public bool CCMouseMode { get; set; }
        public bool CCBreathMode { get; set; }
        public bool SendPrgChange { get; set; }
        public int PrgChangeVal { get; set; }
        public int BankSelMSB { get; set; }
        public int BankSelLSB { get; set; }

        #region ICloneable メンバ

        public object Clone()
        {
            ChordPadSettings _Clone = (ChordPadSettings)this.MemberwiseClone();
            // A null Notes stays null in the clone instead of causing an exception.
            _Clone._Notes = _Notes == null ? null : new List<int>(_Notes);
            return _Clone;
        }

        #endregion
    }
}
