/*
 * Builds a list row inside a RelativeLayout from an optional primary icon, a set of primary
 * content views, an optional secondary icon or content, and gesture recognizers. The properties
 * store values and raise change notifications, and OnParentSet reads them when it builds the row's
 * children. OnParentSet first clears the children, then picks a render from the column count that
 * GetColumnCount returns. With content alone, RenderSingleColumnLayout stacks the PrimaryContent
 * views inside margins and lays a transparent HitBox over them to take the PrimaryGestures. The
 * constructor's empty lists let the counting and rendering read Count and iterate without null
 * checks.
 */
namespace Mobile.Core.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xamarin.Forms;

    /// <summary>
    ///     ListItem Layout class with dynamic rendering based on passed in values.
    /// </summary>
    public partial class ListItemLayout : RelativeLayout
    {
        public IconSize PrimaryIconSize = IconSize.Full;
        public IconSize SecondaryIconSize = IconSize.Half;

        private View primaryIcon;
        private bool forcePrimaryIconSpacing;
        private bool flat;
        private ICollection<View> primaryContent;
        private ICollection<IGestureRecognizer> primaryGestures;
        private View secondaryIcon;
        private ICollection<IGestureRecognizer> secondaryGestures;
        private View secondaryContent;
        private double secondaryContentWidth;

        /// <summary>
        /// Used as the minimum height of the content stack in the single-column render, so a row
        /// with one short label still asks for at least 48 units of height.
        /// </summary>
        private const int IconDimension = 48;

        /// <summary>
        /// Each setter below returns early when given the same reference or value and otherwise
        /// raises a change notification named after the property.
        /// </summary>
        public View PrimaryIcon
        {
            get
            {
                return this.primaryIcon;
            }
            set
            {
                if (this.primaryIcon == value)
                {
                    return;
                }

                this.primaryIcon = value;
                this.OnPropertyChanged("PrimaryIcon");
            }
        }

        /// <summary>
        /// When this is set and there is no icon, an icon column is still counted. A content-only
        /// row then goes to the multi-column render instead of the single-column one.
        /// </summary>
        public bool ForcePrimaryIconSpacing
        {
            get
            {
                return this.forcePrimaryIconSpacing;
            }
            set
            {
                if (this.forcePrimaryIconSpacing == value)
                {
                    return;
                }

                this.forcePrimaryIconSpacing = value;
                this.OnPropertyChanged("ForcePrimaryIconSpacing");
            }
        }

        /// <summary>
        /// When true, the single-column render cuts the top and bottom margin to a quarter of
        /// App.Layouts.Margin and keeps the left and right margin.
        /// </summary>
        public bool Flat
        {
            get
            {
                return this.flat;
            }
            set
            {
                if (this.flat == value)
                {
                    return;
                }

                this.flat = value;
                this.OnPropertyChanged("Flat");
            }
        }

        /// <summary>
        /// Must not be null, because GetColumnCount, OnParentSet and the single-column render all
        /// read Count. The views are added to the row in collection order.
        /// </summary>
        public ICollection<View> PrimaryContent
        {
            get
            {
                return this.primaryContent;
            }
            set
            {
                if (this.primaryContent == value)
                {
                    return;
                }

                this.primaryContent = value;
                this.OnPropertyChanged("PrimaryContent");
            }
        }

        public ICollection<IGestureRecognizer> PrimaryGestures
        {
            get
            {
                return this.primaryGestures;
            }
            set
            {
                if (this.primaryGestures == value)
                {
                    return;
                }

                this.primaryGestures = value;
                this.OnPropertyChanged("PrimaryGestures");
            }
        }

        public View SecondaryIcon
        {
            get
            {
                return this.secondaryIcon;
            }
            set
            {
                if (this.secondaryIcon == value)
                {
                    return;
                }

                this.secondaryIcon = value;
                this.OnPropertyChanged("SecondaryIcon");
            }
        }

        public ICollection<IGestureRecognizer> SecondaryGestures
        {
            get
            {
                return this.secondaryGestures;
            }
            set
            {
                if (this.secondaryGestures == value)
                {
                    return;
                }

                this.secondaryGestures = value;
                this.OnPropertyChanged("SecondaryGestures");
            }
        }

        public View SecondaryContent
        {
            get
            {
                return this.secondaryContent;
            }
            set
            {
                if (this.secondaryContent == value)
                {
                    return;
                }

                this.secondaryContent = value;
                this.OnPropertyChanged("SecondaryContent");
            }
        }

        public double SecondaryContentWidth
        {
            get
            {
                return this.secondaryContentWidth;
            }
            set
            {
                if (this.secondaryContentWidth == value)
                {
                    return;
                }

                this.secondaryContentWidth = value;
                this.OnPropertyChanged("SecondaryContentWidth");
            }
        }

        /// <summary>
        /// Starts the three collections empty, so a row with nothing set reaches a column count of
        /// 0 and stays empty.
        /// </summary>
        public ListItemLayout()
        {
            this.MinimumHeightRequest = 40;
            this.BackgroundColor = Color.Transparent;
            this.HorizontalOptions = LayoutOptions.FillAndExpand;
            this.VerticalOptions = LayoutOptions.Fill;
            this.PrimaryContent = new List<View>();
            this.PrimaryGestures = new List<IGestureRecognizer>();
            this.SecondaryGestures = new List<IGestureRecognizer>();
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Removing earlier children first means a row that gets a new parent never holds a
            // second copy of its content and hit box. This runs on every parent change, including
            // a change to null.
            this.Children.Clear();

            // With no icon, content or secondary part, the row stays empty. Example: only two
            // labels in PrimaryContent give 1 column. An icon plus content gives 2, which goes to
            // the multi-column render, as does a single column that is not PrimaryContent.
            switch (this.GetColumnCount())
            {
                case 0:
                    break;
                case 1 when this.PrimaryContent.Count > 0:
                    this.RenderSingleColumnLayout();
                    break;
                default:
                    this.RenderMultiColumnLayout();
                    break;
            }
        }

        /// <summary>
        /// Returns 0 to 3, one count for each filled area. Example: ForcePrimaryIconSpacing true,
        /// no icon, two content views and a SecondaryIcon give 1 + 1 + 1 = 3.
        /// </summary>
        protected int GetColumnCount()
        {
            var numberOfColumns = 0;

            if (this.PrimaryIcon != null || this.ForcePrimaryIconSpacing)
            {
                numberOfColumns++;
            }

            if (this.PrimaryContent.Count > 0)
            {
                numberOfColumns++;
            }

            if (this.SecondaryContent != null || this.SecondaryIcon != null)
            {
                numberOfColumns++;
            }

            return numberOfColumns;
        }

        protected void RenderSingleColumnLayout()
        {
            // Example: with a margin of 16, the content sits 16 in from each side, and Flat turns
            // the top and bottom margins to 4.
            var boundaries = new Thickness(App.Layouts.Margin);

            if (this.Flat)
            {
                boundaries = new Thickness(boundaries.Left, App.Layouts.Margin / 4);
            }

            var content = new StackLayout { Spacing = 0 };
            content.HorizontalOptions = LayoutOptions.FillAndExpand;
            content.VerticalOptions = LayoutOptions.FillAndExpand;
            content.MinimumHeightRequest = IconDimension;

            for (var i = 0; i < this.PrimaryContent.Count; i++)
            {
                content.Children.Add(this.PrimaryContent.ElementAt(i));
            }

            // The width is the parent width less both side margins, so the right margin mirrors
            // the left. The null height lets the stack size itself to its content.
            this.Children.Add(
                content,
                xConstraint: Constraint.Constant(boundaries.Left),
                yConstraint: Constraint.Constant(boundaries.Top),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width - boundaries.HorizontalThickness),
                heightConstraint: null);

            // A transparent view added after the content sits above it. Taps anywhere in the row,
            // margins included, then reach the PrimaryGestures rather than the content views.
            var gestureRegion = new HitBox();

            foreach (var recognizer in this.PrimaryGestures)
            {
                gestureRegion.GestureRecognizers.Add(recognizer);
            }

            // Its height follows the content's height plus the top and bottom margins, so it
            // covers the row as laid out even when the content grows.
            this.Children.Add(
                gestureRegion,
                xConstraint: Constraint.Constant(0),
                yConstraint: Constraint.Constant(0),
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToView(content, (parent, sibling) => sibling.Height + boundaries.VerticalThickness));

            // With no gestures, the hit box is sent behind the content so it does not block taps
            // meant for the content views themselves.
            if (this.PrimaryGestures.Count == 0)
            {
                this.LowerChild(gestureRegion);
            }
        }
    }
}
