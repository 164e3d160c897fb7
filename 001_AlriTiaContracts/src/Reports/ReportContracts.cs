/*
 * Declares immutable record types that carry request data: two with identical fields describing a
 * part with optional check hours and load values, and one holding a dated set of numeric
 * measurements plus notes.
 */
namespace AlriTia.Contracts.Reports;

/// <summary>
/// Only the first five values are required; the check hours, load values and Spec default to null
/// when omitted.
/// </summary>
public sealed record CreatePartRequest(
    string PartNo,
    string PartName,
    string Customer,
    string SurfaceSpec,
    string Notes,
    double? WhiteRustCheckHours = null,
    double? RedRustCheckHours = null,
    int? LoadBoltCount = null,
    double? LoadAmpere = null,
    double? LoadKg = null,
    double? LoadHours = null,
    string? Spec = null);

public sealed record UpdatePartRequest(
    string PartNo,
    string PartName,
    string Customer,
    string SurfaceSpec,
    string Notes,
    double? WhiteRustCheckHours = null,
    double? RedRustCheckHours = null,
    int? LoadBoltCount = null,
    double? LoadAmpere = null,
    double? LoadKg = null,
    double? LoadHours = null,
    string? Spec = null);

public sealed record SaltSprayDailyCheckRequest(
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
    string Notes);
