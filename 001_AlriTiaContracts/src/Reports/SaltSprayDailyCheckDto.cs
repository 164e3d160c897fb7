using System;
using System.Collections.Generic;

namespace AlriTia.Contracts.Reports;

/// <summary>
/// A row on the salt-spray daily-check list: the measured values of one
/// check date, with the inspector, notes and warnings.
/// 塩水噴霧の日次点検一覧の 1 行。点検日ごとの測定値と、点検者・備考・
/// 警告を保持する。
/// </summary>
public sealed record SaltSprayDailyCheckDto(
    Guid Id,
    DateOnly CheckDate,
    double MainChamberTemp,
    double SaturationBathTemp,
    double SprayPressure,
    double Collection1,
    double Collection2,
    double Concentration1,
    double Concentration2,
    double Ph,
    double SpecificGravity,
    string InspectorName,
    string Notes,
    IReadOnlyList<string> Warnings);
