/*
 * Draws a response curve of 127 columns on Canvas1 and lets the user reshape it by dragging
 * vertically. Expo, Offset and MaxVelocity set the curve's shape, or it is a flat line at Velocity
 * when VelocityFixed is on. Each of these dependency properties repaints through PaintCurve when
 * it changes, and most also flash their new value in InfoText through StartInfoTimer, which holds
 * the text and then fades it on a DispatcherTimer. A mouse press picks the value to edit from the
 * horizontal position and saves its starting value, each later move adds the vertical drag
 * distance to it, and release ends the drag. UserControl_Loaded sizes the Value and Threshold
 * marker lines before the first paint, and ShowCurveVal places them on a 0..127 scale.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace UserControls
{
    /// <summary>
    /// CurveDisplayControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CurveDisplayControl : UserControl
    {
        #region "メンバ変数"

        /// <summary>
        /// Pointer position at the last press. CurDisp_MouseMove measures vertical drag distance
        /// from here.
        /// </summary>
        private Point MouseStartPos = new Point(0, 0);
        /// <summary>
        /// Value of the edited property at the press. Each move sets the property to this plus the
        /// total drag, so changes are measured from the press and do not pile up from one move
        /// event to the next.
        /// </summary>
        private double TempVal;
        /// <summary>
        /// Horizontal marker for Value, placed by ShowCurveVal and added to the canvas by
        /// PaintCurve only while ValueIndicatorVisible is true.
        /// </summary>
        private Line ValLine = new Line();
        /// <summary>
        /// Dashed horizontal marker for Threshold, handled the same way as ValLine but gated by
        /// ThresholdIndicatorVisible.
        /// </summary>
        private Line ThresLine = new Line();
        /// <summary>
        /// Sep1 and Sep2 are dashed vertical dividers shown on hover at 2/7 and 5/7 of the canvas
        /// width, the zone edges CurDisp_MouseDown uses.
        /// </summary>
        private Line Sep1 = new Line();
        private Line Sep2 = new Line();
        /// <summary>
        /// Runs the show-then-fade of InfoText. Its interval switches between the hold and fade
        /// constants below.
        /// </summary>
        private DispatcherTimer InfoTimer = new DispatcherTimer(DispatcherPriority.Normal);
        /// <summary>
        /// A drag across the full control Height changes the edited integer by 64, or Expo by 8.
        /// </summary>
        private const int MOUSE_SENSITIVITY = 64;
        /// <summary>
        /// Selects which property a drag edits. MouseDown never picks Threshold, but
        /// StartInfoTimer(MFunct) formats it.
        /// </summary>
        public enum MFunct
        {
            None,
            Offset,
            Expo,
            MaxVelocity,
            Velocity,
            Threshold
        }
        /// <summary>
        /// Set in CurDisp_MouseDown and reset to None in CurDisp_MouseUp. None makes moves do
        /// nothing.
        /// </summary>
        private MFunct MouseFunct = MFunct.None;
        /// <summary>
        /// Milliseconds InfoText stays fully opaque before the fade starts.
        /// </summary>
        private const int TIMER_HOLDINTERVAL = 1200;
        /// <summary>
        /// Milliseconds between fade steps, each lowering opacity by 0.15.
        /// </summary>
        private const int TIMER_FADEINTERVAL = 64;

        #endregion

        #region "プロパティ"
        public double Expo
        {
            get
            {
                return (double)GetValue(ExpoProperty);
            }
            set { SetValue(ExpoProperty, value); }
        }
        /// <summary>
        /// Default 2.0. Values above 0 and values at or below 0 use different formulas in
        /// PaintCurve. It binds two-way with a PropertyChanged trigger, so bound sources follow
        /// every drag step.
        /// </summary>
        public static readonly DependencyProperty ExpoProperty = DependencyProperty.Register("Expo", typeof(double),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(2.0,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnExpoPropertyChanged)
            });
        private static void OnExpoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnExpoPropertyChanged(e);
        }
        private void OnExpoPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            PaintCurve();
            // Rounding to one decimal affects only the displayed text, not the stored Expo.
            StartInfoTimer(Math.Round(Expo,1).ToString());
        }

        public int Value
        {
            get
            {
                return (int)GetValue(ValueProperty);
            }
            // Moves ValLine right after the new value is stored.
            set { SetValue(ValueProperty, value);ShowCurveVal();
            }
        }
        /// <summary>
        /// Default 0 with plain metadata: not two-way by default and not coerced. ShowCurveVal
        /// clamps it to 0..127 only for drawing.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int),
            typeof(CurveDisplayControl), new PropertyMetadata(0));

        public int Threshold
        {
            get
            {
                return (int)GetValue(ThresholdProperty);
            }
            set { SetValue(ThresholdProperty, value);
                // The change callback also calls ShowCurveVal, so a set through this wrapper
                // places ThresLine twice.
                ShowCurveVal();
                }
        }
        /// <summary>
        /// Default 22, not coerced. ShowCurveVal clamps it to 0..127 for drawing only.
        /// </summary>
        public static readonly DependencyProperty ThresholdProperty = DependencyProperty.Register("Threshold", typeof(int),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(22,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnThresholdPropertyChanged)
            });
        private static void OnThresholdPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnThresholdPropertyChanged(e);
        }
        private void OnThresholdPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            ShowCurveVal();
            StartInfoTimer(Threshold.ToString());
        }

        public int Offset
        {
            get
            {
                return (int)GetValue(OffsetProperty);
            }
            set { SetValue(OffsetProperty, value); }
        }
        /// <summary>
        /// The coerce callback runs before the change callback, so OnOffsetPropertyChanged and
        /// PaintCurve always see a value in 0..127.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty = DependencyProperty.Register("Offset", typeof(int),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(0,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnOffsetPropertyChanged),
                CoerceValueCallback = new CoerceValueCallback(CoerceOffset)
            }); 
        private static void OnOffsetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnOffsetPropertyChanged(e);
        }
        private void OnOffsetPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            PaintCurve();
            StartInfoTimer(Offset.ToString());
        }
        /// <summary>
        /// Example: 200 becomes 127, -5 becomes 0, and 64 passes through unchanged.
        /// </summary>
        private static object CoerceOffset(DependencyObject d, object value)
        {
            if ((int)value > 127)
            {
                value = 127;
            }
            if ((int)value < 0)
            {
                value = 0;
            }
            return value;
        }

        public int MaxVelocity
        {
            get
            {
                return (int)GetValue(MaxVelocityProperty);
            }
            set { SetValue(MaxVelocityProperty, value); }
        }
        /// <summary>
        /// Default 127, clamped to 0..127 like Offset. Together with Offset it sets the vertical
        /// range the curve spans in PaintCurve.
        /// </summary>
        public static readonly DependencyProperty MaxVelocityProperty = DependencyProperty.Register("MaxVelocity", typeof(int),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(127,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnMaxVelocityPropertyChanged),
                CoerceValueCallback = new CoerceValueCallback(CoerceMaxVelocity)
            });
        private static void OnMaxVelocityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnMaxVelocityPropertyChanged(e);
        }
        private void OnMaxVelocityPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            PaintCurve();
            StartInfoTimer(MaxVelocity.ToString());
        }
        private static object CoerceMaxVelocity(DependencyObject d, object value)
        {
            if ((int)value > 127)
            {
                value = 127;
            }
            if ((int)value < 0)
            {
                value = 0;
            }
            return value;
        }

        public bool VelocityFixed
        {
            get
            {
                return (bool)GetValue(VelocityFixedProperty);
            }
            set { SetValue(VelocityFixedProperty, value); }
        }
        /// <summary>
        /// When true, PaintCurve draws a flat line at Velocity, drags edit Velocity, and the hover
        /// dividers stay hidden.
        /// </summary>
        public static readonly DependencyProperty VelocityFixedProperty = DependencyProperty.Register("VelocityFixed", typeof(bool),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnVelocityFixedPropertyChanged)
            });
        private static void OnVelocityFixedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnVelocityFixedPropertyChanged(e);
        }
        private void OnVelocityFixedPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            PaintCurve();
        }

        public int Velocity
        {
            get
            {
                return (int)GetValue(VelocityProperty);
            }
            set { SetValue(VelocityProperty, value); }
        }
        /// <summary>
        /// Default 100, not coerced. The flat line is drawn at Velocity/127 of the canvas height,
        /// so 100 puts it about 79% of the way up.
        /// </summary>
        public static readonly DependencyProperty VelocityProperty = DependencyProperty.Register("Velocity", typeof(int),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(100,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnVelocityPropertyChanged)
            });
        private static void OnVelocityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnVelocityPropertyChanged(e);
        }
        private void OnVelocityPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            PaintCurve();
            StartInfoTimer(Velocity.ToString());
        }

        public bool ValueIndicatorVisible
        {
            get
            {
                return (bool)GetValue(ValueIndicatorVisibleProperty);
            }
            set { SetValue(ValueIndicatorVisibleProperty, value); }
        }
        /// <summary>
        /// Default true. The callback syncs ValLine's Visibility and repaints so the line is added
        /// to or left off the canvas.
        /// </summary>
        public static readonly DependencyProperty ValueIndicatorVisibleProperty = DependencyProperty.Register("ValueIndicatorVisible", typeof(bool),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnValueIndicatorVisiblePropertyChanged)
            });
        private static void OnValueIndicatorVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnValueIndicatorVisiblePropertyChanged(e);
        }
        private void OnValueIndicatorVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // PaintCurve adds ValLine to the canvas only while this flag is true, so the repaint
            // below is what actually removes or restores it.
            if (ValueIndicatorVisible)
            {
                ValLine.Visibility = Visibility.Visible;
            }
            else
            {
                ValLine.Visibility = Visibility.Hidden;
            }
            PaintCurve();
        }

        public bool ThresholdIndicatorVisible
        {
            get
            {
                return (bool)GetValue(ThresholdIndicatorVisibleProperty);
            }
            set { SetValue(ThresholdIndicatorVisibleProperty, value); }
        }
        /// <summary>
        /// Default false, so ThresLine is not drawn until a host turns it on.
        /// </summary>
        public static readonly DependencyProperty ThresholdIndicatorVisibleProperty = 
            DependencyProperty.Register("ThresholdIndicatorVisible", typeof(bool), typeof(CurveDisplayControl)
            , new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnThresholdIndicatorVisiblePropertyChanged)
            });
        private static void OnThresholdIndicatorVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnThresholdIndicatorVisiblePropertyChanged(e);
        }
        private void OnThresholdIndicatorVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (ThresholdIndicatorVisible)
            {
                ThresLine.Visibility = Visibility.Visible;
            }
            else
            {
                ThresLine.Visibility = Visibility.Hidden;
            }
            // PaintCurve puts the line on the canvas only while it is shown.
            PaintCurve();
        }

        public Brush LineBrush
        {
            get
            {
                return (Brush)GetValue(LineBrushProperty);
            }
            set { SetValue(LineBrushProperty, value); }
        }

        /// <summary>
        /// Default brush parsed from a hex color string. It fills the faint bars under the curve,
        /// and the dividers take it once in UserControl_Loaded.
        /// </summary>
        public static readonly DependencyProperty LineBrushProperty = DependencyProperty.Register("LineBrush", typeof(Brush),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata((new BrushConverter().ConvertFrom("#ff91caf4") as Brush),
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnLineBrushPropertyChanged)
            });
        private static void OnLineBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnLineBrushPropertyChanged(e);
        }
        private void OnLineBrushPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            PaintCurve();
        }

        public Brush CurveBrush
        {
            get
            {
                return (Brush)GetValue(CurveBrushProperty);
            }
            set { SetValue(CurveBrushProperty, value); }
        }
        /// <summary>
        /// Stroke for the curve's dots. Changing it rebuilds the whole canvas through PaintCurve.
        /// </summary>
        public static readonly DependencyProperty CurveBrushProperty = DependencyProperty.Register("CurveBrush", typeof(Brush),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(Brushes.LightGray,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnCurveBrushPropertyChanged)
            });
        private static void OnCurveBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnCurveBrushPropertyChanged(e);
        }
        private void OnCurveBrushPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            PaintCurve();
        }

        public bool ValueIsAlwaysVisible
        {
            get
            {
                return (bool)GetValue(ValueIsAlwaysVisibleProperty);
            }
            set { SetValue(ValueIsAlwaysVisibleProperty, value); }
        }
        public static readonly DependencyProperty ValueIsAlwaysVisibleProperty = DependencyProperty.Register("ValueIsAlwaysVisible", typeof(bool),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnValueIsAlwaysVisiblePropertyChanged)
            });
        private static void OnValueIsAlwaysVisiblePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnValueIsAlwaysVisiblePropertyChanged(e);
        }
        private void OnValueIsAlwaysVisiblePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Shows the text fully and stops the timer with the hold interval restored.
            // StartInfoTimer then only rewrites the text.
            if (ValueIsAlwaysVisible)
            {
                InfoText.Opacity = 1;
                InfoText.Visibility = Visibility.Visible;
                InfoTimer.Interval = TimeSpan.FromMilliseconds(TIMER_HOLDINTERVAL);
                InfoTimer.IsEnabled = false;
            }
            else
            {
                // Collapsed until the next StartInfoTimer call makes it visible and starts a new
                // hold.
                InfoText.Visibility = Visibility.Collapsed;
            }
        }

        public Brush InfoTextBackground
        {
            get
            {
                return (Brush)GetValue(InfoTextBackgroundProperty);
            }
            set { SetValue(InfoTextBackgroundProperty, value); }
        }
        public static readonly DependencyProperty InfoTextBackgroundProperty = DependencyProperty.Register("InfoTextBackground", typeof(Brush),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(Brushes.Transparent,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnInfoTextBackgroundPropertyChanged)
            });
        private static void OnInfoTextBackgroundPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnInfoTextBackgroundPropertyChanged(e);
        }
        private void OnInfoTextBackgroundPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The brush is copied onto InfoText directly whenever the property changes.
            InfoText.Background = e.NewValue as Brush;
        }

        public bool MouseControlEnabled
        {
            get
            {
                return (bool)GetValue(MouseControlEnabledProperty);
            }
            set { SetValue(MouseControlEnabledProperty, value); }
        }
        public static readonly DependencyProperty MouseControlEnabledProperty = DependencyProperty.Register("MouseControlEnabled", typeof(bool),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnMouseControlEnabledPropertyChanged)
            });
        private static void OnMouseControlEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnMouseControlEnabledPropertyChanged(e);
        }
        private void OnMouseControlEnabledPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only the cursor changes here. CurDisp_MouseMove and CurDisp_MouseEnter read the flag
            // themselves.
            if ((bool)e.NewValue)
            {
                CurveBorder.Cursor = Cursors.Cross;
            }
            else
            {
                CurveBorder.Cursor = Cursors.Arrow;
            }
        }

        public bool VeloRangeEditable
        {
            get
            {
                return (bool)GetValue(VeloRangeEditableProperty);
            }
            set { SetValue(VeloRangeEditableProperty, value); }
        }
        public static readonly DependencyProperty VeloRangeEditableProperty = DependencyProperty.Register("VeloRangeEditable", typeof(bool),
            typeof(CurveDisplayControl), new FrameworkPropertyMetadata(true,
            FrameworkPropertyMetadataOptions.AffectsRender |
           FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
            {
                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                PropertyChangedCallback = new PropertyChangedCallback(OnVeloRangeEditablePropertyChanged)
            });
        private static void OnVeloRangeEditablePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CurveDisplayControl).OnVeloRangeEditablePropertyChanged(e);
        }
        /// <summary>
        /// Nothing happens on change. CurDisp_MouseDown reads the flag at each press.
        /// </summary>
        private void OnVeloRangeEditablePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
        }


        #endregion

        #region "風袋"

        public CurveDisplayControl()
        {
            InitializeComponent();
            // Makes bindings in the control's XAML resolve against its own properties.
            this.DataContext = this;

            // The Tick handler is attached once, here. Later code only starts, stops and re-times
            // the timer.
            InfoTimer.Tick += new EventHandler(InfoTimer_Tick);
            InfoTimer.Interval = TimeSpan.FromMilliseconds(TIMER_HOLDINTERVAL);
        }
        #endregion

        #region "パブリック"
        /// <summary>
        /// Shows the current value of the named property. MFunct.None matches no case and leaves
        /// InfoText unchanged.
        /// </summary>
        public void StartInfoTimer(MFunct mfunct)
        {
            switch (mfunct)
            {
                case MFunct.Offset:
                    StartInfoTimer(Offset.ToString());
                    break;
                case MFunct.Expo:
                    StartInfoTimer(Math.Round(Expo, 1).ToString());
                    break;
                case MFunct.MaxVelocity:
                    StartInfoTimer(MaxVelocity.ToString());
                    break;
                case MFunct.Velocity:
                    StartInfoTimer(Velocity.ToString());
                    break;
                case MFunct.Threshold:
                    StartInfoTimer(Threshold.ToString());
                    break;
            }
        }
        /// <summary>
        /// Writes the text and, unless it is always shown, restarts the hold-then-fade cycle.
        /// </summary>
        private void StartInfoTimer(string text)
        {
            InfoText.Text = text;
            if (ValueIsAlwaysVisible)
            {
                return;
            }
            InfoText.Visibility = Visibility.Visible;
            // A running timer may be mid-fade. Resetting opacity and interval gives each new value
            // the full 1200 ms hold.
            if (InfoTimer.IsEnabled)
            {
                InfoText.Opacity = 1;
                InfoTimer.Interval = TimeSpan.FromMilliseconds(TIMER_HOLDINTERVAL);
                InfoTimer.IsEnabled = false;
            }
            InfoTimer.Start();
        }
        #endregion

        #region "プライベート"
        private void InfoTimer_Tick(object sender, EventArgs e)
        {
            if (ValueIsAlwaysVisible)
            {
                return;
            }
            // Fade trace: the first tick comes after 1200 ms, then each 64 ms tick takes opacity 1
            // to 0.85, 0.7 and so on. Seven steps bring it to zero or below, and the next tick
            // hides the text.
            if (InfoText.Opacity > 0.0)
            {
                InfoTimer.Interval = TimeSpan.FromMilliseconds(TIMER_FADEINTERVAL);
                InfoText.Opacity -= 0.15;
            }
            else
            {
                // Opacity goes back to 1 and the interval to the hold length, so the next
                // StartInfoTimer begins a fresh cycle.
                InfoText.Visibility = Visibility.Hidden;
                InfoText.Opacity = 1;
                InfoTimer.Interval = TimeSpan.FromMilliseconds(TIMER_HOLDINTERVAL);
                InfoTimer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Rebuilds every child of Canvas1 from the current properties and canvas size. It runs on
        /// every curve-related property change.
        /// </summary>
        private void PaintCurve()
        {
            // Clearing also detaches ValLine, ThresLine, Sep1 and Sep2, so adding them again at
            // the end does not add an element that is already a child.
            Canvas1.Children.Clear();
            double ypos = 0;
            // There are 127 columns (i is 0..126), so the last column sits at 126/127 of the
            // width.
            for (int i = 0; i < 127; i++)
            {
                Line curveDot = new Line();
                Line curveBar = new Line();
                curveDot.X1 = ((double)i / 127) * Canvas1.ActualWidth;
                curveDot.X2 = curveDot.X1 + 1;
                
                if (VelocityFixed)
                {
                    // Flat line: every column gets the same height, and Offset, MaxVelocity and
                    // Expo are ignored.
                    ypos = (double)Velocity / 127;
                }
                else
                {
                    // Same as Expo > 0.
                    if (Expo + 1 > 1)
                    {
                        // Example with Expo 2, so the exponent is 3: at i = 0 ypos is 0, and at i
                        // = 64 it is 1 - (63/127)^3, about 0.88. The curve rises fast and then
                        // flattens.
                        ypos = 1 - Math.Pow((127d - i) / 127, Expo + 1);
                    }
                    else
                    {
                        // For Expo at or below 0 the exponent is 1 - Expo: Expo 0 gives the line
                        // i/127, and Expo -1 gives (i/127)^2, which rises slowly at first.
                        ypos = Math.Pow((double)i / 127, -(Expo - 1));
                    }
                    // This works out to (ypos * (MaxVelocity - Offset) + Offset) / 127, mapping
                    // 0..1 onto Offset..MaxVelocity. With Offset 20 and MaxVelocity 100, ypos 0
                    // gives about 0.157 and ypos 1 gives about 0.787.
                    ypos = ((ypos * (127 - Offset - (127 - MaxVelocity)) + Offset) / 127);
                    ypos = Math.Abs(ypos);
                }


                // Canvas Y grows downward, so a fraction of height is flipped: ypos 1 gives Y 0,
                // the top edge.
                curveDot.Y1 = Canvas1.ActualHeight - (ypos * Canvas1.ActualHeight);
                curveDot.Y2 = Canvas1.ActualHeight - (ypos * Canvas1.ActualHeight);
                curveDot.Stroke = CurveBrush;
                curveDot.Opacity = 0.7;
                curveBar.X1 = curveDot.X1;
                curveBar.X2 = curveDot.X2;
                curveBar.Y1 = curveDot.Y1;
                // The bar runs from the dot down to the bottom edge, filling under the curve at
                // 0.1 opacity.
                curveBar.Y2 = Canvas1.ActualHeight;
                curveBar.Stroke = LineBrush;
                curveBar.Opacity = 0.1;
                curveDot.StrokeThickness = 3;
                // Each bar is added before its dot, so the dot is drawn on top.
                Canvas1.Children.Add(curveBar);
                Canvas1.Children.Add(curveDot);
            }
            // A fixed mark 5 px in from the top-left corner that does not depend on the canvas
            // size.
            Line cornerDot = new Line();
            cornerDot.X1 = 5;
            cornerDot.X2 = 5;
            cornerDot.Y1 = 5;
            cornerDot.Y2 = 5;
            cornerDot.Stroke = Brushes.White;
            cornerDot.StrokeThickness = 2;
            Canvas1.Children.Add(cornerDot);

            // Overlay lines are added after the curve so they draw over it.
            if (ValueIndicatorVisible)
            {
                Canvas1.Children.Add(ValLine);
            }
            if (ThresholdIndicatorVisible)
            {
                Canvas1.Children.Add(ThresLine);
            }

            Canvas1.Children.Add(Sep1);
            Canvas1.Children.Add(Sep2);
        }

        /// <summary>
        /// User controlが読み込まれるとき
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ValLine is inset 2 px on each side and starts at the bottom edge until ShowCurveVal
            // places it.
            ValLine.X1 = 2;
            ValLine.X2 = Canvas1.ActualWidth - 2;
            ValLine.Y1 = Canvas1.ActualHeight;
            ValLine.Y2 = ValLine.Y1;
            ValLine.Stroke = Brushes.Red;
            ValLine.StrokeThickness = 2;

            ThresLine.X1 = 0;
            ThresLine.X2 = Canvas1.ActualWidth;
            ThresLine.Y1 = Canvas1.ActualHeight;
            ThresLine.Y2 = ThresLine.Y1;
            // ThresLine takes the border's brush as it is at load time. Later border brush changes
            // do not affect it.
            ThresLine.Stroke = CurveBorder.BorderBrush;
            ThresLine.StrokeThickness = 2;
            ThresLine.StrokeDashArray = new DoubleCollection(new List<double>() { 1, 1 });
            
            // Paints after the marker lines are sized, using the canvas's laid-out ActualWidth and
            // ActualHeight. ShowCurveVal then moves the markers to Value and Threshold.
            PaintCurve();
            ShowCurveVal();

            //座標線
            Sep1.Stroke = LineBrush;
            // The dividers get LineBrush only here, so later LineBrush changes repaint the bars
            // but not the dividers. They are already children from the paint above, so styling
            // them afterwards still applies.
            Sep1.StrokeThickness = 1;
            Sep1.StrokeDashArray = new DoubleCollection(new List<double>() { 1, 1 });
            Sep2.Stroke = LineBrush;
            Sep2.StrokeThickness = 1;
            Sep2.StrokeDashArray = new DoubleCollection(new List<double>() { 1, 1 });
        }

        private void ShowCurveVal()
        {
            // Value is clamped to 0..127 for drawing only. The property keeps whatever was set.
            double vY = Value;
            if (vY < 0) vY = 0;
            if (vY > 127) vY = 127;
            // The scale is flipped because Y grows downward: 127 gives Y 0 (top) and 0 gives the
            // full height. The default Threshold of 22 lands at 105/127, about 83% of the height
            // down.
            ValLine.Y1 = ((127 - vY) / 127) * Canvas1.ActualHeight;
            ValLine.Y2 = ValLine.Y1;

            double th = Threshold;
            if (th < 0) th = 0;
            if (th > 127) th = 127;
            ThresLine.Y1 = ((127 - th) / 127) * Canvas1.ActualHeight;
            ThresLine.Y2 = ThresLine.Y1;
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
        }

        private void CurDisp_MouseMove(object sender, MouseEventArgs e)
        {
            // Position relative to the control, compared with MouseStartPos taken the same way at
            // the press.
            Point ppos = e.MouseDevice.GetPosition(sender as UserControl);
            // Negated so dragging up gives a positive change. Example: with Height 128, dragging
            // up 32 px gives d = 16, so Offset goes from TempVal to TempVal + 16.
            double d = -((ppos.Y - MouseStartPos.Y) / Height) * MOUSE_SENSITIVITY;

            // Moves only change values while the left button is down. The capture from
            // CurDisp_MouseDown keeps moves arriving outside the control.
            if (Mouse.LeftButton == MouseButtonState.Pressed && MouseControlEnabled)
            {
                switch (MouseFunct)
                {
                    case MFunct.Offset:
                        Offset = (int)(TempVal + d);
                        break;
                    case MFunct.Expo:
                        // Expo moves eight times slower than the integer properties. The sum is
                        // cast to int, so Expo takes whole-number steps while dragged.
                        Expo = (int)(TempVal + (d / 8));
                        break;
                    case MFunct.MaxVelocity:
                        MaxVelocity = (int)(TempVal + d);
                        break;
                    case MFunct.Velocity:
                        // Velocity has no coerce callback, so the drag is kept in 0..127 here.
                        Velocity = Math.Max(0, Math.Min(127, (int)(TempVal + d)));
                        break;
                }
            }
        }

        private void CurDisp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capture keeps moves and the release coming to this control even when the pointer
            // leaves it during a drag.
            this.CaptureMouse();
            Point ppos = e.MouseDevice.GetPosition(sender as UserControl);
            MouseStartPos = ppos;

            // The width is split into seven parts. Example with Width 140: x < 40 edits Offset, 40
            // <= x < 100 edits Expo, and x >= 100 edits MaxVelocity.
            double sep = Width / 7;

            if (!VelocityFixed)
            {
                // With range editing off, a press anywhere edits Expo.
                if (!VeloRangeEditable)
                {
                    MouseFunct = MFunct.Expo;
                    TempVal = Expo;
                }
                else
                {
                    //オフセット
                    if (ppos.X < sep * 2)
                    {
                        MouseFunct = MFunct.Offset;
                        TempVal = Offset;
                    }
                    //エクスポ
                    else if (ppos.X >= sep * 2 && ppos.X < sep * 5)
                    {
                        MouseFunct = MFunct.Expo;
                        TempVal = Expo;
                    }
                    //マックスベロ
                    else if (ppos.X >= sep * 5)
                    {
                        MouseFunct = MFunct.MaxVelocity;
                        TempVal = MaxVelocity;
                    }
                }
            }
            else
            {
                // Flat mode: a press anywhere edits Velocity.
                MouseFunct = MFunct.Velocity;
                TempVal = Velocity;
            }
        }

        private void CurDisp_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing MouseFunct stops later moves from changing values even if the button is
            // still down.
            MouseFunct = MFunct.None;
            this.ReleaseMouseCapture();
        }

        private void CurDisp_MouseEnter(object sender, MouseEventArgs e)
        {
            // The dividers appear only when dragging is enabled and the curve is not flat.
            // VeloRangeEditable is not checked here.
            if (MouseControlEnabled && !VelocityFixed)
            {
                Sep1.Visibility = Visibility.Visible;
                // Canvas1.ActualWidth / 7 * 2 matches the 2/7 zone edge in CurDisp_MouseDown. The
                // line runs from 0 to the control's Height.
                Sep1.X1 = Canvas1.ActualWidth / 7 * 2;
                Sep1.X2 = Sep1.X1;
                Sep1.Y1 = 0;
                Sep1.Y2 = Height;

                Sep2.Visibility = Visibility.Visible;
                Sep2.X1 = Canvas1.ActualWidth / 7 * 5;
                Sep2.X2 = Sep2.X1;
                Sep2.Y1 = 0;
                Sep2.Y2 = Height;
            }
        }

        private void CurDisp_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden keeps the dividers as canvas children, so PaintCurve can keep re-adding them.
            Sep1.Visibility = Visibility.Hidden;
            Sep2.Visibility = Visibility.Hidden;
        }

        private void Grid1_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void Canvas1_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // PaintCurve reads Canvas1's actual size, so repainting when the canvas turns visible
            // redraws the curve at the current layout. Turning invisible causes no repaint.
            if ((bool)e.NewValue)
            {
                PaintCurve();
            }
        }
        #endregion
    }
}
