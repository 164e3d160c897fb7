using AlriTia.Contracts.Reports;

namespace AlriTia.Listener.OperatorState;

/// <summary>현재 선택된 품번 + LOT. 창이 갱신하고, 업로드 파이프라인이 읽는다.</summary>
public interface IOperatorContext
{
    PartSummary? SelectedPart { get; }
    string? CurrentLotNo { get; }

    event EventHandler? Changed;

    void Set(PartSummary? part, string? lotNo);
    void ForceNewSession();
    bool ConsumeStartNewSession();
}
