using System.Globalization;

namespace AlriTia.Listener.Tests;

/// <summary>WinFTM text lines in the source's default token order (PRN PRD LOT ANB PRF BM1 BM2 BLK NBR DAT TIM VA1..VA5).</summary>
internal static class TestFiles
{
    public static string Line(int reading, params double[] layers) =>
        string.Join('\t', new[] { "1001", "BRACKET-A", "L2401", "ORD-1", "KIM", "", "", "3", reading.ToString(), "2024-01-02", "10:00:00" }
            .Concat(layers.Select(v => v.ToString(CultureInfo.InvariantCulture))));
}
