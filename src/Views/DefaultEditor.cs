/*
 * Builds an edit form from the view model's editable data: one floating-label entry per field in a
 * scroll view, then a spinner and a row of Save and Cancel buttons. Save awaits the data's
 * SaveAsync and then pops the page, while Cancel only pops it. The IsBusy flag on EditableData
 * controls what shows: while it is true the spinner runs and is visible, and the button row is
 * hidden. The constructor must assign the view model before Initialize runs, because Initialize
 * reads ViewModel.EditableData throughout.
 */
using System;
using Xamarin.Forms;
using Mobile.Core.Models;
using Mobile.Core.ViewModels;
using Mobile.Core.Controls;
using Mobile.Core.Resources;
using Mobile.Core.Converters;

namespace Mobile.Core.Views
{
    public class DefaultEditor : AuthenticatedContentPage
    {
        private EditorViewModel viewModel;

        /// <summary>
        /// Raises a change notification only when the assigned value differs from the current one,
        /// so assigning the same value again does nothing.
        /// </summary>
        EditorViewModel ViewModel
        {
            get { return viewModel; }
            set
            {
                if (viewModel == value) return;
                viewModel = value;

                OnPropertyChanged("ViewModel");
            }
        }

        public DefaultEditor (EditorViewModel viewModel)
        {
            // This has to come before Initialize, which dereferences ViewModel.EditableData; a
            // null view model makes that call throw.
            this.ViewModel = viewModel;
            this.BindingContext = ViewModel;
            this.Padding = 0;

            Initialize();
        }

        private void Initialize()
        {
            var stack = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(App.Layouts.Margin),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = App.Layouts.Margin
            };

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                IsClippedToBounds = true
            };

            var fieldStack = new StackLayout()
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = App.Layouts.Margin
            };

            // Entries appear in the order GetFields yields them; with no fields the scroll area
            // stays empty but the buttons are still shown.
            foreach (var fieldInfo in ViewModel.EditableData.GetFields())
            {
                AddField(fieldInfo, fieldStack);
            }

            scrollView.Content = fieldStack;

            stack.Children.Add(scrollView);

            var saveButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Labels.Save.ToUpperInvariant(),
                BackgroundColor = App.Colors.Primary,
                BorderRadius = 0,
                TextColor = Color.White
            };

            // The page is popped only after SaveAsync completes without throwing; if the save
            // fails, the editor stays open.
            saveButton.Clicked += async (sender, args) =>
            {
                await ViewModel.EditableData.SaveAsync();
                await App.Navigation.PopAsync();
            };

            var cancelButton = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = Labels.Cancel.ToUpperInvariant(),
                BackgroundColor = Color.Transparent,
                BorderRadius = 0,
                TextColor = App.Colors.Primary
            };

            cancelButton.Clicked += async (sender, args) =>
            {
                await App.Navigation.PopAsync();
            };

            var buttons = new StackLayout
            {
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal
            };
            buttons.Children.Add(saveButton);
            buttons.Children.Add(cancelButton);
            // The buttons and the spinner bind to EditableData, not to the page's view model, so
            // the IsBusy path is resolved on the data object.
            buttons.BindingContext = ViewModel.EditableData;
            
            // The converter flips the flag, so the row is hidden while IsBusy is true and shown
            // again when it turns false.
            buttons.SetBinding(IsVisibleProperty, new Binding
            {
                Path = "IsBusy",
                Converter = new InvertedBooleanConverter()
            });
            
            var spinner = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = false,
                IsVisible = false,
                BindingContext = ViewModel.EditableData
            };
            spinner.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            // Both properties bind to the same flag, so the spinner is visible exactly while it is
            // running.
            spinner.SetBinding(IsVisibleProperty, "IsBusy");

            // The spinner is added before the buttons, so it sits between the scrolling fields and
            // the button row.
            stack.Children.Add(spinner);
            stack.Children.Add(buttons);

            this.Content = stack;
        }

        /// <summary>
        /// Each entry uses the field itself as its binding context: the text follows the binding
        /// the field provides, and the keyboard follows its Keyboard property. The placeholder is
        /// copied from the label once and is not bound.
        /// </summary>
        private void AddField(EditableField editableField, Layout<View> layout)
        {
            var fieldEntry = new FloatLabelEntry
            {
                BindingContext = editableField,
                Placeholder = editableField.Label
            };
            fieldEntry.SetBinding(FloatLabelEntry.TextProperty, editableField.Binding);
            fieldEntry.SetBinding(FloatLabelEntry.KeyboardProperty, "Keyboard");
            layout.Children.Add(fieldEntry);
        }
    }
}
