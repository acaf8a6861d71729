/*
 * Generic base for a setting whose value has type T, holding init-only metadata (visibility,
 * group, user modes, minimum firmware, label, help text, default value) and its selectable
 * choices. HelpNode turns this into a help tree on first read: the root takes the list label and
 * help text, with one child per choice, and the tree is then cached.
 */
using System.Collections.Generic;
using System.Linq;
using PlatinumTools.Models.Configuration;
using ZenvoVo.Dongle;
using ZenvoVo.Platinum;

namespace PlatinumTools.Models.Configuration;

public class Configurable<T> : IConfigurable<T> {
    private HelpNode _helpNode;
    public bool                      ShowInUi          { get; init; }
    public ConfigurationGroups       ShowWith          { get; init; }
    public ToolsModes                RequiredUserMode  { get; init; }
    public ToolsModes                ActualUserMode    { get; init; }
    public Revlev                    MinimumFirmware   { get; init; } = new Revlev();
    public IEnumerable<ValueContainer<T>> Choices      { get; init; } = Enumerable.Empty<ValueContainer<T>>();
    public string                    SettingListLabel  { get; init; } = string.Empty;
    public string                    HelpText          { get; init; } = string.Empty;
    public T                         DefaultValue      { get; init; }
    public HelpNode                  HelpNode
    {
        get //NOTE: Must NOT be init - init => computed => cyclical dependency
        {
            // Built once from Choices and reused. Each child is constructed with null and takes
            // its name and description from its choice.
            if (_helpNode is null)
                _helpNode = new HelpNode(Choices.Select(c => new HelpNode(null) { Name = c.Description, Description = c.HelpInfo })) { Name = SettingListLabel, Description = HelpText };
            return _helpNode;
        }
    }

}
