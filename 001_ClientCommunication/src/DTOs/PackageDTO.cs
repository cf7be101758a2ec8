/*
 * Groups per-window settings into one protobuf-net message: twenty-nine WindowPackageDTO
 * properties plus a Name and an ID string.
 */
using ProtoBuf;

namespace Client.Communication.DTOs;

[ProtoContract]
public class PackageDTO
{
	/// <summary>
	/// Each window setting travels as its own nested field. A field the sender leaves out keeps its
	/// default value after deserialization, so readers must not assume every window is present.
	/// </summary>
	[ProtoMember(1)] public WindowPackageDTO TicketWindow { get; set; }

	[ProtoMember(2)] public WindowPackageDTO BlottersWindow { get; set; }

	[ProtoMember(3)] public WindowPackageDTO LevelIIWindow { get; set; }

	[ProtoMember(4)] public WindowPackageDTO MarketWatchWindow { get; set; }

	[ProtoMember(5)] public WindowPackageDTO ExchangeAgreementWindow { get; set; }

	[ProtoMember(6)] public WindowPackageDTO PositionWindow { get; set; }

	[ProtoMember(7)] public WindowPackageDTO PositionAuditTrailWindow { get; set; }

	[ProtoMember(8)] public WindowPackageDTO ChartsWindow { get; set; }

	[ProtoMember(9)] public WindowPackageDTO LocateWindow { get; set; }

	[ProtoMember(10)] public WindowPackageDTO ChatWindow { get; set; }

	[ProtoMember(11)] public WindowPackageDTO MarketTickerWindow { get; set; }

	[ProtoMember(12)] public WindowPackageDTO ClockWindow { get; set; }

	[ProtoMember(13)] public WindowPackageDTO AdminWindow { get; set; }

	[ProtoMember(14)] public WindowPackageDTO TimeSeriesWindow { get; set; }

	[ProtoMember(15)] public WindowPackageDTO BuyingPowerWindow { get; set; }

	[ProtoMember(16)] public WindowPackageDTO UnknownAccountBlottersWindow { get; set; }

	[ProtoMember(17)] public WindowPackageDTO BlotterOptionTradeWindow { get; set; }

	[ProtoMember(18)] public WindowPackageDTO OptionPositionWindow { get; set; }

	[ProtoMember(19)] public WindowPackageDTO OptionTicketWindow { get; set; }

	[ProtoMember(20)] public WindowPackageDTO FeeAndCommissionWindow { get; set; }

	[ProtoMember(21)] public WindowPackageDTO ComplexTicketWindow { get; set; }

	[ProtoMember(22)] public WindowPackageDTO OptionsMarketWatchWindow { get; set; }

	/// <summary>
	/// Name and ID take tags 23 and 24, between window tags. Fields may arrive in any order on the
	/// wire; only the uniqueness of each number matters.
	/// </summary>
	[ProtoMember(23)] public string Name { get; set; }

	[ProtoMember(24)] public string ID { get; set; }

	[ProtoMember(25)] public WindowPackageDTO AccountsWindow { get; set; }
	[ProtoMember(26)] public WindowPackageDTO AccountsMonitorWindow { get; set; }

	[ProtoMember(27)] public WindowPackageDTO RiskProfileWindow { get; set; }

	/// <summary>
	/// Tag 28 is unassigned and numbering resumes at 29. Any new property needs a number not
	/// already used in this class.
	/// </summary>
	[ProtoMember(29)] public WindowPackageDTO PortfolioSummaryWindow { get; set; }

	[ProtoMember(30)] public WindowPackageDTO WorkspaceWindow { get; set; }

	/// <summary>
	/// Uses the same WindowPackageDTO type as the entries whose names end in Window.
	/// </summary>
	[ProtoMember(31)] public WindowPackageDTO RiskSystem { get; set; }

	[ProtoMember(32)] public WindowPackageDTO HistoricalOrdersWindow { get; set; }
}
