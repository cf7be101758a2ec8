/*
 * Defines a protobuf-net message that links an account to a record ID, with a seek value and ID.
 * Field numbers 1 to 4 fix the wire layout.
 */
using System;
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class AccountRelationWithDTO
    {
        [ProtoMember(1)]
        public string Account { get; set; }

        [ProtoMember(2)]
        public string RecordID { get; set; }

        [ProtoMember(3)]
        public Int64 SeekInfo { get; set; }

        [ProtoMember(4)]
        public string ID { get; set; }
    }
}
