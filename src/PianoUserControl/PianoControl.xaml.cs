/*
 * Draws a keyboard of ToneBellControl keys inside Grid1 and turns their state changes into
 * PianoKeyStateChange events that carry the key index, note number and velocity. GeneratePiano
 * builds the keys in chromatic order from index 0, which is laid out as a C. It numbers them from
 * LowestNote and hooks the mouse handlers, then ResizeKeys positions them; ClearPiano has to run
 * before each rebuild. The mouse handlers move keys between Activated, Selected and Normal,
 * sharing a drag flag and iLastSel, and PianoKey_StateChange maps each transition to KeyDown or
 * KeyUp. Dependency properties push Octave, Transpose and selection changes to every key, and
 * CalcVelocity turns the pointer's height on a key into a velocity clamped to 0–127.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using ToneBellUserControl;
using static ToneBellUserControl.ToneBellControl;


namespace PianoUserControl
{
    public partial class PianoControl : UserControl
    {
        /// <summary>
        /// Twelve sharp spellings followed by twelve flat spellings of the same pitch classes;
        /// GetNoteName indexes it with NoteNum % 12.
        /// </summary>
        private static readonly string[] NoteNames = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B",
            "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B"};
        /// <summary>
        /// Every set discards all keys and rebuilds them from Grid1's current size, even when the
        /// value is unchanged. This keeps PianoKeys.Count equal to KeyCount, which ResizeKeys
        /// relies on because it indexes PianoKeys up to KeyCount.
        /// </summary>
        public int KeyCount
        {
            get
            { return _KeyCount; }
            set
            {
                _KeyCount = value;
                ClearPiano();
                GeneratePiano();
            }
        }
        /// <summary>
        /// Width below which a key's note label is hidden. GeneratePiano compares it with the
        /// white-key width, and SetNotenamesVisibility compares it with each key's own width.
        /// </summary>
        private const int MIN_TEXT_VIS_BELLSIZE = 40;
        /// <summary>
        /// The setter only stores the value; existing keys keep their Note1 until GeneratePiano
        /// runs again, for example after KeyCount is set or on Loaded. With the defaults of 36 and
        /// 48 keys, the keys carry notes 36 to 83.
        /// </summary>
        public int LowestNote
        {
            get { return _LowestNote; }
            set { _LowestNote = value; }
        }
        /// <summary>
        /// Drag flag: set by MouseDown so that MouseEnter plays keys the pointer slides onto. It is
        /// cleared in MouseUp only when NoteDurationEnabled is false, and in MouseLeave.
        /// </summary>
        bool bolNoteIsTriggered = false;
        private int _Velocity;
        public enum PianoKeyState { KeyDown, KeyUp, Selected, None = -1 };
        /// <summary>
        /// Value that Velocity is reset to at construction and whenever VelocityFixed changes to
        /// true.
        /// </summary>
        public int VelocityDefault { get; set; } = 100;
        public event EventHandler<PianoKeyEventArgs> PianoKeyStateChange;
        /// <summary>
        /// Velocity sent with each event. While VelocityFixed is false, CalcVelocity overwrites it
        /// on each mouse-triggered state change; otherwise it is sent unchanged.
        /// </summary>
        public int Velocity
        {
            get { return _Velocity; }
            set { _Velocity = value; }
        }

        public static readonly DependencyProperty VelocityFixedProperty = DependencyProperty.Register
            ("VelocityFixed", typeof(bool), typeof(PianoControl), new FrameworkPropertyMetadata(true)
            { PropertyChangedCallback = OnVelocityActivePropertyChanged });
        public bool VelocityFixed
        {
            get { return (bool)GetValue(VelocityFixedProperty); }
            set { SetValue(VelocityFixedProperty, value); }
        }
        static void OnVelocityActivePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as PianoControl).OnVelocityActivePropertyChanged(e);

        /// <summary>
        /// Turning the fix on snaps Velocity back to VelocityDefault. Turning it off keeps the
        /// current value until the next mouse-triggered change computes a new one.
        /// </summary>
        void OnVelocityActivePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (VelocityFixed) Velocity = VelocityDefault;
        }

        public static readonly DependencyProperty MultiSelectModeProperty = DependencyProperty.Register
            ("MultiSelectMode", typeof(bool), typeof(PianoControl), new FrameworkPropertyMetadata(false)
            { PropertyChangedCallback = OnMultiSelectModePropertyChanged });
        public bool MultiSelectMode
        {
            get { return (bool)GetValue(MultiSelectModeProperty); }
            set { SetValue(MultiSelectModeProperty, value); }
        }
        static void OnMultiSelectModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as PianoControl).OnMultiSelectModePropertyChanged(e);

        /// <summary>
        /// Leaving multi-select clears ChordNoteSelected on every key; entering it changes nothing
        /// until keys are clicked.
        /// </summary>
        void OnMultiSelectModePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!MultiSelectMode) ResetSelectedNotes();
        }
        /// <summary>
        /// Keys in chromatic order; each key's list index equals its Tag and the offset of its
        /// Note1 from LowestNote.
        /// </summary>
        private List<ToneBellControl> PianoKeys = new List<ToneBellControl>();

        public static readonly DependencyProperty NoteNamesVisibleProperty = DependencyProperty.Register
            ("NoteNamesVisible", typeof(bool), typeof(PianoControl), new FrameworkPropertyMetadata(true)
            { PropertyChangedCallback = OnNoteNamesVisibleProperty });
        public bool NoteNamesVisible
        {
            get { return (bool)GetValue(NoteNamesVisibleProperty); }
            set { SetValue(NoteNamesVisibleProperty, value); }
        }
        static void OnNoteNamesVisibleProperty(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
           (d as PianoControl).OnNoteNamesVisibleProperty(e);

        void OnNoteNamesVisibleProperty(DependencyPropertyChangedEventArgs e)
        {
            SetNotenamesVisibility();
        }

        /// <summary>
        /// Only the MouseDown and MouseUp handlers read this, so MouseEnter and MouseLeave still
        /// change key states when it is false.
        /// </summary>
        public static readonly DependencyProperty MouseTriggerModeProperty = DependencyProperty.Register
            ("MouseTriggerMode", typeof(bool), typeof(PianoControl), new PropertyMetadata(true));
        public bool MouseTriggerMode
        {
            get { return (bool)GetValue(MouseTriggerModeProperty) ; }
            set { SetValue(MouseTriggerModeProperty, value ); }
        }

        public static readonly DependencyProperty OctaveProperty = DependencyProperty.Register
            ("Octave", typeof(int), typeof(PianoControl), new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
            {DefaultUpdateSourceTrigger=UpdateSourceTrigger.PropertyChanged ,
                PropertyChangedCallback = OnOctavePropertyChanged});

        public int Octave
        {
            get { return (int)GetValue(OctaveProperty); }
            set { SetValue(OctaveProperty, value); }
        }

        static void OnOctavePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as PianoControl).OnOctavePropertyChanged(e);

        /// <summary>
        /// Pushes the new value into every existing key; GeneratePiano copies Octave into keys
        /// built later.
        /// </summary>
        void OnOctavePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            for (int i = 0; i < PianoKeys.Count; i++)
            {
                PianoKeys[i].Octave = Octave;
            }
        }

        public static readonly DependencyProperty TransposeProperty = DependencyProperty.Register
           ("Transpose", typeof(int), typeof(PianoControl), new FrameworkPropertyMetadata(0,
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
           {DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = OnTransposePropertyChanged});
        public int Transpose
        {
            get { return (int)GetValue(TransposeProperty); }
            set { SetValue(TransposeProperty, value); }
        }
        static void OnTransposePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
           (d as PianoControl).OnTransposePropertyChanged(e);

        /// <summary>
        /// Same pattern as Octave: existing keys are updated now, and new keys get Transpose in
        /// GeneratePiano.
        /// </summary>
        void OnTransposePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            for (int i = 0; i < PianoKeys.Count; i++)
            {
                PianoKeys[i].Transpose = Transpose;
            }
        }


        /// <summary>
        /// Curve exponent that CalcVelocity reads on each call, so a change applies to the next
        /// press without any callback.
        /// </summary>
        public static readonly DependencyProperty ExpoProperty = DependencyProperty.Register
           ("Expo", typeof(double), typeof(PianoControl), new FrameworkPropertyMetadata(1.5,
               FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
           { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        public double Expo
        {
            get { return (double)GetValue(ExpoProperty); }
            set { SetValue(ExpoProperty, value); }
        }

        /// <summary>
        /// Lower end of the velocity range in CalcVelocity. Its callback does nothing, so a change
        /// takes effect at the next calculation.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register
            ("Offset", typeof(int), typeof(PianoControl), new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
            {DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = OnOffsetPropertyChanged});
        public int Offset
        {
            get { return (int)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }
        static void OnOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as PianoControl).OnOffsetPropertyChanged(e);

        void OnOffsetPropertyChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Upper end of the velocity range; together with Offset it rescales the raw curve value in
        /// CalcVelocity.
        /// </summary>
        public static readonly DependencyProperty MaxVelocityProperty = DependencyProperty.Register
            ("MaxVelocity", typeof(int), typeof(PianoControl), new FrameworkPropertyMetadata(127,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender)
            {DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = OnMaxVelocityPropertyChanged});
        public int MaxVelocity
        {
            get { return (int)GetValue(MaxVelocityProperty); }
            set { SetValue(MaxVelocityProperty, value); }
        }
        static void OnMaxVelocityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
            (d as PianoControl).OnMaxVelocityPropertyChanged(e);

        void OnMaxVelocityPropertyChanged(DependencyPropertyChangedEventArgs e)
        {

        }
       
        private int _KeyCount = 48;
        private int _LowestNote = 36;
        /// <summary>
        /// Tag of the key the pointer entered most recently, or -1 before any. MouseUp and
        /// ResetTonebellStates treat that key as the hovered one.
        /// </summary>
        private int iLastSel = -1;
        /// <summary>
        /// Fraction of a white key's width that is taken off to size a black key, so black keys are
        /// 75% as wide as white ones.
        /// </summary>
        private const double BLACK_WIDTH_FACT = 0.25;
        /// <summary>
        /// Black keys are 60% of Grid1's height and are anchored at the top.
        /// </summary>
        private const double BLACK_HEIGHT_FACT = 0.6;
        /// <summary>
        /// Sideways nudge for black keys, as a fraction of a white key's width, scaled by posFactor
        /// in ResizeKeys.
        /// </summary>
        private const double BLACK_X_OFFSET_FACT = 0.1;
        private int _NoteDuration = 700;
        private bool _NoteDurationEnabled = true;
        DispatcherTimer NoteTimer = new DispatcherTimer(DispatcherPriority.Normal);
        /// <summary>
        /// Backing list that every SelectedNotes get replaces, so it reflects the key flags rather
        /// than the last list that was set.
        /// </summary>
        List<int> _SelectedNotes = new List<int>();
        public PianoControl()
        {
            InitializeComponent();
            // VelocityFixed starts true without its callback running, so the fixed value is set here.
            Velocity = VelocityDefault;
        }

        /// <summary>
        /// Negative values become 0. The value goes to existing keys now and to new keys in
        /// GeneratePiano.
        /// </summary>
        public int NoteDuration
        {
            get { return _NoteDuration; }
            set
            {
                if (value < 0) value = 0;
                for (int i = 0; i < PianoKeys.Count; i++) PianoKeys[i].NoteDuration = value;
                _NoteDuration = value;
            }
        }
        /// <summary>
        /// When true, releasing or leaving a key starts that key's note timer instead of resetting
        /// its state, and MouseEnter skips the hover highlight and the reset of other keys.
        /// </summary>
        public bool NoteDurationEnabled
        {
            get { return _NoteDurationEnabled; }
            set
            {
                for (int i = 0; i < PianoKeys.Count; i++) PianoKeys[i].NoteDurationEnabled = value;
                _NoteDurationEnabled = value;
            }
        }

        /// <summary>
        /// get all selected notes or sets it, use for example to visulalize selection
        /// </summary>
        public List<int> SelectedNotes
        {
            // Builds a new list on each call from the Note1 of every key flagged
            // ChordNoteSelected, in key order.
            get
            {
                _SelectedNotes = new List<int>();
                for (int i = 0; i < PianoKeys.Count; i++) if (PianoKeys[i].ChordNoteSelected) _SelectedNotes.Add(PianoKeys[i].Note1);
                return _SelectedNotes;
            }
            // Clears all flags, then flags each key whose Note1 appears in the list; notes outside
            // the keyboard's range match no key and are skipped. The list is stored, but the next
            // get replaces it.
            set
            {
                _SelectedNotes = value;
                ResetSelectedNotes();
                for (int i = 0; i < _SelectedNotes.Count; i++)
                {
                    for (int i2 = 0; i2 < PianoKeys.Count; i2++)
                    {
                        if (PianoKeys[i2].Note1 == _SelectedNotes[i]) PianoKeys[i2].ChordNoteSelected = true;
                    }
                }
            }
        }
        /// <summary>
        /// Places keys by index modulo 12, so index 0 is laid out as a C whatever LowestNote is.
        /// Each white key advances iPos, and a black key is centred on the boundary at iPos *
        /// bellWidth before being nudged.
        /// </summary>
        private void ResizeKeys()
        {
            // -1 shifts C# and F# left, +1 shifts D# and A# right, and G# stays centred.
            double[] posFactor = { 0, -1, 0, 1, 0, 0, -1, 0, 0, 0, 1, 0 };
            // Five of every twelve keys are black, with the count truncated: 48 keys give 48 - 20
            // = 28 white keys, and 61 keys give 61 - 25 = 36.
            int whiteKeyCount = (int)(KeyCount - Math.Truncate((double)KeyCount / 12 * 5));
            double bellWidth = this.Grid1.ActualWidth / whiteKeyCount;
            double bellWidthBlack = bellWidth * BLACK_WIDTH_FACT;
            int iPos = 0;
            for (int i = 0; i < KeyCount; i++)
            {
                switch (i % 12)
                {
                    case 0: case 2: case 4: case 5: case 7: case 9: case 11:
                      Canvas.SetLeft(this.PianoKeys[i], iPos * bellWidth);
                      PianoKeys[i].Height = this.Grid1.ActualHeight;
                      PianoKeys[i].Width = bellWidth;
                      iPos++;
                      break;
                    default:
                        // The left edge is iPos*w - w/2 + 0.125w and the width is 0.75w, so the
                        // centre lands on iPos*w. With w = 40 and iPos = 1 (C#), the left edge is
                        // 25, and the -4 nudge moves it to 21.
                        Canvas.SetLeft(this.PianoKeys[i], (iPos * bellWidth-bellWidth/2) + bellWidthBlack/2
                           + (bellWidth * BLACK_X_OFFSET_FACT) * posFactor[i % 12]);
                        PianoKeys[i].Height = this.Grid1.ActualHeight * BLACK_HEIGHT_FACT;
                        PianoKeys[i].Width = bellWidth-bellWidthBlack;

                        break;
                }
            }
        }

        /// <summary>
        /// Creates one key and adds it to Grid1 and PianoKeys in the same order. Black keys get a
        /// top-aligned label, a dark vertical gradient and ZIndex 10 so they draw over the white
        /// keys they overlap. White keys get a bottom label and a flat light gray fill.
        /// </summary>
        private void AddBell(double dLeft, double dWidth, double dHeight, bool IsBlack)
        {
            ToneBellControl tbc = new ToneBellControl
            {
                DualNote = false,
                Orientation = Orientation.Vertical,
                FontSize = 10
            };
            this.Grid1.Children.Add(tbc);
            PianoKeys.Add(tbc);
            if (IsBlack)
            {
                tbc.VerticalTextAlignment = System.Windows.VerticalAlignment.Top;
                LinearGradientBrush myVerticalGradient = new LinearGradientBrush();

                myVerticalGradient.StartPoint = new Point(0, 0);
                myVerticalGradient.EndPoint = new Point(0, 1);
                myVerticalGradient.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(55, 55, 55), 0.0));
                myVerticalGradient.GradientStops.Add(new GradientStop(Colors.Black, 0.75));
                myVerticalGradient.GradientStops.Add(new GradientStop(Colors.Black, 0.90));
                myVerticalGradient.GradientStops.Add(new GradientStop(Colors.DimGray, 0.97));
                myVerticalGradient.GradientStops.Add(new GradientStop(System.Windows.Media.Color.FromRgb(35, 35, 35), 1.0));
                tbc.NormalBrush = myVerticalGradient;
                Panel.SetZIndex(tbc, 10);
            }
            else
            {
                tbc.VerticalTextAlignment = System.Windows.VerticalAlignment.Bottom;
                tbc.NormalBrush =Brushes.LightGray;
            }
        }

        /// <summary>
        /// Clears only the selection flag; key states are left as they are.
        /// </summary>
        public void ResetSelectedNotes()
        {
            for (int i = 0; i < PianoKeys.Count; i++) PianoKeys[i].ChordNoteSelected = false;
        }

        /// <summary>
        /// Marks each key whose Note1 is in the list. A marked key's next state change computes its
        /// velocity from the pointer when VelocityFixed is false.
        /// </summary>
        public void SetMouseTriggered(List<int> ChordNotes, bool State)
        {
          for (int i = 0; i < ChordNotes.Count ; i++)
          {
            for (int i2 = 0; i2 < PianoKeys.Count; i2++) 
            {
              if (PianoKeys[i2].Note1 == ChordNotes[i])  PianoKeys[i2].IsMouseTriggered = State; 
            }
          }
        }

        /// <summary>
        /// Applies the state to each key matching a listed note, and notes with no key are skipped.
        /// In RetriggerMode, a key whose StateOld and State are both Activated is retriggered
        /// instead of being set to the same state again.
        /// </summary>
        public void SetKeyStates(List<int> ChordNotes, BellState state, bool RetriggerMode =false)
        {
            for (int i=0;i<ChordNotes.Count;i++)
            {
                for (int i2=0;i2<PianoKeys.Count ;i2++) 
                {

                    if (PianoKeys[i2].Note1 == ChordNotes[i]) 
                    {
                        if ((RetriggerMode) &&(PianoKeys[i2].StateOld ==BellState.Activated) &&(PianoKeys[i2].State == BellState.Activated) )
                        {
                            PianoKeys[i2].RetriggerState();
                        }
                        else PianoKeys[i2].State = state;
                    }

                }
            }
             
        }
        /// <summary>
        /// Unhooks the six handlers before dropping the keys, so removed controls no longer call
        /// into this control. GeneratePiano adds keys only while PianoKeys.Count is below KeyCount
        /// and then hooks handlers on every key, so it must follow ClearPiano.
        /// </summary>
        public void ClearPiano()
        {
            for (int i = 0; i < PianoKeys.Count; i++)
            {
                PianoKeys[i].MouseEnter -= PianoKey_MouseEnter;
                PianoKeys[i].MouseLeave -= PianoKey_MouseLeave;
                PianoKeys[i].StateChange -= PianoKey_StateChange;
                PianoKeys[i].MouseDown -= PianoKey_MouseDown;
                PianoKeys[i].MouseMove -= PianoKey_MouseMove;
                PianoKeys[i].MouseUp -= PianoKey_MouseUp;
            }
            this.PianoKeys.Clear();
            this.Grid1.Children.Clear();
        }

        /// <summary>
        /// Walks the white keys with iPos cycling 0–6 (C to B). It adds each white key and then the
        /// black key above it, except after positions 2 and 6 (E and B). That gives 12 keys per
        /// octave in chromatic order, and 48 keys end on a B with no trailing black key.
        /// </summary>
        public void GeneratePiano()
        {
            int whiteKeyCount = (int)(KeyCount - Math.Truncate((double)KeyCount / 12 * 5));
            double bellWidth =  this.Grid1.ActualWidth  / whiteKeyCount  ;
            double bellWidthBlack = bellWidth * BLACK_WIDTH_FACT;
            int iPos = 0;
            for (int i = 0; i < KeyCount && PianoKeys.Count < KeyCount; i++)
            {
                AddBell(i*bellWidth, bellWidth, this.Grid1.ActualHeight,false);
                // Stops as soon as KeyCount keys exist, which can end on a white key before its
                // following black key is added, or on a black key.
                if (PianoKeys.Count == KeyCount) break;
                switch (iPos)
                {
                    case 2:break;
                    case 6:break;
                    default:
                        AddBell(i * bellWidth +bellWidth/2 + bellWidthBlack/2, bellWidth - bellWidthBlack,
                            this.Grid1.ActualHeight * BLACK_HEIGHT_FACT, true);
                        break;
                }
                iPos ++;
                if (iPos == 7) iPos = 0;
            }
            ResizeKeys();
            for (int i = 0; i < PianoKeys.Count; i++)
            {
                // Labels are hidden once a white key is narrower than MIN_TEXT_VIS_BELLSIZE or
                // names are off; SetNotenamesVisibility applies the same tests on resize.
                if (bellWidth < MIN_TEXT_VIS_BELLSIZE) PianoKeys[i].TextVisibility = Visibility.Hidden;
                else if (NoteNamesVisible) PianoKeys[i].TextVisibility = Visibility.Visible;
                else PianoKeys[i].TextVisibility = Visibility.Hidden;
                PianoKeys[i].CornerRadius = new CornerRadius(0, 0, 5, 5);
                PianoKeys[i].BorderBrush = Brushes.Black;
                PianoKeys[i].Foreground = Brushes.Gray;
                PianoKeys[i].SelectedBrush = Brushes.DarkGray;
                // Key i plays LowestNote + i. Tag = i is what events report as PianoKey and what
                // iLastSel compares against.
                PianoKeys[i].Note1 = LowestNote + i;
                PianoKeys[i].Octave = Octave;
                PianoKeys[i].Transpose = Transpose;
                PianoKeys[i].FontSize = 12;
                PianoKeys[i].MouseEnter += PianoKey_MouseEnter;
                PianoKeys[i].MouseLeave += PianoKey_MouseLeave;
                PianoKeys[i].StateChange += PianoKey_StateChange;
                PianoKeys[i].MouseDown += PianoKey_MouseDown;
                PianoKeys[i].MouseMove += PianoKey_MouseMove;
                PianoKeys[i].MouseUp += PianoKey_MouseUp;
                PianoKeys[i].Tag = i;
                PianoKeys[i].NoteDuration = NoteDuration;
                PianoKeys[i].NoteDurationEnabled = NoteDurationEnabled;
            }
        }

        /// <summary>
        /// Rebuilds the keyboard when Loaded fires, sizing the keys from Grid1 at that moment.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            ClearPiano();
            GeneratePiano();
        }

        private void Grid1_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Turns each key transition into at most one PianoKeyStateChange event.
        /// </summary>
        private void PianoKey_StateChange(object sender, ToneBellEventArgs e)
        {
            ToneBellControl tbc = sender as ToneBellControl;

            PianoKeyEventArgs pke = new PianoKeyEventArgs
            {
                PianoKey = (int)tbc.Tag,
                Note = tbc.Note1,
                IsMouseTriggered = tbc.IsMouseTriggered,
            };
            // Velocity is recomputed only for mouse-triggered keys while VelocityFixed is false.
            // Otherwise the last Velocity is sent, so a key changed through SetKeyStates reports
            // whatever the previous mouse hit produced.
            if (!VelocityFixed)
            {
                if (tbc.IsMouseTriggered) Velocity = CalcVelocity(Mouse.GetPosition(tbc).Y, tbc.ActualHeight);
                pke.Velocity = Velocity;
            }
            else pke.Velocity = Velocity;


            // Normal from any state except Selected, and Selected from Activated, both report
            // KeyUp; Activated reports KeyDown. Moving between Normal and Selected, which is the
            // hover highlight, raises nothing.
            switch (tbc.State)
            {
                case BellState.Normal:
                    if (e.BellStateOld != BellState.Selected)
                    {
                        pke.KeyState = PianoKeyState.KeyUp;
                        PianoKeyStateChange?.Invoke(this, pke);
                    }
                    break;
                case BellState.Selected:
                    if (e.BellStateOld == BellState.Activated)
                    {
                        pke.KeyState = PianoKeyState.KeyUp;
                        PianoKeyStateChange?.Invoke(this, pke);
                    }
                    break;
                case BellState.Activated:
                    pke.KeyState = PianoKeyState.KeyDown;
                    PianoKeyStateChange?.Invoke(this, pke);
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Marks the key as mouse-triggered before changing its state, so the StateChange handler
        /// takes velocity from the pointer. In multi-select, each click also toggles the chord
        /// flag. If StateOld reads Activated after the assignment, RetriggerState is called so a
        /// key that is already sounding plays again.
        /// </summary>
        private void PianoKey_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!MouseTriggerMode) return;
            ToneBellControl tbc = sender as ToneBellControl;
            tbc.IsMouseTriggered = true;
            if (MultiSelectMode) tbc.ChordNoteSelected = !tbc.ChordNoteSelected;

            tbc.State = BellState.Activated;
            if (tbc.StateOld == BellState.Activated)  //retrigger
            {
                tbc.RetriggerState();
            }

            bolNoteIsTriggered = true;
        }

        /// <summary>
        /// With note duration on, the key's own timer takes over and the drag flag stays set.
        /// Otherwise the last-entered key goes to Selected, which still reports KeyUp when coming
        /// from Activated, and any other key goes to Normal.
        /// </summary>
        private void PianoKey_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!MouseTriggerMode) return;
            ToneBellControl tbc = sender as ToneBellControl;

            if (NoteDurationEnabled) 
            { 
                tbc.StartNoteTimer(); 
                return;
            }            
            tbc.IsMouseTriggered = true;
            if ((int)tbc.Tag == iLastSel)
            {
                 tbc.State = BellState.Selected;
            }
            else tbc.State = BellState.Normal;
            bolNoteIsTriggered = false;
        }

        /// <summary>
        /// While dragging with the left button held after a MouseDown, the entered key is marked
        /// mouse-triggered and retriggered. Without note duration, every other key is then set to
        /// Normal, so the key just left reports KeyUp if it was still Activated. Without a drag,
        /// the entered key is only highlighted.
        /// </summary>
        private void PianoKey_MouseEnter(object sender, MouseEventArgs e)
        {
           
            ToneBellControl tbc = sender as ToneBellControl;
            if ((bolNoteIsTriggered) && (e.LeftButton == MouseButtonState.Pressed))
            {
                tbc.IsMouseTriggered = true;
                tbc.RetriggerState();
            }
            else if (!NoteDurationEnabled) tbc.State = BellState.Selected;
            iLastSel = (int)tbc.Tag;
            if (!NoteDurationEnabled) ResetTonebellStates(true);
        }

        /// <summary>
        /// Ignores keys the mouse did not trigger. Without note duration, leaving a key whose
        /// StateOld is Activated ends the drag. The key then returns to Normal and loses its
        /// mouse-triggered mark.
        /// </summary>
        private void PianoKey_MouseLeave(object sender, MouseEventArgs e)
        {
            ToneBellControl tbc = sender as ToneBellControl;
            if (!tbc.IsMouseTriggered) return;
            if (NoteDurationEnabled) 
            { 
                tbc.StartNoteTimer(); 
                return;
            }
            if (tbc.StateOld == BellState.Activated) bolNoteIsTriggered = false;
            tbc.State = BellState.Normal;
            tbc.IsMouseTriggered = false;
        }

        private void PianoKey_MouseMove(object sender, MouseEventArgs e)
        {

        }
        /// <summary>
        /// YPos is measured from the top of the key, so a press near the top is loudest. When Expo
        /// is above 0 the raw value is 127 - (y/h)^(Expo+1)*127, which with the default 1.5 gives
        /// 127 at the top and 0 at the bottom. When Expo is 0 or below it is
        /// ((h-y)/h)^(1-Expo)*127, which is linear at Expo 0: a quarter of the way down gives about
        /// 95.
        /// </summary>
        public int CalcVelocity(double YPos, double PanelH)
        {
            int vel;

            if (Expo + 1 > 1) vel = (int)(127 - (Math.Pow((YPos / PanelH), Expo + 1) * 127));
            else vel = (int)(Math.Pow((PanelH - YPos) / PanelH, -(Expo - 1)) * 127);
            // A pointer below the key gives a negative raw value, which counts as the softest.
            if (vel < 0) vel = 0;
            // Rescales the raw 0–127 value onto Offset..MaxVelocity and adds 1. With Offset 20 and
            // MaxVelocity 100, raw 0 becomes 21 and raw 127 becomes 101; with the defaults, raw
            // 127 becomes 128.
            vel = (int)((vel / 127d) * (127 - Offset - (127 - MaxVelocity)) + Offset)  + 1;
            // The raw value is not negative here, so Abs and the lower clamp only matter as guards.
            vel = Math.Abs(vel);
            if (vel < 0) vel = 0;
            // This clamp brings the top-of-key result of 128 back to 127.
            if (vel > 127) vel = 127;

            return vel;
        }

        /// <summary>
        /// Sets every key to Normal, sparing the last-entered key when IgnoreLastSel is true.
        /// Through PianoKey_StateChange, any key that goes from Activated to Normal this way
        /// reports KeyUp.
        /// </summary>
        public void ResetTonebellStates(bool IgnoreLastSel)
        {
            for (int i = 0; i < PianoKeys.Count; i++)
            {
              if ((i != iLastSel) || (!IgnoreLastSel))  PianoKeys[i].State = BellState.Normal;
            }
        }

        /// <summary>
        /// Re-lays out the existing keys at the new size and reapplies label visibility; the keys
        /// are not rebuilt.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (PianoKeys.Count > 0) ResizeKeys();
            SetNotenamesVisibility();
         }

        /// <summary>
        /// Numbers octaves as NoteNum / 12 - 2, so note 60 is C3 and note 0 is C-2. Integer
        /// division truncates toward zero, so a negative number has a negative remainder and
        /// returns an empty string unless it is a multiple of 12: -1 returns empty, and -12 returns
        /// C-3.
        /// </summary>
        public static string GetNoteName(int NoteNum)
        {
            int iOct = NoteNum / 12 - 2;
            int iPos = NoteNum % 12;
            if (iPos < 0) return "";
            return string.Format("{0}{1}", NoteNames[iPos], iOct);

        }


        /// <summary>
        /// Tests each key's own Width, so a black key, at 75% of a white key's width, hides its
        /// label first. With white keys 50 wide, black keys are 37.5 wide and their labels are
        /// hidden.
        /// </summary>
        private void SetNotenamesVisibility()
        {
            for (int i = 0; i < PianoKeys.Count; i++)
            {
                if (PianoKeys[i].Width < MIN_TEXT_VIS_BELLSIZE)  PianoKeys[i].TextVisibility = Visibility.Hidden;
                else if(NoteNamesVisible) PianoKeys[i].TextVisibility = Visibility.Visible;
                else PianoKeys[i].TextVisibility = Visibility.Hidden;
            }
        } 
    }
    /// <summary>
    /// Payload of PianoKeyStateChange: PianoKey is the key's index (its Tag) and Note is its Note1.
    /// KeyState stays None and Velocity stays 100 unless the sender sets them. PianoControl's
    /// handler sets both but leaves Octave and Transpose at 0.
    /// </summary>
    public class PianoKeyEventArgs : EventArgs
    {
        public bool IsMouseTriggered { get; set; }
        public int Note { get; set; }
        public int PianoKey { get; set; }
        public int Octave { get; set; }
        public int Transpose { get; set; }
        public PianoControl.PianoKeyState KeyState { get; set; } = PianoControl.PianoKeyState.None;
        public int Velocity { get; set; } = 100;
    }
}
