/*
 * Immutable pairing of a typed value with a description and optional help text, which defaults to
 * an empty string.
 */
namespace PlatinumTools.Models
{
    public readonly struct ValueContainer<T>
    {
        public ValueContainer(T value, string description, string helpInfo = "")
        {
            this.Value = value;
            this.Description = description;
            this.HelpInfo = helpInfo;
        }

        public T Value { get; }
        public string Description { get; }
        public string HelpInfo { get; }
    }
}
