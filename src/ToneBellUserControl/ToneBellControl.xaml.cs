// ToneBellControl.xaml.cs
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace ToneBellUserControl {
    /// <summary>
    /// Payload of StateChange. The constructor fills BellState, BellStateOld, IsMouseTriggered and
    /// IsNote2. A change of the second bell is also reported through BellState and BellStateOld,
    /// with IsNote2 set to true.
    /// </summary>
    public class ToneBellEventArgs : EventArgs {
        public ToneBellControl.BellState BellState { get; set; }
        public ToneBellControl.BellState BellStateOld { get; set; }
        public ToneBellControl.BellState BellState2 { get; set; }
        public ToneBellControl.BellState BellStateOld2 { get; set; }
        /// <summary>
        /// Copied from the control's IsMouseTriggered at the moment the event is raised.
        /// </summary>
        public bool IsMouseTriggered { get; set; }
        public bool IsNote2 { get; set; }

        public ToneBellEventArgs( ToneBellControl.BellState bellstate, ToneBellControl.BellState bellstateold, bool ismousetriggered, bool isnote2 ) {
            BellState = bellstate;
            BellStateOld = bellstateold;
            IsMouseTriggered = ismousetriggered;
            IsNote2 = isnote2;
        }
    }

    /// <summary>
    /// Interaction logic for ToneBellControl.xaml
    /// </summary>
    public partial class ToneBellControl : UserControl {
        #region event
        /// <summary>
        /// Raised by the State and State2 setters only when the stored state really changes and the
        /// matching note is not LO_NOTE; it is raised synchronously, so handlers run before the
        /// setter returns.
        /// </summary>
        public event EventHandler<ToneBellEventArgs> StateChange;
        #endregion
        #region state
        /// <summary>
        /// Picks the bell background in SetBellColor; Activated is the transient state that
        /// NoteTimer_Tick and RetriggerState fall back from.
        /// </summary>
        public enum BellState {
            Normal,
            Selected,
            Activated
        }
        private BellState _State = BellState.Normal;
        public BellState State {
            get => _State;
            // StateOld is overwritten on every assignment, even with an unchanged value, so
            // assigning Activated twice leaves StateOld as Activated and the next timer tick falls
            // back to Normal. Both rectangles are repainted before the event, so handlers already
            // see the new color.
            set {
                StateOld = _State;
                _State = value;
                SetBellColor( _State, State2 );
                // No event for an unchanged value, or for a bell whose Note1 is the empty marker
                // LO_NOTE (-1).
                if( StateOld != _State && Note1 != LO_NOTE ) {
                    StateChange?.Invoke( this, new ToneBellEventArgs(_State, StateOld, IsMouseTriggered, false ) );
                }
            }
        }
        public BellState StateOld { get; set; } = BellState.Normal;

        private BellState _State2 = BellState.Normal;
        public BellState State2 {
            get => _State2;
            // Same rules as State but for the second rectangle: events are gated on Note2 and
            // flagged IsNote2. NoteTimer_Tick and RetriggerState never touch this state.
            set {
                StateOld2 = _State2;
                _State2 = value;
                SetBellColor( _State, State2 );
                if( StateOld2 != _State2 && Note2 != LO_NOTE ) {
                    StateChange?.Invoke( this, new ToneBellEventArgs( _State2, StateOld2, IsMouseTriggered, true ) );
                }
            }
        }
        public BellState StateOld2 { get; set; } = BellState.Normal;
        #endregion
        #region brush properties
        private Brush _FontBrush = Brushes.Yellow;
        public Brush FontBrush { 
            get => _FontBrush;
            set => _FontBrush = value;
        }
        #endregion
        #region note duration
        private int _NoteDuration = 700;
        /// <summary>
        /// Timer length in milliseconds that StartNoteTimer uses when no explicit interval is
        /// passed; negative input is clamped, e.g. -50 is stored as 0.
        /// </summary>
        public int NoteDuration {
            get => _NoteDuration;
            set {
                if( value < 0 ) {
                    value = 0;
                }
                _NoteDuration = value;
            }
        }
        public bool NoteDurationEnabled { get; set; } = true;
        #endregion
        #region chordselect
        private bool _ChordSelect = false;
        private bool _ChordSelect2 = false;

        /// <summary>
        /// Repaints only when the flag actually changes and raises no StateChange; the flag tints
        /// Normal and Selected but not Activated, see SetBellColor.
        /// </summary>
        public bool ChordNoteSelected {
            get {
                return _ChordSelect;
            }
            set {
                if( _ChordSelect != value ) {
                    _ChordSelect = value;
                    SetBellColor( State, State2 );
                }
            }
        }
        public bool ChordNoteSelected2 {
            get {
                return _ChordSelect2;
            }
            set {
                if( _ChordSelect2 != value ) {
                    _ChordSelect2 = value;
                    SetBellColor( State, State2 );
                }
            }
        }
        //additional notes for surrounding chords
        public List<int> AddNotes1 { get; set; } = new List<int>();
        public List<int> AddNotes2 { get; set; } = new List<int>();

        #endregion
        #region triggertype
        /// <summary>
        /// The control never resets this; whatever value is stored when State or State2 changes,
        /// including changes made by the timer tick, is copied into the event args.
        /// </summary>
        public bool IsMouseTriggered {
            get; set;
        } = false;
        #endregion
        #region note name
        /// <summary>
        /// GetNoteName indexes with NoteNum % 12, which is at most 11, so only the first twelve
        /// sharp spellings are read.
        /// </summary>
        private static readonly string[] NoteNames = {
            "C","C#","D","D#","E","F","F#","G","G#","A","A#","B","C","Db","D","Eb","E","F","Gb","G","Ab","A","Bb","B"
        };
        #endregion
        #region currently executing note
        /// <summary>
        /// NoteTimer_Tick stops the timer on its first tick, so each start fires once. Being a
        /// DispatcherTimer, its Tick runs on the UI thread, so the state change and repaint there
        /// can touch the visual elements directly.
        /// </summary>
        public DispatcherTimer NoteTimer { get; set; } = new DispatcherTimer( DispatcherPriority.Normal );
        #endregion


        #region Octave
        /// <summary>
        /// Shifts only the displayed note name by 12 semitones per step; the callback just
        /// refreshes the text through ShowNotes, and Note1, Note2 and the events are unaffected.
        /// </summary>
        public static readonly DependencyProperty OctaveProperty =
        DependencyProperty.Register( "Octave",
                                     typeof( int ),
                                     typeof( ToneBellControl ),
                                     new FrameworkPropertyMetadata(
                                        0,
                                        FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault )
                                    { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback( OnOctavePropertyChanged ) } );
        public int Octave {
            get { return (int)GetValue( OctaveProperty ); }
            set { SetValue( OctaveProperty, value ); }
        }
        private static void OnOctavePropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( d as ToneBellControl ).OnOctavePropertyChanged( e );
        }
        private void OnOctavePropertyChanged( DependencyPropertyChangedEventArgs e ) {
            ShowNotes();
        }
        #endregion
        #region Transpose
        /// <summary>
        /// Semitone offset added to the displayed name only, e.g. Note1 60 with Transpose 2 shows
        /// D3. It is not coerced, so the shown note can go past 127, e.g. 127 with Octave 1 shows
        /// G9.
        /// </summary>
        public static readonly DependencyProperty TransposeProperty =
        DependencyProperty.Register( "Transpose",
                                     typeof( int ),
                                     typeof( ToneBellControl ),
                                     new FrameworkPropertyMetadata(
                                        0,
                                        FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault )
                                    { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback( OnTransposePropertyChanged ) } );
        public int Transpose {
            get { return (int)GetValue( TransposeProperty ); }
            set { SetValue( TransposeProperty, value ); }
        }
        private static void OnTransposePropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( d as ToneBellControl ).OnTransposePropertyChanged( e );
        }
        private void OnTransposePropertyChanged( DependencyPropertyChangedEventArgs e ) {
            ShowNotes();
        }
        #endregion
        #region orientation
        /// <summary>
        /// Changing it re-runs SetupView, which decides whether the two rectangles sit side by side
        /// or stacked when DualNote is on.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
        DependencyProperty.Register( "Orientation",
                                     typeof( Orientation ),
                                     typeof( ToneBellControl ),
                                     new FrameworkPropertyMetadata(
                                        Orientation.Horizontal,
                                        FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault )
                                    { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback( OnOrientationChanged ) } );
        public Orientation Orientation {
            get { return (Orientation)GetValue( OrientationProperty ); }
            set { SetValue( OrientationProperty, value ); }
        }
        private static void OnOrientationChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( d as ToneBellControl ).OnOrientationChanged( e );
        }
        private void OnOrientationChanged( DependencyPropertyChangedEventArgs e ) {
            SetupView();
        }
        #endregion

        #region note 1
        /// <summary>
        /// The default 0 lies inside the coerced range, so a fresh bell counts as a real note and
        /// raises events; only -1 or anything lower marks it empty.
        /// </summary>
        [System.ComponentModel.Category( "Allgemein" )]
        public int Note1 {
            get { return (int)GetValue( Note1Property ); }
            set { SetValue( Note1Property, value ); }
        }
        public static readonly DependencyProperty Note1Property =
            DependencyProperty.Register( "Note1",
                                     typeof( int ),
                                     typeof( ToneBellControl ),
                                     new FrameworkPropertyMetadata(
                                       0,
                                        FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault ) 
                                    { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback( OnNote1PropertyChanged ), CoerceValueCallback = new CoerceValueCallback( CoerceNote1 ) } );
        private static void OnNote1PropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( d as ToneBellControl ).OnNote1PropertyChanged( e );
        }
        void OnNote1PropertyChanged( DependencyPropertyChangedEventArgs e ) {
            ShowNotes();
        }
        /// <summary>
        /// Clamps to LO_NOTE..HI_NOTE, e.g. 200 becomes 127 and -10 becomes -1. That value is the
        /// empty marker that ShowNotes renders as "---" and that silences StateChange for this
        /// bell. In-range values are returned as the original boxed object.
        /// </summary>
        public static object CoerceNote1( DependencyObject d, object value ) {
            var note = (int)value;
            if( note < LO_NOTE ) {
                return LO_NOTE;
            }
            if( note > HI_NOTE ) {
                return HI_NOTE;
            }
            return value;
        }
        #endregion
        #region note 2
        [System.ComponentModel.Category( "Allgemein" )]
        public int Note2 {
            get { return (int)GetValue( Note2Property ); }
            set { SetValue( Note2Property, value ); }
        }
        public static readonly DependencyProperty Note2Property =
            DependencyProperty.Register( "Note2",
                                     typeof( int ),
                                     typeof( ToneBellControl ),
                                     new FrameworkPropertyMetadata(
                                       0,
                                        FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault )
                                    { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback( OnNote2PropertyChanged ), CoerceValueCallback = new CoerceValueCallback( CoerceNote2 ) } );
        private static void OnNote2PropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( d as ToneBellControl ).OnNote2PropertyChanged( e );
        }
        void OnNote2PropertyChanged( DependencyPropertyChangedEventArgs e ) {
            ShowNotes();
        }
        /// <summary>
        /// Same clamp as CoerceNote1, applied to Note2.
        /// </summary>
        public static object CoerceNote2( DependencyObject d, object value ) {
            var note = (int)value;
            if( note < LO_NOTE ) {
                return LO_NOTE;
            }
            if( note > HI_NOTE ) {
                return HI_NOTE;
            }
            return value;
        }
        #endregion
        #region chord
        /// <summary>
        /// When true the second rectangle is shown and placed next to or under the first. Toggling
        /// calls SetupView but not SetBellColor; SetBellColor always paints both rectangles anyway.
        /// </summary>
        public bool DualNote {
            get { return (bool)GetValue( DualNoteProperty ); }
            set { SetValue( DualNoteProperty, value ); }
        }
        public static readonly DependencyProperty DualNoteProperty =
            DependencyProperty.Register( "DualNote",
                                     typeof( bool ),
                                     typeof( ToneBellControl ),
                                     new FrameworkPropertyMetadata(
                                       false,
                                        FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault )
                                    { DefaultUpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged, PropertyChangedCallback = new PropertyChangedCallback( DualNotePropertyChanged ) } );
        private static void DualNotePropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( d as ToneBellControl ).DualNotePropertyChanged( e );
        }
        void DualNotePropertyChanged( DependencyPropertyChangedEventArgs e ) {
            SetupView();
        }
        #endregion
        #region TextVisibility
        /// <summary>
        /// No change callback is registered for this or for TextVisibility, so changing them runs
        /// none of this class's code.
        /// </summary>
        public VerticalAlignment VerticalTextAlignment {
            get { return (VerticalAlignment)GetValue( VerticalTextAlignmentProperty ); }
            set { SetValue( VerticalTextAlignmentProperty, value ); }
        }
        public static readonly DependencyProperty VerticalTextAlignmentProperty =
            DependencyProperty.Register( nameof( VerticalTextAlignment ), typeof( VerticalAlignment ), typeof( ToneBellControl ), new PropertyMetadata( VerticalAlignment.Center ) );
        public Visibility TextVisibility {
            get { return (Visibility)GetValue( TextVisibilityProperty ); }
            set { SetValue( TextVisibilityProperty, value ); }
        }
        public static readonly DependencyProperty TextVisibilityProperty =
            DependencyProperty.Register( nameof( TextVisibility ), typeof( Visibility ), typeof( ToneBellControl ), new PropertyMetadata( Visibility.Visible ) );
        #endregion
        #region brushes
        //https://social.msdn.microsoft.com/Forums/ja-JP/8f2b7375-e186-43c7-ac24-aee80247f1d1/52
        public Brush NormalBrush {
            get { return (Brush)GetValue( NormalBrushProperty ); }
            set { SetValue( NormalBrushProperty, value ); }
        }
        /// <summary>
        /// Default brushes live in the static metadata, so every instance shares the same default
        /// Brush objects until a value is set. Any brush change repaints through
        /// OnBrushColorChanged using the current State and State2.
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty =
            DependencyProperty.Register( nameof( NormalBrush ), typeof( Brush ), typeof( ToneBellControl ), new PropertyMetadata( new BrushConverter().ConvertFrom( "#ff031730" ) as Brush, OnBrushColorChanged ) );
        public Brush SelectedBrush {
            get { return (Brush)GetValue( SelectedBrushProperty ); }
            set { SetValue( SelectedBrushProperty, value ); }
        }
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register( nameof( SelectedBrush ), typeof( Brush ), typeof( ToneBellControl ), new PropertyMetadata( new BrushConverter().ConvertFrom( "#ff660066" ) as Brush, OnBrushColorChanged ) );
        public Brush ActiveBrush {
            get { return (Brush)GetValue( ActiveBrushProperty ); }
            set { SetValue( ActiveBrushProperty, value ); }
        }
        public static readonly DependencyProperty ActiveBrushProperty =
            DependencyProperty.Register( nameof( ActiveBrush ), typeof( Brush ), typeof( ToneBellControl ), new PropertyMetadata( Brushes.DarkOrange, OnBrushColorChanged ) );
        public Brush ChordBrush {
            get { return (Brush)GetValue( ChordBrushProperty ); }
            set { SetValue( ChordBrushProperty, value ); }
        }
        public static readonly DependencyProperty ChordBrushProperty =
            DependencyProperty.Register( nameof( ChordBrush ), typeof( Brush ), typeof( ToneBellControl ), new PropertyMetadata( Brushes.CornflowerBlue, OnBrushColorChanged ) );
        private static void OnBrushColorChanged( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            ( d as ToneBellControl ).OnBrushColorChanged( e );
        }
        void OnBrushColorChanged( DependencyPropertyChangedEventArgs e ) {
            SetBellColor( State, State2 );
        }
        #endregion
        #region stroke

        /// <summary>
        /// No change callback is registered for this or for CornerRadius; the values are only
        /// stored.
        /// </summary>
        public Thickness RoundedBorderThickness {
            get { return (Thickness)GetValue( RoundedBorderThicknessProperty ); }
            set { SetValue( RoundedBorderThicknessProperty, value ); }
        }

        public static readonly DependencyProperty RoundedBorderThicknessProperty =
            DependencyProperty.Register( nameof( RoundedBorderThickness ), typeof( Thickness ), typeof( ToneBellControl ), new PropertyMetadata( new Thickness( 2 ) ) );

        public CornerRadius CornerRadius {
            get { return (CornerRadius)GetValue( CornerRadiusProperty ); }
            set { SetValue( CornerRadiusProperty, value ); }
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register( nameof( CornerRadius ), typeof( CornerRadius ), typeof( ToneBellControl ), new PropertyMetadata( new CornerRadius(8) ) );

        #endregion

        #region methods

        /// <summary>
        /// InitializeComponent must run first because the change callbacks write to txtNoteName and
        /// ToneBellRect. Setting DataContext to itself lets bindings in the markup resolve against
        /// this control's own properties. WPF change callbacks fire only on a real change, and
        /// nothing here calls ShowNotes, SetupView or SetBellColor. So text, layout and colors stay
        /// as the markup defines them until a relevant property or state is first set.
        /// </summary>
        public ToneBellControl() {
            this.InitializeComponent();
            this.DataContext = this;
            // Subscribed once here; StartNoteTimer and RetriggerState only change the interval or
            // the enabled state, never the handler.
            NoteTimer.Tick += NoteTimer_Tick;
        }
        /// <summary>
        /// Ends an activation. It stops the timer so it fires once, then returns State to its
        /// previous value: Selected → Activated stores StateOld Selected, and the tick restores
        /// Selected. If StateOld is itself Activated, as after assigning Activated twice, it falls
        /// back to Normal so the bell cannot stay lit. The assignment raises StateChange like any
        /// other.
        /// </summary>
        private void NoteTimer_Tick( object sender, EventArgs e ) {
            NoteTimer.Stop();
            //restore original state
            if( StateOld != BellState.Activated ) {
                State = StateOld;
            } else {
                State = BellState.Normal;
            }
        }
        /// <summary>
        /// Shown value is Note + Octave*12 + Transpose: Note1 60, Octave 1, Transpose 2 gives 74,
        /// shown as D4. Empty notes show "---" whatever the offsets are. If the offsets push the
        /// sum below zero, the text can become empty, e.g. 5 with Octave -1 is -7. Each call also
        /// re-centers the control horizontally.
        /// </summary>
        void ShowNotes() {
            this.HorizontalAlignment = HorizontalAlignment.Center;
            if( Note1 != LO_NOTE ) {
                txtNoteName.Text = GetNoteName( Note1 + Octave * 12 + Transpose );
            } else {
                txtNoteName.Text = "---";
            }
            if( Note2 != LO_NOTE ) {
                txtNoteName2.Text = GetNoteName( Note2 + Octave * 12 + Transpose );
            } else {
                txtNoteName2.Text = "---";
            }
        }
        /// <summary>
        /// Places the rectangles on a grid of at least two rows and columns. Horizontal dual puts
        /// them side by side, each spanning both rows. Vertical dual stacks them, each spanning
        /// both columns. Single mode collapses the second and lets the first span everything.
        /// </summary>
        void SetupView() {
            if( DualNote ) {
                ToneBellRect2.Visibility = System.Windows.Visibility.Visible;
                if( Orientation == Orientation.Horizontal ) {
                    Grid.SetRowSpan( ToneBellRect, 2 );
                    Grid.SetRowSpan( ToneBellRect2, 2 );
                    Grid.SetColumnSpan( ToneBellRect, 1 );
                    Grid.SetColumnSpan( ToneBellRect2, 1 );
                    Grid.SetColumn( ToneBellRect2, 1 );
                    Grid.SetRow( ToneBellRect2, 0 );
                } else {
                    Grid.SetRowSpan( ToneBellRect, 1 );
                    Grid.SetRowSpan( ToneBellRect2, 1 );
                    Grid.SetColumnSpan( ToneBellRect, 2 );
                    Grid.SetColumnSpan( ToneBellRect2, 2 );
                    Grid.SetColumn( ToneBellRect2, 0 );
                    Grid.SetRow( ToneBellRect2, 1 );
                }
            } else {
                // The second rectangle keeps its last row and column here; collapsed, it takes no
                // space, and switching back to dual sets them again.
                ToneBellRect2.Visibility = System.Windows.Visibility.Collapsed;

                Grid.SetRowSpan( ToneBellRect, 2 );
                Grid.SetColumnSpan( ToneBellRect, 2 );

            }
        }

        /// <summary>
        /// Octave numbering puts 60 at C3 (60/12 − 2 = 3), 0 at C-2 and 127 at G8. C# division and
        /// remainder truncate toward zero, so a negative input with a non-zero remainder, e.g. -5,
        /// returns an empty string, while -12 gives C-3.
        /// </summary>
        public static string GetNoteName( int NoteNum) {
            var oct = NoteNum / 12 - 2;
            var notenum = NoteNum % 12;
            if( notenum < 0 ) {
                return "";
            }
            return string.Format("{0}{1}", NoteNames[notenum], oct);
        }

        /// <summary>
        /// -1, the default, selects NoteDuration; any other value is taken as milliseconds. When
        /// the timer fires, NoteTimer_Tick restores the state held in StateOld.
        /// </summary>
        public void StartNoteTimer(double NewInterval = -1) {//set trigger time to note duration
            if( NewInterval == -1 ) {//default value
                NoteTimer.Interval = TimeSpan.FromMilliseconds( NoteDuration );
            } else {//set to length of hit animation
                NoteTimer.Interval = TimeSpan.FromMilliseconds( NewInterval );
            }
            NoteTimer.Start();
        }
        /// <summary>
        /// Restarts an activation so observers see a fresh Activated. It falls back as
        /// NoteTimer_Tick does, stops the timer, then sets Activated again. Trace: after Selected
        /// then Activated, StateOld is Selected; State goes to Selected (event Activated→Selected)
        /// and then to Activated (event Selected→Activated). StateOld is Selected again, so a later
        /// tick still restores Selected. Assigning Activated directly would leave StateOld
        /// Activated and raise no event. The timer is not restarted, so the bell stays Activated
        /// until StartNoteTimer runs.
        /// </summary>
        public void RetriggerState() {//for surrounding surfaces
            //restore original state
            if( StateOld != BellState.Activated ) {
                State = StateOld;
            } else {
                State = BellState.Normal;
            }
            NoteTimer.IsEnabled = false;
            State = BellState.Activated;
        }

        /// <summary>
        /// Paints both rectangles from the given states. The chord flag swaps Normal and Selected
        /// for ChordBrush, but Activated always shows ActiveBrush. The second rectangle is painted
        /// even while collapsed, so its color is already right when DualNote turns on.
        /// </summary>
        void SetBellColor( BellState bs, BellState bs2 ) {
            switch( bs ) {
                case BellState.Normal:
                ToneBellRect.Background = NormalBrush;
                if( ChordNoteSelected ) {
                    ToneBellRect.Background = ChordBrush;
                }
                break;
            case BellState.Selected:
                ToneBellRect.Background = SelectedBrush;
                if( ChordNoteSelected ) {
                    ToneBellRect.Background = ChordBrush;
                }
                break;
            case BellState.Activated:
                ToneBellRect.Background = ActiveBrush;
                break;
            }
            switch( bs2 ) {
                case BellState.Normal:
                ToneBellRect2.Background = NormalBrush;
                if( ChordNoteSelected2 ) {
                    ToneBellRect2.Background = ChordBrush;
                }
                break;
            case BellState.Selected:
                ToneBellRect2.Background = SelectedBrush;
                if( ChordNoteSelected2 ) {
                    ToneBellRect2.Background = ChordBrush;
                }
                break;
            case BellState.Activated:
                ToneBellRect2.Background = ActiveBrush;
                break;
            }
        }
        #endregion
        /// <summary>
        /// Lower clamp for Note1 and Note2, and also the empty marker that shows "---" and
        /// suppresses StateChange for that bell.
        /// </summary>
        private const int LO_NOTE = -1;
        private const int HI_NOTE = 127;

        private void TB1_SizeChanged( object sender, SizeChangedEventArgs e ) {

        }
    }
}
