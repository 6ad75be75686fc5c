namespace Mobile.Core.Controls
{
    using Xamarin.Forms;

    /// <summary>
    ///     Gesture Hitbox for ListItem.
    /// </summary>
    public class HitBox : BoxView
    {
        /// <summary>
        /// Invisible tap area: both colours transparent so content beneath stays visible.
        /// </summary>
        public HitBox()
        {
            this.Color = Color.Transparent;
            this.BackgroundColor = Color.Transparent;
        }
    }
}
