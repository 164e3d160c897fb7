/*
 * Holds the known photo role keys, their listing order in All and a display label for each in
 * Labels, which LabelOf reads, falling back to the key itself.
 */
using System.Collections.Generic;

namespace AlriTia.Contracts.Templates;

/// <summary>
/// Well-known keys for <c>PhotoPlaceholder.Role</c>.
/// </summary>
public static class PhotoRoles
{
    public const string Before = "before";
    public const string After72h = "after_72h";
    public const string After168h = "after_168h";
    public const string Specimen = "specimen";
    public const string Reference = "reference";

    /// <summary>
    /// Lookup is ordinal and case-sensitive, so "After_72h" misses and comes back as given; a null
    /// key throws from the dictionary.
    /// </summary>
    public static string LabelOf(string key) => Labels.TryGetValue(key, out var v) ? v : key;

    public static readonly IReadOnlyList<string> All = [Before, After72h, After168h, Specimen, Reference];

    public static readonly IReadOnlyDictionary<string, string> Labels =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [Before] = "시험 전",
            [After72h] = "72시간 후",
            [After168h] = "168시간 후",
            [Specimen] = "시편",
            [Reference] = "참고 사진",
        };
}
