/*
 * Kinds of device change: attached, detached, selected and updated.
 */
namespace PlatinumTools.Core.Events;

public enum DeviceEventType
{
    Attached,
    Detached,
    Selected,
    Updated
}
