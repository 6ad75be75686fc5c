using System;
using System.Collections.Generic;

namespace Mobile.Core.Helpers
{
    /// <summary>
    /// A switch on an object's type:
    /// new TypeSwitch().Case((CreditCard c) => ...).Case((BankAccount b) => ...).Switch(value).
    /// The first case whose type the value is (including base types and interfaces) runs; a value
    /// no case matches, or null, runs none.
    /// </summary>
    public class TypeSwitch
    {
        private readonly List<KeyValuePair<Type, Action<object>>> _cases = new List<KeyValuePair<Type, Action<object>>>();

        public TypeSwitch Case<T>(Action<T> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            _cases.Add(new KeyValuePair<Type, Action<object>>(typeof(T), value => action((T)value)));
            return this;
        }

        /// <summary>
        /// Runs the matching case; true when one ran.
        /// </summary>
        public bool Switch(object value)
        {
            if (value == null)
                return false;

            foreach (var @case in _cases)
            {
                if (@case.Key.IsInstanceOfType(value))
                {
                    @case.Value(value);
                    return true;
                }
            }

            return false;
        }
    }
}
