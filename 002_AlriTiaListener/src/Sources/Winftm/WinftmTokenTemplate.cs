/*
 * Turns a WinFTM ASCII output template into an ordered list of typed columns. Parse scans for '@',
 * reads a name of letters and underscores, then an optional numeric index, and maps the name to a
 * column kind. TAB and END add nothing, and unrecognised names become Unknown columns. The
 * constructor then derives LayerCount from the reading columns. For example,
 * "@VA1@TAB@VA2@TAB@MW1@END" gives Reading 1, Reading 2 and Mean 1, with LayerCount 2.
 */
namespace AlriTia.Listener.Sources.Winftm;

/// <summary>
/// WinFTM Connection ASCII File 형식 템플릿 (<c>confiAsciiOutRead.txt</c>).
/// 각 행은 토큰 시퀀스로 정의되며, <c>@VA1..@VAn</c> 이 읽힘(reading) 셀이다.
/// <c>@</c> 토큰 이외의 문자는 무시한다.
/// </summary>
public sealed class WinftmTokenTemplate
{
    /// <summary>
    /// Recognised columns in template order; TAB and END markers produce no entry.
    /// </summary>
    public IReadOnlyList<WinftmToken> Columns { get; }

    public int LayerCount { get; }

    private WinftmTokenTemplate(IReadOnlyList<WinftmToken> columns)
    {
        Columns = columns;
        // Highest reading index rather than a count: "@VA1@VA3" gives 3, and a template with no
        // @VA token gives 0.
        LayerCount = columns.Where(c => c.Kind == WinftmTokenKind.Reading)
                            .Select(c => c.Index)
                            .DefaultIfEmpty(0)
                            .Max();
    }

    /// <summary>
    /// Throws ArgumentException for a blank template or one that yields no columns.
    /// </summary>
    public static WinftmTokenTemplate Parse(string template)
    {
        if (string.IsNullOrWhiteSpace(template))
        {
            throw new ArgumentException("템플릿이 비어 있습니다.", nameof(template));
        }

        var columns = new List<WinftmToken>();
        var i = 0;
        while (i < template.Length)
        {
            var ch = template[i];
            if (ch != '@')
            {
                i++;
                continue;
            }

            var start = i + 1;
            var j = start;
            // The name runs over letters and underscores, so "@S_2" yields name "S_" with index 2;
            // a bare '@' yields an empty name.
            while (j < template.Length && (char.IsLetter(template[j]) || template[j] == '_'))
            {
                j++;
            }
            var name = template[start..j];

            var numStart = j;
            while (j < template.Length && char.IsDigit(template[j]))
            {
                j++;
            }
            var numText = template[numStart..j];
            // Missing digits give index 0; a digit run beyond int range makes int.Parse throw
            // OverflowException.
            var index = numText.Length > 0 ? int.Parse(numText) : 0;
            // Scanning resumes right after the digits, and any separator that follows is skipped
            // by the non-'@' branch.
            i = j;

            // Matching is case-insensitive, so "@va1" is read the same as "@VA1".
            switch (name.ToUpperInvariant())
            {
                case "TAB":
                case "END":
                    break;
                case "VA":      columns.Add(new WinftmToken(WinftmTokenKind.Reading, index)); break;
                case "MW":      columns.Add(new WinftmToken(WinftmTokenKind.Mean, index)); break;
                case "S_":      columns.Add(new WinftmToken(WinftmTokenKind.StdDev, index)); break;
                case "MI":      columns.Add(new WinftmToken(WinftmTokenKind.Min, index)); break;
                case "MA":      columns.Add(new WinftmToken(WinftmTokenKind.Max, index)); break;
                case "NM":      columns.Add(new WinftmToken(WinftmTokenKind.Count, index)); break;
                case "BLK":     columns.Add(new WinftmToken(WinftmTokenKind.BlockNo, index)); break;
                case "NBR":     columns.Add(new WinftmToken(WinftmTokenKind.ReadingNo, index)); break;
                case "DAT":     columns.Add(new WinftmToken(WinftmTokenKind.Date, index)); break;
                case "TIM":     columns.Add(new WinftmToken(WinftmTokenKind.Time, index)); break;
                case "PRD":     columns.Add(new WinftmToken(WinftmTokenKind.ProductName, index)); break;
                case "PRN":     columns.Add(new WinftmToken(WinftmTokenKind.ProductNo, index)); break;
                case "LOT":     columns.Add(new WinftmToken(WinftmTokenKind.LotNo, index)); break;
                case "ANB":     columns.Add(new WinftmToken(WinftmTokenKind.OrderNo, index)); break;
                case "PRF":     columns.Add(new WinftmToken(WinftmTokenKind.Operator, index)); break;
                // BM is a remark (label) column: index 2 becomes Label2; any other index, including
                // none, becomes Label1.
                case "BM":      columns.Add(new WinftmToken(
                                    index == 2 ? WinftmTokenKind.Label2 : WinftmTokenKind.Label1,
                                    index)); break;
                // Unrecognised names, including the empty name of a lone '@', still take a column
                // so that later columns keep their positions.
                default:
                    columns.Add(new WinftmToken(WinftmTokenKind.Unknown, index));
                    break;
            }
        }

        // Unknown columns count here, so only a template with no '@' tokens or with only TAB/END
        // fails.
        if (columns.Count == 0)
        {
            throw new ArgumentException("템플릿에서 인식 가능한 토큰을 찾지 못했습니다.", nameof(template));
        }

        return new WinftmTokenTemplate(columns);
    }
}
