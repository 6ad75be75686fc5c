// Stands in for the phone's dialler, messages, mail and maps apps (the platform's IPhoneService):
// each call prints what the phone would open, e.g. "[phone] call 555-1234", and is kept in Actions.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Mobile.Core.Models;
using Mobile.Core.Services;

namespace Mobile.Stubs.Phone
{
    /// <summary>
    /// Records each dial, message, mail or navigation request as text in a locked list, copied out
    /// by Actions, and prints it; carrier fields are fixed except network availability, read from
    /// the machine.
    /// </summary>
    public sealed class PhoneService : IPhoneService
    {
        readonly List<string> _actions = new List<string>();

        /// <summary>What the phone was asked to do, oldest first, as printed.</summary>
        public IReadOnlyList<string> Actions
        {
            get { lock (_actions) return _actions.ToList(); }
        }

        public string CellularProvider { get { return "Stand-in Mobile"; } }
        public bool? IsCellularDataEnabled { get { return true; } }
        public bool? IsCellularDataRoamingEnabled { get { return false; } }
        public bool? IsNetworkAvailable { get { return NetworkInterface.GetIsNetworkAvailable(); } }
        public string ICC { get { return "us"; } }
        public string MCC { get { return "310"; } }
        public string MNC { get { return "260"; } }
        public bool CanSendSMS { get { return true; } }

        void Do(string action)
        {
            lock (_actions) _actions.Add(action);
            Platform.Print("[phone] " + action);
        }

        public void DialNumber(string number)
        {
            Do("dial " + number);
        }

        public void SendSMS(string to, string body)
        {
            Do("send sms to " + to + ": " + body);
        }

        public void StartSMS(string to)
        {
            Do("new sms to " + to);
        }

        public void StartEmail(string to)
        {
            Do("new email to " + to);
        }

        public void StartCall(string to)
        {
            Do("call " + to);
        }

        public void StartNavigation(Address address)
        {
            if (address == null)
            {
                Do("navigate (no address)");
                return;
            }
            var parts = new[] { address.AddressDisplay, address.CityStateZip, address.Country }.Where(p => !string.IsNullOrWhiteSpace(p));
            Do("navigate to " + string.Join(", ", parts));
        }
    }
}
