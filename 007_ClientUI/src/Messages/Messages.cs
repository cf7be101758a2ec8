/*
 * Immutable message payloads: each class takes all its values in the constructor and exposes them
 * through get-only properties. They carry an item or contract together with an action, a status
 * flag or a drag-start flag.
 */
using Client.UI.Data;
using System;

namespace Client.UI.Messages
{
    /// <summary>
    /// Message to control various action over any item in any page
    /// </summary>
    public class ControlItemMessage
    {
        public string Item { get; }
        public ActionArg Action { get; }
        public ControlItemMessage(string item, ActionArg action)
        {
            this.Item = item;
            this.Action = action;
        }
    }

    public class CustomizationStatusMessage
    {
        public bool Status { get; }
        public CustomizationStatusMessage(bool status)
        {
            Status = status;
        }
    }

    public class DynamicControlItemMessage
    {
        public CustomFixFieldModel Item { get; }
        public ActionArg Action { get; }
        public DynamicControlItemMessage(CustomFixFieldModel item, ActionArg action)
        {
            this.Item = item;
            this.Action = action;
        }
    }

    public class OptionContractDragMessage
    {
        public Guid SenderId { get; }
        public bool IsStarted { get; }
        public DroppableComplexContract Contract { get; }

        /// <summary>
        /// The arguments come in a different order from the properties: isStarted, then contract,
        /// then senderId.
        /// </summary>
        public OptionContractDragMessage(bool isStarted, DroppableComplexContract contract, Guid senderId)
        {
            SenderId = senderId;
            IsStarted = isStarted;
            Contract = contract;
        }
    }
}
