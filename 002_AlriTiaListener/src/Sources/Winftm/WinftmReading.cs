/*
 * Record of one numbered reading within a block, with its values, optional timestamp and optional
 * product, lot and operator labels.
 */
namespace AlriTia.Listener.Sources.Winftm;

public sealed record WinftmReading(
    int BlockNo,
    int ReadingNo,
    DateTimeOffset? MeasuredAt,
    double[] Values,
    string? ProductName = null,
    int? ProductNo = null,
    string? LotNo = null,
    string? OrderNo = null,
    string? Operator = null,
    string? Label1 = null,
    string? Label2 = null);
