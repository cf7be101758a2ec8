/*
 * Holds per-row state for gantt rows: which interaction thumbs and adorners show, editing flags, a
 * pending new-task node, and the resource links of the row's task. Each setter raises a change
 * notification only when the value differs, so repeated identical assignments do not refresh
 * bindings. When the base class assigns a row node, SetNode stores it and rebuilds ResourceLinks
 * from that node's links. EditableResourceLinks is filled by the resource editor behavior when its
 * popup opens and cleared when it closes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Gantt.Native;
using DevExpress.Xpf.Gantt.View;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using DevExpress.Xpf.Grid.TreeList;
namespace DevExpress.Xpf.Gantt {
	class GanttRowData : TreeListRowData {
		ConnectorPointType? activeConnectorThumb;
		bool showInteractionAdorner;
		bool isEditing;
		bool isHitTestableThumbs;
		GanttNode newTaskNode;
		bool showStartDateThumb;
		bool showDurationThumb;
		bool showProgressThumb;
		ConnectorThumbKind showInputConnectorThumb;
		ConnectorThumbKind showOutputConnectorThumb;
		bool showNewTaskThumb;
		public ConnectorPointType? ActiveConnectorThumb {
			get => activeConnectorThumb;
			internal set {
				if(activeConnectorThumb == value)
					return;
				activeConnectorThumb = value;
				RaisePropertyChanged(nameof(ActiveConnectorThumb));
			}
		}
		public bool ShowInteractionAdorner {
			get => showInteractionAdorner;
			internal set {
				if(showInteractionAdorner == value)
					return;
				showInteractionAdorner = value;
				RaisePropertyChanged(nameof(ShowInteractionAdorner));
			}
		}
		public bool IsEditing {
			get => isEditing;
			internal set {
				if(IsEditing == value)
					return;
				isEditing = value;
				RaisePropertyChanged(nameof(IsEditing));
			}
		}
		public bool IsHitTestableThumbs {
			get => isHitTestableThumbs;
			internal set {
				if(IsHitTestableThumbs == value)
					return;
				isHitTestableThumbs = value;
				RaisePropertyChanged(nameof(IsHitTestableThumbs));
			}
		}
		/// <summary>
		/// Compared by reference, so assigning a different node object notifies even if it would
		/// compare equal.
		/// </summary>
		public GanttNode NewTaskNode {
			get => newTaskNode;
			internal set {
				if(object.ReferenceEquals(NewTaskNode, value))
					return;
				newTaskNode = value;
				RaisePropertyChanged(nameof(NewTaskNode));
			}
		}
		public bool ShowStartDateThumb {
			get { return showStartDateThumb; }
			internal set {
				if(showStartDateThumb == value)
					return;
				showStartDateThumb = value;
				RaisePropertyChanged("ShowStartDateThumb");
			}
		}
		public bool ShowDurationThumb {
			get { return showDurationThumb; }
			internal set {
				if(showDurationThumb == value)
					return;
				showDurationThumb = value;
				RaisePropertyChanged("ShowDurationThumb");
			}
		}
		public bool ShowProgressThumb {
			get { return showProgressThumb; }
			internal set {
				if(showProgressThumb == value)
					return;
				showProgressThumb = value;
				RaisePropertyChanged("ShowProgressThumb");
			}
		}
		public ConnectorThumbKind ShowInputConnectorThumb {
			get { return showInputConnectorThumb; }
			internal set {
				if(showInputConnectorThumb == value)
					return;
				showInputConnectorThumb = value;
				RaisePropertyChanged("ShowInputConnectorThumb");
			}
		}
		public ConnectorThumbKind ShowOutputConnectorThumb {
			get { return showOutputConnectorThumb; }
			internal set {
				if(showOutputConnectorThumb == value)
					return;
				showOutputConnectorThumb = value;
				RaisePropertyChanged("ShowOutputConnectorThumb");
			}
		}
		public bool ShowNewTaskThumb {
			get { return showNewTaskThumb; }
			internal set {
				if(showNewTaskThumb == value)
					return;
				showNewTaskThumb = value;
				RaisePropertyChanged("ShowNewTaskThumb");
			}
		}
		TreeListNode ganttNode;
		/// <summary>
		/// The Node change is raised before the field is stored and the links are rebuilt;
		/// ResourceLinks raises its own notification from SetResourceLinks when its instance
		/// changes.
		/// </summary>
		void SetNode(TreeListNode value) {
			if(!object.ReferenceEquals(ganttNode, value)) {
				RaisePropertyChanged(nameof(Node));
				ganttNode = value;
				UpdateResourceLinks();
			}
		}
		internal GanttRowData(DataTreeBuilder treeBuilder) : base(treeBuilder) {
		}
		/// <summary>
		/// Runs after the base call so that SetNode receives the node left by the base assignment.
		/// </summary>
		protected override void AssignFromCore(NodeContainer nodeContainer, RowNode rowNode) {
			base.AssignFromCore(nodeContainer, rowNode);
			SetNode(Node);
		}
		ReadOnlyCollection<EditableResourceLinkData> editableResourceLinks;
		public ReadOnlyCollection<EditableResourceLinkData> EditableResourceLinks {
			get => editableResourceLinks;
			internal set {
				if(!object.ReferenceEquals(editableResourceLinks, value)) {
					editableResourceLinks = value;
					RaisePropertyChanged(nameof(EditableResourceLinks));
				}
			}
		}
		WrappingReadOnlyObservableCollection<GanttResourceLinkData, GanttResourceLinkData> resourceLinks;
		/// <summary>
		/// Three cases: a missing node or missing links clears the collection; the first time links
		/// are present, a wrapper over the node's links is created with identity conversions; after
		/// that, the existing wrapper is re-pointed with Assign.
		/// </summary>
		internal void UpdateResourceLinks() {
			var ganttNode = (GanttNode)this.ganttNode;
			if(ganttNode == null || ganttNode.ResourceLinks == null) {
				SetResourceLinks(null);
			}
			else if(ResourceLinks == null) {
				SetResourceLinks(new WrappingReadOnlyObservableCollection<GanttResourceLinkData, GanttResourceLinkData>(
					ganttNode.ResourceLinks, x => x, x => x, null));
			}
			else {
				// The same wrapper instance is kept, so no ResourceLinks property change is raised
				// here.
				resourceLinks.Assign(ganttNode.ResourceLinks);
			}
		}
		private void SetResourceLinks(WrappingReadOnlyObservableCollection<GanttResourceLinkData, GanttResourceLinkData> value) {
			if(!object.ReferenceEquals(resourceLinks, value)) {
				resourceLinks = value;
				RaisePropertyChanged(nameof(ResourceLinks));
			}
		}
		/// <summary>
		/// Exposed as IList and null whenever the node has no resource links.
		/// </summary>
		public IList<GanttResourceLinkData> ResourceLinks { get { return resourceLinks; } }
	}
}
