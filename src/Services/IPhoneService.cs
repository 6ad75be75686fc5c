/*
 * Declares device telephony access: read-only cellular and network state, an SMS capability flag,
 * and actions to dial, send or start SMS, email, calls and navigation to an Address.
 */
using Mobile.Core.Models;

namespace Mobile.Core.Services
{
    public interface IPhoneService
    {
        string CellularProvider { get; }
        /// <summary>
        /// These three flags are nullable, so callers must handle null as well as true and false.
        /// </summary>
        bool? IsCellularDataEnabled { get; }
        bool? IsCellularDataRoamingEnabled { get; }
        bool? IsNetworkAvailable { get; }
        string ICC { get; }
        string MCC { get; }
        string MNC { get; }
        bool CanSendSMS { get; }

        void DialNumber(string number);
        void SendSMS(string to, string body);

        void StartSMS(string to);
        void StartEmail(string to);
        void StartCall(string to);
        void StartNavigation(Address address);
    }
}
