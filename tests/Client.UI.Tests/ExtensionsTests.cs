/*
 * Checks the edit transactions of an EditableBindableBase subclass. CancelEdit undoes the changes
 * made since the edit began, including those of the child editables passed to Init. Property sets
 * inside an edit raise nothing. A single empty-name notification goes out on a cancel, or on the
 * EndEdit that closes the outermost BeginEdit.
 */
using System.ComponentModel;
using Shared.WPF.Extensions;

namespace Client.UI.Tests;

public class ExtensionsTests
{
    private struct TierData
    {
        public string Tier1;
    }

    private class TierSettings : EditableBindableBase<TierData>
    {
        public string Tier1
        {
            get => currentData.Tier1;
            // UpdateValue takes a ref to the Tier1 field inside the currentData struct, so the
            // setter changes the stored data and not a copy.
            set => UpdateValue(ref currentData.Tier1, value);
        }
    }

    [Fact]
    public void EditIsUndoneByCancelAndNotifiedOnceAtTheOuterEnd()
    {
        var settings = new TierSettings();
        var child = new TierSettings();
        child.Init(null);
        settings.Init(new List<Func<IEditableObject>> { () => child }, () => new TierData { Tier1 = "100" });
        var changes = new List<string>();
        settings.PropertyChanged += (sender, args) => changes.Add(args.PropertyName);

        settings.BeginEdit();
        settings.Tier1 = "500";
        settings.CancelEdit();
        Assert.Equal("100", settings.Tier1);

        settings.BeginEdit();
        settings.BeginEdit();
        settings.Tier1 = "300";
        child.Tier1 = "7";
        settings.EndEdit();
        // This one notification came from the first CancelEdit. Neither the sets nor the inner
        // EndEdit raised one, because the second BeginEdit is still open.
        Assert.Equal(new[] { "" }, changes);
        // The cancel lands while the outer edit is open, so it undoes both the parent's 300 and
        // the child's 7.
        settings.CancelEdit();
        Assert.Equal("100", settings.Tier1);
        Assert.Null(child.Tier1);

        settings.BeginEdit();
        settings.Tier1 = "300";
        settings.EndEdit();
        Assert.Equal("300", settings.Tier1);
        Assert.Equal(new[] { "", "", "" }, changes);
    }
}
