using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// A link the member can text to a lead: what the row says, the address sent, and whether it
    /// has been sent from this page.
    /// </summary>
    public class LeadMessagingAction : INotifyPropertyChanged
    {
        private bool _sent;

        public LeadMessagingAction(string label, string address)
        {
            Label = label;
            Address = address;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Label { get; private set; }

        public string Address { get; private set; }

        public bool Sent
        {
            get { return _sent; }
            set
            {
                if (_sent == value)
                    return;

                _sent = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
