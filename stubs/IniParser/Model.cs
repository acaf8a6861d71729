// Stand-in for the ini-parser 3 API (not served by NuGet here), written for this project from its
// callers, only the members BaseIniParser/IniExtensions use.

using System.Collections;

namespace IniParser.Model
{
    /// <summary>Result of a parse: properties outside any section, and the named sections.</summary>
    public sealed class IniData
    {
        internal IniData(StringComparer comparer)
        {
            Global = new PropertyCollection(comparer);
            Sections = new SectionCollection(comparer);
        }

        public PropertyCollection Global { get; }

        public SectionCollection Sections { get; }
    }

    public sealed class Property
    {
        internal Property(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; }

        public string Value { get; internal set; }
    }

    /// <summary>Properties in file order; a repeated key keeps its first position and its last value.</summary>
    public sealed class PropertyCollection : IEnumerable<Property>
    {
        private readonly StringComparer _comparer;
        private readonly List<Property> _items = new();

        internal PropertyCollection(StringComparer comparer) => _comparer = comparer;

        public int Count => _items.Count;

        internal void Set(string key, string value)
        {
            var existing = _items.Find(p => _comparer.Equals(p.Key, key));
            if (existing != null)
                existing.Value = value;
            else
                _items.Add(new Property(key, value));
        }

        public IEnumerator<Property> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Section
    {
        internal Section(string name, StringComparer comparer)
        {
            Name = name;
            Properties = new PropertyCollection(comparer);
        }

        public string Name { get; }

        public PropertyCollection Properties { get; }
    }

    /// <summary>Sections in file order; a repeated section header reopens the existing section.</summary>
    public sealed class SectionCollection : IEnumerable<Section>
    {
        private readonly StringComparer _comparer;
        private readonly List<Section> _items = new();

        internal SectionCollection(StringComparer comparer) => _comparer = comparer;

        /// <summary>The section with this name, or null.</summary>
        public Section FindByName(string name) => _items.Find(s => _comparer.Equals(s.Name, name));

        internal Section GetOrAdd(string name)
        {
            var section = FindByName(name);
            if (section == null)
            {
                section = new Section(name, _comparer);
                _items.Add(section);
            }

            return section;
        }

        public IEnumerator<Section> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
