/*
 * Implements a resizable WPF pad that plays a chord. It keeps a ChordPadSettings object as its
 * model, shows the chord name, note names, program-change and CC values, and colours its main
 * border by a three-level state. Changing State is the central path: the setter records the
 * previous state, recolours, computes a velocity from the mouse's vertical position and raises
 * StateChange with the notes and velocity. A DispatcherTimer returns the pad from Activated after
 * a note duration and raises NoteTimerEnd, and RetriggerState forces a fresh pair of state
 * changes. Many public properties write through to ChordPadSetup and refresh the matching text or
 * visibility, so assigning a whole settings object replays them all.
 */
using MIDIKeyboard.DataStructures;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows;
using System.Media;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Media;
using static UserControls.ChordPadControl;

namespace UserControls
{
    /// <summary>
    /// Interaction logic for ChordPadControl.xaml
    /// </summary>
    public partial class ChordPadControl : UserControl
    {
        /// <summary>
        /// Raised from the State setter only when the state actually changes. It carries the new
        /// and previous state, the current chord notes and the velocity just computed.
        /// </summary>
        public event EventHandler<ChordPadEventArgs> StateChange;
        /// <summary>
        /// Raised after the note timer has fired and already put the pad back into its previous or
        /// normal state.
        /// </summary>
        public event EventHandler<EventArgs> NoteTimerEnd;
        /// <summary>
        /// Forwards each drag step of the resize thumb after the control has already taken the
        /// snapped size.
        /// </summary>
        public event EventHandler<DragDeltaEventArgs> ThumbResize;
        /// <summary>
        /// Works as a one-shot timer: its Tick handler stops it at once, so each StartNoteTimer
        /// call produces a single tick.
        /// </summary>
        private DispatcherTimer NoteTimer = new DispatcherTimer(DispatcherPriority.Normal);
        /// <summary>
        /// Upper bound, in characters, for the note-name line before the ChordNotes setter shortens
        /// it.
        /// </summary>
        private int MaxTextLen = 20;
        private bool OneColorOpacityMode = true;

        /// <summary>
        /// Holds two rows of twelve pitch names, sharps then flats. GetNoteName indexes only the
        /// first twelve, so notes are always shown with sharps.
        /// </summary>
        private static string[] NoteNames = {"C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B",
                                            "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B"};

        /// <summary>
        /// Drives the background brush: Normal, Selected and Activated map to NormalBrush,
        /// SelectedBrush and ActiveBrush in SetBellColor.
        /// </summary>
        public enum BellState
        {
            Normal,
            Selected,
            Activated
        }

        /// <summary>
        /// Selects the small play indicator. Only Off, Play, Next and Prev change what is shown.
        /// </summary>
        public enum IndicateMode
        {
            Off,
            Play,
            Next,
            Prev,
            Skip,
            Random
        }

        /// <summary>
        /// The change callback only updates the toggle indicator. ChordPadSetup.ToggleMode is
        /// written by the CLR setter, so a value set through a binding or SetValue reaches the
        /// indicator but not the settings object.
        /// </summary>
        public static readonly DependencyProperty ToggleModeProperty =
            DependencyProperty.Register("ToggleMode",
                                        typeof(bool),
                                            typeof(ChordPadControl),
                                            new PropertyMetadata(false, new PropertyChangedCallback(OnToggleModePropertyChanged)));

        /// <summary>
        /// Works like ToggleMode: the callback redraws the "P" text, while
        /// ChordPadSetup.PrgChangeVal is only updated by the CLR setter.
        /// </summary>
        public static readonly DependencyProperty PrgValueProperty =
            DependencyProperty.Register("PrgValue",
                                        typeof(int),
                                        typeof(ChordPadControl),
                                        new PropertyMetadata(0, new PropertyChangedCallback(OnPrgValuePropertyChanged)));

        /// <summary>
        /// CCValue lives only in the control; the settings object holds the value as CCHiVal, which
        /// the ChordPadSetup setter copies in.
        /// </summary>
        public static readonly DependencyProperty CCValueProperty =
            DependencyProperty.Register("CCValue",
                                        typeof(int),
                                        typeof(ChordPadControl),
                                        new PropertyMetadata(0, new PropertyChangedCallback(OnCCValuePropertyChanged)));

        /// <summary>
        /// All three state brushes share one callback, which recolours the border for the current
        /// state, so a brush change shows without a state change.
        /// </summary>
        public static readonly DependencyProperty NormalBrushProperty =
            DependencyProperty.Register("NormalBrush",
                typeof(Brush), typeof(ChordPadControl),
                new FrameworkPropertyMetadata(new BrushConverter().ConvertFrom("#ff031730") as SolidColorBrush
                                                        , new PropertyChangedCallback(OnBrushColorChanged)));

        public static readonly DependencyProperty SelectedBrushProperty =
                    DependencyProperty.Register("SelectedBrush",
                        typeof(Brush), typeof(ChordPadControl),
                        new FrameworkPropertyMetadata(new BrushConverter().ConvertFrom("#ff660066") as SolidColorBrush
                                                                , new PropertyChangedCallback(OnBrushColorChanged)));

        public static readonly DependencyProperty ActiveBrushProperty =
                    DependencyProperty.Register("ActiveBrush",
                        typeof(Brush), typeof(ChordPadControl),
                        new FrameworkPropertyMetadata(new BrushConverter().ConvertFrom("#ff0f54d0") as SolidColorBrush
                                                                , new PropertyChangedCallback(OnBrushColorChanged)));

        public static readonly DependencyProperty SelectedBorderBrushProperty =
                            DependencyProperty.Register("SelectedBorderBrush",
                                typeof(Brush), typeof(ChordPadControl),
                                new FrameworkPropertyMetadata(Brushes.White));

        /// <summary>
        /// SetBellColor writes this only in its two-colour branch; otherwise it keeps whatever was
        /// set or bound.
        /// </summary>
        public static readonly DependencyProperty TextBrushProperty =
                            DependencyProperty.Register("TextBrush",
                                typeof(Brush), typeof(ChordPadControl),
                                new FrameworkPropertyMetadata(Brushes.Orange
                                                              , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Sets the curve exponent for CalcVelocity. Values above zero use a power curve measured
        /// from the top; zero or below use the inverse curve measured from the bottom.
        /// </summary>
        public static readonly DependencyProperty ExpoProperty =
                            DependencyProperty.Register("Expo",
                                typeof(double), typeof(ChordPadControl),
                                new FrameworkPropertyMetadata(1.8
                                                              , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                                                              FrameworkPropertyMetadataOptions.AffectsRender)
                                { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });


        /// <summary>
        /// Lower end of the velocity range that CalcVelocity maps into.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
                    DependencyProperty.Register("Offset",
                        typeof(int), typeof(ChordPadControl),
                        new FrameworkPropertyMetadata(0
                                                      , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                        FrameworkPropertyMetadataOptions.AffectsRender
                            , new PropertyChangedCallback(OnOffsetPropertyChanged))
                        { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// Upper end of the velocity range that CalcVelocity maps into.
        /// </summary>
        public static readonly DependencyProperty MaxVelocityProperty =
            DependencyProperty.Register("MaxVelocity",
                typeof(int), typeof(ChordPadControl),
                new FrameworkPropertyMetadata(127
                                              , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault |
                                              FrameworkPropertyMetadataOptions.AffectsRender,new PropertyChangedCallback(OnMaxVelocityPropertyChanged))
                { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        /// <summary>
        /// Step sizes in X and Y to which SnapToGrid rounds the pad's width and height while
        /// resizing.
        /// </summary>
        public static readonly DependencyProperty GridSpacingProperty =
            DependencyProperty.Register("GridSpacing",
                typeof(Point), typeof(ChordPadControl),
                new FrameworkPropertyMetadata(new Point(8,8)
                                              , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty CCInfoVisibleProperty =
                                    DependencyProperty.Register("CCInfoVisible",
                                        typeof(bool), typeof(ChordPadControl),
                                        new FrameworkPropertyMetadata(true
                                                    , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault|FrameworkPropertyMetadataOptions.AffectsRender
                                        , new PropertyChangedCallback(OnCCInfoVisiblePropertyChanged))
                        { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty CCValVisibleProperty =
                                    DependencyProperty.Register("CCValVisible",
                                        typeof(bool), typeof(ChordPadControl),
                                        new FrameworkPropertyMetadata(true
                                                    , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault|FrameworkPropertyMetadataOptions.AffectsRender
                                        , new PropertyChangedCallback(OnCCValVisiblePropertyChanged))
                            { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty CCNumVisibleProperty =
            DependencyProperty.Register("CCNumVisible",
                typeof(bool), typeof(ChordPadControl),
                new FrameworkPropertyMetadata(true
                                              , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender
                  , new PropertyChangedCallback(OnCCNumVisiblePropertyChanged))
            { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty IndicatorSizeProperty =
            DependencyProperty.Register("IndicatorSize",
                typeof(Double), typeof(ChordPadControl),
                new FrameworkPropertyMetadata(18.0
                                              , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender
                  , new PropertyChangedCallback(OnIndicatorSizePropertyChanged))
            { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public static readonly DependencyProperty SmallFontSizeProperty =
            DependencyProperty.Register("SmallFontSize",
                typeof(Double), typeof(ChordPadControl),
                new FrameworkPropertyMetadata(10.0
                                              , FrameworkPropertyMetadataOptions.BindsTwoWayByDefault | FrameworkPropertyMetadataOptions.AffectsRender
                  , new PropertyChangedCallback(OnSmallFontSizePropertyChanged))
            { DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });

        public bool ToggleMode
        { 
            get { return  (bool)GetValue(ToggleModeProperty); }
            set { SetValue(ToggleModeProperty, value);
                  ChordPadSetup.ToggleMode = value; }
        }

        private static void OnToggleModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnToggleModePropertyChanged(e);
        }

        private void OnToggleModePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateToggleDisplay((bool)e.NewValue);
        }

        public int PrgChangeVal
        {
            get { return (int)GetValue(PrgValueProperty); }
            set { SetValue(PrgValueProperty, value);
                  ChordPadSetup.PrgChangeVal = value; }
        }

        private static void OnPrgValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnPrgValuePropertyChanged(e);
        }

        private void OnPrgValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Reads the property rather than e.NewValue; both hold the new value by the time the
            // callback runs.
            UpdatePrgDisplay(this.PrgChangeVal);
        }

        public int CCValue
        {
            get { return (int)GetValue(CCValueProperty); }
            set { SetValue(CCValueProperty, value); }
        }

        private static void OnCCValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnCCValuePropertyChanged(e);
        }

        private void OnCCValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateCCDisplay(this.CCValue);
        }

        /// <summary>
        /// Unlike the CC value, this flag is not a dependency property and lives only in
        /// ChordPadSetup. The setter shows or collapses the CC icon, bar and text together, then
        /// rebuilds the text.
        /// </summary>
        public bool SendCC
        {
            get { return ChordPadSetup.SendCC; }
            set { ChordPadSetup.SendCC = value;

                if (ChordPadSetup.SendCC)
                {
                    CCImage.Visibility = Visibility.Visible;
                    CCValBorder.Visibility = Visibility.Visible;
                    CCValText.Visibility = Visibility.Visible;
                }
                else
                {
                    CCImage.Visibility = Visibility.Collapsed;
                    CCValBorder.Visibility = Visibility.Collapsed;
                    CCValText.Visibility = Visibility.Collapsed;
                }
                UpdateCCDisplay(CCValue);
            }
        }

        /// <summary>
        /// Kept only in ChordPadSetup. When off, the text is both collapsed and emptied by
        /// UpdatePrgDisplay.
        /// </summary>
        public bool SendPrgChange
        {
            get { return ChordPadSetup.SendPrgChange; }
            set { ChordPadSetup.SendPrgChange = value;


                if (ChordPadSetup.SendPrgChange)
                {
                    PrgChangeValText.Visibility = Visibility.Visible;
                }
                else
                {
                    PrgChangeValText.Visibility = Visibility.Collapsed;
                }              
                UpdatePrgDisplay(this.PrgChangeVal);
            }
        }
        public Brush NormalBrush
        {
            get { return (Brush)GetValue(NormalBrushProperty); }
            set { SetValue(NormalBrushProperty, value); }
        }

        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        public Brush ActiveBrush
        {
            get { return (Brush)GetValue(ActiveBrushProperty); }
            set { SetValue(ActiveBrushProperty, value); }
        }

        private static void OnBrushColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnBrushColorChanged(e);
        }

        /// <summary>
        /// Reapplies the brush for the state already in force; SetBellColor reads the brushes
        /// afresh on every call.
        /// </summary>
        private void OnBrushColorChanged(DependencyPropertyChangedEventArgs e)
        {
            SetBellColor(State);
        }

        public Brush SelectedBorderBrush
        {
            get { return (Brush)GetValue(SelectedBorderBrushProperty); }
            set { SetValue(SelectedBorderBrushProperty, value); }
        }

        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }

        public double Expo
        {
            get { return (double)GetValue(ExpoProperty); }
            set { SetValue(ExpoProperty, value); }
        }

        public int Offset
        {
            get { return (int)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value); }
        }

        private static void OnOffsetPropertyChanged(DependencyObject d , DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnOffsetPropertyChanged(e);
        }

        private void OnOffsetPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public int MaxVelocity
        {
            get { return (int)GetValue(MaxVelocityProperty); }
            set { SetValue(MaxVelocityProperty, value); }
        }        

        private static void OnMaxVelocityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnMaxVelocityPropertyChanged(e);
        }

        private void OnMaxVelocityPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public Point GridSpacing
        {
            get { return (Point)GetValue(GridSpacingProperty); }
            set { SetValue(GridSpacingProperty, value); }
        }

        public bool CCInfoVisible
        {
            get { return (bool)GetValue(CCInfoVisibleProperty); }
            set { SetValue(CCInfoVisibleProperty, value); }
        }

        private static void OnCCInfoVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnCCInfoVisiblePropertyChanged(e);
        }

        private void OnCCInfoVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Changes to this flag and to CCNumVisible rebuild the CC text through UpdateCCDisplay,
        /// while CCInfoVisible's callback does nothing.
        /// </summary>
        public bool CCValVisible
        {
            get { return (bool)GetValue(CCValVisibleProperty); }
            set { SetValue(CCValVisibleProperty, value);             
            }
        }        

        private static void OnCCValVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnCCValVisiblePropertyChanged(e);
        }

        private void OnCCValVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateCCDisplay(CCValue);
        }



        public bool CCNumVisible
        {
            get { return (bool)GetValue(CCNumVisibleProperty); }
            set { SetValue(CCNumVisibleProperty, value); }
        }

        private static void OnCCNumVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnCCNumVisiblePropertyChanged(e);
        }

        private void OnCCNumVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateCCDisplay(CCValue);
        }

        public double IndicatorSize
        {
            get { return (double)GetValue(IndicatorSizeProperty); }
            set { SetValue(IndicatorSizeProperty, value); }
        }

        private static void OnIndicatorSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnIndicatorSizePropertyChanged(e);
        }

        private void OnIndicatorSizePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public double SmallFontSize
        {
            get { return (double)GetValue(SmallFontSizeProperty); }
            set { SetValue(SmallFontSizeProperty, value); }
        }

        private static void OnSmallFontSizePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ChordPadControl).OnSmallFontSizePropertyChanged(e);
        }

        private void OnSmallFontSizePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        public ChordPadControl()
        {
            // Creates MainBorder and the other named elements, so every call that touches them,
            // including SetBellColor below, must come after this line.
            InitializeComponent();

            SetBellColor(State);

            // Makes XAML bindings that name no source resolve against this control's own
            // properties.
            this.DataContext = this;

            NoteTimer.Tick += NoteTimer_Tick;
        }

        /// <summary>
        /// Runs once per StartNoteTimer call. Setting State here goes through the full State
        /// setter, so StateOld becomes Activated and listeners see a StateChange for the return as
        /// well as NoteTimerEnd after it.
        /// </summary>
        private void NoteTimer_Tick(object sender, EventArgs e)
        {
            NoteTimer.Stop();

            // A previous state of Activated falls back to Normal so the pad does not stay lit.
            // Example: Selected then Activated returns to Selected, while Activated set twice
            // returns to Normal.
            if (StateOld != BellState.Activated)
            {
                this.State = StateOld;
            }
            else
            {
                this.State = BellState.Normal;
            }

            NoteTimerEnd?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// An interval of -1 means "use ChordPadSetup.NoteDuration"; any other value is taken as
        /// milliseconds, as with the 300 ms passed from the State setter.
        /// </summary>
        public void StartNoteTimer(double NewInterval = -1)
        {
            if (NewInterval == -1)
            {
                NoteTimer.Interval = TimeSpan.FromMilliseconds(ChordPadSetup.NoteDuration);
            }
            else
            {
                NoteTimer.Interval = TimeSpan.FromMilliseconds(NewInterval);
            }

            NoteTimer.Start();
        }

        /// <summary>
        /// Cancels a pending note timer, steps back to the previous state (or Normal if that was
        /// Activated) and then to Activated again. Each step that differs from the current state
        /// raises StateChange with a fresh velocity. Example: after Normal then Activated,
        /// listeners get new Normal from Activated, then new Activated from Normal.
        /// </summary>
        public void RetriggerState()
        {
            // Setting IsEnabled to false stops the timer, so a tick from the earlier press cannot
            // undo the retrigger.
            NoteTimer.IsEnabled = false;

            if (StateOld != BellState.Activated)
            {
                this.State = StateOld;
            }
            else
            {
                this.State = BellState.Normal;
            }

            this.State = BellState.Activated;
        }

        private IndicateMode _PlayIndicator;
        public IndicateMode PlayIndicator
        {
            get { return _PlayIndicator; }
            set
            {
                _PlayIndicator = value;

                // Skip and Random reach the default branch and leave whatever indicator was shown
                // before.
                switch (value)
                {
                    case IndicateMode.Off:
                        // Off clears both the image and the fallback text.
                        IndicatorImage.Source = null;
                        txtPlayIndicator.Text = "";
                        break;

                    case IndicateMode.Play:
                        ShowIndicatorImage("pack://application:,,,/DorvoVex;component/Images/icons8_play_16px.png", "X");
                        break;

                    case IndicateMode.Next:
                        ShowIndicatorImage("pack://application:,,,/DorvoVex;component/Images/icons8_double_right_16px.png", ">");
                        break;

                    case IndicateMode.Prev:
                        ShowIndicatorImage("pack://application:,,,/DorvoVex;component/Images/icons8_double_left_16px.png", "<");
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Loads the icon from a pack URI. If building the URI or bitmap throws, the image is
        /// cleared and the one-character fallback text is shown instead, so exactly one of the two
        /// is non-empty.
        /// </summary>
        private void ShowIndicatorImage(string imageUri, string fallbackText)
        {
            try
            {
                IndicatorImage.Source = new BitmapImage(new Uri(imageUri));
                txtPlayIndicator.Text = "";
            }
            catch (Exception)
            {
                IndicatorImage.Source = null;
                txtPlayIndicator.Text = fallbackText;
            }
        }

        private bool _EditModeEnabled;
        public bool EditModeEnabled
        {
            get { return _EditModeEnabled; }
            set
            {
                _EditModeEnabled = value;

                if (value)
                {
                    ResizeThumb.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the thumb's layout space, so entering or
                    // leaving edit mode does not shift other elements.
                    ResizeThumb.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Stored only in ChordPadSetup; the control itself never reads it.
        /// </summary>
        public int Channel
        {
            get => ChordPadSetup.Channel;
            set => ChordPadSetup.Channel = value;
        }

        /// <summary>
        /// Holds the default until the first state change; the State setter overwrites it from the
        /// mouse position on every real change.
        /// </summary>
        private int _Velocity = 100;
        public int Velocity
        {
            get { return _Velocity; }
            set { _Velocity = value; }
        }

        /// <summary>
        /// The setter writes the settings first and then shows the stored value, so the text always
        /// matches ChordPadSetup.Name.
        /// </summary>
        public string ChordName
        {
            get => ChordPadSetup.Name;
            set
            {
                ChordPadSetup.Name = value;
                txtChordName.Text = ChordPadSetup.Name;
            }
        }

        /// <summary>
        /// The CC text includes the number, so changing it redraws the CC display with the current
        /// value.
        /// </summary>
        public int CCNum
        {
            get => ChordPadSetup.CCNum; 
            set 
            { 
                ChordPadSetup.CCNum = value;
                UpdateCCDisplay(CCValue);
            }
        }



        /// <summary>
        /// Starts as a fresh settings object so the wrapper properties have somewhere to write
        /// before a real one is assigned.
        /// </summary>
        private MIDIKeyboard.DataStructures.ChordPadSettings _ChordPadSetup = new ChordPadSettings();

        /// <summary>
        /// Swaps the new settings object in first and then replays its fields through the matching
        /// properties, so the display catches up. Because the field already points at the new
        /// object, the setters that write back into ChordPadSetup store the same values into it.
        /// CCValue takes CCHiVal, and Channel and NoteDuration are read from the object when
        /// needed.
        /// </summary>
        public ChordPadSettings ChordPadSetup 
        { 
            get 
            { 
                return _ChordPadSetup; 
            } 
            set 
            { 
                _ChordPadSetup = value;

                this.ChordNotesVisible = value.ChordNotesVisible;

                // Width and Height come straight from the settings; later the resize thumb and
                // MainBorder_SizeChanged change the control's size.
                this.Width = value.Width;
                this.Height = value.Height;
                this.txtChordName.FontSize = value.ChordNameFontSize;
                this.SendPrgChange = value.SendPrgChange;                
                this.PrgChangeVal = value.PrgChangeVal;
                this.ToggleMode = value.ToggleMode;
                this.SendCC = value.SendCC;
                this.CCValue = value.CCHiVal;
                this.CCNum = value.CCNum;                
                this.IgnoreQueue = value.IgnoreQueue;
            } 
            
        }

        private bool _ChordNotesVisible = true;
        public bool ChordNotesVisible
        {
            get => _ChordNotesVisible;
            set 
            { 
                _ChordNotesVisible = value;

                // When notes are hidden, the chord name spans both grid rows and takes the space
                // the note line would use.
                if (_ChordNotesVisible)
                {
                    txtChordNotes.Visibility = Visibility.Visible;
                    Grid.SetRowSpan(txtChordName, 1);
                    ChordNoteBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    txtChordNotes.Visibility = Visibility.Hidden;
                    Grid.SetRowSpan(txtChordName, 2);
                    ChordNoteBorder.Visibility = Visibility.Hidden;
                }

            }
        }

        public bool NotesPlaying { get; set; }

        private List<int> _ChordNotes = new List<int>();
        /// <summary>
        /// Replacing the list refreshes the note text; changing the returned list in place does
        /// not, because the text is only built here.
        /// </summary>
        public List<int> ChordNotes
        {
            get { return _ChordNotes; }
            set 
            { 
                _ChordNotes = value;
                string txt = GenerateChordText();

                // Cuts the text to MaxTextLen, then back to the last whole name, and marks the cut
                // with " ...". Example: notes 60, 64, 67, 71, 74, 77, 81 give "C3 E3 G3 B3 D4 F4
                // A4 " (21 characters). The first 20 end at "A4", the last space lies before it,
                // and the line becomes "C3 E3 G3 B3 D4 F4 ...". If those 20 characters contain no
                // space, the cut text is kept without the marker.
                if (txt.Length > MaxTextLen)
                {
                    txt = txt.Substring(0,MaxTextLen);
                    if (txt.LastIndexOf(' ') != -1)
                    {
                        txt = txt.Substring(0, txt.LastIndexOf(' ')) + " ...";
                    }
                }

                txtChordNotes.Text = txt;
            }
        }

        


        /// <summary>
        /// Shows or hides the selection frame. This is separate from BellState.Selected, which
        /// changes only the background.
        /// </summary>
        public bool Selected
        {
            get { return _Selected; }
            set 
            {
                _Selected = value;

                if(_Selected)
                {
                    SelectedBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    SelectedBorder.Visibility = Visibility.Hidden;
                }
            }
        }

        private BellState _State = BellState.Normal;
        public BellState State
        {
            get { return _State; }
            set 
            {
                // StateOld is overwritten on every assignment, even with the same value, so
                // setting one state twice leaves StateOld equal to State.
                StateOld = _State;
                _State = value;
                SetBellColor(_State);

                // Only real transitions raise StateChange. Velocity is recomputed from where the
                // mouse is now relative to this control, even when the change comes from code
                // rather than a click.
                if (StateOld != _State)
                {
                    this.Velocity = CalcVelocity(Mouse.GetPosition(this).Y, this.ActualHeight);

                    if (ChordNotes.Count >= 0)
                    {
                        StateChange?.Invoke(this, new ChordPadEventArgs(_State, StateOld, ChordNotes, Velocity));

                        // For a pad with no notes, CC or program change to send, a 300 ms timer
                        // returns it from Activated so it does not stay lit.
                        if (this.State == BellState.Activated && ChordNotes.Count == 0 && SendCC == false && SendPrgChange == false)
                        {
                            //Note-Actions need Noteoff to triggern Timer
                            StartNoteTimer(300);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set by the State setter on each assignment; the timer and RetriggerState read it to
        /// decide which state to return to.
        /// </summary>
        public BellState StateOld { get; set; }

        public bool IgnoreQueue { get; set; }



        /// <summary>
        /// Each name is followed by a space, so the result ends with one trailing space, and an
        /// empty list gives an empty string.
        /// </summary>
        private string GenerateChordText()
        {
            string names = "";

            for(int i = 0; i < _ChordNotes.Count; i++)
            {
                names += $"{GetNoteName(_ChordNotes[i])} ";
            }

            return names;
        }

        /// <summary>
        /// Octave is NoteNum / 12 - 2, so 60 gives "C3", 0 gives "C-2" and 127 gives "G8". Integer
        /// remainder keeps the sign, so a negative number gives an empty string unless it is a
        /// multiple of 12; for example, -12 gives "C-3".
        /// </summary>
        public static string GetNoteName(int NoteNum)
        {
            int Octave = NoteNum / 12 - 2;
            int Note = NoteNum % 12;

            if (Note < 0) { return ""; }

            return $"{NoteNames[Note]}{Octave}";
        }

        public bool CCValToggled { get; set; }

        /// <summary>
        /// OneColorOpacityMode is always true, so only the plain brush branch runs. The other
        /// branch casts the brushes to SolidColorBrush and would throw with any other brush type.
        /// </summary>
        private void SetBellColor(BellState bs)
        {
            if (OneColorOpacityMode)
            {
                switch (bs)
                {
                    case BellState.Normal:
                        MainBorder.Background = NormalBrush;
                        break;

                    case BellState.Selected:
                        MainBorder.Background = SelectedBrush;
                        break;

                    case BellState.Activated:
                        MainBorder.Background = ActiveBrush;
                        break;

                    default:
                        break;
                }
            }
            else
            {


                switch (bs)
                {
                    case BellState.Normal:
                        MainBorder.Background = new SolidColorBrush((NormalBrush as SolidColorBrush).Color) { Opacity = 0.00 };
                        TextBrush = NormalBrush;
                        break;

                    case BellState.Selected:
                        MainBorder.Background = new SolidColorBrush((SelectedBrush as SolidColorBrush).Color) { Opacity = 0.10 };
                        TextBrush = SelectedBrush;
                        break;

                    case BellState.Activated:
                        // Builds the darker end of the gradient by lowering each channel by 80 and
                        // holding it at 0, so 200 becomes 120 and 50 becomes 0. The gradient runs
                        // top to bottom from ActiveBrush's colour to this darker one.
                        Color c = Color.FromRgb((ActiveBrush as SolidColorBrush).Color.R
                                                , (ActiveBrush as SolidColorBrush).Color.G
                                                , (ActiveBrush as SolidColorBrush).Color.B);

                        c.R = (byte)Math.Max(0, c.R - 80);
                        c.G = (byte)Math.Max(0, c.G - 80);
                        c.B = (byte)Math.Max(0, c.B - 80);

                        MainBorder.Background = new SolidColorBrush((ActiveBrush as SolidColorBrush).Color) { Opacity = 1 };
                        MainBorder.Background = new LinearGradientBrush((ActiveBrush as SolidColorBrush).Color, c, new Point(0, 0), new Point(0, 1));
                        TextBrush = SelectedBrush;

                        break;

                    default:
                        break;
                }
            }
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Maps a Y position inside a pad of height PanelH to a MIDI velocity, louder toward the
        /// top. With Expo above zero the raw value is 127 minus (YPos/PanelH)^(Expo+1) times 127.
        /// With Expo zero or below it is ((PanelH-YPos)/PanelH)^(1-Expo) times 127, a straight line
        /// at Expo 0. Example with the default 1.8 at half height: 0.5^2.8 is about 0.144, so the
        /// raw value is 108.
        /// </summary>
        public int CalcVelocity(double YPos, double PanelH)
        {
            int velo;

            if ((Expo + 1) > 1)
            {
                velo = (int)(127 - (Math.Pow(YPos / PanelH, Expo + 1) * 127));
            }
            else
            {
                velo = (int)(Math.Pow(((PanelH - YPos) / PanelH), -(Expo - 1)) * 127);
            }

            // A Y position below the pad, e.g. when the state changes from code while the mouse
            // lies below it, gives a negative raw value, which counts as the softest.
            if (velo < 0) { velo = 0; }

            // Rescales 0..127 into a span of MaxVelocity minus Offset, starting at Offset, then
            // adds one. With defaults, raw 108 becomes 109, 0 becomes 1 and 127 becomes 128, which
            // is clamped below. With Offset 20 and MaxVelocity 100 the span is 80: 108/127·80 + 20
            // is 88.03, cast to 88, plus one gives 89.
            velo = (int)(((double)velo / 127) * (127 - Offset - (127 - MaxVelocity)) + Offset) + 1;

            // The raw value is not negative here, so the absolute value and the "< 0" check that
            // follows only matter as guards.
            velo = Math.Abs(velo);

            if(velo < 0) { velo = 0; }
            // Clamps to the MIDI range, catching the +1 overshoot at the top and any Offset or
            // MaxVelocity outside 0..127.
            if (velo > 127) { velo = 127; }


            return velo;
        }

        private void MainBorder_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void UserControl_PreviewMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void CP_Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Recolours again once loaded, so brushes applied by styles or bindings after
            // construction take effect.
            SetBellColor(State);
        }

        /// <summary>
        /// Keeps the control's Width and Height equal to the border's rendered size.
        /// </summary>
        private void MainBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Width = (sender as Border).ActualWidth;
            this.Height = (sender as Border).ActualHeight;
        }

        /// <summary>
        /// Snaps the new size before applying it. A snapped dimension below zero, or NaN as
        /// produced by an unset Width, leaves that dimension unchanged. ThumbResize is raised
        /// either way.
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            Point newSize = new Point(this.Width + e.HorizontalChange
                                            , this.Height + e.VerticalChange);

            SnapToGrid(ref newSize);

            if (newSize.X >= 0.00)
            {
                this.Width = newSize.X;
            }

            if (newSize.Y >= 0.00)
            {
                this.Height = newSize.Y;
            }


            ThumbResize?.Invoke(this, e);
        }

        /// <summary>
        /// Rounds each coordinate to the nearest multiple of the grid step, and Math.Round sends
        /// halves to the even neighbour. With a step of 8, 101 gives 104, while 100 (12.5 steps)
        /// gives 96.
        /// </summary>
        private void SnapToGrid(ref Point pos)
        {
            pos.X = Math.Round(pos.X / GridSpacing.X) * GridSpacing.X;
            pos.Y = Math.Round(pos.Y / GridSpacing.Y) * GridSpacing.Y;
        }

        public void UpdatePrgDisplay(int prg_val)
        {
            // Tests the flag in ChordPadSetup, so with program change off the text stays empty
            // whatever the value.
            if(SendPrgChange)
            {
                PrgChangeValText.Text = $"P{prg_val}";
            }
            else
            {
                PrgChangeValText.Text = "";
            }            
        }

        /// <summary>
        /// Hidden keeps the indicator's layout space.
        /// </summary>
        public void UpdateToggleDisplay(bool state)
        {
            if (state)
            {
                ToggleModeIndicator.Visibility = Visibility.Visible;                
            }
            else
            {
                ToggleModeIndicator.Visibility = Visibility.Hidden;
            }
        }

        public void UpdateCCDisplay(int cc_val)
        {
            // Sizes the CC bar as the value's share of 127 of the control's rendered height: 64 on
            // a 100-unit pad gives about 50.4, and before the first layout ActualHeight is 0, so
            // the bar is 0.
            CCValBorder.Height = ((double)cc_val / 127) * this.ActualHeight;

            // Builds the text from the two visibility flags. With CCNum 7 and value 64: both flags
            // give "#7 - 64", only the value gives "64", only the number gives "#7", and neither
            // gives an empty string.
            CCValText.Text = $"{(CCNumVisible ? ("#" + CCNum.ToString()) : "")}{(CCNumVisible&&CCValVisible? " - ":"")}{(CCValVisible ? cc_val.ToString() : "")}";            
        }

        

        private bool _Selected = false;
    }
}
