/*
 * Keeps a list of output device names, opens up to two outputs by index, and forwards note,
 * controller and program messages to whichever of them is open. Open and Open2 record an index
 * only after its device opens. Close and Close2 reset the index to -1, but leave the device open
 * while the other output still holds the same index. Every message goes through Send, which skips
 * outputs that are unset or closed and writes any library exception to the console, so callers get
 * no error back from sending. SendCC also records the sustain pedal state per channel before
 * sending.
 */
using System;
using Midi.Devices;
using System.Collections.Generic;
using Midi;

namespace MIDIKeyboard
{
    /// <summary>
    /// Sends notes, controller values and program changes to up to two output devices. Output 1
    /// and output 2 may be the same device; every message goes to output 1 and, while it is open,
    /// to output 2. Failures are written to the console, as FileHelper does, and not thrown.
    /// </summary>
    class MidiOut {
        /// <summary>
        /// Index into DeviceManager.OutputDevices for output 1, or -1 when unset; Open sets it only
        /// after the device opens, and Close puts -1 back.
        /// </summary>
        public int OutNum1 { get; set; } = -1;
        /// <summary>
        /// Index for output 2, kept by Open2 and Close2 the same way as OutNum1 is kept for output
        /// 1.
        /// </summary>
        public int OutNum2 { get; set; } = -1;
        /// <summary>
        /// Names in device-list order, so position i here is the index that Open and Open2 take;
        /// only the constructor fills it, through FillDevList.
        /// </summary>
        public List<string> DevNames { get; set; } = new List<string>();
        /// <summary>
        /// Per channel: whether the last sustain (CC 64) sent was 64 or more.
        /// </summary>
        public bool[] SustainCCActive { get; } = new bool[16];
        /// <summary>
        /// The controller number that SendCC watches to keep SustainCCActive current.
        /// </summary>
        const int SUSTAIN_CC = 64;

        /// <summary>
        /// General MIDI program names; the index is the program number.
        /// </summary>
        public static string[] Instruments = new string[] {
            "Acoustic Grand Piano", "Bright Acoustic Piano", "Electric Grand Piano", "Honky-tonk Piano", "Electric Piano 1", "Electric Piano 2", "Harpsichord", "Clavinet",
            "Celesta", "Glockenspiel", "Music Box", "Vibraphone", "Marimba", "Xylophone", "Tubular Bells", "Dulcimer",
            "Drawbar Organ", "Percussive Organ", "Rock Organ", "Church Organ", "Reed Organ", "Accordion", "Harmonica", "Tango Accordion",
            "Acoustic Guitar (nylon)", "Acoustic Guitar (steel)", "Electric Guitar (jazz)", "Electric Guitar (clean)", "Electric Guitar (muted)", "Overdriven Guitar", "Distortion Guitar", "Guitar Harmonics",
            "Acoustic Bass", "Electric Bass (finger)", "Electric Bass (pick)", "Fretless Bass", "Slap Bass 1", "Slap Bass 2", "Synth Bass 1", "Synth Bass 2",
            "Violin", "Viola", "Cello", "Contrabass", "Tremolo Strings", "Pizzicato Strings", "Orchestral Harp", "Timpani",
            "String Ensemble 1", "String Ensemble 2", "Synth Strings 1", "Synth Strings 2", "Choir Aahs", "Voice Oohs", "Synth Voice", "Orchestra Hit",
            "Trumpet", "Trombone", "Tuba", "Muted Trumpet", "French Horn", "Brass Section", "Synth Brass 1", "Synth Brass 2",
            "Soprano Sax", "Alto Sax", "Tenor Sax", "Baritone Sax", "Oboe", "English Horn", "Bassoon", "Clarinet",
            "Piccolo", "Flute", "Recorder", "Pan Flute", "Blown Bottle", "Shakuhachi", "Whistle", "Ocarina",
            "Lead 1 (square)", "Lead 2 (sawtooth)", "Lead 3 (calliope)", "Lead 4 (chiff)", "Lead 5 (charang)", "Lead 6 (voice)", "Lead 7 (fifths)", "Lead 8 (bass + lead)",
            "Pad 1 (new age)", "Pad 2 (warm)", "Pad 3 (polysynth)", "Pad 4 (choir)", "Pad 5 (bowed)", "Pad 6 (metallic)", "Pad 7 (halo)", "Pad 8 (sweep)",
            "FX 1 (rain)", "FX 2 (soundtrack)", "FX 3 (crystal)", "FX 4 (atmosphere)", "FX 5 (brightness)", "FX 6 (goblins)", "FX 7 (echoes)", "FX 8 (sci-fi)",
            "Sitar", "Banjo", "Shamisen", "Koto", "Kalimba", "Bagpipe", "Fiddle", "Shanai",
            "Tinkle Bell", "Agogo", "Steel Drums", "Woodblock", "Taiko Drum", "Melodic Tom", "Synth Drum", "Reverse Cymbal",
            "Guitar Fret Noise", "Breath Noise", "Seashore", "Bird Tweet", "Telephone Ring", "Helicopter", "Applause", "Gunshot" };

        /// <summary>
        /// Controller names; the index is the controller number.
        /// </summary>
        public static string[] CTRLNames = new string[] {
            "Bank Select", "Modulation Wheel", "Breath Controller", "Undefined", "Foot Controller", "Portamento Time", "Data Entry MSB", "Channel Volume",
            "Balance", "Undefined", "Pan", "Expression", "Effect Control 1", "Effect Control 2", "Undefined", "Undefined",
            "General Purpose 1", "General Purpose 2", "General Purpose 3", "General Purpose 4", "Undefined", "Undefined", "Undefined", "Undefined",
            "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined",
            "Bank Select LSB", "Modulation Wheel LSB", "Breath Controller LSB", "Undefined LSB", "Foot Controller LSB", "Portamento Time LSB", "Data Entry LSB", "Channel Volume LSB",
            "Balance LSB", "Undefined LSB", "Pan LSB", "Expression LSB", "Effect Control 1 LSB", "Effect Control 2 LSB", "Undefined LSB", "Undefined LSB",
            "General Purpose 1 LSB", "General Purpose 2 LSB", "General Purpose 3 LSB", "General Purpose 4 LSB", "Undefined LSB", "Undefined LSB", "Undefined LSB", "Undefined LSB",
            "Undefined LSB", "Undefined LSB", "Undefined LSB", "Undefined LSB", "Undefined LSB", "Undefined LSB", "Undefined LSB", "Undefined LSB",
            "Sustain Pedal", "Portamento On/Off", "Sostenuto", "Soft Pedal", "Legato Footswitch", "Hold 2", "Sound Variation", "Timbre/Harmonic Intensity",
            "Release Time", "Attack Time", "Brightness", "Decay Time", "Vibrato Rate", "Vibrato Depth", "Vibrato Delay", "Sound Controller 10",
            "General Purpose 5", "General Purpose 6", "General Purpose 7", "General Purpose 8", "Portamento Control", "Undefined", "Undefined", "Undefined",
            "High Resolution Velocity Prefix", "Undefined", "Undefined", "Reverb Send Level", "Tremolo Depth", "Chorus Send Level", "Celeste Depth", "Phaser Depth",
            "Data Increment", "Data Decrement", "NRPN LSB", "NRPN MSB", "RPN LSB", "RPN MSB", "Undefined", "Undefined",
            "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined",
            "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined", "Undefined",
            "All Sound Off", "Reset All Controllers", "Local Control On/Off", "All Notes Off", "Omni Mode Off", "Omni Mode On", "Mono Mode On", "Poly Mode On" };

        /// <summary>
        /// Only takes the device names; no device is opened here, so every send does nothing until
        /// Open or Open2 succeeds.
        /// </summary>
        public MidiOut() {
            FillDevList();
        }

        private void FillDevList() {
            // A new list rather than appending, so each name's position matches its device index.
            DevNames = new List<string>();
            for (int i = 0; i < DeviceManager.OutputDevices.Count; i++) {
                DevNames.Add(DeviceManager.OutputDevices[i].Name);
            }
        }

        /// <summary>
        /// On failure OutNum1 keeps its old value, and the device it named before is left as it is.
        /// </summary>
        public bool Open(int OutPort1) {
            if (!OpenDevice(OutPort1)) {
                return false;
            }
            OutNum1 = OutPort1;
            return true;
        }

        /// <summary>
        /// Works like Open, for output 2; it may name the same index as output 1, and OpenDevice
        /// then finds the device already open and reuses it.
        /// </summary>
        public bool Open2(int OutPort2) {
            if (!OpenDevice(OutPort2)) {
                return false;
            }
            OutNum2 = OutPort2;
            return true;
        }

        /// <summary>
        /// Returns false only when closing the device threw, and OutNum1 then keeps its index.
        /// Example: with OutNum1 = OutNum2 = 0, CloseDevice is skipped, OutNum1 becomes -1 and
        /// device 0 stays open for output 2.
        /// </summary>
        public bool Close() {
            // A device that output 2 still uses stays open.
            if (OutNum1 != OutNum2 && !CloseDevice(OutNum1)) {
                return false;
            }
            OutNum1 = -1;
            return true;
        }

        /// <summary>
        /// Mirrors Close. Example: after Close has set OutNum1 to -1, OutNum2 = 0 now differs from
        /// it, so device 0 is closed here.
        /// </summary>
        public bool Close2() {
            if (OutNum2 != OutNum1 && !CloseDevice(OutNum2)) {
                return false;
            }
            OutNum2 = -1;
            return true;
        }

        private bool OpenDevice(int num) {
            // Rejects indexes outside the device list; an open device is used as it is.
            if (num < 0 || num > DeviceManager.OutputDevices.Count - 1) {
                return false;
            }
            try {
                // The IsOpen check is needed because the device's Open throws on a device that is
                // already open, as when output 2 reuses output 1's device.
                if (!DeviceManager.OutputDevices[num].IsOpen) {
                    DeviceManager.OutputDevices[num].Open();
                }
                return true;
            } catch (Exception e) {
                System.Console.WriteLine(e.Message);
                return false;
            }
        }

        private bool CloseDevice(int num) {
            // Nothing open, or a device that is already closed, counts as success.
            if (num < 0 || num > DeviceManager.OutputDevices.Count - 1) {
                return true;
            }
            try {
                // Closing a device that is already closed would throw, so its state is checked
                // first.
                if (DeviceManager.OutputDevices[num].IsOpen) {
                    DeviceManager.OutputDevices[num].Close();
                }
                return true;
            } catch (Exception e) {
                System.Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Hands the message to output 1 and to output 2, each while it is open.
        /// </summary>
        private void Send(Action<OutputDevice> send) {
            // When both outputs hold the same index, the device gets the message twice; OutNum1 =
            // OutNum2 = 0 gives two identical NoteOn lines.
            foreach (var num in new[] { OutNum1, OutNum2 }) {
                // Unset (-1), out-of-range and closed outputs are skipped without a message, so
                // sends made before any Open do nothing.
                if (num < 0 || num > DeviceManager.OutputDevices.Count - 1 || !DeviceManager.OutputDevices[num].IsOpen) {
                    continue;
                }
                // Each output has its own try, so an error on output 1 still lets output 2 receive
                // the message.
                try {
                    send(DeviceManager.OutputDevices[num]);
                } catch (Exception e) {
                    System.Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// channel is cast straight to Channel, so 0..15 stand for Channel1..Channel16. A velocity
        /// outside 0..127 is refused by the device, and Send turns that refusal into a console
        /// line.
        /// </summary>
        public void NoteOn(int channel, int note, int velocity) {
            // Octave and transpose can push a note past the MIDI range; such a note is not sent.
            if (note < 0 || note > 127) { return; }
            Send(d => d.SendNoteOn((Channel)channel, (Pitch)note, velocity));
        }

        /// <summary>
        /// Uses the same range filter as NoteOn, so with the same transpose, a note that NoteOn
        /// skipped is skipped here as well.
        /// </summary>
        public void NoteOff(int channel, int note, int velocity) {
            if (note < 0 || note > 127) { return; }
            Send(d => d.SendNoteOff((Channel)channel, (Pitch)note, velocity));
        }

        /// <summary>
        /// transpose is added to each note and the list itself is not changed. Example: notes 60,
        /// 64 and 121 with transpose 7 send 67 and 71, and NoteOn drops 128.
        /// </summary>
        public void NotesOn(int channel, List<int> notes, int velocity, int transpose) {
            foreach (var note in notes) {
                NoteOn(channel, note + transpose, velocity);
            }
        }

        /// <summary>
        /// Releases the pitches that NotesOn started only when given the same list and the same
        /// transpose.
        /// </summary>
        public void NotesOff(int channel, List<int> notes, int velocity, int transpose) {
            foreach (var note in notes) {
                NoteOff(channel, note + transpose, velocity);
            }
        }

        /// <summary>
        /// channel must be 0..15 when controller is 64, because it then indexes SustainCCActive.
        /// The flag is set before sending, whether or not any output is open. Other controllers
        /// leave it unchanged.
        /// </summary>
        public void SendCC(int channel, int controller, int value) {
            if (controller == SUSTAIN_CC) {
                // Example: a value of 64 sets the flag true and 63 sets it false.
                SustainCCActive[channel] = value >= 64;
            }
            Send(d => d.SendControlChange((Channel)channel, (Control)controller, value));
        }

        /// <summary>
        /// program numbers match the indexes of Instruments, so 24 is Acoustic Guitar (nylon). The
        /// device receives 0 as the second data value.
        /// </summary>
        public void ProgramChange(int channel, int program) {
            Send(d => d.SendProgramChange((Channel)channel, program));
        }
    }
}
