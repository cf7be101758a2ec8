/*
 * Defines the response envelope: ResponseDTO wraps a QueryKey, SeekInfo, Status and Reason around
 * a Data object, and Data pairs an EventType with a DataItem payload. DataItem mirrors
 * RequestData, an abstract base exposing its list as object, whose sealed DataItem<T> subclass
 * holds the typed List<T> that protobuf-net writes. For JSON, Data hides the EventData wrapper and
 * writes only its inner list.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class ResponseDTO
    {
        [ProtoMember(1)]
        public string QueryKey { get; set; }
        [ProtoMember(2)]
        public long SeekInfo { get; set; }
        [ProtoMember(3)]
        public Data Data { get; set; }
        [ProtoMember(4)]
        public Status Status { get; set; }
        [ProtoMember(5)]
        public string Reason { get; set; }
    }

    [ProtoContract]
    public class Data
    {
        [ProtoMember(1)]
        public EventType EventType { get; set; }
        [ProtoMember(2)]
        [JsonIgnore]
        public DataItem EventData { get; set; }
        /// <summary>
        /// Returns the list inside EventData, or null when EventData is null; ProtoIgnore keeps it
        /// off the protobuf wire, and the JsonProperty name makes it the JSON key EventData, so a
        /// DataItem&lt;SideDTO&gt; holding two entries is written as an EventData array of two
        /// objects rather than a wrapper object.
        /// </summary>
        [ProtoIgnore]
        [JsonProperty("EventData")]
        public object EventDataOld => EventData?.Value;
    }

    // gây ra lỗi khi convert sang JSON đây là nguyên nhân làm cho eventdata bị null
    // nên phải tạo ra 1 property để ignore thuộc tính eventdata và tạo ra 1 property mồi để convert cho mobile
    [ProtoContract]
    [ProtoInclude(12, typeof(DataItem<AccountDetailsDTO>))]
    [ProtoInclude(13, typeof(DataItem<BoothDTO>))]
    [ProtoInclude(14, typeof(DataItem<EnvironmentConfigDTO>))]
    [ProtoInclude(15, typeof(DataItem<UserDTO>))]
    [ProtoInclude(16, typeof(DataItem<OrderDTO>))]
    [ProtoInclude(17, typeof(DataItem<ExecutionDTO>))]
    [ProtoInclude(18, typeof(DataItem<PositionDTO>))]
    [ProtoInclude(19, typeof(DataItem<BuyingPowerDTO>))]
    [ProtoInclude(20, typeof(DataItem<NetLimitSummaryDTO>))]
    [ProtoInclude(21, typeof(DataItem<PositionTrailDTO>))]
    [ProtoInclude(22, typeof(DataItem<AuditTrailDTO>))]
    [ProtoInclude(23, typeof(DataItem<LocateDetailsDTO>))]
    [ProtoInclude(24, typeof(DataItem<LocateSummaryDTO>))]
    [ProtoInclude(25, typeof(DataItem<AccountRelationWithDTO>))]
    [ProtoInclude(26, typeof(DataItem<BoothServerDTO>))]
    [ProtoInclude(28, typeof(DataItem<SelvatroDTO>))]
    [ProtoInclude(29, typeof(DataItem<CommTypeDTO>))]
    [ProtoInclude(30, typeof(DataItem<CoveredUncoveredDTO>))]
    [ProtoInclude(31, typeof(DataItem<CustomerFirmDTO>))]
    [ProtoInclude(32, typeof(DataItem<DestinationDetailsDTO>))]
    [ProtoInclude(33, typeof(DataItem<EasyToBorrowDTO>))]
    [ProtoInclude(34, typeof(DataItem<EndPointsDTO>))]
    [ProtoInclude(35, typeof(DataItem<EndPointConfigurationDTO>))]
    [ProtoInclude(36, typeof(DataItem<EnvironmentsDTO>))]
    [ProtoInclude(37, typeof(DataItem<ExecutionInfoDTO>))]
    [ProtoInclude(38, typeof(DataItem<ExecInstDTO>))]
    [ProtoInclude(39, typeof(DataItem<FirmDTO>))]
    [ProtoInclude(40, typeof(DataItem<TimeInForceDTO>))]
    [ProtoInclude(41, typeof(DataItem<SideDTO>))]
    [ProtoInclude(42, typeof(DataItem<OrderTypeDTO>))]
    [ProtoInclude(43, typeof(DataItem<MarketTopPerfCatgDTO>))]
    [ProtoInclude(44, typeof(DataItem<MarketTopPerfExchangeDTO>))]
    [ProtoInclude(45, typeof(DataItem<TraderRelationWithDTO>))]
    [ProtoInclude(47, typeof(DataItem<ServerDetailsDTO>))]
    [ProtoInclude(48, typeof(DataItem<CustomTimeZoneInfoDTO>))]
    [ProtoInclude(49, typeof(DataItem<TraderAccountRelationWithDTO>))]
    [ProtoInclude(50, typeof(DataItem<RoleDTO>))]
    [ProtoInclude(51, typeof(DataItem<LoggedInUsersDTO>))]
    [ProtoInclude(52, typeof(DataItem<LogInOutScheduleDTO>))]
    [ProtoInclude(53, typeof(DataItem<PackageDTO>))]
    [ProtoInclude(54, typeof(DataItem<PermissionDTO>))]
    [ProtoInclude(55, typeof(DataItem<ProtocolChannelsDTO>))]
    [ProtoInclude(56, typeof(DataItem<PutCallDTO>))]
    [ProtoInclude(57, typeof(DataItem<RiskLimitDTO>))]
    [ProtoInclude(58, typeof(DataItem<GiveUpDTO>))]
    [ProtoInclude(59, typeof(DataItem<GiveUpRelationWithDTO>))]
    [ProtoInclude(60, typeof(DataItem<PositionOperationsDTO>))]
    [ProtoInclude(61, typeof(DataItem<ComplexLegDTO>))]
    [ProtoInclude(62, typeof(DataItem<EngineConfigurationDTO>))]
    [ProtoInclude(63, typeof(DataItem<WindowPackageDTO>))]
    [ProtoInclude(64, typeof(DataItem<ESCROWReconciliationDTO>))]
    [ProtoInclude(65, typeof(DataItem<FirmRelationWithDTO>))]
    [ProtoInclude(66, typeof(DataItem<AmsPositionDTO>))]
    [ProtoInclude(67, typeof(DataItem<AmsAccountAggregatedPositionDTO>))]
    public abstract class DataItem
    {
        // The ProtoInclude numbers above, 12 to 67 with 27 and 46 unused, each name one closed
        // DataItem<T>; they are separate from those on RequestData, where 25 maps to a different
        // T. protobuf-net picks the concrete subtype by this number, so changing or reusing one
        // breaks encoded payloads, and a T without an entry cannot be carried in Data.EventData.
        protected abstract object ValueImpl { get; set; }

        // Infers T from the list, e.g. DataItem.Create(new List<SideDTO>()) returns a
        // DataItem<SideDTO> ready to assign to Data.EventData.
        public static DataItem<T> Create<T>(List<T> value)
        {
            return new DataItem<T>(value);
        }

        // Untyped view read by EventDataOld; it forwards to ValueImpl, which the subclass maps
        // onto its typed list.
        public object Value
        {
            get { return ValueImpl; }
            set { ValueImpl = value; }
        }
    }

    [ProtoContract]
    public sealed class DataItem<T> : DataItem
    {
        /// <summary>
        /// Parameterless constructor used by protobuf-net when it creates the instance during
        /// deserialization.
        /// </summary>
        public DataItem()
        {
        }

        public DataItem(List<T> value)
        {
            Value = value;
        }

        /// <summary>
        /// Hides the base Value with the typed list; this property, not the base one, is what
        /// protobuf-net writes under tag 1.
        /// </summary>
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
