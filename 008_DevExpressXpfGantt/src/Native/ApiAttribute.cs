/*
 * Defines an empty attribute class that carries no data or arguments.
 */
using System;
namespace DevExpress.Xpf.Gantt.Native {
	class ApiAttribute : Attribute {
		public ApiAttribute() {
		}
	}
}
