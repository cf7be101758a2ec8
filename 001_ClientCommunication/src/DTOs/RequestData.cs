/*
 * Wraps a typed List<T> for QueryRequestDTO.Data: the abstract RequestData exposes it as object
 * through Value, while the sealed RequestData<T> holds the typed list that protobuf-net
 * serializes. The base Value forwards through the overridden ValueImpl, so both views refer to the
 * same list.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Client.Communication.DTOs
{
    /// <summary>
    /// Each ProtoInclude number identifies one closed RequestData&lt;T&gt; on the wire, so a T
    /// missing here cannot be sent through this base, and changing or reusing a number breaks
    /// payloads already encoded.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(12, typeof(RequestData<AccountDetailsDTO>))]
    [ProtoInclude(13, typeof(RequestData<BoothDTO>))]
    [ProtoInclude(14, typeof(RequestData<EnvironmentConfigDTO>))]
    [ProtoInclude(15, typeof(RequestData<UserDTO>))]
    [ProtoInclude(16, typeof(RequestData<OrderDTO>))]
    [ProtoInclude(17, typeof(RequestData<ExecutionDTO>))]
    [ProtoInclude(18, typeof(RequestData<PositionDTO>))]
    [ProtoInclude(19, typeof(RequestData<BuyingPowerDTO>))]
    [ProtoInclude(20, typeof(RequestData<NetLimitSummaryDTO>))]
    [ProtoInclude(21, typeof(RequestData<PositionTrailDTO>))]
    [ProtoInclude(22, typeof(RequestData<AuditTrailDTO>))]
    [ProtoInclude(23, typeof(RequestData<LocateDetailsDTO>))]
    [ProtoInclude(24, typeof(RequestData<LocateSummaryDTO>))]
    [ProtoInclude(25, typeof(RequestData<TraderRelationWithDTO>))]
    [ProtoInclude(26, typeof(RequestData<AmsPositionDTO>))]
    [ProtoInclude(27, typeof(RequestData<AmsAccountAggregatedPositionDTO>))]
    public abstract class RequestData
    {
        protected abstract object ValueImpl { get; set; }

        /// <summary>
        /// Infers T from the list, e.g. Create(new List&lt;UserDTO&gt;()) returns a
        /// RequestData&lt;UserDTO&gt;.
        /// </summary>
        public static RequestData<T> Create<T>(List<T> value)
        {
            return new RequestData<T>(value);
        }

        public object Value
        {
            get { return ValueImpl; }
            set { ValueImpl = value; }
        }
    }

    [ProtoContract]
    public sealed class RequestData<T> : RequestData
    {
        /// <summary>
        /// Parameterless constructor used by protobuf-net when it creates the instance during
        /// deserialization.
        /// </summary>
        public RequestData()
        {
        }

        public RequestData(List<T> value)
        {
            Value = value;
        }

        [ProtoMember(1)]
        public new List<T> Value { get; set; }

        protected override object ValueImpl
        {
            get { return Value; }
            // Assigning through the base Value casts here, so anything but null or a List<T> of
            // this exact T throws InvalidCastException.
            set { Value = (List<T>)value; }
        }
    }
}
