using System;
using System.Collections.Generic;

namespace AlriTia.Contracts.Reports;

/// <summary>
/// Request body for the report surface's bulk-delete action, carrying the
/// IDs of the daily-check rows to delete.
/// 報告画面の一括削除アクション用リクエストボディ。削除する日次点検行の
/// ID を保持する。
/// </summary>
public sealed record DeleteDailyChecksRequest(IReadOnlyList<Guid> Ids);
