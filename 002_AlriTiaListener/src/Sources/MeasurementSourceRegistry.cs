/*
 * Indexes the injected measurement sources by Key, ignoring case, for lookup by name or for
 * listing all of them.
 */
namespace AlriTia.Listener.Sources;

public sealed class MeasurementSourceRegistry : IMeasurementSourceRegistry
{
    private readonly Dictionary<string, IMeasurementSource> _byKey;

    public MeasurementSourceRegistry(IEnumerable<IMeasurementSource> sources)
    {
        // Keys that differ only by case count as duplicates here, which makes ToDictionary throw.
        _byKey = sources.ToDictionary(s => s.Key, s => s, StringComparer.OrdinalIgnoreCase);
    }

    public IReadOnlyList<IMeasurementSource> All => _byKey.Values.ToArray();

    public IMeasurementSource? GetByKey(string key)
        => _byKey.TryGetValue(key, out var s) ? s : null;
}
