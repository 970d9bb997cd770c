using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using RalraRex;
using RalraRex.Utilities;

namespace CyteRix.RemoteData.Backup
{
    /// <summary>
    /// used for measuring cpu usage by the process and reducing it if the cpu is in the way
    /// must call perfMonitor.startPerformanceMonitor();
    /// then call slowDownThread() in a tight loop that could hog cpu usage
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public static class PerformanceMonitor
    {
        /// <summary>
        /// Default of 1 holds until refreshPreferences runs. Valid selections are 1 to 10, the keys
        /// filled into performanceLevels.
        /// </summary>
        private static int performanceSelection = 1;
        private const int SLEEP_INCREMENT = 100;

        private static System.Timers.Timer _performanceTimer;

        private static PerformanceCounter cpuCounter;
        private static double lastCpuUsage;
        private static double cpuUsage;
        private static int lastSleepDuration;
        private static Dictionary<int, double> performanceLevels;

        private static bool safeToUse = false;

        /// <summary>
        /// starts the performance monitor
        /// </summary>
        public static void startPerformanceMonitor()
        {
            initTimer();
        }

        /// <summary>
        /// initializes a timer that measures cpu usage every 100 milliseconds
        /// divided by the number of logical processors
        /// </summary>
        private static void initTimer()
        {
            try
            {
                //setup cpu usage counter
                performanceLevels = new Dictionary<int, double>();
                for (int i = 1; i <= 10; i++)
                {
                    // Target CPU percent for each selection: 1 gives 12.5, 5 gives 22.5, 10 gives
                    // 35.0.
                    performanceLevels[i] = 10.0 + 2.50 * i;
                }

                cpuCounter = new PerformanceCounter(
                    "Process",
                    "% Processor Time",
                    Process.GetCurrentProcess().ProcessName
                );

                //setup measurement timer
                _performanceTimer = new System.Timers.Timer(SLEEP_INCREMENT);
                _performanceTimer.Elapsed += new System.Timers.ElapsedEventHandler(_performanceTimer_Elapsed);
                _performanceTimer.Start();

                // Stays false if the counter or timer cannot be created, so slowDownThread never
                // reads a missing counter value.
                safeToUse = true;
            }
            catch { }
        }

        static void _performanceTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // A process counter can exceed 100 on multi-core machines, so it is scaled to a
                // share of the whole machine: 200 on 4 cores gives 50.
                cpuUsage = cpuCounter.NextValue() / Environment.ProcessorCount;
            }
            catch (Exception)
            {
                // Any counter failure turns throttling off for good, because nothing restarts the
                // timer.
                safeToUse = false;
                _performanceTimer.Stop();
            }
        }

        /// <summary>
        /// refreshes preferences from the local settings database
        /// forces this module to go look up preference values in settings database
        /// </summary>
        public static void refreshPreferences()
        {
            // A failed parse leaves 0, which the range check below turns into 5.
            int selection;
            int.TryParse(Settings.GetSetting(Settings.SettingKey.PerformanceSelector).value, out selection);
            if(selection > 10 || selection < 1)
            {
                selection = 5;
            }
            performanceSelection = selection;
        }

        /// <summary>
        /// uses the canonical cpu and target performance level to determine 
        /// the amount of time to sleep the app.  This routine is not perfect but the 
        /// results are quite good.
        /// </summary>
        public static void slowDownThread()
        {
            if (!safeToUse) return;

            // Positive means the process is above the target for the current selection.
            double adjustment = cpuUsage - performanceLevels[performanceSelection];
            int sleepSignal = lastSleepDuration;

            if (adjustment <= 0)
            {
                lastCpuUsage = 0.0;
                // Under target, the next sleep shrinks by 100 ms. The value may go to zero or
                // below, and the clamp below catches that.
                lastSleepDuration -= SLEEP_INCREMENT;
            }
            else
            {
                // Sleep grows by 100 ms only on consecutive over-target calls. It is clamped to
                // 100..2000 ms, so after a below-zero value the first sleep is 100, then 200.
                if (lastCpuUsage > 0.0) sleepSignal += SLEEP_INCREMENT;
                if (sleepSignal <= 0) sleepSignal = SLEEP_INCREMENT;
                if (sleepSignal > 2000) sleepSignal = 2000;

                lastCpuUsage = cpuUsage;
                Thread.Sleep(sleepSignal);
                lastSleepDuration = sleepSignal;
            }
        }
    }
}
