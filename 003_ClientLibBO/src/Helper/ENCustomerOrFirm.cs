namespace Client.LibBO.Helper;

/// <summary>
/// Customer-or-firm codes as character codes ('0' = 48 … '7' = 55); 0 means not given.
/// </summary>
public enum ENCustomerOrFirm
{
    NULL_CUSTOMER_FIRM = 0,
    CUSTOMER = 48,
    FIRM = 49,
    CUST_BD = 50,
    CUST_MM = 51,
    NON_MEMBER_MM = 52,
    FIRM_BD = 53,
    PROPRIETARY_CUSTOMER = 54,
    PROFESSIONAL_CUSTOMER = 55
}
