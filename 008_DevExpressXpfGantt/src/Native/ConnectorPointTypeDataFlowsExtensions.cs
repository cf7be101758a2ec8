/*
 * Lets code that handles either end of a dependency connector be written once. Each method picks
 * the begin-side or end-side member of the connector data, node or view from a ConnectorPointType,
 * where Begin means the predecessor side and any other value the successor side. Further helpers
 * map task start and finish points to dates, task ranges, link types and shift directions. The
 * switch-based helpers throw InvalidOperationException for unknown TaskPointType or link type
 * values, except ShiftingDirection.
 */
namespace DevExpress.Xpf.Gantt.Native {
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DevExpress.Mvvm;
	using DevExpress.Mvvm.Native;

	static class ConnectorPointTypeDataFlowsExtensions {
		public static object Task(this ConnectorPointType pointType, GanttConnectorData connectorData) {
			if(pointType == ConnectorPointType.Begin) {
				return connectorData.PredecessorTask;
			}
			return connectorData.Task;
		}
		public static Either<object, GanttNode> Node(this ConnectorPointType pointType, GanttConnectorData connectorData) {
			if(pointType == ConnectorPointType.Begin) {
				return connectorData.BeginNode;
			}
			return connectorData.EndNode;
		}
		public static void SetNode(this ConnectorPointType pointType, GanttConnectorData connectorData, Either<object, GanttNode> node) {
			if(pointType == ConnectorPointType.Begin) {
				connectorData.BeginNode = node;
				return;
			}
			connectorData.EndNode = node;
		}
		/// <summary>
		/// Begin gives the node's outgoing connectors, and any other type gives its incoming ones.
		/// </summary>
		public static IList<GanttConnectorData> NodeConnectors(this ConnectorPointType pointType, GanttNode node) {
			if(pointType == ConnectorPointType.Begin) {
				IList<GanttConnectorData> outgoingConnectors = node.OutgoingConnectors;
				return outgoingConnectors;
			}
			return node.IncomingConnectors;
		}
		public static void SetNodeConnectors(this ConnectorPointType pointType, GanttNode node, ObservableCollection<GanttConnectorData> connectors) {
			if(pointType == ConnectorPointType.Begin) {
				node.OutgoingConnectors = connectors;
				return;
			}
			// The end side is not written to a connector list property; it is handed to the node's
			// PredecessorLinksProcessor as its attached data.
			node.PredecessorLinksProcessor.AttachedData = connectors;
		}
		public static ItemLinksProcessor<GanttConnectorData, GanttNode> ConnectorsProcessor(this ConnectorPointType pointType, GanttView view) {
			if(pointType == ConnectorPointType.Begin) {
				return view.NodeOutgoingConnectorsProcessor;
			}
			return view.NodeIncomingConnectorsProcessor;
		}

		public static void SetPoint(this ConnectorPointType pointType, GanttConnectorData connectorData, GanttAttachmentPoint point) {
			if(pointType == ConnectorPointType.Begin) {
				connectorData.BeginPoint = point;
				return;
			}
			connectorData.EndPoint = point;
		}

		public static void SetPointIsLoaded(this ConnectorPointType pointType, GanttConnectorData connectorData, bool isLoaded) {
			if(pointType == ConnectorPointType.Begin) {
				connectorData.BeginPointIsLoaded = isLoaded;
				return;
			}
			connectorData.EndPointIsLoaded = isLoaded;
		}



		public static DateTime? Date(this TaskPointType pointType, GanttNode node) {
			switch(pointType) {
				case TaskPointType.Start:
					return node.StartDate;
				case TaskPointType.Finish:
					return node.FinishDate;
				default:
					throw new InvalidOperationException();
			}
		}
		public static DateTime Date(this TaskPointType pointType, DateTimeRange range) {
			switch(pointType) {
				case TaskPointType.Start:
					return range.Start;
				case TaskPointType.Finish:
					return range.End;
				default:
					throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// Treats pointDate as the given end and lets the view compute the other end from the
		/// duration; e.g. for Finish the range runs from the view's start date for that duration up
		/// to pointDate.
		/// </summary>
		public static DateTimeRange TaskBounds(this TaskPointType pointType, DateTime pointDate, TimeSpan duration, GanttView view) {
			switch (pointType) {
				case TaskPointType.Start:
					return new DateTimeRange(pointDate, view.TaskFinishDate(pointDate, duration));
				case TaskPointType.Finish:
					return new DateTimeRange(view.TaskStartDate(duration, pointDate), pointDate);
				default:
					throw new InvalidOperationException();
			}
		}
		/// <summary>
		/// Picks which task date a connector end attaches to: e.g. FinishToStart gives Finish at
		/// the begin end and Start at the other, while FinishToFinish and StartToStart give the
		/// same point at both ends.
		/// </summary>
		public static TaskPointType NodePoint(this ConnectorPointType pointType, DevExpress.Mvvm.Gantt.PredecessorLinkType type) {
			switch (type) {
				case DevExpress.Mvvm.Gantt.PredecessorLinkType.FinishToFinish:
					return TaskPointType.Finish;
				case DevExpress.Mvvm.Gantt.PredecessorLinkType.FinishToStart:
					return ConnectorPointType.Begin == pointType ? TaskPointType.Finish : TaskPointType.Start;
				case DevExpress.Mvvm.Gantt.PredecessorLinkType.StartToFinish:
					return pointType == ConnectorPointType.Begin ? TaskPointType.Start : TaskPointType.Finish ;
				case DevExpress.Mvvm.Gantt.PredecessorLinkType.StartToStart:
					return TaskPointType.Start;
				default:
					throw new InvalidOperationException();
			}
		}
		public static TimeDirection ShiftingDirection(this TaskPointType pointType) {
			switch (pointType) {
				case TaskPointType.Start:
					return TimeDirection.Forward;
				default:
					// Every value other than Start, including Finish, maps to Backward.
					return TimeDirection.Backward;
			}
		}

	}
}
