/*
 * Runs a MIDI chord-pad player window: piano keys, chord pads, incoming MIDI notes and
 * controllers, PC keys and gamepad buttons all end in calls on one MidiOut, and pad layouts are
 * loaded and saved through FileHelper. ContentRendered calls LoadFile with an empty name to take
 * in program settings and file history, and SetupCfg then pushes PrgSet into the ports, piano and
 * pad manager. Every pad edit first calls StoreUndo, so UndoList and RedoList hold GenerateCPList
 * snapshots that RestoreUD rebuilds pads from. Handlers share iSelectedChordPad, bolChordEditMode,
 * bolFileSaved (title star and save prompt) and the held-trigger flags, and MIDI input reaches the
 * controls through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ColorHelper;
using JoyInX;
using MIDIKeyboard.DataStructures;
using UserControls;
using ValueChangedEventArgs = System.Windows.RoutedPropertyChangedEventArgs<double>;


namespace MIDIKeyboard
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Most file entries the Recent menu keeps; AddToFileHistoryList drops the oldest entries
        /// beyond this count.
        /// </summary>
        private const int FILE_HISTORY_LEN = 8;
        /// <summary>
        /// Count of fixed items after the file entries in FileHistoryList: the separator and the
        /// Clear History item that PrepareFileHistoryMenu appends. Loops over file entries stop
        /// this many short of Count.
        /// </summary>
        private const int FILE_HISTORY_MENU_ADD = 2;
        /// <summary>
        /// Piano heights for the three size menu items, whose tags "1", "2" and "3" select index 0,
        /// 1 and 2. UpdatePianoSizeMenu checks an item only when Piano1.Height equals one of these
        /// exactly.
        /// </summary>
        private readonly int[] PianoSizes = new int[] { 75, 150, 240 };
        /// <summary>
        /// Twenty-four names, sharp spellings at 0 to 11 and flat spellings at 12 to 23.
        /// GetNoteName indexes with NoteNum % 12, so only the sharp half is ever read.
        /// </summary>
        private readonly string[] NoteNames = new string[] { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B", "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B" };
        /// <summary>
        /// Controller number for the sustain messages; ChordPadStateChange sends it with value 0 to
        /// release and 64 to hold.
        /// </summary>
        private readonly int SustainCCNum = 64;
        /// <summary>
        /// Velocity of the latest chord event, set in ChordPadStateChange. Piano keys lit by pads
        /// rather than by the mouse report this value too.
        /// </summary>
        private int Velocity = 100;
        /// <summary>
        /// True until Window_ContentRendered has loaded the settings; the size and location
        /// handlers ignore changes until then, so the window's start-up layout does not overwrite
        /// the stored geometry.
        /// </summary>
        private bool bolStartup = true;
        /// <summary>
        /// Set when Ctrl is held while the window is constructed; SetupCfg clears it again on its
        /// first run.
        /// </summary>
        private bool ModKeyHeldAtStart;
        /// <summary>
        /// Bound to the Recent menu through mnuRecent's DataContext. It holds file MenuItems newest
        /// first, then a Separator tagged "sep" and the Clear History item tagged "clr". After each
        /// change the DataContext is set to null and back so the menu re-reads the list.
        /// </summary>
        public List<object> FileHistoryList { get; set; } = new List<object>();
        private string DefaultWindowTitle = "DorvoVex";
        /// <summary>
        /// Empty means the layout has no file yet: Save then goes through the Save As dialog and
        /// the title shows no file name.
        /// </summary>
        private string CurrentFileName = "";
        private bool bolFirstStart = true;
        /// <summary>
        /// False after any edit; UpdateWindowTitle then prefixes a star, and SaveFileOnDialog asks
        /// before a new, loaded or dropped file replaces the layout or the window closes.
        /// </summary>
        private bool bolFileSaved = true;
        /// <summary>
        /// Mirrors chkEditMode and is set only in its Checked and Unchecked handlers. Many handlers
        /// return early or act differently while it is false.
        /// </summary>
        private bool bolChordEditMode;
        /// <summary>
        /// Set by TxtChordName_TextChanged and consumed in txtChordName_LostFocus, which turns the
        /// rename snapshot into an undo step only when the text really changed.
        /// </summary>
        private bool chordNameChanged;
        /// <summary>
        /// Note number of the latest MIDI note-on, recorded even when note control is off, so
        /// Opt1_RequestNote can hand it to the options dialog.
        /// </summary>
        private int iLastPlayedNote;

        // Keyboard ChordPad triggering //
        private bool bolIsKeyDown;
        /// <summary>
        /// True while a PC key or gamepad button holds a trigger. With KeyControlVeloFixed set,
        /// ChordPadStateChange then uses the fixed ChordVelo instead of the event velocity.
        /// </summary>
        private bool bolKeyControlled;
        /// <summary>
        /// Mode of the gamepad trigger that is held, or Off when none. Joy1_ButtonStateChange still
        /// runs while it is not Off even if GamePadControl was switched off, so a held button's
        /// release is still seen.
        /// </summary>
        private ChordPadControl.IndicateMode GamepadState;

        /// <summary>
        /// Index into ChordPadMgr1.ChordPads of the pad being edited, or -1 for none.
        /// BtnDelChord_Click shifts it when pads below it are removed, and ClearChordPads resets
        /// it.
        /// </summary>
        private int iSelectedChordPad = -1;
        private int iSelectedChordPadOld = -1;
        /// <summary>
        /// True while a MIDI control note holds a trigger; MIn1_NoteOn ignores every further
        /// control note until a control note-off clears it.
        /// </summary>
        private bool bolIsMidiKeyDown;
        /// <summary>
        /// Filled by SetupColorMenu with one item per color; each item's Tag is the color ID read
        /// back in ColorMenuItem_Click.
        /// </summary>
        private ContextMenu ColorMenu = new ContextMenu();
        /// <summary>
        /// Filled by SetupChannelMenu: item 0 is "Default" with Tag -1 and items 1 to 16 carry
        /// channels 0 to 15, so a channel c is shown by item c + 1.
        /// </summary>
        private ContextMenu ChannelMenu = new ContextMenu();
        private MidiOut MOut1 = new MidiOut();
        private MidiIn MIn1 = new MidiIn();
        /// <summary>
        /// Turns the trigger controller's values into TriggerEvent calls and supplies OutVal, the
        /// velocity used for breath-triggered chords.
        /// </summary>
        private MIDIVelocity MVelo = new MIDIVelocity();
        private JoyInX.JoyInX Joy1 = new JoyInX.JoyInX();


        #region Undo/Redo
        /// <summary>
        /// Most snapshots kept on each of the undo, redo and temporary stacks; StoreUndo removes
        /// the oldest beyond this.
        /// </summary>
        private const int UNDO_STEPS = 50;
        private List<UndoData> UndoList = new List<UndoData>();
        private List<UndoData> RedoList = new List<UndoData>();
        /// <summary>
        /// Snapshots taken when an edit may be about to start (name box focus, mouse down on the
        /// piano, queue dialog). ConvertTempToUndo moves the newest one onto UndoList only once the
        /// edit has really happened, then empties this list.
        /// </summary>
        private List<UndoData> TempUndoList = new List<UndoData>();

        /// <summary>
        /// One snapshot of the whole pad layout plus the pad and note selection, as built by
        /// StoreUndo and applied by RestoreUD.
        /// </summary>
        [Serializable]
        private class UndoData : ICloneable
        {
            public string UndoName { get; set; }
            public List<ChordPadSettings> ChordPadList { get; set; } = new List<ChordPadSettings>();
            public int LastActivatedCP { get; set; }
            public int LastSelectedCP { get; set; } = -1;
            public int SelectedCP { get; set; }
            public int SelectedCPOld { get; set; }
            public List<int> SelectedNotes { get; set; } = new List<int>();
            public List<int> SelectedIndices { get; set; } = new List<int>();

            /// <summary>
            /// MemberwiseClone copies the name and the integers; the three lists are then replaced
            /// with new lists, and each pad setting is cloned on its own, so the copy shares no
            /// list with the source. A null list stays null.
            /// </summary>
            public object Clone()
            {
                var ud = (UndoData)MemberwiseClone();
                // Null entries stay null; every other setting is copied through
                // ChordPadSettings.Clone.
                ud.ChordPadList = ChordPadList?.Select(cp => cp == null ? null : (ChordPadSettings)cp.Clone()).ToList();
                ud.SelectedNotes = SelectedNotes == null ? null : new List<int>(SelectedNotes);
                ud.SelectedIndices = SelectedIndices == null ? null : new List<int>(SelectedIndices);

                return ud;
            }
        }
        #endregion

        #region MultiSelect
        private bool _MultiSelectEnabled = false;

        /// <summary>
        /// Public backing value of ChordOnlyMode. Writing it directly skips the panel and piano
        /// visibility change that the ChordOnlyMode setter makes.
        /// </summary>
        public bool _ChordOnlyMode { get; set; }
        /// <summary>
        /// Hides both the settings panel and the piano when set to true and shows both when set to
        /// false.
        /// </summary>
        public bool ChordOnlyMode
        {
            get => _ChordOnlyMode;
            set
            {
                _ChordOnlyMode = value;

                if (_ChordOnlyMode)
                {
                    SettingsPanel.Visibility = Visibility.Collapsed;
                    Piano1.Visibility = Visibility.Collapsed;
                }
                else
                {
                    SettingsPanel.Visibility = Visibility.Visible;
                    Piano1.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// The live program settings. LoadFile and ShowOptions replace the whole object and then
        /// reset DataContext, so bindings re-read the new instance.
        /// </summary>
        public ProgramSettings  PrgSet { 
            get => _PrgSet;
            set
            {
                _PrgSet = value;
            }
        }
        private ProgramSettings _PrgSet = new ProgramSettings();

        /// <summary>
        /// The value goes to ChordPadMgr1 before it is stored here, so the manager and this
        /// property agree after the setter.
        /// </summary>
        public bool MultiSelectEnabled
        {
            get => _MultiSelectEnabled;
            set
            {
                ChordPadMgr1.MultiSelectEnabled = value;
                _MultiSelectEnabled = value;
            }
        }
        #endregion

        #region Init

        /// <summary>
        /// Rebuilds the instrument combo with "- Off -" at index 0, so the item index is the
        /// instrument index plus one. With prgnumbers each name gets its zero-based index in three
        /// digits: instrument 0 shows as "000 " followed by its name.
        /// </summary>
        private void FillInstList(bool prgnumbers)
        {
            InstrumentDropdown.Items.Clear();

            InstrumentDropdown.Items.Add("- Off -");

            for (var i = 0; i < MidiOut.Instruments.Length; i++)
            {
                var name = MidiOut.Instruments[i];
                string s;
                if (prgnumbers)
                    s = $"{i:000} {name}";
                else
                    s = $"{name}";

                InstrumentDropdown.Items.Add(s);
            }
        }

        /// <summary>
        /// Fills the port lists before any settings are loaded, so SetupCfg can later find the
        /// stored port names by IndexOf. Settings and pads are not loaded here;
        /// Window_ContentRendered does that.
        /// </summary>
        public MainWindow()
        {
            this.InitializeComponent();
            DataContext = this;
            mnuRecent.DataContext = this;

            UpdateMIDIOut();
            UpdateMIDIIn();

            // Only Ctrl held at this moment counts; later presses do not change the flag.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                ModKeyHeldAtStart = true;

            // Controllers are added in order 0 upward, so a combo index equals the controller
            // number; the CC handlers use SelectedIndex directly as CCNum.
            for (int i = 0; i < MidiOut.CTRLNames.Length; i++)
                CCDropdown.Items.Add(string.Format("{0:D3} {1}", i, MidiOut.CTRLNames[i]));


            // Names only at first; SetupCfg refills the list with numbers when ShowInstNumbers is
            // set.
            FillInstList(false);
            InstrumentDropdown.SelectedIndex = 0;

            // Pad events, piano events, trigger events, MIDI input and gamepad buttons are all
            // wired here once for the window's lifetime.
            Piano1.PianoKeyStateChange += Piano1_PianoKeyStateChange;
            ChordPadMgr1.ChordPadStateChange += ChordPadMgr1_ChordPadStateChange;
            ChordPadMgr1.SelectionChanged += ChordPadMgr1_SelectionChanged;
            ChordPadMgr1.ChordPadMoveResizeBegin += ChordPadMgr1_ChordPadMovedResized;
            ChordPadMgr1.MidiCCSend += ChordPadMgr1_MidiCCSend;

            MVelo.TriggerEvent += MVelo_TriggerEvent;

            MIn1.ControlChange += MIn1_ControlChange;
            MIn1.PitchBendChange += MIn1_PitchBendChange;
            MIn1.NoteOn += MIn1_NoteOn;
            MIn1.NoteOff += MIn1_NoteOff;

            Joy1.ButtonStateChange += Joy1_ButtonStateChange;

            SetupColorMenu();
            SetupChannelMenu();
        }

        /// <summary>
        /// Forwards a controller message asked for by the pad manager; a negative channel means the
        /// program's default channel.
        /// </summary>
        private void ChordPadMgr1_MidiCCSend(object sender, MidiCCArgs e)
        {
            var useChan = (e.Channel < 0) ? PrgSet.Channel : e.Channel;

            MOut1.SendCC(useChan, e.Ctrl, e.Val);
        }
        #endregion

        #region Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// LoadFile is given an empty name, which goes through the settings path: when FileHelper
        /// returns settings without pads they become PrgSet along with the file history and window
        /// geometry. The history menu tail is appended after that history exists, and only then may
        /// size and location changes write to PrgSet.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            LoadFile("");
            PrepareFileHistoryMenu();
            bolStartup = false;
        }

        /// <summary>
        /// Fires when a move or resize begins, so the snapshot holds the layout before the pad
        /// changes.
        /// </summary>
        private void ChordPadMgr1_ChordPadMovedResized(object sender, EventArgs e)
        {
            StoreUndo(ref UndoList, "ChordPad move/resize");
            bolFileSaved = false;
            UpdateWindowTitle();
        }

        #region History list
        /// <summary>
        /// Appends the separator and the Clear History item after the file entries. The clear item
        /// is enabled only when Count exceeds 1 after the separator is added, which means at least
        /// one file entry exists.
        /// </summary>
        private void PrepareFileHistoryMenu()
        {
            FileHistoryList.Add(new Separator() { Tag = "sep" });
            var clrmenu = new MenuItem()
            {
                Name = "mnuResetHistory",
                Header = "Clear History",
                Tag = "clr",
                IsEnabled = FileHistoryList.Count > 1
            };
            clrmenu.Click += ClearFileHistory_Click;
            FileHistoryList.Add(clrmenu);
        }

        /// <summary>
        /// Returns the file paths oldest first, because each entry is inserted at index 0.
        /// CreateFileHistory re-adds them in that order through AddToFileHistoryList, which inserts
        /// at the top, so a saved menu of b, a is restored as b, a.
        /// </summary>
        private List<string> GetFileHistory()
        {
            List<string> HistList = new List<string>();

            // The two trailing menu items are skipped; their tags are not file paths.
            for (int i = 0; i < FileHistoryList.Count - FILE_HISTORY_MENU_ADD; i++)
            {
                HistList.Insert(0, (FileHistoryList[i] as MenuItem).Tag.ToString());
            }


            return HistList;
        }

        /// <summary>
        /// Rebuilds the list from stored paths; the separator and clear item are added afterwards
        /// by PrepareFileHistoryMenu.
        /// </summary>
        private void CreateFileHistory(List<string> entrylist)
        {
            FileHistoryList.Clear();

            for (int i = 0; i < entrylist.Count; i++)
            {
                AddToFileHistoryList(entrylist[i]);
            }

        }

        /// <summary>
        /// Removes the first file entry whose Tag equals the given path as a case-sensitive string
        /// comparison, and reports whether one was found. Only the Tag takes part in the
        /// comparison.
        /// </summary>
        private bool RemoveFromHistoryList(string filename)
        {
            var bolFound = false;
            var mitem = new MenuItem() { Header = Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filename)), Tag = filename };
            for (int i = 0; i < FileHistoryList.Count - FILE_HISTORY_MENU_ADD; i++)
            {
                if (FileHistoryList[i].GetType().Equals(typeof(MenuItem)))
                {
                    var entry = (MenuItem)FileHistoryList[i];
                    // Both tags are strings, so Equals compares their text.
                    if (entry.Tag.Equals(mitem.Tag))
                    {
                        FileHistoryList.Remove(entry);
                        bolFound = true;
                        break;
                    }
                }
            }

            return bolFound;
        }

        /// <summary>
        /// An empty name is ignored. An existing entry for the same path is removed first, so each
        /// file appears once and a reopened file moves to the top.
        /// </summary>
        private void AddToFileHistoryList(string filename)
        {
            if (filename.Length == 0)
                return;

            // The extension is stripped twice, so a path such as Songs\set.midikeys.xml is shown
            // as Songs\set.
            var mitem = new MenuItem() { Header = Path.GetDirectoryName(filename) + @"\" + Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(filename)), Tag = filename };

            RemoveFromHistoryList(filename);

            mitem.Click += FileHistoryMenu_Click;
            // Index 0 is the top of the menu, so the newest file is listed first.
            FileHistoryList.Insert(0, mitem);
            (FileHistoryList[FileHistoryList.Count - 1] as MenuItem).IsEnabled = true;

            // The oldest file is dropped from just above the separator, and its click handler is
            // detached first.
            while (FileHistoryList.Count > FILE_HISTORY_LEN + FILE_HISTORY_MENU_ADD)
            {
                ((MenuItem)FileHistoryList[(FileHistoryList.Count - 1) - FILE_HISTORY_MENU_ADD]).Click -= FileHistoryMenu_Click;
                // With eight files plus the two fixed items, adding a ninth makes Count 11, and
                // the entry at index 8, the oldest file, is removed, leaving Count 10.
                FileHistoryList.RemoveAt((FileHistoryList.Count - 1) - FILE_HISTORY_MENU_ADD);
            }

            // Resetting the DataContext makes the menu pick up the changed list.
            mnuRecent.DataContext = null;
            mnuRecent.DataContext = this;
        }

        /// <summary>
        /// Loads the clicked file only when SaveFileOnDialog returns true; a cancelled prompt or a
        /// save that did not happen keeps the current layout.
        /// </summary>
        private void FileHistoryMenu_Click(object sender, RoutedEventArgs e)
        {
            var mitem = sender as MenuItem;
            if (SaveFileOnDialog() != true)
                return;

            LoadFile(mitem.Tag.ToString());
        }

        /// <summary>
        /// After clearing, the two fixed items are rebuilt; the Clear History item is then disabled
        /// because only the separator precedes it.
        /// </summary>
        private void ClearFileHistory_Click(object sender, RoutedEventArgs e)
        {
            FileHistoryList.Clear();
            PrepareFileHistoryMenu();
            mnuRecent.DataContext = null;
            mnuRecent.DataContext = this;
        }
        #endregion
        #endregion

        #region Undo/Redo

        /// <summary>
        /// Pushes a snapshot of all pads, the selection and the piano notes onto the given stack.
        /// Only the newest UNDO_STEPS entries are kept, and the oldest is dropped first. A new edit
        /// on the undo stack empties the redo stack; RestoreRedo passes clearRedo false.
        /// </summary>
        private void StoreUndo(ref List<UndoData> ud1, string UndoName, bool clearRedo = true)
        {
            // The snapshot is appended first and filled in place at the last index.
            ud1.Add(new UndoData());
            var cpci = ud1.Count - 1;

            ud1[cpci].UndoName = UndoName;
            // GenerateCPList returns cloned settings with the live notes, names, sizes and
            // positions written in.
            ud1[cpci].ChordPadList = GenerateCPList();
            ud1[cpci].LastActivatedCP = ChordPadMgr1.LastActivatedCP;
            ud1[cpci].LastSelectedCP = ChordPadMgr1.LastSelectedCP;
            ud1[cpci].SelectedCP = iSelectedChordPad;
            ud1[cpci].SelectedCPOld = iSelectedChordPadOld;
            ud1[cpci].SelectedNotes = Piano1.SelectedNotes;

            // Selected pads are recorded by their index, so RestoreUD can only mark them again if
            // the pads are rebuilt in the same order.
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                    ud1[cpci].SelectedIndices.Add(i);
            }

            // With UNDO_STEPS at 50, a 51st snapshot removes the oldest one at index 0.
            while (ud1.Count > UNDO_STEPS)
                ud1.RemoveAt(0);

            if (clearRedo && ud1 == UndoList)
                RedoList.Clear();

            PrepareUndoMenu();
        }

        /// <summary>
        /// The current layout goes onto RedoList under the name of the step being undone, so the
        /// Redo menu shows the same action name; RestoreUD then applies and pops the newest undo
        /// entry. The RedoList push does not empty RedoList, because StoreUndo clears only on
        /// pushes to UndoList.
        /// </summary>
        private void RestoreUndo()
        {
            var cp = UndoList.Count - 1;
            if (cp < 0)
                return;

            StoreUndo(ref RedoList, UndoList[cp].UndoName);

            RestoreUD(ref UndoList);
        }

        /// <summary>
        /// Mirror of RestoreUndo; clearRedo is false so the remaining redo entries survive the push
        /// onto UndoList.
        /// </summary>
        private void RestoreRedo()
        {
            int cp = RedoList.Count - 1;
            if (cp < 0)
                return;

            StoreUndo(ref UndoList, RedoList[cp].UndoName, false);

            RestoreUD(ref RedoList);
        }

        /// <summary>
        /// Empties all three stacks, used when a new or loaded layout starts a fresh history.
        /// </summary>
        private void ClearUndo()
        {
            UndoList.Clear();
            RedoList.Clear();
            TempUndoList.Clear();

            PrepareUndoMenu();
        }


        /// <summary>
        /// Rebuilds all pads from the newest entry of the given stack, pops it and marks the layout
        /// unsaved. Edit and move modes are switched off while the pads are replaced, so their
        /// checked handlers do not act on half-built pads, and are restored afterwards.
        /// </summary>
        private void RestoreUD(ref List<UndoData> ud1)
        {
            // Both modes are read before they are switched off, so they can be put back at the
            // end.
            var bolEditMode = chkEditMode.IsChecked;
            var bolPosMode = chkPositionMode.IsChecked;

            chkEditMode.IsChecked = false;
            chkPositionMode.IsChecked = false;

            var cp = ud1.Count - 1;

            // The pad states are reset before the pads are removed and rebuilt.
            ChordPadMgr1.ResetChordPadStates(false, true, false);

            ClearChordPads();

            // Pads are rebuilt in the stored order, and SetChordPadDefaults then writes the
            // current program-wide values (note duration, notes visibility, font size, velocity
            // curve) over whatever the snapshot held.
            foreach (var sd in ud1[cp].ChordPadList)
                ChordPadMgr1.AddChordPad(sd.Notes, sd);
            SetChordPadDefaults();

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
                ChordPadMgr1.ChordPads[i].Selected = false;

            // The stored indices mark pads by position in the rebuilt list.
            for (int i = 0; i < ud1[cp].SelectedIndices.Count; i++)
                ChordPadMgr1.ChordPads[ud1[cp].SelectedIndices[i]].Selected = true;

            ChordPadMgr1.LastActivatedCP = ud1[cp].LastActivatedCP;
            ChordPadMgr1.LastSelectedCP = ud1[cp].LastSelectedCP;
            iSelectedChordPad = ud1[cp].SelectedCP;
            iSelectedChordPadOld = ud1[cp].SelectedCPOld;

            // The piano's note selection is restored only when edit mode was on before the
            // restore.
            if (bolEditMode == true)
                Piano1.SelectedNotes = ud1[cp].SelectedNotes;

            // The entry is popped only after all its values have been read.
            ud1.RemoveAt(cp);

            PrepareUndoMenu();
            bolFileSaved = false;
            UpdateWindowTitle();

            // Modes are restored last, so their Checked handlers act on the rebuilt pads.
            chkEditMode.IsChecked = bolEditMode;
            chkPositionMode.IsChecked = bolPosMode;
        }
        /// <summary>
        /// StoreUndo pushes a placeholder onto UndoList, which also empties the redo stack, trims
        /// and updates the menu under the temporary entry's name. That placeholder is then replaced
        /// by a copy of the newest temporary snapshot, so Undo returns to the state from before the
        /// edit began.
        /// </summary>
        private void ConvertTempToUndo()
        {
            if (TempUndoList.Count == 0)
                return;

            StoreUndo(ref UndoList, TempUndoList[TempUndoList.Count - 1].UndoName);
            // A clone is stored, so clearing TempUndoList right after does not touch the undo
            // entry's lists.
            UndoList[UndoList.Count - 1] = (UndoData)TempUndoList[TempUndoList.Count - 1].Clone();
            // Older temporary snapshots are discarded together with the one just used.
            TempUndoList.Clear();

        }

        /// <summary>
        /// Each header names the step it would apply, for example "Undo Add chord"; an empty stack
        /// disables its item.
        /// </summary>
        private void PrepareUndoMenu()
        {
            if (UndoList.Count == 0)
            {
                mnuUndo.IsEnabled = false;
                mnuUndo.Header = "Undo";
            }
            else
            {
                mnuUndo.IsEnabled = true;
                mnuUndo.Header = string.Format("Undo {0}", UndoList[UndoList.Count - 1].UndoName);
            }

            if (RedoList.Count == 0)
            {
                mnuRedo.IsEnabled = false;
                mnuRedo.Header = "Redo";
            }
            else
            {
                mnuRedo.IsEnabled = true;
                mnuRedo.Header = string.Format("Redo {0}", RedoList[RedoList.Count - 1].UndoName);
            }

        }

        /// <summary>
        /// Each pad's setup is cloned and then overwritten with the values that live on the control
        /// itself: notes, name, rendered size and canvas position. Snapshots and saved files both
        /// come from this list.
        /// </summary>
        private List<ChordPadSettings> GenerateCPList()
        {
            var cpList = new List<ChordPadSettings>();

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                cpList.Add((ChordPadSettings)ChordPadMgr1.ChordPads[i].ChordPadSetup.Clone());
                // Notes and name come from the pad control, not from its setup object.
                cpList[i].Notes = ChordPadMgr1.ChordPads[i].ChordNotes;
                cpList[i].Name = ChordPadMgr1.ChordPads[i].ChordName;
                cpList[i].Height = ChordPadMgr1.ChordPads[i].ActualHeight;
                cpList[i].Width = ChordPadMgr1.ChordPads[i].ActualWidth;
                // Position is read from the attached Canvas properties of the pad control.
                cpList[i].Left = System.Windows.Controls.Canvas.GetLeft(ChordPadMgr1.ChordPads[i]);
                cpList[i].Top = System.Windows.Controls.Canvas.GetTop(ChordPadMgr1.ChordPads[i]);
            }

            return cpList;
        }
        #endregion

        #region Multisel

        /// <summary>
        /// Sets each edit-panel checkbox from the selected pads: for each flag the pads are counted
        /// into t_cnt and f_cnt, and GetMultiSel turns the counts into checked, unchecked or mixed.
        /// s_cnt is counted only in the first loop and reused for every later flag.
        /// </summary>
        private void ChordPadMgr1_SelectionChanged(object sender, EventArgs e)
        {
            int s_cnt = 0;
            int t_cnt = 0;
            int f_cnt = 0;

            // sustain checkbox
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    s_cnt++;
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.SendSustainCC)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }

            // GetMultiSel zeroes t_cnt and f_cnt through ref before returning, so each later loop
            // starts counting from zero.
            chkSendSustain.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // frozen checkbox
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.TransposeFrozen)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }

            chkTransposeFrozen.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // ignore queue checkbox
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.IgnoreQueue)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }
            chkIgnoreQ.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // Send CC checkbox
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.SendCC)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }
            chkCCSend.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // Send Prg-Change checkbox
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.SendPrgChange)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }
            chkPrgChange.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // Send Toggle-Mode checkbox
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.ToggleMode)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }
            chkToggleMode.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // Copy of first selected as master for editcontrols
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                // The first selected pad supplies the values for the numeric controls and the
                // controller combo; with nothing selected they keep their values.
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    valCCLo.Value = ChordPadMgr1.ChordPads[i].ChordPadSetup.CCLoVal;
                    valCCHi.Value = ChordPadMgr1.ChordPads[i].ChordPadSetup.CCHiVal;
                    valCCExpo.Value = ChordPadMgr1.ChordPads[i].ChordPadSetup.CCExpo;
                    valPrgChange.Value = ChordPadMgr1.ChordPads[i].ChordPadSetup.PrgChangeVal;

                    // CCNum is used directly as the combo index, matching the order the controller
                    // names were added.
                    CCDropdown.SelectedIndex = ChordPadMgr1.ChordPads[i].ChordPadSetup.CCNum;
                    break;
                }
            }

            // Send CC Toggle Mode checkbox

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.CCToggleMode)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }

            chkCCToggleMode.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // Dual Value Send checkbox

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.CCDualValueMode)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }

            chkCCDualValueMode.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // CC Mouse Mode checkbox

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.CCMouseMode)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }

            chkCCMouseMode.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);

            // Breath Mode checkbox

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    if (ChordPadMgr1.ChordPads[i].ChordPadSetup.CCBreathMode)
                        t_cnt++;
                    else
                        f_cnt++;
                }
            }

            chkCCBreathMode.IsChecked = GetMultiSel(ref s_cnt, ref t_cnt, ref f_cnt);
        }

        /// <summary>
        /// Maps counts to a three-state value: with 3 pads selected, 3 false gives false, 3 true
        /// gives true, and 1 true with 2 false gives null, shown as a mixed checkbox. The true and
        /// false counts are then reset for the caller's next flag.
        /// </summary>
        private bool? GetMultiSel(ref int selcount, ref int true_count, ref int false_count)
        {
            bool? retval;

            // An empty selection is tested together with the all-false case, so no selection shows
            // unchecked.
            if (false_count == selcount || selcount == 0)
                retval = false;
            else if (true_count == selcount)
                retval = true;
            else
                retval = null;

            true_count = 0;
            false_count = 0;
            return retval;
        }
        #endregion

        #region MIDI
        /// <summary>
        /// The combo index matches the index in MIn1.Ports, which InPortsDropdown_SelectionChanged
        /// uses to open the port.
        /// </summary>
        private void UpdateMIDIIn()
        {
            InPortsDropdown.Items.Clear();

            for (var i = 0; i < MIn1.Ports.Count; i++)
            {
                var name = MIn1.Ports[i];
                InPortsDropdown.Items.Add(name);
            }
        }

        /// <summary>
        /// The combo index matches the index in MOut1.DevNames, which
        /// OutPortsDropdown_SelectionChanged uses to open the device.
        /// </summary>
        private void UpdateMIDIOut()
        {
            OutPortsDropdown.Items.Clear();

            for (var i = 0; i < MOut1.DevNames.Count; i++)
            {
                var name = MOut1.DevNames[i];
                OutPortsDropdown.Items.Add(name);
            }
        }

        private void MIn1_PitchBendChange(object sender, MIDIEventArgs e)
        {
        }

        /// <summary>
        /// A trigger from MVelo fires a pad according to BreathPlayOrder: Next and Random step
        /// through the pads in that mode, and Normal fires the usual pad. The breath flag is set
        /// before the press and cleared before the release.
        /// </summary>
        private void MVelo_TriggerEvent(object sender, VelocityEventArgs e)
        {
            if (e.IsTriggered)
            {
                ChordPadMgr1.ChordPadTriggeredByBreath = true;
                // Any order other than Next or Random falls through to the plain
                // TriggerDown(true).
                if (ChordPadMgr1.BreathPlayOrder == ChordPadManager.PlayOrder.Next)
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Next, true);
                else if (ChordPadMgr1.BreathPlayOrder == ChordPadManager.PlayOrder.Random)
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Random, true);
                else
                    ChordPadMgr1.TriggerDown(true);
            }
            else
            {
                ChordPadMgr1.ChordPadTriggeredByBreath = false;
                // The release always goes through TriggerUp, whatever order started the press.
                ChordPadMgr1.TriggerUp();
            }
        }

        /// <summary>
        /// Val1 carries the controller number and Val2 its value; only the controller equal to
        /// PrgSet.TriggerCC drives MVelo. Echoing needs MIDICCThru plus the setting for the trigger
        /// or for other controllers, and is sent on the incoming channel.
        /// </summary>
        private void MIn1_ControlChange(object sender, MIDIEventArgs e)
        {
            // Decided once on the calling thread and captured by the dispatched block below.
            var isTriggerCC = e.Val1 == PrgSet.TriggerCC;
            if (isTriggerCC)
            {
                // The trigger value goes straight to MVelo; the curve display follows below.
                MVelo.CCValue = e.Val2;
                // Switch-CC echo-back
                if (PrgSet.MIDICCThru && PrgSet.TriggerCCThru)
                    MOut1.SendCC(e.Ch, e.Val1, e.Val2);
            }
            else
            {
                // All other CCs echo-back
                if (PrgSet.MIDICCThru && PrgSet.OtherMIDICCThru)
                    MOut1.SendCC(e.Ch, e.Val1, e.Val2);

            }

            // Breath actions

            // The curve display and the pads are WPF controls, added and removed on the UI thread,
            // so they are updated and read there, in one dispatch per message.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                if (isTriggerCC)
                    Cur1.Value = e.Val2;

                // LastActivatedCP may be -1 or beyond the current pad list, so it is range-checked
                // before indexing.
                if ((ChordPadMgr1.LastActivatedCP > -1) && (ChordPadMgr1.LastActivatedCP < ChordPadMgr1.ChordPads.Count) && (ChordPadMgr1.ChordPads.Count > 0))
                {
                    var cpd1 = ChordPadMgr1.ChordPads[ChordPadMgr1.LastActivatedCP];

                    // Controllers follow incoming values only for the last activated pad, and only
                    // while it sends controllers and is in the Activated state.
                    if (cpd1.SendCC && (cpd1.State == ChordPadControl.BellState.Activated))

                    {
                        // Every incoming controller value reaches this step, not only the trigger
                        // controller.
                        if (cpd1.ChordPadSetup.CCBreathMode) // Breath-Mode
                        {
                            // CalcExpo returns a fraction of 127, which is multiplied back and
                            // truncated. With expo 0, low 0, high 127 and input 64 the curve is
                            // linear and 64 is sent; with low 20 and high 100, the same input
                            // gives 60.
                            int cc_val = (int)(127d * CalcExpo(cpd1.ChordPadSetup.CCExpo, cpd1.ChordPadSetup.CCLoVal, cpd1.ChordPadSetup.CCHiVal, e.Val2));

                            cpd1.UpdateCCDisplay(cc_val);

                            MOut1.SendCC(e.Ch, cpd1.ChordPadSetup.CCNum, cc_val);

                        }

                        // Mouse mode forwards the raw incoming value under the pad's controller
                        // number; if breath mode is also set, both messages are sent.
                        if (cpd1.ChordPadSetup.CCMouseMode) // Mouse-Mode
                        {
                            var cc_val = e.Val2;

                            MOut1.SendCC(e.Ch, cpd1.ChordPadSetup.CCNum, cc_val);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Shapes an input of 0 to 127 and maps it into offset..max, returned as a fraction of 127.
        /// For expo above 0 the curve is 1 - ((127 - val) / 127)^(expo + 1), rising early: expo 1,
        /// val 64 gives 0.754. Otherwise it is (val / 127)^(1 - expo), rising late: expo -1, val 64
        /// gives 0.254; expo 0 is linear.
        /// </summary>
        private double CalcExpo(double expo, int offset, int max, int val)
        {
            double cc_val;

            // expo + 1 > 1 holds exactly when expo is greater than 0.
            if (expo + 1 > 1)
                cc_val = 1 - Math.Pow((127f - val) / 127f, expo + 1);
            else
                cc_val = Math.Pow((double)val / 127f, -(expo - 1));

            // 127 - offset - (127 - max) equals max - offset, so a curve value c becomes (c * (max
            // - offset) + offset) / 127: with offset 20, max 100 and c 0.5, the result is 60 /
            // 127.
            cc_val = ((cc_val * (127 - offset - (127 - max)) + offset) / 127f);

            // Math.Abs keeps the returned fraction from being negative.
            cc_val = Math.Abs(cc_val);
            return cc_val;
        }



        /// <summary>
        /// A note of -1 is ignored. Each control setting is compared in turn and the first match
        /// wins, so one note assigned to two controls only runs the earlier one.
        /// </summary>
        private void MIn1_NoteOn(object sender, MIDIEventArgs e)
        {
            if (e.Val1 == -1)
                return;

            // Recorded before the enable check, so the options dialog can learn a note even while
            // note control is off.
            iLastPlayedNote = e.Val1;

            if (!PrgSet.MIDINotePlayControl)
                return;

            // Only one control note may hold a trigger; others are dropped until a control
            // note-off arrives.
            if (bolIsMidiKeyDown == true)
                return;

            // The held flag is set on the calling thread right after the press is queued on the
            // Dispatcher.
            if (e.Val1 == PrgSet.CtrlNoteNext)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Next, false);

                }));
                bolIsMidiKeyDown = true;
            }
            else if (e.Val1 == PrgSet.CtrlNotePrev)
            {
                // This branch uses the blocking Dispatcher.Invoke, so the handler waits until the
                // Prev trigger has run; the other branches queue their work with BeginInvoke and
                // return at once.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Prev, false);
                }));


                bolIsMidiKeyDown = true;
            }
            else if (e.Val1 == PrgSet.CtrlNotePlay)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Play, false);

                }));

                bolIsMidiKeyDown = true;
            }
            else if (e.Val1 == PrgSet.CtrlNoteSkip)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Skip, false);

                }));

                bolIsMidiKeyDown = true;
            }
            else if (e.Val1 == PrgSet.CtrlNoteRandom)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Random, false);

                }));


                bolIsMidiKeyDown = true;
            }

        }
        /// <summary>
        /// Only notes assigned to a control release a trigger, and any control note-off clears the
        /// held flag, not only the note that set it.
        /// </summary>
        private void MIn1_NoteOff(object sender, MIDIEventArgs e)
        {

            // Every control note releases through the same TriggerUp call.
            if (e.Val1 == PrgSet.CtrlNoteNext)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerUp();

                }));


                bolIsMidiKeyDown = false;
            }
            else if (e.Val1 == PrgSet.CtrlNotePrev)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerUp();

                }));


                bolIsMidiKeyDown = false;
            }
            else if (e.Val1 == PrgSet.CtrlNotePlay)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerUp();

                }));


                bolIsMidiKeyDown = false;
            }
            else if (e.Val1 == PrgSet.CtrlNoteSkip)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerUp();

                }));


                bolIsMidiKeyDown = false;
            }
            else if (e.Val1 == PrgSet.CtrlNoteRandom)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ChordPadMgr1.TriggerUp();

                }));


                bolIsMidiKeyDown = false;
            }
        }

        /// <summary>
        /// Puts both the curve display and MVelo back to zero; a left double-click on the curve
        /// calls this.
        /// </summary>
        private void ResetTriggerCC()
        {
            Cur1.Value = 0;
            MVelo.CCValue = 0;
        }
        #endregion

        /// <summary>
        /// Sends MIDI only for keys the mouse played, since keys lit by pads have their notes sent
        /// by ChordPadStateChange. Mouse velocity is the fixed KeyVelo or the piano's own curve;
        /// other keys report the latest chord velocity.
        /// </summary>
        private void Piano1_PianoKeyStateChange(object sender, PianoUserControl.PianoKeyEventArgs e)
        {
            // Octave and transpose shift the played note: note 60 with octave -1 and transpose 2
            // sends note 50.
            var triggernote = e.Note + PrgSet.Octave * 12 + PrgSet.Transpose;
            int keyVelo;

            if (e.IsMouseTriggered)
            {
                if (PrgSet.KeyVeloFixed)
                    keyVelo = PrgSet.KeyVelo;
                else
                    keyVelo = e.Velocity;
            }
            else
                keyVelo = Velocity;

            switch (e.KeyState)
            {
                case PianoUserControl.PianoControl.PianoKeyState.KeyDown:
                    // The note-on uses the program's default channel, not a pad channel.
                    if (e.IsMouseTriggered)
                        MOut1.NoteOn(PrgSet.Channel, triggernote, keyVelo);

                    // In edit mode a mouse key press rewrites the edited pad's notes: the snapshot
                    // taken on the piano's mouse down becomes an undo step before the pad changes.
                    if (bolChordEditMode == true && iSelectedChordPad > -1 && e.IsMouseTriggered)
                    {
                        ConvertTempToUndo();
                        bolFileSaved = false;
                        UpdateWindowTitle();

                        // The pad receives the piano's whole current note selection.
                        ChordPadMgr1.ChordPads[iSelectedChordPad].ChordNotes = Piano1.SelectedNotes;
                    }

                    break;
                case PianoUserControl.PianoControl.PianoKeyState.KeyUp:
                    if (e.IsMouseTriggered)
                        MOut1.NoteOff(PrgSet.Channel, triggernote, keyVelo);

                    break;
                case PianoUserControl.PianoControl.PianoKeyState.Selected:

                    break;
            }
        }



        /// <summary>
        /// Turns pad presses, releases and selections into MIDI: sustain, program change,
        /// controllers and the chord's notes, all on the pad's channel or the default channel when
        /// it is -1. e.Tag is the pad's index in ChordPads.
        /// </summary>
        private void ChordPadMgr1_ChordPadStateChange(object sender, ChordPadManagerEventArgs e)
        {
            var chan = (e.Channel < 0) ? PrgSet.Channel : e.Channel;

            // Fixed chord velocity applies always with ChordVeloFixed, or only for PC key and
            // gamepad triggers with KeyControlVeloFixed.
            if ((PrgSet.ChordVeloFixed == true) || ((PrgSet.KeyControlVeloFixed == true) && (bolKeyControlled == true)))
                Velocity = PrgSet.ChordVelo;
            else
                Velocity = e.Velocity;

            int cpTrans;

            // A frozen pad uses its own stored octave and transpose: octave 1 with transpose -2
            // shifts its notes by 10. Other pads follow the program's current values.
            if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.TransposeFrozen == true)
                cpTrans = ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.Transpose + ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.Octave * 12;
            else
                cpTrans = PrgSet.Octave * 12 + PrgSet.Transpose;

            // In edit mode the piano is cleared first, so only this pad's notes are shown.
            if (bolChordEditMode == true)
                Piano1.ResetTonebellStates(false);

            // The piano's velocity follows the chord velocity chosen above.
            Piano1.Velocity = Velocity;
            switch (e.State)
            {
                case ChordPadManager.ChordPadState.KeyDown:

                    // In edit mode a press also makes this pad the edited one and loads its name,
                    // channel label and notes into the edit panel.
                    if (bolChordEditMode)
                    {
                        iSelectedChordPadOld = iSelectedChordPad;
                        iSelectedChordPad = e.Tag;
                        txtChordName.Text = ChordPadMgr1.ChordPads[e.Tag].ChordName;
                        // The channel label is read from menu item e.Channel + 1, because item 0
                        // is "Default".
                        txtChordMIDIChannel.Text = (ChannelMenu.Items[e.Channel + 1] as MenuItem).Header as string;
                        Piano1.SelectedNotes = e.SelectedNotes;
                    }

                    // The chord's keys are marked as not played by the mouse, so the piano key
                    // handler sends no MIDI for them.
                    Piano1.SetMouseTriggered(e.SelectedNotes, false);
                    Piano1.SetKeyStates(e.SelectedNotes, ToneBellUserControl.ToneBellControl.BellState.Activated, false);

                    // Sustain is released before the chord starts when the pad sends sustain or
                    // has no notes, and only when this channel's sustain is active.
                    if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.SendSustainCC || (e.SelectedNotes.Count == 0))
                        if (MOut1.SustainCCActive[chan])
                            MOut1.SendCC(chan, SustainCCNum, 0);

                    // Marks the notes as sounding, so a later release or selection sends note-offs
                    // only once.
                    ChordPadMgr1.ChordPads[e.Tag].NotesPlaying = true;

                    // Program change is sent before the notes, so the chord already plays with the
                    // new program.
                    if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.SendPrgChange)
                        MOut1.ProgramChange(chan, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.PrgChangeVal);

                    // Controllers are sent on press only in the plain modes; breath and mouse
                    // modes send them from MIn1_ControlChange instead.
                    if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.SendCC && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCBreathMode == false) && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCMouseMode == false))
                    {
                        // Toggle mode alternates values: the first press, with CCValToggled false,
                        // sends the high value, the next sends the low value, and so on.
                        if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCToggleMode == true)
                        {
                            if (ChordPadMgr1.ChordPads[e.Tag].CCValToggled)
                            {
                                MOut1.SendCC(chan, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCNum, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCLoVal);
                                ChordPadMgr1.ChordPads[e.Tag].UpdateCCDisplay(ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCLoVal);
                            }
                            else
                            {
                                MOut1.SendCC(chan, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCNum, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCHiVal);
                                ChordPadMgr1.ChordPads[e.Tag].UpdateCCDisplay(ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCHiVal);
                            }

                            // The toggle state flips after each press that sent a value.
                            ChordPadMgr1.ChordPads[e.Tag].CCValToggled = !ChordPadMgr1.ChordPads[e.Tag].CCValToggled;
                        }
                        else
                        {
                            // Without toggle mode every press sends the high value.
                            MOut1.SendCC(chan, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCNum, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCHiVal);
                            ChordPadMgr1.ChordPads[e.Tag].UpdateCCDisplay(ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCHiVal);
                        }
                    }

                    // A breath-triggered chord uses MVelo.OutVal as velocity; cpTrans is passed so
                    // the output shifts the notes.
                    MOut1.NotesOn(chan, e.SelectedNotes, e.BreathTriggered ? MVelo.OutVal : Velocity, cpTrans);
                    break;

                // Release: keys go back to Normal, sustain may be engaged, dual-value controllers
                // return to their low value and note-offs are sent.
                case ChordPadManager.ChordPadState.KeyUp:
                    Piano1.SetMouseTriggered(e.SelectedNotes, false);
                    Piano1.SetKeyStates(e.SelectedNotes, ToneBellUserControl.ToneBellControl.BellState.Normal, false);

                    // Sustain (value 64) is sent only for pads with notes, and only when this
                    // channel's sustain is not already active.
                    if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.SendSustainCC && (e.SelectedNotes.Count > 0))
                    {
                        if (MOut1.SustainCCActive[chan] == false)
                            MOut1.SendCC(chan, SustainCCNum, 64);

                    }

                    // In dual-value mode, the low value sent on release pairs with the high value
                    // sent on press; toggle, breath and mouse modes skip it.
                    if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.SendCC && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCToggleMode == false) && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCDualValueMode == true) && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCBreathMode == false) && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCMouseMode == false))
                    {
                        MOut1.SendCC(chan, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCNum, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCLoVal);
                        ChordPadMgr1.ChordPads[e.Tag].UpdateCCDisplay(ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCLoVal);
                    }

                    // Note-offs, with velocity 0, go out only when the notes are marked sounding,
                    // and with the same cpTrans as the note-ons.
                    if (ChordPadMgr1.ChordPads[e.Tag].NotesPlaying)
                    {
                        ChordPadMgr1.ChordPads[e.Tag].NotesPlaying = false;
                        MOut1.NotesOff(chan, e.SelectedNotes, 0, cpTrans);
                    }

                    break;
                // Selection ends a sounding chord the same way a release does, but the keys are
                // shown as Selected.
                case ChordPadManager.ChordPadState.Selected:
                    Piano1.SetMouseTriggered(e.SelectedNotes, false);
                    Piano1.SetKeyStates(e.SelectedNotes, ToneBellUserControl.ToneBellControl.BellState.Selected, false);

                    if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.SendSustainCC && (e.SelectedNotes.Count > 0))
                        if (MOut1.SustainCCActive[chan] == false)
                            MOut1.SendCC(chan, SustainCCNum, 64);

                    if (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.SendCC && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCToggleMode == false) && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCDualValueMode == true) && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCBreathMode == false) && (ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCMouseMode == false))
                    {
                        MOut1.SendCC(chan, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCNum, ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCLoVal);
                        ChordPadMgr1.ChordPads[e.Tag].UpdateCCDisplay(ChordPadMgr1.ChordPads[e.Tag].ChordPadSetup.CCLoVal);
                    }

                    if (ChordPadMgr1.ChordPads[e.Tag].NotesPlaying)
                    {
                        ChordPadMgr1.ChordPads[e.Tag].NotesPlaying = false;
                        MOut1.NotesOff(chan, e.SelectedNotes, 0, cpTrans);
                    }

                    break;
            }
        }

        /// <summary>
        /// MIDI note 60 has octave 60 / 12 - 2 = 3 and key 0, so it is named "C3"; note 61 is
        /// "C#3".
        /// </summary>
        private string GetNoteName(int NoteNum)
        {
            var octave = NoteNum / 12 - 2;
            var key_num = NoteNum % 12;
            return string.Format("{0}{1}", NoteNames[key_num], octave);
        }

        /// <summary>
        /// The chosen index opens that output, and the device name is kept in PrgSet so SetupCfg
        /// can find it by name on the next start.
        /// </summary>
        private void OutPortsDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;

            // MOut1.Close is skipped when OutNum1 equals OutNum2.
            if (MOut1.OutNum1 != MOut1.OutNum2)
                MOut1.Close();

            // A cleared selection leaves no device opened here.
            if (cb.SelectedIndex == -1)
                return;

            MOut1.Open(cb.SelectedIndex);
            PrgSet.MIDIOutName = MOut1.DevNames[cb.SelectedIndex];
        }

        /// <summary>
        /// The input is always closed first; a cleared selection leaves it closed, otherwise the
        /// chosen port opens and its name is stored.
        /// </summary>
        private void InPortsDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            MIn1.Close();

            if (cb.SelectedIndex == -1)
                return;

            MIn1.Open(cb.SelectedIndex);
            PrgSet.MIDIInName = MIn1.Ports[cb.SelectedIndex];

        }

        #region Collateral

        private void ToneBellControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion

        #region File Operations
        /// <summary>
        /// FileHelper decides the content: pad sets mean a layout that replaces the pads, settings
        /// alone mean program settings that replace PrgSet. A named file that fails to load shows
        /// an error, leaves the Recent list and changes nothing else; an empty name that fails
        /// starts a new layout and goes on.
        /// </summary>
        private void LoadFile(string filename)
        {
            var f1 = new FileHelper();
            double max_left = 0;
            double max_top = 0;


            // On success the old layout is cleared by NewFile before the name is recorded, since
            // NewFile resets CurrentFileName.
            if (f1.LoadFile(filename))
            {
                NewFile();


                AddToFileHistoryList(filename);

                CurrentFileName = filename;
                UpdateWindowTitle();
            }
            else
            {
                // Only a named file is reported; an empty name falls through to NewFile and then
                // to the settings path.
                if (filename.Length > 0)
                {
                    System.Windows.MessageBox.Show("Could not open file.", Title, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);

                    RemoveFromHistoryList(filename);

                    mnuRecent.DataContext = null;
                    mnuRecent.DataContext = this;

                    return;
                }

                // Leads into the same steps below that follow a successful load.
                NewFile();
            }

            // Layout branch: undo history, pads and modes are reset before the pads from the file
            // are added.
            if (f1.ChordPadSets != null)
            {
                ClearUndo();
                ChordPadMgr1.RemoveAllChordPads();

                chkEditMode.IsChecked = false;
                chkPositionMode.IsChecked = false;

                for (var i = 0; i < f1.ChordPadSets.Count; i++)
                {
                    if ((f1.ChordPadSets[i].Left + f1.ChordPadSets[i].Width) > max_left)
                        max_left = f1.ChordPadSets[i].Left + f1.ChordPadSets[i].Width;

                    if ((f1.ChordPadSets[i].Top + f1.ChordPadSets[i].Height) > max_top)
                        max_top = f1.ChordPadSets[i].Top + f1.ChordPadSets[i].Height;

                    ChordPadMgr1.AddChordPad(f1.ChordPadSets[i].Notes, f1.ChordPadSets[i]);
                    ChordPadMgr1.ChordPads[i].ChordName = f1.ChordPadSets[i].Name;
                }

                // Window, piano and instrument values are taken from the file's settings when it
                // holds any.
                if (f1.ProgramSet != null)
                {
                    // With KeepWinSize the window is not resized; the file's size goes into the
                    // fixed values, which SaveFile writes back, so the file keeps its own size.
                    if (PrgSet.KeepWinSize == true)
                    {
                        PrgSet.WidthFixed = f1.ProgramSet.Width;
                        PrgSet.HeightFixed = f1.ProgramSet.Height;
                    }
                    else
                    {
                        Width = f1.ProgramSet.Width;
                        Height = f1.ProgramSet.Height;
                    }

                    // KeepWinLocation works the same way for the window position.
                    if (PrgSet.KeepWinLocation == true)
                    {
                        PrgSet.LeftFixed = f1.ProgramSet.Left;
                        PrgSet.TopFixed = f1.ProgramSet.Top;
                    }
                    else
                    {
                        Left = f1.ProgramSet.Left;
                        Top = f1.ProgramSet.Top;
                    }

                    // The fixed key count is applied first; it is recomputed from the pads once
                    // all have been added.
                    if (PrgSet.AutoPianoKeyCount)
                        PrgSet.PianoKeyCount = PrgSet.PianoKeyCountFixedVal;

                    // The file's instrument is always remembered; it is applied only with
                    // PrgChangePerFile, and SaveFile writes it back unchanged when that option is
                    // off.
                    PrgSet.InstrumentInFile = f1.ProgramSet.Instrument;

                    if (PrgSet.PrgChangePerFile == true)
                        PrgSet.Instrument = f1.ProgramSet.Instrument;

                    // The file's global octave and transpose replace the current ones, and the
                    // bindings are refreshed.
                    PrgSet.Octave = f1.ProgramSet.Octave;
                    PrgSet.Transpose = f1.ProgramSet.Transpose;
                    DataContext = null;
                    DataContext = this;
                }

                // A freshly loaded layout counts as saved.
                bolFileSaved = true;
                UpdateWindowTitle();
                // The piano gets at least four octaves: if CheckOctaveCount reports 6 from the
                // lowest note, 72 keys are used; if it reports 2, 48 keys.
                if (PrgSet.AutoPianoKeyCount)
                {
                    var min_key_count = Math.Max(4, ChordPadMgr1.CheckOctaveCount(Piano1.LowestNote)) * 12;
                    PrgSet.PianoKeyCount = min_key_count;
                }
            }
            else
            {
                // Settings branch: the loaded object becomes PrgSet as a whole, its file history
                // is rebuilt and its window geometry applied.
                if (f1.ProgramSet != null)
                {
                    PrgSet = f1.ProgramSet;
                    CreateFileHistory(PrgSet.FileHistory);
                    Width = PrgSet.Width;
                    Height = PrgSet.Height;
                    Left = PrgSet.Left;
                    Top = PrgSet.Top;

                    DataContext = null;
                    DataContext = this;
                }
            }

            // Both branches end with SetupCfg, which applies the current PrgSet to ports, piano
            // and pads.
            UpdateWindowTitle();
            SetupCfg();
            // With SelectLastPad the last pad becomes LastActivatedCP; with no pads that is -1.
            if (PrgSet.SelectLastPad == true)
                ChordPadMgr1.LastActivatedCP = ChordPadMgr1.ChordPads.Count - 1;

        }

        /// <summary>
        /// Saves program settings together with the current file history; Window_Closing calls it
        /// with an empty name and FileHelper chooses the place.
        /// </summary>
        private void SaveSettingFile(string filename)
        {
            var f1 = new FileHelper();

            PrgSet.FileHistory = GetFileHistory();
            f1.ProgramSet = PrgSet;

            f1.SaveFile(filename);
        }

        /// <summary>
        /// Writes a layout file from a clone of the settings, so the values written only to the
        /// file leave the live ones unchanged. The clone's history is emptied, so layout files
        /// carry no file history.
        /// </summary>
        private void SaveFile(string filename)
        {
            var f1 = new FileHelper();
            PrgSet.FileHistory = GetFileHistory();
            // A clone, so the file-only values below leave the live settings unchanged.
            f1.ProgramSet = (ProgramSettings)PrgSet.Clone();
            f1.ProgramSet.FileHistory.Clear();

            // Location and size come from the fixed values when the keep options are on, else from
            // the window as it is now.
            if (PrgSet.KeepWinLocation == true)
            {
                f1.ProgramSet.Left = PrgSet.LeftFixed;
                f1.ProgramSet.Top = PrgSet.TopFixed;
            }
            else
            {
                f1.ProgramSet.Left = this.Left;
                f1.ProgramSet.Top = this.Top;
            }

            if (PrgSet.KeepWinSize == true)
            {
                f1.ProgramSet.Width = PrgSet.WidthFixed;
                f1.ProgramSet.Height = PrgSet.HeightFixed;
            }
            else
            {
                f1.ProgramSet.Width = this.Width;
                f1.ProgramSet.Height = this.Height;
            }

            // With per-file program changes off, the instrument read from the file is written back
            // instead of the current one.
            if (PrgSet.PrgChangePerFile == false)
                f1.ProgramSet.Instrument = PrgSet.InstrumentInFile;

            // With automatic key count, the fixed value is written, as LoadFile first applies that
            // value too.
            if (PrgSet.AutoPianoKeyCount)
                f1.ProgramSet.PianoKeyCount = PrgSet.PianoKeyCountFixedVal;
            // The pad list comes from the live controls through GenerateCPList.
            f1.ChordPadSets = GenerateCPList();

            // The saved flag takes FileHelper's result; history, current name and title are
            // updated whatever that result is.
            bolFileSaved = f1.SaveFile(filename);

            AddToFileHistoryList(filename);
            CurrentFileName = filename;
            UpdateWindowTitle();
        }

        /// <summary>
        /// Returns true when nothing is unsaved, after a successful save, or when the user
        /// declines; false when the user chose Yes but no save happened; null on Cancel. Callers go
        /// on only on true.
        /// </summary>
        private bool? SaveFileOnDialog()
        {
            if (bolFileSaved == false)
            {
                // The default button is Cancel, so dismissing the prompt keeps the current layout.
                var dlg = System.Windows.MessageBox.Show("Do you want to save your file?", Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel, MessageBoxOptions.DefaultDesktopOnly);

                if (dlg == MessageBoxResult.Yes)
                {
                    if (CurrentFileName.Length > 0)
                    {
                        SaveFile(CurrentFileName);
                    }
                    else
                    {
                        // Closing the Save As dialog without a name leaves bolFileSaved false, so
                        // this method returns false.
                        SaveAsDialog();
                    }

                    if (bolFileSaved == false)
                        return false;
                }
                else if (dlg == MessageBoxResult.Cancel)
                {
                    return null;
                }
            }
            return true;
        }

        /// <summary>
        /// Resets the layout to an empty, saved, unnamed state: modes off, piano and pads cleared,
        /// undo emptied, octave and transpose at 0, breath play mode Normal.
        /// </summary>
        private void NewFile()
        {
            chkEditMode.IsChecked = false;
            chkPositionMode.IsChecked = false;
            Piano1.ResetSelectedNotes();
            Piano1.ResetTonebellStates(false);
            ClearChordPads();
            ClearUndo();

            valOctave.Value = 0;
            valTranspose.Value = 0;

            iSelectedChordPad = -1;
            iSelectedChordPadOld = -1;

            chkTransposeFrozen.IsChecked = false;

            // The color button takes the add button's background again.
            btnColor.Background = btnAddChord.Background;

            // Mode 2 is Normal in SwitchBreathPlayMode.
            SwitchBreathPlayMode(2);

            bolFileSaved = true;
            CurrentFileName = "";
            UpdateWindowTitle();
        }

        /// <summary>
        /// An unsaved layout saved as set.midikeys.xml gives a title of "*set - " followed by the
        /// default title; with no file only the default title, plus the star when unsaved, is
        /// shown.
        /// </summary>
        private void UpdateWindowTitle()
        {
            var wintitle = (bolFileSaved == false) ? "*" : "";

            if (CurrentFileName.Length > 0)
                wintitle += Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(CurrentFileName)) + " - ";

            wintitle += DefaultWindowTitle;

            Title = wintitle;
        }
        #endregion


        /// <summary>
        /// Applies PrgSet to every consumer: ports by name, instrument list and selection, second
        /// output, pad manager options and colors, piano key count and curve, gamepad and per-pad
        /// defaults.
        /// </summary>
        private void SetupCfg()
        {
            // IndexOf gives -1 when a stored port name is no longer listed.
            var outNum = OutPortsDropdown.Items.IndexOf(PrgSet.MIDIOutName);
            var inNum = InPortsDropdown.Items.IndexOf(PrgSet.MIDIInName);
            // Read before FillInstList rebuilds the list, since
            // InstrumentDropdown_SelectionChanged writes the combo's index into PrgSet.Instrument
            // whenever the selection changes.
            var instNum = PrgSet.Instrument;

            // Without a remembered output, the first device whose name contains "GS" is used. If
            // none matches, the index stays -1 and no output is opened.
            if (outNum == -1)
                for (int i = 0; i < OutPortsDropdown.Items.Count; i++)
                    if ((OutPortsDropdown.Items[i] as string).Contains("GS"))
                    {
                        outNum = i;
                        break;
                    }
            OutPortsDropdown.SelectedIndex = outNum;

            // A missing input name leaves index -1, so no input port is opened.
            InPortsDropdown.SelectedIndex = inNum;

            FillInstList(PrgSet.ShowInstNumbers);

            // The second output is looked up by name in the same device list; when disabled it is
            // closed.
            if (PrgSet.MIDIOut2Enabled == true)
                MOut1.Open2(OutPortsDropdown.Items.IndexOf(PrgSet.MIDIOutName2));
            else
                MOut1.Close2();

            // Only indexes 0 to 128 are applied; anything else selects "- Off -".
            if ((instNum > -1) && (instNum < 129))
                InstrumentDropdown.SelectedIndex = instNum;
            else
                InstrumentDropdown.SelectedIndex = 0;

            ChordPadMgr1.Expo = PrgSet.ChordExpo;
            ChordPadMgr1.MouseOverTrigger = PrgSet.MouseOverTrigger;
            ChordPadMgr1.IgnoreClickInMouseOver = PrgSet.IgnoreClickInMouseOver;
            ChordPadMgr1.ChordPadPlacing = PrgSet.ChordPadPlacing;
            ChordPadMgr1.ResizeToSameSize = PrgSet.ResizeToSameSize;
            ChordPadMgr1.QueueIndicatorsVisible = PrgSet.QueueIndicatorsVisible;
            ChordPadMgr1.StopOtherChordsOnSel = PrgSet.StopOtherChordsOnSel;
            ChordPadMgr1.AltRandomMode = PrgSet.AltRandomMode;

            ChordPadMgr1.ColorNormAddL = PrgSet.ColorNormAddL;
            ChordPadMgr1.ColorActAddL = PrgSet.ColorActAddL;
            ChordPadMgr1.ColorSelAddL = PrgSet.ColorSelAddL;

            // The lightness settings were just copied, so all pad colors are recomputed.
            ChordPadMgr1.AdjustAllColors();

            // The key count is applied before the edited pad's chord is shown again.
            Piano1.KeyCount = PrgSet.PianoKeyCount;
            // The rebuilt keys have lost their marks; in edit mode the selected pad's chord goes back on.
            if (bolChordEditMode && (iSelectedChordPad != -1) && (iSelectedChordPad < ChordPadMgr1.ChordPads.Count))
                Piano1.SelectedNotes = ChordPadMgr1.ChordPads[iSelectedChordPad].ChordNotes;

            Piano1.Expo = PrgSet.KeyExpo;
            Piano1.Offset = PrgSet.KeyOffset;
            Piano1.MaxVelocity = PrgSet.KeyMaxVelocity;
            Piano1.NoteDuration = PrgSet.PianoNoteDuration;
            Piano1.NoteDurationEnabled = PrgSet.PianoNoteDurationEnabled;

            Piano1.Height = PrgSet.PianoHeight;

            Joy1.JoyIsEnabled = PrgSet.GamePadControl;

            if (ModKeyHeldAtStart == true)
            {
                ModKeyHeldAtStart = false;
            }


            // Per-pad defaults come after the manager settings, then the piano size menu is
            // matched to the new height.
            SetChordPadDefaults();
            UpdatePianoSizeMenu();

        }

        /// <summary>
        /// Applies the program-wide pad values to every pad in turn.
        /// </summary>
        private void SetChordPadDefaults()
        {
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                SetChordPadDefaults(i);
            }
        }

        /// <summary>
        /// An index outside the pad list is ignored. The setup is cloned, changed and assigned back
        /// as a whole rather than edited in place.
        /// </summary>
        private void SetChordPadDefaults(int cpNum)
        {
            if ((cpNum < 0) || (cpNum > (ChordPadMgr1.ChordPads.Count - 1)))
                return;

            // Each pad's edit flag follows the manager's move/resize mode, so pads added later
            // match the current mode.
            ChordPadMgr1.ChordPads[cpNum].EditModeEnabled = ChordPadMgr1.MoveResizeModeEnabled;

            var cps = (ChordPadSettings)ChordPadMgr1.ChordPads[cpNum].ChordPadSetup.Clone();
            cps.NoteDuration = PrgSet.NoteDuration;
            cps.NoteDurationEnabled = PrgSet.NoteDurationEnabled;
            cps.NoteDurationEndless = PrgSet.NoteDurationEndless;
            cps.ChordNotesVisible = PrgSet.ChordNotesVisible;
            cps.ChordNameFontSize = PrgSet.ChordNameFontSize;

            ChordPadMgr1.ChordPads[cpNum].ChordPadSetup = cps;
            // Velocity curve values and indicator settings are copied onto the pad control itself,
            // not into its setup.
            ChordPadMgr1.ChordPads[cpNum].Offset = PrgSet.ChordOffset;
            ChordPadMgr1.ChordPads[cpNum].Expo = PrgSet.ChordExpo;
            ChordPadMgr1.ChordPads[cpNum].MaxVelocity = PrgSet.ChordMaxVelocity;
            ChordPadMgr1.ChordPads[cpNum].CCValVisible = PrgSet.CCValVisible;
            ChordPadMgr1.ChordPads[cpNum].CCNumVisible = PrgSet.CCNumVisible;
            ChordPadMgr1.ChordPads[cpNum].IndicatorSize = PrgSet.IndicatorSize;
        }

        #region Dialogs
        /// <summary>
        /// A declined or failed save prompt cancels the close. Otherwise fullscreen is left, pad
        /// states are reset and the program settings are written before the application shuts down.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (SaveFileOnDialog() != true)
            {
                e.Cancel = true;
                return;
            }

            SetMaximized(false);

            ChordPadMgr1.ResetChordPadStates(false, true, false);

            SaveSettingFile("");

            System.Windows.Application.Current.Shutdown();
        }

        private void Window_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds a pad from the piano's selected notes, from new settings or a clone of
        /// sourceSettings. Size and color are inherited from the last selected pad when
        /// PadInheritsSettings is on and that index is valid, else the default size is used; an
        /// empty name keeps the settings' name.
        /// </summary>
        private void AddChordPad(string cp_name, bool findsAutoPos, ChordPadSettings sourceSettings = null)
        {
            var sel_notes = Piano1.SelectedNotes;

            // LastSelectedCP may be -1 or stale, so it is range-checked before use.
            var cp_det = ChordPadMgr1.LastSelectedCP;

            ChordPadSettings cp;

            if (sourceSettings == null)
                cp = new ChordPadSettings();
            else
                cp = (ChordPadSettings)sourceSettings.Clone();
            cp.Notes = sel_notes;

            if ((cp_det != -1) && (cp_det < ChordPadMgr1.ChordPads.Count) && PrgSet.PadInheritsSettings)
            {
                cp.Width = ChordPadMgr1.ChordPads[cp_det].Width;
                cp.Height = ChordPadMgr1.ChordPads[cp_det].Height;
                cp.ColorID = ChordPadMgr1.ChordPads[cp_det].ChordPadSetup.ColorID;

            }
            else
            {
                cp.Width = PrgSet.ChordPadWidth;
                cp.Height = PrgSet.ChordPadHeight;

            }

            if (cp_name.Length > 0)
                cp.Name = cp_name;

            // The new pad is taken to be the last in the list, where SetChordPadDefaults then
            // applies the program values.
            ChordPadMgr1.AddChordPad(sel_notes, cp, findsAutoPos);

            SetChordPadDefaults(ChordPadMgr1.ChordPads.Count - 1);
        }

        /// <summary>
        /// Takes a snapshot, then adds a pad named after the new count (with 3 pads it is "4"),
        /// makes it the only selected and edited pad and switches edit mode on.
        /// </summary>
        private void BtnAddChord_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Add chord");
            bolFileSaved = false;
            UpdateWindowTitle();
            Piano1.ResetSelectedNotes();
            // Pad states are reset before the new pad is added.
            ChordPadMgr1.ResetChordPadStates(true, true, false);
            // When no pad is being edited, the last existing pad is marked selected before the new
            // one is added.
            if ((ChordPadMgr1.ChordPads.Count > 0) && (iSelectedChordPad == -1))
                ChordPadMgr1.ChordPads[ChordPadMgr1.ChordPads.Count - 1].Selected = true;
            AddChordPad($"{ChordPadMgr1.ChordPads.Count + 1}", true);
            iSelectedChordPadOld = iSelectedChordPad;
            iSelectedChordPad = ChordPadMgr1.ChordPads.Count - 1;
            Piano1.MultiSelectMode = true;
            ChordPadMgr1.ChordPads[iSelectedChordPad].Selected = true;
            // DeselectChordPads is given the new index, so that pad stays selected while the
            // others are cleared.
            ChordPadMgr1.DeselectChordPads(iSelectedChordPad);
            ChordPadMgr1.LastActivatedCP = iSelectedChordPad;
            txtChordName.Text = ChordPadMgr1.ChordPads[iSelectedChordPad].ChordName;
            // The channel label uses menu item channel + 1, as item 0 is "Default".
            txtChordMIDIChannel.Text = (ChannelMenu.Items[ChordPadMgr1.ChordPads[iSelectedChordPad].Channel + 1] as MenuItem).Header as string;
            // Switching edit mode on runs ChkEditMode_Checked, which loads the new pad into the
            // piano.
            chkEditMode.IsChecked = true;




        }

        /// <summary>
        /// Works only in edit mode with a valid edited pad. The piano shows the edited pad's notes,
        /// the manager duplicates the selection, and the last pad in the list becomes the edited
        /// one.
        /// </summary>
        private void BtnDuplicateChord_Click(object sender, RoutedEventArgs e)
        {
            if ((iSelectedChordPad == -1) || (iSelectedChordPad > (ChordPadMgr1.ChordPads.Count - 1)))
                return;

            if (bolChordEditMode == false)
                return;
            StoreUndo(ref UndoList, "Duplicate Chord");
            bolFileSaved = false;
            UpdateWindowTitle();
            Piano1.ResetSelectedNotes();

            Piano1.MultiSelectMode = true;
            Piano1.SelectedNotes = ChordPadMgr1.ChordPads[iSelectedChordPad].ChordNotes;
            ChordPadMgr1.DuplicateSelected();
            SetChordPadDefaults();
            iSelectedChordPadOld = iSelectedChordPad;
            iSelectedChordPad = ChordPadMgr1.ChordPads.Count - 1;
            chkEditMode.IsChecked = true;
        }

        /// <summary>
        /// Starts an empty layout only after the save prompt allows it.
        /// </summary>
        private void MnuNew_Click(object sender, RoutedEventArgs e)
        {
            if (SaveFileOnDialog() != true)
                return;

            NewFile();

        }

        /// <summary>
        /// Clears piano marks and all pads and forgets the edited pad; the undo history is left
        /// alone.
        /// </summary>
        private void ClearChordPads()
        {
            Piano1.ResetSelectedNotes();
            Piano1.ResetTonebellStates(false);
            ChordPadMgr1.RemoveAllChordPads();
            iSelectedChordPad = -1;
            iSelectedChordPadOld = -1;
        }

        /// <summary>
        /// Opens a file only after the save prompt allows it; the dialog starts in the user folder,
        /// which CheckUserFolder is asked to provide first.
        /// </summary>
        private void MnuLoad_Click(object sender, RoutedEventArgs e)
        {
            if (SaveFileOnDialog() != true)
                return;

            var dlg = new Microsoft.Win32.OpenFileDialog();
            FileHelper.CheckUserFolder();
            dlg.InitialDirectory = FileHelper.UserFolderPath;
            dlg.CheckFileExists = true;
            dlg.DefaultExt = ".midikeys.xml";
            dlg.Filter = "XML Files (.xml)|*.xml|MIDIKeyboard settings (.midikeys.xml)|*.midikeys.xml|All files(*.*)|*.*";

            var result = dlg.ShowDialog();

            if (result == true)
                LoadFile(dlg.FileName);

        }

        /// <summary>
        /// A layout without a file name goes through the Save As dialog.
        /// </summary>
        private void MnuSave_Click(object sender, RoutedEventArgs e)
        {
            if (CurrentFileName.Length > 0)
            {
                SaveFile(CurrentFileName);
            }
            else
            {
                SaveAsDialog();
            }
        }

        private void MnuSaveAs_Click(object sender, RoutedEventArgs e)
        {
            SaveAsDialog();
        }

        /// <summary>
        /// Returns the dialog's result; the suggested name is the current file's name without its
        /// folder, and an empty name suggests none.
        /// </summary>
        private bool? SaveAsDialog()
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            FileHelper.CheckUserFolder();
            dlg.InitialDirectory = FileHelper.UserFolderPath;
            dlg.FileName = Path.GetFileName(CurrentFileName);
            dlg.DefaultExt = ".midikeys.xml";
            dlg.Filter = "MIDIKeyboard settings (.midikeys.xml)|*.midikeys.xml|XML Files (.xml)|*.xml|All files(*.*)|*.*";

            var result = dlg.ShowDialog();

            if (result == true)
                SaveFile(dlg.FileName);

            return result;
        }

        /// <summary>
        /// Shows the edit panel and turns on multi-select on piano and pads. The last activated pad
        /// is selected, the selection event refreshes the panel checkboxes, and the first selected
        /// pad becomes the edited one with its notes on the piano.
        /// </summary>
        private void ChkEditMode_Checked(object sender, RoutedEventArgs e)
        {
            EditChordPanel.Visibility = Visibility.Visible;
            Piano1.MultiSelectMode = true;
            ChordPadMgr1.MultiSelectEnabled = true;
            bolChordEditMode = true;

            // LastActivatedCP is checked against -1 and the pad count before use.
            if (ChordPadMgr1.LastActivatedCP != -1)
                if (ChordPadMgr1.LastActivatedCP < ChordPadMgr1.ChordPads.Count)
                    ChordPadMgr1.ChordPads[ChordPadMgr1.LastActivatedCP].Selected = true;
            ChordPadMgr1.InvokeSelectionChange();

            // If no pad is selected, iSelectedChordPad keeps its previous value.
            for (var i = 0; i < ChordPadMgr1.ChordPads.Count; ++i)
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    iSelectedChordPad = i;
                    break;
                }

            if ((iSelectedChordPad != -1) && (iSelectedChordPad < ChordPadMgr1.ChordPads.Count))
                Piano1.SelectedNotes = ChordPadMgr1.ChordPads[iSelectedChordPad].ChordNotes;
        }

        /// <summary>
        /// Hides the edit panel and ends multi-select. Pads stay selected only while move/resize
        /// mode is on.
        /// </summary>
        private void ChkEditMode_Unchecked(object sender, RoutedEventArgs e)
        {
            EditChordPanel.Visibility = Visibility.Collapsed;
            Piano1.MultiSelectMode = false;
            ChordPadMgr1.MultiSelectEnabled = false;
            bolChordEditMode = false;

            if (ChordPadMgr1.MoveResizeModeEnabled != true)
                ChordPadMgr1.DeselectChordPads(-1);

            // Edit mode no longer has an edited pad.
            iSelectedChordPad = -1;
            iSelectedChordPadOld = -1;

            if ((iSelectedChordPad != -1) && (iSelectedChordPad < ChordPadMgr1.ChordPads.Count))
                Piano1.SelectedNotes = ChordPadMgr1.ChordPads[iSelectedChordPad].ChordNotes;

            // The name box is emptied; TxtChordName_TextChanged ignores this because edit mode is
            // already off.
            txtChordName.Clear();
        }

        /// <summary>
        /// Move/resize mode only switches the manager flag and its panel.
        /// </summary>
        private void ChkPositionMode_Checked(object sender, RoutedEventArgs e)
        {
            ChordPadMgr1.MoveResizeModeEnabled = true;
            MoveChordPanel.Visibility = Visibility.Visible;
        }

        private void ChkPositionMode_Unchecked(object sender, RoutedEventArgs e)
        {
            ChordPadMgr1.MoveResizeModeEnabled = false;
            MoveChordPanel.Visibility = Visibility.Collapsed;

            // Leaving move mode deselects the pads unless edit mode still uses the selection.
            if (bolChordEditMode != true)
                ChordPadMgr1.DeselectChordPads(-1);
        }

        /// <summary>
        /// Shifts the notes of every selected pad, and only in edit mode. All notes are checked
        /// first; if any would leave 0 to 127 or the piano's range, no pad changes. With LowestNote
        /// 36 and KeyCount 48 the highest key is 83, so a note 80 raised by 12 to 92 stops the
        /// whole move.
        /// </summary>
        private void TransposeChords(int Halftones)
        {
            if (bolChordEditMode == false)
                return;

            var notelist = new List<int>();

            #region test if any layout error occures
            for (int j = 0; j < ChordPadMgr1.ChordPads.Count; j++)
            {
                if (ChordPadMgr1.ChordPads[j].Selected == true)
                {
                    for (int i = 0; i < ChordPadMgr1.ChordPads[j].ChordNotes.Count; i++)
                    {
                        if (ChordPadMgr1.ChordPads[j].ChordNotes[i] + Halftones > 127)
                            return;

                        if (ChordPadMgr1.ChordPads[j].ChordNotes[i] + Halftones < 0)
                            return;

                        // LowestNote + KeyCount - 1 is the piano's highest key.
                        if (ChordPadMgr1.ChordPads[j].ChordNotes[i] + Halftones > Piano1.LowestNote + Piano1.KeyCount - 1)
                            return;

                        if (ChordPadMgr1.ChordPads[j].ChordNotes[i] + Halftones < Piano1.LowestNote)
                            return;

                    }
                }
            }
            #endregion


            for (int j = 0; j < ChordPadMgr1.ChordPads.Count; j++)
            {
                if (ChordPadMgr1.ChordPads[j].Selected == true)
                {
                    // A new list is built for each pad and assigned as a whole.
                    notelist = new List<int>();
                    for (int i = 0; i < ChordPadMgr1.ChordPads[j].ChordNotes.Count; i++)
                    {
                        notelist.Add(ChordPadMgr1.ChordPads[j].ChordNotes[i] + Halftones);
                    }

                    ChordPadMgr1.ChordPads[j].ChordNotes = notelist;
                    // The edited pad's new notes are shown on the piano.
                    if (j == iSelectedChordPad)
                    {
                        Piano1.ResetTonebellStates(false);
                        Piano1.SelectedNotes = notelist;
                    }
                }

            }
        }



        /// <summary>
        /// Removes every selected pad, working from the highest index down so removals do not shift
        /// pads still to be visited.
        /// </summary>
        private void BtnDelChord_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Delete Chord(s)");

            if (!bolChordEditMode)
                return;
            bolFileSaved = false;
            UpdateWindowTitle();

            for (var i = ChordPadMgr1.ChordPads.Count - 1; i > -1; --i)
                if (ChordPadMgr1.ChordPads[i].Selected)
                {
                    // Removing the edited pad clears the piano, the name box and the edited index.
                    if (i == iSelectedChordPad)
                    {
                        Piano1.ResetSelectedNotes();
                        txtChordName.Clear();

                        iSelectedChordPad = -1;
                        iSelectedChordPadOld = -1;
                    }
                    else if (i < iSelectedChordPad)
                        iSelectedChordPad--;

                    // When pads below the edited one are removed it moves down: edited pad 5 with
                    // pads 2 and 3 removed ends at 3.
                    ChordPadMgr1.RemoveChordPad(i);
                }
        }

        /// <summary>
        /// Raises selected pads by one octave through TransposeChords, whose range rules may leave
        /// them unchanged.
        /// </summary>
        private void BtnOctaveUp_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Chord Octave Up");

            TransposeChords(12);

            bolFileSaved = false;
            UpdateWindowTitle();
        }

        /// <summary>
        /// Lowers selected pads by one octave through TransposeChords.
        /// </summary>
        private void BtnOctaveDown_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Chord Octave Down");
            TransposeChords(-12);

            bolFileSaved = false;
            UpdateWindowTitle();
        }

        #endregion

        private void ChordPadMgr1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }



        /// <summary>
        /// Once start-up is over, every window size change is stored in PrgSet.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (bolStartup == true)
                return;

            PrgSet.Width = this.Width;
            PrgSet.Height = this.Height;

        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (bolStartup == true)
                return;

            // A position of -32000 on both axes is not stored.
            if ((Left == -32000) && (Top == -32000))
                return;

            PrgSet.Left = this.Left;
            PrgSet.Top = this.Top;
        }
        #region Float Dialog Windows
        private void btnOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions();
        }

        private void MnuOptions_Click(object sender, RoutedEventArgs e)
        {
            ShowOptions();

        }

        /// <summary>
        /// Topmost is lifted while the modal dialog is open and restored after. The dialog edits a
        /// clone; on OK a clone of its result becomes PrgSet and SetupCfg applies it, while Cancel
        /// leaves PrgSet untouched.
        /// </summary>
        private void ShowOptions()
        {
            var topmost = this.Topmost;

            this.Topmost = false;

            var opt1 = new OptionsDialog();
            // The port combo is filled first, so the PrgSet setter can select MIDIOutName2 in it.
            opt1.OutPortsDropdown2.ItemsSource = OutPortsDropdown.Items;
            opt1.PrgSet = (ProgramSettings)PrgSet.Clone();
            opt1.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            opt1.Owner = this;

            // The same first-match fallback as in SetupCfg, used for the second output when no
            // stored name was found.
            if (opt1.OutPortsDropdown2.SelectedIndex == -1)
                for (int i = 0; i < opt1.OutPortsDropdown2.Items.Count; i++)
                    if ((opt1.OutPortsDropdown2.Items[i] as string).Contains("GS"))
                    {
                        opt1.OutPortsDropdown2.SelectedIndex = i;
                        break;
                    }


            // The note request handler is attached only while the dialog is shown and removed
            // afterwards.
            opt1.RequestNote += Opt1_RequestNote;

            if (opt1.ShowDialog() == true)
            {
                PrgSet = (ProgramSettings)opt1.PrgSet.Clone();
                DataContext = null;
                DataContext = this;
                SetupCfg();
            }

            opt1.RequestNote -= Opt1_RequestNote;
            this.Topmost = topmost;
        }

        /// <summary>
        /// The dialog receives the control it asked about and the last MIDI note-on number plus
        /// one.
        /// </summary>
        private void Opt1_RequestNote(object sender, NoteRequestArgs e)
        {
            (sender as OptionsDialog).SetCtrlNote(e.NoteCtrl, iLastPlayedNote + 1);
        }

        private void ShowAbout()
        {
            var topmost = this.Topmost;

            this.Topmost = false;

            var abt1 = new AboutDialog()
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = this
            };
            abt1.ShowDialog();
            this.Topmost = topmost;
        }
        #endregion


        private void ChkKeyVelocity_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void ChkKeyVelocity_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The new name goes to the edited pad as it is typed, only in edit mode with a valid
        /// edited pad, and marks the rename for the undo history.
        /// </summary>
        private void TxtChordName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (iSelectedChordPad == -1)
                return;
            if (iSelectedChordPad >= ChordPadMgr1.ChordPads.Count)
                return;
            if (bolChordEditMode == false)
                return;

            chordNameChanged = true;
            ChordPadMgr1.ChordPads[iSelectedChordPad].ChordName = txtChordName.Text;
        }

        /// <summary>
        /// Return writes the name again and takes keyboard focus away from the box.
        /// </summary>
        private void TxtChordName_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (iSelectedChordPad == -1)
                    return;
                if (iSelectedChordPad >= ChordPadMgr1.ChordPads.Count)
                    return;
                if (bolChordEditMode == false)
                    return;

                ChordPadMgr1.ChordPads[iSelectedChordPad].ChordName = txtChordName.Text;
                System.Windows.Input.Keyboard.ClearFocus();
            }
        }

        private void MnuExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MnuUndo_Click(object sender, RoutedEventArgs e)
        {
            RestoreUndo();
        }

        private void MnuRedo_Click(object sender, RoutedEventArgs e)
        {
            RestoreRedo();
        }

        /// <summary>
        /// Menu tags "1" to "3" pick a height from PianoSizes; any other tag keeps the current
        /// height.
        /// </summary>
        private void MnuPianoSize_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as MenuItem).Tag as string;
            switch (tag)
            {
                case "1":
                    PrgSet.PianoHeight = PianoSizes[0];
                    break;
                case "2":
                    PrgSet.PianoHeight = PianoSizes[1];
                    break;
                case "3":
                    PrgSet.PianoHeight = PianoSizes[2];
                    break;
            }

            Piano1.Height = PrgSet.PianoHeight;

            UpdatePianoSizeMenu();
        }

        /// <summary>
        /// Checks the item whose size equals the piano height exactly; any other height leaves all
        /// three unchecked.
        /// </summary>
        private void UpdatePianoSizeMenu()
        {
            mnuPianoS.IsChecked = false;
            mnuPianoN.IsChecked = false;
            mnuPianoB.IsChecked = false;

            if (Piano1.Height == PianoSizes[0])
            {
                mnuPianoS.IsChecked = true;
                return;
            }

            if (Piano1.Height == PianoSizes[1])
            {
                mnuPianoN.IsChecked = true;
                return;
            }

            if (Piano1.Height == PianoSizes[2])
            {
                mnuPianoB.IsChecked = true;
                return;
            }
        }

        /// <summary>
        /// One item per color, drawn in that color; the Tag carries the color ID parsed in
        /// ColorMenuItem_Click.
        /// </summary>
        private void SetupColorMenu()
        {
            for (int i = 0; i < ColorHelp.ColorDataList.Count; i++)
            {
                var cm = new MenuItem()
                {
                    Header = ColorHelp.ColorDataList[i].Name,
                    Height = 25,
                    Background = new SolidColorBrush(ColorHelp.ColorDataList[i].Normal1),
                    Foreground = new SolidColorBrush(ColorHelp.ColorDataList[i].TextColor),
                    Tag = ColorHelp.ColorDataList[i].ColorID,
                };

                cm.Click += ColorMenuItem_Click;

                ColorMenu.Items.Add(cm);
            }

        }

        /// <summary>
        /// Item 0 "Default" has Tag -1, then channels 0 to 15 follow labeled "Ch.: 01" to "Ch.:
        /// 16", so each item's index is its tag plus one. Colors come from the window resources
        /// fgColor and bgColor.
        /// </summary>
        private void SetupChannelMenu()
        {
            var mi = new MenuItem();
            var fg = new SolidColorBrush((System.Windows.Media.Color)FindResource("fgColor"));
            var bg = new SolidColorBrush((System.Windows.Media.Color)FindResource("bgColor"));
            ChannelMenu.Background = bg;

            mi.Header = "Default";
            mi.BorderThickness = new Thickness(0.0d);

            mi.Foreground = fg;
            mi.Background = bg;
            mi.Tag = -1;
            mi.Click += ChannelMenuItem_Click;
            ChannelMenu.Items.Add(mi);
            for (int i = 0; i < 16; i++)
            {
                var cm = new MenuItem()
                {
                    BorderThickness = new Thickness(0.0d),
                    Header = $"Ch.: {(i + 1):00}",
                    Foreground = fg,
                    Background = bg,
                    Tag = i
                };

                cm.Click += ChannelMenuItem_Click;
                ChannelMenu.Items.Add(cm);
            }
        }

        /// <summary>
        /// Takes a snapshot, shows the chosen channel and writes it into every selected pad's
        /// setup; the Default item writes -1, which the MIDI handlers treat as the default channel.
        /// </summary>
        private void ChannelMenuItem_Click(object sender, RoutedEventArgs e)
        {

            StoreUndo(ref UndoList, "Chord MIDI Channel");
            bolFileSaved = false;
            UpdateWindowTitle();
            var cp = int.Parse((sender as MenuItem).Tag.ToString());
            // Tag + 1 finds the item: Tag -1 maps to item 0, "Default".
            var hd = ChannelMenu.Items[cp + 1] as MenuItem;
            txtChordMIDIChannel.Text = hd.Header.ToString();

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cpi = ChordPadMgr1.ChordPads[i];
                if (cpi.Selected)
                {
                    cpi.ChordPadSetup.Channel = cp;
                }
            }
        }

        /// <summary>
        /// Takes a snapshot, paints the color button with a vertical gradient from the color's two
        /// normal shades, and applies the color to every selected pad through the manager.
        /// </summary>
        private void ColorMenuItem_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Chord Color Change");
            bolFileSaved = false;
            UpdateWindowTitle();
            var cp = int.Parse((sender as MenuItem).Tag.ToString());
            btnColor.Background = new LinearGradientBrush(ColorHelp.GetColor(cp).Normal1, ColorHelp.GetColor(cp).Normal2, new System.Windows.Point(0.0d, 0.0d), new System.Windows.Point(0.0d, 1.0d));
            btnColor.Background = new LinearGradientBrush(ColorHelp.GetColor(cp).Normal1, ColorHelp.GetColor(cp).Normal2, new System.Windows.Point(0.0d, 0.0d), new System.Windows.Point(0.0d, 1.0d));
            btnColor.Foreground = new SolidColorBrush(ColorHelp.GetColor(cp).TextColor);

            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cpi = ChordPadMgr1.ChordPads[i];
                if (cpi.Selected)
                {
                    ChordPadMgr1.SetColor(cp, ref cpi);
                }

            }
        }

        /// <summary>
        /// The color menu opens at the clicked button.
        /// </summary>
        private void btnColor_Click(object sender, RoutedEventArgs e)
        {
            ColorMenu.PlacementTarget = (sender as Button);
            ColorMenu.IsOpen = true;
        }

        private void MnuAbout_Click(object sender, RoutedEventArgs e)
        {

            ShowAbout();
        }



        /// <summary>
        /// The channel menu opens at the clicked button.
        /// </summary>
        private void btnChannel_Click(object sender, RoutedEventArgs e)
        {
            ChannelMenu.PlacementTarget = (sender as Button);
            ChannelMenu.IsOpen = true;
        }
        #region EventHandlers


        /// <summary>
        /// Octave and transpose values are passed to the piano as whole numbers.
        /// </summary>
        private void ValOctave_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as ValueEntryControl;
            Piano1.Octave = (int)val1.Value;
        }

        private void ValTranspose_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as ValueEntryControl;
            Piano1.Transpose = (int)val1.Value;
        }

        /// <summary>
        /// Breath curve values go straight into MVelo.
        /// </summary>
        private void ExpoSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as Slider;
            MVelo.Expo = val1.Value;
        }

        private void ThresholdSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as Slider;
            MVelo.Threshold = (int)val1.Value;
        }

        private void BreathOffsetSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as Slider;
            MVelo.Offset = (int)val1.Value;
        }

        private void BreathMaxVelocitySlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as Slider;
            MVelo.MaxVelocity = (int)val1.Value;
        }

        private void valDefaultVelocity_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as ValueEntryControl;
            MVelo.DefaultVelocity = (int)val1.Value;
        }

        /// <summary>
        /// Shared by the program option checkboxes: the mouse-over flag and the per-pad defaults
        /// are applied again. Pad states are reset unless both note duration and endless duration
        /// are on, and the endless box is enabled only with note duration on.
        /// </summary>
        private void chkPrgSetting_Change(object sender, RoutedEventArgs e)

        {
            ChordPadMgr1.MouseOverTrigger = chkMouseOverTrigger.IsChecked == true;
            SetChordPadDefaults();
            if ((PrgSet.NoteDurationEndless != true) || (PrgSet.NoteDurationEnabled != true))
                ChordPadMgr1.ResetChordPadStates(false, true, true);

            if (chkNoteDuration.IsChecked == true)
                chkNoteDurationEndless.IsEnabled = true;
            else
                chkNoteDurationEndless.IsEnabled = false;
        }

        /// <summary>
        /// A new note duration is copied into every pad.
        /// </summary>
        private void valNoteDuration_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            SetChordPadDefaults();
        }

        /// <summary>
        /// The chord curve value goes to the manager; SetChordPadDefaults also copies the program's
        /// ChordExpo onto each pad.
        /// </summary>
        private void ChordExpoSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as Slider;
            ChordPadMgr1.Expo = val1.Value;
        }

        private void ChordVeloSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// This slider sets MVelo's default velocity, as valDefaultVelocity does.
        /// </summary>
        private void BreathVeloSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            var val1 = sender as Slider;
            MVelo.DefaultVelocity = (int)val1.Value;
        }

        /// <summary>
        /// A fixed breath velocity shows the velocity panel and hides the curve panel;
        /// SetupControlVisibility makes that choice.
        /// </summary>
        private void chkBreathVeloFixed_Checked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            MVelo.VelocityFixed = (bool)cb.IsChecked;
            SetupControlVisibility();
        }

        private void chkBreathVeloFixed_Unchecked(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            MVelo.VelocityFixed = (bool)cb.IsChecked;
            SetupControlVisibility();
        }

        /// <summary>
        /// Runs on every layout pass, so the panels always match the checkbox.
        /// </summary>
        private void chkBreathVeloFixed_LayoutUpdated(object sender, EventArgs e)
        {
            SetupControlVisibility();
        }

        private void SetupControlVisibility()
        {
            if (chkBreathVeloFixed.IsChecked == true)
            {
                BreathVeloPanel.Visibility = Visibility.Visible;
                BreathExpoPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                BreathVeloPanel.Visibility = Visibility.Collapsed;
                BreathExpoPanel.Visibility = Visibility.Visible;
            }

        }

        private void chkChordVeloFixed_Checked(object sender, RoutedEventArgs e)
        {
            SetupControlVisibility();
        }

        private void chkChordVeloFixed_Unchecked(object sender, RoutedEventArgs e)
        {
            SetupControlVisibility();
        }

        /// <summary>
        /// Double-click puts back the value from a fresh ProgramSettings, the program's default.
        /// </summary>
        private void ExpoSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var prg1 = new ProgramSettings();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                BreathExpoSlider.Value = prg1.BreathExpo;
            }

        }

        private void BreathOffsetSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var prg1 = new ProgramSettings();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                BreathOffsetSlider.Value = prg1.BreathOffset;
            }
        }

        private void BreathMaxVelocitySlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var prg1 = new ProgramSettings();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                BreathMaxVelocitySlider.Value = prg1.BreathMaxVelocity;
            }
        }

        private void ThresholdSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var prg1 = new ProgramSettings();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ThresholdSlider.Value = prg1.BreathThreshold;
            }
        }

        private void BreathVeloSlider_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var prg1 = new ProgramSettings();
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                BreathVeloSlider.Value = prg1.BreathVelo;
            }
        }

        /// <summary>
        /// A left double-click on the curve sets the trigger value back to zero.
        /// </summary>
        private void Cur1_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                ResetTriggerCC();
            }
        }

        /// <summary>
        /// Index 0 is "- Off -" and sends nothing; index k sends program k - 1, so index 1 sends
        /// program 0.
        /// </summary>
        private void InstrumentDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var w1 = sender as System.Windows.Controls.ComboBox;
            PrgSet.Instrument = w1.SelectedIndex;

            if ((PrgSet.Instrument > 0) && (PrgSet.Instrument < 129))
                MOut1.ProgramChange(PrgSet.Channel, PrgSet.Instrument - 1);
        }

        private void chkTransposeFrozen_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chkTransposeFrozen_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Click fires only on user clicks, not when SelectionChanged sets IsChecked, so only real
        /// changes take a snapshot. Every selected pad stores the current global transpose and
        /// octave, and the checkbox sets whether they are used.
        /// </summary>
        private void chkTransposeFrozen_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Freeze Transpose");
            bolFileSaved = false;
            UpdateWindowTitle();

            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.Transpose = PrgSet.Transpose;
                    cp.ChordPadSetup.Octave = PrgSet.Octave;
                    cp.ChordPadSetup.TransposeFrozen = (bool)(w.IsChecked);
                }
            }
        }

        private void chkSendSustain_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chkSendSustain_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sets the sustain flag on every selected pad after a snapshot.
        /// </summary>
        private void chkSendSustain_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Chord Sustain Mode");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.SendSustainCC = (bool)(w.IsChecked);
                }
            }
        }

        /// <summary>
        /// Sets the ignore-queue flag on every selected pad after a snapshot.
        /// </summary>
        private void chkIgnoreQ_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Chord Ignore queue");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.IgnoreQueue = (bool)(w.IsChecked);
                }
            }
        }
        #endregion



        #region KeyboardTriggering
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }


        /// <summary>
        /// F8 and F11 toggle their modes always. The trigger keys need PCKeyboardControl, are
        /// ignored in edit mode so typing does not play pads, and work only while no key holds a
        /// trigger: 1 to 5 press Next, Prev, Play, Skip and Random.
        /// </summary>
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.F8:
                    chkChordPadOnly.IsChecked = !chkChordPadOnly.IsChecked;
                    break;
                case System.Windows.Input.Key.F11:
                    chkFullScreenWin.IsChecked = !chkFullScreenWin.IsChecked;
                    break;

            }

            if (!PrgSet.PCKeyboardControl)
                return;

            if (bolChordEditMode == true)
                return;

            if (bolIsKeyDown == true)
                return;

            switch (e.Key)
            {
                case Key.D1:
                    bolKeyControlled = true;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Next, false);
                    bolIsKeyDown = true;
                    break;

                case Key.D2:
                    bolKeyControlled = true;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Prev, false);
                    bolIsKeyDown = true;
                    break;

                case Key.D3:
                    bolKeyControlled = true;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Play, false);
                    bolIsKeyDown = true;
                    break;

                case Key.D4:
                    bolKeyControlled = true;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Skip, false);
                    bolIsKeyDown = true;
                    break;

                case Key.D5:
                    bolKeyControlled = true;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Random, false);
                    bolIsKeyDown = true;
                    break;

                // Keys 8 and 9 step the instrument and also set the held flag, so their release
                // calls TriggerUp like the trigger keys.
                case Key.D8:
                    if (InstrumentDropdown.SelectedIndex > 0)
                        InstrumentDropdown.SelectedIndex--;

                    bolIsKeyDown = true;
                    break;

                case Key.D9:
                    if (InstrumentDropdown.SelectedIndex < InstrumentDropdown.Items.Count - 1)
                        InstrumentDropdown.SelectedIndex++;

                    bolIsKeyDown = true;
                    break;

                // Escape leaves fullscreen only when the checks above have passed.
                case Key.Escape:
                    chkFullScreenWin.IsChecked = false;
                    break;

            }
        }

        /// <summary>
        /// Releasing any listed key ends the held trigger, whichever of them pressed it.
        /// </summary>
        private void Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (bolIsKeyDown == false)
                return;

            switch (e.Key)
            {
                case Key.D1:
                case Key.D2:
                case Key.D3:
                case Key.D4:
                case Key.D5:
                case Key.D8:
                case Key.D9:
                    ChordPadMgr1.TriggerUp();
                    bolKeyControlled = false;
                    bolIsKeyDown = false;
                    break;


            }
        }


        private void CheckTriggerUp(Key key)
        {
        }
        #endregion

        #region GamePad
        /// <summary>
        /// A press is a rising edge: the button's bit is set now and clear in the previous state.
        /// While nothing is held the first matching button wins and the method returns. While a
        /// trigger is held, releasing A, B, X or the left stick button calls TriggerUp; the flag is
        /// shared with the PC keys, so one blocks the other.
        /// </summary>
        private void Joy1_ButtonStateChange(object sender, ButtonEventArgs e)
        {
            if ((PrgSet.GamePadControl == false) && (GamepadState == ChordPadControl.IndicateMode.Off))
                return;

            if (bolIsKeyDown == false)
            {

                // With previous state 0 and current 4096 this counts as a press; a held button
                // with the bit set in both states is ignored.
                if (((e.ButtonState & 4096) > 0) && ((e.ButtonStateOld & 4096) == 0)) // A
                {
                    bolKeyControlled = true;

                    // A follows the breath play order: Random when that order is set, Next for any
                    // other order.
                    if (ChordPadMgr1.BreathPlayOrder == ChordPadManager.PlayOrder.Random)
                    {
                        GamepadState = ChordPadControl.IndicateMode.Random;
                        ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Random, false);
                    }
                    else
                    {
                        GamepadState = ChordPadControl.IndicateMode.Next;
                        ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Next, false);
                    }

                    bolIsKeyDown = true;
                    return;
                }
                else if (((e.ButtonState & 8192) > 0) && ((e.ButtonStateOld & 8192) == 0)) // B
                {
                    bolKeyControlled = true;
                    GamepadState = ChordPadControl.IndicateMode.Prev;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Prev, false);
                    bolIsKeyDown = true;
                    return;
                }
                else if (((e.ButtonState & 16384) > 0) && ((e.ButtonStateOld & 16384) == 0)) // X
                {
                    bolKeyControlled = true;
                    GamepadState = ChordPadControl.IndicateMode.Play;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Play, false);
                    bolIsKeyDown = true;
                    return;
                }
                else if (((e.ButtonState & 32768) > 0) && ((e.ButtonStateOld & 32768) == 0)) // Y
                {
                    // Y and the left stick button set the held state without marking the trigger
                    // as key controlled.
                    GamepadState = ChordPadControl.IndicateMode.Skip;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Skip, false);
                    bolIsKeyDown = true;
                    return;
                }
                else if (((e.ButtonState & 512) > 0) && ((e.ButtonStateOld & 512) == 0)) // LS
                {
                    GamepadState = ChordPadControl.IndicateMode.Random;
                    ChordPadMgr1.TriggerDown(ChordPadControl.IndicateMode.Random, false);
                    bolIsKeyDown = true;
                    return;
                }
                else if (((e.ButtonState & 0x0004) > 0) && ((e.ButtonStateOld & 0x0004) == 0))
                {
                    // These two buttons only step the instrument and hold no trigger, so no
                    // release handling follows them.
                    if (InstrumentDropdown.SelectedIndex > 0)
                        InstrumentDropdown.SelectedIndex--;
                    return;
                }
                else if (((e.ButtonState & 0x0008) > 0) && ((e.ButtonStateOld & 0x0008) == 0))
                {
                    if (InstrumentDropdown.SelectedIndex < InstrumentDropdown.Items.Count - 1)
                        InstrumentDropdown.SelectedIndex++;
                    return;
                }


            }
            else
            {

                // A falling edge, set before and clear now, on any of these four buttons ends the
                // trigger and clears both held flags.
                if (((e.ButtonStateOld & 4096) > 0) && ((e.ButtonState & 4096) == 0) ||
                  ((e.ButtonStateOld & 8192) > 0) && ((e.ButtonState & 8192) == 0) ||
                  ((e.ButtonStateOld & 16384) > 0) && ((e.ButtonState & 16384) == 0) ||
                  ((e.ButtonStateOld & 512) > 0) && ((e.ButtonState & 512) == 0))
                {
                    GamepadState = ChordPadControl.IndicateMode.Off;
                    ChordPadMgr1.TriggerUp();

                    bolIsKeyDown = false;
                    bolKeyControlled = false;
                }

                if (((e.ButtonStateOld & 32768) > 0) && ((e.ButtonState & 32768) == 0)) // Skip mode via ChordPad Indicators
                {
                    GamepadState = ChordPadControl.IndicateMode.Off;
                    bolIsKeyDown = false;
                }
            }
        }

        /// <summary>
        /// The checkbox switches gamepad reading on or off directly.
        /// </summary>
        private void chkGamepadControl_Click(object sender, RoutedEventArgs e)
        {
            var w = sender as System.Windows.Controls.CheckBox;
            Joy1.JoyIsEnabled = (bool)w.IsChecked;
        }

        #endregion

        private void btnSizeUp_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Every pad grows by a factor of 1.1: a width of 100 becomes 110.
        /// </summary>
        private void btnSizeUp_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StoreUndo(ref UndoList, "ChordPad Size+");
            bolFileSaved = false;
            UpdateWindowTitle();

            ChordPadMgr1.ResizeAllPads(1.1d);
        }

        /// <summary>
        /// Every pad shrinks by a factor of 0.9, so Size+ then Size- turns 100 into 110 and then
        /// 99.
        /// </summary>
        private void btnSizeDown_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StoreUndo(ref UndoList, "ChordPad Size-");
            bolFileSaved = false;
            UpdateWindowTitle();

            ChordPadMgr1.ResizeAllPads(0.9d);
        }






        #region HelpTexts

        /// <summary>
        /// Hovering a breath slider starts the curve display's help for that value.
        /// </summary>
        private void BreathOffsetSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            Cur1.StartInfoTimer(CurveDisplayControl.MFunct.Offset);
        }

        private void BreathExpoSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            Cur1.StartInfoTimer(CurveDisplayControl.MFunct.Expo);
        }

        private void BreathMaxVelocitySlider_MouseEnter(object sender, MouseEventArgs e)
        {
            Cur1.StartInfoTimer(CurveDisplayControl.MFunct.MaxVelocity);
        }

        private void ThresholdSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            Cur1.StartInfoTimer(CurveDisplayControl.MFunct.Threshold);
        }

        private void BreathVeloSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            Cur1.StartInfoTimer(CurveDisplayControl.MFunct.Velocity);
        }

        /// <summary>
        /// The button's Tag holds the next mode, so clicks cycle Normal, Next, Random and back to
        /// Normal. A tag that does not parse gives 0, which selects Next.
        /// </summary>
        private void btnBreathPlayMode_Click(object sender, RoutedEventArgs e)
        {

            var btn = sender as Button;
            int.TryParse(btn.Tag.ToString(), out int i);
            SwitchBreathPlayMode(i);
        }

        /// <summary>
        /// Sets the button text, the queue flags in PrgSet and the manager's play order, and stores
        /// the following mode in the Tag. Values other than 0, 1 and 2 change nothing.
        /// </summary>
        private void SwitchBreathPlayMode(int isel)
        {
            switch (isel)
            {
                case 0:
                    btnBreathPlayMode.Content = "Mode: Next";
                    PrgSet.ChordCueModeEnabled = true;
                    PrgSet.ChordCueRandom = false;
                    ChordPadMgr1.BreathPlayOrder = ChordPadManager.PlayOrder.Next;
                    btnBreathPlayMode.Tag = 1;
                    break;

                case 1:
                    btnBreathPlayMode.Content = "Mode: Random";
                    PrgSet.ChordCueModeEnabled = false;
                    PrgSet.ChordCueRandom = true;
                    ChordPadMgr1.BreathPlayOrder = ChordPadManager.PlayOrder.Random;
                    btnBreathPlayMode.Tag = 2;
                    break;
                case 2:
                    btnBreathPlayMode.Content = "Mode: Normal";
                    PrgSet.ChordCueModeEnabled = false;
                    PrgSet.ChordCueRandom = false;
                    ChordPadMgr1.BreathPlayOrder = ChordPadManager.PlayOrder.Normal;
                    btnBreathPlayMode.Tag = 0;
                    break;
            }


        }






        #endregion

        /// <summary>
        /// Marks the next mouse-up to select the whole name and records a rename snapshot in the
        /// temporary list.
        /// </summary>
        private void txtChordName_GotFocus(object sender, RoutedEventArgs e)
        {
            txtChordName.Tag = true;
            StoreUndo(ref TempUndoList, "Rename Chord");
        }

        /// <summary>
        /// Only the first mouse-up after gaining focus selects the whole name; later clicks place
        /// the caret normally.
        /// </summary>
        private void txtChordName_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (txtChordName.Tag == null)
                return;

            if ((bool)(txtChordName.Tag) == true)
            {
                txtChordName.Tag = false;
                txtChordName.CaretIndex = 0;
                txtChordName.SelectAll();
            }
        }

        /// <summary>
        /// A rename becomes an undo step only when the text changed while focused; otherwise the
        /// temporary snapshot is dropped by the next conversion or reset.
        /// </summary>
        private void txtChordName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (chordNameChanged == true)
            {
                chordNameChanged = false;
                ConvertTempToUndo();
                bolFileSaved = false;
                UpdateWindowTitle();
            }


        }

        /// <summary>
        /// Snapshot before a mouse press on the piano; the piano key handler turns it into an undo
        /// step only when it edits a pad.
        /// </summary>
        private void Piano1_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            StoreUndo(ref TempUndoList, "Edit Chordnote");
        }

        /// <summary>
        /// The dialog edits a copy of the pad list. On OK the pads are rebuilt from its list, given
        /// the program defaults and recorded as one undo step; on Cancel the temporary snapshot is
        /// left waiting.
        /// </summary>
        private void mnuQueue_Click(object sender, RoutedEventArgs e)
        {
            var ceDlg = new ChordQueueEditDialog() { Owner = this };
            StoreUndo(ref TempUndoList, "Edit Chord Queue");
            ceDlg.ChordPadList = GenerateCPList();
            if (ceDlg.ShowDialog() == true)
            {
                ChordPadMgr1.ResetChordPadStates(false, true, false);
                ClearChordPads();
                foreach (var cp in ceDlg.ChordPadList)
                {
                    ChordPadMgr1.AddChordPad(cp.Notes, cp);
                }
                SetChordPadDefaults();
                ConvertTempToUndo();
                bolFileSaved = false;
                UpdateWindowTitle();
            }
        }

        private void btnCloseEdit_Click(object sender, RoutedEventArgs e)
        {
            this.chkEditMode.IsChecked = false;
        }

        private void btnCloseMove_Click(object sender, RoutedEventArgs e)
        {
            this.chkPositionMode.IsChecked = false;
        }

        /// <summary>
        /// Each closing of the drop-down takes a snapshot, even when the choice did not change,
        /// then writes the selected index as controller number on every selected pad.
        /// </summary>
        private void CCDropdown_DropDownClosed(object sender, EventArgs e)
        {
            StoreUndo(ref UndoList, "Selected controllers changed");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.ComboBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.CCNum = w.SelectedIndex;
                }
            }
        }

        private void CCDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Sets controller toggle mode on every selected pad after a snapshot.
        /// </summary>
        private void chkCCToggleMode_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Switch CC-Toggle Mode");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.CCToggleMode = (bool)(w.IsChecked);
                }
            }
        }

        /// <summary>
        /// Sets dual-value mode on every selected pad after a snapshot.
        /// </summary>
        private void chkCCDualValueMode_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Switch Dual Value Mode");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.CCDualValueMode = (bool)(w.IsChecked);
                }
            }
        }

        /// <summary>
        /// Runs once at the end of an edit, so a whole drag is one undo step; the low value is
        /// stored and shown on every selected pad.
        /// </summary>
        private void valCCLo_EndValueChange(object sender, ValueEntryEventArgs e)
        {

            StoreUndo(ref UndoList, "Change Low controller value");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as ValueEntryControl;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.CCLoVal = (int)w.Value;
                    cp.UpdateCCDisplay((int)w.Value);
                }
            }
        }

        /// <summary>
        /// Stores the high value on every selected pad and shows it, with one snapshot per edit.
        /// </summary>
        private void valCCHi_EndValueChange(object sender, ValueEntryEventArgs e)
        {
            StoreUndo(ref UndoList, "Change High controller value");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as ValueEntryControl;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.CCHiVal = (int)w.Value;
                    cp.UpdateCCDisplay((int)w.Value);
                }
            }
        }

        /// <summary>
        /// Writes the send flag on every selected pad after a snapshot.
        /// </summary>
        private void chkCCSend_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Controller-Send Mode");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.SendCC = (bool)(w.IsChecked);
                }
            }
        }

        /// <summary>
        /// Checked and Unchecked also fire when SelectionChanged sets the checkbox, and then write
        /// the same value back without taking a snapshot.
        /// </summary>
        private void chkCCSend_Checked(object sender, RoutedEventArgs e)
        {
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {

                    cp.SendCC = (bool)(w.IsChecked);
                }
            }
        }

        private void chkCCSend_Unchecked(object sender, RoutedEventArgs e)
        {
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.SendCC = (bool)(w.IsChecked);
                }
            }
        }



        /// <summary>
        /// Sets mouse mode on every selected pad after a snapshot.
        /// </summary>
        private void chkCCMouseMode_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Switch CC Mouse Mode");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.CCMouseMode = (bool)(w.IsChecked);
                }
            }
        }

        /// <summary>
        /// Sets breath mode on every selected pad after a snapshot.
        /// </summary>
        private void chkCCBreathMode_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Switch CC Breath Mode");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.CCBreathMode = (bool)(w.IsChecked);

                }
            }
        }

        /// <summary>
        /// The value is stored as a whole number on each selected pad, which also shows it.
        /// </summary>
        private void valCCExpo_EndValueChange(object sender, ValueEntryEventArgs e)
        {
            StoreUndo(ref UndoList, "Change controller Expo value");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as ValueEntryControl;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ChordPadSetup.CCExpo = (int)w.Value;
                    cp.UpdateCCDisplay((int)w.Value);
                }
            }
        }

        private void chkCCBreathMode_LayoutUpdated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Breath mode enables the curve value and shows the controller curve; switching it off
        /// hides the curve but keeps its space in the layout.
        /// </summary>
        private void chkCCBreathMode_Checked(object sender, RoutedEventArgs e)
        {
            valCCExpo.IsEnabled = true;
            curCC.Visibility = Visibility.Visible;
        }

        private void chkCCBreathMode_Unchecked(object sender, RoutedEventArgs e)
        {
            valCCExpo.IsEnabled = false;
            curCC.Visibility = Visibility.Hidden;
        }

        private void valCCLo_ValueChanged(object sender, ValueChangedEventArgs e)
        {

        }

        private void valCCHi_ValueChanged(object sender, ValueChangedEventArgs e)
        {

        }

        private void valCCExpo_ValueChanged(object sender, ValueChangedEventArgs e)
        {

        }

        /// <summary>
        /// Only file drops are handled, after the save prompt allows it, and only the first dropped
        /// file is loaded.
        /// </summary>
        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                var Data = (string[])e.Data.GetData(DataFormats.FileDrop);

                if (SaveFileOnDialog() != true)
                    return;

                LoadFile(Data[0]);
            }
        }

        /// <summary>
        /// Writes the program-change flag on every selected pad after a snapshot.
        /// </summary>
        private void chkPrgChange_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Program-Change Mode");

            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.SendPrgChange = (bool)(w.IsChecked);
                }
            }
        }

        private void chkPrgChange_Checked(object sender, RoutedEventArgs e)
        {
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.SendPrgChange = (bool)(w.IsChecked);
                }
            }
        }

        private void chkPrgChange_Unchecked(object sender, RoutedEventArgs e)
        {
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.SendPrgChange = (bool)(w.IsChecked);
                }
            }
        }

        /// <summary>
        /// Runs once when an edit ends and stores the program number on every selected pad with one
        /// snapshot.
        /// </summary>
        private void valPrgChange_EndValueChange(object sender, ValueEntryEventArgs e)
        {

            StoreUndo(ref UndoList, "Prg-Change value");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as ValueEntryControl;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.PrgChangeVal = (int)w.Value;
                }
            }
        }

        /// <summary>
        /// Writes the value at the start of an edit without a snapshot; the end of the edit records
        /// the undo step.
        /// </summary>
        private void valPrgChange_BeginValueChange(object sender, ValueEntryEventArgs e)
        {
            var w = sender as ValueEntryControl;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.PrgChangeVal = (int)w.Value;
                }
            }
        }

        private void chkToggleMode_Checked(object sender, RoutedEventArgs e)
        {
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ToggleMode = (bool)(w.IsChecked);
                }
            }
        }

        private void chkToggleMode_Unchecked(object sender, RoutedEventArgs e)
        {
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ToggleMode = (bool)(w.IsChecked);
                }
            }
        }

        /// <summary>
        /// Writes toggle mode on every selected pad after a snapshot.
        /// </summary>
        private void chkToggleMode_Click(object sender, RoutedEventArgs e)
        {
            StoreUndo(ref UndoList, "Set Toggle Mode");
            bolFileSaved = false;
            UpdateWindowTitle();
            var w = sender as System.Windows.Controls.CheckBox;
            for (int i = 0; i < ChordPadMgr1.ChordPads.Count; i++)
            {
                var cp = ChordPadMgr1.ChordPads[i];
                if (cp.Selected)
                {
                    cp.ToggleMode = (bool)(w.IsChecked);
                }
            }
        }

        private void chkChordPadOnly_Checked(object sender, RoutedEventArgs e)
        {

        }



        private void chkFullScreenWin_Checked(object sender, RoutedEventArgs e)
        {
            SetMaximized(true);
        }

        /// <summary>
        /// True gives a borderless maximized window; false brings back the normal bordered window.
        /// </summary>
        private void SetMaximized(bool state)
        {
            if (state == true)
            {
                WindowStyle = WindowStyle.None;
                WindowState = WindowState.Maximized;
            }
            else
            {
                WindowStyle = WindowStyle.SingleBorderWindow;
                WindowState = WindowState.Normal;

            }
        }

        private void chkFullScreenWin_Unchecked(object sender, RoutedEventArgs e)
        {
            SetMaximized(false);
        }

        private void btnTest_Click(object sender, RoutedEventArgs e)
        {

        }
    }

}
