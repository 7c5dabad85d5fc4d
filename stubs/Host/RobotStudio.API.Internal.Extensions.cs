// Stand-in for the host program's API: extension methods on framework types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Stations;

namespace RobotStudio.API.Internal
{
	public static class HostExtensions
	{
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items.ToList())
				collection.Add(item);
		}

		public static void AddRange(this System.Windows.Controls.ItemCollection collection, IEnumerable items)
		{
			foreach (var item in items.Cast<object>().ToList())
				collection.Add(item);
		}

		/// <summary>Runs the task to its end without waiting for it; a fault is logged.</summary>
		public static void Observe(this Task task)
		{
			task.ContinueWith(t => ApplicationLogger.LogException(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
		}

		/// <summary>Waits for the result while the UI thread keeps handling its messages; throws TimeoutException after timeoutMs (-1: no limit).</summary>
		public static T PumpingResult<T>(this Task<T> task, int timeoutMs = -1)
		{
			var watch = Stopwatch.StartNew();
			bool onUiThread = SynchronizationContext.Current is System.Windows.Forms.WindowsFormsSynchronizationContext;
			var done = ((IAsyncResult)task).AsyncWaitHandle;
			while (!task.IsCompleted)
			{
				if (timeoutMs >= 0 && watch.ElapsedMilliseconds > timeoutMs)
					throw new TimeoutException();
				if (onUiThread)
				{
					System.Windows.Forms.Application.DoEvents();
					done.WaitOne(10);
				}
				else
					done.WaitOne(timeoutMs < 0 ? Timeout.Infinite : (int)Math.Max(0, timeoutMs - watch.ElapsedMilliseconds));
			}
			return task.GetAwaiter().GetResult();
		}

		public static BitmapSource ToBitmapSource(this Image image)
		{
			using (var stream = new MemoryStream())
			{
				image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
				stream.Position = 0;
				return BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
			}
		}

		/// <summary>The active station's controller whose system is at systemPath, or null.</summary>
		public static RsIrc5Controller GetControllerFromSystemPath(this string systemPath) =>
			Station.ActiveStation?.Irc5Controllers.FirstOrDefault(c => string.Equals(c.SystemPath, systemPath, StringComparison.OrdinalIgnoreCase));
	}
}
