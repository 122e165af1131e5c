/*
 * Hosts a canvas of chord pad controls and turns mouse, hover and externally requested triggers
 * into pad state changes. Those changes come back through each pad's StateChange and leave as
 * ChordPadStateChange events, while CC values taken from the vertical mouse position leave as
 * MidiCCSend. AddChordPad and RemoveChordPad keep ChordPads, the canvas children, the event wiring
 * and each pad's Tag (its list index) in step, and every handler relies on that Tag.
 * LastActivatedCP is the shared cursor: mouse handlers and TriggerDown/TriggerUp set it before
 * acting, and FindValidCP with ChordCueStepSize derives the Next and Prev indicators around it. In
 * multi-select or move/resize mode, pads can also be selected by click or rubber band, then
 * dragged, resized, snapped to a grid and scaled, with the canvas refitted to their extent.
 */
using MIDIKeyboard.DataStructures;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using UserControls;
using static System.Convert;

namespace UserControls
{
    public partial class ChordPadManager : UserControl
    {
        /// <summary>
        /// Source for SelectRandom's picks; it is kept as a field and reused by every SelectRandom
        /// call.
        /// </summary>
        private Random RandomNum = new Random();
        /// <summary>
        /// Position where AutoPos placed the latest pad. LeftToRight mode advances it from its
        /// previous value, so it carries state between calls; RemoveAllChordPads resets it to 0,0.
        /// </summary>
        private Point NextPos = new Point(0, 0);
        public bool SnapToGridEnabled { get; set; } = true;
        /// <summary>
        /// Snap spacing in canvas units, read through GridSpacing, whose setter keeps both axes at
        /// least 1 so SnapToGrid never divides by zero.
        /// </summary>
        private Point _GridSpacing = new Point(8, 8);

        /// <summary>
        /// Values for the BreathPlayOrder dependency property, whose default is Normal.
        /// </summary>
        public enum PlayOrder
        {
            Normal,
            Next,
            Random
        }


        /// <summary>
        /// Chooses the rule AutoPos uses to place a newly added pad; the default, SelToRight, puts
        /// it to the right of the highest-index selected pad.
        /// </summary>
        public ChordPadPlacing ChordPadPlacing { get; set; } = ChordPadPlacing.SelToRight;
        public bool StopOtherChordsOnSel { get; set; } = true;
        /// <summary>
        /// Tag of the pad last pressed with the left button, or -1 before any press; MouseLeave
        /// passes it to TriggerUp as the pad that keeps the Selected look.
        /// </summary>
        public int LastSelectedCP { get; set; } = -1;
        public event EventHandler<ChordPadManagerEventArgs> ChordPadStateChange;
        public event EventHandler<EventArgs> SelectionChanged;
        public event EventHandler<EventArgs> ChordPadMoveResizeBegin;
        public event EventHandler<MidiCCArgs> MidiCCSend;
        /// <summary>
        /// True from TriggerDown(int) until a release or the end of a note timer; RemoveChordPad
        /// checks it to release the sounding pad before removing anything.
        /// </summary>
        private bool bolChordPadIsTriggered = false;
        /// <summary>
        /// Set by outside callers when breath input triggers pads. Mouse-down clears it, MouseEnter
        /// uses it to play pads swept over, MouseUp skips the release while it is set, and it is
        /// copied into every ChordPadManagerEventArgs.
        /// </summary>
        public bool ChordPadTriggeredByBreath = false;
        private bool ChordPadWasMovedResized = false;
        /// <summary>
        /// Rubber-band selection state: set by Grid_MouseDown, cleared by Grid_MouseUp, and read by
        /// Grid_MouseMove, with the stored press position as the fixed corner of the rectangle.
        /// </summary>
        private bool SelectionMouseDown = false;
        private System.Windows.Point SelectionMouseDownPos;

        /// <summary>
        /// Tracks either Ctrl key through the window key handlers; while held, a click toggles a
        /// pad's selection and Grid_MouseDown skips clearing the current selection.
        /// </summary>
        bool ControlKeyPressed = false;

        /// <summary>
        /// Drag state for moving pads in move/resize mode; ClickPos is the grab point inside the
        /// pad, so the pad keeps its offset under the cursor instead of jumping its corner to it.
        /// </summary>
        private bool IsDragging;
        private Point ClickPos;
        /// <summary>
        /// When set, SelectRandom will not pick the pad that is already active, so a random pick
        /// avoids repeating the current pad.
        /// </summary>
        public bool AltRandomMode { get; set; }

        /// <summary>
        /// The setter clamps each axis to at least 1; for example (0, 12) is stored as (1, 12).
        /// </summary>
        public Point GridSpacing
        {
            get { return _GridSpacing; }
            set
            {
                if (value.X < 1)
                    value.X = 1;
                if (value.Y < 1)
                    value.Y = 1;
                _GridSpacing = value;
            }
        }

        /// <summary>
        /// In multi-select mode, toggle-mode pads behave as momentary pads because TriggerDown and
        /// TriggerUp skip their latch logic, clicks change the selection, and a drag moves every
        /// selected pad.
        /// </summary>
        public bool MultiSelectEnabled { get; set; } = false;
        /// <summary>
        /// When set, a resize drag gives every other selected pad the dragged pad's snapped size;
        /// otherwise each of those pads grows by the same delta from its own size.
        /// </summary>
        public bool ResizeToSameSize { get; set; } = false;
        private bool IgnoreResizeEvent = false;
        /// <summary>
        /// Index of the pad that Play, Next and Prev step from and that TriggerDown/TriggerUp act
        /// on; write it through LastActivatedCP so the index wraps and the indicators refresh.
        /// </summary>
        private int _LastActivatedCP = 0;
        public int LastActivatedCP
        {
            get { return _LastActivatedCP; }
            // Any index set here is folded into 0..Count-1 so callers may pass a current index
            // plus or minus a step. With 5 pads, 7 becomes 2 and -1 becomes 4. With no pads the
            // value is stored unchanged.
            set
            {
                _LastActivatedCP = value;
                if (ChordPads.Count > 0)
                {
                    if (_LastActivatedCP > (ChordPads.Count - 1))
                    {
                        _LastActivatedCP = value % ChordPads.Count;
                    }

                    if (_LastActivatedCP < 0)
                    {
                        _LastActivatedCP = (value + ChordPads.Count) % ChordPads.Count;
                    }
                }
                // Runs after the wrap even with zero pads, where UpdatePlayIndicators has no pad
                // to update.
                UpdatePlayIndicators(_LastActivatedCP, QueueIndicatorsVisible);
            }
        }

        private int _ChordCueStepSize = 1;

        /// <summary>
        /// Distance in pads between the Play indicator and the Next/Prev indicators;
        /// IndicateMode.Skip grows it, and every other trigger mode sets it back to 1.
        /// </summary>
        public int ChordCueStepSize
        {
            get { return _ChordCueStepSize; }
            set
            {
                _ChordCueStepSize = value;
                UpdatePlayIndicators(LastActivatedCP, QueueIndicatorsVisible);
            }
        }

        private bool _QueueIndicatorsVisible = true;

        /// <summary>
        /// Hiding the indicators turns every pad's PlayIndicator Off; showing them redraws from
        /// LastActivatedCP.
        /// </summary>
        public bool QueueIndicatorsVisible
        {
            get { return _QueueIndicatorsVisible; }
            set
            {
                _QueueIndicatorsVisible = value;
                UpdatePlayIndicators(LastActivatedCP, QueueIndicatorsVisible);
            }
        }

        /// <summary>
        /// Lightness changes in percent that SetColor applies to the normal, activated and selected
        /// gradients; AdjustColor turns 20 into lightness times 1.2, capped at 1. New values reach
        /// existing pads only through AdjustAllColors.
        /// </summary>
        public int ColorNormAddL { get; set; } = 0;
        public int ColorActAddL { get; set; } = 0;
        public int ColorSelAddL { get; set; } = 0;

        /// <summary>
        /// Gives each pad one indicator: the pad at value is Play, the first valid pad
        /// ChordCueStepSize ahead is Next, the first valid pad that many behind is Prev, and the
        /// rest are Off. Next is tested before Prev, so when both searches land on the same pad, as
        /// with two pads and a step of 1, that pad shows Next. Example with 5 pads, value 2 and
        /// step 1: pad 3 is Next and pad 1 is Prev.
        /// </summary>
        private void UpdatePlayIndicators(int value, bool IsEnabled = true)
        {
            for (int i = 0; i < ChordPads.Count; i++)
            {
                if (IsEnabled)
                {
                    if (i == value)
                        ChordPads[i].PlayIndicator = ChordPadControl.IndicateMode.Play;
                    else if (i == FindValidCP(value + ChordCueStepSize, true))
                        ChordPads[i].PlayIndicator = ChordPadControl.IndicateMode.Next;
                    else if (i == FindValidCP(value - ChordCueStepSize, false))
                        ChordPads[i].PlayIndicator = ChordPadControl.IndicateMode.Prev;
                    else
                        ChordPads[i].PlayIndicator = ChordPadControl.IndicateMode.Off;
                }
                else
                {
                    ChordPads[i].PlayIndicator = ChordPadControl.IndicateMode.Off;
                }
            }
        }

        private bool _MoveResizeModeEnabled = false;

        /// <summary>
        /// Pushes the flag to every existing pad's EditModeEnabled; in this mode pads are dragged
        /// and resized, and the left-button release refits the canvas.
        /// </summary>
        public bool MoveResizeModeEnabled
        {
            get { return _MoveResizeModeEnabled; }
            set
            {
                _MoveResizeModeEnabled = value;
                for (int i = 0; i < ChordPads.Count; i++)
                    ChordPads[i].EditModeEnabled = _MoveResizeModeEnabled;
            }
        }

        /// <summary>
        /// Pads in display order; ReTagChordPads keeps each pad's Tag equal to its index here, and
        /// handlers turn a sender back into an index through that Tag. Add and remove pads only
        /// through AddChordPad and RemoveChordPad so this list, the ChordStack children and the
        /// event wiring stay in step.
        /// </summary>
        public List<ChordPadControl> ChordPads { get; set; } = new List<ChordPadControl>();

        public ChordPadManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Copies each selected pad with a cloned setup. Before each copy the source alone is
        /// selected, because in the Sel* and AtSel placing modes AutoPos places the new pad
        /// relative to the last selected pad. noAutoWrap keeps the copy beside its source even past
        /// the visible edge. Afterwards only the copies are selected and LastSelectedCP points at
        /// the last one. Example: with pads 0 and 2 selected among 4, the copies become pads 4 and
        /// 5.
        /// </summary>
        public void DuplicateSelected()
        {
            List<int> SelectedCPs = GetSelectedCP();
            List<int> NewChordPads = new List<int>();
            if (SelectedCPs.Count == 0)
                return;

            for (int i = 0; i < SelectedCPs.Count; i++)
            {
                // The previous round left only the previous source selected, so this pad is
                // reselected before the others are cleared.
                ChordPads[SelectedCPs[i]].Selected = true;
                UnselectChordPads(SelectedCPs[i]);
                ChordPadControl cs = ChordPads[SelectedCPs[i]];
                AddChordPad(cs.ChordNotes, cs.ChordPadSetup.Clone() as ChordPadSettings, true, true);
                NewChordPads.Add(ChordPads.Count - 1);
            }
            UnselectChordPads();
            for (int i = 0; i < NewChordPads.Count; i++)
            {
                ChordPads[NewChordPads[i]].Selected = true;
            }
            SelectionChanged?.Invoke(this, new EventArgs());
            LastSelectedCP = ChordPads.Count - 1;
        }

        /// <summary>
        /// Creates a pad from its settings, wires every handler that RemoveChordPad later unhooks,
        /// places it at the setup's Left/Top and colours it. With findsAutoPos, AutoPos then moves
        /// it according to ChordPadPlacing, with noAutoWrap passed through as NoRoomWrap. SetColor
        /// replaces the brushes set in the initializer.
        /// </summary>
        public void AddChordPad(List<int> ChordNotes, ChordPadSettings chordPadSetup, bool findsAutoPos = false, bool noAutoWrap = false)
        {
            ChordPadControl cpd1 = new ChordPadControl()
            {
                ChordPadSetup = chordPadSetup,
                ChordNotes = ChordNotes,
                Margin = new Thickness(4),
                SelectedBrush = Brushes.AliceBlue,
                ActiveBrush = Brushes.DarkOrange,
                NormalBrush = Brushes.LightSkyBlue,
                TextBrush = Brushes.Black,
                ChordName = chordPadSetup.Name
            };
            cpd1.MainBorder.BorderThickness = new Thickness(1);
            cpd1.MouseEnter += ChordPad_MouseEnter;
            cpd1.MouseLeave += ChordPad_MouseLeave;
            cpd1.StateChange += ChordPad_StateChange;
            cpd1.NoteTimerEnd += ChordPad_NoteTimerEnd;
            cpd1.MouseDown += ChordPad_MouseDown;
            cpd1.MouseUp += ChordPad_MouseUp;
            cpd1.MouseLeftButtonDown += ChordPad_MouseLeftButtonDown;
            cpd1.PreviewMouseLeftButtonDown += ChordPad_PreviewMouseLeftButtonDown;
            cpd1.PreviewMouseLeftButtonUp += ChordPad_PreviewMouseLeftButtonUp;
            cpd1.MouseMove += ChordPad_MouseMove;
            cpd1.SizeChanged += NewChordPad_SizeChanged;
            cpd1.ThumbResize += Th1_DragDelta;
            ChordPads.Add(cpd1);

            // The pad goes into both the list and the canvas; its list index becomes its Tag once
            // ReTagChordPads runs.
            ChordStack.Children.Add(cpd1);
            Canvas.SetLeft(cpd1, cpd1.ChordPadSetup.Left);
            Canvas.SetTop(cpd1, cpd1.ChordPadSetup.Top);
            SetColor(cpd1.ChordPadSetup.ColorID, ref cpd1);

            // Tags are renumbered so the new pad's Tag equals its index, which every handler reads
            // back.
            ReTagChordPads();
            if (findsAutoPos)
            {

                AutoPos(noAutoWrap);
            }
            // The new pad takes the current Expo, and the indicators are redrawn because Next or
            // Prev may now land on it.
            UpdateExpo();
            UpdatePlayIndicators(LastActivatedCP, QueueIndicatorsVisible);
            // Copies the setup's CC and program-change flags onto the control; the mouse handlers
            // read SendCC from the control.
            cpd1.SendCC = cpd1.ChordPadSetup.SendCC;
            cpd1.SendPrgChange = cpd1.ChordPadSetup.SendPrgChange;
        }

        /// <summary>
        /// Scales the HSL lightness by (1 + lightnessAdd/100) and caps it at 1; zero returns the
        /// colour untouched. Example: lightness 0.5 with +20 becomes 0.6, and with -50 it becomes
        /// 0.25. Saturation passes through unchanged, and the hue is multiplied by 360 on the way
        /// back.
        /// </summary>
        public Color AdjustColor(Color color1, int lightnessAdd = 0)
        {
            if (lightnessAdd == 0)
                return color1;

            ColorHelper.ColorHelp.RGB2HSL(color1, out double h, out double s, out double l);
            return ColorHelper.ColorHelp.HSL2RGB(h * 360.0, s, Math.Min(1.0, l * (1.0 + (lightnessAdd / 100.0))));
        }

        /// <summary>
        /// Reapplies SetColor to every pad with its stored ColorID so changed Color*AddL values
        /// take effect; a local copy is made because SetColor takes the pad by ref.
        /// </summary>
        public void AdjustAllColors()
        {
            for (int i = 0; i < ChordPads.Count; i++)
            {
                ChordPadControl cpd1 = ChordPads[i];
                SetColor(ChordPads[i].ChordPadSetup.ColorID, ref cpd1);
            }
        }

        /// <summary>
        /// Builds vertical two-stop gradients, top to bottom, for the normal, selected and
        /// activated looks from the palette entry for colorID, each adjusted by its own lightness
        /// offset. The border uses the palette border colour when enabled and black otherwise. The
        /// ID is written back to the setup so AdjustAllColors can reapply it.
        /// </summary>
        public void SetColor(int colorID, ref ChordPadControl cPad)
        {

            cPad.NormalBrush = new LinearGradientBrush(AdjustColor(ColorHelper.ColorHelp.GetColor(colorID).Normal1, ColorNormAddL), AdjustColor(ColorHelper.ColorHelp.GetColor(colorID).Normal2, ColorNormAddL), new Point(0, 0), new Point(0, 1));
            cPad.SelectedBrush = new LinearGradientBrush(AdjustColor(ColorHelper.ColorHelp.GetColor(colorID).Selected1, ColorSelAddL), AdjustColor(ColorHelper.ColorHelp.GetColor(colorID).Selected2, ColorSelAddL), new Point(0, 0), new Point(0, 1));
            cPad.ActiveBrush = new LinearGradientBrush(AdjustColor(ColorHelper.ColorHelp.GetColor(colorID).Activated1, ColorActAddL), AdjustColor(ColorHelper.ColorHelp.GetColor(colorID).Activated2, ColorActAddL), new Point(0, 0), new Point(0, 1));

            cPad.TextBrush = new SolidColorBrush(ColorHelper.ColorHelp.GetColor(colorID).TextColor);
            if (ColorHelper.ColorHelp.GetColor(colorID).BorderEnabled == true)
            {
                cPad.MainBorder.BorderBrush = new SolidColorBrush(ColorHelper.ColorHelp.GetColor(colorID).BorderColor);
            }
            else
            {
                cPad.MainBorder.BorderBrush = Brushes.Black;
            }
            cPad.ChordPadSetup.ColorID = colorID;
        }

        /// <summary>
        /// Out-of-range indexes are ignored. A pad that is currently triggered is released first,
        /// then this pad is unhooked and taken off the canvas and out of the list. LastActivatedCP
        /// is pulled back when it points past the new end, and tags are renumbered so later pads'
        /// Tag again matches their shifted index. Example: removing pad 1 of 4 turns pads 2 and 3
        /// into 1 and 2.
        /// </summary>
        public void RemoveChordPad(int Index)
        {
            if ((Index < 0) | (Index > (ChordPads.Count - 1)))
                return;

            if (bolChordPadIsTriggered)
            {
                TriggerUp();
            }

            // A pad that still sounds (endless duration, toggled) is released here, while its
            // StateChange handler can still send the note-offs.
            if (ChordPads[Index].State == ChordPadControl.BellState.Activated)
            {
                ChordPads[Index].ChordPadSetup.IsToggled = false;
                ChordPads[Index].State = ChordPadControl.BellState.Normal;
            }

            ChordPads[Index].MouseEnter -= ChordPad_MouseEnter;
            ChordPads[Index].MouseLeave -= ChordPad_MouseLeave;
            ChordPads[Index].StateChange -= ChordPad_StateChange;
            ChordPads[Index].NoteTimerEnd -= ChordPad_NoteTimerEnd;
            ChordPads[Index].MouseDown -= ChordPad_MouseDown;
            ChordPads[Index].MouseUp -= ChordPad_MouseUp;
            ChordPads[Index].MouseLeftButtonDown -= ChordPad_MouseLeftButtonDown;
            ChordPads[Index].PreviewMouseLeftButtonDown -= ChordPad_PreviewMouseLeftButtonDown;
            ChordPads[Index].PreviewMouseLeftButtonUp -= ChordPad_PreviewMouseLeftButtonUp;
            ChordPads[Index].MouseMove -= ChordPad_MouseMove;
            ChordPads[Index].SizeChanged -= this.NewChordPad_SizeChanged;
            ChordPads[Index].ThumbResize -= Th1_DragDelta;
            ChordStack.Children.Remove(ChordPads[Index]);
            ChordPads.RemoveAt(Index);
            // With the last pad gone this writes -1, which the setter stores as is because there
            // are no pads to wrap into; the range checks in TriggerDown and TriggerUp then do
            // nothing.
            if (LastActivatedCP > ChordPads.Count - 1)
                LastActivatedCP = ChordPads.Count - 1;

            UpdatePlayIndicators(_LastActivatedCP, QueueIndicatorsVisible);
            ReTagChordPads();

        }



        private void NewChordPad_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IgnoreResizeEvent)
                return;

            // Keeps the setup's size in step, so re-applying the setup does not undo a resize.
            var cpd1 = sender as ChordPadControl;
            cpd1.ChordPadSetup.Width = e.NewSize.Width;
            cpd1.ChordPadSetup.Height = e.NewSize.Height;
        }

        /// <summary>
        /// Positions the most recently added pad according to ChordPadPlacing. With a single pad,
        /// or with no selection in the Sel* modes, the pad goes to 0,0 and the canvas height is
        /// left unchanged. Unless NoRoomWrap is set, a position that would run past the visible
        /// area wraps to a new row or column.
        /// </summary>
        public void AutoPos(bool NoRoomWrap = false)
        {
            // The Sel* and AtSel modes take the last entry of this ascending list, which is the
            // selected pad with the highest index.
            List<int> CPSel = GetSelectedCP();
            switch (ChordPadPlacing)
            {
                case ChordPadPlacing.LeftToRight:
                    {
                        // The new pad is ChordPads[Count-1] and the one before it is
                        // ChordPads[Count-2]; NextPos still holds the earlier pad's position from
                        // the previous call. Example: a previous pad 100 wide with 4-unit margins
                        // moves NextPos.X from 0 to 108.
                        if (ChordPads.Count > 1)
                        {
                            NextPos.X += ChordPads[ChordPads.Count - 2].ActualWidth + ChordPads[ChordPads.Count - 2].Margin.Left + ChordPads[ChordPads.Count - 2].Margin.Right;
                        }
                        else
                        {
                            NextPos = new Point(0, 0);
                            return;
                        }

                        // Wraps to a new row when the new pad would pass the viewport's right
                        // edge, then back to the top-left corner when it would pass the bottom.
                        if (!NoRoomWrap)
                        {
                            if (NextPos.X + ChordPads[ChordPads.Count - 1].ActualWidth + ChordPads[ChordPads.Count - 1].Margin.Left + ChordPads[ChordPads.Count - 1].Margin.Right + Scroll1.Margin.Left + Scroll1.Margin.Right > Scroll1.ActualWidth)
                            {
                                NextPos.X = 0;
                                NextPos.Y += ChordPads[ChordPads.Count - 2].ActualHeight + ChordPads[ChordPads.Count - 2].Margin.Top + ChordPads[ChordPads.Count - 2].Margin.Bottom;
                            }

                            if (NextPos.Y + ChordPads[ChordPads.Count - 1].ActualHeight + ChordPads[ChordPads.Count - 1].Margin.Top + ChordPads[ChordPads.Count - 1].Margin.Bottom + Scroll1.Margin.Top + Scroll1.Margin.Bottom > Scroll1.ActualHeight)
                            {
                                NextPos = new Point(0, 0);
                            }
                        }
                        break;
                    }
                case ChordPadPlacing.SelToRight:
                    {
                        // Starts from the canvas position of the last selected pad and steps one
                        // pad width plus both margins to the right.
                        if (ChordPads.Count > 1 && CPSel.Count > 0)
                        {
                            NextPos.X = Canvas.GetLeft(ChordPads[CPSel[CPSel.Count - 1]]);
                            NextPos.Y = Canvas.GetTop(ChordPads[CPSel[CPSel.Count - 1]]);
                            NextPos.X += ChordPads[CPSel[CPSel.Count - 1]].ActualWidth + ChordPads[CPSel[CPSel.Count - 1]].Margin.Left + ChordPads[CPSel[CPSel.Count - 1]].Margin.Right;
                        }
                        else
                        {
                            NextPos = new Point(0, 0);
                            return;
                        }

                        // If another pad width would not fit after that slot, a new row starts at
                        // X 0 below the selected pad.
                        if (!NoRoomWrap)
                        {
                            if (NextPos.X + ChordPads[CPSel[CPSel.Count - 1]].ActualWidth + ChordPads[CPSel[CPSel.Count - 1]].Margin.Left + ChordPads[CPSel[CPSel.Count - 1]].Margin.Right + Scroll1.Margin.Left + Scroll1.Margin.Right > Scroll1.ActualWidth)
                            {
                                NextPos.X = 0;
                                NextPos.Y += ChordPads[CPSel[CPSel.Count - 1]].ActualHeight + ChordPads[CPSel[CPSel.Count - 1]].Margin.Bottom;
                            }
                        }

                        break;
                    }
                case ChordPadPlacing.SelToBottom:
                    {
                        // Starts below the last selected pad, stepping its height plus bottom
                        // margin; on overflow the pad goes to the top of the next column to the
                        // right.
                        if (ChordPads.Count > 1 && CPSel.Count > 0)
                        {
                            NextPos.X = Canvas.GetLeft(ChordPads[CPSel[CPSel.Count - 1]]);
                            NextPos.Y = Canvas.GetTop(ChordPads[CPSel[CPSel.Count - 1]]);
                            NextPos.Y += ChordPads[CPSel[CPSel.Count - 1]].ActualHeight + ChordPads[CPSel[CPSel.Count - 1]].Margin.Bottom;
                        }
                        else
                        {
                            NextPos = new Point(0, 0);
                            return;
                        }

                        if (!NoRoomWrap)
                        { 
                            if (NextPos.Y + ChordPads[CPSel[CPSel.Count - 1]].ActualHeight + ChordPads[CPSel[CPSel.Count - 1]].Margin.Top + ChordPads[CPSel[CPSel.Count - 1]].Margin.Bottom + Scroll1.Margin.Top + Scroll1.Margin.Bottom > Scroll1.ActualHeight)
                            {
                                NextPos.Y = 0;
                                NextPos.X += ChordPads[CPSel[CPSel.Count - 1]].ActualWidth + ChordPads[CPSel[CPSel.Count - 1]].Margin.Left + ChordPads[CPSel[CPSel.Count - 1]].Margin.Right;
                            }
                        }
                        break;
                    }
                case ChordPadPlacing.AtSel:
                    {
                        // Cascades the new pad 16 units right and down from the last selected pad,
                        // with no wrap check.
                        if (ChordPads.Count > 1 && CPSel.Count > 0)
                        {
                            NextPos.X = Canvas.GetLeft(ChordPads[CPSel[CPSel.Count - 1]]) + 16;
                            NextPos.Y = Canvas.GetTop(ChordPads[CPSel[CPSel.Count - 1]]) + 16;
                        }
                        else
                        {
                            NextPos = new Point(0, 0);
                            return;
                        }
                        break;
                    }
            }

            // Places the new pad, sets the canvas height to reach its bottom edge plus margins,
            // and scrolls down when the canvas is now taller than the viewport so the new pad is
            // in view.
            Canvas.SetLeft(ChordPads[ChordPads.Count - 1], NextPos.X);
            Canvas.SetTop(ChordPads[ChordPads.Count - 1], NextPos.Y);
            ChordStack.Height = NextPos.Y + ChordPads[ChordPads.Count - 1].Height + ChordPads[ChordPads.Count - 1].Margin.Top + ChordPads[ChordPads.Count - 1].Margin.Bottom + Scroll1.Margin.Top + Scroll1.Margin.Bottom;
            if (ChordStack.Height > Scroll1.RenderSize.Height)
                Scroll1.ScrollToBottom();
        }

        /// <summary>
        /// Handles a pad's resize thumb. The dragged pad's own size is snapped to the grid. Each
        /// other selected pad either takes the dragged pad's size (ResizeToSameSize) or gets the
        /// thumb's horizontal and vertical change added to its own size and snapped, with an axis
        /// skipped when its result is negative. Example with grid 8: a pad grown to 105 wide is
        /// snapped to 104.
        /// </summary>
        private void Th1_DragDelta(object sender, DragDeltaEventArgs e)
        {
            bool WidthToggle = false;
            bool HeightToggle = false;
            ChordPadControl s = sender as ChordPadControl;
            if (WidthToggle || HeightToggle)
                return;

            Point DeltaSize = new Point(s.Width, s.Height);
            SnapToGrid(ref DeltaSize);
            s.Width = DeltaSize.X;
            s.Height = DeltaSize.Y;
            for (int i = 0; i < ChordPads.Count; i++)
            {
                Point calcPadSize = new Point(e.HorizontalChange + ChordPads[i].Width, e.VerticalChange + ChordPads[i].Height);
                SnapToGrid(ref calcPadSize);
                if ((!ChordPads[i].Equals(s)) && (ChordPads[i].Selected))
                {
                    if (calcPadSize.X >= 0)
                    {
                        if (!WidthToggle)
                        {
                            if (ResizeToSameSize)
                            {
                                ChordPads[i].Width = s.Width;
                            }
                            else
                            {
                                ChordPads[i].Width = calcPadSize.X;
                            }

                        }
                    }

                    if (calcPadSize.Y >= 0)
                    {
                        if (!HeightToggle)
                        {
                            if (ResizeToSameSize)
                            {
                                ChordPads[i].Height = s.Height;
                            }
                            else
                            {
                                ChordPads[i].Height = calcPadSize.Y;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In move/resize mode, records where inside the pad the button went down and captures the
        /// mouse so MouseMove keeps arriving while the cursor outruns the pad; listeners then get
        /// ChordPadMoveResizeBegin.
        /// </summary>
        private void ChordPad_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChordPadControl cpc = sender as ChordPadControl;
            if (MoveResizeModeEnabled)
            {
                ClickPos = e.GetPosition(cpc);
                IsDragging = true;
                cpc.CaptureMouse();
                ChordPadMoveResizeBegin?.Invoke(this, new EventArgs());
            }
        }


        /// <summary>
        /// Does two independent jobs: it sends CC values while an activated CC pad is dragged
        /// vertically, and it moves pads during an edit-mode drag.
        /// </summary>
        private void ChordPad_MouseMove(object sender, MouseEventArgs e)
        {
            ChordPadControl cps = sender as ChordPadControl;
            if (cps.State == ChordPadControl.BellState.Activated)
            {
                if (cps.SendCC && cps.ChordPadSetup.CCMouseMode)
                {
                    // Maps the cursor's height in the pad onto CCLoVal..CCHiVal; the middle term
                    // reduces to CCHiVal - CCLoVal, so the bottom gives CCLoVal and the top
                    // CCHiVal. Example: height 100, cursor at y 25 and range 0..127 give
                    // 75/100*127 = 95.25, clamped and truncated to 95. The clamp covers a captured
                    // cursor above or below the pad.
                    double dval = Math.Round(cps.Height - e.GetPosition(cps).Y) / cps.Height * (127 - cps.ChordPadSetup.CCLoVal - (127 - cps.ChordPadSetup.CCHiVal)) + cps.ChordPadSetup.CCLoVal;
                    int ccVal = (int)Math.Max(cps.ChordPadSetup.CCLoVal, Math.Min(cps.ChordPadSetup.CCHiVal, dval));

                    MidiCCSend?.Invoke(cps, new MidiCCArgs(cps.ChordPadSetup.Channel, cps.ChordPadSetup.CCNum, ccVal));
                    cps.UpdateCCDisplay(ccVal);

                }
            }

            if (IsDragging)
            {
                // A move with the button already up ends the drag and releases capture.
                if (e.LeftButton == MouseButtonState.Released)
                {
                    IsDragging = false;
                    cps.ReleaseMouseCapture();
                }
                else
                {
                    // Converts the cursor to canvas coordinates minus the grab offset and the
                    // pad's margin, which gives the pad's new top-left Canvas position.
                    Point MousePointer = e.GetPosition(ChordStack);
                    Point canvasPosition = new Point(MousePointer.X - ClickPos.X - cps.Margin.Left,
                    MousePointer.Y - ClickPos.Y - cps.Margin.Top);
                    // Any movement marks the dragged pad selected and announces it, so it counts
                    // as part of the selection that moves together.
                    if ((canvasPosition.X - Canvas.GetLeft(cps) != 0) | (canvasPosition.Y - Canvas.GetTop(cps) != 0))
                    {
                        ChordPadWasMovedResized = true;
                        cps.Selected = true;
                        SelectionChanged?.Invoke(this, new EventArgs());
                    }

                    // Other selected pads are shifted by the snapped delta measured against this
                    // pad's old position, so this pad must move last; moving it first would make
                    // the delta zero.
                    SnapToGrid(ref canvasPosition);
                    if ((MultiSelectEnabled) | (MoveResizeModeEnabled))
                    {
                        for (int i = 0; i < ChordPads.Count; i++)
                        {
                            if ((!ChordPads[i].Equals(cps)) && (ChordPads[i].Selected))
                            {
                                Canvas.SetLeft(ChordPads[i], Canvas.GetLeft(ChordPads[i]) + canvasPosition.X - Canvas.GetLeft(cps));
                                Canvas.SetTop(ChordPads[i], Canvas.GetTop(ChordPads[i]) + canvasPosition.Y - Canvas.GetTop(cps));
                            }
                        }
                    }

                    Canvas.SetLeft(cps, canvasPosition.X);
                    Canvas.SetTop(cps, canvasPosition.Y);
                }
            }
        }

        /// <summary>
        /// Clears Selected on every pad except the one at index except (-1 keeps none), then raises
        /// SelectionChanged once.
        /// </summary>
        public void DeselectChordPads(int except = -1)
        {
            for (int i = ChordPads.Count - 1; i > -1; i--)
            {
                if (i != except)
                    ChordPads[i].Selected = false;
            }

            SelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Removes pads from the end so the indexes of pads still waiting to be removed do not
        /// shift; each RemoveChordPad call releases a sounding pad first.
        /// </summary>
        public void RemoveAllChordPads()
        {
            for (int i = ChordPads.Count - 1; i > -1; i--)
            {
                RemoveChordPad(i);
            }
            NextPos = new Point(0, 0);
            // Stored unchanged as 0 because no pads remain for the setter to wrap into.
            LastActivatedCP = 0;
        }

        /// <summary>
        /// Fires when a pad's note timer, started by HandleChordRelease, runs out: the active pad
        /// drops back to the Selected look, any other pad to Normal, and the triggered flag clears.
        /// </summary>
        private void ChordPad_NoteTimerEnd(object sender, EventArgs e)
        {
            ChordPadControl cps = sender as ChordPadControl;
            if ((int)cps.Tag == LastActivatedCP)
            {
                cps.State = ChordPadControl.BellState.Selected;
            }
            else
            {
                cps.State = ChordPadControl.BellState.Normal;
            }
            bolChordPadIsTriggered = false;
        }

        /// <summary>
        /// Finds the nearest pad whose setup does not set IgnoreQueue, starting at StartCP itself.
        /// Forward searches upward and wraps to 0; backward searches downward and wraps to the last
        /// pad. When every pad is ignored StartCP comes back unchanged, and with no pads the result
        /// is -1. Example with 5 pads where pads 3 and 4 are ignored: forward from 3 gives 0, and
        /// backward from 4 gives 2.
        /// </summary>
        public int FindValidCP(int StartCP, bool SearchForward)
        {
            int resultPad = -1;
            if (ChordPads.Count < 1)
                return -1;

            if (SearchForward)
            {
                for (int i = StartCP; i < ChordPads.Count; i++)
                {
                    if (!ChordPads[i].ChordPadSetup.IgnoreQueue)
                    {
                        resultPad = i;
                        break;
                    }
                }
                if (resultPad == -1)
                {
                    for (int i = 0; i < StartCP; i++)
                    {
                        if (!ChordPads[i].ChordPadSetup.IgnoreQueue)
                        {
                            resultPad = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                for (int i = StartCP; i > -1; i--)
                {
                    if (!ChordPads[i].ChordPadSetup.IgnoreQueue)
                    {
                        resultPad = i;
                        break;
                    }
                }
                if (resultPad == -1)
                {
                    for (int i = ChordPads.Count - 1; i > StartCP; i--)
                    {
                        if (!ChordPads[i].ChordPadSetup.IgnoreQueue)
                        {
                            resultPad = i;
                            break;
                        }
                    }
                }
            }

            if (resultPad == -1)
            {
                resultPad = StartCP;
            }
            return resultPad;
        }

        /// <summary>
        /// Tries up to 1023 random pads and takes the first one that has notes or sends CC, is not
        /// IgnoreQueue and, in AltRandomMode, is not the active pad. If every try fails,
        /// LastActivatedCP stays unchanged and the caller retriggers the current pad. FindValidCP
        /// returns the drawn pad itself here because it already passed the IgnoreQueue test.
        /// </summary>
        private void SelectRandom()
        {
            if (ChordPads.Count == 0)
                return;

            int newPad = RandomNum.Next(ChordPads.Count);
            for (int i = 0; i < 1023; i++)
            {
                newPad = RandomNum.Next(ChordPads.Count);
                if (ChordPads[newPad].ChordNotes.Count > 0 || ChordPads[newPad].ChordPadSetup.SendCC)
                {
                    if (!ChordPads[newPad].ChordPadSetup.IgnoreQueue)
                    {
                        if (!((newPad == LastActivatedCP) && AltRandomMode))
                        {
                            newPad = FindValidCP(newPad, true);
                            LastActivatedCP = newPad;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Triggers by indicator role. Play retriggers the active pad; Next and Prev first step
        /// ChordCueStepSize valid pads away; Random picks a pad; each of these then resets the step
        /// to 1. Skip plays nothing and only widens the step.
        /// </summary>
        public void TriggerDown(ChordPadControl.IndicateMode triggermode, bool IsBreathTriggered)
        {
            switch (triggermode)
            {
                case ChordPadControl.IndicateMode.Play:
                    TriggerDown(IsBreathTriggered);
                    ChordCueStepSize = 1;
                    break;

                case ChordPadControl.IndicateMode.Next:
                    LastActivatedCP = FindValidCP(LastActivatedCP + ChordCueStepSize, true);
                    TriggerDown(IsBreathTriggered);
                    ChordCueStepSize = 1;
                    break;

                case ChordPadControl.IndicateMode.Prev:
                    LastActivatedCP = FindValidCP(LastActivatedCP - ChordCueStepSize, false);
                    TriggerDown(IsBreathTriggered);
                    ChordCueStepSize = 1;
                    break;

                case ChordPadControl.IndicateMode.Skip:
                    // Skip cycles the step through 1, 2, ..., Count-1 and back to 1. Example with
                    // 5 pads: 1, 2, 3, 4, then 1.
                    if (ChordCueStepSize > ChordPads.Count - 2)
                        ChordCueStepSize = 1;
                    else ChordCueStepSize += 1;
                    break;

                case ChordPadControl.IndicateMode.Random:
                    {
                        SelectRandom();
                        TriggerDown(IsBreathTriggered);
                        ChordCueStepSize = 1;
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Makes the given pad the active one and restarts it. Other pads lose their Selected look
        /// unless they are sounding or latched. For a pad that sends neither CC nor a program
        /// change, the remaining non-toggle pads, sounding ones included, are also set to Normal.
        /// If that pad has no notes, the reset is forced onto every pad, including itself and
        /// latched toggle pads.
        /// </summary>
        public void TriggerDown(int iChordPad, bool IsBreathTriggered)
        {
            if ((iChordPad > -1) & (iChordPad < ChordPads.Count))
            {
                ChordPadControl cpd1 = ChordPads[iChordPad];
                LastActivatedCP = (int)cpd1.Tag;
                ResetChordPadStates(LastActivatedCP);
                if((cpd1.ChordPadSetup.SendCC == false) & (cpd1.ChordPadSetup.SendPrgChange == false))
                    ResetChordPadStates(true, cpd1.ChordNotes.Count == 0, false);
                bolChordPadIsTriggered = true;
                if (bolChordPadIsTriggered)
                {
                    cpd1.RetriggerState();
                    
                }
                else
                {
                    cpd1.State = ChordPadControl.BellState.Activated;
                }

            }
        }

        /// <summary>
        /// Triggers the active pad. Outside multi-select, a toggle-mode pad goes through
        /// HandleToggle, so presses alternately latch and release it; every other pad goes straight
        /// to TriggerDown(int).
        /// </summary>
        public void TriggerDown(bool IsBreathTriggered)
        {
            if ((LastActivatedCP < 0) | (LastActivatedCP > ChordPads.Count - 1))
            {
                return;
            }

            if (ChordPads[LastActivatedCP].ChordPadSetup.ToggleMode & !MultiSelectEnabled)
            {
                HandleToggle(LastActivatedCP, IsBreathTriggered);
            }
            else
            {
                TriggerDown(LastActivatedCP, IsBreathTriggered);
            }
        }

        /// <summary>
        /// Releases the active pad unless it is a latched toggle pad outside multi-select, which
        /// keeps sounding until the next press toggles it off.
        /// </summary>
        public void TriggerUp()
        {
            if ((LastActivatedCP < 0) | (LastActivatedCP > ChordPads.Count - 1))
            {
                return;
            }

            if (ChordPads[LastActivatedCP].ChordPadSetup.ToggleMode & ChordPads[LastActivatedCP].ChordPadSetup.IsToggled == true & !MultiSelectEnabled)
            {
                return;
            }

            TriggerUp(LastActivatedCP);
        }

        /// <summary>
        /// Releases a pad, unless HandleChordRelease keeps it sounding or hands the release to its
        /// note timer, in which case nothing else happens here. Otherwise the pad matching
        /// activepad (or LastActivatedCP when -1) takes the Selected look. Any other pad also takes
        /// it outside multi-select and goes to Normal inside it.
        /// </summary>
        public void TriggerUp(int iChordPad, int activepad = -1)
        {
            if ((iChordPad > -1) & (iChordPad < ChordPads.Count))
            {
                ChordPadControl cpd1 = ChordPads[iChordPad];
                // Cleared before HandleChordRelease so the flag drops even when the release is
                // deferred.
                bolChordPadIsTriggered = false;
                if (HandleChordRelease(ref cpd1))
                    return;

                if ((int)cpd1.Tag == (activepad == -1 ? LastActivatedCP : activepad))
                {
                    cpd1.State = ChordPadControl.BellState.Selected;
                }
                else
                {
                    if (!MultiSelectEnabled)
                        cpd1.State = ChordPadControl.BellState.Selected;
                    else
                        cpd1.State = ChordPadControl.BellState.Normal;
                }
            }
        }

        /// <summary>
        /// Press handling for toggle pads: the first press triggers and the next releases, chosen
        /// from IsToggled before it flips. The flag flips only for pads with notes or CC output, so
        /// an empty pad never latches and every press triggers it again.
        /// </summary>
        private void HandleToggle(int iChordPad, bool IsBreathTriggered, int activepad = -1)
        {
            ChordPadControl cpd2 = ChordPads[iChordPad];
            LastActivatedCP = (int)cpd2.Tag;
            ResetChordPadStates(LastActivatedCP);
            if (cpd2.ChordPadSetup.IsToggled == false)
            {
                TriggerDown(LastActivatedCP, IsBreathTriggered);
            }
            else
            {
                TriggerUp((int)cpd2.Tag, activepad == -1 ? LastActivatedCP : activepad);
            }

            if (cpd2.ChordNotes.Count > 0 || cpd2.SendCC)
            {
                cpd2.ChordPadSetup.IsToggled = !cpd2.ChordPadSetup.IsToggled;
            }
        }

        /// <summary>
        /// On a press, a CC-mouse pad captures the mouse and sends the value under the cursor at
        /// once, using the same mapping as ChordPad_MouseMove. The click then makes this pad active
        /// and triggers it, unless hover triggering is on and IgnoreClickInMouseOver is set. A
        /// click is a mouse action, so the breath flag is cleared first.
        /// </summary>
        private void ChordPad_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ChordPadControl cpd1 = sender as ChordPadControl;
            if (cpd1.SendCC && cpd1.ChordPadSetup.CCMouseMode)
            {
                cpd1.CaptureMouse();
                double dval = Math.Round(cpd1.Height - e.GetPosition(cpd1).Y) / cpd1.Height * (127 - cpd1.ChordPadSetup.CCLoVal - (127 - cpd1.ChordPadSetup.CCHiVal)) + cpd1.ChordPadSetup.CCLoVal;
                int ccVal = (int)Math.Max(cpd1.ChordPadSetup.CCLoVal, Math.Min(cpd1.ChordPadSetup.CCHiVal, dval));

                MidiCCSend?.Invoke(this, new MidiCCArgs(cpd1.ChordPadSetup.Channel, cpd1.ChordPadSetup.CCNum, ccVal));
                cpd1.UpdateCCDisplay(ccVal);
                
            }

            if (MouseOverTrigger && IgnoreClickInMouseOver)
            {
                return;
            }

            ChordPadTriggeredByBreath = false;
            
            LastActivatedCP = (int)cpd1.Tag;
            TriggerDown(false);


        }

        /// <summary>
        /// On release, a CC-mouse pad sends its final value and gives up the capture unless a move
        /// drag still owns it. The pad is not released in hover mode, where MouseLeave does it, nor
        /// while breath-triggered, nor when it is a latched toggle pad; otherwise the active pad is
        /// released.
        /// </summary>
        private void ChordPad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            ChordPadControl cpd1 = sender as ChordPadControl;
            if (cpd1.State == ChordPadControl.BellState.Activated)
            {
                if (cpd1.SendCC && cpd1.ChordPadSetup.CCMouseMode)
                {
                    if (!IsDragging)
                       cpd1.ReleaseMouseCapture();
                    double dval = Math.Round(cpd1.Height - e.GetPosition(cpd1).Y) / cpd1.Height * (127 - cpd1.ChordPadSetup.CCLoVal - (127 - cpd1.ChordPadSetup.CCHiVal)) + cpd1.ChordPadSetup.CCLoVal;
                    int ccVal = (int)Math.Max(cpd1.ChordPadSetup.CCLoVal, Math.Min(cpd1.ChordPadSetup.CCHiVal, dval));

                    MidiCCSend?.Invoke(this, new MidiCCArgs(cpd1.ChordPadSetup.Channel, cpd1.ChordPadSetup.CCNum, ccVal));
                    cpd1.UpdateCCDisplay(ccVal);
                    
                }
            }

            if (MouseOverTrigger || ChordPadTriggeredByBreath)
            {
                return;
            }

            if (cpd1.ChordPadSetup.ToggleMode && cpd1.ChordPadSetup.IsToggled)
            {
                return;
            }

            TriggerUp();
        }

        /// <summary>
        /// Runs as the tunnelling preview, ahead of MouseLeftButtonDown, so the selection is
        /// settled before a drag starts. Ctrl toggles this pad. A plain click on an unselected pad
        /// replaces the selection with it, while a plain click on an already selected pad keeps the
        /// group so all of it can be dragged. LastSelectedCP is recorded in every mode.
        /// </summary>
        private void ChordPad_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChordPadControl cps = sender as ChordPadControl;
            int selectedcount = 0;
            LastSelectedCP = (int)cps.Tag;
            if (!MultiSelectEnabled && !MoveResizeModeEnabled)
                return;

            // Counts the selected pads other than the clicked one; a plain click needs to clear
            // them only when there are some.
            for (int i = ChordPads.Count - 1; i > -1; i--)
            {
                if (i != (int)cps.Tag && ChordPads[i].Selected)
                    selectedcount++;
            }

            if (ControlKeyPressed)
            {
                cps.Selected = !cps.Selected;
            }
            else
            {
                if ((selectedcount > 0) && (!cps.Selected))
                    DeselectChordPads((int)cps.Tag);
                cps.Selected = true;
            }
            SelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Ends an edit-mode drag: it releases capture, sizes the canvas to the far edges of all
        /// pads and, when any pad now sits left of or above 0, shifts the selected pads back by
        /// that overshoot. Example: a leftmost edge at -24 moves each selected pad 24 units right.
        /// </summary>
        private void ChordPad_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ChordPadControl cps = sender as ChordPadControl;

            ChordPadWasMovedResized = false;
            if (MoveResizeModeEnabled)
            {
                IsDragging = false;
                cps.ReleaseMouseCapture();

                Point ExtremeMax = GetMinMaxPos(true, false);
                ChordStack.Width = ExtremeMax.X;
                ChordStack.Height = ExtremeMax.Y;
                Point ExtremeMin = GetMinMaxPos(false, false);
                for (int i = 0; i < ChordPads.Count; i++)
                {
                    if (ChordPads[i].Selected)
                    {
                        if (ExtremeMin.X < 0)
                            Canvas.SetLeft(ChordPads[i], Canvas.GetLeft(ChordPads[i]) - ExtremeMin.X);
                        if (ExtremeMin.Y < 0)
                            Canvas.SetTop(ChordPads[i], Canvas.GetTop(ChordPads[i]) - ExtremeMin.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Hovering makes a pad active. With MouseOverTrigger set, the pad plays at once. With the
        /// button held or breath triggering, moving onto a pad plays it, so a sweep plays pad after
        /// pad. Otherwise the other pads lose their highlight and this pad shows Selected unless it
        /// is already sounding.
        /// </summary>
        private void ChordPad_MouseEnter(object sender, MouseEventArgs e)
        {
            ChordPadControl cps = sender as ChordPadControl;
            
            LastActivatedCP = (int)cps.Tag;
            if (MouseOverTrigger)
            {
                
                TriggerDown(false);
                return;
            }

            if ((e.LeftButton == MouseButtonState.Pressed) || (ChordPadTriggeredByBreath))
            {
                TriggerDown(ChordPadTriggeredByBreath);
                return;
            }

            ResetChordPadStates(LastActivatedCP);

            if (cps.State != ChordPadControl.BellState.Activated)
                    cps.State = ChordPadControl.BellState.Selected;
        }

        /// <summary>
        /// Leaving a pad releases it, except toggle pads outside multi-select, which stay latched;
        /// LastSelectedCP is passed as the pad that keeps the Selected look.
        /// </summary>
        private void ChordPad_MouseLeave(object sender, MouseEventArgs e)
        {
            ChordPadControl cps = sender as ChordPadControl;


            if (cps.ChordPadSetup.ToggleMode && !MultiSelectEnabled)
            {
                return;
            }
            TriggerUp((int)cps.Tag, LastSelectedCP);
        }

        /// <summary>
        /// Returns true when the release is handled here and the caller must leave the pad's state
        /// alone. Endless-duration pads that send no CC and are not toggle pads keep sounding. A
        /// sounding pad with a note duration starts its note timer instead of stopping, with 10 for
        /// CC, empty or toggle pads and -1 otherwise, and NoteTimerEnd later resets it. False means
        /// a plain release should follow.
        /// </summary>
        private bool HandleChordRelease(ref ChordPadControl cpd1)
        {
            if (cpd1.ChordPadSetup.NoteDurationEnabled && cpd1.ChordPadSetup.NoteDurationEndless && !cpd1.ChordPadSetup.SendCC && !cpd1.ChordPadSetup.ToggleMode)
            {
                return true;
            }
            if (cpd1.ChordPadSetup.NoteDurationEnabled && cpd1.State == ChordPadControl.BellState.Activated)
            {
                if (cpd1.ChordPadSetup.SendCC || cpd1.ChordNotes.Count == 0 || cpd1.ToggleMode)
                {
                    cpd1.StartNoteTimer(10);
                }
                else
                {
                    cpd1.StartNoteTimer(-1);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Translates a pad's BellState change into ChordPadStateChange, mapping Normal to KeyUp,
        /// Activated to KeyDown and Selected to Selected for both the old and the new state. The
        /// event carries the pad's Tag as its index, plus its notes, velocity, channel and the
        /// breath flag, and fires once when the new state is any of those three.
        /// </summary>
        private void ChordPad_StateChange(object sender, ChordPadEventArgs e)
        {
            ChordPadControl cpd1 = sender as ChordPadControl;
            ChordPadManagerEventArgs ret = new ChordPadManagerEventArgs
            {
                Tag = (int)cpd1.Tag,
                SelectedNotes = cpd1.ChordNotes,
                Velocity = cpd1.Velocity,
                BreathTriggered = ChordPadTriggeredByBreath,
                Channel = cpd1.Channel
            };

            switch (e.StateOld)
            {
                case ChordPadControl.BellState.Normal:
                    ret.StateOld = ChordPadState.KeyUp;
                    break;
                case ChordPadControl.BellState.Activated:
                    ret.StateOld = ChordPadState.KeyDown;
                    break;
                case ChordPadControl.BellState.Selected:
                    ret.StateOld = ChordPadState.Selected;
                    break;
            }

            switch (e.State)
            {
                case ChordPadControl.BellState.Normal:
                    ret.State = ChordPadState.KeyUp;
                    ChordPadStateChange?.Invoke(this, ret);

                    break;
                case ChordPadControl.BellState.Activated:
                    ret.State = ChordPadState.KeyDown;
                    ChordPadStateChange?.Invoke(this, ret);

                    break;
                case ChordPadControl.BellState.Selected:
                    ret.SelectedNotes = cpd1.ChordNotes;
                    ret.State = ChordPadState.Selected;
                    ChordPadStateChange?.Invoke(this, ret);

                    break;
            }
        }

        /// <summary>
        /// KeyDown starts at 0 because None takes -1.
        /// </summary>
        public enum ChordPadState
        {
            None = -1,
            KeyDown,
            KeyUp,
            Selected
        }
        /// <summary>
        /// Binds two-way by default and pushes each change back to the binding source at once.
        /// </summary>
        public static readonly DependencyProperty BreathPlayOrderProperty = DependencyProperty.Register("BreathPlayOrder", typeof(PlayOrder), typeof(ChordPadManager),
              new FrameworkPropertyMetadata(PlayOrder.Normal, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
              { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback(OnBreathPlayOrderPropertyChanged) });
        public PlayOrder BreathPlayOrder
        {
            get { return (PlayOrder)GetValue(BreathPlayOrderProperty); }
            set { SetValue(BreathPlayOrderProperty, value); }
        }

        private static void OnBreathPlayOrderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadManager).OnBreathPlayOrderPropertyChanged(e);
        }

        private void OnBreathPlayOrderPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        public static readonly DependencyProperty ChordCueModeProperty = DependencyProperty.Register("ChordCueMode", typeof(bool), typeof(ChordPadManager),
              new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
              { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback(OnChordCueModePropertyChanged) });

        public bool ChordCueMode
        {
            get { return (bool)GetValue(ChordCueModeProperty); }
            set { SetValue(ChordCueModeProperty, value); }
        }

        private static void OnChordCueModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadManager).OnChordCueModePropertyChanged(e);
        }

        private void OnChordCueModePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Defaults to 1.75; every change is copied to all pads through UpdateExpo, and AddChordPad
        /// copies it to each new pad.
        /// </summary>
        public static readonly DependencyProperty ExpoProperty = DependencyProperty.Register("Expo", typeof(double), typeof(ChordPadManager),
             new FrameworkPropertyMetadata(1.75, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
             { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback(OnExpoPropertyChanged) });

        public double Expo
        {
            get { return (double)GetValue(ExpoProperty); }
            set { SetValue(ExpoProperty, value); }
        }

        static void OnExpoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadManager).OnExpoPropertyChanged(e);
        }

        void OnExpoPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateExpo();
        }

        /// <summary>
        /// When set, hovering triggers pads and leaving releases them; ChordPad_MouseDown, MouseUp
        /// and MouseEnter read it directly.
        /// </summary>
        public static readonly DependencyProperty MouseOverTriggerProperty = DependencyProperty.Register("MouseOverTrigger", typeof(bool), typeof(ChordPadManager),
             new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault) { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        public bool MouseOverTrigger
        {
            get { return (bool)GetValue(MouseOverTriggerProperty); }
            set { SetValue(MouseOverTriggerProperty, value); }
        }

        static void OnMouseOverTriggerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadManager).OnMouseOverTriggerPropertyChanged(e);
        }

        void OnMouseOverTriggerPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateMouseOverTrigger();
        }


        /// <summary>
        /// With MouseOverTrigger on, makes ChordPad_MouseDown ignore clicks apart from sending
        /// CC-mouse values.
        /// </summary>
        public static readonly DependencyProperty IgnoreClickInMouseOverProperty = DependencyProperty.Register("IgnoreClickInMouseOver", typeof(bool), typeof(ChordPadManager), 
            new PropertyMetadata(false, OnIgnoreClickInMouseOverPropertyChanged));
        public bool IgnoreClickInMouseOver
        {
            get { return (bool)GetValue(IgnoreClickInMouseOverProperty); }
            set { SetValue(IgnoreClickInMouseOverProperty, value); }
        }

        static void OnIgnoreClickInMouseOverPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadManager).OnIgnoreClickInMouseOverPropertyChanged(e);
        }

        void OnIgnoreClickInMouseOverPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private void UpdateExpo()
        {
            for (int i = 0; i < ChordPads.Count; i++)
                ChordPads[i].Expo = Expo;
        }

        /// <summary>
        /// Copies the manager's MouseOverTrigger into every pad's setup.
        /// </summary>
        private void UpdateMouseOverTrigger()
        {
            for (int i = 0; i < ChordPads.Count; i++)
                ChordPads[i].ChordPadSetup.MouseOverTrigger = MouseOverTrigger;
        }

        /// <summary>
        /// Walks upward and clears Selected on every pad except index Except, then raises
        /// SelectionChanged once; DuplicateSelected uses it to leave a single source pad selected.
        /// </summary>
        public void UnselectChordPads(int Except = -1)
        {
            for (int i = 0; i < ChordPads.Count; i++)
            {
                if (Except != i)
                {
                    ChordPads[i].Selected = false;
                }
            }

            SelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Restores the rule that Tag equals list index after any add or remove.
        /// </summary>
        private void ReTagChordPads()
        {
            for (int i = 0; i < ChordPads.Count; i++)
                ChordPads[i].Tag = i;
        }
        /// <summary>
        /// Sets pads to Normal and clears their latch. A pad is skipped when it is the active pad
        /// and IgnoreLastSel is set, or when it is a toggle pad outside multi-select, unless
        /// forcereset overrides both; ignoretoggle spares toggle pads even then. Example:
        /// forcereset true with ignoretoggle false resets every pad.
        /// </summary>
        public void ResetChordPadStates(bool IgnoreLastSel, bool forcereset, bool ignoretoggle = false)
        {
            for (int i = 0; i < ChordPads.Count; i++)
            {
                if ((i != LastActivatedCP || !IgnoreLastSel) || forcereset)
                {
                    if (!ChordPads[i].ChordPadSetup.ToggleMode || MultiSelectEnabled || forcereset)
                    {
                        if (!(ChordPads[i].ChordPadSetup.ToggleMode && ignoretoggle))
                        {
                            ChordPads[i].ChordPadSetup.IsToggled = false;
                            ChordPads[i].State = ChordPadControl.BellState.Normal;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears only highlights: every pad except ignorepadnum goes to Normal unless it is
        /// sounding or a latched toggle pad.
        /// </summary>
        public void ResetChordPadStates(int ignorepadnum)
        {
            for (int i = 0; i < ChordPads.Count; i++)
            {
                if (i != ignorepadnum)
                {
                    if (!ChordPads[i].ChordPadSetup.IsToggled || !ChordPads[i].ChordPadSetup.ToggleMode)
                    {
                        if (ChordPads[i].State != ChordPadControl.BellState.Activated)
                        {
                            ChordPads[i].State = ChordPadControl.BellState.Normal;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fits the canvas to the pads' far edges on each axis where that extent is smaller than
        /// the viewport; a larger extent leaves that axis unchanged.
        /// </summary>
        private void ChordStack_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (GetMinMaxPos(true, false).X < Scroll1.ActualWidth) ChordStack.Width = GetMinMaxPos(true, false).X;
            if (GetMinMaxPos(true, false).Y < Scroll1.ActualHeight) ChordStack.Height = GetMinMaxPos(true, false).Y;
        }

        /// <summary>
        /// Bounding box of the pads on the canvas: the smallest left/top, or the largest
        /// right/bottom including margins. With no pads the minimum is double.MaxValue on both axes
        /// and the maximum is 0,0. Only children whose exact type is ChordPadControl count.
        /// </summary>
        private Point GetMinMaxPos(bool getMaxVal, bool useSelectedOnly = false)
        {
            Point currMin = new Point(double.MaxValue, double.MaxValue);
            Point currMax = new Point(0, 0);
            foreach (Object o in ChordStack.Children)
            {
                if (o.GetType().Equals(typeof(ChordPadControl)))
                {
                    ChordPadControl cpds = o as ChordPadControl;
                    if (cpds.Selected || !useSelectedOnly)
                    {
                        currMin.X = Math.Min(Canvas.GetLeft(cpds), currMin.X);
                        currMin.Y = Math.Min(Canvas.GetTop(cpds), currMin.Y);
                        currMax.X = Math.Max(Canvas.GetLeft(cpds) + cpds.ActualWidth + cpds.Margin.Left + cpds.Margin.Right, currMax.X);
                        currMax.Y = Math.Max(Canvas.GetTop(cpds) + cpds.ActualHeight + cpds.Margin.Top + cpds.Margin.Bottom, currMax.Y);
                    }
                }
            }
            if (getMaxVal)
                return currMax;
            return currMin;
        }

        /// <summary>
        /// Indexes of the selected pads in ascending order; AutoPos relies on the last entry being
        /// the highest.
        /// </summary>
        private List<int> GetSelectedCP()
        {
            List<int> resArr = new List<int>();

            for (int i = 0; i < ChordPads.Count; i++)
            {
                if (ChordPads[i].Selected)
                    resArr.Add(i);
            }

            return resArr;
        }

        /// <summary>
        /// Rounds each axis to the nearest multiple of the spacing, and Math.Round sends exact
        /// halves to the even step. Example with spacing 8: 13 becomes 16, 11 becomes 8, and 20
        /// (2.5 steps) becomes 16.
        /// </summary>
        private void SnapToGrid(ref Point pos)
        {
            if (SnapToGridEnabled)
            {
                pos.X = Math.Round(pos.X / GridSpacing.X) * GridSpacing.X;
                pos.Y = Math.Round(pos.Y / GridSpacing.Y) * GridSpacing.Y;
            }
        }

        /// <summary>
        /// Starts a rubber-band selection in multi-select or edit mode: it captures the mouse on
        /// the grid, shows a zero-size box at the press point and, without Ctrl, clears the
        /// selection first.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A pad's MouseDown bubbles up to the grid; only a click on the grid itself starts one.
            if ((!MultiSelectEnabled && !MoveResizeModeEnabled) || e.OriginalSource != theGrid)
                return;

            SelectionMouseDown = true;
            SelectionMouseDownPos = e.GetPosition(theGrid);
            theGrid.CaptureMouse();
            Canvas.SetLeft(selectionBox, SelectionMouseDownPos.X);
            Canvas.SetTop(selectionBox, SelectionMouseDownPos.Y);
            selectionBox.Width = 0;
            selectionBox.Height = 0;
            selectionBox.Visibility = Visibility.Visible;

            if (!ControlKeyPressed)
                DeselectChordPads();
        }

        /// <summary>
        /// Ends the rubber band and hides the box; the selection made while dragging stays.
        /// </summary>
        private void Grid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!MultiSelectEnabled && !MoveResizeModeEnabled)
                return;

            SelectionMouseDown = false;
            theGrid.ReleaseMouseCapture();
            selectionBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds the rectangle from the press point and the cursor so any drag direction works,
        /// then reselects after every move. Example: a press at (100, 50) with the cursor at (40,
        /// 80) gives left 40, top 50, width 60 and height 30.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (SelectionMouseDown)
            {
                Point mousepos = e.GetPosition(theGrid);
                if (SelectionMouseDownPos.X < mousepos.X)
                {
                    Canvas.SetLeft(selectionBox, SelectionMouseDownPos.X);
                    selectionBox.Width = mousepos.X - SelectionMouseDownPos.X;
                }
                else
                {
                    Canvas.SetLeft(selectionBox, mousepos.X);
                    selectionBox.Width = SelectionMouseDownPos.X - mousepos.X;
                }

                if (SelectionMouseDownPos.Y < mousepos.Y)
                {
                    Canvas.SetTop(selectionBox, SelectionMouseDownPos.Y);
                    selectionBox.Height = mousepos.Y - SelectionMouseDownPos.Y;
                }
                else
                {
                    Canvas.SetTop(selectionBox, mousepos.Y);
                    selectionBox.Height = SelectionMouseDownPos.Y - mousepos.Y;
                }

                SelectInRect(Canvas.GetLeft(selectionBox), Canvas.GetTop(selectionBox), selectionBox.Width, selectionBox.Height);
            }
        }

        /// <summary>
        /// Scales the selected pads, or every pad when none is selected, by fact. Shrinking is
        /// refused outright if any affected pad would reach its MinWidth or MinHeight. Positions
        /// scale too, then shift back so the smallest left and top stay where they were. Example:
        /// lefts 100 and 300 with fact 2 scale to 200 and 600 and shift back by 100 to 100 and 500,
        /// so the gap doubles while the first pad stays put.
        /// </summary>
        public void ResizeAllPads(double fact)
        {
            bool someSelected = true;
            double minxpos = double.MaxValue;
            double minypos = double.MaxValue;
            double minScaledXpos = double.MaxValue;
            double minScaledYpos = double.MaxValue;
            int sels = 0;


            for (int i = 0; i < ChordPads.Count; i++)
            {
                if (ChordPads[i].Selected)
                    sels++;
            }

            if (sels == 0)
                someSelected = false;

            if (fact < 1)
            {
                for (int i = 0; i < ChordPads.Count; i++)
                {
                    if (ChordPads[i].Selected || !someSelected)
                    {
                        if (ChordPads[i].Width * fact <= ChordPads[i].MinWidth)
                            return;
                        if (ChordPads[i].Height * fact <= ChordPads[i].MinHeight)
                            return;
                    }
                }
            }

            for (int i = 0; i < ChordPads.Count; i++)
            {
                if (ChordPads[i].Selected || !someSelected)
                {
                    double left = Canvas.GetLeft(ChordPads[i]);
                    double top = Canvas.GetTop(ChordPads[i]);
                    if (left <= minxpos)
                    {
                        minxpos = Canvas.GetLeft(ChordPads[i]);
                    }

                    if (top <= minypos)
                    {
                        minypos = Canvas.GetTop(ChordPads[i]);
                    }

                    // The smallest scaled positions feed the anchor offset below.
                    if (left * fact <= minScaledXpos)
                    {
                        minScaledXpos = left * fact;
                    }

                    if (top * fact <= minScaledYpos)
                    {
                        minScaledYpos = top * fact;
                    }
                }
            }
            for (int i = 0; i < ChordPads.Count; i++)
            {
                if (ChordPads[i].Selected || !someSelected)
                {
                    ChordPads[i].Width *= fact;
                    ChordPads[i].Height *= fact;
                    Canvas.SetLeft(ChordPads[i], Canvas.GetLeft(ChordPads[i]) * fact - (minScaledXpos - minxpos));
                    Canvas.SetTop(ChordPads[i], Canvas.GetTop(ChordPads[i]) * fact - (minScaledYpos - minypos));
                }
            }
        }

        /// <summary>
        /// Selects every pad whose rendered bounds overlap the rectangle, even partly, and
        /// deselects all others; edges that only touch do not count.
        /// </summary>
        private void SelectInRect(double x, double y, double w, double h)
        {
            for (int i = 0; i < ChordPads.Count; i++)
            {
                double px = Canvas.GetLeft(ChordPads[i]);
                double py = Canvas.GetTop(ChordPads[i]);
                double pw = px + ChordPads[i].RenderSize.Width;
                double ph = py + ChordPads[i].RenderSize.Height;
                if (pw > x && px < (x + w) && ph > y && py < (y + h))
                {
                    ChordPads[i].Selected = true;
                }
                else
                {
                    ChordPads[i].Selected = false;
                }
            }

            SelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Applies the same fit as ChordStack_SizeChanged when the viewport changes size.
        /// </summary>
        private void Scroll1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            {
                if (GetMinMaxPos(true, false).X < Scroll1.ActualWidth) ChordStack.Width = GetMinMaxPos(true, false).X;
                if (GetMinMaxPos(true, false).Y < Scroll1.ActualHeight) ChordStack.Height = GetMinMaxPos(true, false).Y;
            }
        }

        private void theGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Left or right Ctrl sets ControlKeyPressed, which PreviewMouseLeftButtonDown and
        /// Grid_MouseDown read; the key-up handler clears it.
        /// </summary>
        private void CP_Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {

            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                ControlKeyPressed = true;
            }
        }

        private void CP_Window_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.LeftCtrl || e.Key == System.Windows.Input.Key.RightCtrl)
            {
                ControlKeyPressed = false;
            }
        }

        /// <summary>
        /// Counts the octaves spanned by the pads' notes at or above lowestnote, leaving out pads
        /// whose transpose is frozen; a partial octave counts as a whole one. Example: lowest 48
        /// and highest 67 are 19 semitones apart, one full octave plus 7, so the result is 2.
        /// </summary>
        public int CheckOctaveCount(int lowestnote = 0)
        {
            double minnote = 127;
            double maxnote = 0;
            for (int j = 0; j < ChordPads.Count; j++)
            {
                for (int i = 0; i < ChordPads[j].ChordNotes.Count; i++)
                {
                    if (!ChordPads[j].ChordPadSetup.TransposeFrozen && ChordPads[j].ChordNotes[i] >= lowestnote)
                    {
                        if (ChordPads[j].ChordNotes[i] < minnote)
                        {
                            minnote = ChordPads[j].ChordNotes[i];
                        }
                        if (ChordPads[j].ChordNotes[i] > maxnote)
                        {
                            maxnote = ChordPads[j].ChordNotes[i];
                        }
                    }
                }
            }

            int numoct = (int)((maxnote - minnote) / 12);
            if (((maxnote - minnote) % 12) > 0)
            {
                numoct += 1;
            }

            return numoct;
        }

        /// <summary>
        /// Lets outside code raise SelectionChanged, for instance after setting pads' Selected
        /// directly.
        /// </summary>
        public void InvokeSelectionChange()
        {
            SelectionChanged?.Invoke(this, new EventArgs());
        }
    }
}
