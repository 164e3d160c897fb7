/*
 * Host-free unit tests for three sets of rules. They cover OperatorContext's one-shot new-session
 * flag, the folder defaults and path resolution of MeasurementSourceSettings, and the Korean
 * labels of the contract key classes.
 */
using AlriTia.Contracts.Reports;
using AlriTia.Contracts.Templates;
using AlriTia.Listener.OperatorState;

namespace AlriTia.Listener.Tests;

public sealed class RulesTests
{
    [Fact]
    public void Part_change_or_forced_break_starts_exactly_the_next_session()
    {
        var context = new OperatorContext();
        var part = new PartSummary(Guid.NewGuid(), "P-100", "브래킷", "현대", "ZnNi", "");
        // A fresh context has no pending new session.
        Assert.False(context.ConsumeStartNewSession());

        // The LOT is trimmed, and the first part choice raises the flag for exactly one consume.
        context.Set(part, " L9 ");
        Assert.Equal("L9", context.CurrentLotNo);
        Assert.True(context.ConsumeStartNewSession());
        Assert.False(context.ConsumeStartNewSession());

        // A part that differs only in name does not count as a change, and a null LOT does not
        // raise the flag either.
        context.Set(part with { PartName = "같은 부품" }, null);
        Assert.False(context.ConsumeStartNewSession());

        // ForceNewSession raises the flag for exactly one consume.
        context.ForceNewSession();
        Assert.True(context.ConsumeStartNewSession());
        Assert.False(context.ConsumeStartNewSession());
    }

    [Fact]
    public void Folder_settings_default_under_the_base_folder_and_resolve_relative_paths()
    {
        var defaults = new MeasurementSourceSettings { Key = "winftm" };
        // With only Key set, the inbox defaults to BaseDir/inbox/<key>, while processed and failed
        // are shared folders directly under BaseDir.
        Assert.Equal(Path.Combine(MeasurementSourceSettings.BaseDir, "inbox", "winftm"), defaults.ResolvedInboxPath);
        Assert.Equal(Path.Combine(MeasurementSourceSettings.BaseDir, "processed"), defaults.ResolvedProcessedPath);
        Assert.Equal(Path.Combine(MeasurementSourceSettings.BaseDir, "failed"), defaults.ResolvedFailedPath);

        var rooted = Path.Combine(Path.GetTempPath(), "rejects");
        // A relative path resolves under BaseDir, whitespace falls back to the default folder, and
        // a rooted path is kept as given.
        var custom = new MeasurementSourceSettings { Key = "winftm", InboxPath = "gauge", ProcessedPath = " ", FailedPath = rooted };
        Assert.Equal(Path.Combine(MeasurementSourceSettings.BaseDir, "gauge"), custom.ResolvedInboxPath);
        Assert.Equal(Path.Combine(MeasurementSourceSettings.BaseDir, "processed"), custom.ResolvedProcessedPath);
        Assert.Equal(rooted, custom.ResolvedFailedPath);
        // BaseDir ends in AlriTia and Listener, joined with the platform's separator.
        Assert.EndsWith(Path.Combine("AlriTia", "Listener"), MeasurementSourceSettings.BaseDir);
    }

    [Fact]
    public void Contract_labels_are_korean_and_unknown_keys_return_themselves()
    {
        Assert.Equal("LOT 번호", TemplateFieldKeys.LabelOf(TemplateFieldKeys.LotNo));
        Assert.Equal("두께 (µm)", MeasurementCategoryKeys.LabelOf(MeasurementCategoryKeys.ThicknessUm));
        Assert.Equal("72시간 후", PhotoRoles.LabelOf(PhotoRoles.After72h));
        // Keys that are not known come back unchanged instead of failing.
        Assert.Equal("lotno", TemplateFieldKeys.LabelOf("lotno"));
        Assert.Equal("Unknown", MeasurementCategoryKeys.LabelOf("Unknown"));
        Assert.Equal("after_24h", PhotoRoles.LabelOf("after_24h"));
        // Every key in All has a label of its own that differs from the key.
        Assert.All(TemplateFieldKeys.All, key => Assert.NotEqual(key, TemplateFieldKeys.LabelOf(key)));
    }
}
