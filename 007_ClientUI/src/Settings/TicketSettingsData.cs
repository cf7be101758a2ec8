/*
 * Plain data struct for ticket defaults: formats, quantity and price steps, default order fields
 * and MaxFloor. StockTicketSettings passes NewItem to TicketSettings when it resets one named
 * value.
 */
#region Using Directives

using System.ComponentModel.DataAnnotations;
using Client.Global.Helper;
using Entity.Attributes;

#endregion

namespace Client.UI.Settings;

[CurrentSettingsData]
public struct TicketSettingsData
{
    public string PriceDecimalPlaces;
    /// <summary>
    /// Marked to be ignored for updates, like the same field in TextFormatterData.
    /// </summary>
    [IgnoreUpdates] public string QuantityFormat;
    public decimal QtyIncrement;
    public decimal PriceIncrement;
    public long DefaultQty;
    public string DefaultTIF;
    public string DefaultOrdType;
    public string DefaultRoute;
    public string DefaultAccount;
    public string DefaultExecInst;
    public string DefaultSELVATRO;
    public string DefaultCustFirm;
    public string DefaultCovUncov;
    public long MaxFloor;

    /// <summary>
    /// Internal, so only this assembly can build these defaults. The increments are decimals, with
    /// price steps of 0.01M and quantity steps of 10, and every Default* string field starts empty.
    /// </summary>
    internal static TicketSettingsData NewItem()
    {
        return new TicketSettingsData
        {
            PriceDecimalPlaces = "n2",
            QuantityFormat = "###,##0",
            QtyIncrement = 10,
            PriceIncrement = 0.01M,
            DefaultQty = 0,
            DefaultTIF = "",
            DefaultOrdType = "",
            DefaultRoute = "",
            DefaultAccount = "",
            DefaultExecInst = "",
            DefaultSELVATRO = "",
            DefaultCustFirm = "",
            DefaultCovUncov = "",
            MaxFloor = 1000
        };
    }
}
