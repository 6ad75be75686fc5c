/*
 * A BoxView that starts white and adds nothing else.
 */
using Xamarin.Forms;

namespace Mobile.Core.Controls
{
	public class CardView : BoxView
	{
		public CardView ()
		{
			Color = Color.White;
		}
	}
}
