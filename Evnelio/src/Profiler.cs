namespace Evnelio {
    using System.Collections.Generic;
    using System;
    using System.Diagnostics;
    
    /// <summary>
    /// A simple profiler class for testing performance
    /// </summary>
    internal class Profiler {
        //holds every profiler for easy saving
        public static List<Profiler> AllProfilers = new List<Profiler>();


        string name;
        /// <summary>
        /// Seconds added up across Start/Stop pairs since the last reset.
        /// </summary>
        double elapsedTime;
        Stopwatch stopwatch;
        string lastString = "";


        public Profiler(String name) {
            this.name = name;
            // Every instance stays in the static list for good, since nothing ever takes it out.
            AllProfilers.Add(this);
        }

        /// <summary>
        /// Starts the timer
        /// </summary>
        public void Start() {
            this.stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Stops the timer
        /// </summary>
        public void Stop() {
            // Stop before any Start adds nothing. Each Stop adds all the time since the last
            // Start, so two Stops in a row count that stretch twice.
            if (stopwatch != null) {
                elapsedTime += stopwatch.Elapsed.TotalSeconds;
            }
        }

        /// <summary>
        /// Stores the current profiled information and resets the timer.
        /// </summary>
        /// <param name="totalTime"></param>
        public void Print(double totalTime) {
            lastString = String.Format("{0}: {1:F4}", name, elapsedTime);
            elapsedTime = 0.0;
        }

        public void Print() {
            lastString = String.Format("{0}: {1:F4}", name, elapsedTime);
            elapsedTime = 0.0;
        }


        /// <summary>
        /// Formats the total with four decimals, for example "Draw: 0.0123"; the total is reset
        /// only when _reset is true.
        /// </summary>
        public string GetPrint(bool _reset) {
            lastString = String.Format("{0}: {1:F4}", name, elapsedTime);

            if (_reset) {
                elapsedTime = 0.0f;
            }

            return lastString;
        }
    }
}
