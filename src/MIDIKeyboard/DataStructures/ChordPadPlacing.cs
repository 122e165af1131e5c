/*
 * Four named placement choices for chord pads; ProgramSettings.ChordPadPlacing stores one.
 */
namespace MIDIKeyboard.DataStructures
{
    public enum ChordPadPlacing
    {
        LeftToRight, SelToRight, SelToBottom, AtSel
    }


}
