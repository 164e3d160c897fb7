/*
 * Input for changing a tenant profile; unlike TenantProfile it has no tenant name, Fax may be
 * null, and test mode defaults to off when omitted.
 */
namespace AlriTia.Contracts.Tenant;
public sealed record UpdateTenantProfileRequest(
    string MemberNo,                     // 会員番号
    string CompanyName,                  // 会社名
    string Address,                      // 住所
    string Phone,                        // 電話番号
    string? Fax,                         // FAX番号
    string InspectorName,                // 検査員名
    string ApproverName,                 // 承認者名
    bool IsTestMode = false              // テストモードフラグ
);
