namespace AlriTia.Listener.Sources;

/// <summary>측정 장비 한 종류의 파일 형식. 인박스 파일을 업로드용 페이로드로 파싱한다.</summary>
public interface IMeasurementSource
{
    string Key { get; }
    string DisplayName { get; }
    string FilePattern { get; }

    Task<MeasurementDumpPayload> ParseAsync(string absoluteFilePath, CancellationToken ct);
}

public interface IMeasurementSourceRegistry
{
    IReadOnlyList<IMeasurementSource> All { get; }

    IMeasurementSource? GetByKey(string key);
}
