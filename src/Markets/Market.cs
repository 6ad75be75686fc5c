using System;
using System.Collections.Generic;

namespace Mobile.Core.Markets
{
    /// <summary>
    /// The building block for all market classes
    /// </summary>
    public abstract class Market : IMarket
    {
        /// <summary>
        /// GetConfigurations is virtual and runs here, before a derived constructor body. An
        /// override must therefore not depend on properties that constructor sets.
        /// </summary>
        protected Market()
        {
            Configurations = GetConfigurations();
        }

        /// <summary>
        /// String representation of the market. This needs to be in some sort of language that our users can understand.
        /// Example: "China", "Summit", or "Russia"
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Optional. The cookie used to automatically redirect a user to their market. Either this or Countries need to be set.
        /// </summary>
        public string CookieValue { get; set; }

        /// <summary>
        /// The culture code the market will use.
        /// </summary>
        public string CultureCode { get; set; }

        /// <summary>
        /// Whether or not to treat this market as the default
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// A list of two letter country codes to associate with this market. 
        /// These are used to automatically redirect a user to the proper market if a cookie can't be found.
        /// </summary>
        public IEnumerable<string> Countries { get; set; }

        /// <summary>
        /// Any configurations that need to be made to the application based on the market.
        /// </summary>
        public IMarketConfiguration Configurations { get; set; }

        /// <summary>
        /// An overridable method for use in property initializations. Specify code that should generate your
        /// configuration object in here.
        /// </summary>
        /// <returns></returns>
        public virtual IMarketConfiguration GetConfigurations()
        {
            // A market that does not override this ends up with null Configurations.
            return null;
        }
    }
}
