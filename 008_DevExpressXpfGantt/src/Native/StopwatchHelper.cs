/*
 * Timing hooks with empty bodies; calls to them are kept only in builds defining STOPWATCH.
 */
using System.Diagnostics;

namespace DevExpress.Xpf.Gantt.Native {
	public static class StopwatchHelper {
		[Conditional("STOPWATCH")]
		public static void Start() { }
		[Conditional("STOPWATCH")]
		public static void Stop(string message = null) { }
	}
}
