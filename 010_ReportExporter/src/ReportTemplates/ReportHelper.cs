using System.Collections.Generic;

namespace ReportExporter.ReportTemplates;

/// <summary>
/// State shared by the report templates.
/// </summary>
public class ReportHelper
{
    ///<value>Property <c> Instance </c> represents the one ReportHelper.<value>
    public static ReportHelper Instance { get; } = new ReportHelper();

    ///<value>Property <c> SymbolList </c> represents the close price of each OSI symbol in a report.<value>
    public Dictionary<string, double> SymbolList { get; } = new Dictionary<string, double>();
}
