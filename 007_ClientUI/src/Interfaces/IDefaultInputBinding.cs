/*
 * Internal contract for a settable collection of default WPF input bindings.
 */
using System.Windows.Input;

namespace Client.UI.Interfaces
{
    internal interface IDefaultInputBinding
    {
        InputBindingCollection DefaultInputBindings { get; set; }
    }
}
