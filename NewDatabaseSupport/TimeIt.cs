using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace NewDatabaseSupport
{
		/// <summary>
		/// General timing provider. <para />
		/// This class provides timcounters, which can be started, stopped and shown (in a <seealso cref="MessageBox" />). <br />
		/// It is a static class, instances can not be inialized.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly"), SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed")]
		public static class TimeIt
		{
			/// <summary>
			/// A single shared table keyed by counter name. Access is not synchronized.
			/// </summary>
			private static Dictionary<string, Stopwatch> Result = new Dictionary<string, Stopwatch>();

			/// <summary>
			/// Completely clear the list.
			/// </summary>
			public static void Clear()
			{
				TimeIt.Result.Clear();
			}

			/// <summary>
			/// Reset all counters in the list.
			/// </summary>
			public static void Reset()
			{
				foreach(KeyValuePair<string,Stopwatch> counter in TimeIt.Result)
				{
					// Stopwatch.Reset stops and zeroes the counter. Unlike Clear, the names stay
					// registered.
					counter.Value.Reset();
				}
			}

			/// <summary>
			/// Stop and reset the given counter. <p />
			/// If the counter does not exist, it is created.
			/// </summary>
			/// <param name="name">Name of the counter.</param>
			public static void Reset(string name)
			{
				if (!TimeIt.Result.ContainsKey(name))
				{
					Stopwatch counter = new Stopwatch();
					TimeIt.Result.Add(name, counter);
				}	
				TimeIt.Result[name].Reset();
			}

			/// <summary>
			/// Start the timing of the given counter. <p />
			/// If the counter does not exist, it is created.
			/// </summary>
			/// <param name="name">Name of the counter.</param>
			public static void Start(string name)
			{
				if (!TimeIt.Result.ContainsKey(name))
				{
					Stopwatch counter = new Stopwatch();
					TimeIt.Result.Add(name, counter);
				}	
				// Start on a running counter does nothing. After Stop it resumes, adding to the
				// elapsed time.
				TimeIt.Result[name].Start();
			}

			/// <summary>
			/// Stop the given counter.
			/// </summary>
			/// <param name="name">Name of the counter.</param>
			public static void Stop(string name)
			{
				// Unknown names are ignored; no counter is created.
				if (TimeIt.Result.ContainsKey(name))
				{
					TimeIt.Result[name].Stop();
				}
			}

			/// <summary>
			/// Show this given counter in a <see cref="MessageBox" />, then stop and reset it.
			/// </summary>
			/// <param name="name">Name of the counter.</param>
			public static void StopAndShow(string name)
			{
				if (TimeIt.Result.ContainsKey(name))
				{
					TimeIt.Result[name].Stop();
					// The elapsed time is the sum of all Start/Stop spans since the last reset.
					MessageBox.Show(String.Format("{0} : {1}ms\r\n", name, TimeIt.Result[name].ElapsedMilliseconds));
					TimeIt.Result[name].Reset();
				}
			}

			/// <summary>
			/// Show all counters in the list in a <see cref="MessageBox"/>, then stop and reset them.
			/// </summary>
			public static void Show()
			{
				StringBuilder text = new StringBuilder();
				foreach (KeyValuePair<string, Stopwatch> counter in TimeIt.Result)
				{
					text.AppendFormat("{0} : {1}ms\r\n", counter.Key, counter.Value.ElapsedMilliseconds);
					// Show calls no Stop, but Reset stops the counter. A running counter shows the
					// time elapsed up to now.
					counter.Value.Reset();
				}
				MessageBox.Show(text.ToString());
			}
		}//class TimeIt
}//namespace NewDatabaseSupport
