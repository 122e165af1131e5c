/*
 * Numeric entry control whose value changes by dragging its label vertically, turning the wheel
 * over it, typing after a double click, or holding up/down buttons that repeat ever faster. Every
 * path writes the Value dependency property, which coercion clamps to Minimum..Maximum and rounds,
 * and whose change raises the bubbling ValueChanged event. BeginValueChange and EndValueChange
 * bracket each user gesture. Buttons and wheel delay the end through EndEditTimer and skip a new
 * begin within 500 ms, so a quick burst reads as one edit.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace UserControls
{

    /// <summary>
    /// Payload for BeginValueChange and EndValueChange, holding Value at the moment the gesture
    /// started or ended.
    /// </summary>
    public class ValueEntryEventArgs : EventArgs
    {
        public double Value { get; set; }

        public ValueEntryEventArgs( double value)
        {
            this.Value = value;
        }
    }

    /// <summary>
    /// Interaktionslogik für ValueEntryControl.xaml
    /// </summary>
    public partial class ValueEntryControl : UserControl
    {

        /// <summary>
        /// Bubbles from the control up through its ancestors, so a container can handle changes
        /// from many of these controls in one place.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent =
        EventManager.RegisterRoutedEvent( "ValueChanged", RoutingStrategy.Bubble,
        typeof(RoutedPropertyChangedEventHandler<double>), typeof(ValueEntryControl));

        /// <summary>
        /// Explicit accessors over a private delegate field, which OnBeginValueChange tests for
        /// null and invokes directly.
        /// </summary>
        public event System.EventHandler<ValueEntryEventArgs> BeginValueChange
        {
            add { _BeginValueChange += value; }
            remove { _BeginValueChange -= value; }
        }
            private System.EventHandler<ValueEntryEventArgs> _BeginValueChange;
            public event System.EventHandler<ValueEntryEventArgs> EndValueChange
        {
            add { _EndValueChange += value; }
            remove { _EndValueChange -= value; }
        }
            private System.EventHandler<ValueEntryEventArgs> _EndValueChange;

        public event RoutedPropertyChangedEventHandler<double> ValueChanged
        {
            add { this.AddHandler(ValueChangedEvent, value); }
            remove { this.RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Clamps both values so handlers see only in-range numbers, and raises nothing when
        /// clamping makes them equal. With Maximum 10, a change from 12 to 15 becomes 10 to 10 and
        /// is dropped.
        /// </summary>
        private void OnValueChanged( double oldValue , double newValue )
        {
            if (oldValue < this.Minimum) oldValue = this.Minimum;
            if (oldValue > this.Maximum) oldValue = this.Maximum;

            if (newValue < this.Minimum) newValue = this.Minimum;
            if (newValue > this.Maximum) newValue = this.Maximum;

            if (newValue == oldValue) return;

            RoutedPropertyChangedEventArgs<double> args = new RoutedPropertyChangedEventArgs<double>(oldValue, newValue);

            args.RoutedEvent = ValueEntryControl.ValueChangedEvent;
                  this.RaiseEvent( args );
        }


        private void OnBeginValueChange(double Val)
        {
            if (_BeginValueChange != null)
            {
                var e = new ValueEntryEventArgs( Val);
                _BeginValueChange(this, e);
            }
        }

        private void OnEndValueChange(double Val)
        {
            if (_EndValueChange != null)
            {
                var e = new ValueEntryEventArgs(Val);
                _EndValueChange(this, e);
            }
        }

        // neu fuer Dependency Properties !!!
        [Category("Allgemein")]
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Two-way by default with a PropertyChanged trigger, so a bound source is updated on every
        /// drag or repeat step, not only when the gesture ends.
        /// </summary>
        private static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(ValueEntryControl),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    PropertyChangedCallback = new PropertyChangedCallback(OnValuePropertyChanged),
                    CoerceValueCallback = new CoerceValueCallback(CoerceValue)
                });

        /// <summary>
        /// Forwards the static WPF callback to the instance, so the old and new values reach
        /// OnValueChanged.
        /// </summary>
        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueEntryControl).OnValuePropertyChanged(e);
        }

        private void OnValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            this.OnValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// Clamps to the bounds first and rounds only in-range values to two decimals: with bounds
        /// 0..1000, 3.14159 becomes 3.14 and 1200.567 becomes 1000.
        /// </summary>
        public static object CoerceValue(DependencyObject d, object value)
        {
            var ThisCtrl = (d as ValueEntryControl);

            if ((double)value < ThisCtrl.Minimum) return ThisCtrl.Minimum;
            if ((double)value >  ThisCtrl.Maximum) return ThisCtrl.Maximum;

            return Math.Round((double)value, 2);
        }

        [Category("Allgemein")]
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register("Minimum", typeof(double), typeof(ValueEntryControl),
                new FrameworkPropertyMetadata(0.0,
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    PropertyChangedCallback = new PropertyChangedCallback(OnMinimumChanged)
                    });

        private static void OnMinimumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueEntryControl).OnMinimumChanged(e);
        }

        /// <summary>
        /// Empty, so a new Minimum reaches Value only at its next set or coercion, and
        /// OnValueChanged clamps against the bounds current at that time.
        /// </summary>
        private void OnMinimumChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        [Category("Allgemein")]
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        private static readonly DependencyProperty MaximumProperty =
            DependencyProperty.Register("Maximum", typeof(double), typeof(ValueEntryControl),
                new FrameworkPropertyMetadata(1000.0,
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    PropertyChangedCallback = new PropertyChangedCallback(OnMaximumChanged)
                    });

        public static void OnMaximumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueEntryControl).OnMaximumChanged(e);
        }

        /// <summary>
        /// Empty, like the Minimum handler: a new Maximum takes effect on Value only at its next
        /// set or coercion.
        /// </summary>
        private void OnMaximumChanged(DependencyPropertyChangedEventArgs e)
        {


        }

        [Category("Allgemein")]
        public double SmallChange
        {
            get { return (double)GetValue(SmallChangeProperty); }
            set { SetValue(SmallChangeProperty, value); }
        }

        public static readonly DependencyProperty SmallChangeProperty =
            DependencyProperty.Register("SmallChange", typeof(double), typeof(ValueEntryControl),
                new FrameworkPropertyMetadata(1.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    PropertyChangedCallback = new PropertyChangedCallback(OnSmallChangeChanged),
                    CoerceValueCallback = new CoerceValueCallback(CoerceSmallChange)
                });

        public static void OnSmallChangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueEntryControl).OnSmallChangeChanged(e);
        }

        private void OnSmallChangeChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// A negative step is replaced by 0, so a step can't reverse direction, and 0 turns button
        /// and wheel steps into no-ops.
        /// </summary>
        public static object CoerceSmallChange(DependencyObject d, object value)
        {
            if ((double)value < 0) return 0d;
            return value;
        }

        [Category("Allgemein")]
        public double LargeChange
        {
            get { return (double)GetValue(LargeChangeProperty); }
            set { SetValue(LargeChangeProperty, value); }
        }

        /// <summary>
        /// Step for the right mouse button on the up/down buttons, coerced the same way as
        /// SmallChange.
        /// </summary>
        public static readonly DependencyProperty LargeChangeProperty =
            DependencyProperty.Register("LargeChange", typeof(double), typeof(ValueEntryControl),
                new FrameworkPropertyMetadata(5.0,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
                {
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                    PropertyChangedCallback = new PropertyChangedCallback(OnLargeChangeChanged),
                    CoerceValueCallback = new CoerceValueCallback(CoerceLargeChange)
                });

        public static void OnLargeChangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ValueEntryControl).OnLargeChangeChanged(e);
        }

        private void OnLargeChangeChanged(DependencyPropertyChangedEventArgs e)
        {

        }

        public static object CoerceLargeChange(DependencyObject d, object value)
        {
            if ((double)value < 0) return 0d;
            return value;
        }


        /// <summary>
        /// Both timers run at Loaded priority on the UI dispatcher, so their ticks wait behind
        /// higher-priority work such as rendering.
        /// </summary>
        private DispatcherTimer RepeatTimer = new DispatcherTimer(DispatcherPriority.Loaded);

        private DispatcherTimer EndEditTimer = new DispatcherTimer(DispatcherPriority.Loaded);

        /// <summary>
        /// Shared window for LastClick: a button press or wheel turn within 500 ms of the previous
        /// one skips BeginValueChange, and it also stops the pending EndValueChange, so a burst
        /// yields one begin and one end.
        /// </summary>
        private const int TOO_SHORT_CLICK = 500;    // 500ms

        /// <summary>
        /// Starts 500 ms in the past, so the very first press counts as a new gesture.
        /// </summary>
        private DateTime LastClick = DateTime.Now.AddMilliseconds(-TOO_SHORT_CLICK);

        /// <summary>
        /// Repeat intervals in milliseconds: first delay, second delay, then each later delay
        /// multiplied by 0.87 down to a floor of 7.
        /// </summary>
        private const double INTERVAL1 = 380, INTERVAL2 = 140, SHORTEST_INTERVAL = 7, INTERVAL_FACTOR = 0.87;

        private bool bolFirstInterval = true;

        private double dCurrentInterval = 1000;


        public ValueEntryControl()
        {
            // The repeat timer starts at the long first interval. EndEditTimer's 500 ms matches
            // TOO_SHORT_CLICK, so an edit ends just as a later press would open a new one.
            InitializeComponent();

            RepeatTimer.Interval = TimeSpan.FromMilliseconds( INTERVAL1 );
            RepeatTimer.Tick += RepeatTimer_Tick;

            EndEditTimer.Tick += EndEditTimer_Tick;
            EndEditTimer.Interval = TimeSpan.FromMilliseconds(500);


        }

        private bool ValueIsValid( double Val)
        {
                return Val >= Minimum && Val <= Maximum;
        }

        private void RepeatTimer_Tick(object sender, EventArgs e)
        {
            // Steps by the signed amount chosen at button press, and coercion keeps the result
            // clamped and rounded.
            Value = Value + dTempChangeVal;
            CoerceValue(ValueProperty);

            // Schedule: a press steps once and waits 380 ms. The first tick steps, sets 140 and
            // prepares 121.8. Later ticks wait 121.8, 106.0, 92.2 and so on down to 7.
            if (bolFirstInterval == true)
            {
                dCurrentInterval = INTERVAL2;
                bolFirstInterval = false;
            }

            RepeatTimer.Interval = TimeSpan.FromMilliseconds(dCurrentInterval);
            dCurrentInterval = Math.Max( dCurrentInterval * INTERVAL_FACTOR, SHORTEST_INTERVAL);
        }

        /// <summary>
        /// Stays true from a label press until the first drag that moves at least one step, when
        /// the move handler clears it and raises BeginValueChange. Release raises EndValueChange
        /// only if it was cleared, so a plain click raises neither.
        /// </summary>
        private bool ValLabelMouseMoved = false;

        private MouseButtonState ValLabelMouseClick = MouseButtonState.Released;

        /// <summary>
        /// Signed step of the current button press: SmallChange for the left button, LargeChange
        /// for the right, negated for a button tagged -1.
        /// </summary>
        private double dTempChangeVal = 0;
        /// <summary>
        /// Value when text entry began, restored by Escape.
        /// </summary>
        private double BackupValue = 0;

        private void TextToVal()
        {
            double tempValue ;

            // Parses with the current culture, matching Value.ToString. If parsing fails tempValue
            // is 0, so unparsable text sets Value to 0 clamped into range.
            double.TryParse( ValueText.Text, out tempValue);

            Value = tempValue;
            CoerceValue(ValueProperty);
        }

        /// <summary>
        /// The text box and the label replace each other. Collapsing the focused text box makes it
        /// lose keyboard focus.
        /// </summary>
        private void SetTextEntryVis( bool TextEntryVis )
        {
            if (TextEntryVis == true)
            {
                ValueText.Visibility = Visibility.Visible;
                ValLabel.Visibility = Visibility.Collapsed;
            }
            else
            {
                ValueText.Visibility = Visibility.Collapsed;
                ValLabel.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Pixels of vertical drag per SmallChange step.
        /// </summary>
        private const int MOUSE_STEPSIZE = 8;
        private double dStartMouseY = 0.0;
        private double dStartValue = 0.0;

        private void ValLabel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ValLabelMouseClick = MouseButtonState.Pressed;

            this.ValLabelMouseMoved = true;

            // Drags are measured from the value and pointer position at press, so each move
            // computes an absolute offset instead of adding to the last one.
            this.dStartValue = this.Value;

            this.dStartMouseY = Mouse.GetPosition(this).Y;

            // Capture keeps move and up events coming to the label after the pointer leaves it.
            this.ValLabel.CaptureMouse();
        }

        private void ValLabel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Handles only releases that follow a press on the label.
            if ( this.ValLabelMouseClick == MouseButtonState.Pressed )
            {
                this.ValLabelMouseClick = MouseButtonState.Released;

                if (this.ValLabelMouseMoved == false)
                {
                    OnEndValueChange(this.Value);
                }
                
                this.ValLabelMouseMoved = false;

                this.ValLabel.ReleaseMouseCapture();
            }
        }

        private void ValLabel_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Moves without a press on the label, or after release, do nothing.
            if (this.ValLabelMouseClick == MouseButtonState.Released) return;

            // Upward movement raises the value: start Y 100 and current Y 76 give round(24 / 8) =
            // 3 steps of SmallChange. Math.Round rounds halves to even, so 12 px (1.5) gives 2
            // steps and 4 px (0.5) gives 0.
            double dragChange = Math.Round( (this.dStartMouseY - Mouse.GetPosition(this).Y) / MOUSE_STEPSIZE) * this.SmallChange;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (dragChange != 0 && this.ValLabelMouseMoved == true)
                {
                    this.ValLabelMouseMoved = false;
                    this.OnBeginValueChange(this.Value);
                }


                if (e.LeftButton == MouseButtonState.Pressed)
                    this.Value = dStartValue + dragChange;


                this.CoerceValue(ValueProperty);
            }
        }

        /// <summary>
        /// Switches to the text box filled with the current value, all selected, and opens an edit
        /// that Return or Escape closes.
        /// </summary>
        private void ValLabel_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.BackupValue = Value;

            ValueText.Text = Value.ToString();

            SetTextEntryVis(true);

            ValueText.Focus();
            ValueText.SelectAll();
            this.OnBeginValueChange(this.Value);
        }

        private void ValueText_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return commits the typed text and closes the edit begun on double click with
                // EndValueChange.
                case Key.Return:
                    this.TextToVal();
                    this.CoerceValue(ValueProperty);
                    SetTextEntryVis(false);
                    this.OnEndValueChange(this.Value);
                    break;

                // Escape restores the backed up value and still raises EndValueChange to close the
                // edit begun on double click. The text is restored too, because hiding the box
                // commits it through LostKeyboardFocus.
                case Key.Escape:
                    this.Value = BackupValue;
                    this.CoerceValue(ValueProperty);
                    ValueText.Text = BackupValue.ToString();
                    SetTextEntryVis(false);
                    this.OnEndValueChange(this.Value);
                    break;
            }
        }

        private void ValueText_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void ValueText_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        // Up, Down button
        private void BtnIncDec_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The left button steps by SmallChange and the right by LargeChange. Any other button
            // is ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
                dTempChangeVal = this.SmallChange;
            else
                if (e.RightButton == MouseButtonState.Pressed)
                dTempChangeVal = this.LargeChange;
            else
                return;

            // Tag -1 marks the decrement button, and any other tag counts up. Convert.ToInt32
            // accepts a Tag stored as a string or as a number.
            if (Convert.ToInt32((sender as Button).Tag) == -1)
                dTempChangeVal = -dTempChangeVal;

            // While typing, a button press only commits the text and leaves entry mode. It takes
            // no step and starts no repeat.
            if (ValueText.Visibility == Visibility.Visible)
            {
                this.TextToVal();
                SetTextEntryVis(false);
            }
            else
            {
                // Cancels a pending EndValueChange from the previous press, so both presses belong
                // to one edit.
                EndEditTimer.Stop();

                if ((DateTime.Now - LastClick).TotalMilliseconds >= TOO_SHORT_CLICK)
                    this.OnBeginValueChange(this.Value);

                LastClick = DateTime.Now;

                // One immediate step on press; RepeatTimer then repeats after the first, longer
                // interval.
                this.Value = this.Value + dTempChangeVal;
                this.CoerceValue(ValueProperty);

                bolFirstInterval = true;
                dCurrentInterval = INTERVAL1;
                RepeatTimer.Interval = TimeSpan.FromMilliseconds(dCurrentInterval);
                RepeatTimer.Start();
            }
        }

        private void BtnIncDec_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Stops repeating on release and starts the 500 ms wait before EndValueChange.
            if (e.LeftButton == MouseButtonState.Released || e.RightButton == MouseButtonState.Released)
            {
                RepeatTimer.Stop();
                EndEditTimer.Start();
            }
        }

        private void EndEditTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the timer one-shot, so each started wait raises EndValueChange
            // once.
            this.OnEndValueChange(this.Value);
            EndEditTimer.Stop();
        }

        private void ValueText_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void ValueText_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// Any loss of focus, such as a click elsewhere, commits the typed text. Unlike Return, it
        /// raises no EndValueChange.
        /// </summary>
        private void ValueText_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextToVal();
            SetTextEntryVis(false);
        }

        /// <summary>
        /// Wheel turns share the button gesture logic: within 500 ms they continue the same edit,
        /// and each turn restarts the wait for EndValueChange. Each notch moves by SmallChange
        /// whatever Delta's size, and a zero Delta changes nothing but still restarts the wait.
        /// </summary>
        private void ValLabel_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            EndEditTimer.Stop();
                if ((DateTime.Now - LastClick).TotalMilliseconds >= TOO_SHORT_CLICK)
                    this.OnBeginValueChange(this.Value);

                LastClick = DateTime.Now;

            if (e.Delta > 0)
            {

                this.Value = this.Value + this.SmallChange;
                this.CoerceValue(ValueProperty);
            }
            else
                if (e.Delta < 0)
            {
                this.Value = this.Value - this.SmallChange;
                this.CoerceValue(ValueProperty);
            }

            EndEditTimer.Start();
        }

        /// <summary>
        /// Greys the label text when it is disabled and shows it black otherwise.
        /// </summary>
        private void ValLabel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if( ValLabel.IsEnabled == true)
                ValLabel.Foreground = Brushes.Black;
            else
                ValLabel.Foreground = Brushes.Gray;
        }
    }
}
