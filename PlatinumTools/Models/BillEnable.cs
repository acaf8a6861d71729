/*
 * Holds four boolean flags and a name, and routes every write through the inherited SetProperty.
 * SetAll and ToString are the only members that act on all of the values together.
 */
namespace PlatinumTools.Models {
    
    public class BillEnable : ObservableModel {
        
        private bool _leftUpEnabled;
        
        private bool _rightUpEnabled;
        
        private bool _leftDownEnabled;
        
        private bool _rightDownEnabled;
        /// <summary>
        /// _name starts as an empty string rather than null, so Name and ToString see text unless a
        /// caller assigns null.
        /// </summary>
        private string _name = string.Empty;

        public bool LeftUpEnabled {
            get {
                return _leftUpEnabled;
            }
            set {
                SetProperty(ref _leftUpEnabled, value);
            }
        }
        
        public bool RightUpEnabled {
            get {
                return _rightUpEnabled;
            }
            set {
                SetProperty(ref _rightUpEnabled, value);
            }
        }
        
        public bool LeftDownEnabled {
            get {
                return _leftDownEnabled;
            }
            set {
                SetProperty(ref _leftDownEnabled, value);
            }
        }
        
        public bool RightDownEnabled {
            get {
                return _rightDownEnabled;
            }
            set {
                SetProperty(ref _rightDownEnabled, value);
            }
        }
        
        public string Name {
            get {
                return _name;
            }
            set {
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Assigns through the properties rather than the fields, so each flag still passes through
        /// SetProperty. The writes happen one at a time in the order LU, RU, LD, RD.
        /// </summary>
        public void SetAll(bool enabled) {
            this.LeftUpEnabled = enabled;
            this.RightUpEnabled = enabled;
            this.LeftDownEnabled = enabled;
            this.RightDownEnabled = enabled;
        }

        /// <summary>
        /// With Name "A" and only LeftUpEnabled set, this yields
        /// name=A,LU=True,RU=False,LD=False,RD=False.
        /// </summary>
        public override string ToString() => $"name={this.Name},LU={this.LeftUpEnabled},RU={this.RightUpEnabled},LD={this.LeftDownEnabled},RD={this.RightDownEnabled}";
    }
}
