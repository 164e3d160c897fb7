using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;
using AlriTia.Listener.Autostart;
using AlriTia.Listener.Auth;
using AlriTia.Contracts.Reports;
using AlriTia.Listener.Backend;
using AlriTia.Listener.OperatorState;
using AlriTia.Listener.Watching;

namespace AlriTia.Listener.Views;

public partial class MainWindow : Window
{
    private readonly IAuthSession _session;
    private readonly BackendClient _client;
    private readonly IOperatorContext _operatorContext;
    private readonly IUploadActivityFeed _activityFeed;
    private readonly AutostartManager _autostart;
    private readonly System.Collections.ObjectModel.ObservableCollection<PartChoice> _parts = new();
    private readonly System.Collections.ObjectModel.ObservableCollection<ActivityRow> _activity = new();

    public MainWindow(
        IAuthSession session,
        BackendClient client,
        IOperatorContext operatorContext,
        IUploadActivityFeed activityFeed,
        AutostartManager autostart)
    {
        _session = session;
        _client = client;
        _operatorContext = operatorContext;
        _activityFeed = activityFeed;
        _autostart = autostart;
        InitializeComponent();

        PartCombo.ItemsSource = _parts;
        // 편집형 콤보의 텍스트 변경(TextChanged)을 잡아 ICollectionView.Filter 를 적용한다.
        PartCombo.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(OnPartComboTextChanged));
        ActivityList.ItemsSource = _activity;
        UserText.Text = $"{session.DisplayName} · {session.TenantName}";
        AutostartCheck.IsChecked = _autostart.IsEnabled;
        StatusBar.Text = $"백엔드: {_client.BackendUrl}";
        _activityFeed.Activity += OnActivity;
        _operatorContext.Changed += OnOperatorContextChanged;

        Loaded += async (_, _) => await ReloadPartsAsync();
    }

    private Guid? _lastSeenPartId;
    // 연속 측정(같은 부품) 때 가로 N행으로 합쳐진 '현재 세션' 카드. 부품이 바뀌면 리셋.
    private ActivityRow? _currentSessionRow;
    private int _currentSessionCount;

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // Hide instead of close so tray keeps posting.
        e.Cancel = true;
        Hide();
    }

    private async Task ReloadPartsAsync()
    {
        StatusBar.Text = "부품 목록 조회 중...";
        try
        {
            // 콤보 맨 위에는 미배정(null) 항목을 둔다.
            var serverParts = await _client.ListPartsAsync(CancellationToken.None);
            // The list is cleared only after the fetch succeeds, so a failed refresh keeps the
            // previous parts.
            _parts.Clear();
            _parts.Add(new PartChoice(null, "(선택 안 함 — 미배정으로 업로드)"));
            // A null customer sorts as an empty string, so parts without a customer come first.
            foreach (var p in serverParts.OrderBy(x => x.Customer ?? string.Empty).ThenBy(x => x.PartNo))
            {
                _parts.Add(new PartChoice(p, FormatPartDisplay(p)));
            }
            // Clear dropped the selection, so selecting index 0 raises SelectionChanged and sets
            // the operator context to unassigned. Every refresh therefore resets the chosen part.
            PartCombo.SelectedIndex = 0;
            StatusBar.Text = $"부품 {serverParts.Count}건 로드 · 백엔드 {_client.BackendUrl}";
        }
        catch (Exception ex)
        {
            StatusBar.Text = $"부품 조회 실패: {ex.Message}";
        }
    }

    private void OnPartChanged(object sender, SelectionChangedEventArgs e)
    {
        if (PartCombo.SelectedItem is PartChoice choice)
        {
            // 콤보에서 부품을 고르는 건 수동 세션 시작 — 스캐너 조작이 아니므로 LOT는 비운다.
            _operatorContext.Set(choice.Part, null);
        }
    }

    // —— 부품 검색: 입력 필터 ——
    // ComboBox.IsTextSearchEnabled 는 keystroke 마다 prefix 매칭으로 SelectedItem 을 바꿔 사용자 입력과 충돌하므로
    // 꺼 두고 ICollectionView.Filter 만 수동 제어한다. (표시 문자열의 customer / partNo / partName 모두 CONTAINS.)
    private void OnPartComboTextChanged(object sender, TextChangedEventArgs e)
    {
        var view = System.Windows.Data.CollectionViewSource.GetDefaultView(PartCombo.ItemsSource);
        if (view is null) return;

        var text = PartCombo.Text ?? string.Empty;
        // 방금 콤보에서 고른 결과 텍스트로 인한 재진입 TextChanged → 필터 리셋(전체 표시).
        if (PartCombo.SelectedItem is PartChoice chosen && chosen.Display == text)
        {
            view.Filter = null;
            return;
        }
        // 비우면 필터 해제 = 전체(미선택 포함) 표시 → 취소/지우기 시 원래대로 돌아옴.
        if (string.IsNullOrWhiteSpace(text))
        {
            view.Filter = null;
        }
        else
        {
            // The text is captured per keystroke. The unassigned entry stays visible only when the
            // typed text occurs in its own display string.
            view.Filter = obj => obj is PartChoice pc && pc.Display.Contains(text, StringComparison.OrdinalIgnoreCase);
        }

        // 타이핑 중에는 드롭다운을 열어 둔다.
        if (!PartCombo.IsDropDownOpen)
        {
            PartCombo.IsDropDownOpen = true;
        }
    }

    // 토글(우측 화살표) 등을 누르면 필터를 해제해 항상 전체 목록('(선택 안 함)' 포함)을 보여준다.
    private void OnPartComboMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // 항목 행과 입력 TextBox 는 건드리지 않고, 그 밖(=토글 버튼 등)을 누를 때만 필터 해제.
        if (FindAncestor<ComboBoxItem>(e.OriginalSource as DependencyObject) is not null) return;
        if (e.OriginalSource is TextBox) return;

        var view = System.Windows.Data.CollectionViewSource.GetDefaultView(PartCombo.ItemsSource);
        if (view is not null)
        {
            view.Filter = null;
        }
    }

    // 클릭 지점에서 시각 트리를 거슬러 올라가 T 를 찾는다(Run 같은 ContentElement 는 논리 트리로).
    private static T? FindAncestor<T>(DependencyObject? current) where T : DependencyObject
    {
        while (current is not null and not T)
        {
            current = current is System.Windows.Media.Visual
                ? System.Windows.Media.VisualTreeHelper.GetParent(current)
                : LogicalTreeHelper.GetParent(current);
        }
        return current as T;
    }

    private async void OnRefreshPartsClick(object sender, RoutedEventArgs e)
    {
        await ReloadPartsAsync();
    }

    private void OnDeleteActivityClick(object sender, RoutedEventArgs e)
    {
        var selected = ActivityList.SelectedItems.Cast<ActivityRow>().ToList();
        if (selected.Count == 0)
        {
            StatusBar.Text = "삭제할 항목을 먼저 선택하세요.";
            return;
        }
        foreach (var row in selected)
        {
            _activity.Remove(row);
            // The pointer is cleared so the next success becomes a normal row instead of updating
            // a removed card.
            if (ReferenceEquals(_currentSessionRow, row))
            {
                _currentSessionRow = null;
            }
        }
    }

    private void OnClearActivityClick(object sender, RoutedEventArgs e)
    {
        _activity.Clear();
        _currentSessionRow = null;
        // The counter restarts with the cleared list; otherwise the next session card would
        // continue the old count.
        _currentSessionCount = 0;
    }

    private void OnEndSessionClick(object sender, RoutedEventArgs e)
    {
        var part = _operatorContext.SelectedPart;
        if (part is null)
        {
            StatusBar.Text = "부품 미선택 — 측정 파일이 미배정으로 업로드되어 성적서가 자동 생성되지 않습니다.";
            MessageBox.Show(
                this,
                "현재 측정 부품이 선택되지 않았습니다.\n\n"
                + "부품을 선택하지 않으면 측정 파일은 '미배정'으로만 업로드되고 시험성적서가 자동 생성되지 않습니다.\n"
                + "위에서 부품을 먼저 선택한 뒤 측정을 진행하세요.",
                "부품을 선택하세요",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }
        // 같은 부품으로 세션 종료(SessionId 새로 발급) — 다음 측정 파일은 새 측정Run → 새 시험성적서.
        _operatorContext.ForceNewSession();
        var label = FormatPartDisplay(part);
        var row = new ActivityRow(DateTime.Now.ToString("HH:mm:ss"), "session", string.Empty, "세션 시작(수동)", label);
        // A manual break starts its own card at count 0, like a part change does.
        _activity.Insert(0, row);
        _currentSessionRow = row;
        _currentSessionCount = 0;
        TrimActivity();
        StatusBar.Text = "세션을 끊었습니다. 다음 측정 파일부터 새 시험성적서로 자동 생성됩니다. (성적서는 측정 업로드 시 부품 기본 양식으로 생성 — 기본 양식이 없으면 웹에서 지정하세요.)";
    }

    private static string FormatPartDisplay(PartSummary p) =>
        string.IsNullOrWhiteSpace(p.Customer) ? $"{p.PartNo} · {p.PartName}" : $"[{p.Customer}] {p.PartNo} · {p.PartName}";

    private void OnAutostartToggle(object sender, RoutedEventArgs e)
    {
        try
        {
            if (AutostartCheck.IsChecked == true)
            {
                _autostart.Enable();
            }
            else
            {
                _autostart.Disable();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, ex.Message, "자동 시작 설정 실패", MessageBoxButton.OK, MessageBoxImage.Warning);
            // After a failure the checkbox is resynced to the real autostart state.
            AutostartCheck.IsChecked = _autostart.IsEnabled;
        }
    }

    private void OnLogoutClick(object sender, RoutedEventArgs e)
    {
        _session.Clear();
        Hide();
        // Ask for login again (simple version: show login on next tray click).
    }

    // 부품이 바뀌면 활동 목록에 "세션 시작" 행을 1개 추가한다 — 연속 측정의 경계가 명확해진다.
    // 새 세션이 시작되면 직전 세션 카드의 연속 카운트를 리셋한다.
    private void OnOperatorContextChanged(object? sender, EventArgs e)
    {
        var current = _operatorContext.SelectedPart;
        var currentId = current?.Id;
        // The part id is compared, not the record, so re-selecting the same part adds no row.
        // ForceNewSession keeps the part, so OnEndSessionClick adds its own row. _lastSeenPartId
        // starts null, so choosing the unassigned entry first adds no row.
        if (currentId == _lastSeenPartId)
        {
            return;
        }
        _lastSeenPartId = currentId;

        // The bound _activity collection is changed through the window's dispatcher, as are the
        // session-card fields.
        Dispatcher.Invoke(() =>
        {
            var label = current is null ? "(미배정)" : FormatPartDisplay(current);
            var row = new ActivityRow(DateTime.Now.ToString("HH:mm:ss"), "session", string.Empty, "세션 시작", label);
            _activity.Insert(0, row);
            _currentSessionRow = row;
            _currentSessionCount = 0;
            TrimActivity();
        });
    }

    private void OnActivity(object? sender, UploadActivity activity)
    {
        // 시작/정보성 알림은 목록에 쌓지 않는다.
        if (activity.Status is UploadActivityStatus.Started or UploadActivityStatus.Info)
        {
            return;
        }

        Dispatcher.Invoke(() =>
        {
            // 연속 측정: 같은 세션의 성공 행은 새 행 대신 '현재 세션' 카드(가로 카운터)를 갱신해 카운팅한다.
            if (activity.Status == UploadActivityStatus.Succeeded && _currentSessionRow is { } cur)
            {
                _currentSessionCount++;
                var idx = _activity.IndexOf(cur);
                if (idx >= 0)
                {
                    // Rows are immutable records, so a new instance replaces the old one at the
                    // same index. The pointer is then moved to it so later updates, deletes and
                    // trims find it. Example: the third success after a session start shows "누적
                    // 3건".
                    var updated = cur with
                    {
                        TimeText = activity.At.ToLocalTime().ToString("HH:mm:ss"),
                        StatusText = $"누적 {_currentSessionCount}건",
                        Message = activity.Message,
                    };
                    _activity[idx] = updated;
                    _currentSessionRow = updated;
                }
                return;
            }

            _activity.Insert(0, ActivityRow.From(activity));
            TrimActivity();
        });
    }

    private void TrimActivity()
    {
        // New rows go in at index 0, so the oldest are at the end. At 101 rows, the last one is
        // dropped, leaving 100.
        while (_activity.Count > 100)
        {
            _activity.RemoveAt(_activity.Count - 1);
        }
        // TrimActivity 안에서 지워졌으면 현재 세션 행 포인터를 정리.
        if (_currentSessionRow is { } cur && !_activity.Contains(cur))
        {
            _currentSessionRow = null;
        }
    }

    private sealed record PartChoice(PartSummary? Part, string Display)
    {
        public Guid? Id => Part?.Id;
    }

    private sealed record ActivityRow(string TimeText, string SourceKey, string FileName, string StatusText, string Message)
    {
        public static ActivityRow From(UploadActivity activity)
        {
            var statusText = activity.Status switch
            {
                UploadActivityStatus.Started => "시작",
                UploadActivityStatus.Succeeded => "성공",
                UploadActivityStatus.Failed => "실패",
                UploadActivityStatus.Info => "정보",
                _ => activity.Status.ToString(),
            };
            return new ActivityRow(
                activity.At.ToLocalTime().ToString("HH:mm:ss"),
                activity.SourceKey,
                activity.FileName,
                statusText,
                activity.Message);
        }
    }
}
