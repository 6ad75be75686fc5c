/*
 * Shows the auto-order item category page: a loading placeholder appears first, the view model's
 * list items are fetched, and then a list view and an empty-list message are laid out in the same
 * rectangle. Both are bound to the view model's ListItems, and the item count decides which one is
 * visible. The row template and tap handling come from the view model through IListViewViewModel.
 * Any failure while loading or building the layout is passed to OnInitializingError.
 */
using Mobile.Core.Controls;
using Mobile.Core.Converters;
using Mobile.Core.Resources;
using Mobile.Core.ViewModels;
using System;
using System.Collections;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Core.Views
{
    public class AutoOrderItemCategoryListView : AuthenticatedContentPage<AutoOrderItemCategoryListViewModel>
    {
        #region Constructors
        public AutoOrderItemCategoryListView()
            : base()
        {
            this.Title = Labels.AutoOrders;
            // This placeholder stays until OnInitializingSuccessAsync replaces Content with the
            // finished layout.
            this.Content = new LoadingLayout();
        }
        #endregion Constructors

        #region Methods
        protected override async void OnInitializing()
        {
            base.OnInitializing();

            // The method is async void, so exceptions must be caught here; nothing can await it to
            // observe them.
            try
            {
                await this.ViewModel.GetListItemsAsync(false);

                await this.OnInitializingSuccessAsync();
            }
            catch (Exception ex)
            {
                this.OnInitializingError(ex);
            }
        }

        protected override async Task OnInitializingSuccessAsync()
        {
            var layout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand
            };

            var listView = new ListView { HasUnevenRows = true, ItemsSource = this.ViewModel.ListItems }.
                Bind(ListView.IsVisibleProperty, "ListItems", value =>
                {
                    var items = value as IList;
                    // The list is visible only when ListItems is a non-empty IList; a null value
                    // or one that is not an IList hides it.
                    return items != null && items.Count > 0;
                });

            // Clearing SelectedItem keeps a tapped row from staying selected; the view model's
            // handler added below still receives the tap.
            listView.ItemTapped += (sender, e) =>
            {
                ((ListView)sender).SelectedItem = null;
            };

            IListViewViewModel listViewModel = ViewModel;
            // The template and tap handler are attached only when a view model exists; otherwise
            // the list keeps its default template.
            if (listViewModel != null)
            {
                listView.ItemTemplate = listViewModel.GetListViewDataTemplate();
                listView.ItemTapped += listViewModel.OnListItemTapped;
            }

            // The list fills the whole parent, at 0,0 with the parent's width and height.
            layout.Children.Add(listView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => { return parent.Width; }),
                Constraint.RelativeToParent((parent) => { return parent.Height; }));

            var emptyList = new EmptyListLayout(Labels.NoItemCategoriesFound, "emptylist_orders.png", false, 100);

            emptyList.SetBinding(VisualElement.IsVisibleProperty, new Binding
            {
                Path = "ListItems",
                Converter = new ValueConverter<bool>(value =>
                {
                    var items = value as IList;
                    // The empty message needs an IList with a Count of zero, so a null ListItems
                    // shows neither this message nor the list.
                    return items != null && items.Count == 0;
                })
            });

            // The empty message takes the list view's exact frame, so it appears in the same place
            // the list would fill.
            layout.Children.Add(emptyList,
                Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.X; }),
                Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Y; }),
                Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Width; }),
                Constraint.RelativeToView(listView, (parent, sibling) => { return sibling.Height; }));

            this.Content = layout;
        }
        #endregion Methods
    }

}
