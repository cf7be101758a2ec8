/*
 * Contract for objects whose state is captured and restored as an ExpandoObject.
 */
using System.Dynamic;

namespace Shared.WPF.Data.Interfaces;

public interface IAmStatefulObject
{
    ExpandoObject GetState();
    void SetState(ExpandoObject state);
}
