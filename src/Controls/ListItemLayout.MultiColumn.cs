namespace Mobile.Core.Controls
{
    using System;
    using System.Linq;
    using Xamarin.Forms;

    /// <summary>
    ///     The multi-column half of ListItemLayout: an icon column on the left, the content stack
    ///     in the middle and a secondary column (content or icon) on the right.
    /// </summary>
    public partial class ListItemLayout
    {
        /// <summary>
        /// Width of a secondary content column when SecondaryContentWidth is not set.
        /// </summary>
        private const int DefaultSecondaryContentWidth = 80;

        /// <summary>
        /// The icon column is IconDimension wide (a Half icon is centred in it), followed by one
        /// margin. The secondary column sits against the right margin, SecondaryContentWidth wide
        /// (IconDimension for an icon), with one margin before it. The content takes the width
        /// between. As in the single-column layout, each gesture area is a HitBox added right after
        /// the views it covers and spanning them plus the margins: the primary one the icon and
        /// content, the secondary one the secondary column.
        /// </summary>
        protected void RenderMultiColumnLayout()
        {
            var margin = App.Layouts.Margin;
            var boundaries = new Thickness(margin);

            if (this.Flat)
            {
                boundaries = new Thickness(boundaries.Left, margin / 4);
            }

            var hasIconColumn = this.PrimaryIcon != null || this.ForcePrimaryIconSpacing;
            var secondaryView = this.SecondaryContent ?? this.SecondaryIcon;
            var secondaryIsIcon = this.SecondaryContent == null && this.SecondaryIcon != null;

            var secondaryWidth = 0d;
            if (secondaryView != null)
            {
                secondaryWidth = secondaryIsIcon
                    ? IconDimension
                    : (this.SecondaryContentWidth > 0 ? this.SecondaryContentWidth : DefaultSecondaryContentWidth);
            }

            var contentLeft = boundaries.Left + (hasIconColumn ? IconDimension + margin : 0);
            var contentRightReserve = boundaries.Right + (secondaryView != null ? secondaryWidth + margin : 0);

            // Icon column
            View icon = null;
            if (this.PrimaryIcon != null)
            {
                icon = this.PrimaryIcon;
                var iconSize = this.PrimaryIconSize == IconSize.Half ? IconDimension / 2 : IconDimension;
                var iconOffset = (IconDimension - iconSize) / 2d;

                this.Children.Add(
                    icon,
                    xConstraint: Constraint.Constant(boundaries.Left + iconOffset),
                    yConstraint: Constraint.Constant(boundaries.Top + iconOffset),
                    widthConstraint: Constraint.Constant(iconSize),
                    heightConstraint: icon is Image ? Constraint.Constant(iconSize) : null);
            }

            // Content column
            var content = new StackLayout { Spacing = 0 };
            content.HorizontalOptions = LayoutOptions.FillAndExpand;
            content.VerticalOptions = LayoutOptions.FillAndExpand;

            for (var i = 0; i < this.PrimaryContent.Count; i++)
            {
                content.Children.Add(this.PrimaryContent.ElementAt(i));
            }

            this.Children.Add(
                content,
                xConstraint: Constraint.Constant(contentLeft),
                yConstraint: Constraint.Constant(boundaries.Top),
                widthConstraint: Constraint.RelativeToParent(parent => Math.Max(0, parent.Width - contentLeft - contentRightReserve)),
                heightConstraint: null);

            // The row is as tall as its tallest column: at least the icon column when there is one.
            Func<double> rowHeight = () => Math.Max(
                Math.Max(content.Height, hasIconColumn ? IconDimension : 0),
                secondaryView != null ? secondaryView.Height : 0);

            if (this.PrimaryGestures.Count > 0)
            {
                var primaryRegion = new HitBox();

                foreach (var recognizer in this.PrimaryGestures)
                {
                    primaryRegion.GestureRecognizers.Add(recognizer);
                }

                // Up to the secondary column when that has taps of its own, the full row otherwise.
                var coversSecondary = secondaryView == null || this.SecondaryGestures == null || this.SecondaryGestures.Count == 0;

                this.Children.Add(
                    primaryRegion,
                    xConstraint: Constraint.Constant(0),
                    yConstraint: Constraint.Constant(0),
                    widthConstraint: Constraint.RelativeToParent(parent => coversSecondary ? parent.Width : Math.Max(0, parent.Width - contentRightReserve + margin / 2)),
                    heightConstraint: Constraint.RelativeToView(content, (parent, sibling) => rowHeight() + boundaries.VerticalThickness));
            }

            // Secondary column
            if (secondaryView != null)
            {
                var secondaryOffset = 0d;
                var secondarySize = secondaryWidth;
                if (secondaryIsIcon && this.SecondaryIconSize == IconSize.Half)
                {
                    secondarySize = IconDimension / 2;
                    secondaryOffset = (IconDimension - secondarySize) / 2d;
                }

                this.Children.Add(
                    secondaryView,
                    xConstraint: Constraint.RelativeToParent(parent => parent.Width - boundaries.Right - secondaryWidth + secondaryOffset),
                    yConstraint: Constraint.Constant(boundaries.Top + secondaryOffset),
                    widthConstraint: Constraint.Constant(secondarySize),
                    heightConstraint: secondaryIsIcon && secondaryView is Image ? Constraint.Constant(secondarySize) : null);

                if (this.SecondaryGestures != null && this.SecondaryGestures.Count > 0)
                {
                    var secondaryRegion = new HitBox();

                    foreach (var recognizer in this.SecondaryGestures)
                    {
                        secondaryRegion.GestureRecognizers.Add(recognizer);
                    }

                    this.Children.Add(
                        secondaryRegion,
                        xConstraint: Constraint.RelativeToParent(parent => parent.Width - contentRightReserve + margin / 2),
                        yConstraint: Constraint.Constant(0),
                        widthConstraint: Constraint.Constant(secondaryWidth + boundaries.Right + margin / 2),
                        heightConstraint: Constraint.RelativeToView(content, (parent, sibling) => rowHeight() + boundaries.VerticalThickness));
                }
            }
        }
    }
}
