using System;
using Xamarin.Forms;

namespace Alrifen.Dialogs
{
    public class IntervalDialogEventArgs : EventArgs
    {
        /// <summary>"SET" or "CANCEL".</summary>
        public string Target { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }

    /// <summary>
    /// A date and a time, picked apart.
    /// </summary>
    public class DateTimePicker : StackLayout
    {
        public DateTimePicker(string dateFormat, string timeFormat, DateTime value)
        {
            Orientation = StackOrientation.Horizontal;
            DatePicker = new DatePicker { Format = dateFormat, Date = value.Date };
            TimePicker = new TimePicker { Format = timeFormat, Time = value.TimeOfDay };
            Children.Add(DatePicker);
            Children.Add(TimePicker);
        }

        public DatePicker DatePicker { get; }

        public TimePicker TimePicker { get; }

        public DateTime Value
        {
            get { return DatePicker.Date + TimePicker.Time; }
        }

        public Color TextBackroundColor
        {
            get { return DatePicker.BackgroundColor; }
            set { DatePicker.BackgroundColor = TimePicker.BackgroundColor = value; }
        }
    }

    /// <summary>
    /// Asks for a start and an end; SET and CANCEL raise OnButtonClicked with the dates shown.
    /// </summary>
    public class IntervalDialog : ContentView
    {
        public event EventHandler<IntervalDialogEventArgs> OnButtonClicked;

        public IntervalDialog(string dateFormat, string timeFormat, DateTime start, DateTime end)
        {
            StartPicker = new DateTimePicker(dateFormat, timeFormat, start);
            EndPicker = new DateTimePicker(dateFormat, timeFormat, end);

            var cancelButton = new Button { Text = "CANCEL" };
            cancelButton.Clicked += (s, e) => RaiseButtonClicked("CANCEL");
            var setButton = new Button { Text = "SET" };
            setButton.Clicked += (s, e) => RaiseButtonClicked("SET");

            Content = new StackLayout
            {
                Padding = 10,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    StartPicker,
                    EndPicker,
                    new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { cancelButton, setButton } }
                }
            };
            OnInitialize();
        }

        protected DateTimePicker StartPicker { get; }

        protected DateTimePicker EndPicker { get; }

        public bool PickerOpened { get; set; }

        protected virtual void OnInitialize()
        {
        }

        private void RaiseButtonClicked(string target)
        {
            OnButtonClicked?.Invoke(this, new IntervalDialogEventArgs { Target = target, StartDate = StartPicker.Value, EndDate = EndPicker.Value });
        }
    }
}
