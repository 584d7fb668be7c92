/*
 * Marks an Entry invalid unless its text parses as a double and is at most 9 characters long.
 * Invalid text is shown by turning the text red. The attached AttachBehavior flag adds a new
 * instance on true and removes the first matching instance on false, ignoring views that are not
 * an Entry. The rule is applied once at attach time and then again on each TextChanged. IsValid
 * can only be written inside the class through the private key.
 */
using MideTec.Resources.Colors;
using System;
using System.Linq;
using Xamarin.Forms;
using static Xamarin.Forms.BindableProperty;

namespace MideTec.Behaviors
{
    public class NumericValidationBehavior
         : Behavior<Entry>
    {
        public static readonly BindableProperty AttachBehaviorProperty =
            CreateAttached("AttachBehavior", typeof(bool), typeof(NotEmptyValidator), false, propertyChanged: OnAttachBehaviorChanged);

        public static bool GetAttachBehavior(BindableObject view)
        {
            return (bool)view.GetValue(AttachBehaviorProperty);
        }

        public static void SetAttachBehavior(BindableObject view, bool value)
        {
            view.SetValue(AttachBehaviorProperty, value);
        }

        static void OnAttachBehaviorChanged(BindableObject view, object oldValue, object newValue)
        {
            Entry entry = view as Entry;
            if (entry == null)
            {
                return;
            }

            bool attachBehavior = (bool)newValue;
            if (attachBehavior)
            {
                entry.Behaviors.Add(new NumericValidationBehavior());
            }
            else
            {
                var toRemove = entry.Behaviors.FirstOrDefault(b => b is NumericValidationBehavior);
                if (toRemove != null)
                {
                    entry.Behaviors.Remove(toRemove);
                }
            }
        }

        private static readonly BindablePropertyKey IsValidPropertyKey =
            CreateReadOnly("IsValid", typeof(bool), typeof(NotEmptyValidator), false, BindingMode.TwoWay);

        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            // Text already there is checked by the same rule as an edit: a number of at most 9
            // characters.
            IsValid = Double.TryParse(entry.Text, out _) && entry.Text.Length <= 9;
            // This colours the text itself rather than the placeholder, so the cue shows while the
            // user is typing.
            entry.TextColor = IsValid ? Color.Default : Color.Red;
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = (Entry)sender;
            Double result;
            // Double.TryParse returns false for null or empty text, so an empty field counts as
            // invalid.
            IsValid = Double.TryParse(args.NewTextValue, out result);

            // The null check only guards the Length access. For example, "1234567890" parses but
            // has 10 characters, so it ends up invalid.
            if (args.NewTextValue != null && args.NewTextValue.Length > 9)
                IsValid = false; //maksimum 9 haneli rakam girilmesi beklenmektedir.

            entry.TextColor = IsValid ? Color.Default : Color.Red;
        }
    }
}
