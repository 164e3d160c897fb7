/*
 * Immutable request records that carry everything needed to create a salt spray report: part and
 * lot identity, test metadata, thickness readings, white and red rust observations, chamber
 * conditions and relative photo paths.
 */
namespace AlriTia.Contracts.Reports;

/// <summary>
/// The last five parameters default to null, so callers can leave out photo capture times and check
/// hours.
/// </summary>
public sealed record CreateSaltSprayReportRequest(
    string PartNo,
    string LotNo,
    int Quantity,
    string CompanyName,
    string VehicleType,
    string RelatedSpec,
    string TestMethod,
    string TestDuration,
    string SurfaceTreatment,
    string TestEquipment,
    DateOnly ReportDate,
    string InspectorName,
    IReadOnlyList<double> ThicknessValues,
    SaltSprayCorrosionDto WhiteRust72h,
    SaltSprayCorrosionDto RedRust168h,
    SaltSprayConditionsDto Conditions,
    string PreTestPhotoRelativePath,
    string After72hPhotoRelativePath,
    string After168hPhotoRelativePath,
    DateTime? PreTestCapturedAt = null,
    DateTime? After72hCapturedAt = null,
    DateTime? After168hCapturedAt = null,
    double? WhiteRustCheckHours = null,
    double? RedRustCheckHours = null);

/// <summary>
/// Record equality compares the Samples list by reference, not by its contents.
/// </summary>
public sealed record SaltSprayCorrosionDto(IReadOnlyList<string> Samples, string Verdict);

public sealed record SaltSprayConditionsDto(
    double Concentration,
    double SprayPressure,
    double ChamberTemperature,
    double SprayRate,
    double Ph);
