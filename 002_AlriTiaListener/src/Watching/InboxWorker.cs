using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using AlriTia.Listener.Backend;
using AlriTia.Listener.OperatorState;
using AlriTia.Listener.Sources;

namespace AlriTia.Listener.Watching;

/// <summary>
/// 측정 장비 인박스 모니터 BackgroundService. 등록된 각 <see cref="MeasurementSourceSettings"/>
/// 별로 FileSystemWatcher를 띄우고, 패턴에 일치하는 파일이 생성되면:
///   등록된 <see cref="IMeasurementSource"/>로 파싱 → <see cref="BackendClient"/>로 업로드
///   → 결과에 따라 processed/ 또는 failed/로 파일 이동.
/// </summary>
public sealed class InboxWorker : BackgroundService
{
    private readonly ListenerSettings _settings;
    private readonly IMeasurementSourceRegistry _registry;
    private readonly IOperatorContext _operatorContext;
    private readonly IUploadActivityFeed _activityFeed;
    private readonly BackendClient _client;
    private readonly ILogger<InboxWorker> _log;
    private readonly Channel<PendingFile> _queue;
    private readonly List<FileSystemWatcher> _watchers = new();

    public InboxWorker(
        IOptions<ListenerSettings> options,
        IMeasurementSourceRegistry registry,
        IOperatorContext operatorContext,
        IUploadActivityFeed activityFeed,
        BackendClient client,
        ILogger<InboxWorker> logger)
    {
        _settings = options.Value;
        _registry = registry;
        _operatorContext = operatorContext;
        _activityFeed = activityFeed;
        _client = client;
        _log = logger;
        // Bounded at 256 items; because TryWrite is used in OnTrigger, a full queue drops the
        // trigger with a warning instead of waiting, and the file stays in the inbox until the
        // next restart scan.
        _queue = Channel.CreateBounded<PendingFile>(new BoundedChannelOptions(256)
        {
            FullMode = BoundedChannelFullMode.Wait,
        });
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        StartWatchers();

        try
        {
            await foreach (var pending in _queue.Reader.ReadAllAsync(stoppingToken))
            {
                await ProcessAsync(pending, stoppingToken);
            }
        }
        finally
        {
            // Watchers are disposed only after the read loop ends, so no triggers arrive while the
            // worker is tearing down. Exceptions are swallowed so one bad watcher does not stop
            // the others.
            foreach (var w in _watchers)
            {
                try
                {
                    w.EnableRaisingEvents = false;
                    w.Dispose();
                }
                catch
                {
                }
            }
        }
    }

    private void StartWatchers()
    {
        foreach (var cfg in _settings.Sources)
        {
            if (string.IsNullOrWhiteSpace(cfg.Key))
            {
                continue;
            }

            var source = _registry.GetByKey(cfg.Key);
            if (source is null)
            {
                _log.LogWarning("등록된 IMeasurementSource가 없는 키: {Key}", cfg.Key);
                continue;
            }

            var dir = cfg.ResolvedInboxPath;
            try
            {
                Directory.CreateDirectory(dir);
                Directory.CreateDirectory(cfg.ResolvedProcessedPath);
                Directory.CreateDirectory(cfg.ResolvedFailedPath);
            }
            catch (Exception ex)
            {
                _log.LogError(ex, "{Key} 인박스 디렉토리 생성 실패: {Path}", cfg.Key, dir);
                continue;
            }

            // 핸드셰이크 모드(HandshakeMarkerName 설정 시): 측정기가 "작성 완료"를 알리는 설정 파일
            // (예: 4006.ini)이 생기면 처리를 시작한다. 데이터 파일 형태와 무관하게 마커
            // 이름만 지정해 두면 된다. 마커가 가리키는 측정 기록은 마커와 한 디렉토리에서
            // 데이터 파일 패턴으로 찾는다.
            var hasHandshakeMarker = !string.IsNullOrWhiteSpace(cfg.HandshakeMarkerName);
            // In handshake mode the watcher sees only the marker name, so data files alone never
            // trigger processing.
            var watchFilter = hasHandshakeMarker ? cfg.HandshakeMarkerName! : source.FilePattern;
            var watcher = new FileSystemWatcher(dir, watchFilter)
            {
                IncludeSubdirectories = false,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                EnableRaisingEvents = true,
            };
            // These handlers run on watcher threads, while ProcessAsync runs on the worker loop;
            // the channel is the only hand-off between them.
            watcher.Created += (_, e) => OnTrigger(cfg, source, e.FullPath);
            // A rename into the watched name counts as a new arrival, which covers instruments
            // that write a temporary name and then rename it.
            watcher.Renamed += (_, e) => OnTrigger(cfg, source, e.FullPath);
            _watchers.Add(watcher);
            _log.LogInformation("{Key} 인박스 감시 시작: {Path} (트리거={Watch}, 데이터 패턴={Pattern})",
                cfg.Key, dir, watchFilter, source.FilePattern);

            // 기동 시 이미 쌓여 있는 파일 처리(재시작 후 누락 방지).
            if (hasHandshakeMarker)
            {
                var marker = Path.Combine(dir, cfg.HandshakeMarkerName!);
                if (File.Exists(marker))
                {
                    OnTrigger(cfg, source, marker);
                }
            }
            else
            {
                // Startup scan: files left over from before a restart are queued the same way as
                // fresh arrivals, subject to the same queue limit.
                foreach (var existing in Directory.EnumerateFiles(dir, source.FilePattern))
                {
                    OnTrigger(cfg, source, existing);
                }
            }
        }
    }

    private void OnTrigger(MeasurementSourceSettings cfg, IMeasurementSource source, string triggerPath)
    {
        string dataPath;
        string? markerPath = null;
        if (!string.IsNullOrWhiteSpace(cfg.HandshakeMarkerName))
        {
            markerPath = triggerPath;
            var resolved = ResolveDataPairForMarker(cfg, source, triggerPath);
            if (resolved is null)
            {
                _log.LogWarning("{Key} 마커 발생했으나 짝이 되는 데이터 파일을 찾지 못함: {Marker}", cfg.Key, triggerPath);
                // The marker is removed even when no data file is found, so an orphan marker does
                // not re-trigger at the next restart.
                TryDelete(markerPath);
                return;
            }
            dataPath = resolved;
        }
        else
        {
            dataPath = triggerPath;
        }

        var item = new PendingFile(cfg, source, dataPath, markerPath);
        if (!_queue.Writer.TryWrite(item))
        {
            _log.LogWarning("큐가 가득 찼습니다: {Path}", dataPath);
        }
    }

    /// <summary>
    /// 핸드셰이크 마커(예: 4005.ini)가 생기면, 같은 인박스 안에서 측정 데이터 파일(.lnn 등 패턴)
    /// 중 마커 파일이 아닌 가장 최신 파일을 짝으로 본다 — 검사 1건당 "기록(.lnn) → 마커(.ini)" 순서로
    /// 생긴다는 가정. 데이터 파일이 아직 디스크에 안 내려왔거나 이미 처리돼 이동된
    /// 경우엔 null을 반환해 호출 측이 마커만 정리한다.
    /// </summary>
    private static string? ResolveDataPairForMarker(MeasurementSourceSettings cfg, IMeasurementSource source, string markerPath)
    {
        var dir = Path.GetDirectoryName(markerPath) ?? cfg.ResolvedInboxPath;
        var marker = Path.GetFileName(markerPath);
        // Only the newest file by LastWriteTimeUtc is paired; if two data files arrive before one
        // marker, the older one is never uploaded by this marker and waits for a later trigger or
        // restart.
        return Directory.EnumerateFiles(dir, source.FilePattern)
            .Where(p => !string.Equals(Path.GetFileName(p), marker, StringComparison.OrdinalIgnoreCase))
            .Select(p => new FileInfo(p))
            .OrderByDescending(fi => fi.LastWriteTimeUtc)
            .FirstOrDefault()
            ?.FullName;
    }

    private async Task ProcessAsync(PendingFile pending, CancellationToken ct)
    {
        var fileName = Path.GetFileName(pending.DataPath);
        string? summary = null;
        var startNewSession = false;
        try
        {
            // The debounce delay runs before every file, so a burst of N files costs at least N
            // times DebounceMilliseconds, since items are processed one at a time.
            await Task.Delay(_settings.DebounceMilliseconds, ct);
            await WaitForFileReadyAsync(pending.DataPath, ct);

            var payload = await pending.Source.ParseAsync(pending.DataPath, ct);

            // 업로드용으로 원본 파일을 연다.
            await using var fs = File.OpenRead(pending.DataPath);
            var partId = _operatorContext.SelectedPart?.Id;
            // 조작자 확인(LOT)이 비어 있으면 파일에 기입된 참고값(LotHint)으로 대체한다.
            var lotNo = _operatorContext.CurrentLotNo ?? payload.LotHint;
            // Consumed before the upload; if the upload fails or throws, the finally below hands the
            // new-session request back, so the next measurement still starts the new session.
            startNewSession = _operatorContext.ConsumeStartNewSession();
            summary = BuildMeasurementSummary(payload, _operatorContext.SelectedPart?.PartNo, lotNo);
            var result = await _client.UploadDumpAsync(payload, fs, partId, lotNo, startNewSession, ct);
            if (result.Success) startNewSession = false;
            var targetDir = result.Success ? pending.Settings.ResolvedProcessedPath : pending.Settings.ResolvedFailedPath;

            // 스트림을 먼저 명시적으로 닫고 이동한다.
            fs.Close();
            MoveToFolder(pending.DataPath, targetDir);

            if (pending.MarkerPath is not null)
            {
                TryDelete(pending.MarkerPath);
            }

            // 작업 로그 메시지: 측정 요약에 자동보고서 결과(판정·PDF 파일명)나 미생성 사유를 덧붙인다.
            // 실패면 오류 메시지 뒤에 요약을 붙인다.
            var activityMessage = summary;
            // On success the message is summary, then either the report verdict and file name or
            // the skip reason; with neither, it is the summary alone.
            if (result.Success)
            {
                var ar = result.AutoReport;
                if (ar is not null)
                {
                    var verdictTag = string.IsNullOrWhiteSpace(ar.Verdict) ? "" : $"[{ar.Verdict}] ";
                    activityMessage = $"{summary} · {verdictTag}보고서 {ar.FileName}";
                }
                else if (!string.IsNullOrWhiteSpace(result.SkipReason))
                {
                    activityMessage = $"{summary} · ⚠ 보고서 미생성: {result.SkipReason}";
                }
            }
            else
            {
                activityMessage = string.IsNullOrEmpty(summary) ? result.Error : $"{result.Error} · {summary}";
            }
            _activityFeed.Publish(new UploadActivity(
                DateTimeOffset.UtcNow,
                pending.Source.Key,
                fileName,
                result.Success ? UploadActivityStatus.Succeeded : UploadActivityStatus.Failed,
                activityMessage));
        }
        catch (OperationCanceledException)
        {
            // 정상 종료. 파일은 인박스에 그대로 남는다.
            throw;
        }
        catch (Exception ex)
        {
            _log.LogError(ex, "{Path} 처리 중 예외", pending.DataPath);
            try
            {
                // The move runs on its own try so a second failure does not hide the original
                // error from the activity feed.
                MoveToFolder(pending.DataPath, pending.Settings.ResolvedFailedPath);
            }
            catch
            {
                // 이동 실패는 무시하고 인박스에 그대로 둔다.
            }
            if (pending.MarkerPath is not null)
            {
                TryDelete(pending.MarkerPath);
            }
            var message = string.IsNullOrEmpty(summary) ? ex.Message : $"{ex.Message} · {summary}";
            _activityFeed.Publish(new UploadActivity(
                DateTimeOffset.UtcNow,
                pending.Source.Key,
                fileName,
                UploadActivityStatus.Failed,
                message));
        }
        finally
        {
            // 업로드가 성공하지 못했으면 새 세션 요청을 되돌린다.
            if (startNewSession) _operatorContext.ForceNewSession();
        }
    }

    /// <summary>
    /// 파서가 <see cref="MeasurementDumpPayload.ParsedJson"/>에 구조화한 검사 메타에서
    /// 기종·LOT·블록·측정 요약을 만든다.
    /// JSON을 읽지 못하면 조작자 기종으로 최소 요약만 한다.
    /// </summary>
    private static string BuildMeasurementSummary(
        MeasurementDumpPayload payload, string? operatorPartNo, string? operatorLot)
    {
        try
        {
            using var doc = JsonDocument.Parse(payload.ParsedJson);
            var root = doc.RootElement;

            // Priority for the product label: operator part number, then JSON productName, then
            // PartHint, then the "미배정" literal.
            var product = operatorPartNo ?? (root.TryGetProperty("productName", out var p) && p.ValueKind == JsonValueKind.String
                ? p.GetString()
                : null) ?? payload.PartHint ?? "미배정";
            var lot = operatorLot ?? (root.TryGetProperty("lotNo", out var l) && l.ValueKind == JsonValueKind.String
                ? l.GetString()
                : null) ?? payload.LotHint;
            int? block = root.TryGetProperty("blockNo", out var b) && b.ValueKind == JsonValueKind.Number
                ? b.GetInt32()
                : null;
            string? time = null;
            if (root.TryGetProperty("measuredAt", out var t)
                && t.ValueKind == JsonValueKind.String
                && DateTimeOffset.TryParse(t.GetString(), out var measuredAt))
            {
                time = measuredAt.ToLocalTime().ToString("HH:mm:ss");
            }

            // 레이어별 측정치 묶기(N행 × 레이어별 측정개수).
            // - 측정치 5개 이하: 원소 순서대로 "/" 구분해 나열("L1(3): 20.56/25.07/33.33")
            // - 측정치 6개 이상: 평균·범위만 표시("L6(12): 평균 18.42 (범위 14.02~21.55)")
            var groups = new SortedDictionary<int, List<double>>();
            if (root.TryGetProperty("readings", out var readings) && readings.ValueKind == JsonValueKind.Array)
            {
                foreach (var reading in readings.EnumerateArray())
                {
                    if (reading.ValueKind != JsonValueKind.Object
                        || !reading.TryGetProperty("Values", out var values)
                        || values.ValueKind != JsonValueKind.Array)
                    {
                        continue;
                    }
                    // Layers are numbered by position inside each reading's Values, starting at 1.
                    // Non-numeric entries still advance the index, so a later value keeps its
                    // layer number.
                    var layer = 1;
                    foreach (var v in values.EnumerateArray())
                    {
                        if (v.ValueKind == JsonValueKind.Number)
                        {
                            if (!groups.TryGetValue(layer, out var list))
                            {
                                list = new List<double>();
                                groups[layer] = list;
                            }
                            list.Add(v.GetDouble());
                        }
                        layer++;
                    }
                }
            }

            var parts = new List<string> { product };
            if (!string.IsNullOrWhiteSpace(lot))
            {
                parts.Add($"LOT {lot}");
            }
            if (block is > 0)
            {
                parts.Add($"블록 {block}");
            }
            // readingCount is shown only when no numeric values could be grouped.
            if (groups.Count == 0)
            {
                if (root.TryGetProperty("readingCount", out var rc) && rc.ValueKind == JsonValueKind.Number)
                {
                    parts.Add($"측정 {rc.GetInt32()}건");
                }
            }
            else
            {
                foreach (var (layer, values) in groups)
                {
                    parts.Add(FormatLayerValues(layer, values));
                }
            }
            if (time is not null)
            {
                parts.Add(time);
            }
            return string.Join(" · ", parts);
        }
        catch
        {
            // Any JSON or formatting failure falls back to this one-line summary rather than
            // failing the upload.
            return operatorPartNo is null ? "측정 1건" : $"{operatorPartNo} · 측정 1건";
        }
    }

    /// <summary>레이어 한 줄 표시. 측정치 5개 이하는 전부, 그 이상은 평균·범위만.</summary>
    private static string FormatLayerValues(int layerIndex, List<double> values)
    {
        if (values.Count == 0)
        {
            return $"L{layerIndex}(0)";
        }
        // Example: three values 20.556, 25.07, 33.333 give "L1(3): 20.56/25.07/33.33".
        if (values.Count <= 5)
        {
            // Invariant culture keeps "." as the decimal point. The average and range lines below
            // use the current culture instead.
            string FormatValue(double v) => v.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            var joined = string.Join("/", values.Select(FormatValue));
            return $"L{layerIndex}({values.Count}): {joined}";
        }
        var avg = values.Average();
        var min = values.Min();
        var max = values.Max();
        return $"L{layerIndex}({values.Count}): 평균 {avg:0.00} (범위 {min:0.00}~{max:0.00})";
    }

    // 측정기가 파일을 쓰는 도중에 watcher가 잡을 수도 있으므로, 잠금이 풀릴 때까지 짧게 재시도.
    private static async Task WaitForFileReadyAsync(string path, CancellationToken ct)
    {
        const int maxAttempts = 10;
        for (var attempt = 0; attempt < maxAttempts; attempt++)
        {
            try
            {
                await using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                return;
            }
            catch (IOException)
            {
                await Task.Delay(200, ct);
            }
        }
    }

    /// <summary>
    /// <paramref name="targetDir"/>로 파일을 옮긴다(processed/ 또는 failed/).
    /// 이름 충돌 방지를 위해 UTC 타임스탬프를 붙인다.
    /// </summary>
    private static void MoveToFolder(string path, string targetDir)
    {
        // A file already gone, moved or deleted elsewhere, is skipped without error.
        if (!File.Exists(path))
        {
            return;
        }
        Directory.CreateDirectory(targetDir);
        // The timestamp has one-second resolution, and overwrite is false, so two same-named files
        // moved within one second make File.Move throw. Example: a.lnn moved at 2024-05-01
        // 03:04:05 UTC becomes a_20240501030405.lnn.
        var name = $"{Path.GetFileNameWithoutExtension(path)}_{DateTime.UtcNow:yyyyMMddHHmmss}{Path.GetExtension(path)}";
        var dst = Path.Combine(targetDir, name);
        File.Move(path, dst, overwrite: false);
    }

    private static void TryDelete(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
        }
    }

    private sealed record PendingFile(MeasurementSourceSettings Settings, IMeasurementSource Source, string DataPath, string? MarkerPath);
}

public sealed class UploadActivityFeed : IUploadActivityFeed
{
    public event EventHandler<UploadActivity>? Activity;

    public void Publish(UploadActivity activity)
    {
        // Handlers run synchronously on the worker's thread; UI subscribers must marshal to the
        // dispatcher themselves.
        Activity?.Invoke(this, activity);
    }
}
