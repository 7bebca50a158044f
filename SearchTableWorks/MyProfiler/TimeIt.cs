/*
 * Keeps named stopwatches in one static dictionary shared by all callers in the process, so time
 * under one name adds up across Start and Stop pairs until a reset. StopAndShow, ResultString and
 * Show report milliseconds and then reset the timers they read.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text;

namespace MyProfiler
{
    public static class TimeIt
    {
        /// <summary>
        /// Entries appear on the first Start or Reset(name) for a name and leave only through
        /// Clear.
        /// </summary>
        private static Dictionary<string, Stopwatch> Result = new Dictionary<string, Stopwatch>();

        public static void Clear()
        {
            Result.Clear();
        }

        public static void Reset()
        {
            foreach (var entry in Result)
            {
                entry.Value.Reset();
            }
        }

        public static void Reset(string name)
        {
            if (!Result.ContainsKey(name))
            {
                var sw = new Stopwatch();
                Result.Add(name, sw);
            }

            Result[name].Reset();
        }

        public static void Start(string name)
        {
            if (!Result.ContainsKey(name))
            {
                var sw = new Stopwatch();
                Result.Add(name, sw);
            }

            // Stopwatch.Start resumes from the time already stored and does nothing on a running
            // watch, so a second Start without Stop does not restart timing.
            Result[name].Start();
        }

        /// <summary>
        /// Names never started are ignored instead of throwing.
        /// </summary>
        public static void Stop(string name)
        {
            if (Result.ContainsKey(name))
            {
                Result[name].Stop();
            }
        }

        public static void StopAndShow(string name)
        {
            if (Result.ContainsKey(name))
            {
                Result[name].Stop();
                MessageBox.Show(String.Format("{0} : {1}ms\r\n", name, Result[name].ElapsedMilliseconds));
                Result[name].Reset();
            }
        }

        /// <summary>
        /// Reading this has a side effect: Stopwatch.Reset stops each watch and zeroes it after its
        /// line is appended, so running timers are halted and a second read shows 0ms for every
        /// name.
        /// </summary>
        public static string ResultString
        {
            get
            {
                var s = new StringBuilder();
                foreach (var entry in Result)
                {
                    s.AppendFormat("{0} : {1}ms\r\n", entry.Key, entry.Value.ElapsedMilliseconds);
                    entry.Value.Reset();
                }
                return s.ToString();
            }
        }

        public static void Show()
        {
            // Because it goes through ResultString, showing the results also stops and clears all
            // timers.
            MessageBox.Show(ResultString);
        }
    }
}
