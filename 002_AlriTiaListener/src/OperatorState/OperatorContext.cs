using AlriTia.Contracts.Reports;

namespace AlriTia.Listener.OperatorState;

/// <summary>
/// 현재 선택된 품번 + LOT 정보. 메인 창의 부품 선택이 갱신하고, 업로드 파이프라인이 읽는다.
/// <para>
/// 파트가 변경되면 <see cref="ConsumeStartNewSession"/>가 <c>true</c>를 반환해
/// 다음 업로드가 새 세션을 만들도록 신호한다. 한 번 소비하면 다시 false.
/// </para>
/// </summary>
public sealed class OperatorContext : IOperatorContext
{
    private readonly object _gate = new();
    private PartSummary? _part;
    private string? _lot;
    private bool _startNewSession;

    public PartSummary? SelectedPart
    {
        get { lock (_gate) return _part; }
    }

    public string? CurrentLotNo
    {
        get { lock (_gate) return _lot; }
    }

    public event EventHandler? Changed;

    /// <summary>
    /// <paramref name="lotNo"/>이 null/공백이면 LOT를 지우고, 값이 있으면 설정한다.
    /// 파트가 바뀌면 다음 업로드가 새 세션을 시작하도록 신호한다.
    /// </summary>
    public void Set(PartSummary? part, string? lotNo)
    {
        lock (_gate)
        {
            // Comparison is by Id, so setting the same part again (or null over null) leaves the
            // new-session flag unchanged; null to a part or back counts as a change.
            var partChanged = part?.Id != _part?.Id;
            _part = part;
            _lot = string.IsNullOrWhiteSpace(lotNo) ? null : lotNo.Trim();
            // The flag is only raised here, never cleared; only ConsumeStartNewSession resets it,
            // so a part change survives until an upload reads it.
            if (partChanged) _startNewSession = true;
        }
        // Changed is raised outside the lock so handlers that read SelectedPart or CurrentLotNo
        // cannot deadlock on _gate.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>운영자가 "세션 끊기" 버튼을 눌렀을 때 — 다음 업로드가 세션을 새로 만든다.</summary>
    public void ForceNewSession()
    {
        lock (_gate) _startNewSession = true;
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>다음 업로드가 호출했을 때 true 반환 — 플래그 초기화.</summary>
    public bool ConsumeStartNewSession()
    {
        lock (_gate)
        {
            // Test and reset happen under one lock so two concurrent uploads cannot both see true;
            // exactly one starts the new session.
            if (!_startNewSession) return false;
            _startNewSession = false;
            return true;
        }
    }
}
