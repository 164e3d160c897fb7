/*
 * Immutable tenant profile holding the tenant name, member number, company name for printed forms,
 * contact details, and inspector and approver names; test mode defaults to off.
 */
namespace AlriTia.Contracts.Tenant;
public sealed record TenantProfile(
    string Name,                         // テナント名
    string MemberNo,                     // 会員番号
    string CompanyName,                  // 会社名（帳票印字）
    string Address,                      // 住所
    string Phone,                        // 電話番号
    string Fax,                          // FAX番号
    string InspectorName,                // 検査員名
    string ApproverName,                 // 承認者名
    bool IsTestMode = false              // テストモードフラグ
);
