namespace Client.UI.Data
{
    /// <summary>
    /// Kinds of data a query can ask for. They include order, execution, position and locate
    /// records, reference lists for ticket fields, audit trails, filtered and paginated variants of
    /// record sets, and permission and relation data.
    /// </summary>
    public enum QueryType
    {
        Orders = 0,
        /// <summary>
        /// Only Orders and OpenOrders have explicit values. Every later member is numbered by its
        /// position, so adding or reordering members changes their integer values.
        /// </summary>
        OpenOrders = 1,
        Executions,
        EquityPositions,
        OptionPositions,
        EquityFirmPositions,
        BuyingPower,
        Locates,
        LocateSummary,

        /// <summary>
        /// The members from Side to TimeZone name reference lists, such as sides, destinations,
        /// accounts and order types, rather than trading records.
        /// </summary>
        Side,
        Destination,
        BoothDestinations,
        Account,
        TIF,
        OptionTIF,
        CommType,
        OrdType,
        OptionOrdType,
        LocateTIF,
        ExecInst,
        MktTopPerfCateg,
        MktTopPerfExchange,
        TimeZone,
        AccountSide,
        Role,
        PositionTrails,
        AuditTrail,
        EquityOrderAuditTrail,
        OptionsAuditTrail,
        ComplexAuditTrail,
        FilteredAllOrderRecords,
        FilteredOpenOrdersRecords,
        FilteredExecOrderRecords,
        FilteredPositionRecords,
        FilteredOptionPositionRecords,
        NetLimitSummary,
        UnknownAccountAllOrders,
        UnknownAccountOpenOrders,
        UnknownAccountExecutions,
        Level2OpenOrders,
        Package,
        ETBHTB,
        OrderOptionTrade,
        OpenOrdersOptionTrade,
        ExecutionsOptionTrade,
        FilteredAllOrderOptionTradeRecords,
        FilteredOpenOrdersOptionTradeRecords,
        FilteredExecOrderOptionTradeRecords,
        Booth,
        PutCall,
        CustomerFirm,
        CoverUnCover,
        SELVATROAccountRelationWith,
        SELVATRO,
        TraderPermission,
        /// <summary>
        /// The pagination members pair each record set with a filtered variant, for example
        /// PaginationOrder with PaginationFilterOrder and PaginationOptionPositions with
        /// PaginationFilterOptionPositions.
        /// </summary>
        PaginationFilterOrder,
        PaginationFilterOpenOrders,
        PaginationFilterExecutions,
        PaginationOrder,
        PaginationOpenOrders,
        PaginationExecutions,
        PaginationEquityPositions,
        PaginationFilterEquityPositions,
        DestinationAccountRelationWith,
        PaginationFilterOptionOrder,
        PaginationFilterOptionOpenOrders,
        PaginationFilterOptionExecutions,
        PaginationOptionOrder,
        PaginationOptionOpenOrders,
        PaginationOptionExecutions,
        PaginationOptionPositions,
        PaginationFilterOptionPositions,
        PaginationPortfolioSummaryPositions,
        PaginationFilterPortfolioSummaryPositions,
        PortfolioSummaryPositions,
        FilteredPortfolioSummaryPositionRecords,
        Positions,
        CombinedOrders
    }
}
