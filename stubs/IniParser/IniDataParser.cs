// Stand-in for the ini-parser 3 API (not served by NuGet here), written for this project from its
// callers, only the members BaseIniParser/IniExtensions use.
// BaseIniParser reads the private fields _currentLineNumber and _currentSectionNameTemp and calls the
// private method AddKeyToKeyValueCollection by reflection: keep those names and signatures exact.

using IniParser.Exceptions;
using IniParser.Model;
using IniParser.Parser;

namespace IniParser
{
    /// <summary>Options read by the parser and by BaseIniParser.</summary>
    public sealed class ParserConfiguration
    {
        /// <summary>False: section and key names are compared ordinally.</summary>
        public bool CaseInsensitive { get; set; }

        /// <summary>True: lines that are neither blank, comment, section nor property are ignored.</summary>
        public bool SkipInvalidLines { get; set; }

        /// <summary>True: whitespace around keys and values is removed.</summary>
        public bool TrimProperties { get; set; } = true;

        /// <summary>True: properties before the first section go to <see cref="IniData.Global" />.</summary>
        public bool AllowKeysWithoutSection { get; set; } = true;
    }

    /// <summary>Syntax strings of the INI format.</summary>
    public sealed class ParserScheme
    {
        /// <summary>Separator between key and value (the spelling is the one the callers use).</summary>
        public string PropertyAssigmentString { get; set; } = "=";
    }

    /// <summary>Line-based INI parser; subclasses may replace how property lines are handled.</summary>
    public class IniDataParser
    {
        // Read by BaseIniParser through reflection.
        private uint _currentLineNumber;

        // Read by BaseIniParser through reflection; null before the first section.
        private string _currentSectionNameTemp;

        public ParserConfiguration Configuration { get; } = new();

        public ParserScheme Scheme { get; } = new();

        public IniData Parse(string iniText)
        {
            var comparer = Configuration.CaseInsensitive ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal;
            var iniData = new IniData(comparer);
            _currentLineNumber = 0;
            _currentSectionNameTemp = null;

            var lines = (iniText ?? string.Empty).Split(new[] {"\r\n", "\n", "\r"}, StringSplitOptions.None);
            foreach (var line in lines)
            {
                _currentLineNumber++;
                var trimmed = line.Trim();
                if (trimmed.Length == 0 || trimmed[0] == ';' || trimmed[0] == '#')
                    continue;

                if (trimmed.Length >= 2 && trimmed[0] == '[' && trimmed[^1] == ']')
                {
                    var name = trimmed.Substring(1, trimmed.Length - 2).Trim();
                    if (name.Length == 0)
                    {
                        if (Configuration.SkipInvalidLines)
                            continue;
                        throw new ParsingException("Found section without name.", _currentLineNumber, line);
                    }

                    iniData.Sections.GetOrAdd(name);
                    _currentSectionNameTemp = name;
                    continue;
                }

                if (ProcessProperty(new StringBuffer(line), iniData))
                    continue;
                if (!Configuration.SkipInvalidLines)
                    throw new ParsingException("Unknown line format.", _currentLineNumber, line);
            }

            return iniData;
        }

        /// <summary>
        /// Handles a "key = value" line; returns false when the line is not a property. The
        /// project's parsers (BaseIniParser) bring their own; this base knows no properties.
        /// </summary>
        protected virtual bool ProcessProperty(StringBuffer currentLine, IniData iniData) => false;

        // Called by BaseIniParser through reflection. A repeated key keeps the last value.
        // sectionName is only part of the signature the caller invokes.
        private void AddKeyToKeyValueCollection(string key, string value, PropertyCollection keyDataCollection,
                                                string sectionName)
        {
            keyDataCollection.Set(key, value);
        }
    }
}

namespace IniParser.Parser
{
    /// <summary>A line of text that can be cut and trimmed; remembers its original text.</summary>
    public sealed class StringBuffer
    {
        private readonly string _original;
        private string _text;

        internal StringBuffer(string text)
        {
            _original = text ?? string.Empty;
            _text = _original;
        }

        public int Count => _text.Length;

        public bool IsEmpty => _text.Length == 0;

        /// <summary>First occurrence of <paramref name="text" /> at or after startIndex; an empty range if none.</summary>
        public Range FindSubstring(string text, int startIndex)
        {
            if (string.IsNullOrEmpty(text) || startIndex < 0 || startIndex >= _text.Length)
                return Range.FromIndexWithSize(0, 0);
            var index = _text.IndexOf(text, startIndex, StringComparison.Ordinal);
            return index < 0 ? Range.FromIndexWithSize(0, 0) : Range.FromIndexWithSize(index, text.Length);
        }

        /// <summary>A new buffer holding the characters of the range (clipped to this buffer).</summary>
        public StringBuffer Substring(Range range)
        {
            if (range.IsEmpty)
                return new StringBuffer(string.Empty);
            var start = Math.Max(range.start, 0);
            var end = Math.Min(range.end, _text.Length - 1);
            return end < start ? new StringBuffer(string.Empty) : new StringBuffer(_text.Substring(start, end - start + 1));
        }

        /// <summary>Removes leading and trailing whitespace in place.</summary>
        public void Trim() => _text = _text.Trim();

        /// <summary>Restores the text this buffer was created with and returns this buffer.</summary>
        public StringBuffer DiscardChanges()
        {
            _text = _original;
            return this;
        }

        public override string ToString() => _text;

        /// <summary>A span of character indexes; <see cref="end" /> is inclusive.</summary>
        public struct Range
        {
            public int start;
            public int end;

            public bool IsEmpty => end - start + 1 <= 0;

            public static Range WithIndexes(int start, int end) => new() {start = start, end = end};

            public static Range FromIndexWithSize(int start, int size) =>
                new() {start = start, end = start + Math.Max(size, 0) - 1};
        }
    }
}

namespace IniParser.Exceptions
{
    /// <summary>Thrown for a line the parser cannot accept.</summary>
    public class ParsingException : Exception
    {
        public ParsingException(string message, uint lineNumber, string lineContents)
            : base($"{message} (line {lineNumber}: '{lineContents}')")
        {
        }
    }
}
