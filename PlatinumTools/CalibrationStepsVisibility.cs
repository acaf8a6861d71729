/*
 * Two one-way WPF converters compare a bound calibration step with the step given as the converter
 * parameter. One returns Visible or Collapsed, and the other returns a bool. Both reject null
 * inputs and convert each input to CalibrationSteps.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using PlatinumTools.Models;
using PlatinumTools.Core;

namespace PlatinumTools;

public class CalibrationStepsCollapsedConvertor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(parameter);

        string? valueString = value.ToString();
        ArgumentNullException.ThrowIfNull(valueString);

        string? parameterString = parameter.ToString();
        ArgumentNullException.ThrowIfNull(parameterString);

        // Both inputs are turned into strings first, so a boxed enum and a parameter given as text
        // go through the same ConvertOrThrow path.
        CalibrationSteps enumValue = valueString.ConvertOrThrow<CalibrationSteps>(nameof(valueString));
        CalibrationSteps enumParameter = parameterString.ConvertOrThrow<CalibrationSteps>(nameof(parameterString));

        // Collapsed rather than Hidden, so an element for a step that does not match takes no
        // layout space.
        return enumValue == enumParameter ? Visibility.Visible : Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Converting back is not supported, so these converters only work with one-way bindings.
        throw new NotSupportedException();
    }
}

public class CalibrationStepsBoolConvertor : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        ArgumentNullException.ThrowIfNull(value);
        ArgumentNullException.ThrowIfNull(parameter);

        string? valueString = value.ToString();
        ArgumentNullException.ThrowIfNull(valueString);

        string? parameterString = parameter.ToString();
        ArgumentNullException.ThrowIfNull(parameterString);

        CalibrationSteps enumValue = valueString.ConvertOrThrow<CalibrationSteps>(nameof(valueString));
        CalibrationSteps enumParameter = parameterString.ConvertOrThrow<CalibrationSteps>(nameof(parameterString));

        return enumValue == enumParameter;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
