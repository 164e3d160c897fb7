/*
 * Tests WinFTM parsing at three levels. The first is whole-file ParseAsync on a header line plus
 * two readings. The second is the token template parser. The third is the single-line parser,
 * which drops lines that do not fit the template.
 */
using System.Text.Json;
using AlriTia.Listener.Sources.Winftm;

namespace AlriTia.Listener.Tests;

public sealed class WinftmParsingTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("alritia-parse-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public async Task ParseAsync_reads_header_hints_and_each_reading()
    {
        var path = Path.Combine(_dir, "block3.txt");
        // The first line holds token names, not data; a readingCount of 2 shows it is not counted
        // as a reading.
        await File.WriteAllLinesAsync(path,
        [
            "PRN\tPRD\tLOT",
            TestFiles.Line(reading: 1, 20.556, 25.07, 33.333, 12.1, 8.4),
            TestFiles.Line(reading: 2, 21, 25, 33, 12, 8),
        ]);

        // The LOT and part hints come from the file's LOT and PRD columns (L2401, BRACKET-A).
        var payload = await new WinftmTextSource().ParseAsync(path, CancellationToken.None);

        Assert.Equal(("winftm", "block3.txt", "L2401", "BRACKET-A"),
            (payload.SourceKey, payload.SourceFileName, payload.LotHint, payload.PartHint));
        var json = JsonDocument.Parse(payload.ParsedJson).RootElement;
        Assert.Equal(2, json.GetProperty("readingCount").GetInt32());
        Assert.Equal(3, json.GetProperty("blockNo").GetInt32());
        // Each reading is serialised with a capitalised Values property, unlike the camelCase
        // readingCount and blockNo.
        var values = json.GetProperty("readings").EnumerateArray()
            .Select(r => r.GetProperty("Values").EnumerateArray().Select(v => v.GetDouble()).ToArray())
            .ToArray();
        Assert.Equal([20.556, 25.07, 33.333, 12.1, 8.4], values[0]);
        Assert.Equal([21.0, 25, 33, 12, 8], values[1]);
    }

    [Fact]
    public void Template_parse_keeps_positions_and_rejects_empty()
    {
        // @TAB separates columns and @END closes the template. An unknown name such as XYZ7 keeps
        // its position as Unknown with its number, BM1 and BM2 map to Label1 and Label2, and VA
        // numbers need not be consecutive.
        var template = WinftmTokenTemplate.Parse("@BLK@TAB@XYZ7@TAB@BM1@TAB@BM2@TAB@VA1@TAB@VA3@END");

        Assert.Equal(
        [
            new WinftmToken(WinftmTokenKind.BlockNo, 0),
            new WinftmToken(WinftmTokenKind.Unknown, 7),
            new WinftmToken(WinftmTokenKind.Label1, 1),
            new WinftmToken(WinftmTokenKind.Label2, 2),
            new WinftmToken(WinftmTokenKind.Reading, 1),
            new WinftmToken(WinftmTokenKind.Reading, 3),
        ], template.Columns);
        // LayerCount is 3, the highest VA index, although only two reading columns exist.
        Assert.Equal(3, template.LayerCount);
        // A template with no real columns, or only blanks, throws ArgumentException.
        Assert.Throws<ArgumentException>(() => WinftmTokenTemplate.Parse("@TAB@END"));
        Assert.Throws<ArgumentException>(() => WinftmTokenTemplate.Parse("  "));
    }

    [Fact]
    public void Line_parser_drops_lines_whose_field_count_differs()
    {
        var template = WinftmTokenTemplate.Parse("@BLK@TAB@VA1@TAB@VA2@END");

        // Too few or too many tab-separated fields, or non-numeric values, give null instead of a
        // partial reading.
        Assert.Null(WinftmLineParser.Parse("3\t20.5", template));
        Assert.Null(WinftmLineParser.Parse("3\t20.5\t21\t22", template));
        Assert.Null(WinftmLineParser.Parse("3\tx\ty", template));
        var reading = WinftmLineParser.Parse("3\t20.5\t21", template);
        Assert.Equal(3, reading!.BlockNo);
        Assert.Equal([20.5, 21], reading.Values);
    }
}
