/*
 * Wraps one MIDI input port. It lists the input device names at construction, opens a chosen
 * device and forwards its note, control change and pitch bend messages as MIDIEventArgs events. A
 * dispatcher timer counts note messages in 500 ms windows; once a window exceeds
 * MIDIInStopThreshold, notes are muted for the next window, and MidiInActivatedChange reports each
 * change of that muted flag. Messages arrive only after a successful Open, and Close detaches the
 * handlers Open attached.
 */
using System;
using Midi.Devices;
using Midi.Messages;
using System.Collections.Generic;
using Midi;
using System.Windows;
using System.Windows.Threading;

namespace MIDIKeyboard
{
    class MidiIn {
        public int InNum { get; set; }
        public List<string> Ports { get; set; } = new List<string>();
        public event EventHandler<MIDIEventArgs> ControlChange;
        public event EventHandler<MIDIEventArgs> PitchBendChange;
        public event EventHandler<MIDIEventArgs> NoteOn;
        public event EventHandler<MIDIEventArgs> NoteOff;
        public event EventHandler<MIDIEventArgs> MidiInActivatedChange;

        int iNoteCount;
        /// <summary>
        /// Note on and note off messages both count, so the default 500 trips at more than 500
        /// messages in half a second, about 250 presses with their releases.
        /// </summary>
        public int MIDIInStopThreshold = 500;
        DispatcherTimer EventCountTimer 
            = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Send);
        bool MIDIInStopped, MIDIInStoppedOld;

        public MidiIn() {
            FillDevList();
            EventCountTimer.Interval = TimeSpan.FromMilliseconds(500);
            EventCountTimer.Tick += EventCountTimer_Tick;
            EventCountTimer.Start();
        }

        private void EventCountTimer_Tick(object sender, EventArgs e) {
            MIDIInStoppedOld = MIDIInStopped;
            // Strictly greater: exactly 500 messages in a window leaves input active.
            if (iNoteCount > MIDIInStopThreshold) {
                MIDIInStopped = true;
            } else {
                MIDIInStopped = false;
            }
            // Raised only on a change, carrying true when notes become muted and false when they
            // resume.
            if (MIDIInStopped != MIDIInStoppedOld) {
                MIDIEventArgs args = new MIDIEventArgs(MIDIInStopped);
                if (MidiInActivatedChange != null) { MidiInActivatedChange(this, args); }
            }

            // Resets every tick, so the count always covers one 500 ms window. While muted, notes
            // are dropped before being counted, so the next window reads zero and input resumes.
            // The notes are counted on the MIDI input thread, hence the interlocked calls.
            System.Threading.Interlocked.Exchange(ref iNoteCount, 0);
        }

        private void FillDevList() {
            Ports = new List<string>();
            // Ports[i] names device i, so a selected list index can be passed straight to Open.
            for (int i = 0; i < DeviceManager.InputDevices.Count; i++) {
                Ports.Add(DeviceManager.InputDevices[i].Name);
            }
            
        }

        /// <summary>
        /// Control change and pitch bend are neither muted nor counted.
        /// </summary>
        void MidiIn_PitchBend(PitchBendMessage msg) {
            if (PitchBendChange != null) {
                PitchBendChange(this, new MIDIEventArgs((int)msg.Channel, msg.Value));
            }
        }

        void MidiIn_ControlChange(ControlChangeMessage msg) {
            if (ControlChange != null) {
                ControlChange(this, new MIDIEventArgs((int)msg.Channel, (int)msg.Control, msg.Value));
            }
        }

        void MidiIn_NoteOn(NoteOnMessage msg) {
            if (MIDIInStopped) { return; }

            System.Threading.Interlocked.Increment(ref iNoteCount);
            if (NoteOn != null) {
                NoteOn(this, new MIDIEventArgs((int)msg.Channel, (int)msg.Pitch, msg.Velocity));
            }
        }

        void MidiIn_NoteOff(NoteOffMessage msg) {
            if (MIDIInStopped) { return; }

            System.Threading.Interlocked.Increment(ref iNoteCount);
            if (NoteOff != null) {
                NoteOff(this, new MIDIEventArgs((int)msg.Channel, (int)msg.Pitch, msg.Velocity));
            }
        }

        public bool Open(int InPort1) {
            // An out-of-range index returns false and leaves InNum unchanged.
            if (InPort1 < 0 || InPort1 > DeviceManager.InputDevices.Count - 1) {
                return false;
            }
            InNum = InPort1;
            try {
                // Handlers are attached only when this call opens the device; an already open
                // device returns true without attaching them.
                if (!DeviceManager.InputDevices[InNum].IsOpen) {
                    DeviceManager.InputDevices[InNum].Open();
                    DeviceManager.InputDevices[InNum].ControlChange += new ControlChangeHandler(MidiIn_ControlChange);
                    DeviceManager.InputDevices[InNum].PitchBend += new PitchBendHandler(MidiIn_PitchBend);
                    DeviceManager.InputDevices[InNum].NoteOn += new NoteOnHandler(MidiIn_NoteOn);
                    DeviceManager.InputDevices[InNum].NoteOff += new NoteOffHandler(MidiIn_NoteOff);
                    // Receiving starts after the handlers are attached, so the first messages
                    // already reach them.
                    DeviceManager.InputDevices[InNum].StartReceiving(new Clock(120));

                    return true;
                }
                return true;
            } catch (Exception e) {
                MessageBox.Show(e.Message, "DorvoVex");
                return false;
            }
        }

        public bool Close() {
            // InNum starts at 0, so Close before any Open targets device 0 if one exists.
            if (InNum < 0 || InNum > DeviceManager.InputDevices.Count - 1) {
                return false;
            }
            try {
                if (DeviceManager.InputDevices[InNum].IsOpen) {
                    DeviceManager.InputDevices[InNum].StopReceiving();
                    DeviceManager.InputDevices[InNum].Close();
                    // Removing new delegate instances works because delegates compare equal by
                    // target and method.
                    DeviceManager.InputDevices[InNum].ControlChange -= new ControlChangeHandler(MidiIn_ControlChange);
                    DeviceManager.InputDevices[InNum].PitchBend -= new PitchBendHandler(MidiIn_PitchBend);
                    DeviceManager.InputDevices[InNum].NoteOn -= new NoteOnHandler(MidiIn_NoteOn);
                    DeviceManager.InputDevices[InNum].NoteOff -= new NoteOffHandler(MidiIn_NoteOff);
                    return true;
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }
}
