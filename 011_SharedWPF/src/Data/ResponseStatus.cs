/*
 * Two-state marker for the outcome of an operation.
 */
namespace Shared.WPF.Data;

public enum ResponseStatus
{
    Successful,
    Failed
}
