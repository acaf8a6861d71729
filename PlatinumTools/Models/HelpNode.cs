/*
 * Tree node of help text for data binding. Name and Description raise change notifications through
 * ObservableModel. SubInfo holds child nodes copied from the constructor argument, and is empty
 * when null is passed.
 */
using System.Collections.ObjectModel;

namespace PlatinumTools.Models
{
    public class HelpNode : ObservableModel
    {
        public HelpNode(IEnumerable<HelpNode>? subInfo = null)
        {
            subInfo = subInfo ?? Enumerable.Empty<HelpNode>();
            this.SubInfo = new ObservableCollection<HelpNode>(subInfo);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        private string _name = string.Empty;

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }
        private string _description = string.Empty;

        /// <summary>
        /// Only the collection instance is fixed; children can still be added or removed and bound
        /// views are notified.
        /// </summary>
        public ObservableCollection<HelpNode> SubInfo { get; }
}
}
