/*
 * Shows a customer's avatar as a circular web image with a white ring 3 units thick and
 * "avatar.png" as the fallback image. Setting a nonzero CustomerID, directly or through a binding,
 * makes the OnPropertyChanged override call Refresh, which sets ImageUrl to the address
 * GlobalUtilities builds from the ID and the Cache flag. Cache is best set before CustomerID,
 * because changing it later does not reload the image.
 */
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
	public class Avatar : CircleImage
	{
		#region Constructors
		
		public Avatar (bool cache = true)
		{
			Cache = cache;
			StrokeColor = Color.White;
			StrokeThickness = 3;
			DefaultImage = DefaultImageUrl;
		}

		/// <summary>
		/// Chains to the cache constructor first, so the load started by setting CustomerID already
		/// uses the requested Cache value.
		/// </summary>
		public Avatar (int customerID, bool cache = true)
			: this (cache)
		{
			CustomerID = customerID;
		}
		
		/// <summary>
		/// A binding writes through SetValue and never calls the CustomerID setter, so for bound
		/// IDs the reload comes only from the OnPropertyChanged override.
		/// </summary>
		public Avatar (string bindingPath)
			: this (true)
		{
			SetBinding (CustomerIDProperty, new Binding {
				Path = bindingPath,
			});
		}
		
		public Avatar (object bindingContext, string bindingPath)
			: this (bindingPath)
		{
			BindingContext = bindingContext;
		}
		
		#endregion
		
		private bool useCache;

		/// <summary>
		/// Zero is the default and counts as "no customer": it never triggers a load, and a change
		/// to zero clears the address, so the default image shows.
		/// </summary>
		public static readonly BindableProperty CustomerIDProperty = BindableProperty.Create<Avatar, int> (p => p.CustomerID, 0);
		public int CustomerID {
			get {
				return (int)GetValue (CustomerIDProperty);
			} set {
				if (this.CustomerID != value) {
					SetValue (CustomerIDProperty, value);
					OnPropertyChanged ();
				}
			}
		}

		/// <summary>
		/// Stored in a plain field rather than a bindable property; a change affects only the next
		/// Refresh.
		/// </summary>
		public bool Cache {
			get {
				return useCache;
			}
			set {
				if (useCache != value) {
					useCache = value;
					OnPropertyChanged ();
				}
			}
		}
		
		public void Refresh ()
		{
			ImageUrl = GlobalUtilities.GetCustomerAvatarUrl (CustomerID, GlobalUtilities.AvatarType.Default, Cache);
		}

		public string DefaultImageUrl {
			get {
				return "avatar.png";
			}
		}

		protected override void OnPropertyChanged (string propertyName = null)
		{
			base.OnPropertyChanged (propertyName);
			
			// SetValue reports changes under this name, so both bound and directly assigned IDs
			// reach this branch.
			if (propertyName == CustomerIDProperty.PropertyName) {
				if (CustomerID != 0) {
					Refresh ();
				} else {
					ImageUrl = null;
				}
			}
		}
	}
}
