/*
 * Protobuf-net contract combining IsWindowAllowed, NumberOfWindowsAllowed and a PermissionDTO
 * list; an empty list writes nothing and reads back as null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace Client.Communication.DTOs
{
    [ProtoContract]
    public class WindowPackageDTO
    {
        [ProtoMember(1)]
        public bool IsWindowAllowed { get; set; }
        [ProtoMember(2)]
        public int NumberOfWindowsAllowed { get; set; }
        [ProtoMember(3)]
        public List<PermissionDTO> WindowPermissions { get; set; }
    }
}
