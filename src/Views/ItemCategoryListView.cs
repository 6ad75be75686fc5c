/*
 * Loads shop categories through the view model, then replaces the loading placeholder with a
 * full-page list and an empty-list message drawn over the same area. The load is awaited before
 * any view is built, so the layout reads filled ListItems; an exception from loading or building
 * goes to OnInitializingError instead.
 */
using System;
using Mobile.Core.ViewModels;
using Mobile.Core.Converters;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class ItemCategoryListView : AuthenticatedContentPage<ItemCategoryListViewModel>
    {
        public ItemCategoryListView()
        {
            Title = Mobile.Core.Resources.Labels.Shop;
            Content = new LoadingLayout();
        }

        /// <summary>
        /// As an async void override nothing can await it, so this catch is the only place a
        /// failure is handled.
        /// </summary>
        protected override async void OnInitializing()
        {
            base.OnInitializing();

            try
            {
                await ViewModel.GetListItemsAsync();

                await OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                OnInitializingError(ex);
            }
        }

        protected override async Task OnInitializingSuccessAsync()
        {
            RelativeLayout relativeLayout = new RelativeLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };


            // ItemsSource is assigned once; only visibility follows later ListItems changes, true
            // for a list with one or more entries.
            var listView = new ListView()
            {
                HasUnevenRows = true,
                ItemsSource = ViewModel.ListItems
            }.Bind(IsVisibleProperty, "ListItems", (value) => value is IList && ((IList) value).Count > 0);
            // Subscribed before the view model's handler, so the selection is cleared first on
            // every tap.
            listView.ItemTapped += (s, e) => ((ListView) s).SelectedItem = null;

            var viewModel = ViewModel;
            if (viewModel != null)
            {
                listView.ItemTemplate = viewModel.GetListViewDataTemplate();
                listView.ItemTapped += viewModel.OnListItemTapped;
            }

            relativeLayout.Children.Add(listView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((parent) => parent.Width),
                Constraint.RelativeToParent((parent) => parent.Height));

            var emptyListLayout = new EmptyListLayout(Mobile.Core.Resources.Labels.NoItemCategoriesFound, "emptylist_orders.png");
            // Complements the list's condition: zero entries shows this message, while a null or
            // non-list value hides both views.
            emptyListLayout.SetBinding(IsVisibleProperty, new Binding()
            {
                Path = "ListItems",
                Converter = new ValueConverter<bool>((value) => value is IList && ((IList)value).Count == 0)
            });
            // Copies the list's frame.
            relativeLayout.Children.Add(emptyListLayout,
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.X),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Y),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Width),
                Constraint.RelativeToView(listView, (parent, sibling) => sibling.Height));

            Content = relativeLayout;
        }
    }
}
