/*
 * Extends ini-parser's IniDataParser by overriding property-line handling, so each value can be
 * swapped through a lookup table before it is stored. Keys that appear before any section go into
 * the global collection. The parser's current line number, current section name and key-adding
 * routine are non-public, so they are reached by reflection, and each FieldInfo or MethodInfo is
 * cached on first use. Subclasses register translations in their constructors, and ProcessProperty
 * splits each line, translates the value and calls the base routine to store it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using IniParser;
using IniParser.Exceptions;
using IniParser.Model;
using IniParser.Parser;

namespace ZenvoVo.Platinum.Internal.Ini;

/// <summary>
///     Base implementation of <see cref="IniDataParser" /> that exposes value translation and converts
///     KVPs without sections into KVPs under a 'global' section.
/// </summary>
public abstract class BaseIniParser : IniDataParser
{
    /// <summary>
    /// Reflection handles are cached per instance and stay null until first needed.
    /// </summary>
    private FieldInfo _fieldCurrentLine;
    private FieldInfo _fieldCurrentSectionNameTemp;
    private MethodInfo _methodHandleAddKeys;
    /// <summary>
    /// Matches whole values exactly and case-sensitively, so "fail" is translated but "Fail" is
    /// not.
    /// </summary>
    private readonly Dictionary<string, string> _valueTranslations;

    /// <summary>
    /// Makes keys and section names case-sensitive, and makes malformed lines throw instead of
    /// being skipped.
    /// </summary>
    protected BaseIniParser()
    {
        _valueTranslations = new Dictionary<string, string>();

        // ReSharper disable once VirtualMemberCallInConstructor
        Configuration.CaseInsensitive = false;
        // ReSharper disable once VirtualMemberCallInConstructor
        Configuration.SkipInvalidLines = false;
    }

    // This replaces property 'CurrentLineNumber' in 'IniDataParser'.
    private uint CurrentLineNumber()
    {
        _fieldCurrentLine ??= typeof(IniDataParser).GetField("_currentLineNumber",
                                                             BindingFlags.NonPublic |
                                                             BindingFlags.Instance);
        var value = _fieldCurrentLine.GetValue(this);
        return value is uint u ? u : 0U;
    }

    /// <summary>
    /// Registering the same value twice throws, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    protected void AddValueTranslation(string key, string value) => _valueTranslations.Add(key, value);

    // This replaces property 'CurrentSectionNameTemp' in 'IniDataParser'.
    private string CurrentSectionNameTemp()
    {
        _fieldCurrentSectionNameTemp ??= typeof(IniDataParser).GetField("_currentSectionNameTemp",
                                                                        BindingFlags.NonPublic |
                                                                        BindingFlags.Instance);
        var value = _fieldCurrentSectionNameTemp.GetValue(this) as string;
        // A null section name, meaning no header has been seen yet, becomes empty, and
        // ProcessProperty treats empty as global.
        if (value == null)
            return string.Empty;
        return value;
    }

    // This replaces the method 'AddKeyToKeyValueCollection' in 'IniDataParser'.
    private void FixedAddKeyToKeyValueCollection(string key, string value, PropertyCollection keyDataCollection, string sectionName)
    {
        _methodHandleAddKeys ??= typeof(IniDataParser).GetMethod("AddKeyToKeyValueCollection",
                                                                 BindingFlags.NonPublic |
                                                                 BindingFlags.Instance);
        // Only the value is translated, never the key. For example, "result=pass" with a
        // "pass"→"true" entry stores "true".
        if (_valueTranslations.ContainsKey(value))
            value = _valueTranslations[value];
        var propertyArgs = new object[] {key, value, keyDataCollection, sectionName};
        _methodHandleAddKeys.Invoke(this, propertyArgs);
    }

    /// <inheritdoc />
    protected override bool ProcessProperty(StringBuffer currentLine, IniData iniData)
    {
        // Returning false tells the base parser this line is not a property.
        if (currentLine.Count <= 0)
            return false;
        // Only the first assignment string splits the line, so "a=b=c" gives key "a" and value
        // "b=c".
        var range = currentLine.FindSubstring(Scheme.PropertyAssigmentString, 0);
        if (range.IsEmpty)
            return false;
        // For "k=v", range start and end are both 1, so the key covers index 0. The value then
        // starts at 2 with size 3-1-1 = 1.
        var keyRange = StringBuffer.Range.WithIndexes(0, range.start - 1);
        var valueStart = range.end + 1;
        var valueSize = currentLine.Count - range.end - 1;
        var valueRange = StringBuffer.Range.FromIndexWithSize(valueStart, valueSize);
        var key = currentLine.Substring(keyRange);
        var value = currentLine.Substring(valueRange);
        if (Configuration.TrimProperties)
        {
            key.Trim();
            value.Trim();
        }

        // A line such as "=v" has an empty key and throws here, because SkipInvalidLines is set to
        // false.
        if (key.IsEmpty)
        {
            if (Configuration.SkipInvalidLines)
                return false;
            throw new ParsingException(
                                       string.Format(
                                                     "Found property without key. Please see configuration option {0}.{1} to ignore this error",
                                                     nameof(Configuration), nameof(Configuration.SkipInvalidLines)),
                                       CurrentLineNumber(), currentLine.DiscardChanges().ToString());
        }

        // An empty section name means the property came before any section header.
        if (string.IsNullOrEmpty(CurrentSectionNameTemp()))
        {
            if (!Configuration.AllowKeysWithoutSection)
                throw new ParsingException(
                                           string.Format(
                                                         "Properties must be contained inside a section. Please see configuration option {0}.{1} to ignore this error.",
                                                         nameof(Configuration),
                                                         nameof(Configuration.AllowKeysWithoutSection)),
                                           CurrentLineNumber(), currentLine.DiscardChanges().ToString());
            // The global collection is passed with the section name "global".
            FixedAddKeyToKeyValueCollection(key.ToString(), value.ToString(), iniData.Global,
                                            "global");
        }
        else
        {
            // Looks up the section named by the most recent header and stores the property there.
            var sectionData = iniData.Sections.FindByName(CurrentSectionNameTemp());
            FixedAddKeyToKeyValueCollection(key.ToString(), value.ToString(), sectionData.Properties,
                                            CurrentSectionNameTemp());
        }

        return true;
    }
}
