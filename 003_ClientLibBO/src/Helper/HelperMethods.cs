/*
 * Maps integer codes back to fixed display names by casting each enum member to int and matching
 * the input against it in a switch expression; any value that matches no listed member yields
 * string.Empty rather than an exception.
 */
namespace Client.LibBO.Helper;

public static class HelperMethods
{
    /// <summary>
    /// Matching follows the numbers in ENShortSaleType, so passing (int)ENShortSaleType.Covered
    /// returns "Covered".
    /// </summary>
    public static string GetCoveredOrUncoveredDescription(int value) => value switch
    {
        (int)ENShortSaleType.Covered => "Covered",
        (int)ENShortSaleType.UnCovered => "UnCovered",
        (int)ENShortSaleType.Null_Covered_UnCovered => "Null_Covered_UnCovered",
        _ => string.Empty
    };

    /// <summary>
    /// Same pattern over ENCustomerOrFirm; adding an enum member without a case here makes it map
    /// to string.Empty.
    /// </summary>
    public static string GetCustomerOrFirmDescription(int value) => value switch
    {
        (int)ENCustomerOrFirm.CUSTOMER => "CUSTOMER",
        (int)ENCustomerOrFirm.FIRM => "FIRM",
        (int)ENCustomerOrFirm.CUST_BD => "CUST_BD",
        (int)ENCustomerOrFirm.CUST_MM => "CUST_MM",
        (int)ENCustomerOrFirm.NON_MEMBER_MM => "NON_MEMBER_MM",
        (int)ENCustomerOrFirm.FIRM_BD => "FIRM_BD",
        (int)ENCustomerOrFirm.PROPRIETARY_CUSTOMER => "PROPRIETARY_CUSTOMER",
        (int)ENCustomerOrFirm.PROFESSIONAL_CUSTOMER => "PROFESSIONAL_CUSTOMER",
        (int)ENCustomerOrFirm.NULL_CUSTOMER_FIRM => "NULL_CUSTOMER_FIRM",
        _ => string.Empty
    };
}
