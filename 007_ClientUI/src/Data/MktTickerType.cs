using ProtoBuf;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Client.UI.Data
{
    /// <summary>
    /// Ticker column definition, read from XML by TickerXMLReader and also serializable with
    /// protobuf-net. The ProtoMember numbers identify the fields in serialized data. Keep them
    /// fixed when renaming or adding members.
    /// </summary>
    [ProtoContract()]
    public class MktTickerType
    {
        private bool mCalcReq;

        /// <summary>
        /// A boolean flag to determine whether calculation is required.
        /// </summary>
        [ProtoMember(1)]
        public bool CalculationReq { get => mCalcReq; set => mCalcReq = value; }

        private string mTickerName;

        /// <summary>
        /// The name of the ticker used to map data
        /// </summary>
        [ProtoMember(2)]
        public string TickerName { get => mTickerName; set => mTickerName = value; }

        private List<string> mTickerFields;

        /// <summary>
        /// The list of calculation strings used to poulate the desired data.
        /// </summary>
        [ProtoMember(3)]
        public List<string> TickerFields { get => mTickerFields; set => mTickerFields = value; }
    }
}
