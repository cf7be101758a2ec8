/*
 * Exposes predecessor-link editing on the Gantt view as routed events and resolves which mapping
 * data backs a predecessor-link column. Each Raise method builds its event args, passes them to
 * the matching On method and turns the args' Handled flag into a HandledEventResult, which tells
 * the caller whether to go on. RaisePredecessorLinkEdited also hands the handlers' Cancel value
 * back through a ref parameter. An unbound column's field name is first turned into a binding
 * source, which GetMappingData then turns into one of four mapping data objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using DevExpress.Mvvm.Gantt;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Grid;

namespace DevExpress.Xpf.Gantt {
    public partial class GanttView : TreeListView {
        /// <summary>
        /// If any handler sets Handled the result is Handled; otherwise it is Proceed.
        /// </summary>
        internal HandledEventResult RaiseNewTaskDrawCanceled() {
            var eventArgs = new NewTaskDrawCanceledEventArgs(this);
            OnNewTaskDrawCanceled(eventArgs);
            return eventArgs.Handled ? HandledEventResult.Handled : HandledEventResult.Proceed;
        }

        /// <summary>
        /// The event has no delegate field of its own. Handlers are stored on the routed event
        /// identified by BeginPredecessorLinkEditEvent, so they run when OnBeginPredecessorLinkEdit
        /// calls RaiseEvent.
        /// </summary>
        public event EventHandler<BeginPredecessorLinkEditEventArgs> BeginPredecessorLinkEdit {
            add { AddHandler(BeginPredecessorLinkEditEvent, value); }
            remove { RemoveHandler(BeginPredecessorLinkEditEvent, value); }
        }

        /// <summary>
        /// An override must call the base method, because RaiseEvent is the only step that reaches
        /// subscribers.
        /// </summary>
        [Api]
        protected virtual void OnBeginPredecessorLinkEdit(BeginPredecessorLinkEditEventArgs e) {
            RaiseEvent((RoutedEventArgs)(e));
        }

        /// <summary>
        /// The caller reads the result to learn whether a handler marked the args as handled.
        /// </summary>
        internal HandledEventResult RaiseBeginPredecessorLinkEdit(object predecessorLink, TreeListNode predecessor, TreeListNode successor, PredecessorLinkType? linkType) {
            var eventArgs = new BeginPredecessorLinkEditEventArgs(this, predecessorLink, predecessor, successor, linkType);
            OnBeginPredecessorLinkEdit(eventArgs);
            return eventArgs.Handled ? HandledEventResult.Handled : HandledEventResult.Proceed;
        }

        public event EventHandler<PredecessorLinkEditedEventArgs> PredecessorLinkEdited {
            add { AddHandler(PredecessorLinkEditedEvent, value); }
            remove { RemoveHandler(PredecessorLinkEditedEvent, value); }
        }

        [Api]
        protected virtual void OnPredecessorLinkEdited(PredecessorLinkEditedEventArgs e) {
            RaiseEvent((RoutedEventArgs)(e));
        }

        /// <summary>
        /// The incoming cancel value seeds the args and is then overwritten with eventArgs.Cancel,
        /// so handlers can both set and clear it. For example, the caller passes false and a
        /// handler sets Cancel to true: cancel becomes true, while the result stays Proceed unless
        /// Handled was also set.
        /// </summary>
        internal HandledEventResult RaisePredecessorLinkEdited(object predecessorLink, TreeListNode predecessor, TreeListNode oldSuccessor, TreeListNode successor, PredecessorLinkType? linkType, PredecessorLinkAction changeType, ref bool cancel) {
            var eventArgs = new PredecessorLinkEditedEventArgs(this, predecessorLink, predecessor, oldSuccessor, successor, linkType, changeType, cancel);
            OnPredecessorLinkEdited(eventArgs);
            cancel = eventArgs.Cancel;
            return eventArgs.Handled ? HandledEventResult.Handled : HandledEventResult.Proceed;
        }

        public event EventHandler<PredecessorLinkEditCanceledEventArgs> PredecessorLinkEditCanceled {
            add { AddHandler(PredecessorLinkEditCanceledEvent, value); }
            remove { RemoveHandler(PredecessorLinkEditCanceledEvent, value); }
        }

        [Api]
        protected virtual void OnPredecessorLinkEditCanceled(PredecessorLinkEditCanceledEventArgs e) {
            RaiseEvent((RoutedEventArgs)(e));
        }

        /// <summary>
        /// This follows the same Handled-to-result conversion as the other Raise methods.
        /// </summary>
        internal HandledEventResult RaisePredecessorLinkEditCanceled(object predecessorLink, TreeListNode predecessor, TreeListNode successor, PredecessorLinkType? linkType) {
            var eventArgs = new PredecessorLinkEditCanceledEventArgs(this, predecessorLink, predecessor, successor, linkType);
            OnPredecessorLinkEditCanceled(eventArgs);
            return eventArgs.Handled ? HandledEventResult.Handled : HandledEventResult.Proceed;
        }

        /// <summary>
        /// Yields the four mapping data objects lazily in a fixed order: Task, PredecessorTask,
        /// LinkType, Lag. Each enumeration reads the properties again.
        /// </summary>
        internal IEnumerable<IMappingData<PredecessorLinkMappingsChange>> GetPredecessorLinkActualMappings() {
            yield return PredecessorLinkTaskMappingData;
            yield return PredecessorLinkPredecessorTaskMappingData;
            yield return PredecessorLinkLinkTypeMappingData;
            yield return PredecessorLinkLagMappingData;
        }

        /// <summary>
        /// Any value outside the four named cases, such as an integer cast to the enum, throws
        /// InvalidOperationException.
        /// </summary>
        internal IMappingData GetMappingData(GanttPLColumnBindingSource mapping) {
            switch(mapping) {
                case GanttPLColumnBindingSource.Task:
                    return PredecessorLinkTaskMappingData;
                case GanttPLColumnBindingSource.PredecessorTask:
                    return PredecessorLinkPredecessorTaskMappingData;
                case GanttPLColumnBindingSource.LinkType:
                    return PredecessorLinkLinkTypeMappingData;
                case GanttPLColumnBindingSource.Lag:
                    return PredecessorLinkLagMappingData;
                default:
                    throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive. Any other name, including null, returns null, so
        /// callers can tell predecessor-link unbound columns apart from all other columns.
        /// </summary>
        internal static GanttPLColumnBindingSource? GetPLMappingByUnboundColumnFieldName(string fieldName) {
            switch(fieldName) {
                case "DX$GanttPLTask":
                    return GanttPLColumnBindingSource.Task;
                case "DX$GanttPLPredecessorTask":
                    return GanttPLColumnBindingSource.PredecessorTask;
                case "DX$GanttPLLinkType":
                    return GanttPLColumnBindingSource.LinkType;
                case "DX$GanttPLLag":
                    return GanttPLColumnBindingSource.Lag;
                default:
                    return null;
            }
        }

        [Description("DevExpress.Xpf.Gantt.GanttView,PredecessorLinkMappings")]
        [Category("Options Behavior")]
        public GanttPredecessorLinkMappings PredecessorLinkMappings {
            // The value is stored in the PredecessorLinkMappingsProperty dependency property, so
            // bindings and styles can supply it.
            get { return (GanttPredecessorLinkMappings)GetValue(PredecessorLinkMappingsProperty); }
            set { SetValue(PredecessorLinkMappingsProperty, value); }
        }
        [Description("Provides access to a collection of workday rules. This is a dependency property.")]
        [Category("Work Intervals")]
        public WorkdayRuleCollection WorkdayRules {
            // No setter is exposed, so callers edit the returned collection in place.
            get { return (WorkdayRuleCollection)GetValue(WorkdayRulesProperty); }
        }
        [Description("Provides access to a collection of working time rules. This is a dependency property.")]
        [Category("Work Intervals")]
        public WorkingTimeRuleCollection WorkingTimeRules {
            // This wrapper is likewise read-only and returns the collection held in
            // WorkingTimeRulesProperty.
            get { return (WorkingTimeRuleCollection)GetValue(WorkingTimeRulesProperty); }
        }
        [Description("Provides access to a collection of strip lines displayed within the Gantt area. This is a dependency property.")]
        [Category("Strip Lines")]
        public StripLineCollection StripLines {
            // The strip line collection is read from StripLinesProperty and has no setter.
            get { return (StripLineCollection)GetValue(StripLinesProperty); }
        }
    }
}
