/*
 * Fetches endpoint and protocol-channel settings from a config service and registers them with the
 * communication layer, in two stages. GetEnvironmentAndLoadLogon requests the configuration,
 * checks it, keeps it in EnvConfig, and sets up the protocol channels plus only the primary Logon
 * endpoint and its provider. LoadAllEndPoints must come after it, because it reuses EnvConfig to
 * rebuild the channels and register every other primary endpoint. Each endpoint is built either
 * from the XML in its EndPoint_Data or, when that is empty, from a built-in template chosen by its
 * Type and filled from the DTO's fields through a name map. Entries with precedence above zero are
 * never registered alone; they are attached as backups to the primary endpoint with the same Name.
 */
using Client.Communication;
using Client.Communication.Configurations;
using Client.Communication.DTOs;
using Client.Communication.EndPoints;
using Client.Communication.Interfaces;
using Client.Global.Helper;
using Client.Global.StaticStores;
using Client.Providers;
using Client.Providers.Interfaces;
using Client.Providers.ServiceProviders;
using Client.Providers.Utilities;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace Client.UI.Managers
{
    /// <summary>
    /// One shared instance is reached through Instance, but the constructor stays public, and the
    /// class builds throwaway instances of itself only to get an untouched copy of defaultConfig.
    /// </summary>
    public class EnvironmentManager
    {
        private readonly NLog.ILogger _logger;
        /// <summary>
        /// Guards only the creation of the shared instance; none of the loading methods take it.
        /// </summary>
        private static readonly object _lock = new object();
        /// <summary>
        /// Stays null until GetEnvironmentAndLoadLogon receives a response that passes
        /// ProcessServerResponse. It is then read by LoadAllEndPoints, AddBackupEndpoints and
        /// GetQueryServerTimeout.
        /// </summary>
        private Client.Communication.DTOs.EnvironmentConfigDTO EnvConfig;
        private static EnvironmentManager environmentManager;
        /// <summary>
        /// Root type ProtocolChannelConfiguration, with OEChannelConfiguration registered as an
        /// extra known type, so channel XML may describe either one. It is static and shared by
        /// every instance.
        /// </summary>
        private static XmlSerializer ProtocolSerializer = new XmlSerializer(typeof(ProtocolChannelConfiguration), new System.Type[1] { typeof(OEChannelConfiguration) });
        /// <summary>
        /// Endpoint XML whose concrete type is not the root or one of these six types fails to
        /// deserialize. That exception propagates to the caller's catch, which logs it.
        /// </summary>
        private static XmlSerializer endpointsSerializer = new XmlSerializer(typeof(EndPointConfiguration), new System.Type[6]
        {
            typeof(QueryEndPointConfiguration),
            typeof(RequestPullEndPointConfiguration<string, ExpandoObject, ExpandoObject>),
            typeof(StaticDataEndPointConfiguration<string, ExpandoObject>),
            typeof(StreamableQueryEndPointConfiguration<string, ExpandoObject, ExpandoObject, ExpandoObject, long>),
            typeof(StreamableQueryEndPointConfiguration<string, System.Collections.Generic.Dictionary<uint, string>, ExpandoObject, ExpandoObject, long>),
            typeof(RequestBatchResponseEndPointConfiguration<string, System.Collections.Generic.Dictionary<uint, string>, ExpandoObject>)
        });
        /// <summary>
        /// Each channel configuration that initializes without throwing is appended here, and the
        /// whole list is handed to EndPointManager.Initialize for every endpoint, so channels must
        /// be loaded before endpoints.
        /// </summary>
        private List<ProtocolChannelConfiguration> protocolChannelConfigurations;
        /// <summary>
        /// Within this class this list is only appended to and cleared. Only
        /// GetEnvironmentAndLoadLogon clears it, so the endpoints added by LoadAllEndPoints join
        /// the Logon entry already in it.
        /// </summary>
        private List<EndPointConfiguration> endpointsConfigurations;
        /// <summary>
        /// Keys are property names on a template configuration and values are property names on the
        /// endpoint DTO. ExtractConfigurations copies only properties listed here.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> mappings;
        /// <summary>
        /// Template configurations keyed by the endpoint Type string sent by the server.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, EndPointConfiguration> defaultConfig;
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static EnvironmentManager Instance
        {
            get
            {
                if (environmentManager == null)
                {
                    lock (_lock)
                    {
                        if (environmentManager == null)
                        {
                            environmentManager = new EnvironmentManager();
                        }
                    }
                }
                return environmentManager;
            }
        }
        /// <summary>
        /// Builds an empty manager with fresh lists and fresh template objects. It neither reads
        /// nor sets the shared instance.
        /// </summary>
        public EnvironmentManager()
        {
            _logger = LogManager.GetLogger("ClientUILogger");
            protocolChannelConfigurations = new List<ProtocolChannelConfiguration>();
            endpointsConfigurations = new List<EndPointConfiguration>();
            // Most entries map a property to the same name. Two differ: the template's
            // QueryEndPoint takes the DTO's QueryIP, and StreamEndpoint takes StreamIP. Template
            // properties missing from this map, such as precedence, keep their template values.
            mappings = new System.Collections.Generic.Dictionary<string, string>() {
              { "EndPointTypeName", "EndPointTypeName" },
              { "Name", "Name" },
              { "QueryEndPoint", "QueryIP" },
              { "QueyTimeoutStr", "QueyTimeoutStr" },
              { "ProtocolChannelName", "ProtocolChannelName" },
              { "ThreadLimit", "ThreadLimit" },
              { "HeartbeatIntervalStr", "HeartbeatIntervalStr" },
              { "HeartbeatTimeoutStr", "HeartbeatTimeoutStr" },
              { "ZmqHighWatermark", "ZmqHighWatermark" },
              { "StreamEndpoint", "StreamIP" },
              { "RequestsKeySelectorStr", "RequestsKeySelectorStr" },
              { "ReplyKeySelectorStr", "ReplyKeySelectorStr" },
              { "ReplySeekInfoSelectorStr", "ReplySeekInfoSelectorStr" },
              { "ReplyResponseSelectorStr", "ReplyResponseSelectorStr" },
              { "RequestsTypeSelectorStr", "RequestsTypeSelectorStr" },
              { "ResponcesKeySelectorStr", "ResponcesKeySelectorStr" },
              { "BatchEndPredicateStr", "BatchEndPredicateStr" }
            };
            // Each manager instance gets new template objects, so ExtractConfigurations changing
            // one instance's templates leaves another's untouched. The dictionary key, not the
            // Name property, is matched against the DTO's Type, and Name is always replaced by the
            // DTO's Name. The selector strings are stored here as text and copied unchanged.
            defaultConfig = new System.Collections.Generic.Dictionary<string, EndPointConfiguration>
            {
                {
                    "LocateEndPointDTO",
                    new StreamableQueryEndPointConfiguration<string, QueryRequestDTO, Client.Communication.DTOs.Data, ResponseDTO, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[Client.Communication.DTOs.QueryRequestDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.Data, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.ResponseDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "LocateEndPointDTO",
                        QueyTimeoutStr = "00:00:30",
                        ProtocolChannelName = "ProtoBufChannel",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "it.QueryKey",
                        ReplyKeySelectorStr = "it.QueryKey",
                        ReplySeekInfoSelectorStr = "it.SeekInfo",
                        ReplyResponseSelectorStr = "it.Data",
                        RequestsTypeSelectorStr = "it.RequestType"
                    }
                },
                {
                    "LocateEndPoint",
                    new StreamableQueryEndPointConfiguration<string, ExpandoObject, ExpandoObject, ExpandoObject, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "LocateEndPoint",
                        QueyTimeoutStr = "00:00:10",
                        ProtocolChannelName = "JsonChannel",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "string(object(it).QueryKey)",
                        ReplyKeySelectorStr = "string(object(it).QueryKey)",
                        ReplySeekInfoSelectorStr = "long(object(it).SeekInfo)",
                        ReplyResponseSelectorStr = "ExpandoObject(object(it).Data)",
                        RequestsTypeSelectorStr = "int(object(it).RequestType)"
                    }
                },
                {
                    "Logon",
                    new RequestPullEndPointConfiguration<string, LogonRequestDTO, LogonResponseDTO> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.RequestPullEndPoint`3[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[Client.Communication.DTOs.LogonRequestDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.LogonResponseDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null]]",
                        Name = "Logon",
                        QueyTimeoutStr = "00:00:20",
                        ProtocolChannelName = "ProtoBufChannel",
                        ThreadLimit = 0,
                        HeartbeatIntervalStr = "00:00:20",
                        HeartbeatTimeoutStr = "00:00:40",
                        RequestsKeySelectorStr = "it.QueryKey",
                        ResponcesKeySelectorStr = "it.QueryKey"
                    }
                },
                {
                    "MktEndPointMsgPack",
                    new StreamableQueryEndPointConfiguration<string, System.Collections.Generic.Dictionary<uint, string>, IEnumerable<System.Collections.Generic.KeyValuePair<uint, object>>, IEnumerable<System.Collections.Generic.KeyValuePair<uint, object>>, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Collections.Generic.Dictionary`2[[System.UInt32, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.String, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Collections.Generic.IEnumerable`1[[System.Collections.Generic.KeyValuePair`2[[System.UInt32, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Object, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Collections.Generic.IEnumerable`1[[System.Collections.Generic.KeyValuePair`2[[System.UInt32, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Object, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Int64, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]]",
                        Name = "MktEndPointMsgPack",
                        QueyTimeoutStr = "00:00:30",
                        ProtocolChannelName = "MessagePackChannel",
                        ThreadLimit = 10,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "string(it.First().Value) + \"|\"",
                        ReplySeekInfoSelectorStr = "1",
                        ReplyResponseSelectorStr = "it",
                        RequestsTypeSelectorStr = "int(it.First().Key) == 0 ? 1 : int(it.First().Key) == 1 ? 2 : int(it.First().Key) == 3 ? 4 : 0"
                    }
                },
                {
                    "MktEndPoint",
                    new StreamableQueryEndPointConfiguration<string, System.Collections.Generic.Dictionary<uint, string>, ExpandoObject, ExpandoObject, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Collections.Generic.Dictionary`2[[System.UInt32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "MktEndPoint",
                        QueyTimeoutStr = "00:00:20",
                        ProtocolChannelName = "FlexBuffer",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "string(it.First().Value) + \"|\"",
                        ReplyKeySelectorStr = "string(object(it).Symbol)",
                        ReplySeekInfoSelectorStr = "1",
                        ReplyResponseSelectorStr = "it",
                        RequestsTypeSelectorStr = "int(it.First().Key) == 0 ? 1 : int(it.First().Key) == 1 ? 2 : int(it.First().Key) == 3 ? 4 : 0"
                    }
                },
                {
                    "MktL2EndPoint",
                    new StreamableQueryEndPointConfiguration<string, System.Collections.Generic.Dictionary<uint, string>, ExpandoObject, ExpandoObject, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Collections.Generic.Dictionary`2[[System.UInt32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "MktL2EndPoint",
                        QueyTimeoutStr = "00:00:20",
                        ProtocolChannelName = "FlexBuffer",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "string(it.First().Value) + \"|\"",
                        ReplyKeySelectorStr = "string(object(it).Symbol)",
                        ReplySeekInfoSelectorStr = "1",
                        ReplyResponseSelectorStr = "it",
                        RequestsTypeSelectorStr = "int(it.First().Key) == 0 ? 1 : int(it.First().Key) == 1 ? 2 : int(it.First().Key) == 3 ? 4 : 0"
                    }
                },
                {
                    "MktQueryEndPointMsgPack",
                    new QueryEndPointConfiguration 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.QueryEndPoint`3[[System.String, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Collections.Generic.Dictionary`2[[System.UInt32, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.String, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Collections.Generic.IEnumerable`1[[System.Collections.Generic.KeyValuePair`2[[System.UInt32, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e],[System.Object, System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]], System.Private.CoreLib, Version=6.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e]]",
                        Name = "MktQueryEndPoint",
                        QueyTimeoutStr = "00:00:30",
                        ProtocolChannelName = "MessagePackChannel",
                        ThreadLimit = 0
                    }
                },
                {
                    "MktQueryEndPoint",
                    new QueryEndPointConfiguration 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.QueryEndPoint`3[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Collections.Generic.Dictionary`2[[System.UInt32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "MktQueryEndPoint",
                        QueyTimeoutStr = "00:00:10",
                        ProtocolChannelName = "FlexBuffer",
                        ThreadLimit = 0
                    }
                },
                {
                    "QueryEndPoint",
                    new StreamableQueryEndPointConfiguration<string, ExpandoObject, ExpandoObject, ExpandoObject, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "QueryEndPoint",
                        QueyTimeoutStr = "00:01:00",
                        ProtocolChannelName = "JsonChannel",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "string(object(it).QueryKey)",
                        ReplyKeySelectorStr = "string(object(it).QueryKey)",
                        ReplySeekInfoSelectorStr = "long(object(it).SeekInfo)",
                        ReplyResponseSelectorStr = "ExpandoObject(object(it).Data)",
                        RequestsTypeSelectorStr = "int(object(it).RequestType)"
                    }
                },
                {
                    "QueryEndPointDTO",
                    new StreamableQueryEndPointConfiguration<string, QueryRequestDTO, Client.Communication.DTOs.Data, ResponseDTO, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[Client.Communication.DTOs.QueryRequestDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.Data, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.ResponseDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "QueryEndPointDTO",
                        QueyTimeoutStr = "00:00:30",
                        ProtocolChannelName = "ProtoBufChannel",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "it.QueryKey",
                        ReplyKeySelectorStr = "it.QueryKey",
                        ReplySeekInfoSelectorStr = "it.SeekInfo",
                        ReplyResponseSelectorStr = "it.Data",
                        RequestsTypeSelectorStr = "it.RequestType"
                    }
                },
                {
                    "StaticDataDTOEndPoint",
                    new StreamableQueryEndPointConfiguration<string, QueryRequestDTO, Client.Communication.DTOs.Data, ResponseDTO, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[Client.Communication.DTOs.QueryRequestDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.Data, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[Client.Communication.DTOs.ResponseDTO, Client.Communication, Version=2.2.2.0, Culture=neutral, PublicKeyToken=null],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "StaticDataDTOEndPoint",
                        QueyTimeoutStr = "00:00:30",
                        ProtocolChannelName = "ProtoBufChannel",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "it.QueryKey",
                        ReplyKeySelectorStr = "it.QueryKey",
                        ReplySeekInfoSelectorStr = "it.SeekInfo",
                        ReplyResponseSelectorStr = "it.Data",
                        RequestsTypeSelectorStr = "it.RequestType"
                    }
                },
                {
                    "StaticDataEndPoint",
                    new StreamableQueryEndPointConfiguration<string, ExpandoObject, ExpandoObject, ExpandoObject, long> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.SubscriberEndPoint`5[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Int64, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "StaticDataEndPoint",
                        QueyTimeoutStr = "00:01:00",
                        ProtocolChannelName = "JsonChannel",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        ZmqHighWatermark = 0,
                        RequestsKeySelectorStr = "string(object(it).QueryKey)",
                        ReplyKeySelectorStr = "string(object(it).QueryKey)",
                        ReplySeekInfoSelectorStr = "long(object(it).SeekInfo)",
                        ReplyResponseSelectorStr = "ExpandoObject(object(it).Data)",
                        RequestsTypeSelectorStr = "int(object(it).RequestType)"
                    }
                },
                {
                    "TssMktEndPoint",
                    new RequestBatchResponseEndPointConfiguration<string, System.Collections.Generic.Dictionary<uint, string>, ExpandoObject> 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.RequestBatchResponseEndPoint`3[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Collections.Generic.Dictionary`2[[System.UInt32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "TssMktEndPoint",
                        QueyTimeoutStr = "00:00:10",
                        ProtocolChannelName = "FlexBuffer",
                        ThreadLimit = 5,
                        HeartbeatIntervalStr = "00:00:10",
                        HeartbeatTimeoutStr = "00:00:20",
                        ZmqHighWatermark = 0,
                        BatchEndPredicateStr = "long(object(it).CustomStatus) == 1",
                        RequestsKeySelectorStr = "string(it.First().Value).Split(\";\".ToCharArray(),5).LastOrDefault()",
                        ReplyKeySelectorStr = "string(object(it).QueryKey)"
                    }
                },
                {
                    "OrderExec",
                    new QueryEndPointConfiguration 
                    {
                        EndPointTypeName = "Client.Communication.EndPoints.OrderExecEndPoint`1[[System.Dynamic.ExpandoObject, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]]",
                        Name = "OrderExec",
                        QueyTimeoutStr = "00:00:15",
                        ProtocolChannelName = "OEChannel",
                        ThreadLimit = 0
                    }
                }
            };
        }
        /// <summary>
        /// Returns an empty string on success, otherwise a message for display. Data goes unchanged
        /// to Helper.SendDatatoServiceProvider under the "Config" name.
        /// </summary>
        public string GetEnvironmentAndLoadLogon(object Data)
        {
            try
            {
                // Removes the logon endpoint, the logon provider and all channels, and empties
                // both lists first, so each call starts from nothing and the lists hold only what
                // this call loads.
                Client.Communication.EndPointManager.Instance.RemoveEndPoint("Logon");
                GlobalProvider.Instance.RemoveProvider("Logon");
                ProtocolChannelManager.Instance.ClearChannels();
                protocolChannelConfigurations.Clear();
                endpointsConfigurations.Clear();
                // A result that is not a ResponseDTO becomes null through the as cast.
                // ProcessServerResponse then reports it as "Request time out".
                var response = Helper.SendDatatoServiceProvider("Config", Data) as ResponseDTO;
                string stError = "";
                // ProcessServerResponse fills stError through ref, and that message is returned as
                // is.
                if (!ProcessServerResponse(response, ref stError)) return stError;
                // Only the first configuration in the list is used. ProcessServerResponse has
                // already checked that the value is such a list and is not empty, so index 0
                // exists.
                var environmentConfig = (response.Data.EventData.Value as System.Collections.Generic.IList<EnvironmentConfigDTO>)[0];
                // Stored before the logon endpoint is built, because AddBackupEndpoints reads
                // EnvConfig to find the logon's backups.
                EnvConfig = environmentConfig;
                // A non-empty Validation result stops the method before any channel or endpoint is
                // loaded. Validation is evaluated twice on that path.
                if (!string.IsNullOrEmpty(Validation(environmentConfig))) return Validation(environmentConfig);
                else if (!DeserializeAndInitializeLogonEndPoint(EnvConfig)) return "Unable to get Endpoints from server";
                return "";
            }
            catch (Exception exception)
            {
                // Any exception from the request, XML deserialization, TimeSpan parsing or
                // endpoint initialization ends up here. It is logged and replaced with a fixed
                // message.
                _logger.Error(exception, exception.Message);
                return "Unable to get configurations from server";
            }
        }
        /// <summary>
        /// An empty result means both collections are present; empty collections pass. If both are
        /// null, the result is "Unable to get Endpoints from server\rUnable to get Protocol
        /// Channels from server\r".
        /// </summary>
        public string Validation(EnvironmentConfigDTO environmentConfig)
        {
            string stError = string.Empty;
            if (environmentConfig.Endpoints == null) stError = "Unable to get Endpoints from server\r";
            if (environmentConfig.ProtocolChannel == null) stError += "Unable to get Protocol Channels from server\r";
            return stError;
        }
        /// <summary>
        /// Checks run in order and the first failure sets stError and returns false. A null
        /// response, a non-success status (its Reason, or a fixed text when Reason is null),
        /// missing Data and missing EventData are each rejected before the list is read.
        /// </summary>
        private bool ProcessServerResponse(ResponseDTO response, ref string stError)
        {
            if (response == null)
            {
                stError = "Request time out";
                return false;
            }
            else if (response.Status != Status.Success)
            {
                stError = response.Reason ?? "Some Unknown Error";
                return false;
            }
            else if (response.Data == null)
            {
                stError = "Unable to get configurations from server";
                return false;
            }
            else if (response.Data.EventData == null)
            {
                stError = "Unable to get configurations from server";
                return false;
            }
            // A value that is not an IList of EnvironmentConfigDTO casts to null and is rejected
            // the same way as an empty list.
            var configurationList = response.Data.EventData.Value as System.Collections.Generic.IList<EnvironmentConfigDTO>;
            if (configurationList == null || configurationList.Count <= 0)
            {
                stError = "No Endpoints are configured on config server";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Expects EnvConfig from a successful GetEnvironmentAndLoadLogon. Channels are rebuilt,
        /// but endpointsConfigurations is not cleared, so the logon entry stays in it.
        /// </summary>
        public void LoadAllEndPoints()
        {
            ProtocolChannelManager.Instance.ClearChannels();
            protocolChannelConfigurations.Clear();
            SerializeAndInitializeEndpoints(EnvConfig);
        }
        /// <summary>
        /// Returns false when there is no primary Logon entry or the logon provider fails to
        /// initialize. The provider is registered only on success.
        /// </summary>
        private bool DeserializeAndInitializeLogonEndPoint(EnvironmentConfigDTO environmentConfig)
        {
            // Channels must exist before the endpoint, since protocolChannelConfigurations is
            // passed to EndPointManager.Initialize below.
            LoadAllProtocolChannel(environmentConfig);
            // Takes the first entry with Type "Logon" and precedence 0; any further such entries
            // are ignored. Logon backups with higher precedence are found later by Name.
            var endpoint = environmentConfig.Endpoints.FirstOrDefault(x => x.Type == "Logon" && x.precedence==0);
            if (endpoint == null)
                return false;
            EndPointConfiguration config;
            if (!string.IsNullOrEmpty(endpoint.EndPoint_Data))
            {
                System.IO.TextReader reader = new StringReader(endpoint.EndPoint_Data);
                // A deserialization failure throws out of this method to the catch in
                // GetEnvironmentAndLoadLogon.
                config = (EndPointConfiguration)endpointsSerializer.Deserialize(reader);
                // The server's Name overrides any Name in the XML, so AddBackupEndpoints matches
                // backups by the entry name.
                config.Name = endpoint.Name;
            }
            else
            {
                // Uses the DTO's runtime type for the property lookup. It fills this instance's
                // own Logon template in place rather than a fresh copy.
                this.ExtractConfigurations(defaultConfig, endpoint, endpoint.GetType());
                // The Type here is always "Logon", which defaultConfig holds, so this lookup finds
                // the template that ExtractConfigurations just filled.
                config = this.defaultConfig[endpoint.Type];
            }
            // Backups are attached before EndPointManager.Initialize, so the endpoint is
            // initialized with its backup list already in place.
            AddBackupEndpoints(config);
            endpointsConfigurations.Add(config);
            Client.Communication.EndPointManager.Instance.Initialize(config, protocolChannelConfigurations);
            var logonProvider = new LogonServiceProvider();
            if (!logonProvider.Initialize(Client.Communication.EndPointManager.Instance))
                return false;
            GlobalProvider.Instance.AddProvider(logonProvider);
            return true;
        }
        /// <summary>
        /// Adds every EnvConfig endpoint whose Name equals this configuration's Name and whose
        /// precedence is above zero. It does nothing if EnvConfig or the configuration is null.
        /// </summary>
        private void AddBackupEndpoints(EndPointConfiguration endpoint)
        {
            if (EnvConfig != null && endpoint != null)
            {
                EnvConfig.Endpoints.Where(x => x.Name == endpoint.Name && x.precedence > 0).ForEach(y =>
                {
                    // A backup with XML data is deserialized and takes its Name and precedence
                    // from the DTO. If Deserialize returns null, the backup is skipped.
                    if (!string.IsNullOrEmpty(y.EndPoint_Data))
                    {
                        System.IO.TextReader reader = new StringReader(y.EndPoint_Data);
                        EndPointConfiguration config = (EndPointConfiguration)endpointsSerializer.Deserialize(reader);
                        if (config != null)
                        {
                            config.Name = y.Name;
                            config.precedence = y.precedence;
                            endpoint.backUpEndpoints.Add(config);
                        }
                    }
                    else
                    {
                        // The type test is case-insensitive, so "HTTP" and "Http" both take this
                        // path.
                        if (y.Type.ToLower() == "http")
                        {
                            // The timeout comes from QueyTimeoutStr, so "00:01:00" gives one
                            // minute, and a null value gives 30 seconds. An unparseable value
                            // throws, which ends the whole AddBackupEndpoints call and reaches the
                            // caller's catch.
                            var config = new Client.Communication.Configurations.HttpEndpointConfiguration()
                            {
                                Name = y.Name,
                                precedence = y.precedence,
                                QueryEndPoint = y.QueryIP,
                                QueryTimeout = TimeSpan.Parse(y.QueyTimeoutStr ?? "00:00:30"),
                            };
                            endpoint.backUpEndpoints.Add(config);
                            // Leaves only the lambda for this entry; the remaining matching
                            // entries are still processed.
                            return;
                        }
                        // The backup is filled from a fresh default for its Type, so a main
                        // endpoint of the same Type keeps its own settings.
                        var defaults = new EnvironmentManager().defaultConfig;
                        // The DTO properties are looked up on EndPointConfigurationDTO itself. If
                        // y.Type has no template, ExtractConfigurations only logs, and the indexer
                        // on the next line throws KeyNotFoundException.
                        this.ExtractConfigurations(defaults, y, typeof(EndPointConfigurationDTO));
                        EndPointConfiguration config2 = defaults[y.Type];
                        config2.Name = y.Name;
                        // Precedence is set here because the mappings do not copy it from the DTO.
                        config2.precedence = y.precedence;
                        endpoint.backUpEndpoints.Add(config2);
                    }
                });
            }
        }
        /// <summary>
        /// Builds channels from EnvConfig and then every primary endpoint except Logon. Failures
        /// are logged per item, so one bad channel or endpoint does not stop the rest.
        /// </summary>
        private void SerializeAndInitializeEndpoints(EnvironmentConfigDTO environmentConfig)
        {
            try
            {
                _logger.Info("{Class} : {Method}, Initializing protocol channels.", "EnvironmentManager", "SerializeAndInitializeEndpoints");
                foreach (var item in environmentConfig.ProtocolChannel)
                {
                    try
                    {
                        // Null channel data becomes an empty string. Deserializing empty text
                        // throws, so the catch below logs it and skips that channel.
                        StringReader reader = new StringReader(item.ProtocolChannelData ?? "");
                        var config = (ProtocolChannelConfiguration)ProtocolSerializer.Deserialize(reader);
                        // The configuration is added to the list only after Initialize returns, so
                        // a channel that fails to initialize is not passed on to the endpoints.
                        Client.Communication.ProtocolChannelManager.Instance.Initialize(config);
                        protocolChannelConfigurations.Add(config);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error(ex, ex.Message);
                    }
                }
                _logger.Info("{Class} : {Method}, Initializing endpoints.", "EnvironmentManager", "SerializeAndInitializeEndpoints");
                Type type = typeof(EndPointConfigurationDTO);
                foreach (var item in environmentConfig.Endpoints)
                {
                    try
                    {
                        // Backups are reached only through AddBackupEndpoints of their primary.
                        // Logon was registered in the first stage and is matched here by Name.
                        if (item.precedence > 0 || item.Name == "Logon")
                        {
                            continue;
                        }
                        EndPointConfiguration config = null;
                        if (!string.IsNullOrEmpty(item.EndPoint_Data))
                        {
                            var reader = new StringReader(item.EndPoint_Data);
                            config = (EndPointConfiguration)endpointsSerializer.Deserialize(reader);
                            config.Name = item.Name;
                            config.precedence = item.precedence;
                            // Backups are attached before the configuration is initialized at the
                            // end of this iteration.
                            AddBackupEndpoints(config);
                            endpointsConfigurations.Add(config);
                        }
                        else if (item.Type.ToLower() == "http")
                        {
                            // HTTP endpoints are initialized right away through the overload
                            // without channel configurations and are not added to
                            // endpointsConfigurations. An unparseable timeout throws and skips
                            // only this endpoint.
                            var config2 = new Client.Communication.Configurations.HttpEndpointConfiguration()
                            {
                                Name = item.Name,
                                precedence = item.precedence,
                                QueryEndPoint = item.QueryIP,
                                QueryTimeout = TimeSpan.Parse(item.QueyTimeoutStr ?? "00:00:30"),

                            };
                            AddBackupEndpoints(config2);
                            Client.Communication.EndPointManager.Instance.Initialize(config2);
                        }
                        else
                        {
                            // Uses the same default-template path as logon, from a fresh default
                            // as for a backup, so two endpoints of one Type keep their own settings.
                            // If the Type has no default entry, the indexer throws and only this
                            // endpoint is skipped.
                            var defaults = new EnvironmentManager().defaultConfig;
                            // Fills the fresh template for item.Type from the DTO, using the
                            // mappings.
                            this.ExtractConfigurations(defaults, item, type);
                            config = defaults[item.Type];
                            AddBackupEndpoints(config);
                            endpointsConfigurations.Add(config);
                        }
                        // config stays null on the HTTP path, so only XML-built and template-built
                        // endpoints reach this call, each with the current channel list.
                        if (config != null && config.Name != "Logon" && item.Type.ToLower() != "http")
                            Client.Communication.EndPointManager.Instance.Initialize(config, protocolChannelConfigurations);
                    }
                    catch (Exception ex)
                    {
                        // Catches deserialization, template-lookup and initialization failures for
                        // one endpoint, which is then left unregistered.
                        _logger.Error(ex, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when ProtocolChannel or Endpoints is null and a foreach throws, for
                // example when LoadAllEndPoints runs while EnvConfig is still null.
                _logger.Error(ex, ex.Message);
            }
        }
        /// <summary>
        /// Changes the template object inside defaultEndpoints in place, and callers then read that
        /// same object back from the dictionary. type names the class whose properties are read
        /// from item.
        /// </summary>
        private void ExtractConfigurations(System.Collections.Generic.Dictionary<string, EndPointConfiguration> defaultEndpoints, EndPointConfigurationDTO item, System.Type type)
        {
            // With no template for the Type, nothing is changed, and the caller's own dictionary
            // lookup decides what happens next.
            if (!defaultEndpoints.ContainsKey(item.Type))
            {
                _logger.Info("{Class} : {Method}, No default configuration for: {item.Type}.", "EnvironmentManager", "ExtractConfigurations", item.Type);
                return;
            }
            var endpoint = defaultEndpoints[item.Type];
            // Loops over the template's property descriptors, so the template's runtime type
            // decides which mapped properties are considered.
            var propertyDescriptorCollection = PropertyDescriptorStore.GetPropertyDescriptorCollection(endpoint);
            foreach (PropertyDescriptor property in propertyDescriptorCollection)
            {
                if (mappings.ContainsKey(property.Name))
                {
                    // The mapped name is looked up on type by reflection. A DTO with no such
                    // property leaves the template value as it is.
                    var pInfo = type.GetProperty(mappings[property.Name]);
                    if (pInfo != null)
                    {
                        object pValue = pInfo.GetValue(item, null);
                        var valAsString = pValue as string;
                        // Only non-empty strings are copied, so a null or empty DTO string keeps
                        // the template's value.
                        if (valAsString != null && !string.IsNullOrEmpty(valAsString))
                            property.SetValue(endpoint, valAsString);
                        // A boxed int matches int?, while a null int? boxes to null and fails the
                        // test. For example, a DTO ThreadLimit of 10 replaces the template's 5,
                        // and a null one keeps 5. Values of other types are never copied.
                        if (pValue is int? && pValue != null)
                            property.SetValue(endpoint, pValue);
                    }
                }
            }
            // Name is always set from the DTO, even when no property was copied.
            endpoint.Name = item.Name;
        }
        /// <summary>
        /// Unlike the channel loop in SerializeAndInitializeEndpoints, null channel data is passed
        /// straight to StringReader, which throws ArgumentNullException. The catch logs it and
        /// skips that channel.
        /// </summary>
        private void LoadAllProtocolChannel(EnvironmentConfigDTO environmentConfig)
        {
            _logger.Info("{Class} : {Method}, Initializing protocol channels.", "EnvironmentManager", "LoadAllProtocolChannel");
            // A null ProtocolChannel would throw out of this loop, but on the logon path
            // Validation has already returned before this point in that case.
            foreach (var item in environmentConfig.ProtocolChannel)
            {
                try
                {
                    System.IO.TextReader reader = new StringReader(item.ProtocolChannelData);
                    var config = (ProtocolChannelConfiguration)ProtocolSerializer.Deserialize(reader);
                    Client.Communication.ProtocolChannelManager.Instance.Initialize(config);
                    protocolChannelConfigurations.Add(config);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
            }
        }
        /// <summary>
        /// Looks up the endpoint DTO named "QueryEndPointDTO" in EnvConfig and parses its
        /// QueyTimeoutStr with the invariant culture, so "00:00:45" gives 45 seconds. A text that
        /// does not parse throws FormatException to the caller.
        /// </summary>
        public TimeSpan GetQueryServerTimeout()
        {
            // The default timeout is 1 minute
            var queryEndPoint = this.EnvConfig?.Endpoints?.FirstOrDefault(x => x.Name == "QueryEndPointDTO");
            return queryEndPoint != null && !string.IsNullOrEmpty(queryEndPoint.QueyTimeoutStr)
                ? TimeSpan.Parse(queryEndPoint.QueyTimeoutStr, System.Globalization.CultureInfo.InvariantCulture)
                : TimeSpan.FromMinutes(1);
        }
    }
}
