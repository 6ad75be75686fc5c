/*
 * Shows the detail page for one item. The constructor stores the item ID and shows a loading
 * layout. Initialization then fetches the item and, on success, replaces the content with the full
 * layout; an exception from either step goes to the error handler. The layout puts a parallax
 * background image behind a scroll view whose content starts with a transparent spacer the same
 * size as the image, followed by a header and a details section. Item values reach the controls
 * through bindings on "Item.*" paths.
 */
using System;
using Mobile.Core.Converters;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
	public class ItemView : AuthenticatedContentPage<ItemViewModel>
	{
		/// <summary>
		/// AddToCart_On and AddToCart_Off sit at the same spot in one RelativeLayout, and
		/// AnimateAddToCartButton swaps which one is visible.
		/// </summary>
		private Button AddToCart_On;		
		private Button AddToCart_Off;
		/// <summary>
		/// Kept as a field because the scroll handler in RenderUI moves and fades it.
		/// </summary>
		private Image BackgroundImage;

		public ItemView(int itemID)
		{
			// Only the ID is set here; the page shows the loading layout until initialization
			// replaces it.
			this.ViewModel.ItemID = itemID;			
			this.SetBinding(TitleProperty, new Binding("Item.ItemDescription"));
			this.Content = new LoadingLayout();
		}

		/// <summary>
		/// An async void override cannot pass exceptions to its caller, so failures are caught
		/// here.
		/// </summary>
		protected async override void OnInitializing()
		{
			base.OnInitializing();

			try
			{
				// RenderUI runs only after the fetch completes without throwing.
				await this.ViewModel.GetItemAsync();
				await this.OnInitializingSuccessAsync();
			}
			catch (Exception e)
			{
				this.OnInitializingError(e);
			}
		}

		protected async override Task OnInitializingSuccessAsync()
		{
			await base.OnInitializingSuccessAsync();

			this.RenderUI();
		}

		protected void RenderUI()
		{
			var layout = new RelativeLayout()
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};

			this.BackgroundImage = App.Controls.BackgroundImage();
			// A null or empty URL maps to a bundled placeholder. Any other string goes to the Uri
			// constructor, which throws if it is not a valid absolute URI.
			this.BackgroundImage.SetBinding(Image.SourceProperty, new Binding
			{
				Path = "Item.ImageUrl",
				Converter = new ValueConverter<ImageSource>(value =>
				{
					var url = value as string;

					if (String.IsNullOrEmpty(url))
					{
						return ImageSource.FromFile("icon_missingimage.png");
					}
					else
					{
						return ImageSource.FromUri(new Uri(url));
					}
				})
			});

			this.BackgroundImage.SetBinding(Image.IsVisibleProperty, new Binding
			{
				Path = "Item.ImageUrl",
				Converter = new ValueConverter<bool>(value => !String.IsNullOrEmpty(value as string))
			});

			// Height is half the width, capped at 400. For example, width 600 gives 300, and width
			// 1000 gives 400.
			layout.Children.Add(
				this.BackgroundImage,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => (parent.Width / 2) <= 400 ? (parent.Width / 2) : 400));

			var scroller = new ScrollView
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand
			};
			// The image moves up at half the scroll speed and fades linearly over its own height.
			// For example, with height 300 and ScrollY 150, TranslationY is -75 and Opacity is
			// 0.5.
			scroller.Scrolled += (sender, args) =>
			{
				if (this.BackgroundImage == null)
				{
					return;
				}

				this.BackgroundImage.TranslationY = -(args.ScrollY / 2);

				var height = this.BackgroundImage.Height;

				// Past the image height, the opacity update is skipped.
				if (args.ScrollY > height)
				{
					return;
				}

				var value = args.ScrollY / height;

				// A negative ScrollY is clamped to 0, which keeps the opacity at 1.
				if (value < 0)
				{
					value = 0;
				}

				if (value > 1)
				{
					value = 1;
				}

				this.BackgroundImage.Opacity = 1 - value;
			};

			var container = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0
			};

			// This spacer gives the header the same offset as the background image's height, so
			// the header starts where the image ends.
			container.Children.Add(this.ItemImage());
			container.Children.Add(this.ItemHeader());
			container.Children.Add(App.Controls.Separator());
			container.Children.Add(this.ItemDetails());

			scroller.Content = container;

			layout.Children.Add(
				scroller,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));

			this.Content = layout;
		}

		protected Layout<View> ItemImage()
		{
			var parent = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand
			};

			var box = new BoxView
			{
				Color = Color.Transparent
			};

			parent.Children.Add(
				box,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(p => p.Width),
				Constraint.RelativeToParent(p => (p.Width / 2) <= 400 ? (p.Width / 2) : 400));

			var gradient = new Controls.HorizontalGradient
			{
				Orientation = Controls.HorizontalGradientOrientation.Up
			};

			// A 16-unit gradient strip covers the bottom edge of the spacer box.
			parent.Children.Add(
				gradient,
				Constraint.RelativeToParent(p => p.X),
				Constraint.RelativeToView(box, (p, s) => s.Height - 16),
				Constraint.RelativeToParent(p => p.Width),
				Constraint.Constant(16));

			return parent;
		}

		protected Layout<View> ItemHeader()
		{
			var layout = new StackLayout
			{
				BackgroundColor = Color.White,
				Padding = App.Layouts.Margin,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Spacing = 0
			};

			var nameLabel = App.Controls.PrimaryContentLabel(isBold: true);
			nameLabel.SetBinding(Label.TextProperty, "Item.ItemDescription");
			layout.Children.Add(nameLabel);

			var itemCodeLabel = App.Controls.SecondaryContentLabel();
			itemCodeLabel.SetBinding(Label.TextProperty, new Binding
			{
				Path = "Item.ItemCode",
				Converter = new ValueConverter<string>(value =>
				{
					return string.Format(Labels.SKUFormat, value);
				})
			});
			layout.Children.Add(itemCodeLabel);

			layout.Children.Add(App.Controls.VerticalSpacer(App.Layouts.Margin));

			var container = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.End
			};

			this.AddToCart_On = new Button
			{
				WidthRequest = 120,
				Image = "button_addtocart.png",
				FontSize = App.Fonts.Button.FontSize,
				BorderRadius = 0,
				BorderWidth = 0,
				BackgroundColor = App.Colors.Primary,
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.End
			};
			// The button text is the price, formatted by CurrencySignConverter.
			this.AddToCart_On.SetBinding(Button.TextProperty, new Binding
			{
				Path = "Item.Price",
				Converter = new CurrencySignConverter()
			});

			// The item is added before the feedback animation starts. While the animation runs,
			// AddToCart_On is hidden.
			this.AddToCart_On.Clicked += async (sender, e) =>
			{
				this.ViewModel.AddItemToCart();
				await this.AnimateAddToCartButton(sender, e);
			};
			container.Children.Add(this.AddToCart_On, Constraint.Constant(0), Constraint.Constant(0));

			// This button starts hidden at scale 0 and opacity 0. It copies the width of
			// AddToCart_On so the swap does not shift the layout.
			this.AddToCart_Off = new Button
			{
				IsVisible = false,
				WidthRequest = this.AddToCart_On.WidthRequest,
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
			container.Children.Add(this.AddToCart_Off, Constraint.Constant(0), Constraint.Constant(0));

			layout.Children.Add(container);

			return layout;
		}

		protected Layout<View> ItemDetails()
		{
			var layout = new StackLayout
			{
				BackgroundColor = Color.White,
				Padding = App.Layouts.Margin,
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Spacing = App.Layouts.Margin
			};

			// The whole details section is hidden when LongDetail is null or empty.
			layout.SetBinding(IsVisibleProperty, new Binding
			{
				Path = "Item.LongDetail",
				Converter = new ValueConverter<bool>(value => !String.IsNullOrEmpty(value as string))
			});

			var itemDetailsLabel = App.Controls.SubheaderLabel(Labels.ItemDetails);
			layout.Children.Add(itemDetailsLabel);

			var longDetailLabel = App.Controls.MultilineLabel();
			longDetailLabel.SetBinding(Label.TextProperty, "Item.LongDetail");
			layout.Children.Add(longDetailLabel);

			return layout;
		}

		protected async Task AnimateAddToCartButton(object sender, EventArgs e)
		{
			this.AddToCart_On.IsVisible = false;
			// A duration of 0 applies the change at once. These animation calls are not awaited,
			// so they run concurrently.
			this.AddToCart_On.ScaleTo(0, 0);
			this.AddToCart_On.FadeTo(0, 0);

			this.AddToCart_Off.IsVisible = true;
			this.AddToCart_Off.ScaleTo(1, 250, Easing.SpringOut);
			this.AddToCart_Off.FadeTo(1, 250, Easing.SpringOut);

			// AddToCart_Off animates in over 250 ms and stays visible until 1250 ms after the
			// swap, when the original button animates back.
			await System.Threading.Tasks.Task.Delay(1250);

			this.AddToCart_On.IsVisible = true;
			this.AddToCart_On.ScaleTo(1, 250, Easing.SpringOut);
			this.AddToCart_On.FadeTo(1, 250, Easing.SpringOut);

			this.AddToCart_Off.IsVisible = false;
			this.AddToCart_Off.ScaleTo(0, 0);
			this.AddToCart_Off.FadeTo(0, 0);
		}
	}
}
