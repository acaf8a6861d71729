/*
 * Multi-binding converter that decides whether a tab's view is shown. It expects six values in
 * pairs: dongle tools mode and the tab's mode, app mode and the view's modes, firmware revision
 * and the view's minimum revision. The view is shown only when both flag checks pass and the
 * firmware revision is at least the view's revision.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PlatinumTools.Views;

using ZenvoVo.Dongle;
using ZenvoVo.Platinum;
using ZenvoVo.Core;
using PlatinumTools.Core;

namespace PlatinumTools;

public class TabControlVisibilityConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(values);
        // Any other count, or any null entry, throws instead of returning a visibility, so the
        // binding must supply all six values in this order.
        Ensure.IsValid(nameof(values), values.Length == 6);

        ArgumentNullException.ThrowIfNull(values[0]);
        ArgumentNullException.ThrowIfNull(values[1]);
        ArgumentNullException.ThrowIfNull(values[2]);
        ArgumentNullException.ThrowIfNull(values[3]);
        ArgumentNullException.ThrowIfNull(values[4]);
        ArgumentNullException.ThrowIfNull(values[5]);

        ToolsModes dongleMode = values[0].ConvertOrThrow<ToolsModes>("values[0]");
        ToolsModes tabMode = values[1].ConvertOrThrow<ToolsModes>("values[1]");

        AppModes appMode = values[2].ConvertOrThrow<AppModes>("values[2]");
        AppModes viewMode = values[3].ConvertOrThrow<AppModes>("values[3]");

        Revlev firmwareRev = values[4].ConvertOrThrow<Revlev>("values[4]");
        Revlev viewRev = values[5].ConvertOrThrow<Revlev>("values[5]");

        // View should be hidden if dongle modes don't match
        if (!dongleMode.HasFlag(tabMode) || !viewMode.HasFlag(appMode))
            return Visibility.Collapsed;

        // Hide if the firmware revision is too old
        if (viewRev > firmwareRev)
            return Visibility.Collapsed;

        // Example: dongle mode AcceptToClose|BarcodeBlocking with tab mode BarcodeBlocking passes
        // the flag check, but a view revision above the firmware revision still collapses the tab.
        return Visibility.Visible;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
