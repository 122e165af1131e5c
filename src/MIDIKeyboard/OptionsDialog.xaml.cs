/*
 * Runs a WPF options window that edits a ProgramSettings object held in PrgSet. Most controls bind
 * through a DataContext set to the window itself, while the placing radio buttons, second output
 * list, octave slider and colour previews are set by hand in code. A DispatcherTimer raises
 * RequestNote every 25 ms, and the note buttons raise the same event for one trigger control.
 * SetCtrlNote brings a note in, either to the live note display or to one of five trigger-note
 * combo boxes, and CheckNoteSel keeps those boxes from sharing a note. Reset and default buttons
 * copy values from fresh ProgramSettings instances and then rebind the DataContext.
 */
using MIDIKeyboard.DataStructures;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace MIDIKeyboard
{
    /// <summary>
    /// Interaction logic for OptionsDialog.xaml
    /// </summary>
    public partial class OptionsDialog : Window
    {

        /// <summary>
        /// Raised with NoteCtrl None on each timer tick, and with one of the five trigger controls
        /// from the note buttons; SetCtrlNote accepts a note for the same notectrl values.
        /// </summary>
        public event EventHandler<NoteRequestArgs> RequestNote;
        /// <summary>
        /// Index 0 is "- Off -", and index n (n ≥ 1) names MIDI note n - 1. A combo box
        /// SelectedIndex and the note passed to SetCtrlNote share this scale; the stored CtrlNote*
        /// value is the MIDI note itself, -1 for Off, through the NoteToOffBased converter.
        /// </summary>
        private List<string> Notes = new List<string>();
        /// <summary>
        /// The constructor's loop reads only indexes 0 to 11, the sharp spellings.
        /// </summary>
        private static readonly string[] NoteNames = new string[] { "C", "C#", "D", "D#", "E", "F",
                                                                        "F#", "G", "G#", "A", "A#", "B",
                                                                        "C", "Db", "D", "Eb", "E", "F",
                                                                        "Gb", "G", "Ab", "A", "Bb", "B" };

        public OptionsDialog()
        {
            InitializeComponent();
            DataContext = this;
            // Off has to be added first so that every later entry lands at MIDI note + 1.
            Notes.Add("- Off -");
            // Worked count: the list starts with 1 entry, and each add happens only while Count is
            // at most 128, so it stops at 129 entries. Index 1 is C-2 (note 0) and index 128 is G8
            // (note 127). The break leaves only the inner loop, so the remaining octave passes add
            // nothing.
            for (int oct = -2; oct < 9; oct++)
            {
                for (int nt = 0; nt < 12; nt++)
                {
                    if (Notes.Count > 128) break;
                    Notes.Add($"{NoteNames[nt]}{oct}");
                }
            }
            // All five combo boxes share one list instance, so a given index names the same note
            // in each of them.
            cbNoteNext.ItemsSource = Notes;
            cbNotePrev.ItemsSource = Notes;
            cbNotePlay.ItemsSource = Notes;
            cbNoteSkip.ItemsSource = Notes;
            cbNoteRandom.ItemsSource = Notes;

            // Ticks on the UI dispatcher every 25 ms; the Closed handler stops the timer so
            // RequestNote is not raised after the window has closed.
            noteInTimer.Interval = TimeSpan.FromMilliseconds(25);
            noteInTimer.Tick += NoteInTimer_Tick;
            noteInTimer.Start();
            Closed += (sender, e) => noteInTimer.Stop();
        }

        private void NoteInTimer_Tick(object sender, EventArgs e)
        {
            NoteRequestArgs args = new NoteRequestArgs();
            args.NoteCtrl = notectrl.None;
            RequestNote?.Invoke(this, args);
        }

        /// <summary>
        /// Setting DialogResult closes a window shown with ShowDialog, and ShowDialog then returns
        /// this value.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e) => DialogResult = true;

        private void BtnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {

            // Each case copies only the settings of the selected tab from a fresh ProgramSettings,
            // so the other tabs keep their edits. The case numbers follow MainTab's tab order.
            ProgramSettings newPrgset = new ProgramSettings();
            switch (MainTab.SelectedIndex)
            {
                case 0: //Trigger
                    PrgSet.ChordVeloFixed = newPrgset.ChordVeloFixed;
                    PrgSet.ChordOffset = newPrgset.ChordOffset;
                    PrgSet.ChordExpo = newPrgset.ChordExpo;
                    PrgSet.ChordMaxVelocity = newPrgset.ChordMaxVelocity;
                    PrgSet.NoteDurationEnabled = newPrgset.NoteDurationEnabled;
                    PrgSet.NoteDuration = newPrgset.NoteDuration;
                    PrgSet.NoteDurationEndless = newPrgset.NoteDurationEndless;
                    PrgSet.MouseOverTrigger = newPrgset.MouseOverTrigger;
                    PrgSet.IgnoreClickInMouseOver = newPrgset.IgnoreClickInMouseOver;
                    PrgSet.KeyVeloFixed = newPrgset.KeyVeloFixed;
                    PrgSet.KeyOffset = newPrgset.KeyOffset;
                    PrgSet.KeyExpo = newPrgset.KeyExpo;
                    PrgSet.KeyMaxVelocity = newPrgset.KeyMaxVelocity;
                    PrgSet.PianoNoteDurationEnabled = newPrgset.PianoNoteDurationEnabled;
                    PrgSet.PianoNoteDuration = newPrgset.PianoNoteDuration;
                    PrgSet.ColorNormAddL = newPrgset.ColorNormAddL;
                    PrgSet.ColorSelAddL = newPrgset.ColorSelAddL;
                    PrgSet.ColorActAddL = newPrgset.ColorActAddL;

                    break;

                case 1: //Chord Pads
                    PrgSet.ChordPadWidth = newPrgset.ChordPadWidth;
                    PrgSet.ChordPadHeight = newPrgset.ChordPadHeight;
                    PrgSet.ChordNameFontSize = newPrgset.ChordNameFontSize;
                    PrgSet.IndicatorSize = newPrgset.IndicatorSize;
                    PrgSet.ChordNotesVisible = newPrgset.ChordNotesVisible;
                    PrgSet.PadInheritsSettings = newPrgset.PadInheritsSettings;
                    PrgSet.CCValVisible = newPrgset.CCValVisible;
                    PrgSet.CCNumVisible = newPrgset.CCNumVisible;
                    PrgSet.KeepWinLocation = newPrgset.KeepWinLocation;
                    PrgSet.KeepWinSize = newPrgset.KeepWinSize;
                    PrgSet.ResizeToSameSize = newPrgset.ResizeToSameSize;
                    PrgSet.ChordPadPlacing = newPrgset.ChordPadPlacing;
                    // The placing radio buttons have no binding; the setter checks the right one.
                    PrgSet = PrgSet;
                    break;

                case 2: //Controllers
                    PrgSet.PCKeyboardControl = newPrgset.PCKeyboardControl;
                    PrgSet.GamePadControl = newPrgset.GamePadControl;
                    PrgSet.MIDINotePlayControl = newPrgset.MIDINotePlayControl;
                    PrgSet.KeyControlVeloFixed = newPrgset.KeyControlVeloFixed;
                    PrgSet.QueueIndicatorsVisible = newPrgset.QueueIndicatorsVisible;
                    PrgSet.AltRandomMode = newPrgset.AltRandomMode;
                    PrgSet.CtrlNoteNext = newPrgset.CtrlNoteNext;
                    PrgSet.CtrlNotePrev = newPrgset.CtrlNotePrev;
                    PrgSet.CtrlNotePlay = newPrgset.CtrlNotePlay;
                    PrgSet.CtrlNoteSkip = newPrgset.CtrlNoteSkip;
                    PrgSet.CtrlNoteRandom = newPrgset.CtrlNoteRandom;

                    break;

                case 3: //MIDI
                    PrgSet.Channel = newPrgset.Channel;
                    PrgSet.MIDICCThru = newPrgset.MIDICCThru;
                    PrgSet.TriggerCCThru = newPrgset.TriggerCCThru;
                    PrgSet.OtherMIDICCThru = newPrgset.OtherMIDICCThru;
                    PrgSet.PrgChangePerFile = newPrgset.PrgChangePerFile;
                    PrgSet.ShowInstNumbers = newPrgset.ShowInstNumbers;
                    PrgSet.MIDIOut2Enabled = newPrgset.MIDIOut2Enabled;

                    PrgSet.AutoPianoKeyCount = newPrgset.AutoPianoKeyCount;
                    PrgSet.PianoKeyCount = newPrgset.PianoKeyCount;
                    PrgSet.PianoKeyCountFixedVal = newPrgset.PianoKeyCountFixedVal;
                    // The octave slider has no binding; it is set the way Window_Loaded sets it.
                    sldOctaves.Value = Math.Round(PrgSet.PianoKeyCount / 12d);

                    break;

                case 4: //Other
                    PrgSet.StopOtherChordsOnSel = newPrgset.StopOtherChordsOnSel;
                    PrgSet.SelectLastPad = newPrgset.SelectLastPad;

                    break;

            }
            // Clearing and restoring DataContext makes every binding read PrgSet again, so the
            // reset values appear in the controls.
            DataContext = null; //force refresh
            DataContext = this;
        }

        private void chkCPEndlessDur_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void chkCPEndlessDur_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void chkCPNoteDur_Checked(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// note is on the Notes index scale (0 is Off, n is MIDI note n - 1), and any value outside
        /// 0..128 is ignored. With None, the note name is only shown in txtNoteIn. With a trigger
        /// control, the matching combo box is selected and the same note is then cleared from the
        /// others. Example: note 61 with CtrlNotePlay selects "C3" (MIDI 60) in cbNotePlay.
        /// </summary>
        public void SetCtrlNote(notectrl nctrl, int note)
        {
            if (note > -1 && note < 129)
            {
                switch (nctrl)
                {
                    case notectrl.None:
                        txtNoteIn.Text = $"{Notes[note]}";
                        break;
                    case notectrl.CtrlNoteNext:
                        cbNoteNext.SelectedIndex = note;
                        CheckNoteSel(nctrl, note);
                        break;
                    case notectrl.CtrlNotePrev:
                        cbNotePrev.SelectedIndex = note;
                        CheckNoteSel(nctrl, note);

                        break;
                    case notectrl.CtrlNotePlay:
                        cbNotePlay.SelectedIndex = note;
                        CheckNoteSel(nctrl, note);

                        break;
                    case notectrl.CtrlNoteSkip:
                        cbNoteSkip.SelectedIndex = note;
                        CheckNoteSel(nctrl, note);

                        break;
                    case notectrl.CtrlNoteRandom:
                        cbNoteRandom.SelectedIndex = note;
                        CheckNoteSel(nctrl, note);

                        break;
                }
            }
        }

        /// <summary>
        /// Keeps each real note on at most one trigger control: any other combo box showing the
        /// same index is set back to 0 (Off). Off itself may be shared, hence the early return for
        /// note &lt; 1. Example: with Next on 61, assigning 61 to Play moves Next to 0.
        /// </summary>
        private void CheckNoteSel(notectrl nctrl, int note)
        {
            if (note < 1)
            {
                return;
            }
            if (cbNoteNext.SelectedIndex == note && nctrl != notectrl.CtrlNoteNext)
            {
                cbNoteNext.SelectedIndex = 0;
            }
            if (cbNotePrev.SelectedIndex == note && nctrl != notectrl.CtrlNotePrev)
            {
                cbNotePrev.SelectedIndex = 0;
            }
            if (cbNotePlay.SelectedIndex == note && nctrl != notectrl.CtrlNotePlay)
            {
                cbNotePlay.SelectedIndex = 0;
            }
            if (cbNoteSkip.SelectedIndex == note && nctrl != notectrl.CtrlNoteSkip)
            {
                cbNoteSkip.SelectedIndex = 0;
            }
            if (cbNoteRandom.SelectedIndex == note && nctrl != notectrl.CtrlNoteRandom)
            {
                cbNoteRandom.SelectedIndex = 0;
            }



        }

        /// <summary>
        /// Assigning stores the object first, then checks the radio button for its ChordPadPlacing
        /// and selects its MIDIOutName2 in the second output list, since these controls are set
        /// here rather than through the DataContext. Checking a radio button runs Placing_Checked,
        /// which writes the same placing back into the object that was just stored. SelToBottom is
        /// shown by rbTopToBottom.
        /// </summary>
        public ProgramSettings PrgSet
        {
            get { return _PrgSet; }
            set
            {
                _PrgSet = value;
                switch (value.ChordPadPlacing)
                {
                    case ChordPadPlacing.LeftToRight:
                        rbLeftToRight.IsChecked = true;
                        break;
                    case ChordPadPlacing.SelToRight:
                        rbSelToRight.IsChecked = true;
                        break;
                    case ChordPadPlacing.SelToBottom:
                        rbTopToBottom.IsChecked = true;
                        break;
                    case ChordPadPlacing.AtSel:
                        rbAtSel.IsChecked = true;
                        break;
                }
                // Changing the selection here raises OutPortsDropdown2_SelectionChanged, which
                // writes the selection back into MIDIOutName2.
                OutPortsDropdown2.SelectedItem = value.MIDIOutName2;



            }
        }

        /// <summary>
        /// Source of the default trigger notes for btnDefTriggerNotes_Click. It is only read here,
        /// so it keeps its constructor values.
        /// </summary>
        private ProgramSettings defaultPrgSet = new ProgramSettings();

        /// <summary>
        /// Starts as a fresh ProgramSettings, so PrgSet can be read before the owner assigns one.
        /// </summary>
        private ProgramSettings _PrgSet = new ProgramSettings();
        private DispatcherTimer noteInTimer = new DispatcherTimer(DispatcherPriority.Normal);

        private void chkCPNoteDur_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void chkCPAllowEndlessDur_LayoutUpdated(object sender, EventArgs e)
        {

        }

        private void chkCPNoteDur_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated runs on every layout pass, so the enabled state is recomputed often
            // rather than only when the box is checked or unchecked.
            CheckVisEnabled();
        }

        private void chkCPEndlessDur_LayoutUpdated(object sender, EventArgs e)
        {
            CheckVisEnabled();
        }

        /// <summary>
        /// Endless duration takes precedence: while it is checked the duration value is disabled
        /// whatever chkCPNoteDur says. Otherwise the value follows chkCPNoteDur.
        /// </summary>
        private void CheckVisEnabled()
        {
            if (chkCPEndlessDur.IsChecked == true)
            {
                valNoteDuration.IsEnabled = false;
                return;
            }
            valNoteDuration.IsEnabled = chkCPNoteDur.IsChecked.Value;
        }

        private void ChordOffsetSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            // The four chord sliders tell ChordPadCurve which parameter to show info for, and the
            // four key sliders below do the same for PianoCurve.
            ChordPadCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.Offset);
        }

        private void ChordExpoSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            ChordPadCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.Expo);
        }

        private void ChordMaxVelocitySlider_MouseEnter(object sender, MouseEventArgs e)
        {
            ChordPadCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.MaxVelocity);
        }

        private void ChordVeloSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            ChordPadCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.Velocity);
        }

        private void KeyOffsetSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            PianoCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.Offset);
        }

        private void KeyExpoSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            PianoCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.Expo);
        }

        private void KeyMaxVelocitySlider_MouseEnter(object sender, MouseEventArgs e)
        {
            PianoCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.MaxVelocity);
        }

        private void KeyVeloSlider_MouseEnter(object sender, MouseEventArgs e)
        {
            PianoCurve.StartInfoTimer(UserControls.CurveDisplayControl.MFunct.Velocity);
        }

        /// <summary>
        /// The button's Tag string "0" to "4" picks the trigger control. Any other Tag leaves
        /// NoteCtrl at the value a new NoteRequestArgs starts with, and the event is still raised.
        /// </summary>
        private void NoteCtrlButton_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            NoteRequestArgs args = new NoteRequestArgs();
            switch (btn.Tag as string)
            {
                case "0":
                    args.NoteCtrl = notectrl.CtrlNoteNext;
                    break;
                case "1":
                    args.NoteCtrl = notectrl.CtrlNotePrev;
                    break;
                case "2":
                    args.NoteCtrl = notectrl.CtrlNotePlay;
                    break;
                case "3":
                    args.NoteCtrl = notectrl.CtrlNoteSkip;
                    break;
                case "4":
                    args.NoteCtrl = notectrl.CtrlNoteRandom;
                    break;

            }
            RequestNote?.Invoke(this, args);
        }

        private void btnDefTriggerNotes_Click(object sender, RoutedEventArgs e)
        {
            // Resets only the five trigger notes; the Controllers case of BtnReset_Click also
            // resets the other controller settings.
            PrgSet.CtrlNotePlay = defaultPrgSet.CtrlNotePlay;
            PrgSet.CtrlNoteNext = defaultPrgSet.CtrlNoteNext;
            PrgSet.CtrlNotePrev = defaultPrgSet.CtrlNotePrev;
            PrgSet.CtrlNoteSkip = defaultPrgSet.CtrlNoteSkip;
            PrgSet.CtrlNoteRandom = defaultPrgSet.CtrlNoteRandom;
            DataContext = null; //force refresh
            DataContext = this;

        }

        private void chkCCInfoVisible_Unchecked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            // The Checked and Unchecked handlers share this logic: the CC number option is enabled
            // only while CC info display is on.
            chkCCNumVisible.IsEnabled = chk.IsChecked == true;
        }

        private void chkCCInfoVisible_Checked(object sender, RoutedEventArgs e)
        {
            var chk = sender as CheckBox;
            chkCCNumVisible.IsEnabled = chk.IsChecked == true;
        }

        private void OutPortsDropdown2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // No selection is stored as an empty string, not null.
            PrgSet.MIDIOutName2 = cb.SelectedItem == null ? "" : cb.SelectedItem.ToString();
        }

        private void Placing_Checked(object sender, RoutedEventArgs e)
        {
            // The radio button's Tag holds the numeric ChordPadPlacing value, so Tags must match
            // the enum's numbers. A Tag that does not parse as an integer changes nothing.
            if (int.TryParse((sender as RadioButton).Tag.ToString(), out int val))
            {
                PrgSet.ChordPadPlacing = (ChordPadPlacing)val;
            }
        }

        private void chkChordVeloFixed_LayoutUpdated(object sender, EventArgs e)
        {
            // Fixed velocity shows the velocity panel and hides the expo panel, and unchecked does
            // the reverse. Hidden (not Collapsed) keeps the space of both panels reserved, so the
            // layout does not move when they swap.
            if (chkChordVeloFixed.IsChecked == true)
            {
                ChordVeloPanel.Visibility = Visibility.Visible;
                ChordExpoPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                ChordVeloPanel.Visibility = Visibility.Hidden;
                ChordExpoPanel.Visibility = Visibility.Visible;
            }

        }

        private void chkKeyVeloFixed_LayoutUpdated(object sender, EventArgs e)
        {
            if (chkKeyVeloFixed.IsChecked == true)
            {
                KeyVeloPanel.Visibility = Visibility.Visible;
                KeyExpoPanel.Visibility = Visibility.Hidden;
            }
            else
            {
                KeyVeloPanel.Visibility = Visibility.Hidden;
                KeyExpoPanel.Visibility = Visibility.Visible;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }

        private void AdjustColorNorm_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Previews the adjustment live using the slider's new value; all three previews use
            // the palette entry returned by GetColor(7).
            ColorNormView.Background = UpdateChordColors(global::ColorHelper.ColorHelp.GetColor(7).Normal1, global::ColorHelper.ColorHelp.GetColor(7).Normal2, e.NewValue);
        }

        private void AdjustColorSel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ColorSelView.Background = UpdateChordColors(global::ColorHelper.ColorHelp.GetColor(7).Selected1, global::ColorHelper.ColorHelp.GetColor(7).Selected2, e.NewValue);
        }

        private void AdjustColorAct_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ColorActView.Background = UpdateChordColors(global::ColorHelper.ColorHelp.GetColor(7).Activated1, global::ColorHelper.ColorHelp.GetColor(7).Activated2, e.NewValue);
        }

        /// <summary>
        /// Converts each colour to HSL, scales lightness by 1 + adjustval/100 and converts back,
        /// keeping hue and saturation. Example: adjustval 20 gives L × 1.2, -50 gives L × 0.5, and
        /// -100 gives lightness 0. The hue from RGB2HSL is multiplied by 360 before it is passed to
        /// HSL2RGB. The brush is a vertical gradient from color1 at the top to color2 at the
        /// bottom.
        /// </summary>
        private Brush UpdateChordColors(Color color1, Color color2, double adjustval)
        {
            global::ColorHelper.ColorHelp.RGB2HSL(color1, out double H, out double S, out double L);
            color1 = global::ColorHelper.ColorHelp.HSL2RGB(H * 360, S, L * (1 + (adjustval / 100)));

            global::ColorHelper.ColorHelp.RGB2HSL(color2, out H, out S, out L);
            color2 = global::ColorHelper.ColorHelp.HSL2RGB(H * 360, S, L * (1 + (adjustval / 100)));

            return new LinearGradientBrush(color1, color2, new Point(0, 0), new Point(0, 1));

        }

        /// <summary>
        /// Draws the three previews from the saved lightness adjustments and sets the octave slider
        /// from PianoKeyCount; for example, 61 keys round to 5 octaves and 88 keys to 7.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ColorNormView.Background = UpdateChordColors(global::ColorHelper.ColorHelp.GetColor(7).Normal1, global::ColorHelper.ColorHelp.GetColor(7).Normal2, PrgSet.ColorNormAddL);

            ColorSelView.Background = UpdateChordColors(global::ColorHelper.ColorHelp.GetColor(7).Selected1, global::ColorHelper.ColorHelp.GetColor(7).Selected2, PrgSet.ColorSelAddL);

            ColorActView.Background = UpdateChordColors(global::ColorHelper.ColorHelp.GetColor(7).Activated1, global::ColorHelper.ColorHelp.GetColor(7).Activated2, PrgSet.ColorActAddL);
            // If this changes the slider's value, sldOctaves_ValueChanged runs and rewrites
            // PianoKeyCount as a multiple of 12, so 61 becomes 60.
            sldOctaves.Value = Math.Round(PrgSet.PianoKeyCount / 12d);
        }

        private void AdjustColorNorm_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // An adjustment of 0 means lightness × 1, which shows the unadjusted colours.
            AdjustColorNorm.Value = 0;
        }

        private void AdjustColorSel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AdjustColorSel.Value = 0;
        }

        private void AdjustColorAct_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AdjustColorAct.Value = 0;
        }

        private void sldOctaves_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The (int) cast applies to e.NewValue before the multiply, so a fractional value is
            // truncated first: 5.0 and 5.7 both give 60. The key count and the fixed value always
            // get the same number.
            PrgSet.PianoKeyCount = (int)e.NewValue * 12;
            PrgSet.PianoKeyCountFixedVal = (int)e.NewValue * 12;

        }
    }
}
