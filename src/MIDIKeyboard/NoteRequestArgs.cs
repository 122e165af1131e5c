/*
 * Event data carrying one notectrl value for a note request.
 */
namespace MIDIKeyboard
{
    using System;

    public class NoteRequestArgs : EventArgs
    {
        public notectrl NoteCtrl { get; set; }
    }
}
