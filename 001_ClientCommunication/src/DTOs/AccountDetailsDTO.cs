/*
 * Defines a protobuf-net message carrying one account's details, including its name, value, booth,
 * MPID, type, flags and a seek value. The integers in the ProtoMember attributes are the field
 * numbers on the wire, so changing them breaks compatibility with peers that use the old numbers.
 */
using ProtoBuf;
using System;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class AccountDetailsDTO
    {
        [ProtoMember(1)]
        public string Name { get; set; }

        [ProtoMember(2)]
        public string Value { get; set; }

        [ProtoMember(3)]
        public string Booth { get; set; }

        [ProtoMember(4)]
        public bool IsBoxvsShort { get; set; }

        [ProtoMember(5)]
        public string MPID { get; set; }

        [ProtoMember(6)]
        public string AdditonalInfo { get; set; }

        [ProtoMember(7)]
        public Int64 SeekInfo { get; set; }

        [ProtoMember(8)]
        public string ID { get; set; }

        [ProtoMember(9)]
        public string AccountType { get; set; }

        [ProtoMember(10)]
        public bool IsRiskEnabled { get; set; }
    }
}
