/*
 * Turns how fast a controller value rises into a note velocity. A 5 ms dispatcher timer polls
 * CCValue, which callers set from outside. When CCValue first climbs above Threshold, the rise
 * over one or more ticks is bent through an exponential curve, scaled between Offset and
 * MaxVelocity, and raised as a press through TriggerEvent. Falling back to Threshold or below
 * raises a release carrying the last velocity.
 */
using System;
using System.Windows.Threading;
using System.Diagnostics;

namespace MIDIKeyboard
{

    public class MIDIVelocity
    {
        public event EventHandler<VelocityEventArgs> TriggerEvent;
        public event EventHandler<VelocityEventArgs> NewValueEvent;

        /// <summary>
        /// Send is the highest dispatcher priority, so UI work delays the 5 ms polling as little as
        /// possible.
        /// </summary>
        private DispatcherTimer VeloTimer 
            = new DispatcherTimer(DispatcherPriority.Send);
        public double MaxRange { get; set; } = 36;
        public int Offset { get; set; }
        public int Threshold { get; set; } = 22;
        int Diff, DiffOld;
        public bool VelocityFixed { get; set; }
        public int MaxVelocity { get; set; } = 127;
        public int DefaultVelocity { get; set; } = 100;
        public double Expo { get; set; } = 2;
        public int OutVal { get; set; }
        Stopwatch sw = new Stopwatch();
        int timerSkip = 1;
        public int TimerSkip { get => timerSkip; set => timerSkip = value; }
        /// <summary>
        /// Set on the press and cleared on the release, so each crossing of Threshold yields one
        /// press event and one release event.
        /// </summary>
        bool IsTriggered;
        int CCValueOld;
        public int CCValue { get => _CCValue; set => _CCValue = value; }
        private int _CCValue;
        int SkipCount;

        public MIDIVelocity() {
            VeloTimer.Tick += VeloTimer_Tick;
            VeloTimer.Interval = System.TimeSpan.FromMilliseconds(5);
            VeloTimer.Start();
        }

        public void TriggerOnCC() {
            VelocityEventArgs args = new VelocityEventArgs();
            double velo;
            // The rise window grows with the skipped ticks: with MaxRange 36 and timerSkip 2, Diff
            // is measured over two 5 ms ticks against a range of 72. timerSkip 0 and 1 both
            // measure over one tick.
            double range = MaxRange * Math.Max(timerSkip, 1);

            if (CCValue > Threshold) {
                if (!IsTriggered) {
                    DiffOld = Diff;
                    Diff = CCValue - CCValueOld;
                    // The reference value is taken only at the start of a skip cycle, so Diff
                    // spans timerSkip ticks (one tick when timerSkip is 0).
                    if (timerSkip == 0 || SkipCount == 0) {
                        CCValueOld = CCValue;
                    }
                    if (timerSkip != 0 && SkipCount < timerSkip) {
                        SkipCount++;
                        return;
                    }
                    if (VelocityFixed) {
                        velo = DefaultVelocity;
                    } else {
                        // With Expo 2 this is 1 - ((range - Diff)/range)^3: MaxRange 36, timerSkip
                        // 1 and Diff 18 give 1 - 0.125 = 0.875. Diff at or above range gives 1,
                        // and Diff 0 gives 0.
                        if (Expo + 1 > 1) {
                            velo = (1 - Math.Pow(Math.Max(range - Diff, 0) / range, Expo + 1));
                        } else {
                            velo = Math.Pow(Diff / range, -(Expo - 1));
                        }
                        // The factor reduces to MaxVelocity - Offset, mapping 0..1 onto
                        // Offset..MaxVelocity; 0.875 with Offset 0 and MaxVelocity 127 becomes
                        // 111.125, rounded to 111.
                        velo = velo * (127 - Offset - (127 - MaxVelocity)) + Offset;
                        velo = Math.Abs(velo);
                    }
                    sw.Restart();
                    if (range - Diff < 0) {
                        Console.WriteLine("### below 0: {0} --------------------------------------", range - Diff);
                    }
                    if (velo > 127) {
                        velo = 127;
                        Console.WriteLine("+++ over 127 -------------");
                    }
                    OutVal = (int)Math.Round(velo);
                    IsTriggered = true;
                    args.Value = OutVal;
                    args.IsTriggered = IsTriggered;
                    TriggerEvent?.Invoke(this, args);
                }
            } else { //(CCValue <= Threshold)
                // The release reuses the press velocity, and resetting SkipCount makes the next
                // press measure over a fresh window.
                if (IsTriggered) {
                    IsTriggered = false;
                    args.Value = OutVal;
                    args.IsTriggered = IsTriggered;
                    TriggerEvent?.Invoke(this, args);
                    SkipCount = 0;
                }
            }
        }


        private void VeloTimer_Tick(object sender, EventArgs e) {
            TriggerOnCC();
        }
    }

    public class VelocityEventArgs : EventArgs {
        public int Value { get; set; }
        public bool IsTriggered { get; set; }

        public VelocityEventArgs() {
        }
        public VelocityEventArgs(int Value, bool IsTriggered) {
            this.Value = Value;
            this.IsTriggered = IsTriggered;
        }
    }
}
