using System;
using Mobile.Core.Models;

namespace Mobile.Core.ViewModels
{
    /// <summary>
    /// One cart line as a cart or review page shows it: the saved line (its ID and quantity)
    /// joined to the item the service returned for it (description, image, price, volume).
    /// </summary>
    public class CartItemViewModel : ViewModel
    {
        private int _quantity;

        public CartItemViewModel(Item apiItem, ShoppingCartItem cartItem)
        {
            ID = cartItem.ID;
            ItemID = apiItem.ItemID;
            ItemDescription = apiItem.ItemDescription;
            ImageUrl = apiItem.ImageUrl;
            Price = apiItem.Price;
            BusinessVolume = apiItem.BusinessVolume;
            _quantity = Convert.ToInt32(cartItem.Quantity);
        }

        /// <summary>
        /// The cart line's ID, shared with the saved ShoppingCartItem.
        /// </summary>
        public Guid ID { get; private set; }

        public int ItemID { get; private set; }

        public string ItemDescription { get; private set; }

        public string ImageUrl { get; private set; }

        /// <summary>
        /// Price of one unit.
        /// </summary>
        public decimal Price { get; private set; }

        /// <summary>
        /// Business volume of one unit.
        /// </summary>
        public decimal BusinessVolume { get; private set; }

        /// <summary>
        /// Whole units, as the quantity picker offers them. Set by the picker; the page then copies
        /// it into the saved line.
        /// </summary>
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                if (_quantity == value)
                    return;

                _quantity = value;
                OnPropertyChanged();
            }
        }
    }
}
