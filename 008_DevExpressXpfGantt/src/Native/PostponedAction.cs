/*
 * Runs an action at once or, while shouldPostpone returns true, keeps its argument in one pending
 * slot for DoIfPostponed to deliver later. The Func overload applies its update to the pending
 * value, or to defaultData() if none is pending, so postponed updates build on each other; the
 * plain overload overwrites the slot.
 */
using System;
using DevExpress.Mvvm.Native;

namespace DevExpress.Xpf.Gantt.Native {
	sealed class PostponedAction<T> {
		readonly Action<T> action;
		readonly Func<bool> shouldPostpone;
		Option<T> postponed;
		Func<T> defaultData;
		public PostponedAction(Func<T> defaultData, Action<T> action, Func<bool> shouldPostpone) {
			this.action = action;
			this.shouldPostpone = shouldPostpone;
			this.defaultData = defaultData;
		}
		public void DoOrPostpone(Func<T, T> parameter) {
			if(shouldPostpone())
				postponed = parameter(postponed.GetValueOrDefault(defaultData)).AsOption();
			else
				action(parameter(defaultData()));
		}
		public void DoOrPostpone(T parameter) {
			if(shouldPostpone())
				postponed = parameter.AsOption();
			else
				action(parameter);
		}
		public void DoIfPostponed() {
			// The slot is cleared before the action runs, so each postponed value is delivered
			// once.
			postponed.DoIfHasValue(parameter => { postponed = Option<T>.Empty; action(parameter); });
		}
	}
}
