/*
 * Tests the report exports end to end. ServeReportQueries puts a query endpoint and two providers
 * in front of a peer that answers through ReportReply, choosing rows by the cache the request
 * names. Each report model then exports those rows to a temp file, and ReadTable reads the file
 * back as header-keyed rows for the asserts. The user MPID test and the reflection test need no
 * server, so they skip ServeReportQueries. The query-based tests must call it before exporting.
 * Endpoint, providers and temp files each register an action in peers.
 */
using System.Dynamic;
using Client.Communication;
using Client.Communication.DTOs;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.Providers.DataProviders;
using Client.Providers.Interfaces;
using ClosedXML.Excel;
using DevExpress.XtraReports.UI;
using ReportExporter.Model;
using ReportExporter.ReportModels;

namespace Client.Tests;

// The report jobs of 010, each through its own model to a file; the providers' query endpoint talks to
// the query peer of the communication tests above (same class, so they share its peers and cleanup).
public partial class CommunicationTests
{
    /// <summary>
    /// The wait every export gets unless a test passes a shorter one. The slow case uses 300 ms so
    /// that the one-second reply misses it.
    /// </summary>
    private static readonly TimeSpan ReportWait = TimeSpan.FromSeconds(5);

    // Audit trails and positions come from the cache the request names; a query on "Slow" is answered
    // after a second, one on "Empty" with no rows.
    private static ResponseDTO ReportReply(QueryRequestDTO request)
    {
        // Any other cache, such as "Empty", falls to the last arm and yields an empty audit-trail
        // list. Audit-trail IDs echo the query key, so a row shows which query produced it.
        DataItem rows = request.Cache switch
        {
            "AuditTrail" => DataItem.Create(new List<AuditTrailDTO>
            {
                new() { ID = request.QueryKey + "-1", Symbol = "AAPL", SideDesc = "Buy", Destination = "D1" },
                new() { ID = request.QueryKey + "-2", Symbol = "MSFT", SideDesc = "Sell", Destination = "D9", DestinationDesc = "kept" }
            }),
            "Positions" => DataItem.Create(new List<PositionDTO>
            {
                new() { ID = "p1", Account = "A1", IsOptionTrade = true, OptionSymbol = "AAPL", StrikePrice = 150, MaturityMonthYear = "202501", MaturityDay = 17, PutOrCall = 1 }
            }),
            "Slow" => Delayed(DataItem.Create(new List<AuditTrailDTO> { new() { ID = "late", SideDesc = "Buy" } })),
            _ => DataItem.Create(new List<AuditTrailDTO>())
        };
        // The response echoes the request's QueryKey and carries the rows as a CompleteData event
        // with status Success.
        return new ResponseDTO { QueryKey = request.QueryKey, SeekInfo = 1, Status = Status.Success, Data = new Data { EventType = EventType.CompleteData, EventData = rows } };
    }

    private static DataItem Delayed(DataItem rows)
    {
        // Blocks the replying thread for one second before the rows are returned.
        Thread.Sleep(1000);
        return rows;
    }

    // The "QueryEndPointDTO" endpoint against the peer, and the two providers that use it, as the client registers them.
    private void ServeReportQueries()
    {
        // ReportReply answers on the peer side, and only the client end is registered, under the
        // name the providers look up.
        var (client, _) = PositionsEndPoint(ReportReply);
        EndPointManager.Instance.AddEndPoint("QueryEndPointDTO", client);
        foreach (var provider in new IProvider[] { new OrderAuditTrailDTO(), new PositionProviderDTO() })
        {
            Assert.True(provider.Initialize(EndPointManager.Instance));
            GlobalProvider.Instance.AddProvider(provider);
            // Removing each provider again on cleanup keeps it from staying in the GlobalProvider
            // instance after the test.
            peers.Add(() => GlobalProvider.Instance.RemoveProvider(provider.ProviderID));
        }
    }

    /// <summary>
    /// The tests build each export's second query by passing 3 here. It is otherwise identical to
    /// the first.
    /// </summary>
    private static QueryRequest Query(string provider, string cache, string key, int requestType = 1) =>
        new() { Provider = provider, QueryObject = new QueryDetail { QueryKey = key, Cache = cache, Query = $"SELECT * FROM {cache}", RequestType = requestType } };

    private static ReadOnlyKeyedObservableCollection<string, ExpandoObject> Keyed(string key, params object[] rows)
    {
        // Rows are keyed by the named property cast to string, so every row must carry that
        // property. With no rows, as in Keyed("ID"), the collection is empty.
        var items = new ObservableKeyedCollection<string, ExpandoObject>(row => (string)((IDictionary<string, object>)row)[key]);
        items.AddRange(rows.Select(row => row.ToExpando()));
        return new ReadOnlyKeyedObservableCollection<string, ExpandoObject>(items);
    }

    /// <summary>
    /// Holds only D1, so a row with D1 resolves to the name "Arca" and a row with D9 finds nothing.
    /// </summary>
    private static readonly ReadOnlyKeyedObservableCollection<string, ExpandoObject> Destinations = Keyed("ID", new { ID = "D1", Name = "Arca" });

    private string TempFile(string extension)
    {
        // A Guid in the name keeps parallel or repeated runs from sharing a file. The delete is
        // registered even if nothing is ever written.
        var file = Path.Combine(Path.GetTempPath(), $"report-{Guid.NewGuid()}.{extension}");
        peers.Add(() => File.Delete(file));
        return file;
    }

    // Column by header name, for the rows of a csv or xlsx file.
    private static List<Dictionary<string, string>> ReadTable(string file)
    {
        List<string[]> lines;
        if (file.EndsWith(".xlsx"))
        {
            using var workbook = new XLWorkbook(file);
            // Each used row is read from column 1 to its own last used cell, so trailing blank
            // cells are dropped, just as in a short csv line.
            lines = workbook.Worksheet(1).RowsUsed().Select(row => row.Cells(1, row.LastCellUsed().Address.ColumnNumber).Select(cell => cell.GetString()).ToArray()).ToList();
        }
        else
            lines = File.ReadAllLines(file).Select(line => line.Split(',')).ToList();
        // The first line gives the column names, and a row shorter than the header gets "" for the
        // missing columns. For example, header "ID,Symbol" with line "x" gives {ID: "x", Symbol:
        // ""}. Csv is split on every comma, with no quoting.
        return lines.Skip(1).Select(cells => lines[0].Select((column, i) => (column, cell: i < cells.Length ? cells[i] : "")).ToDictionary(c => c.column, c => c.cell)).ToList();
    }

    [Theory]
    [InlineData("XLSX", "xlsx")]
    [InlineData("CSV", "csv")]
    public async Task Complete_audit_trail_export_writes_the_rows_the_query_server_answers(string exportType, string extension)
    {
        ServeReportQueries();
        var file = TempFile(extension);
        var progress = new ReportProgressBarModel { ShowProgressbar = true };

        var status = await OrderAuditTrailReportModel.Instance.ExportTo(file, exportType, Query("OrderAuditTrailDTO", "AuditTrail", "EquityOrderAuditTrail_B1"),
            Query("OrderAuditTrailDTO", "AuditTrail", "EquityOrderAuditTrail_B1", 3), progress, Destinations, ReportWait);

        Assert.Equal(file, status);
        // Row 1's Destination D1 is resolved through Destinations to "Arca". Row 2's D9 is not in
        // Destinations, so its own DestinationDesc "kept" is what the file shows.
        Assert.Equal(new[] { ("EquityOrderAuditTrail_B1-1", "AAPL", "Arca"), ("EquityOrderAuditTrail_B1-2", "MSFT", "kept") },
            ReadTable(file).Select(row => (row["ID"], row["Symbol"], row["DestinationDesc"])));
        // The progress bar was on before the export and must be switched off once the export ends.
        Assert.False(progress.ShowProgressbar);
    }

    [Theory]
    [InlineData("Empty")]
    [InlineData("Slow")]
    public async Task Audit_trail_export_without_rows_or_in_time_writes_a_file_without_rows(string cache)
    {
        ServeReportQueries();
        var file = TempFile("csv");
        // A first export with rows, into a separate file, means the model instance has already
        // held data. Rows in the second file could then only come from that earlier run.
        await ComplexAuditTrailReportModel.Instance.ExportTo(TempFile("csv"), "CSV", Query("OrderAuditTrailDTO", "AuditTrail", "Earlier_B1"), Query("OrderAuditTrailDTO", "AuditTrail", "Earlier_B1", 3), new(), Destinations, ReportWait);

        // "Empty" answers with no rows. "Slow" answers after one second, past the 300 ms wait.
        // Either way the file holds only the header.
        var status = await ComplexAuditTrailReportModel.Instance.ExportTo(file, "CSV", Query("OrderAuditTrailDTO", cache, "ComplexAuditTrail_B1"),
            Query("OrderAuditTrailDTO", cache, "ComplexAuditTrail_B1", 3), new(), Destinations, TimeSpan.FromMilliseconds(300));

        Assert.Equal(file, status);
        Assert.Empty(ReadTable(file));
    }

    [Fact]
    public async Task Report_export_writes_nothing_for_an_unknown_type_and_reports_a_file_it_cannot_write()
    {
        ServeReportQueries();
        var query = Query("OrderAuditTrailDTO", "AuditTrail", "EquityOrderAuditTrail_B2");
        var unSubQuery = Query("OrderAuditTrailDTO", "AuditTrail", "EquityOrderAuditTrail_B2", 3);
        var file = TempFile("docx");
        var progress = new ReportProgressBarModel();

        // An unknown export type still returns the path, but no file is created.
        Assert.Equal(file, await OrderAuditTrailReportModel.Instance.ExportTo(file, "DOCX", query, unSubQuery, progress, Destinations, ReportWait));
        Assert.False(File.Exists(file));
        // With no destination collection the export returns "" rather than the path.
        Assert.Equal("", await OrderAuditTrailReportModel.Instance.ExportTo(file, "CSV", query, unSubQuery, progress, null, ReportWait));

        var notAFolder = TempFile("txt");
        File.WriteAllText(notAFolder, "");
        // The folder part of the path is an existing file, so writing fails. The export returns
        // null and sets the error flag and message.
        Assert.Null(await OrderAuditTrailReportModel.Instance.ExportTo(Path.Combine(notAFolder, "a.xlsx"), "XLSX", query, unSubQuery, progress, Destinations, ReportWait));
        Assert.True(progress.IsFileError);
        Assert.False(string.IsNullOrEmpty(progress.ErrorMsg));
    }

    [Fact]
    public async Task Report_export_reports_a_data_source_that_fails_while_the_document_is_built()
    {
        // ReportService is reached through reflection. Passing true to CreateInstance allows a
        // non-public constructor.
        var service = Activator.CreateInstance(typeof(ReportProgressBarModel).Assembly.GetType("ReportExporter.Services.ReportService")!, true)!;
        // The data source is lazy and throws only when it is enumerated, so the failure happens
        // while the document is built, not here.
        var report = new XtraReport { DataSource = Enumerable.Range(0, 1).Select<int, AuditTrail>(_ => throw new IOException("source lost")) };
        var progress = new ReportProgressBarModel();

        // The signature takes two strings, and the arguments pass the export type first and the
        // file second.
        var export = (Task<string>)service.GetType().GetMethod("ExportTo", new[] { typeof(string), typeof(string), typeof(XtraReport), typeof(ReportProgressBarModel) })!
            .Invoke(service, new object[] { "CSV", TempFile("csv"), report, progress })!;

        Assert.Null(await export);
        Assert.True(progress.IsFileError);
        Assert.Equal("source lost", progress.ErrorMsg);
    }

    [Fact]
    public async Task Carry_over_option_position_report_writes_the_positions_with_their_osi_symbol()
    {
        ServeReportQueries();
        var file = TempFile("xlsx");

        // Keyed("ID") supplies an empty collection to the export.
        var status = await CarryOverOptionPositionReportModel.Instance.ExportToAsync(file, "XLSX", null, Query("PositionProviderDTO", "Positions", "CarryOver_B1"),
            Query("PositionProviderDTO", "Positions", "CarryOver_B1", 3), Keyed("ID"), ReportWait);

        Assert.Equal(file, status);
        var row = Assert.Single(ReadTable(file));
        // Expected OSI symbol: root padded to six characters, then 250117 from MaturityMonthYear
        // 202501 and MaturityDay 17. Next comes C for PutOrCall 1, then strike 150 times 1000 as
        // eight digits, 00150000.
        Assert.Equal(("p1", "A1", "AAPL  250117C00150000"), (row["ID"], row["Account"], row["OSISymbol"]));
    }

    [Fact]
    public async Task User_mpid_report_writes_each_user_with_the_booth_name_and_the_firm_imid()
    {
        var file = TempFile("csv");
        var users = Keyed("ID", new { ID = "u1", FirstName = "Ann", LastName = "Lee", BoothID = "B1" }, new { ID = "u2", FirstName = "Bob", LastName = "Ray", BoothID = "B9" });

        var status = await UserMPIDReportModel.Instance.ExportToAsync(file, "CSV", users,
            Keyed("FirmID", new { FirmID = "F1", IMID = "IM1" }), Keyed("BoothID", new { BoothID = "B1", FirmID = "F1", BoothName = "Booth One" }));

        Assert.Equal(file, status);
        // Ann's booth B1 gives "Booth One", and its firm F1 gives IMID "IM1". Bob's booth B9 is in
        // neither lookup, so both columns are empty. UserName joins first and last name with a
        // space.
        Assert.Equal(new[] { ("Ann Lee", "Booth One", "IM1"), ("Bob Ray", "", "") }, ReadTable(file).Select(row => (row["UserName"], row["FirmName"], row["IMID"])));
    }
}
