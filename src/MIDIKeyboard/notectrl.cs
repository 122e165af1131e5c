/*
 * Names five control notes, numbered 0 to 4, plus None at -1.
 */
namespace MIDIKeyboard
{
    public enum notectrl
    {
        None = -1, CtrlNoteNext = 0, CtrlNotePrev = 1, CtrlNotePlay = 2, CtrlNoteSkip = 3, CtrlNoteRandom = 4
    }

}
