/*
 * Shows one item's detail page with a parallax hero image and an add-to-cart button. The
 * constructor stores the item ID and binds the title. Initialization loads the item, then RenderUI
 * swaps the loading layout for a hero image placed behind a scroll view. The scroll view holds a
 * transparent spacer, the header and the details. The hero image and both cart buttons are kept in
 * fields because the scroll handler and the button animation act on them after the build.
 */
namespace Mobile.Core.Views
{
	using System;
	using System.Threading.Tasks;
	using System.Linq.Expressions;
	using Xamarin.Forms;
	using Mobile.Core.Controls;
	using Mobile.Core.Converters;
	using Mobile.Core.ViewModels;
	using Mobile.Core.Resources;

	/// <summary>
	/// Auto order item view.
	/// </summary>
	public class AutoOrderItemView : AuthenticatedContentPage<AutoOrderItemViewModel>
	{
		/// <summary>
		/// Price button, created in ItemHeader and briefly hidden by AnimateAddToCartButton.
		/// </summary>
		private Button AddToCart_On;
		/// <summary>
		/// Confirmation button stacked at the same spot and width as AddToCart_On; it starts
		/// hidden, at scale 0 and fully transparent.
		/// </summary>
		private Button AddToCart_Off;
		/// <summary>
		/// Set in RenderUI and read by the scroll handler, which checks it for null.
		/// </summary>
		private Image BackgroundImage;

		public AutoOrderItemView(int itemID)
		{
			ViewModel.ItemID = itemID;
			// The title is bound rather than set because Item is only loaded later, by
			// GetItemAsync.
			SetBinding(ContentPage.TitleProperty, new Binding("Item.ItemDescription"));
			Content = new LoadingLayout();
		}

		protected override async void OnInitializing()
		{
			base.OnInitializing();

			try
			{
				await ViewModel.GetItemAsync();
				await OnInitializingSuccessAsync();
			}
			catch (Exception ex)
			{
				OnInitializingError(ex);
			}
		}

		/// <summary>
		/// The base success handling is awaited first, so RenderUI builds the page only after the
		/// item has loaded.
		/// </summary>
		protected override async Task OnInitializingSuccessAsync()
		{
			await base.OnInitializingSuccessAsync ();
			RenderUI ();
		}

		protected void RenderUI()
		{
			// Content container
			var parentView = new RelativeLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			// Hero image 
			BackgroundImage = App.Controls.BackgroundImage();
			BackgroundImage.SetBinding (Image.SourceProperty, new Binding {
                Path = "Item.ImageUrl",
                Converter = new ValueConverter<ImageSource> (value => {
                    var url = value as string;
                    return String.IsNullOrEmpty (url) ? ImageSource.FromFile ("icon_missingimage.png") : ImageSource.FromUri (new Uri (url));
                })
            });
			// Hidden when the item has no image URL, so the missing-image fallback from the source
			// binding is not shown as a hero.
			BackgroundImage.SetBinding (Image.IsVisibleProperty, new Binding { 
                Path = "Item.ImageUrl", 
                Converter = new ValueConverter<bool> (value => {
                    return !String.IsNullOrEmpty (value as string);
                })
            });

            // The height is half the width, capped at 400: a 360-wide page gives 180 and a
            // 1000-wide page gives 400. ItemImage uses the same rule so its spacer lines up with
            // this image.
            parentView.Children.Add (BackgroundImage,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => parent.Width),
				Constraint.RelativeToParent ((parent) => parent.Width / 2 <= 400 ? parent.Width / 2 : 400));

	
            var scrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
			};

			scrollView.Scrolled += (sender, args) => {
				if (BackgroundImage == null)
					return;

				double opacity;

				// Shifting the image up by half the scroll distance makes it move slower than the
				// content; for example, ScrollY 100 gives a translation of -50.
				BackgroundImage.TranslationY = -(args.ScrollY / 2f);

				var h = BackgroundImage.Height;
				// Once the scroll passes the image's height, the translation still updates but the
				// opacity keeps its last value.
				if(args.ScrollY > h){
					return;
				}

				// With a height of 180 and a ScrollY of 90, the ratio is 0.5, so the image shows
				// at opacity 0.5. A negative ScrollY clamps to 0 and leaves the image fully
				// opaque.
				opacity = args.ScrollY / h;
				if(opacity < 0)
					opacity = 0;
				if(opacity > 1)
					opacity = 1;

				BackgroundImage.Opacity = 1f - opacity;
			};

			// Wrapper content
			var wrapperContent = new StackLayout {
				Orientation = StackOrientation.Vertical, 
				HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0 
			};

			// The spacer must come first so the header starts just below the hero image showing
			// through from behind.
			wrapperContent.Children.Add (ItemImage ());
			wrapperContent.Children.Add (ItemHeader ());
			wrapperContent.Children.Add (App.Controls.Separator ());
			wrapperContent.Children.Add (ItemDetails ());

			scrollView.Content = wrapperContent;

			parentView.Children.Add (scrollView,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => parent.Width),
				Constraint.RelativeToParent ((parent) => parent.Height));

			Content = parentView;
		}

		/// <summary>
		/// A transparent block as tall as the hero image lets the image show through the top of the
		/// scrolled content. A 16-unit upward gradient along its bottom edge leads into the header.
		/// </summary>
		protected Layout<View> ItemImage()
		{
			// Body image
			var parentView = new RelativeLayout {
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			var boxView = new BoxView {
				Color = Color.Transparent
			};
			parentView.Children.Add (boxView,
				Constraint.Constant (0),
				Constraint.Constant (0),
				Constraint.RelativeToParent ((parent) => parent.Width),
				Constraint.RelativeToParent ((parent) => parent.Width / 2 <= 400 ? parent.Width / 2 : 400));

			var overlayImage = new HorizontalGradient { 
				Orientation = HorizontalGradientOrientation.Up
			};
		
			// On a 360-wide page the spacer is 180 high, so the gradient spans y 164 to 180.
			parentView.Children.Add (overlayImage,
				Constraint.RelativeToParent ((parent) => parent.X),
				Constraint.RelativeToView(boxView, (parent, sibling) => sibling.Height - 16),
				Constraint.RelativeToParent ((parent) => parent.Width),
				Constraint.Constant(16));

			return parentView;
		}

		protected Layout<View> ItemHeader()
		{
			// Header content
			var headerContent = new StackLayout {
				BackgroundColor = Color.White,
				Padding = new Thickness (App.Layouts.Margin),
				Orientation = StackOrientation.Vertical, 
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill,
				Spacing = 0 
			};

			// Item description
			var descriptionLabel = App.Controls.PrimaryContentLabel ();
			descriptionLabel.SetBinding (Label.TextProperty, "Item.ItemDescription");
			headerContent.Children.Add (descriptionLabel);

			// Item code 
			var codeLabel = App.Controls.SecondaryContentLabel ();
			// The item code is the only argument passed to the Labels.SKUFormat format string.
			codeLabel.SetBinding(Label.TextProperty, new Binding {
					Path = "Item.ItemCode",
                    Converter = new ValueConverter<string> (value => String.Format(Labels.SKUFormat, value))
				});
			headerContent.Children.Add (codeLabel);
			headerContent.Children.Add (App.Controls.VerticalSpacer (App.Layouts.Margin));
			
			var addToCartContainer = new RelativeLayout {
				HorizontalOptions = LayoutOptions.End
			};
			AddToCart_On = new Button {
				WidthRequest = 120,
				Image = "button_addtocart.png",
				FontSize = App.Fonts.Button.FontSize,
				BorderRadius = 0,
				BorderWidth = 0,
				BackgroundColor = App.Colors.Primary,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.End
			};
			AddToCart_On.SetBinding (Button.TextProperty, new Binding {
                Path = "Item.Price",
                Converter = new CurrencySignConverter ()
            });
			// The cart is updated first, then the button swap animates; AddItemToCart is not
			// awaited.
			AddToCart_On.Clicked += async (object sender, EventArgs e) => {
				ViewModel.AddItemToCart ();
				await AnimateAddToCartButton (sender, e);
			};
			addToCartContainer.Children.Add (AddToCart_On,
				Constraint.Constant (0),
				Constraint.Constant (0));

			AddToCart_Off = new Button {
				IsVisible = false,
				WidthRequest = AddToCart_On.WidthRequest,
				Scale = 0,
				Opacity = 0,
				Text = "  " + Labels.Added,
				Image = "button_check.png",
				FontSize = App.Fonts.Button.FontSize,
				BorderRadius = 0,
				BorderWidth = 0,
				BorderColor = App.Colors.Primary,
				BackgroundColor = Color.Transparent,
				TextColor = App.Colors.Primary,
				HorizontalOptions = LayoutOptions.End
			};
			addToCartContainer.Children.Add (AddToCart_Off,
				Constraint.Constant (0),
				Constraint.Constant (0));

			headerContent.Children.Add (addToCartContainer);

			return headerContent;
		}

		protected Layout<View> ItemDetails()
		{
			// Details content
			var bodyContent = new StackLayout {
				BackgroundColor = Color.White,
				Padding = new Thickness (App.Layouts.Margin),
				Orientation = StackOrientation.Vertical, 
				HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill,
				Spacing = App.Layouts.Margin 
			};
			// The whole details block, subheader included, is hidden when the item has no long
			// detail text.
			bodyContent.SetBinding(StackLayout.IsVisibleProperty, new Binding {
                Path = "Item.LongDetail",
                Converter = new ValueConverter<bool> (value => !String.IsNullOrEmpty (value as string))
            });

			var subHeaderLabel = App.Controls.SubheaderLabel (Labels.ItemDetails);
			bodyContent.Children.Add (subHeaderLabel);

			var detailContent = App.Controls.MultilineLabel (null, 1);
			detailContent.SetBinding (Label.TextProperty, "Item.LongDetail");
			bodyContent.Children.Add (detailContent);

			return bodyContent;
		}


		/// <summary>
		/// The price button hides at once, and the confirmation scales and fades in over 250 ms
		/// with spring easing. After 1250 ms the price button returns, and the confirmation is
		/// hidden and reset to scale 0 and opacity 0 for the next tap. The animation calls are not
		/// awaited, so each pair runs together.
		/// </summary>
		protected async Task AnimateAddToCartButton(object sender, EventArgs e)
		{
			AddToCart_On.IsVisible = false;
			AddToCart_On.ScaleTo (0);
			AddToCart_On.FadeTo (0);

			AddToCart_Off.IsVisible = true;
			
			AddToCart_Off.ScaleTo (1, 250, Easing.SpringOut);
			AddToCart_Off.FadeTo (1, 250, Easing.SpringOut);

			await Task.Delay (1250);

			AddToCart_On.IsVisible = true;

			AddToCart_On.ScaleTo (1, 250, Easing.SpringOut);
			AddToCart_On.FadeTo (1, 250, Easing.SpringOut);

			AddToCart_Off.IsVisible = false;
			AddToCart_Off.ScaleTo (0);
			AddToCart_Off.FadeTo (0);
		}
	}
}
