namespace Client.UI.Data
{
    /// <summary>
    /// Customer or firm classification stored as the char codes of the digits '0' to '8', with no
    /// member for '6' and zero meaning none.
    /// </summary>
    public enum CustomerFirm
    {
        NULL_CUSTOMER_FIRM = 0,
        CUSTOMER = '0', 
        FIRM = '1', 
        CUST_BD = '2',
        CUST_MM = '3', 
        NON_MEMBER_MM = '4', 
        FIRM_BD = '5',
        PROPRIETARY_CUSTOMER = '7',
        PROFESSIONAL_CUSTOMER = '8',
    }
}
