/*
 * Exposes the child order that a view model shows, as a read-only Order.
 */
using Client.LibBO.Transactional;

namespace Client.UI.Data
{
    public interface IChildOrderAwareViewModel
    {
        public Order ChildOrderInfo { get; }
    }
}
