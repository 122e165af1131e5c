/*
 * Polls an XInput game controller on a dispatcher timer and turns changes in its button bitmask
 * into ButtonStateChange events. Setting JoyIsEnabled to true refreshes which of the four XInput
 * slots are connected, selects the first connected one and starts the 5 ms timer, and setting it
 * to false stops the timer. Each tick reads only SelectedController and compares its current
 * button state with the previous poll. When that controller disappears, held buttons are reported
 * released once and the connection flags are refreshed without changing the selection.
 */
using System;
using SharpDX.XInput;
using System.Collections.Generic;
using System.Windows.Threading;

#pragma warning disable 1591

//-----------------------------------------------------------------
// JoyInX class
// uses XInput
//-----------------------------------------------------------------

namespace JoyInX
{
    /// <summary>
    /// Plain name and Guid pair, set once by the constructor.
    /// </summary>
    public class JoyDat
    {
        public string Name { get; set; }
        public Guid GUID { get; set; }
        public JoyDat(string name, Guid guid)
        {
            Name = name;
            GUID = guid;
        }
    }

    /// <summary>
    /// Carries the selected controller's button bitmask after and before a change, each the XInput
    /// GamepadButtonFlags value cast to 16 bits. XOR of the two gives the buttons that flipped: if
    /// old holds A and new holds A and B, the XOR leaves B.
    /// </summary>
    public class ButtonEventArgs : EventArgs
    {
        public UInt16 ButtonState { get; set; }
        public UInt16 ButtonStateOld { get; set; }
        public ButtonEventArgs() { }
    }
    public class JoyInX
    {
        public event EventHandler<ButtonEventArgs> ButtonStateChange;
        public event EventHandler<EventArgs> JoyListUpdate;
        /// <summary>
        /// Latest and previous polled states. Only their Gamepad.Buttons are compared, so stick and
        /// trigger movement raises no event.
        /// </summary>
        private State JoyState;
        private State JoyStateOld;
        public List<string> JoyList { get { return joyList; } set { joyList = value; } }                // JoyStickconnection List
        /// <summary>
        /// Index into GameCtrl, so it must stay between 0 and 3. StartJoy with its flag set
        /// overwrites it with the first connected slot.
        /// </summary>
        public int SelectedController { get; set; }                                                      // Index of selected Joystick
        private bool _JoyIsEnabled = false;
        public bool JoyIsEnabled                              // JoyStick control
        {
            get { return _JoyIsEnabled; }
            // Assigning true always runs StartJoy(true), so even re-enabling moves the selection
            // to the first connected controller. Assigning false only stops the timer and keeps
            // the last stored states.
            set
            {
                _JoyIsEnabled = value;
                if (_JoyIsEnabled == true)
                    StartJoy(true);
                else
                    StopJoy();
            }
        }


        //----------------------------------------------------
        // Timers
        //----------------------------------------------------
        private DispatcherTimer JoyTimer = new DispatcherTimer(DispatcherPriority.Normal);

        // JoyStick Selection List
        private List<string> joyList = new List<string>();

        // Xinput controllers
        private Controller[] GameCtrl = {   new Controller(UserIndex.One),
                                            new Controller(UserIndex.Two),
                                            new Controller(UserIndex.Three),
                                            new Controller(UserIndex.Four)    };

        // Connection info
        private bool[] ConnectedJoys = new bool[4];



        //----------------------------------------------------
        // Constructor
        //----------------------------------------------------
        public JoyInX()
        {
            // DispatcherTimer raises Tick on the dispatcher thread that owns it, so
            // ButtonStateChange handlers run on that thread too.
            JoyTimer.Interval = TimeSpan.FromMilliseconds(5);           // Updating 4 controllers needs some time!  ~ 4ms
            JoyTimer.Tick += JoyTimer_Tick;
        }

        //----------------------------------------------------
        //  Check Controller States for changes
        //----------------------------------------------------
        private void JoyTimer_Tick(object sender, EventArgs e)
        {
            if (GameCtrl[SelectedController] == null)
                return;

            // An exception from polling ends the tick without an event, and the timer keeps
            // running.
            try
            {
                if (GameCtrl[SelectedController].IsConnected)
                {
                    ButtonEventArgs joyEvent = new ButtonEventArgs();

                    // See whether states have changed
                    JoyStateOld = JoyState;
                    // The current state becomes the old one before the new read, so each
                    // comparison is between two consecutive polls.
                    JoyState = GameCtrl[SelectedController].GetState();

                    if (JoyState.Gamepad.Buttons != JoyStateOld.Gamepad.Buttons)
                    {
                        joyEvent.ButtonState = (ushort)JoyState.Gamepad.Buttons;
                        joyEvent.ButtonStateOld = (ushort)JoyStateOld.Gamepad.Buttons;
                        ButtonStateChange?.Invoke(this, joyEvent);
                    }
                }
                else
                {
                    // if the Controller is not connected any more clear all the button states
                    ButtonEventArgs joyEvent = new ButtonEventArgs();

                    // Acts only if buttons were still held at disconnect: one event reports them
                    // released (new state 0), then both stored bitmasks are cleared so later ticks
                    // while disconnected send nothing more.
                    if (JoyState.Gamepad.Buttons != GamepadButtonFlags.None)
                    {
                        joyEvent.ButtonState = 0;
                        joyEvent.ButtonStateOld = (ushort)JoyStateOld.Gamepad.Buttons;
                        ButtonStateChange?.Invoke(this, joyEvent);
                        JoyStateOld.Gamepad.Buttons = GamepadButtonFlags.None;
                        JoyState.Gamepad.Buttons = GamepadButtonFlags.None;
                    }

                    // Passing false refreshes ConnectedJoys but leaves SelectedController on the
                    // lost slot, so polling resumes there if that controller reconnects.
                    UpdateConnectInfo(false);
                }
            }
            catch (Exception)
            {
            }
        }

        //--------------------------------------------------
        //  Start  Controller(s) readTimer
        //--------------------------------------------------
        private void StartJoy(bool SelectFirstConnected = false)
        {
            UpdateConnectInfo(SelectFirstConnected);
                JoyTimer.Start();
        }

        //--------------------------------------------------
        //  Stop Controller(s) read
        //      reduce CPU usage
        //--------------------------------------------------
        private void StopJoy()
        {
            // Setting IsEnabled to false stops the DispatcherTimer just as Stop does.
            JoyTimer.IsEnabled = false;
        }

        //----------------------------------------------------------
        //  Update Status about which Controllers were connected
        //----------------------------------------------------------
        public void UpdateConnectInfo(bool SelectFirstConnected = false)
        {
            try
            {
                // Example: slots One and Three connected give ConnectedJoys {true, false, true,
                // false} and firstConnected 0. With none connected it stays -1, and the selection
                // is left unchanged even when SelectFirstConnected is true.
                int firstConnected = -1;
                for (int i = 0; i < GameCtrl.Length; i++)
                {
                    ConnectedJoys[i] = GameCtrl[i].IsConnected;

                    if (ConnectedJoys[i] && firstConnected == -1)
                        firstConnected = i;
                }


                if (firstConnected != -1 && SelectFirstConnected == true)
                    SelectedController = firstConnected;
            }
            catch (Exception)
            {
            }
        }
    }
}
