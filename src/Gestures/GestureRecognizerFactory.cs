using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Core.Gestures
{
    /// <summary>
    /// Tap recognizers for views that are not buttons. The animated ones give the tapped view a
    /// short press effect (a dip in opacity, or with smooth a slight shrink as well) and then run
    /// the action with that view. The action runs whether or not the animation could play, and a
    /// second tap while the first is still running is ignored.
    /// </summary>
    public static class GestureRecognizerFactory
    {
        const uint PressLength = 75;

        public static TapGestureRecognizer AnimatedTap(Action<View> action, bool smooth = false)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            return AnimatedTapAsync(view =>
            {
                action(view);
                return Task.FromResult(true);
            }, smooth);
        }

        public static TapGestureRecognizer AnimatedTapAsync(Func<View, Task> action, bool smooth = false)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            var running = false;
            var recognizer = new TapGestureRecognizer();
            recognizer.Tapped += async (sender, e) =>
            {
                if (running)
                    return;

                running = true;
                try
                {
                    var view = sender as View;
                    // The press effect gets a short time limit, so a platform whose animations
                    // never finish still runs the action.
                    await Task.WhenAny(PressAsync(view, smooth), Task.Delay(4 * (int)PressLength + 200));
                    await action(view);
                }
                finally
                {
                    running = false;
                }
            };

            return recognizer;
        }

        /// <summary>
        /// A tap that runs the command at commandPath of the tapped view's BindingContext, with a
        /// fixed parameter, e.g. TapCommand("ViewProductCommand", item.ItemID).
        /// </summary>
        public static TapGestureRecognizer TapCommand(string commandPath, object parameter)
        {
            var recognizer = new TapGestureRecognizer { CommandParameter = parameter };
            recognizer.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            return recognizer;
        }

        static async Task PressAsync(View view, bool smooth)
        {
            if (view == null)
                return;

            try
            {
                var opacity = view.Opacity;
                if (smooth)
                {
                    await Task.WhenAll(view.FadeTo(opacity * 0.6, PressLength, Easing.SinOut), view.ScaleTo(0.97, PressLength, Easing.SinOut));
                    await Task.WhenAll(view.FadeTo(opacity, PressLength, Easing.SinIn), view.ScaleTo(1, PressLength, Easing.SinIn));
                }
                else
                {
                    await view.FadeTo(opacity * 0.6, PressLength, Easing.Linear);
                    await view.FadeTo(opacity, PressLength, Easing.Linear);
                }
            }
            catch (Exception)
            {
                // An animation that cannot run (no animation ticker, a detached view) must not
                // keep the tap from doing its work.
            }
        }
    }
}
