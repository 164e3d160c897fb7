namespace AlriTia.Listener.Watching;

/// <summary>업로드 진행 알림 통로. 워커가 Publish 하고 창이 Activity 를 구독한다.</summary>
public interface IUploadActivityFeed
{
    event EventHandler<UploadActivity>? Activity;

    void Publish(UploadActivity activity);
}

public enum UploadActivityStatus
{
    Started,
    Succeeded,
    Failed,
    Info,
}
