/*
 * Marks an Entry with empty text as invalid by turning its placeholder red. The attached
 * AttachBehavior flag adds a new instance to an Entry's Behaviors when set to true, and removes
 * the first such instance when set to false. Views that are not an Entry are ignored. Once
 * attached, the behavior checks the current text, then re-checks on every TextChanged until it is
 * detached. IsValid is a read-only bindable property that only this class can set.
 */
using MideTec.Resources.Colors;
using System;
using System.Linq;
using Xamarin.Forms;
using static Xamarin.Forms.BindableProperty;

namespace MideTec.Behaviors
{
    public class NotEmptyValidator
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
                entry.Behaviors.Add(new NotEmptyValidator());
            }
            else
            {
                var toRemove = entry.Behaviors.FirstOrDefault(b => b is NotEmptyValidator);
                if (toRemove != null)
                {
                    entry.Behaviors.Remove(toRemove);
                }
            }
        }

        /// <summary>
        /// The key is private, so bindings can read IsValid through IsValidProperty while only this
        /// class can write it.
        /// </summary>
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
            // Text present at attach time is judged by the same rule as later edits, so null and
            // "" both give false.
            IsValid = !String.IsNullOrEmpty(entry.Text);
            entry.PlaceholderColor = IsValid ? Color.Default : Color.Red;
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            // Unsubscribing stops the entry from calling back into a behavior it no longer holds.
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            // NewTextValue is used because it is the text after the edit.
            IsValid = !String.IsNullOrEmpty(args.NewTextValue);
            ((Entry)sender).PlaceholderColor = IsValid ? Color.Default : Color.Red;
        }
    }
}
