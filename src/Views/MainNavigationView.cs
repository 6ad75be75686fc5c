/*
 * Builds the slide-out menu page of a master-detail app. At the top is a header with the signed-in
 * customer's avatar, name, rank and ID; below it is a scrolling list of tappable entries and a
 * sign-out row. The constructor describes each entry as a NavigationListItem whose Page delegate
 * creates the target page only when the entry is tapped. NavigationItem, NavigationItemWithoutIcon
 * and SignOutNavigationItem turn entries into rows, and every entry row routes its tap through
 * OnItemTapped, which swaps the parent's Detail or pushes onto App.Navigation and then closes the
 * drawer. The page must be hosted as the master of a MasterDetailPage, because ParentPage and
 * OnItemTapped cast Parent to that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Mobile.Core.Resources;
using Mobile.Core.Controls;
using Mobile.Core.Gestures;
using Mobile.Core.Views.Reports;
using Mobile.Core.Styles.Fonts;
using Mobile.Core.ViewModels;

using System.Threading;
using System.Threading.Tasks;

namespace Mobile.Core.Views
{
	public class MainNavigationView : ContentPage
	{
		/// <summary>
		/// Backing field for ViewModel, created on first access. It is also the page's binding
		/// context, so the header bindings resolve against this one instance.
		/// </summary>
		MainNavigationViewModel _viewModel;
		/// <summary>
		/// Set once in the constructor: light grey on iOS, white elsewhere. Rows, separators and
		/// the scroll area all share it so they blend into one surface.
		/// </summary>
		readonly Color _globalBackgroundColor;
		/// <summary>
		/// Header avatar, kept as a field so the AvatarUpdated handler can refresh the instance
		/// that IdentityModule created.
		/// </summary>
		Avatar icon;

		MainNavigationViewModel ViewModel
		{
			// Lazy creation means the constructor's first use and every later access share the
			// same view model.
			get { return (_viewModel ?? (_viewModel = new MainNavigationViewModel ())); }
		}

		MasterDetailPage ParentPage
		{
			// Plain cast: it throws InvalidCastException if the parent is any other page type.
			get { return (MasterDetailPage)Parent; }
		}

		public MainNavigationView ()
		{
			Title = Labels.Menu;
			BackgroundColor = App.Colors.Primary;
			Icon = "toolbar_drawer.png";
			Padding = App.Layouts.ModalPadding;
			BindingContext = ViewModel;
			_globalBackgroundColor = Device.OS == TargetPlatform.iOS ? Color.FromHex ("#eeeeee") : Color.White;

			var stack = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(0),
				Spacing = 0
			};

			// Not awaited, so construction carries on while the rank lookup runs.
			ViewModel.GetRankAsync();
			// The header is added to the outer stack rather than the scroll view, so it stays
			// fixed while the menu entries scroll.
			stack.Children.Add (IdentityModule ());

			var scrollView = new ScrollView {
				VerticalOptions = LayoutOptions.FillAndExpand,
				IsClippedToBounds = true,
				BackgroundColor = _globalBackgroundColor
			};

			var container = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Spacing = 0,
				BackgroundColor = _globalBackgroundColor
			};

			// navigation menu must be constructed outside of main view states since it has to be updated
			// when user enters and leaves the subscribe view state
			var sections = new List<INavigationListItem> {
				new NavigationListItem {
					// Page is a factory: no target page is built until the entry is tapped, and
					// each tap builds a fresh one.
					Name = Labels.Dashboard,
					Icon = "dashboard.png",
					Page = () => { return new NavigationPage (new DashboardView ()); }
				},
				new NavigationListItem {
					Name = Labels.CustomerWall,
					Icon = "alerts.png",
					Page = () => { return new NavigationPage (new AlertsListView ()); }
				}
            };
            
			// When SubscriptionID equals 6, these four entries open their real list views.
			// Otherwise the same names and icons, in the same order, all open the Subscribe page.
			// The list is built once here, so a later subscription change only shows after this
			// page is rebuilt.
			if (App.Identity.SubscriptionID == 6) {
				sections.Add (new NavigationListItem {
                    Name = Labels.Commissions,
					Icon = "commissions.png",
					Page = () => { return new NavigationPage (new CommissionsListView ()); }
				});
				sections.Add (new NavigationListItem {
                    Name = Labels.Rank,
					Icon = "rank.png",
					Page = () => { return new NavigationPage (new RankListView ()); }
				});
                sections.Add (new NavigationListItem {
                    Name = Labels.Leads,
					Icon = "leads.png",
                    Page = () => { return new NavigationPage (new LeadListView ()); }
				});
				sections.Add (new NavigationListItem {
                    Name = Labels.Reports,
					Icon = "quickreports.png",
					Page = () => { return new NavigationPage (new DemoReportListView ()); }
				});

			} else {
				sections.Add (new NavigationListItem {
                    Name = Labels.Commissions,
					Icon = "commissions.png",
					Page = () => { return new NavigationPage (new Subscribe ()); }
				});
				sections.Add (new NavigationListItem {
                    Name = Labels.Rank,
					Icon = "rank.png",
					Page = () => { return new NavigationPage (new Subscribe ()); }
				});
                sections.Add (new NavigationListItem {
                    Name = Labels.Leads,
					Icon = "leads.png",
					Page = () => { return new NavigationPage (new Subscribe ()); }
				});
                sections.Add (new NavigationListItem {
                    Name = Labels.Reports,
					Icon = "quickreports.png",
					Page = () => { return new NavigationPage (new Subscribe ()); }
				});
            }

			// Entries from here on are added for every subscription value.
			sections.Add (new NavigationListItem {
                Name = Labels.News,
				Icon = "news.png",
				Page = () => { return new NavigationPage (new NewsListView ()); }
            });
            // GetEventsContent runs inside the delegate, so it reads CustomerID at tap time, not
            // at construction.
            sections.Add (new NavigationListItem {
                Name = Labels.Events,
				Icon = "events.png",
				Page = () => { return new NavigationPage (new ExternalWebView(App.DataService.GetEventsContent(App.Identity.CustomerID))); }
            });
            // The web address is built with string.Format from the current CustomerID. The two
            // trailing flags are passed straight to ExternalWebView.
            sections.Add (new NavigationListItem {
                Name = Labels.Enroll,
				Icon = "enroll.png",
                Page = () => { return new NavigationPage (new ExternalWebView(Labels.Enroll, string.Format ("https://replicated.shop.example/?repid={0}", App.Identity.CustomerID), true, false)); }
            });
            sections.Add (new NavigationListItem {
                Name = Labels.Shop,
				Icon = "shop.png",
                Page = () => { return new NavigationPage (new ExternalWebView(App.DataService.GetShoppingContent(App.Identity.CustomerID))); }
            });

            // This list has no icon
            var secondary_sections = new List<NavigationListItem> {
				new NavigationListItem { Name = Labels.Orders, Page = () => new NavigationPage (new OrderListView ()) },
				new NavigationListItem { Name = Labels.Autoships, Page = () => new NavigationPage (new AutoOrderListView ()) },
				new NavigationListItem {
                    Name = Labels.AutoOrders,
					Page = () => { return new NavigationPage (new ExternalWebView(App.DataService.GetAutoOrdersContent(App.Identity.CustomerID))); }
				},
				new NavigationListItem {
                    Name = Labels.Calendar,
					Page = () => { return new NavigationPage (new EventListView ()); }
				},
				new NavigationListItem {
                    Name = Labels.PointAccounts,
					Page = () => { return new NavigationPage (new ExternalWebView(App.DataService.GetPointAccountsContent(App.Identity.CustomerID))); }
				},
				new NavigationListItem {
                    Name = Labels.Settings,
					Page = () => { return new AccountPortalView (); }
				}
            };

			// Invisible spacer (transparent, zero thickness) that only adds an 8-unit gap above
			// the first entry.
			container.Children.Add (new Separator {
				SpacingAfter = 8,
				SpacingBefore = 0,
				Color = Color.Transparent,
				BackgroundColor = _globalBackgroundColor,
				Thickness = 0
			});
			// Rows appear in list order, so the order of the Add calls above is the on-screen
			// order.
			foreach (var section in sections) {
				container.Children.Add (NavigationItem (section));
			}

			// Visible divider between the icon entries and the secondary entries without icons.
			container.Children.Add (new Separator {
				SpacingAfter = 8,
				SpacingBefore = 8,
				Color = App.Colors.Divider,
				BackgroundColor = _globalBackgroundColor
			});
			foreach (var navItem in secondary_sections) {
				container.Children.Add (NavigationItemWithoutIcon (navItem));
			}

			container.Children.Add (new Separator {
				SpacingAfter = 8,
				SpacingBefore = 8,
				Color = App.Colors.Divider,
				BackgroundColor = _globalBackgroundColor
			});
			// Sign-out sits after the second divider, so it is the last real row.
			container.Children.Add (SignOutNavigationItem ());

			// Trailing spacer coloured like the background, giving bottom room without a visible
			// line.
			container.Children.Add (new Separator {
				SpacingAfter = 8,
				SpacingBefore = 0,
				Color = _globalBackgroundColor,
				BackgroundColor = _globalBackgroundColor,
				Thickness = 0
			});

			scrollView.Content = container;
			stack.Children.Add (scrollView);

			// Used on iOS to overlay edge shadow images on top of the menu.
			var relative = new RelativeLayout ();

			// add main container to browser first to force browser to back so app drawer renders on top
			relative.Children.Add(stack,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => {
					// The main stack fills the whole relative layout; the shadows added after it
					// draw over its edges.
					return parent.Width;
				}),
				Constraint.RelativeToParent((parent) => {
					return parent.Height;
				}));

			var verticalScrollShadow = new Image {
				Source = "gradient_left.png",
				Aspect = Aspect.AspectFill
			};

			relative.Children.Add(verticalScrollShadow,
				Constraint.RelativeToParent((parent) => {
					// The vertical shadow is an 8-unit strip on the right edge. With a parent 300
					// wide, it starts at x 292 and covers 292 to 300 over the full height.
					return parent.Width - 8;
				}),
				Constraint.Constant(0),
				Constraint.Constant(8),
				Constraint.RelativeToParent((parent) => {
					return parent.Height;
				}));

			var horizontalScrollShadow = new Image {
				Source = "gradient_down.png",
				Aspect = Aspect.AspectFill
			};

			// The horizontal shadow is an 8-unit strip along the top at full width.
			relative.Children.Add(horizontalScrollShadow,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.Constant(8));

			// Subscribed in the constructor after IdentityModule has run, so icon is already set
			// when the message arrives. A failed refresh is logged and shown to the user instead
			// of being rethrown.
			MessagingCenter.Subscribe<AccountPortalView>(this, "AvatarUpdated", (sender) => {
				try
				{
					this.icon.Refresh();
				}
				catch(Exception e)
				{
					this.LogWithAlert(e, "There was a problem refreshing your menu avatar, close and re-open the app to refresh");
				}
			});

			// Only iOS gets the relative layout with shadows. Other platforms get the plain stack,
			// so the shadow images are built but never shown there.
			if(Device.OS == TargetPlatform.iOS)
				Content = relative;
			else
				Content = stack;
		}

		// method calls handled asynchronous to prevent selection ripple animation from hanging on
		// long processing methods
		public async Task OnItemTapped (object data)
		{
			// Only these two item types do anything. Any other object just falls through and
			// closes the drawer.
			if (data is NavigationListItem) {
				var navigationItem = data as NavigationListItem;
				// Runs the factory. A null result marks an entry with no page yet: an alert is
				// shown and the method returns early, leaving the drawer open.
				var page = navigationItem.Page ();
				// The url will serve as the location to open in a browser;
				// page will contain stuff that is expected to open a Navigation Page
				if (page == null) {
					// The alert is marshalled to the main thread because this method may resume
					// off it.
					Device.BeginInvokeOnMainThread (
						() => DisplayAlert (navigationItem.Name, Labels.ComingSoon, Labels.OK)
					);
					return;
				}

				// A NavigationPage replaces the Detail. Any other page is pushed onto the current
				// detail's stack, modally when IsModal is set.
				if (page is NavigationPage) {
					// This will force Dashboard to always refresh (making it seem to pull again) when we go back to it,
					// and it's already loaded. Other pages will not refresh however.
					bool forceRefresh = (((NavigationPage)ParentPage.Detail).CurrentPage.GetType () != ((NavigationPage)page).CurrentPage.GetType ()) ||
					                   ((NavigationPage)page).CurrentPage.GetType () == typeof(ExternalWebView);

					// forceRefresh compares the top page of the current Detail with the new page's
					// root type, or is true for ExternalWebView. Tapping Dashboard while
					// DashboardView is on top gives false, so the new page is discarded and Detail
					// stays. Tapping Shop while Shop is showing gives true, because it is an
					// ExternalWebView.
					if (forceRefresh) {
						ParentPage.Detail = page;
						// Repoints App.Navigation at the new detail's stack, so later pushes
						// (header taps, non-NavigationPage entries) land in the visible detail.
						App.Navigation = ParentPage.Detail.Navigation;
					}
				} else {
					if (navigationItem.IsModal) {
						await App.Navigation.PushModalAsync (page);
					} else {
						await App.Navigation.PushAsync (page);
					}
				}
			}
			// External entries open in the system browser. Url is a delegate, evaluated at tap
			// time.
			if (data is ExternalNavigationListItem) {
				var navigationItem = (ExternalNavigationListItem)data;
				// The Uri constructor throws if the delegate returns malformed text.
				Device.OpenUri (new Uri (navigationItem.Url ()));
			}

			// be sure to close drawer
			((MasterDetailPage)Parent).IsPresented = false;
		}

		/// <summary>
		/// Builds the header as a relative layout. The avatar sits at a fixed position, and each
		/// label is placed relative to the view above it, so the chain follows the avatar. It also
		/// subscribes to IdentityUpdated, once per call; the constructor calls it once.
		/// </summary>
		public RelativeLayout IdentityModule ()
		{
			MessagingCenter.Subscribe<ManageProfileViewModel> (this, "IdentityUpdated", (sender) => {
				// Reloads the view model's identity so the bound DisplayName and CustomerID labels
				// pick up profile edits.
				ViewModel.RefreshIdentity();
			});

			var identityModule = new RelativeLayout {
                BackgroundColor = App.Colors.Primary,
                Padding = new Thickness(0),
				VerticalOptions = LayoutOptions.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Binds against the inherited view-model context, so the whole header hides when
            // IsAuthenticated is false.
            identityModule.SetBinding(RelativeLayout.IsVisibleProperty,"IsAuthenticated");

			var background = new Image {
                Source = "background_main_navigation.png",
                Aspect = Aspect.AspectFill
            };

            identityModule.Children.Add(background,
				// left
				Constraint.Constant(0),
				// top
				Constraint.Constant(0),
				// width
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				// height
				Constraint.RelativeToParent((parent) => {
                        // Background height is the avatar's 72 plus three margins plus one body
                        // line and one small line. For example, with Margin 10 and line heights 20
                        // and 16: 72 + 30 + 20 + 16 = 138.
                        return 72 + App.Layouts.Margin * 3 + App.Fonts.Body.LineHeight() + App.Fonts.Small.LineHeight();
				}));
           
			// Stored in the field so the AvatarUpdated handler can refresh this instance.
			this.icon = new Avatar (App.Identity.CustomerID, false);
			// Pushes onto whichever stack App.Navigation points at when tapped, then closes the
			// drawer after the push completes. The name, rank and ID taps below do the same.
			icon.GestureRecognizers.Add(GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
				await App.Navigation.PushAsync(new CustomerView(ViewModel.Identity.CustomerID));
				ParentPage.IsPresented = false;
			}, true));

			// 72 by 72 avatar, offset one margin from the top-left corner.
			identityModule.Children.Add(icon,
				Constraint.Constant(App.Layouts.Margin),
				Constraint.Constant(App.Layouts.Margin),
                Constraint.Constant(72),
                Constraint.Constant(72)
			);

            var userName = new Label
            {
                Font = App.Fonts.Body,
                TextColor = Color.White
            };
            // One-way, so the label only mirrors Identity.DisplayName from the view model.
            userName.SetBinding(Label.TextProperty, "Identity.DisplayName", BindingMode.OneWay);

			var userNameView = App.Controls.DropShadowLabel(userName);
			userNameView.GestureRecognizers.Add(GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
				await App.Navigation.PushAsync(new CustomerView(ViewModel.Identity.CustomerID));
				ParentPage.IsPresented = false;
			}, true));

			identityModule.Children.Add(userNameView,
                //left
				Constraint.RelativeToView (icon, (parent, sibling) => {
					return sibling.X;
				}),
                // top
				Constraint.RelativeToView (icon, (parent, sibling) => {
                    // Top is the avatar's X plus its height plus half a margin. With X and Margin
                    // both 10 and height 72, that is 10 + 72 + 5 = 87.
                    return sibling.X + sibling.Height + App.Layouts.Margin / 2;
				}),
                // width
				Constraint.RelativeToView (icon, (parent, sibling) => {
					// Width is the full header width minus two margins, whatever the avatar's
					// size.
					return parent.Width - (App.Layouts.Margin * 2);
				})
			);

            var rankDescription = new Label {
                FontSize = App.Fonts.Small - 3,
                TextColor = Color.White
            };
            // Bind is a helper that attaches the RankDescription binding to the label.
            rankDescription.Bind(Label.TextProperty, "RankDescription");
            
			var rankDescriptionView = App.Controls.DropShadowLabel(rankDescription);
			rankDescription.GestureRecognizers.Add(GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
				await App.Navigation.PushAsync(new CustomerView(ViewModel.Identity.CustomerID));
				ParentPage.IsPresented = false;
			}, true));

			// Left edge and width are copied from the name view, and the top sits directly below
			// it, so the rank lines up under the name.
			identityModule.Children.Add(rankDescriptionView,
                // left
				Constraint.RelativeToView(userNameView, (parent, sibling) => {
					return sibling.X;
				}),
                // top
				Constraint.RelativeToView(userNameView, (parent, sibling) =>  {
					return sibling.Y + sibling.Height;
				}),
                // width
				Constraint.RelativeToView (userNameView, (parent, sibling) => {
					return sibling.Width;
				})
			);

            var customerID = new Label
            {
                FontSize = App.Fonts.Small - 3,
                TextColor = Color.White,
            };
            // stringFormat wraps the raw CustomerID in the Labels.IDFormat pattern.
            customerID.SetBinding(Label.TextProperty, "Identity.CustomerID", stringFormat: Labels.IDFormat);
		
			var customerIDView = App.Controls.DropShadowLabel(customerID);
			customerIDView.GestureRecognizers.Add(GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
				await App.Navigation.PushAsync(new CustomerView(ViewModel.Identity.CustomerID));
				ParentPage.IsPresented = false;
			}, true));

			// Same stacking rule as the rank: aligned with the rank view and placed directly
			// beneath it.
			identityModule.Children.Add(customerIDView,
                // left
				Constraint.RelativeToView(rankDescriptionView, (parent, sibling) => {
					return sibling.X;
				}),
                // top
                Constraint.RelativeToView(rankDescriptionView, (parent, sibling) => {
                    return sibling.Y + sibling.Height;
				}),
                // width
                Constraint.RelativeToView(rankDescriptionView, (parent, sibling) => {
					return sibling.Width;
				})
			);
            
			return identityModule;
		}

		/// <summary>
		/// Builds a primary row: a 24 by 24 icon inset one margin, with the name to its right. The
		/// model is the row's binding context, and a tap hands it to OnItemTapped.
		/// </summary>
		public RelativeLayout NavigationItem(INavigationListItem model)
		{
			var item = new RelativeLayout{
                BackgroundColor = _globalBackgroundColor,
                Padding = new Thickness (App.Layouts.Margin, App.Layouts.Margin, App.Layouts.Margin, 0),
                BindingContext = model
			};

			var icon = new Image { Source = model.Icon };
			item.Children.Add(icon,
				Constraint.Constant(App.Layouts.Margin),
				Constraint.Constant(App.Layouts.Margin),
				Constraint.Constant(24),
				Constraint.Constant(24)
			);

            var itemName = App.Controls.PrimaryContentLabel(model.Name);
            
			item.Children.Add(itemName,
				// left
				Constraint.RelativeToView (icon, (parent, sibling) => {
					// Label left edge is icon X + icon width + margin. With Margin 10, that is 10
					// + 24 + 10 = 44.
					return sibling.X + sibling.Width + App.Layouts.Margin;
				}),
				// top
				Constraint.RelativeToView (icon, (parent, sibling) => {
					// Raised 2 units so the text lines up visually with the icon.
					return sibling.Y - 2;
				}),
				// width
				Constraint.RelativeToView (icon, (parent, sibling) => {
					// Width is the parent width minus the icon width and one margin.
					return parent.Width - (sibling.Width + App.Layouts.Margin);
				})
			);

            item.GestureRecognizers.Add(GestureRecognizerFactory.AnimatedTapAsync(async (view) => { await OnItemTapped(model); }, smooth: true));

            return item;
		}

		/// <summary>
		/// Builds a secondary row: just the name, inset one margin, 20 units tall, with the same
		/// tap routing as NavigationItem.
		/// </summary>
		public RelativeLayout NavigationItemWithoutIcon(NavigationListItem model)
		{
			var item = new RelativeLayout{
				BackgroundColor = _globalBackgroundColor,
				Padding = new Thickness (App.Layouts.Margin, App.Layouts.Margin, App.Layouts.Margin, 0),
				BindingContext = model
			};

			var itemName = App.Controls.PrimaryContentLabel(model.Name);

			item.Children.Add(itemName,
				// left
				Constraint.Constant(App.Layouts.Margin),
				// top
				Constraint.Constant(App.Layouts.Margin),
				// width
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.Constant(20)
			);

			var gesture = GestureRecognizerFactory.AnimatedTapAsync(async (view) => { await OnItemTapped(model); }, smooth: true);
			// The handler already captures model; CommandParameter also carries it on the
			// recognizer.
			gesture.CommandParameter = model;
			item.GestureRecognizers.Add(gesture);

			return item;
		}

		/// <summary>
		/// Sign-out row with the same layout as the secondary rows, but no binding context and no
		/// OnItemTapped routing.
		/// </summary>
		public RelativeLayout SignOutNavigationItem()
		{
			var item = new RelativeLayout{
				BackgroundColor = _globalBackgroundColor,
				Padding = new Thickness (App.Layouts.Margin, App.Layouts.Margin, App.Layouts.Margin, 0)
			};

			var itemName = App.Controls.PrimaryContentLabel(Labels.SignOut);

			item.Children.Add(itemName,
				// left
				Constraint.Constant(App.Layouts.Margin),
				// top
				Constraint.Constant(App.Layouts.Margin),
				// width
				Constraint.RelativeToParent((parent) => {
					return parent.Width;
				}),
				Constraint.Constant(20)
			);

            item.GestureRecognizers.Add(GestureRecognizerFactory.AnimatedTapAsync(async (view) => {
                // The logout is awaited first, so if LogoutAsync throws, the app stays on the
                // current page.
                await App.DataService.LogoutAsync(CancellationToken.None);
				// Replacing MainPage drops the whole master-detail tree, including this menu, and
				// shows the login screen.
				Xamarin.Forms.Application.Current.MainPage = new LoginView();
			}, smooth: true));

			return item;
		}
	}
}
