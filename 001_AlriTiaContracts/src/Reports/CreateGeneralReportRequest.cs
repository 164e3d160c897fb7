/*
 * Carries the inputs for one general report: part and lot identity, company, surface spec halves,
 * quantity, date, visual result, measurement lists and inspector.
 */
namespace AlriTia.Contracts.Reports;

public sealed record CreateGeneralReportRequest(
    string PartNo,
    string LotNo,
    string CompanyName,
    string ModelOrProduct,
    string SurfaceSpecLeft,
    string SurfaceSpecRight,
    int Quantity,
    DateOnly ReportDate,
    string VisualResult,
    IReadOnlyList<double> ThicknessValues,
    IReadOnlyList<double> NickelPercentValues,
    string InspectorName);
