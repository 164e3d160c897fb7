/*
 * Immutable summary of one report template version, carrying its type, name, version number,
 * active and draft flags, creation time and an optional customer name.
 */
using System;

namespace AlriTia.Contracts.Templates;
public sealed record ReportTemplateSummary(
    Guid Id,                             // テンプレートID
    string Type,                         // "COVER" | "REPORT"
    string Name,                         // テンプレート名
    int Version,                         // バージョン
    bool IsActive,                       // 現在のアクティブバージョン
    bool IsDraft,                        // 下書き状態
    DateTimeOffset CreatedAt,            // 作成日時
    string? Customer = null              // 顧客先名
);
