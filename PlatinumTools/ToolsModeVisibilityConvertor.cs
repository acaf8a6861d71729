/*
 * Shows or collapses an element depending on whether the bound tools-mode flags include the mode
 * given as the converter parameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using ZenvoVo.Dongle;

namespace PlatinumTools;

public class ToolsModeVisibilityConvertor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(parameter);

        var modes = (ToolsModes)value;
        // Only AcceptToClose, CurrencyBlocking and BarcodeBlocking are recognised. Any other
        // parameter maps to None and returns Hidden, which keeps the element's layout space.
        var desired = (ToolsModes)parameter switch
        {
            ToolsModes.AcceptToClose => ToolsModes.AcceptToClose,
            ToolsModes.CurrencyBlocking => ToolsModes.CurrencyBlocking,
            ToolsModes.BarcodeBlocking => ToolsModes.BarcodeBlocking,
            _ => ToolsModes.None
        };

        return desired == ToolsModes.None
            ? Visibility.Hidden
            : modes.HasFlag(desired) ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
