// Stand-in for the MIDI port library (namespaces Midi, Midi.Devices, Midi.Messages) that
// src/MIDIKeyboard/MidiIn.cs and MidiOut.cs use; that library is not served by any registry.
// MIDI ports are devices, so this lists one input and one output device: the input never
// receives anything (there is no hardware here), the output writes each message it is sent to
// standard output as one line: kind, channel, number, value.
using System;
using System.Collections.Generic;
using Midi.Messages;

namespace Midi
{
    /// <summary>MIDI channels, Channel1 = 0 .. Channel16 = 15.</summary>
    public enum Channel { Channel1, Channel2, Channel3, Channel4, Channel5, Channel6, Channel7, Channel8,
        Channel9, Channel10, Channel11, Channel12, Channel13, Channel14, Channel15, Channel16 }

    /// <summary>A MIDI note number, 0..127.</summary>
    public enum Pitch { }

    /// <summary>A MIDI controller number, 0..127.</summary>
    public enum Control { }

    /// <summary>The clock an input device time-stamps its messages with.</summary>
    public class Clock
    {
        public Clock(float beatsPerMinute) { }
    }
}

namespace Midi.Messages
{
    public class NoteOnMessage
    {
        public Channel Channel; public Pitch Pitch; public int Velocity;
    }

    public class NoteOffMessage
    {
        public Channel Channel; public Pitch Pitch; public int Velocity;
    }

    public class ControlChangeMessage
    {
        public Channel Channel; public Control Control; public int Value;
    }

    public class PitchBendMessage
    {
        public Channel Channel; public int Value;
    }
}

namespace Midi.Devices
{
    public delegate void NoteOnHandler(NoteOnMessage msg);
    public delegate void NoteOffHandler(NoteOffMessage msg);
    public delegate void ControlChangeHandler(ControlChangeMessage msg);
    public delegate void PitchBendHandler(PitchBendMessage msg);

    public static class DeviceManager
    {
        public static IReadOnlyList<InputDevice> InputDevices { get; } = new[] { new InputDevice("MIDI In (stand-in)") };
        public static IReadOnlyList<OutputDevice> OutputDevices { get; } = new[] { new OutputDevice("MIDI Out (stand-in)") };
    }

    public abstract class Device
    {
        public string Name { get; }
        public bool IsOpen { get; private set; }
        protected Device(string name) { Name = name; }

        public void Open()
        {
            if (IsOpen) throw new InvalidOperationException(Name + " is already open.");
            IsOpen = true;
        }

        public void Close()
        {
            if (!IsOpen) throw new InvalidOperationException(Name + " is not open.");
            IsOpen = false;
        }
    }

    /// <summary>An input port; with no hardware here it never raises its events.</summary>
    public class InputDevice : Device
    {
        public event NoteOnHandler NoteOn;
        public event NoteOffHandler NoteOff;
        public event ControlChangeHandler ControlChange;
        public event PitchBendHandler PitchBend;

        public InputDevice(string name) : base(name) { }

        public void StartReceiving(Clock clock)
        {
            if (!IsOpen) throw new InvalidOperationException(Name + " is not open.");
        }

        public void StopReceiving() { }
    }

    /// <summary>An output port that writes each message to standard output.</summary>
    public class OutputDevice : Device
    {
        public OutputDevice(string name) : base(name) { }

        public void SendNoteOn(Channel channel, Pitch pitch, int velocity) { Send("NoteOn", channel, (int)pitch, velocity); }
        public void SendNoteOff(Channel channel, Pitch pitch, int velocity) { Send("NoteOff", channel, (int)pitch, velocity); }
        public void SendControlChange(Channel channel, Control control, int value) { Send("ControlChange", channel, (int)control, value); }
        public void SendProgramChange(Channel channel, int program) { Send("ProgramChange", channel, program, 0); }

        void Send(string kind, Channel channel, int number, int value)
        {
            if (!IsOpen) throw new InvalidOperationException(Name + " is not open.");
            if (number < 0 || number > 127 || value < 0 || value > 127)
                throw new ArgumentOutOfRangeException(nameof(number), kind + " data out of range.");
            Console.WriteLine("{0} {1} {2} {3}", kind, (int)channel, number, value);
        }
    }
}
