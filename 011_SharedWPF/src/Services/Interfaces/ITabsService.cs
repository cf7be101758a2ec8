/*
 * Contract for managing tabs in a DXTabControl. Init receives the control as an untyped object,
 * and Restore rebuilds a UserControl from a persisted tab.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Shared.WPF.Data;

namespace Shared.WPF.Services.Interfaces;

public interface ITabsService
{
    DXTabControl? TabControl { get; }
    List<DXTabItem> TabItemsList { get; }
    void Init(object tabControl);
    void Open(CustomTabItem tabItem);
    UserControl Restore(PersistedTab dxTabItem);
    void Close(CustomTabItem item);
}
