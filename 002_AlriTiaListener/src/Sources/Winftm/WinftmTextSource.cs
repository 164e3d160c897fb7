/*
 * Reads a WinFTM text export line by line and keeps every line that the line parser accepts. It
 * then packs the results into a MeasurementDumpPayload. The payload holds a JSON document with
 * file-level header fields plus every reading, along with lot and part hints taken from the first
 * accepted reading. Lines that fail to parse are dropped without error, so a file with none still
 * yields a payload with an empty reading list.
 */
using System.IO;
using System.Text.Json;

namespace AlriTia.Listener.Sources.Winftm;

/// <summary>
/// QoF WinFTM 텍스트 내보내기 파일(.txt) 파서.
/// 하나의 파일에 여러 블록이 줄 단위로 누적되며, 각 줄은 탭 구분으로
/// <see cref="DefaultTemplate"/>의 토큰 순서를 따릅니다.
/// </summary>
public sealed class WinftmTextSource : IMeasurementSource
{
    public string Key => "winftm";
    public string DisplayName => "WinFTM (텍스트 파일)";
    public string FilePattern => "*.txt";

    /// <summary>기본 줄 토큰 템플릿.</summary>
    private static readonly WinftmTokenTemplate DefaultTemplate = WinftmTokenTemplate.Parse(
        "@PRN@TAB@PRD@TAB@LOT@TAB@ANB@TAB@PRF@TAB@BM1@TAB@BM2@TAB@BLK@TAB@NBR@TAB@DAT@TAB@TIM@TAB@VA1@TAB@VA2@TAB@VA3@TAB@VA4@TAB@VA5@END");

    public async Task<MeasurementDumpPayload> ParseAsync(string absoluteFilePath, CancellationToken ct)
    {
        if (!File.Exists(absoluteFilePath))
            throw new FileNotFoundException("측정 텍스트 파일을 찾을 수 없습니다.", absoluteFilePath);

        // UTF-8 is the fallback; a byte order mark at the start switches the reader to the
        // encoding it signals.
        using var reader = new StreamReader(absoluteFilePath, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        var readings = new List<WinftmReading>();
        // ReadLineAsync returns null at end of file, which ends the loop; the token lets callers
        // cancel between lines.
        while (await reader.ReadLineAsync(ct) is { } line)
        {
            var reading = WinftmLineParser.Parse(line, DefaultTemplate);
            if (reading is not null) readings.Add(reading);
        }

        var blockNo = readings.Count > 0 ? readings[0].BlockNo : 0;
        // Takes the first line in file order that has a parsable timestamp, or null if no line has
        // one.
        var measuredAt = readings.Select(r => r.MeasuredAt).FirstOrDefault(d => d.HasValue);

        // Header fields come only from the first accepted reading, so later lines with different
        // product or lot values show only their block, number, time and values. layerCount comes
        // from the template, not from the readings.
        var contentJson = JsonSerializer.Serialize(new
        {
            source = Key,
            fileName = Path.GetFileName(absoluteFilePath),
            blockNo,
            measuredAt,
            layerCount = DefaultTemplate.LayerCount,
            readingCount = readings.Count,
            productNo = readings.Count > 0 ? readings[0].ProductNo : null,
            productName = readings.Count > 0 ? readings[0].ProductName : null,
            lotNo = readings.Count > 0 ? readings[0].LotNo : null,
            orderNo = readings.Count > 0 ? readings[0].OrderNo : null,
            @operator = readings.Count > 0 ? readings[0].Operator : null,
            label1 = readings.Count > 0 ? readings[0].Label1 : null,
            label2 = readings.Count > 0 ? readings[0].Label2 : null,
            readings = readings.Select(r => new { r.BlockNo, r.ReadingNo, r.MeasuredAt, r.Values }).ToArray(),
        });

        return new MeasurementDumpPayload(
            SourceKey: Key,
            SourceFileName: Path.GetFileName(absoluteFilePath),
            LotHint: readings.Count > 0 ? readings[0].LotNo : null,
            PartHint: readings.Count > 0 ? (readings[0].ProductName ?? readings[0].ProductNo?.ToString()) : null,
            ParsedJson: contentJson);
    }
}
