/*
 * Holds program-wide settings as a cloneable, XML-serializable object: MIDI port names, window
 * geometry, octave, channel, transpose, note durations, piano layout, velocity curves, chord pad
 * defaults, colour offsets and control-note numbers. Several setters clamp out-of-range input
 * instead of rejecting it. Properties marked XmlIgnore, such as the four Fixed geometry values and
 * the chord cue flags, are not saved, so they go back to their initializers after loading. Clone
 * makes a shallow copy and then gives the copy its own FileHistory list, so changes to the history
 * of one copy do not affect the other.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace MIDIKeyboard.DataStructures
{
    [Serializable]
    public class ProgramSettings : ICloneable
    {
        /// <summary>
        /// Assigning null is allowed; Clone then leaves the copy's history null too.
        /// </summary>
        public List<string> FileHistory { get; set; } = new List<string>();

        public string MIDIOutName { get; set; } = "";
        public bool MIDIOut2Enabled { get; set; }
        public string MIDIInName { get; set; } = "";
        public string MIDIOutName2 { get; set; } = "";
        public bool MIDIIn2Enabled { get; set; }
        public string MIDIInName2 { get; set; } = "";
        public bool MIDICCThru { get; set; }
        public bool OtherMIDICCThru { get; set; }
        public bool TriggerCCThru { get; set; } = true;
        public int TriggerCC { get; set; } = 2;
        public bool PrgChangePerFile { get; set; } = true;
        public bool AltRandomMode { get; set; }


        public double Width { get; set; } = 956d;
        public double Height { get; set; } = 570d;
        public double Left { get; set; } = 100d;
        public double Top { get; set; } = 100d;

        /// <summary>
        /// These four are never serialized, and HeightFixed starts at 550 while Height starts at
        /// 570.
        /// </summary>
        [XmlIgnore]
        public double WidthFixed { get; set; } = 956d;
        [XmlIgnore]
        public double HeightFixed { get; set; } = 550d;
        [XmlIgnore]
        public double LeftFixed { get; set; } = 100d;
        [XmlIgnore]
        public double TopFixed { get; set; } = 100d;


        private int _Octave;
        public int Octave
        {
            get { return (_Octave); }
            set
            {
                // Clamped to -5..5: setting 8 stores 5, and setting -6 stores -5.
                if (value < -5) value = -5;
                if (value > 5) value = 5;
                _Octave = value;
            }
        }

        private int _Channel;
        public int Channel
        {
            get { return (_Channel); }
            set
            {
                // Floor is 0 here, whereas ChordPadSettings.Channel allows -1; input -3 stores 0,
                // and input 20 stores 15.
                if (value < 0) value = 0;
                if (value > 15) value = 15;
                _Channel = value;
            }
        }
        private int _Transpose;
        public int Transpose
        {
            get { return (_Transpose); }
            set
            {
                // Clamped to -11..11: input 12 stores 11, and input -15 stores -11.
                if (value < -11) value = -11;
                if (value > 11) value = 11;
                _Transpose = value;
            }
        }


        private int _NoteDuration = 700;
        public int NoteDuration
        {
            get { return (_NoteDuration); }
            set
            {
                // Has only a lower bound: negative input becomes 0, and large values pass through
                // unchanged.
                if (value < 0) value = 0;
                _NoteDuration = value;
            }
        }
        public int Instrument { get; set; }
        [XmlIgnore]
        public int InstrumentInFile { get; set; }

        public bool NoteDurationEnabled { get; set; }
        [XmlIgnore]
        public bool NoteDurationEndless { get; set; }
        [XmlIgnore]
        public bool ChordCueModeEnabled { get; set; }
        [XmlIgnore]
        public bool ChordCueRandom { get; set; }

        private int _PianoNoteDuration = 700;
        public int PianoNoteDuration
        {
            get { return (_PianoNoteDuration); }
            set
            {
                // Same rule as NoteDuration: negatives become 0, with no upper limit.
                if (value < 0) value = 0;
                _PianoNoteDuration = value;
            }
        }
        public bool PianoNoteDurationEnabled { get; set; } = true;
        public double PianoHeight { get; set; } = 150d;
        /// <summary>
        /// This backing field is public, and XmlSerializer writes public fields, so it is
        /// serialized alongside PianoKeyCount; assignments made straight to the field bypass the
        /// property's clamp.
        /// </summary>
        public int _PianoKeyCount = 48;

        [XmlIgnore]
        public int PianoKeyCountFixedVal { get; set; } = 48;

        public int PianoKeyCount
        {
            get { return (_PianoKeyCount); }
            set
            {
                // Clamped to 12..96: setting 100 stores 96, and setting 5 stores 12.
                if (value < 12) value = 12;
                if (value > 96) value = 96;
                _PianoKeyCount = value;
            }
        }
        public bool AutoPianoKeyCount { get; set; } = true;
        public bool MouseOverTrigger { get; set; }
        public bool IgnoreClickInMouseOver { get; set; }

        public int KeyOffset { get; set; }
        public int ChordOffset { get; set; }
        public int BreathOffset { get; set; }

        public int KeyVelo { get; set; } = 100;
        public double KeyExpo { get; set; } = 1.5d;
        public int KeyMaxVelocity { get; set; } = 127;
        public bool KeyVeloFixed { get; set; } = true;

        public int ChordVelo { get; set; } = 100;
        public double ChordExpo { get; set; } = 2d;
        public int ChordMaxVelocity { get; set; } = 127;
        public bool ChordVeloFixed { get; set; } = true;

        public bool BreathVeloFixed { get; set; }

        public int BreathVelo { get; set; } = 100;
        public double BreathExpo { get; set; } = 2d;
        public int BreathMaxVelocity { get; set; } = 127;
        public int BreathThreshold { get; set; } = 22;


        public bool KeepWinLocation { get; set; }
        public bool KeepWinSize { get; set; }
        public bool ResizeToSameSize { get; set; }
        public bool ShowInstNumbers { get; set; }
        public double ChordPadWidth { get; set; } = 88d;
        public double ChordPadHeight { get; set; } = 72d;
        public double ChordNameFontSize { get; set; } = 18d;
        public bool ChordNotesVisible { get; set; } = true;
        /// <summary>
        /// New settings start with SelToRight out of the four ChordPadPlacing choices.
        /// </summary>
        public ChordPadPlacing ChordPadPlacing { get; set; } = ChordPadPlacing.SelToRight;
        public double IndicatorSize { get; set; } = 12d;
        public bool CCInfoVisible { get; set; } = true;
        public bool CCValVisible { get; set; } = true;
        public bool CCNumVisible { get; set; } = true;
        public bool PadInheritsSettings { get; set; } = true;
        public bool PCKeyboardControl { get; set; } = true;
        public bool GamePadControl { get; set; } = true;
        public bool QueueIndicatorsVisible { get; set; } = true;
        public bool KeyControlVeloFixed { get; set; } = true;
        public bool StopOtherChordsOnSel { get; set; } = true;
        public bool MIDINotePlayControl { get; set; } = true;
        /// <summary>
        /// Default numbers for the five control notes; each property name matches a notectrl
        /// member.
        /// </summary>
        public int CtrlNoteNext { get; set; } = 12;
        public int CtrlNotePrev { get; set; } = 14;
        public int CtrlNotePlay { get; set; } = 16;
        public int CtrlNoteSkip { get; set; } = 17;
        public int CtrlNoteRandom { get; set; } = 19;

        /// <summary>
        /// The defaults are -10, +10 and 0, since ColorSelAddL has no initializer.
        /// </summary>
        public int ColorNormAddL { get; set; } = -10;
        public int ColorActAddL { get; set; } = +10;
        public int ColorSelAddL { get; set; }
        public bool SelectLastPad { get; set; } = true;
        #region ICloneable メンバ

        public object Clone()
        {
            ProgramSettings _Clone = (ProgramSettings)this.MemberwiseClone();
            // Copying the list keeps the clone's history separate from this one, and a null
            // history stays null instead of causing an exception.
            _Clone.FileHistory = FileHistory == null ? null : new List<string>(FileHistory);
            return _Clone;
        }

        #endregion
    }
}
