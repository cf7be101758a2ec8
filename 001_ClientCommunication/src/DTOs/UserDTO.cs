/*
 * Protobuf-net contract for a user record: name and identity strings, booth and firm IDs, login
 * flags and dates, default trading settings, email and an integer UserStatus, each under a fixed
 * ProtoMember tag.
 */
using ProtoBuf;
using System;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class UserDTO
    {
        [ProtoMember(1)]
        public string UserName { get; set; }
        [ProtoMember(2)]
        public string FirstName { get; set; }
        [ProtoMember(3)]
        public string LastName { get; set; }
        [ProtoMember(4)]
        public string Password { get; set; }
        [ProtoMember(5)]
        public string BoothID { get; set; }
        [ProtoMember(6)]
        public string FirmID { get; set; }
        [ProtoMember(7)]
        public string UserID { get; set; }
        [ProtoMember(8)]
        public string ID { get; set; }
        /// <summary>
        /// LastLogin, CreationDate and DateOfStatusChanged use protobuf-net's nested DateTime
        /// format, which by default does not keep DateTimeKind, so whether a time is UTC must be
        /// settled outside this contract.
        /// </summary>
        [ProtoMember(9)]
        public DateTime LastLogin { get; set; }
        /// <summary>
        /// Both flags default to false and a false value is not written, so a message without these
        /// fields reads as not enabled and not logged in.
        /// </summary>
        [ProtoMember(10)]
        public bool LoginEnabled { get; set; }
        [ProtoMember(11)]
        public bool LoggedIn { get; set; }
        [ProtoMember(12)]
        public string ProfileServers { get; set; }
        [ProtoMember(13)]
        public string Traders { get; set; }
        [ProtoMember(14)]
        public long SeekInfo { get; set; }
        [ProtoMember(15)]
        public string DefaultTIF { get; set; }
        [ProtoMember(16)]
        public string DefaultOrderType { get; set; }
        [ProtoMember(17)]
        public string DefaultDestination { get; set; }
        [ProtoMember(18)]
        public string DefaultAccount { get; set; }
        [ProtoMember(19)]
        public string DefaultCommType { get; set; }
        [ProtoMember(20)]
        public DateTime CreationDate { get; set; }
        [ProtoMember(21)]
        public string Email { get; set; }
        [ProtoMember(22)]
        public DateTime DateOfStatusChanged { get; set; }
        [ProtoMember(23)]
        public int UserStatus { get; set; }
    }
}
