/*
 * Shows one lead's details. The constructor binds the title to the lead's name and shows a loading
 * placeholder. Each time the page appears while authenticated, it loads the lead through the view
 * model and then rebuilds the whole page: share-link rows, phone, email and address rows, and
 * toolbar items that differ by platform. The protected builders read the view model as it stands,
 * so they only produce rows after GetLead has filled it. Toolbar items added on appearing are
 * cleared on disappearing, so repeated visits do not stack duplicates.
 */
using System;
using System.Collections.Generic;
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Gestures;
using Mobile.Core.Models;
using Mobile.Core.ViewModels;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class LeadDetailView : AuthenticatedContentPage
    {
        /// <summary>
        /// Lead identifier handed to GetLead on every appearance. It is Guid.Empty when the
        /// parameterless constructor is used.
        /// </summary>
        private Guid _leadID;
        private LeadViewModel _viewModel;
        private string _test;

        LeadViewModel ViewModel
        {
            get
            {
                // Creates the view model on first access. The constructor triggers that, so every
                // later read, the bindings and the toolbar commands all share one instance.
                return _viewModel ?? (_viewModel = new LeadViewModel());
            }
        }

        public LeadDetailView() : this (Guid.Empty)
        {
        }

        public LeadDetailView(Guid leadID)
        {
            _leadID = leadID;
            ViewModel.IsBusy = true;
            BindingContext = ViewModel;
            // Gives the view model this page. The same page instance is later passed as the delete
            // command's parameter.
            ViewModel.Page = this;

            // make sure our title reflects an empty name
            this.Bind(TitleProperty, "FullName", new ValueConverter<string>((value) => {
                // Null, empty or whitespace names such as "  " become the UnnamedLead label. Any
                // other name is returned unchanged.
                var name = (string)value;
                if (String.IsNullOrWhiteSpace(name))
                {
                    name = Mobile.Core.Resources.Labels.UnnamedLead;
                }
                return name;
            }));

            // Placeholder shown until OnAuthenticatedAppearing replaces Content with the built
            // scroll view.
            Content = new LoadingLayout();
        }

        /// <summary>
        /// Appends a share-link subheader, one row per messaging action and a closing separator.
        /// When the action list is null or empty it adds nothing at all, so no header is left
        /// without rows.
        /// </summary>
        protected void AddSharableLinks(Layout<View> layout)
        {
            if (ViewModel.MessagingActions == null || ViewModel.MessagingActions.Count == 0)
            {
                return;
            }

            var subheader = App.Controls.Subheader(Mobile.Core.Resources.Labels.ShareLink);
            layout.Children.Add(subheader);

            // Each row's BindingContext is its own action. The Sent binding on the secondary icon
            // below resolves against that action.
            Func<LeadMessagingAction, ListItemLayout> makeListItemLayout = (messageAction) =>
            {
                return new ListItemLayout()
                {
                    BindingContext = messageAction,
                    ForcePrimaryIconSpacing = true,
                    PrimaryIconSize = IconSize.Half,
                    PrimaryContent = new List<View>() { App.Controls.PrimaryContentLabel(messageAction.Label) },
                    PrimaryGestures = new List<IGestureRecognizer>()
                    {
                        GestureRecognizerFactory.AnimatedTap(async (view) =>
                        {
                            // A tap does nothing when the action has no address or the device has
                            // no phone service.
                            if(!string.IsNullOrEmpty(messageAction.Address) && App.Device.PhoneService != null)
                            {
                                // The link goes out by SMS, so a lead without a mobile number gets
                                // an alert and the send is abandoned.
                                if(string.IsNullOrEmpty(ViewModel.MobilePhone))
                                {
                                    await DisplayAlert(Mobile.Core.Resources.Labels.Error_SharedLinkFailed, Mobile.Core.Resources.Labels.Error_MobilePhoneRequiredForSMS, Mobile.Core.Resources.Labels.OK);
                                    return;
                                }

                                if(!App.Device.PhoneService.CanSendSMS)
                                {
                                    await DisplayAlert(Mobile.Core.Resources.Labels.Error_SharedLinkFailed, Mobile.Core.Resources.Labels.Error_SMSServiceUnavailable, Mobile.Core.Resources.Labels.OK);
                                    return;
                                }

                                var shouldSendLink = true;

                                // iOS sends without a confirmation dialog. Other platforms ask
                                // first, and DisplayAlert with accept and cancel buttons returns
                                // true only when Yes is chosen.
                                if (Device.OS != TargetPlatform.iOS)
                                {
                                    shouldSendLink = await DisplayAlert(Mobile.Core.Resources.Labels.ConfirmSendingLink, string.Format(Mobile.Core.Resources.Labels.ConfirmSendingLinkToXFormat, ViewModel.FullName), Mobile.Core.Resources.Labels.Yes, Mobile.Core.Resources.Labels.No);
                                    App.Logger.Log("LeadDetailView Send link on non-ios comfirmed");
                                }

                                if (shouldSendLink)
                                {
                                    try
                                    {
                                        // Failures thrown while the command executes are logged
                                        // and shown to the user under the shared-link error title.
                                        ViewModel.SendLinkCommand.Execute(messageAction);
                                        App.Logger.Log("SMS sent to Lead");
                                    }
                                    catch(Exception ex)
                                    {
                                        this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_SharedLinkFailed);
                                    }
                                }
                            }
                        }, true)
                    }
                };
            };

            foreach (var messageAction in this.ViewModel.MessagingActions)
            {
                var listItem = makeListItemLayout(messageAction);
                listItem.PrimaryIcon = new Image
                {
                    Source = "icon_share.png"
                };

                // The checkbox image follows the action's Sent value: true shows the "on" image
                // and false the "off" image. The cast expects Sent to be a bool.
                var sentIcon = new Image
                {
                    BindingContext = messageAction
                }.Bind(Image.SourceProperty, "Sent",
                    (isSent) => ((bool)isSent) ? "icon_checkbox_on.png" : "icon_checkbox_off.png");
                listItem.SecondaryIcon = sentIcon;
                
                layout.Children.Add(listItem);
            }

            var separator = App.Controls.Separator();
            // Half the standard margin of space sits above the separator that closes the share
            // section.
            separator.SpacingBefore =  App.Layouts.Margin / 2;
            layout.Children.Add(separator);
        }

        /// <summary>
        /// Builds up to three phone rows in a fixed order: home, work, mobile. Each row appears
        /// only when its number is non-empty, so a lead with no numbers yields an empty list.
        /// Tapping a row starts a call to the number shown.
        /// </summary>
        protected List<Layout<View>> PhoneNumbers()
        {
            var result = new List<Layout<View>>();

            // The number is both the row's BindingContext and its primary text. The label (Home,
            // Work or Mobile) is the secondary text.
            Func<string, string, string, ListItemLayout> makeListItemLayout = (label, value, bindingPath) =>
            {
                return new ListItemLayout()
                {
                    BindingContext = value,
                    ForcePrimaryIconSpacing = true,
                    PrimaryContent = new List<View>() { App.Controls.PrimaryContentLabel(value), App.Controls.SecondaryContentLabel(label) },
                    PrimaryGestures = new List<IGestureRecognizer>()
                    {
                        GestureRecognizerFactory.AnimatedTap((view) =>
                        {
                            // Empty numbers and devices without a phone service are ignored. Call
                            // failures are logged and alerted.
                            if(!string.IsNullOrEmpty(value) && App.Device.PhoneService != null)
                            {
                                try {
                                    App.Device.PhoneService.StartCall(value);
                                }
                                catch(Exception ex) {
                                    this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_UnableToStartPhoneService);
                                }
                            }
                        }, true)
                    }
                };
            };

            if (!string.IsNullOrEmpty(ViewModel.Phone))
            {
                var listItem = makeListItemLayout(Mobile.Core.Resources.Labels.Home, ViewModel.Phone, "Phone");
                // Only the home row gets a primary phone icon.
                listItem.PrimaryIcon = new Image
                {
                    Source = "phone.png"
                };
                result.Add(listItem);
            }

            if (!string.IsNullOrEmpty(ViewModel.Phone2))
            {
                var listItem = makeListItemLayout(Mobile.Core.Resources.Labels.Work, ViewModel.Phone2, "Phone2");
                result.Add(listItem);
            }

            if (!string.IsNullOrEmpty(ViewModel.MobilePhone))
            {
                var listItem = makeListItemLayout(Mobile.Core.Resources.Labels.Mobile, ViewModel.MobilePhone, "MobilePhone");

                // The SMS icon and its tap gesture are added only when a phone service exists at
                // build time.
                if(App.Device.PhoneService != null)
                {
                    listItem.SecondaryIcon = new Image
                    {
                        Source = "icon_sms.png"
                    };
                    
                    listItem.SecondaryGestures.Add(GestureRecognizerFactory.AnimatedTap((view)=>
                    {
                        // Reads MobilePhone again at tap time rather than using the value captured
                        // when the row was built.
                        if(!string.IsNullOrEmpty(ViewModel.MobilePhone) )
                        {
                            App.Device.PhoneService.StartSMS( ViewModel.MobilePhone);
                        }

                    }, true));

                }

                result.Add(listItem);
            }

            return result;

        }

        /// <summary>
        /// Returns zero or one row. A row appears only for a non-empty Email, and tapping it opens
        /// the device's email action for that address.
        /// </summary>
        protected List<Layout<View>> Emails()
        {
            var result = new List<Layout<View>>();

            if (!string.IsNullOrEmpty(ViewModel.Email))
            {
                var listItem = new ListItemLayout()
                {
                    BindingContext = ViewModel.Email,
                    ForcePrimaryIconSpacing = true,
                    PrimaryContent = new List<View>() { App.Controls.PrimaryContentLabel(ViewModel.Email) },
                    PrimaryGestures = new List<IGestureRecognizer>()
                    {
                        GestureRecognizerFactory.AnimatedTap((view) =>
                        {
                            // Re-checks the address and phone service at tap time. An email start
                            // failure is logged and alerted.
                            if(!string.IsNullOrEmpty(ViewModel.Email) && App.Device.PhoneService != null)
                            {
                                try {
                                    App.Device.PhoneService.StartEmail(ViewModel.Email);
                                }
                                catch(Exception ex) {
                                    this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_UnableToStartEmailService);
                                }
                            }
                        }, true)
                    },
                    PrimaryIcon = new Image
                    {
                        Source = "icon_mail.png"
                    },
                    PrimaryIconSize = IconSize.Half
                };
                result.Add(listItem);
            }

            return result;
        }

        protected List<Layout<View>> Addresses()
        {
            var result = new List<Layout<View>>();

            // An address row appears only when Address1 is non-empty. The navigation target comes
            // from ToModel(), not from the displayed lines.
            if (!string.IsNullOrEmpty(ViewModel.MainAddress.Address1))
            {
                // Displays two lines, AddressDisplay and then CityStateZip, with the address view
                // model as BindingContext.
                var listItem = new ListItemLayout()
                {
                    BindingContext = ViewModel.MainAddress,
                    ForcePrimaryIconSpacing = true,
                    PrimaryContent = new List<View>() { App.Controls.PrimaryContentLabel(ViewModel.MainAddress.AddressDisplay), App.Controls.PrimaryContentLabel(ViewModel.MainAddress.CityStateZip) },
                    PrimaryGestures = new List<IGestureRecognizer>()
                    {
                        GestureRecognizerFactory.AnimatedTap((view) =>
                        {
                            if(App.Device.PhoneService != null)
                            {
                                try
                                {
                                    // Navigation failures are logged and alerted instead of
                                    // propagating out of the tap handler.
                                    App.Device.PhoneService.StartNavigation(ViewModel.MainAddress.ToModel());
                                }
                                catch (Exception ex)
                                {
                                    this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_UnableToStartNavigationService);
                                }

                            }
                        }, true)
                    },
                    PrimaryIcon = new Image
                    {
                        Source = "icon_mapmarker.png"
                    },
                    PrimaryIconSize = IconSize.Half
                };
                result.Add(listItem);
            }

            return result;
        }

        /// <summary>
        /// Runs on every authenticated appearance. It awaits the lead load, then replaces Content
        /// with a freshly built scroll view and adds the toolbar items again.
        /// </summary>
        protected override async void OnAuthenticatedAppearing()
        {
            base.OnAuthenticatedAppearing();

            try
            {
                // A load failure is alerted, and the page is still built from whatever the view
                // model currently holds.
                await ViewModel.GetLead(_leadID);
            }
            catch (Exception ex)
            {
                this.LogWithAlert(ex, Mobile.Core.Resources.Labels.Error_LoadingListFailed);
            }

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                IsClippedToBounds = true
            };

            var layout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 0
            };

            // The share section is offered only on devices that have a phone service.
            if (App.Device.PhoneService != null)
            {
                AddSharableLinks(layout);
            }

            layout.Children.Add(App.Controls.Subheader(Mobile.Core.Resources.Labels.ContactDetails));

            var sections = new List<List<Layout<View>>>();

            sections.Add(PhoneNumbers());
            sections.Add(Emails());
            sections.Add(Addresses());

            // A separator goes before every section except the first, even when a section is
            // empty. Example: 2 phones, 0 emails and 1 address gives phone, phone, separator,
            // separator, address.
            for (int i = 0; i < sections.Count; i++)
            {
                var items = sections[i];

                if (i > 0)
                {
                    layout.Children.Add(App.Controls.ListItemSeparator());
                }

                foreach (var item in items)
                {
                    layout.Children.Add(item);
                }

            }

            // iOS gets a single text Edit item wired through Clicked. Other platforms get an Edit
            // icon in the primary area and Delete in the secondary area, with this page as the
            // delete command's parameter.
            if (Device.OS == TargetPlatform.iOS)
            {
                var editItem = new ToolbarItem
                {
                    Text = Mobile.Core.Resources.Labels.Edit
                };
                editItem.Clicked += async (sender, e) =>
                {
                    ViewModel.EditCommand.Execute(null);
                };
                ToolbarItems.Add(editItem);
            }
            else
            {
                var editItem = new ToolbarItem
                {
                    Icon = "toolbar_edit.png",
                    Text = Mobile.Core.Resources.Labels.Edit,
                    Order = ToolbarItemOrder.Primary,
                    Command = ViewModel.EditCommand
                };

                var deleteItem = new ToolbarItem
                {
                    Text = Mobile.Core.Resources.Labels.Delete,
                    IsDestructive = true,
                    Order = ToolbarItemOrder.Secondary,
                    CommandParameter = this,
                    Command = ViewModel.DeleteCommand
                };

                ToolbarItems.Add(editItem);
                ToolbarItems.Add(deleteItem);
            }

            scrollView.Content = layout;
            // Swapping Content here replaces the loading placeholder, or the previous appearance's
            // layout, with the newly built one.
            Content = scrollView;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // OnAuthenticatedAppearing adds toolbar items on each appearance, so clearing them
            // here keeps a return visit from showing duplicates.
            this.ToolbarItems.Clear();
        }
    }
}
