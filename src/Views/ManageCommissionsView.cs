/*
 * Builds the commission payout settings page. The constructor binds a lazily created
 * ManageCommissionsViewModel and shows a LoadingLayout, and OnInitializing then loads countries
 * and the customer through the view model before swapping in the scrollable form. No control keeps
 * its own data: each is bound by property name to the view model, which is the page's
 * BindingContext, so edits go straight into it. Two view-model flags decide which section shows,
 * one for the payee name entry and one for the bank fields. A Done toolbar item hands the page to
 * the view model's DoneCommand.
 */
using System;
using System.Linq;
using Mobile.Core.Controls;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels.Account;
using Xamarin.Forms;
using AggregateException = System.AggregateException;
using Binding = Xamarin.Forms.Binding;

namespace Mobile.Core.Views
{
	public class ManageCommissionsView : AuthenticatedContentPage
	{
		ManageCommissionsViewModel _viewModel;
		/// <summary>
		/// Created on first read, so the constructor's BindingContext assignment and every later
		/// use share one instance for the page's lifetime.
		/// </summary>
		ManageCommissionsViewModel ViewModel { get { return _viewModel ?? (_viewModel = new ManageCommissionsViewModel()); } }


		public ManageCommissionsView()
		{
			Title = Mobile.Core.Resources.Labels.Commissions;
		    BindingContext = ViewModel;

            // Placeholder until OnInitializingSuccessAsync replaces Content with the form.
            Content = new LoadingLayout();
		}

		protected override async void OnInitializing()
		{
		    base.OnInitializing();

		    // Registered before the loads start, so the Done button is present while data loads
		    // and after a load error.
		    RegisterDoneToolbarItem();

		    try
		    {
		        // Countries load before the customer, and the form is built only after both
		        // finish. If a load throws, the loading layout stays and the
		        // error appears in an alert.
		        await ViewModel.GetCountriesAsync();

		        await ViewModel.GetCustomerAsync();

		        await OnInitializingSuccessAsync();
		    }
		    catch (Exception ex)
		    {
		        this.LogWithAlert(ex, String.Format(Mobile.Core.Resources.Labels.Alert_GenericErrorBodyWithExceptionFormat, ex.Message));
		    }
		}

		/// <summary>
		/// Contains no await, so it builds the form synchronously and returns a completed task. The
		/// payee entry and the bank section each show or hide through their own binding.
		/// </summary>
		protected override async System.Threading.Tasks.Task OnInitializingSuccessAsync()
		{
		    var scrollView = new ScrollView
		    {
		        HorizontalOptions = LayoutOptions.FillAndExpand,
		        VerticalOptions = LayoutOptions.FillAndExpand,
		        Content = new StackLayout
		        {
		            HorizontalOptions = LayoutOptions.FillAndExpand,
		            VerticalOptions = LayoutOptions.FillAndExpand,
		            Padding = new Thickness(App.Layouts.Margin),
		            Children =
		            {
		                App.Controls.PrimaryContentLabel(Mobile.Core.Resources.Labels.ChooseCommissionType),
		                PayableTypeListPicker(),
		                EnterPayableName(),
		                DirectDepositEntryFields()
		            }
		        }
		    };

    	    Content = scrollView;
		}

        Xamarin.Forms.View DirectDepositEntryFields()
        {
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            // The whole bank block, including the nested region pickers and the city and zip
            // entries, is hidden unless DirectDepositPropertyBool is true, so those children need
            // no visibility bindings of their own.
            stack.SetBinding(IsVisibleProperty, "DirectDepositPropertyBool");

            var nameOnAccount = new FloatLabelEntry
            {
                Placeholder = Labels.NameOnBankAccount
            };
            nameOnAccount.SetBinding(FloatLabelEntry.TextProperty, "NameOnAccount", BindingMode.TwoWay);

            var accountNumber = new FloatLabelEntry
            {
                Placeholder = Labels.BankAccountNumber
            };
            accountNumber.SetBinding(FloatLabelEntry.TextProperty, "BankAccountNumberDisplay", BindingMode.TwoWay);

            var routingNumber = new FloatLabelEntry
            {
                Placeholder = Labels.BankRoutingNumber
            };
            routingNumber.SetBinding(FloatLabelEntry.TextProperty, "BankRoutingNumber", BindingMode.TwoWay);

            var bankName = new FloatLabelEntry
            {
                Placeholder = Labels.BankName,
            };
            bankName.SetBinding(FloatLabelEntry.TextProperty, "BankName", BindingMode.TwoWay);

            var bankAddress = new FloatLabelEntry
            {
                Placeholder = Labels.BankAddress,
            };
            bankAddress.SetBinding(FloatLabelEntry.TextProperty, "BankAddress", BindingMode.TwoWay);

            stack.Children.Add(nameOnAccount);
            stack.Children.Add(accountNumber);
            stack.Children.Add(routingNumber);
            stack.Children.Add(bankName);
            stack.Children.Add(bankAddress);
            stack.Children.Add(RegionsPickers());
            stack.Children.Add(BankCityAndZip());

            return stack;
        }

        StackLayout RegionsPickers()
        {
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            // State is built first but added after country below, so the country picker appears
            // above it.
            var state = new FloatLabelPicker<string>
            {
                Placeholder = Labels.BankState,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Items come from the view model's Regions list and the chosen string goes back to
            // BankState; the country picker follows the same pattern, from Countries into
            // BankCountry.
            state.SetBinding(FloatLabelPicker<string>.ItemsSourceProperty, "Regions");
            state.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding("BankState", BindingMode.TwoWay));

            var country = new FloatLabelPicker<string>
            {
                Placeholder = Labels.BankCountry,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            country.SetBinding(FloatLabelPicker<string>.ItemsSourceProperty, "Countries");
            country.SetBinding(FloatLabelPicker<string>.SelectedValueProperty, new Binding("BankCountry", BindingMode.TwoWay));

            stack.Children.Add(country);
            stack.Children.Add(state);

            return stack;
        }

        Xamarin.Forms.View BankCityAndZip()
        {
            var stack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
            };

            var city = new FloatLabelEntry
            {
                Placeholder = Labels.BankCity,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            city.SetBinding(FloatLabelEntry.TextProperty, "BankCity", BindingMode.TwoWay);

            var zip = new FloatLabelEntry
            {
                Placeholder = Labels.BankZip,
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            zip.SetBinding(FloatLabelEntry.TextProperty, "BankZip", BindingMode.TwoWay);

            stack.Children.Add(city);
            stack.Children.Add(zip);

            return stack;
        }

        Xamarin.Forms.View EnterPayableName()
        {
            var payableToName = new FloatLabelEntry
            {
                Placeholder = Labels.PayToTheOrderOf,
            };
            payableToName.SetBinding(FloatLabelEntry.TextProperty, "PayableToName", BindingMode.TwoWay);
            // Shown only while CheckPropertyBool is true, the counterpart of the
            // DirectDepositPropertyBool binding on the bank section.
            payableToName.Bind(IsVisibleProperty, "CheckPropertyBool");

            return payableToName;
        }

        Xamarin.Forms.View PayableTypeListPicker()
        {
            var list = new ListPicker();

            // The list holds a single entry, so Checks is the only payable type offered here; its
            // Value is what SelectedPayableType receives when it is picked.
            var items = new System.Collections.Generic.List<ListPickerItem>
	        {
	            new ListPickerItem
	            {
	                Description = Labels.Checks,
	                Value = ManageCommissionsViewModel.CheckPayableType
	            }
	        };

            list.ItemsSource = items;
            list.SetBinding(ListPicker.SelectedValueProperty, new Binding("SelectedPayableType", BindingMode.TwoWay));

            return list;
        }

		void RegisterDoneToolbarItem()
		{
		    // Any existing Done item is removed first, so calling this again on the same page
		    // leaves one Done button instead of two.
		    var doneItem = ToolbarItems.FirstOrDefault(c => c.Text == Mobile.Core.Resources.Labels.Done);
		    if (doneItem != null)
		    {
		        ToolbarItems.Remove(doneItem);
		    }

		    // CommandParameter passes this page to DoneCommand, and the command itself is resolved
		    // by name against the page's BindingContext.
		    var doneButton = new ToolbarItem
		    {
		        Text = Mobile.Core.Resources.Labels.Done,
		        Order = ToolbarItemOrder.Primary,
		        Icon = "toolbar_check.png",
		        CommandParameter = this
		    };
		    doneButton.SetBinding(MenuItem.CommandProperty, "DoneCommand");

	        ToolbarItems.Add(doneButton);
		}
	}
}
