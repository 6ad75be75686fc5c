/*
 * Base class for the app's view models. It raises PropertyChanged for bindings and adds a Page
 * link, a busy flag, a validation error list and an alert request event. Setting Page or IsBusy to
 * a new value first calls its virtual hook and then raises PropertyChanged. Subclasses record
 * failures through ValidateProperty and call Validate to publish IsValid, Errors and
 * IsValidChanged. DisplayAlert raises OnDisplayAlert with a DisplayAlertArgs whose constructors
 * chain to fill default title, message and cancel text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Mobile.Core.Resources;
using Xamarin.Forms;

namespace Mobile.Core.ViewModels
{
    // Wrapper implementation of INotifyPropertyChanged
    public abstract class ViewModel : INotifyPropertyChanged, IViewModel
    {
        private Page _page;
        private bool _isBusy;

        // Page the view model is part of
        public Page Page
        {
            get { return _page; }
            // OnPageChanged runs before PropertyChanged, so an override that attaches page events
            // sees the new Page before bindings are notified.
            set
            {
                if (_page == value) return;
                _page = value;

                OnPageChanged();
                OnPropertyChanged();
            }
        }

        // Property changed event for wrapper
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler IsBusyChanged;
        public event EventHandler IsValidChanged;

        /// <summary>
        /// The list is changed in place and never replaced, so Errors and IsValid always read the
        /// same instance.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        /// <summary>
        /// Validate is virtual and called here, so a subclass override runs before the subclass
        /// constructor body.
        /// </summary>
        protected ViewModel()
        {
            // Run initial validation
            Validate();
        }

        // True if the view model has no validation errors
        public bool IsValid
        {
            get
            {
                return _errors.Count == 0;
            }
        }
        protected List<string> Errors
        {
            get
            {
                return _errors;
            }
        }

        public virtual string Error
        {
            get
            {
                // Joins the errors one per line and trims the trailing newline. With no errors the
                // result is empty.
                return _errors.Aggregate(new System.Text.StringBuilder(), (b, s) => b.AppendLine(s)).ToString().Trim();
            }
        }

        /// <summary>
        /// Does not re-run any checks itself. The error list changes only through ValidateProperty
        /// or direct edits to Errors.
        /// </summary>
        protected virtual void Validate()
        {
            // Raise property changed whenever validate occurs
            OnPropertyChanged("IsValid");
            OnPropertyChanged("Errors");
            if (IsValidChanged != null)
                IsValidChanged(this, EventArgs.Empty);
        }
        /// <summary>
        /// validate returns true when the error applies: the message is then added once, otherwise
        /// it is removed. Messages are compared by text, so checks that share a message share one
        /// entry; for example, true, true, then false leaves no entry.
        /// </summary>
        protected virtual void ValidateProperty(Func<bool> validate, string error)
        {
            if (validate())
            {
                // Only add the error if it doesn't currently exist
                if (!Errors.Contains(error))
                    Errors.Add(error);
            }
            else
                Errors.Remove(error);
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;

                // The busy hook runs before PropertyChanged, matching the order used by Page.
                OnIsBusyChanged();
                OnPropertyChanged();
            }
        }

        protected virtual void OnIsBusyChanged()
        {
            if (IsBusyChanged != null)
                IsBusyChanged(this, EventArgs.Empty);
        }
        protected virtual void OnPageChanged()
        {
        }

        /// <summary>
        /// Copying the delegate to a local before the null check keeps a handler that unsubscribes
        /// in between from causing a null call. CallerMemberName supplies the calling property's
        /// name when none is passed.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName]String propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region Message Alert
        public event EventHandler<DisplayAlertArgs> OnDisplayAlert;
        /// <summary>
        /// Raises the event only when a handler is attached. Without one, the alert request is
        /// dropped.
        /// </summary>
        protected virtual void DisplayAlert(DisplayAlertArgs args)
        {
            if (OnDisplayAlert != null)
                OnDisplayAlert(this, args);
        }
        #endregion
    }

    // Display alert class
    public class DisplayAlertArgs
    {
        /// <summary>
        /// Each longer constructor chains to a shorter one, so parts it does not set keep these
        /// defaults. For example, new DisplayAlertArgs("Saved") keeps the generic error title and
        /// OK button.
        /// </summary>
        public DisplayAlertArgs()
        {
            Title = Labels.Alert_GenericErrorTitle;
            Message = string.Empty;
            Cancel = Labels.OK;
        }
        public DisplayAlertArgs(string message)
            : this()
        {
            Message = message;
        }
        public DisplayAlertArgs(string title, string message)
            : this(message)
        {
            Title = title;
        }
        public DisplayAlertArgs(string title, string message, string cancel)
            : this(title, message)
        {
            Cancel = cancel;
        }

        public string Title { get; set; }
        public string Message { get; set; }
        public string Cancel { get; set; }
    }
}
