/*
 * Maps the fixed category keys of the variable measurement table to display labels. All fixes the
 * order the keys are listed in, and LabelOf looks a key up in Labels, returning the key unchanged
 * when it has no entry.
 */
namespace AlriTia.Contracts.Templates;

/// <summary>
/// Category keys for the variable measurement table.
/// </summary>
public static class MeasurementCategoryKeys
{
    public const string Visual = "Visual";
    public const string ThicknessUm = "ThicknessUm";
    public const string NickelPercent = "NickelPercent";
    public const string WhiteRust72h = "WhiteRust72h";
    public const string RedRust168h = "RedRust168h";

    public static string LabelOf(string key) => Labels.TryGetValue(key, out var v) ? v : key;

    /// <summary>
    /// This order differs from the declaration order: thickness comes first and visual third.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        ThicknessUm, NickelPercent, Visual, WhiteRust72h, RedRust168h
    ];

    public static readonly IReadOnlyDictionary<string, string> Labels =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [ThicknessUm] = "두께 (µm)",
            [NickelPercent] = "Ni 공석율 (%)",
            [Visual] = "외관",
            [WhiteRust72h] = "백청 (72h)",
            [RedRust168h] = "적청 (168h)",
        };
}
