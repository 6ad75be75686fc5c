/*
 * Holds one contact row's editable fields plus its list state: the load position in Index, and the
 * selection in IsSelected and ImageName, which ContactListViewModel sets together. Every setter
 * raises a change only when the value actually differs. Changing FirstName or LastName also raises
 * FullName, which is derived from both.
 */
using System;

namespace Mobile.Core.ViewModels
{
    public class ContactViewModel : ViewModel
    {
        string _firstName;
        string _lastName;
        string _email;
        string _phone;
        string _phone2;
        string _mobilePhone;
        /// <summary>
        /// Starts as an empty address, so MainAddress is not null unless null is assigned.
        /// </summary>
        AddressViewModel _mainAddress = new AddressViewModel();
        string _note;
        string _company;
        int _index;
        bool _isSelected;
        string _imageName;

        /// <summary>
        /// Joined with one space and not trimmed, and null parts become empty: "Ann" with a null
        /// last name gives "Ann ", and two nulls give " ". ContactListViewModel matches existing
        /// leads on this value.
        /// </summary>
        public string FullName
        {
            get
            {
                return _firstName + " " + _lastName;
            }
        }

        public string FirstName
        {
            get
            {
                return _firstName;
            }
            set
            {
                if (_firstName != value)
                {
                    _firstName = value;
                    OnPropertyChanged();
                    // FullName has no setter of its own, so this extra notification is what lets
                    // bound FullName text follow a first-name edit.
                    OnPropertyChanged(nameof(FullName));
                }
            }
        }

        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                if (_lastName != value)
                {
                    _lastName = value;
                    OnPropertyChanged();
                    // As with FirstName, without this notification a FullName binding would keep
                    // showing the old last name.
                    OnPropertyChanged(nameof(FullName));
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                // Uses ordinal comparison, the same rule string != uses in the other setters, so
                // only an exact, case-sensitive change raises a notification.
                if (String.Equals(_email, value, StringComparison.Ordinal))
                    return;
                _email = value; OnPropertyChanged();
            }
        }

        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                if (_phone != value)
                {
                    _phone = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Phone2
        {
            get
            {
                return _phone2;
            }
            set
            {
                if (_phone2 != value)
                {
                    _phone2 = value;
                    OnPropertyChanged();
                }
            }
        }

        public string MobilePhone
        {
            get
            {
                return _mobilePhone;
            }
            set
            {
                if (_mobilePhone != value)
                {
                    _mobilePhone = value;
                    OnPropertyChanged();
                }
            }
        }

        public AddressViewModel MainAddress
        {
            get { return _mainAddress; }
            set
            {
                if (_mainAddress == value)
                    return;
                _mainAddress = value;
                OnPropertyChanged();
            }
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                if (_note != value)
                {
                    _note = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Company
        {
            get
            {
                return _company;
            }
            set
            {
                if (_company != value)
                {
                    _company = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Set by ContactListViewModel to the row's position in the loaded list, starting at 0 for
        /// the first row.
        /// </summary>
        public int Index
        {
            get { return _index; }
            set
            {
                if (_index == value)
                    return;
                _index = value;
                OnPropertyChanged();
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Name of the row's check image; ContactListViewModel sets it to "button_check.png" on
        /// select and to an empty string on unselect.
        /// </summary>
        public string ImageName
        {
            get { return _imageName; }
            set
            {
                if (String.Equals(_imageName, value, StringComparison.Ordinal))
                    return;
                _imageName = value; OnPropertyChanged();
            }
        }
    }
}
