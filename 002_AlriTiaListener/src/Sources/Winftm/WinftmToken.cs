namespace AlriTia.Listener.Sources.Winftm;

/// <summary>템플릿의 한 열. Index 는 @VA1 의 1 처럼 토큰 뒤 번호(없으면 0).</summary>
public sealed record WinftmToken(WinftmTokenKind Kind, int Index);

public enum WinftmTokenKind
{
    Unknown,
    Reading,
    Mean,
    StdDev,
    Min,
    Max,
    Count,
    BlockNo,
    ReadingNo,
    Date,
    Time,
    ProductName,
    ProductNo,
    LotNo,
    OrderNo,
    Operator,
    Label1,
    Label2,
}
