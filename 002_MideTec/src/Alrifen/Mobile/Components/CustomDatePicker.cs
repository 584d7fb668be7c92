using System;
using Xamarin.Forms;

namespace Alrifen.Mobile.Components
{
    /// <summary>
    /// A date picker whose date may be unset: NullableDate is null until a date is set or picked.
    /// </summary>
    public class CustomDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(CustomDatePicker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    if (newValue is DateTime date)
                        ((CustomDatePicker)bindable).Date = date;
                });

        public CustomDatePicker()
        {
            DateSelected += (sender, e) => NullableDate = e.NewDate;
        }

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }
    }
}
