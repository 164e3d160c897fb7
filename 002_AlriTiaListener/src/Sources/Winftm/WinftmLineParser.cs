/*
 * Turns one tab-separated WinFTM text line into a WinftmReading by matching each field, by
 * position, to the template column at the same index. Numeric fields that fail invariant-culture
 * parsing keep their defaults, and blank text fields become null. Reading columns are collected
 * into the layer values. A blank line, a line with the wrong field count, or a line with no
 * parsable reading yields null, so callers can simply skip it.
 */
using System.Globalization;

namespace AlriTia.Listener.Sources.Winftm;

/// <summary>WinFTM 텍스트 한 줄 → <see cref="WinftmReading"/>. 실패 시 null.</summary>
internal static class WinftmLineParser
{
    public static WinftmReading? Parse(string line, WinftmTokenTemplate template)
    {
        if (string.IsNullOrWhiteSpace(line)) return null;

        var parts = line.Split('\t');
        // The line must split into exactly as many fields as the template has columns; one extra
        // or missing tab rejects the whole line rather than shifting fields.
        if (parts.Length != template.Columns.Count) return null;

        int blockNo = 0, readingNo = 0;
        string? date = null, time = null;
        string? productName = null, lotNo = null, orderNo = null, @operator = null, label1 = null, label2 = null;
        int? productNo = null;
        // Keyed by the column's Index, so layer values come out in index order even if reading
        // columns are listed out of order; a repeated index keeps the last value.
        var layers = new SortedDictionary<int, double>();

        for (int i = 0; i < template.Columns.Count; i++)
        {
            var col = template.Columns[i];
            var raw = parts[i].Trim();

            switch (col.Kind)
            {
                // An unparsable block or reading number silently stays 0 instead of rejecting the
                // line.
                case WinftmTokenKind.BlockNo:    if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var bn)) blockNo = bn; break;
                case WinftmTokenKind.ReadingNo:  if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var rn)) readingNo = rn; break;
                case WinftmTokenKind.Reading:    if (double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var v)) layers[col.Index] = v; break;
                case WinftmTokenKind.Date:       date = raw; break;
                case WinftmTokenKind.Time:       time = raw; break;
                case WinftmTokenKind.ProductName: productName = EmptyToNull(raw); break;
                case WinftmTokenKind.ProductNo:   if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out var pn)) productNo = pn; break;
                case WinftmTokenKind.LotNo:       lotNo    = EmptyToNull(raw); break;
                case WinftmTokenKind.OrderNo:     orderNo  = EmptyToNull(raw); break;
                case WinftmTokenKind.Operator:    @operator = EmptyToNull(raw); break;
                case WinftmTokenKind.Label1:      label1   = EmptyToNull(raw); break;
                case WinftmTokenKind.Label2:      label2   = EmptyToNull(raw); break;
            }
        }

        if (layers.Count == 0) return null; // 실제 측정값이 하나도 없으면 무의미

        // The date and time columns are combined only after the loop, because they may sit
        // anywhere in the line.
        var measuredAt = TryCombineDateTime(date, time);
        return new WinftmReading(blockNo, readingNo, measuredAt, layers.Values.ToArray(),
                                  productName, productNo, lotNo, orderNo, @operator, label1, label2);
    }

    private static string? EmptyToNull(string s) => string.IsNullOrWhiteSpace(s) ? null : s;

    private static DateTimeOffset? TryCombineDateTime(string? d, string? t)
    {
        // With both parts null this is a single space that trims to empty and gives null; if only
        // one part is present, the lone date or time is still tried.
        var combined = (d + " " + t).Trim();
        if (combined.Length == 0) return null;
        // Text without an offset is taken as local time, and unparsable text gives a null
        // timestamp rather than rejecting the reading.
        return DateTimeOffset.TryParse(combined, CultureInfo.InvariantCulture,
                                        DateTimeStyles.AssumeLocal, out var parsed) ? parsed : null;
    }
}
