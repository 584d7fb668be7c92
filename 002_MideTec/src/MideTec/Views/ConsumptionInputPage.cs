/*
 * Defines a content page whose only setup is a pink background.
 */
using Xamarin.Forms;

namespace MideTec.Views
{
	public class ConsumptionInputPage: ContentPage
	{
		public ConsumptionInputPage ()
		{
			BackgroundColor = Color.Pink;
		}
	}
}
