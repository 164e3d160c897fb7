/*
 * Defines the string keys used in a template's fields JSON, an ordered list of them and a display
 * label for each. All and Labels hold the same 35 keys in the same order, so a caller can walk All
 * and ask LabelOf for each caption without a miss, while a key outside the table is shown as its
 * raw text. Adding a key needs a constant, a place in All and a Labels entry, or it will be left
 * out of listings or shown unlabeled.
 */
namespace AlriTia.Contracts.Templates;

/// <summary>
/// Well-known keys for <c>report_templates.fields_json</c>.
/// </summary>
public static class TemplateFieldKeys
{
    public const string LotNo = "lotNo";
    public const string CompanyName = "companyName";
    public const string PartName = "partName";
    public const string PartNo = "partNo";
    public const string Customer = "customer";
    public const string InspectorName = "inspectorName";
    public const string InspectorId = "inspectorId";
    public const string ReportDate = "reportDate";
    public const string MeasuredAt = "measuredAt";
    public const string ModelOrProduct = "modelOrProduct";
    public const string SurfaceTreatment = "surfaceTreatment";
    public const string SurfaceSpec = "surfaceSpec";
    public const string SurfaceSpecLeft = "surfaceSpecLeft";
    public const string SurfaceSpecRight = "surfaceSpecRight";
    public const string Spec = "spec";
    public const string VisualResult = "visualResult";
    public const string VisualVerdict = "visualVerdict";
    public const string Quantity = "quantity";
    public const string OrderNo = "orderNo";
    public const string Notes = "notes";

    public const string DepartmentName = "departmentName";
    public const string VehicleType = "vehicleType";
    public const string TestMethod = "testMethod";
    public const string TestDuration = "testDuration";
    public const string TestEquipment = "testEquipment";
    public const string RelatedSpec = "relatedSpec";
    public const string ApproverName = "approverName";
    public const string CompanyAddress = "companyAddress";
    public const string CompanyPhone = "companyPhone";
    public const string CompanyFax = "companyFax";

    // Salt-spray-specific.
    public const string SaltConcentration = "saltConcentration";
    public const string SprayPressure = "sprayPressure";
    public const string ChamberTemperature = "chamberTemperature";
    public const string SprayRate = "sprayRate";
    public const string Ph = "ph";

    /// <summary>Korean display label per field key. Falls back to the key itself for unknown keys.</summary>
    public static string LabelOf(string key) => Labels.TryGetValue(key, out var v) ? v : key;

    /// <summary>
    /// The list groups identity, surface, result, date and staff, company and test-condition keys,
    /// with Notes kept last. This is not the declaration order; for example, PartNo comes before
    /// PartName.
    /// </summary>
    public static readonly IReadOnlyList<string> All =
    [
        LotNo, CompanyName, PartNo, PartName, Customer, ModelOrProduct,
        SurfaceTreatment, SurfaceSpec, SurfaceSpecLeft, SurfaceSpecRight, Spec,
        VisualResult, VisualVerdict, Quantity, OrderNo,
        ReportDate, MeasuredAt, InspectorName, ApproverName, InspectorId,
        CompanyAddress, CompanyPhone, CompanyFax,
        DepartmentName, VehicleType, TestMethod, TestDuration, TestEquipment, RelatedSpec,
        SaltConcentration, SprayPressure, ChamberTemperature, SprayRate, Ph,
        Notes,
    ];

    /// <summary>
    /// Entries use indexer assignment, so a repeated key would overwrite the earlier label rather
    /// than throw during type initialization.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> Labels = new Dictionary<string, string>(StringComparer.Ordinal)
    {
        [LotNo] = "LOT 번호",
        [CompanyName] = "회사명",
        [PartNo] = "부품번호",
        [PartName] = "부품명",
        [Customer] = "고객사",
        [ModelOrProduct] = "모델/제품",
        [SurfaceTreatment] = "표면처리",
        [SurfaceSpec] = "표면처리 사양",
        [SurfaceSpecLeft] = "표면처리 (좌)",
        [SurfaceSpecRight] = "표면처리 (우)",
        [Spec] = "규격",
        [VisualResult] = "외관 결과",
        [VisualVerdict] = "외관 판정",
        [Quantity] = "수량",
        [OrderNo] = "수주번호",
        [ReportDate] = "시험일자",
        [MeasuredAt] = "측정 시각",
        [InspectorName] = "시험자",
        [ApproverName] = "승인자",
        [InspectorId] = "시험자 ID",
        [CompanyAddress] = "회사 주소",
        [CompanyPhone] = "회사 전화",
        [CompanyFax] = "회사 팩스",
        [DepartmentName] = "부서명",
        [VehicleType] = "차종",
        [TestMethod] = "시험 방법",
        [TestDuration] = "시험 시간",
        [TestEquipment] = "시험 장비",
        [RelatedSpec] = "관련 규격",
        [SaltConcentration] = "염화나트륨 농도(%)",
        [SprayPressure] = "분무압",
        [ChamberTemperature] = "시험조 온도(℃)",
        [SprayRate] = "분무량",
        [Ph] = "pH",
        [Notes] = "비고",
    };
}
