/*
 * Holds one fee or commission formula for a firm, account and plan. It raises no change notices,
 * and RoundingPoints is kept as text.
 */
using System;

namespace Client.LibBO.Transactional
{
    public class FeeAndCommissionModel
    {
       public string FirmID { get; set; }
       public string Account { get; set; }
       public string Plan { get; set; }
       public string Type { get; set; }
       public string Formula { get; set; }
       public string FormulaType { get; set; }
       public string Rounding { get; set; }
       public string RoundingPoints { get; set; }
       public int FormulaID { get; set; }
    }
}
