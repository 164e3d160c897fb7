/*
 * Runs the whole host against a temporary inbox to check the worker end to end. The worker uploads
 * a WinFTM file with the operator's part and LOT and moves the file to processed or failed under a
 * timestamped name. It then publishes an activity whose message combines the reading summary with
 * the server's answer. Each test writes files, starts the host, waits for the first activity and
 * stops the host; Dispose deletes the temp folder.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using AlriTia.Contracts.Reports;
using AlriTia.Listener.Auth;
using AlriTia.Listener.OperatorState;
using AlriTia.Listener.Watching;

namespace AlriTia.Listener.Tests;

public sealed class InboxUploadTests : IDisposable
{
    private static readonly PartSummary Part = new(Guid.NewGuid(), "P-100", "브래킷", "현대", "ZnNi", "");
    /// <summary>
    /// Expected reading summary for the two lines WriteMeasurement writes; part and LOT come from
    /// the operator's choice (P-100, L9), not from the file's own fields.
    /// </summary>
    private const string Summary =
        "P-100 · LOT L9 · 블록 3 · L1(2): 20.56/21.00 · L2(2): 25.07/25.00 · L3(2): 33.33/33.00 · L4(2): 12.10/12.00 · L5(2): 8.40/8.00 · 10:00:00";

    private readonly string _root = Directory.CreateTempSubdirectory("alritia-inbox-").FullName;
    private readonly RecordingHandler _handler = new();
    private IOperatorContext? _context;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    private string Inbox => Path.Combine(_root, "inbox");

    /// <summary>
    /// Two tab-separated readings for block 3; the file's product and LOT fields (BRACKET-A, L2401)
    /// differ from the operator's choice so tests can show which one is used.
    /// </summary>
    private void WriteMeasurement(string name) =>
        File.WriteAllLines(Path.Combine(Directory.CreateDirectory(Inbox).FullName, name),
            [TestFiles.Line(1, 20.556, 25.07, 33.333, 12.1, 8.4), TestFiles.Line(2, 21, 25, 33, 12, 8)]);

    /// <summary>Starts the host, runs <paramref name="afterStart"/>, and returns the first finished upload's activity.</summary>
    private async Task<UploadActivity> RunUntilActivityAsync(bool signedIn = true, string? marker = null, Action? afterStart = null)
    {
        using var host = ListenerTestHost.Build(_root, _handler, marker);
        if (signedIn)
        {
            host.Services.GetRequiredService<IAuthSession>().Apply(new AuthSessionState(
                "access-1", "refresh-1", DateTimeOffset.UtcNow.AddHours(1), Guid.NewGuid(), "kim@example.com", "김측정", Guid.NewGuid(), "알리티아"));
        }
        _context = host.Services.GetRequiredService<IOperatorContext>();
        // Choosing a part on a fresh context also requests a new session, which the uploads below
        // send as startNewSession=true.
        _context.Set(Part, "L9");
        // Continuations run asynchronously so the worker's Publish call is not held up by the test
        // resuming on the worker's thread.
        var done = new TaskCompletionSource<UploadActivity>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Subscribed before StartAsync so an upload that finishes at once is not missed;
        // TrySetResult keeps only the first activity raised.
        host.Services.GetRequiredService<IUploadActivityFeed>().Activity += (_, a) => done.TrySetResult(a);

        await host.StartAsync();
        // afterStart runs after StartAsync returns; the handshake test uses it to drop the marker
        // file.
        afterStart?.Invoke();
        // The 15-second bound makes a missing activity fail with a TimeoutException instead of
        // hanging the run.
        var activity = await done.Task.WaitAsync(TimeSpan.FromSeconds(15));
        await host.StopAsync();
        return activity;
    }

    private string SingleMoved(string folder)
    {
        // Exactly one file in the target folder and an empty inbox show the file was moved, not
        // copied.
        var file = Assert.Single(Directory.GetFiles(Path.Combine(_root, folder)));
        Assert.Empty(Directory.GetFiles(Inbox));
        return Path.GetFileName(file);
    }

    /// <summary>
    /// Each response body is paired with the tail it should add: a report file name, a verdict in
    /// brackets only when the verdict is not empty, a skip warning, or nothing for an empty object.
    /// </summary>
    [Theory]
    [InlineData("""{"autoReport":{"fileName":"P-100_L9_1.pdf","verdict":"","downloadUrl":""}}""", " · 보고서 P-100_L9_1.pdf")]
    [InlineData("""{"autoReport":{"fileName":"r.pdf","verdict":"합격"}}""", " · [합격] 보고서 r.pdf")]
    [InlineData("""{"autoReportSkipReason":"기본 양식 없음"}""", " · ⚠ 보고서 미생성: 기본 양식 없음")]
    [InlineData("{}", "")]
    public async Task File_left_in_inbox_is_uploaded_moved_to_processed_and_listed(string responseBody, string messageTail)
    {
        WriteMeasurement("block3.txt");
        _handler.Respond = _ => (HttpStatusCode.OK, responseBody);

        var activity = await RunUntilActivityAsync();

        Assert.Equal(UploadActivityStatus.Succeeded, activity.Status);
        Assert.Equal(("winftm", "block3.txt"), (activity.SourceKey, activity.FileName));
        Assert.Equal(Summary + messageTail, activity.Message);
        var request = Assert.Single(_handler.Requests);
        Assert.Equal(("/api/v1/measurement-dumps", "access-1"), (request.Path, request.Bearer));
        Assert.Equal("winftm", request.Fields["sourceKey"]);
        Assert.Equal(Part.Id.ToString(), request.Fields["partId"]);
        Assert.Equal("L9", request.Fields["lotNo"]);
        // True because the part was just chosen and no earlier upload consumed that new-session
        // request.
        Assert.Equal("true", request.Fields["startNewSession"]);
        Assert.Equal(2, JsonDocument.Parse(request.Fields["metadata"]).RootElement.GetProperty("readingCount").GetInt32());
        // The file field carries the raw text, which contains the file's product name.
        Assert.Contains("BRACKET-A", request.Fields["file"]);
        // The moved name is the original stem followed by 14 digits and the original extension.
        Assert.Matches(@"^block3_\d{14}\.txt$", SingleMoved("processed"));
    }

    /// <summary>
    /// A 500 with no body reports the status line. A 402 uses the server's message when present and
    /// a fixed subscription text otherwise. A signed-out run fails before any request is sent. On
    /// failure the reason comes before the summary.
    /// </summary>
    [Theory]
    [InlineData(true, 500, "", "500 Internal Server Error · ")]
    [InlineData(true, 402, """{"message":"구독이 필요합니다."}""", "구독이 필요합니다. · ")]
    [InlineData(true, 402, "", "구독이 만료되어 업로드할 수 없습니다. 결제 후 다시 이용할 수 있습니다. · ")]
    [InlineData(false, 200, "{}", "로그인이 필요합니다. · ")]
    public async Task Failed_upload_moves_the_file_to_failed_with_the_reason(bool signedIn, int status, string body, string messageHead)
    {
        WriteMeasurement("block3.txt");
        _handler.Respond = _ => ((HttpStatusCode)status, body);

        var activity = await RunUntilActivityAsync(signedIn);

        Assert.Equal(UploadActivityStatus.Failed, activity.Status);
        Assert.Equal(messageHead + Summary, activity.Message);
        // No request is made when no one is signed in.
        Assert.Equal(signedIn ? 1 : 0, _handler.Requests.Count);
        Assert.Matches(@"^block3_\d{14}\.txt$", SingleMoved("failed"));
        // The part change's new-session request is kept for the next upload.
        Assert.True(_context!.ConsumeStartNewSession());
    }

    /// <summary>
    /// With a marker configured, only the newest data file by write time is uploaded; old.txt is
    /// backdated 5 minutes so new.txt is chosen and old.txt stays in the inbox.
    /// </summary>
    [Fact]
    public async Task Handshake_marker_uploads_the_newest_data_file_and_is_deleted()
    {
        WriteMeasurement("old.txt");
        File.SetLastWriteTimeUtc(Path.Combine(Inbox, "old.txt"), DateTime.UtcNow.AddMinutes(-5));
        WriteMeasurement("new.txt");

        // The marker is written after the host starts, so its arrival is what triggers the upload.
        var activity = await RunUntilActivityAsync(marker: "4005.ini",
            afterStart: () => File.WriteAllText(Path.Combine(Inbox, "4005.ini"), "done"));

        Assert.Equal((UploadActivityStatus.Succeeded, "new.txt"), (activity.Status, activity.FileName));
        Assert.Single(_handler.Requests);
        // The marker file is gone from the inbox and the older file is left untouched.
        Assert.Equal(["old.txt"], Directory.GetFiles(Inbox).Select(Path.GetFileName));
        Assert.Matches(@"^new_\d{14}\.txt$", Path.GetFileName(Assert.Single(Directory.GetFiles(Path.Combine(_root, "processed")))));
    }
}
