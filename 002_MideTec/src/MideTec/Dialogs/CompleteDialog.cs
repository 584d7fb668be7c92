/*
 * Frame-based confirmation dialog for a maintenance entry that starts with cancel, complete and
 * repeat buttons and reports each choice by raising OnButtonClicked with a CompleteDialogEvents
 * value. The first repeat tap turns it into a second step. That step drops the complete button and
 * adds a kilometre row and a date row fed from the shared MaintenanceDetailPage.Maintenance. It
 * also rewires the repeat button so the next tap raises RepeatConfirmationClicked. In that step
 * the entry and picker handlers keep SelectedKm and SelectedDate current, and they enable the
 * repeat button only while a kilometre text or a date is present. Cancel empties the frame before
 * raising CloseClicked.
 */
using System;
using System.Collections.Generic;

using Alrifen.Mobile.Components;

using DorteTia.Mobile;

using MideTec.Resources.Colors;
using Resources;

using Xamarin.Forms;
using Alrifen.Mobile.Converters;
using MideTec.Views;

namespace MideTec.Dialogs
{
	/// <summary>
	/// Layout stacks are fields because the click handlers reshape them after construction; the
	/// kilometre and date controls stay null until the first repeat tap.
	/// </summary>
	class CompleteDialog:Frame
	{
        /// <summary>
        /// Signature of OnButtonClicked handlers; args.Target says which of the four actions
        /// occurred.
        /// </summary>
        public delegate void CompleteDialogClickEventHandler(object sender, CompleteDialogEventArgs args);

        Label titleLabel, descriptionLabel;
        Button closeButton, completeButton, repeatButton;
        AbsoluteLayout dialogAbsoluteLayout { get; set; }
        StackLayout titleLayer, descriptionLayer, buttonsLayer, completeDialogLayer;

        /// <summary>
        /// Created only by RepeatButton_Clicked, which is also where DatePicker_DateSelected and
        /// KmsEntry_TextChanged are attached, so those handlers never run before these fields
        /// exist.
        /// </summary>
        Label dateLabel;
        CustomDatePicker datePicker;
        Label kmsLabel;
        Entry kmsEntry;
        Label nextKmsLabel;

        StackLayout kmsLabelLayer, kmsLayer;
        StackLayout dateLabelLayer, dateLayer;

        /// <summary>
        /// Raised with CloseClicked, CompleteClicked, RepeatClicked or RepeatConfirmationClicked;
        /// every raise checks for null, so with no subscriber a click only changes the dialog
        /// itself.
        /// </summary>
        public event CompleteDialogClickEventHandler OnButtonClicked;

        /// <summary>
        /// Starts at midnight of the day the dialog is built, not at the maintenance's
        /// DataScadenza, and changes only when the picker raises DateSelected.
        /// </summary>
        DateTime _selectedDate = DateTime.Now.Date;
        public DateTime SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                _selectedDate = value;
            }
        }

	    /// <summary>
	    /// Stays 0 until a number is typed; text that fails to parse resets it to 0, while clearing
	    /// the entry leaves the last value in place.
	    /// </summary>
	    float _selectedKm;
	    public float SelectedKm
	    {
	        get
	        {
                return _selectedKm;
	        }
	        set
	        {
                _selectedKm = value;
	        }
	    }

        public CompleteDialog()
        {
            this.BorderColor = Color.Black;
            this.HasShadow = true;

            titleLabel = new Label
            {
                Text = MideTecResources.MaintenancesStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            titleLayer = App.GetStackContainer(new View[] { titleLabel });
            titleLayer.HorizontalOptions = LayoutOptions.StartAndExpand;
            titleLayer.VerticalOptions = LayoutOptions.CenterAndExpand;
            titleLayer.Orientation = StackOrientation.Horizontal;

            descriptionLabel = new Label
            {
                Text = MideTecResources.CompleteQuestionStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            descriptionLayer = App.GetStackContainer(new View[] { descriptionLabel });
            descriptionLayer.HorizontalOptions = LayoutOptions.StartAndExpand;
            descriptionLayer.VerticalOptions = LayoutOptions.CenterAndExpand;
            descriptionLayer.Orientation = StackOrientation.Horizontal;

            closeButton = new Button
            {
                WidthRequest = 100,
                Text = MideTecResources.CancelString,
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            closeButton.Clicked += CloseButton_Clicked;

            completeButton = new Button
            {
                WidthRequest = 120,
                Text = MideTecResources.CompleteStr,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            completeButton.Clicked += CompleteButton_Clicked;

            repeatButton = new Button
            {
                WidthRequest = 100,
                Text = MideTecResources.RepeatStr,
                TextColor = Color.White,
                BackgroundColor = Color.LimeGreen,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            repeatButton.Clicked += RepeatButton_Clicked;

            // Buttons sit side by side in the order cancel, complete, repeat; RepeatButton_Clicked
            // later removes the complete button from this same stack.
            buttonsLayer = App.GetStackContainer(new View[] { closeButton, completeButton, repeatButton });
            buttonsLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            buttonsLayer.VerticalOptions = LayoutOptions.CenterAndExpand;
            buttonsLayer.Orientation = StackOrientation.Horizontal;

            // Vertical order is title, description, buttons; the repeat step inserts the kilometre
            // and date rows between the description and the buttons.
            completeDialogLayer = App.GetStackContainer(new View[] { titleLayer, descriptionLayer, buttonsLayer });
            completeDialogLayer.HorizontalOptions = LayoutOptions.Center;
            completeDialogLayer.VerticalOptions = LayoutOptions.Center;
            completeDialogLayer.Orientation = StackOrientation.Vertical;
            completeDialogLayer.Padding = new Thickness(10, 10, 10, 10);
            completeDialogLayer.BackgroundColor = Color.White;

            Content = completeDialogLayer;
        }
        
        /// <summary>
        /// First repeat tap: switches the question text, builds the input rows, rewires the button,
        /// and only then raises RepeatClicked.
        /// </summary>
        void RepeatButton_Clicked(object sender, EventArgs e)
        {
            descriptionLabel.Text = MideTecResources.RepeatMaintenanceStr;
            // Aligns repeat to the end of a row that, after this step, holds only cancel and
            // repeat.
            repeatButton.HorizontalOptions = LayoutOptions.EndAndExpand;

            dateLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.DateStr,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            datePicker = new CustomDatePicker
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The picker shows DataScadenza of the shared MaintenanceDetailPage.Maintenance through
            // a one-way binding. A date picked here only reaches SelectedDate, so cancelling the
            // dialog leaves the maintenance as it was.
            datePicker.BindingContext = MaintenanceDetailPage.Maintenance;
            datePicker.SetBinding(CustomDatePicker.NullableDateProperty, new Binding("DataScadenza", BindingMode.OneWay, null, null, null, null));
            datePicker.DateSelected += DatePicker_DateSelected;

            dateLabelLayer = App.GetStackContainer(new View[] { dateLabel });
            dateLabelLayer.WidthRequest = 70;
            dateLabelLayer.Orientation = StackOrientation.Horizontal;
            dateLabelLayer.BackgroundColor = Color.Transparent;
            dateLabelLayer.Padding = new Thickness(10, 10, 0, 10);
            dateLayer = App.GetStackContainer(new View[] { dateLabelLayer, datePicker });
            dateLayer.Orientation = StackOrientation.Horizontal;
            dateLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            dateLayer.BackgroundColor = Color.Transparent;
            dateLayer.Padding = new Thickness(10, 10, 10, 10);

            kmsLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            kmsLabel.BindingContext = MaintenanceDetailPage.Maintenance;
            kmsLabel.SetBinding(Label.TextProperty, new Binding("KilometriAttuali", BindingMode.Default, new NumberFormatter(), null, MideTecResources.KmListItemSuffix + " [ {0} ]"));

            // The entry starts with the remaining kilometres; Text is set before TextChanged is
            // attached, so KmsEntry_TextChanged does not run for this value and SelectedKm stays 0
            // until the user edits it.
            kmsEntry = new Entry
            {
                Placeholder = MideTecResources.KmListItemSuffix,
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = MaintenanceDetailPage.Maintenance.KilometriRestanti.ToString()
            };
            kmsEntry.TextChanged += KmsEntry_TextChanged;

            // Shows the projected reading, current km plus the entry value: KilometriAttuali
            // "12000" with entry "5000" gives "17000"; with an empty entry it shows the current km
            // unchanged.
            nextKmsLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Text = string.IsNullOrEmpty(kmsEntry.Text) ? MaintenanceDetailPage.Maintenance.KilometriAttuali : (float.Parse(MaintenanceDetailPage.Maintenance.KilometriAttuali) + float.Parse(kmsEntry.Text)).ToString()
            };

            kmsLabelLayer = App.GetStackContainer(new View[] { kmsLabel });
            kmsLabelLayer.Orientation = StackOrientation.Horizontal;
            kmsLabelLayer.BackgroundColor = Color.Transparent;
            kmsLabelLayer.Padding = new Thickness(10, 10, 0, 10);
            kmsLayer = App.GetStackContainer(new View[] { kmsLabelLayer, kmsEntry, nextKmsLabel });
            kmsLayer.Orientation = StackOrientation.Horizontal;
            kmsLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            kmsLayer.BackgroundColor = Color.Transparent;
            kmsLayer.Padding = new Thickness(3, 10, 3, 10);

            // Once the user chose to repeat, the complete action is no longer offered.
            buttonsLayer.Children.Remove(completeButton);
            // Initial enablement uses the prefilled entry text and the bound DataScadenza; both
            // input handlers re-apply the same rule.
            repeatButton.IsEnabled = !string.IsNullOrEmpty(kmsEntry.Text) || datePicker.NullableDate != null;

            // Swapping handlers makes the second tap raise RepeatConfirmationClicked instead of
            // running this method again, which would build and add another pair of input rows.
            repeatButton.Clicked -= RepeatButton_Clicked;
            repeatButton.Clicked += RepeatConfirmationButton_Clicked;

            // Removing and re-adding buttonsLayer keeps it last, below the new kilometre and date
            // rows.
            completeDialogLayer.Children.Remove(buttonsLayer);
            completeDialogLayer.Children.Add(kmsLayer);
            completeDialogLayer.Children.Add(dateLayer);
            completeDialogLayer.Children.Add(buttonsLayer);

            if(OnButtonClicked != null)
                OnButtonClicked(this, new CompleteDialogEventArgs(CompleteDialogEvents.RepeatClicked));
        }

        /// <summary>
        /// Mirrors the picked date into Date and SelectedDate, then re-evaluates the repeat button
        /// using the sender's NullableDate.
        /// </summary>
        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            CustomDatePicker customDatePicker = (CustomDatePicker)sender;
            datePicker.Date = e.NewDate;
            SelectedDate = e.NewDate;
            repeatButton.IsEnabled = customDatePicker.NullableDate != null || !string.IsNullOrEmpty(kmsEntry.Text);
        }

        /// <summary>
        /// Second repeat tap; SelectedKm and SelectedDate hold the user's inputs when the event is
        /// raised.
        /// </summary>
        void RepeatConfirmationButton_Clicked(object sender, EventArgs e)
        {
            if (OnButtonClicked != null)
                OnButtonClicked(this, new CompleteDialogEventArgs(CompleteDialogEvents.RepeatConfirmationClicked));
        }

        /// <summary>
        /// Recomputes the projection on each edit: typing "1500" with KilometriAttuali "20000" sets
        /// SelectedKm to 1500 and the label to "21500".
        /// </summary>
        void KmsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                try
                {
                    double value = Convert.ToDouble(e.NewTextValue);
                    double maintenanceKilometer = Convert.ToDouble(MaintenanceDetailPage.Maintenance.KilometriAttuali);
                    SelectedKm = float.Parse(e.NewTextValue);

                    nextKmsLabel.Text = Convert.ToString(value + maintenanceKilometer);
                }
                catch (FormatException)
                {
                    SelectedKm = 0;
                    nextKmsLabel.Text = string.Empty;
                }
            }
            else
            {
                // An empty entry shows the current reading and leaves SelectedKm as it was.
                nextKmsLabel.Text = MaintenanceDetailPage.Maintenance.KilometriAttuali;
            }

            // Enabled while either input has a value; the check looks at the text being non-empty,
            // not at whether it parsed.
            repeatButton.IsEnabled = datePicker.NullableDate != null || !string.IsNullOrEmpty(kmsEntry.Text);
        }

        /// <summary>
        /// Only raises CompleteClicked; the layout is left untouched.
        /// </summary>
        void CompleteButton_Clicked(object sender, EventArgs e)
        {
            if (OnButtonClicked != null)
                OnButtonClicked(this, new CompleteDialogEventArgs(CompleteDialogEvents.CompleteClicked));
        }

        /// <summary>
        /// Empties the frame before notifying, so subscribers see no content; the layers are built
        /// only in the constructor, so this instance has nothing to show afterwards.
        /// </summary>
        void CloseButton_Clicked(object sender, EventArgs e)
        {
            completeDialogLayer.Children.Remove(titleLayer);
            completeDialogLayer.Children.Remove(descriptionLayer);
            completeDialogLayer.Children.Remove(buttonsLayer);

            completeDialogLayer = null;
            Content = null;

            if(OnButtonClicked != null)
                OnButtonClicked(this, new CompleteDialogEventArgs(CompleteDialogEvents.CloseClicked));
        }
	}
}
