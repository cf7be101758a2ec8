/*
 * Adds In membership tests: FlexBuffers type tags match by equality, while CLR types match when
 * any listed type is assignable from them, including base types and interfaces.
 */
using FlexBuffers;
using System;
using System.Linq;

namespace Client.Communication.ProtocolChannel
{
    public static class FlexBufferChannelExtensions
    {
        public static bool In(this FlexBuffers.Type @this, params FlexBuffers.Type[] types)
        {
            return types.Contains(@this);
        }

        public static bool In(this System.Type @this, params System.Type[] types)
        {
            return types.Any(x => x.IsAssignableFrom(@this));
        }
    }
}
