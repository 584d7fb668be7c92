/*
 * Builds and runs a form page that creates or edits one DeadlineItem. The form holds a
 * description, email and SMS notice flags, an optional due date, notes and a grid of day offsets
 * for early alerts. The constructor builds every control in code, binds most of them to the same
 * DeadlineItem, and wires handlers that keep the save button, the trash icon and the offset panel
 * in step with whether a date and a description are present.
 * NavigationController.CurrentDeadlineState is read in the constructor and again on save; it picks
 * the header text, which action buttons appear, the default offset ticks, and whether the item is
 * created or updated. Saving copies the controls back into the item, folds the ticked offsets into
 * PreAllarmi.DD and awaits the service call, while deleting goes through a DeleteDialog shown over
 * a dimmed overlay. Both paths flag DeadlinesListPage for refresh and pop the page, except a
 * failed delete, which leaves the page open.
 */
using Alrifen.Mobile.Components;
using Alrifen.Mobile.Controls;
using Alrifen.Mobile.Utilities;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using MideTec.Dialogs;
using MideTec.Behaviors;
using MideTec.Services.Business;
using DorteTia.Mobile;
using Resources;
using MideTec.Resources.Colors;
using MideTec.Resources.SvgIcons;

namespace MideTec.Views {
    /// <summary>
    /// Controls are kept in fields because the handlers and SetPreAlertOffsetLayout reach into each
    /// other's controls after the constructor has returned.
    /// </summary>
    public class DeadlineDetailPage : ContentPage {


        #region Constants
        /// <summary>
        /// Glyph on the small button beside the date picker; pressing that button clears the date.
        /// </summary>
        private const string DELETE_CROSS = "❌";
        #endregion

        #region Controls
        /// <summary>
        /// Root of the page. The background image and the framed form share its single cell, and
        /// the delete overlay is added to it on demand so that it stacks on top of both.
        /// </summary>
        private Grid _gridLayout;
        private StackLayout _layout;
        private Frame _layoutFrame;

        private Image image;
        private SvgDrawer icon;

        private Label actionLabel;
        private Label emailLabel;
        private Label smsLabel;
        private Label noticeLabel;
        private CustomCheckbox emailCheckBox;
        private CustomCheckbox smsCheckBox;

        private Label descriptionLabel;
        private Entry descriptionEntry;  

        private Label dateLabel;
        private CustomDatePicker datePicker;
        private Button deleteDateButton;

        private Entry noteEntry;

        private SvgDrawer deleteButton;
        private Button saveButton;

        /// <summary>
        /// Backing field for Deadline. The same instance is the BindingContext of the icon, both
        /// entries, both checkboxes and the date picker, so their bindings read from it and, where
        /// two-way, write to it.
        /// </summary>
        private DeadlineItem _deadline = null;

        private AbsoluteLayout dialogAbsoluteLayout;
        /// <summary>
        /// Date row. It is built in the constructor but shown inside the forewarning block that
        /// SetPreAlertOffsetLayout assembles.
        /// </summary>
        private StackLayout dateLayer;
        private Label lblBase;
        private SvgDrawer btnShowHideDays;
        private StackLayout daysBaseLayout;
        private StackLayout daysBaseLayoutContainer;
        /// <summary>
        /// Collapsible panel holding the offset grid. It starts hidden and is shown or hidden by
        /// the date, the email and SMS checkboxes and the bell icon.
        /// </summary>
        private StackLayout daysDetailsLayout;
        /// <summary>
        /// Offset grid. SetPreAlertOffsets walks its Children in insertion order, so after the
        /// fixed Notify pair its cells must stay checkbox/label pairs added in that order.
        /// </summary>
        private Grid alertOffsetLayer;
        private StackLayout layoutAll;

        /// <summary>
        /// Non-null only while a delete dialog is on screen; the trash tap handler checks it so
        /// that a second tap can't stack another dialog.
        /// </summary>
        private DeleteDialog deleteDialog = null;

        /// <summary>
        /// Both lists are replaced by GetAlertOffset at the top of the constructor. kmOffsetValues
        /// only feeds the row count in MaxRowNumber, while ddOffsetValues is the list of day
        /// offsets drawn as checkboxes.
        /// </summary>
        private List<float> kmOffsetValues = new List<float>();
        private List<float> ddOffsetValues = new List<float>();
        /// <summary>
        /// Replaced by a fresh validator in the constructor before it is attached to the
        /// description entry.
        /// </summary>
        private NotEmptyValidator behavior = new NotEmptyValidator();

        #endregion
        public DeadlineDetailPage(DeadlineItem deadline) {
            // Has to run first, because MaxRowNumber and the offset grid, both reached from
            // SetPreAlertOffsetLayout further down, read the lists it fills.
            GetAlertOffset();

            // Every binding below uses this item, so it is stored before any control is created.
            Deadline = deadline;
            _gridLayout = new Grid() {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            image = new Image {
                Source = "sfondo_ra_fleet_app_quadrato.png",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };
            // The image goes in first, so the frame added later to the same grid cell draws above
            // it.
            _gridLayout.Children.Add(image);

            _layout = new StackLayout {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Opacity = 1
            };

            icon = new SvgDrawer { HeightRequest = 50, WidthRequest = 50 };
            icon.BindingContext = Deadline;
            icon.SetBinding(SvgDrawer.PathStrProperty, "Icona");
            // Icona on the item is overwritten with the generic maintenance icon for every
            // deadline opened here, after the drawer has already been bound to that property.
            Deadline.Icona = SvgIcons.GenericMaintenanceIcon;

            

            actionLabel = new Label() {
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Header text is the new-service string in the New state and the modify string in any
            // other state. It is chosen once, here.
            actionLabel.Text = NavigationController.CurrentDeadlineState == NavigationController.DeadlineState.New ? MideTecResources.NewServiceStr : MideTecResources.ModifyStr;

            StackLayout actionLookupLayer = App.GetStackContainer(actionLabel);
            actionLookupLayer.Orientation = StackOrientation.Vertical;

            actionLookupLayer.VerticalOptions = LayoutOptions.FillAndExpand;
            actionLookupLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            actionLookupLayer.Padding = new Thickness(10, 10, 10, 10);

            StackLayout barLayout = App.GetStackContainer(icon, actionLookupLayer);
            barLayout.Orientation = StackOrientation.Horizontal;
            barLayout.VerticalOptions = LayoutOptions.Start;
            barLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            barLayout.BackgroundColor = Color.FromHex(Colors.PrimaryColor);
            barLayout.Padding = new Thickness(10, 10, 10, 10);

            _layout.Children.Add(barLayout);

            descriptionLabel = new Label() {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.Black,
                Text = MideTecResources.DescriptionStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            descriptionEntry = new Entry {
                Placeholder = MideTecResources.DescriptionStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 150
            };
            behavior = new NotEmptyValidator();

            descriptionEntry.Behaviors.Add(behavior);
            descriptionEntry.BindingContext = Deadline;
            descriptionEntry.SetBinding(Entry.TextProperty, new Binding { Path = "Descrizione" });
            // The handler is attached after the binding, so the item's initial description is
            // applied without calling it. That matters because the handler reads datePicker and
            // saveButton, which only exist further down.
            descriptionEntry.TextChanged += DescriptionEntry_TextChanged;

            StackLayout descriptionLabelLayer = App.GetStackContainer(descriptionLabel);
            descriptionLabelLayer.WidthRequest = 70;
            descriptionLabelLayer.Orientation = StackOrientation.Horizontal;
            descriptionLabelLayer.BackgroundColor = Color.Transparent;
            descriptionLabelLayer.Padding = new Thickness(10, 10, 0, 10);

            StackLayout descriptionLayer = App.GetStackContainer(descriptionLabelLayer, descriptionEntry);
            descriptionLayer.Orientation = StackOrientation.Horizontal;
            descriptionLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            descriptionLayer.VerticalOptions = LayoutOptions.FillAndExpand;
            descriptionLayer.BackgroundColor = Color.Transparent;
            descriptionLayer.Padding = new Thickness(10, 10, 20, 10);

            _layout.Children.Add(descriptionLayer);

            noticeLabel = new Label() {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.NoticeStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            emailCheckBox = new CustomCheckbox {
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            emailCheckBox.BindingContext = Deadline;
            emailCheckBox.SetBinding(CustomCheckbox.CheckedProperty, new Binding { Path = "NotificaEmailAbilitata" });

            emailLabel = new Label() {
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.EmailStr,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Attached after the binding above, so the bound initial value doesn't call the
            // handler while daysDetailsLayout is still null. The constructor calls both checkbox
            // handlers itself at the end.
            emailCheckBox.CheckedChanged += EmailCheckBox_CheckedChanged;

            smsCheckBox = new CustomCheckbox {
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            smsCheckBox.BindingContext = Deadline;
            smsCheckBox.SetBinding(CustomCheckbox.CheckedProperty, new Binding { Path = "NotificaSmsAbilitata" });
            

            smsLabel = new Label() {
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.SmsStr,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            smsCheckBox.CheckedChanged += SmsCheckBox_CheckedChanged;

            StackLayout noticeLabelLayer = App.GetStackContainer(noticeLabel);
            noticeLabelLayer.WidthRequest = 70;
            noticeLabelLayer.Orientation = StackOrientation.Horizontal;
            noticeLabelLayer.BackgroundColor = Color.Transparent;
            noticeLabelLayer.Padding = new Thickness(10, 10, 0, 10);

            // Row order is email checkbox, email label, SMS checkbox, SMS label.
            StackLayout checkboxLayer = App.GetStackContainer(emailCheckBox, emailLabel, smsCheckBox, smsLabel);
            checkboxLayer.Orientation = StackOrientation.Horizontal;
            checkboxLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            checkboxLayer.VerticalOptions = LayoutOptions.Center;
            checkboxLayer.BackgroundColor = Color.Transparent;
            checkboxLayer.Padding = new Thickness(30, 10, 30, 10);

            StackLayout noticeLayer = App.GetStackContainer(noticeLabelLayer, checkboxLayer);
            noticeLayer.Orientation = StackOrientation.Horizontal;
            noticeLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            noticeLayer.VerticalOptions = LayoutOptions.Center;
            noticeLayer.BackgroundColor = Color.Transparent;
            noticeLayer.Padding = new Thickness(10, 10, 20, 10);

            _layout.Children.Add(noticeLayer);

            dateLabel = new Label() {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.DateStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };


            datePicker = new CustomDatePicker() {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            datePicker.BindingContext = Deadline;
            // The nullable date is bound to DataScadenza. A null date is what every handler on
            // this page reads as "no date set".
            datePicker.SetBinding(CustomDatePicker.NullableDateProperty, new Binding() { Path = "DataScadenza" });

            deleteDateButton = new Button {
                HeightRequest = 45,
                WidthRequest = 45,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.White,
                Text = DELETE_CROSS
            };
            deleteDateButton.Clicked += DeleteDateButton_Clicked;

            StackLayout dateLabelLayer = App.GetStackContainer(dateLabel);
            dateLabelLayer.WidthRequest = 70;
            dateLabelLayer.Orientation = StackOrientation.Horizontal;
            dateLabelLayer.BackgroundColor = Color.Transparent;
            dateLabelLayer.Padding = new Thickness(10, 10, 0, 10);
            
            // dateLayer is not added to _layout here. SetPreAlertOffsetLayout places it inside
            // daysBaseLayout, so it has to be built before the call below.
            dateLayer = App.GetStackContainer(dateLabelLayer, datePicker, deleteDateButton);
            dateLayer.Orientation = StackOrientation.Horizontal;
            dateLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            dateLayer.VerticalOptions = LayoutOptions.FillAndExpand;
            dateLayer.BackgroundColor = Color.Transparent;
            dateLayer.Padding = new Thickness(0);

            // Builds the forewarning block (date row, bell icon and offset grid) and creates
            // daysDetailsLayout. The checkbox and date handlers need that panel, so none of them
            // may run before this call.
            _layout.Children.Add(SetPreAlertOffsetLayout());

            noteEntry = new Entry() {
                Placeholder = MideTecResources.NotesStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };

            noteEntry.BindingContext = Deadline;
            
            noteEntry.SetBinding(Entry.TextProperty, new Binding { Path = "Note" });

            StackLayout noteLayer = App.GetStackContainer(noteEntry);
            noteLayer.Orientation = StackOrientation.Horizontal;
            noteLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            noteLayer.VerticalOptions = LayoutOptions.FillAndExpand;
            noteLayer.BackgroundColor = Color.Transparent;
            noteLayer.Padding = new Thickness(95, 10, 20, 10);

            _layout.Children.Add(noteLayer);

            deleteButton = new SvgDrawer() {
                WidthRequest = 30,
                HeightRequest = 30,
                PathStr = SvgIcons.TrashBucketIcon,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            // Trash icon tinted with the primary color; tapping it opens the delete dialog.
            deleteButton.SetColor(SkiaSharp.SKColor.Parse(Colors.PrimaryColor));

            TapGestureRecognizer tapDeleteGestureRecognizer = new TapGestureRecognizer();
            tapDeleteGestureRecognizer.Tapped += TapDeleteGestureRecognizer_Tapped;
            deleteButton.GestureRecognizers.Add(tapDeleteGestureRecognizer);

            saveButton = new Button {
                HeightRequest = 40,
                BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                TextColor = Color.White,
                Text = MideTecResources.SaveStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            saveButton.Clicked += SaveButton_Clicked;

            // Attached only now because the handler touches daysDetailsLayout, deleteButton and
            // saveButton, all of which are created above. It runs on every property change of the
            // picker, not only on date changes, since it doesn't check the property name.
            datePicker.PropertyChanged += DatePicker_PropertyChanged;

            StackLayout deleteButtonLayer = App.GetStackContainer(deleteButton);
            deleteButtonLayer.HorizontalOptions = LayoutOptions.Start;
            deleteButtonLayer.Orientation = StackOrientation.Horizontal;
            deleteButtonLayer.BackgroundColor = Color.Transparent;
            deleteButtonLayer.Padding = new Thickness(10, 10, 10, 10);

            StackLayout saveButtonLayer = App.GetStackContainer(saveButton);
            saveButtonLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            saveButtonLayer.Orientation = StackOrientation.Horizontal;
            saveButtonLayer.BackgroundColor = Color.Transparent;
            saveButtonLayer.Padding = new Thickness(10, 10, 10, 10);

            // Starts null. The New state shows only the save button, and the Modify state adds the
            // trash icon to the left of it.
            StackLayout actionButtonLayer = default(StackLayout);
            switch (NavigationController.CurrentDeadlineState) {
                case NavigationController.DeadlineState.New:
                    actionButtonLayer = App.GetStackContainer(saveButtonLayer);
                    break;
                case NavigationController.DeadlineState.Modify:
                    actionButtonLayer = App.GetStackContainer(deleteButtonLayer, saveButtonLayer);
                    break;
            }

            // Shared styling applied to whichever container the switch built.
            actionButtonLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            actionButtonLayer.VerticalOptions = LayoutOptions.Center;
            actionButtonLayer.Orientation = StackOrientation.Horizontal;
            actionButtonLayer.BackgroundColor = Color.Transparent;
            actionButtonLayer.Padding = new Thickness(10, 10, 10, 10);

            _layout.Children.Add(actionButtonLayer);

            // The whole form scrolls, so it stays reachable when the offset panel is expanded.
            ScrollView scrollableLayout = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = _layout
            };

            // Half-transparent black backdrop for the delete dialog. It is built here but added to
            // _gridLayout only when the dialog opens.
            dialogAbsoluteLayout = new AbsoluteLayout {
                BackgroundColor = new Color(0, 0, 0, 0.5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
          
            _layoutFrame = new Frame {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(10, 10, 10, 10),
                Content = scrollableLayout
            };

            // Added after the image, so the form draws above the background.
            _gridLayout.Children.Add(_layoutFrame);
            Content = _gridLayout;

            // Syncs the offset panel with the bound checkbox values now that every control exists.
            // SMS runs first and email second, so email has the last word. For example, with a
            // date set, SMS ticked and email unticked, the SMS call shows the panel and the email
            // call hides it again. With no date, neither call changes anything and the panel stays
            // hidden.
            SmsCheckBox_CheckedChanged(smsCheckBox, smsCheckBox.Checked);
            EmailCheckBox_CheckedChanged(emailCheckBox, emailCheckBox.Checked);
        }

        /// <summary>
        /// Shows the offset panel when the box is ticked and hides it when it is cleared, but only
        /// while a date is set; without a date the panel is left as it is. The bool argument is
        /// ignored, and the checkbox's own Checked value is used instead.
        /// </summary>
        private void SmsCheckBox_CheckedChanged(object sender, bool e) {
            CustomCheckbox checkbox = (CustomCheckbox)sender;
            if (checkbox.Checked) {
                if (datePicker.NullableDate.HasValue) {
                    daysDetailsLayout.IsVisible = true;
                }
            }
            else {
                if (datePicker.NullableDate.HasValue) {
                    daysDetailsLayout.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Same rule as the SMS handler. Whichever of the two runs last decides the panel's
        /// visibility.
        /// </summary>
        private void EmailCheckBox_CheckedChanged(object sender, bool e) {
            CustomCheckbox checkbox = (CustomCheckbox)sender;
            if (checkbox.Checked) {
                if (datePicker.NullableDate.HasValue) {
                    daysDetailsLayout.IsVisible = true;
                }
            }
            else {
                if (datePicker.NullableDate.HasValue) {
                    daysDetailsLayout.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Save is disabled while the description is exactly empty or no date is set. Whitespace
        /// still counts as text.
        /// </summary>
        private void DescriptionEntry_TextChanged(object sender, TextChangedEventArgs e) {
            // This handler only reacts to description edits. When the date is cleared, save is
            // disabled by DatePicker_PropertyChanged instead.
            var myEntry = (Entry)sender;
            if (myEntry.Text.Equals("") || !datePicker.NullableDate.HasValue)
                saveButton.IsEnabled = false;
            else
                saveButton.IsEnabled = true;
        }

        /// <summary>
        /// With a date, the offset panel and trash icon are shown, whatever the email and SMS
        /// checkboxes say; without a date both are hidden.
        /// </summary>
        private void DatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            var myDatePicker = (CustomDatePicker)sender;

            if (myDatePicker.NullableDate.HasValue) {
                daysDetailsLayout.IsVisible = true;
                deleteButton.IsVisible = true;
            }
            else {
                daysDetailsLayout.IsVisible = false;
                deleteButton.IsVisible = false;
            }

            // Save is enabled only when a date is set and the description is not empty, the same
            // rule as the description handler.
            saveButton.IsEnabled = !myDatePicker.NullableDate.Equals(null) && !string.IsNullOrEmpty(descriptionEntry.Text);
        }

        private void DeleteDateButton_Clicked(object sender, EventArgs e) {
            // Only the bound date is cleared here. Hiding the panel and disabling save are left to
            // DatePicker_PropertyChanged.
            datePicker.NullableDate = null;
        }

        /// <summary>
        /// Appends to ddOffsetValues each saved PreAllarmi.DD value that the model list lacks, so
        /// the grid can draw it as well. These values go after the sorted model values, unsorted.
        /// It then returns the number of two-offset rows the longer list needs. Example: no KM
        /// values and DD values 7, 15, 30 plus a saved 45 give ceil(0/2)=0 and ceil(4/2)=2, so it
        /// returns 2.
        /// </summary>
        private Decimal MaxRowNumber() {
            if (Deadline.PreAllarmi != null) {
                foreach (float ddOffsetValue in Deadline.PreAllarmi.DD) {
                    if (!ddOffsetValues.Contains(ddOffsetValue)) {
                        ddOffsetValues.Add(ddOffsetValue);
                    }
                }
            }
            return Math.Max(Math.Ceiling((decimal)kmOffsetValues.Count / 2),
                            Math.Ceiling((decimal)ddOffsetValues.Count / 2));
        }

        /// <summary>
        /// Bell-icon toggle. It ignores the date and the checkboxes, so the panel can be opened
        /// even when no date is set.
        /// </summary>
        private void CollapsibleDaysLayoutTapGesture_Tapped(object sender, EventArgs e) {
            if (daysDetailsLayout.IsVisible) {
                daysDetailsLayout.IsVisible = false;
            }
            else {
                daysDetailsLayout.IsVisible = true;
            }
        }

        private void TapDeleteGestureRecognizer_Tapped(object sender, EventArgs e) {
            // Opens only when no dialog is showing and save is currently enabled, that is, when
            // the last description or date event found both a description and a date.
            if (deleteDialog == null && saveButton.IsEnabled) {
                deleteDialog = new DeleteDialog();
                deleteDialog.BackgroundColor = Color.White;
                deleteDialog.OnButtonClicked += DeleteDialog_OnButtonClicked;

                // Centered by proportional position at (0.5, 0.5), sized to its content.
                AbsoluteLayout.SetLayoutBounds(deleteDialog, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(deleteDialog, AbsoluteLayoutFlags.PositionProportional);

                // Clearing first keeps the overlay holding exactly one dialog.
                dialogAbsoluteLayout.Children.Clear();
                dialogAbsoluteLayout.Children.Add(deleteDialog);
                // Added last to the grid, so the overlay and dialog cover the form.
                Device.BeginInvokeOnMainThread(() => { _gridLayout.Children.Add(dialogAbsoluteLayout); });
            }
        }

        private async void DeleteDialog_OnButtonClicked(object sender, DeleteDialogEventArgs args) {
            switch (args.Target) {
                case DeleteDialogEvents.CloseClicked:
                    // Closing removes the overlay and clears the field, so the next trash tap can
                    // build a new dialog.
                    Device.BeginInvokeOnMainThread(() => { _gridLayout.Children.Remove(dialogAbsoluteLayout); });
                    deleteDialog = null;
                    break;
                case DeleteDialogEvents.DeleteClicked:
                    // The page closes once the service has deleted the deadline; a failed delete
                    // keeps it open with a connection alert.
                    bool isDeleted = await DeleteDeadlineRequest(Deadline);
                    Device.BeginInvokeOnMainThread(() => { _gridLayout.Children.Remove(dialogAbsoluteLayout); });
                    deleteDialog = null;
                    if (!isDeleted) {
                        AlertHelper.ConnectionErrorAlert(this);
                        break;
                    }
                    DeadlinesListPage.ToRefresh = true;
                    Navigation.PopAsync();
                    break;
            }
        }

        private async void SaveButton_Clicked(object sender, EventArgs e) {
            // Both states copy the same control values into Deadline and fold the offset ticks
            // into PreAllarmi.DD before the request. Only the service call differs between them.
            switch (NavigationController.CurrentDeadlineState) {
                case NavigationController.DeadlineState.New:
                    Deadline.DataScadenza = datePicker.NullableDate;
                    Deadline.Descrizione = descriptionEntry.Text;
                    Deadline.Note = noteEntry.Text;
                    Deadline.NotificaSmsAbilitata = smsCheckBox.Checked;
                    Deadline.NotificaEmailAbilitata = emailCheckBox.Checked;
                    // Runs before the request, so the ticked offsets are sent along with the other
                    // values.
                    SetPreAlertOffsets();
                    await CreateDeadlineRequest(Deadline);
                    break;
                case NavigationController.DeadlineState.Modify:
                    Deadline.DataScadenza = datePicker.NullableDate;
                    Deadline.Descrizione = descriptionEntry.Text;
                    Deadline.Note = noteEntry.Text;
                    Deadline.NotificaSmsAbilitata = smsCheckBox.Checked;
                    Deadline.NotificaEmailAbilitata = emailCheckBox.Checked;
                    SetPreAlertOffsets();
                    await UpdateDeadlineRequest(Deadline);
                    break;
            }
            // The list page is flagged for reload and the page closes once the create or update
            // request has finished.
            DeadlinesListPage.ToRefresh = true;
            Navigation.PopAsync();
        }

        private void GetAlertOffset() {
            // Entries are sorted by Value before filtering, so both lists come out ascending. An
            // entry is chosen by a substring match on its Type.
            kmOffsetValues = DeadlinesListPage.AlertOffsetModel.OrderBy(x => x.Value).Where(a => a.Type.Contains("KM")).Select(km => km.Value).ToList();
            ddOffsetValues = DeadlinesListPage.AlertOffsetModel.OrderBy(x => x.Value).Where(a => a.Type.Contains("DD")).Select(dd => dd.Value).ToList();
        }

        /// <summary>
        /// This reads the offset grid back into PreAllarmi.DD: every row, except columns 0 and 1
        /// of row 0, which hold the fixed, always checked Notify pair.
        /// </summary>
        private void SetPreAlertOffsets() {
            char[] spaceSplitChar = { ' ' };
            int ddRow = 0;
            int ddColumn = 2;
            // Where keeps the Children order, which is the order SetPreAlertOffsetLayout added
            // them: checkbox, label, checkbox, label.
            List<View> alertOffsetSelected = alertOffsetLayer.Children.Where(c => Grid.GetRow(c) > ddRow || (Grid.GetColumn(c) >= ddColumn)).ToList();
            // The index moves by two on each pass (the loop step plus the increment at the end of
            // the body), so i always points at a checkbox and i+1 at its label.
            for(int i = 0; i < alertOffsetSelected.Count; i ++) {
                Label offsetValueLabel = (Label)alertOffsetSelected[i + 1];
                // The label holds the offset, a space, then the days text, so the first
                // space-separated token is the number. For example, "15" followed by the days text
                // gives 15.
                string offsetValueString = offsetValueLabel.Text.Split(spaceSplitChar)[0];
                int offsetValue = int.Parse(offsetValueString);
                var alertOffsetCheckbox = (CustomCheckbox)alertOffsetSelected[i];
                // Ticked values are added only when absent and cleared ones removed only when
                // present, so repeated saves don't duplicate entries. When PreAllarmi is null,
                // nothing is recorded.
                if (alertOffsetCheckbox.Checked) {
                    if (Deadline.PreAllarmi != null && !Deadline.PreAllarmi.DD.Contains(offsetValue))
                        Deadline.PreAllarmi.DD.Add(offsetValue);
                }
                else {
                    if (Deadline.PreAllarmi != null && Deadline.PreAllarmi.DD.Contains(offsetValue))
                        Deadline.PreAllarmi.DD.Remove(offsetValue);
                }
                i++;
            }
        }

        private StackLayout SetPreAlertOffsetLayout() {
            // Offsets start in column 2 because columns 0 and 1 of row 0 hold the Notify pair.
            int currentIndex = 2;

            lblBase = new Label { Text = MideTecResources.ForewarningStr, HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.Center };

            // Besides returning the row count, this appends saved offsets to ddOffsetValues, which
            // the loop below then draws.
            Decimal maxRowNumber = MaxRowNumber();
            int currentRow = 0;

            alertOffsetLayer = new Grid {
                BackgroundColor = Color.FromHex(Colors.LightGrayColor),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 10, 10, 10)
            };
            // For each row after the first, this adds one star row; the four star columns are
            // added once. Cells added past these definitions still get placed, because the grid
            // grows to fit its children.
            for (int i = 1; i < maxRowNumber; i++) {
                alertOffsetLayer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
                if (i > 1)
                    continue;
                alertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                alertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                alertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                alertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            }

            btnShowHideDays = new SvgDrawer() {
                WidthRequest = 30,
                HeightRequest = 30,
                PathStr = SvgIcons.BellIcon,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            btnShowHideDays.SetColor(SkiaSharp.SKColor.Parse(Colors.PrimaryColor));

            TapGestureRecognizer collapsibleDaysLayoutTapGesture = new TapGestureRecognizer();
            collapsibleDaysLayoutTapGesture.Tapped += CollapsibleDaysLayoutTapGesture_Tapped;
            btnShowHideDays.GestureRecognizers.Add(collapsibleDaysLayoutTapGesture);

            // The date row and the bell icon sit side by side here; this is where dateLayer ends
            // up on screen.
            daysBaseLayout = new StackLayout {
                Children = { dateLayer, btnShowHideDays },
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 0, 10)
            };

            daysBaseLayoutContainer = new StackLayout {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                Padding = new Thickness(0),
                Children = { daysBaseLayout }
            };

            // Fixed Notify pair at (0,0) and (1,0): always ticked and disabled. SetPreAlertOffsets
            // skips these two cells.
            alertOffsetLayer.Children.Add(new CustomCheckbox {
                WidthRequest = 25,
                HeightRequest = 25,
                Checked = true,
                IsEnabled = false,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            }, 0, 0);

            alertOffsetLayer.Children.Add(new Label { FontAttributes = FontAttributes.None, FontSize = 12, LineBreakMode = LineBreakMode.NoWrap, TextColor = Color.Black, Text = MideTecResources.NotifyStr, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 1, 0);

            // Each offset takes two cells, a checkbox and then its label. The column index wraps
            // from 4 back to 0, and the row moves forward when it wraps. With values 7, 15, 30 the
            // cells used are (2,0)/(3,0), then (0,1)/(1,1), then (2,1)/(3,1).
            foreach (float ddOffsetValue in ddOffsetValues) {
                if (!(currentIndex < 4)) {
                    currentIndex = 0;
                    currentRow++;
                }
                CustomCheckbox offsetCheckbox = new CustomCheckbox {
                    WidthRequest = 25,
                    HeightRequest = 25,
                    Checked = Deadline.PreAllarmi == null ? false : Deadline.PreAllarmi.DD.Contains(ddOffsetValue),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                // In the New state the saved ticks are replaced, and only the first value in
                // ddOffsetValues starts ticked. When the model has any DD offsets, that is the
                // smallest of them after GetAlertOffset's sort.
                if (NavigationController.CurrentDeadlineState == NavigationController.DeadlineState.New)
                    offsetCheckbox.Checked = ddOffsetValues != null && ddOffsetValues.IndexOf(ddOffsetValue) == 0;
                alertOffsetLayer.Children.Add(offsetCheckbox, currentIndex, currentRow);
                currentIndex++;
                // The label text is the value's ToString, a space, then the days text.
                // SetPreAlertOffsets parses the number back from the part before that space.
                alertOffsetLayer.Children.Add(new Label { FontAttributes = FontAttributes.None, FontSize = 12, LineBreakMode = LineBreakMode.NoWrap, TextColor = Color.Black, Text = ddOffsetValue.ToString() + " " + MideTecResources.DaysStr, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, currentIndex, currentRow);
                currentIndex++;
            }

            // Starts hidden, and the constructor's closing handler calls may show it.
            daysDetailsLayout = new StackLayout {
                Children = { alertOffsetLayer },
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex(Colors.LightGrayColor),
                IsVisible = false,
                Spacing = 0,
                Padding = new Thickness(10, 10, 10, 10)
            };

            alertOffsetLayer.ColumnSpacing = 15;
            alertOffsetLayer.RowSpacing = 10;

            // Returned to the constructor, which adds it to _layout between the notice row and the
            // notes row.
            layoutAll = new StackLayout {
                Children = { daysBaseLayoutContainer, daysDetailsLayout },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0,
                Padding = new Thickness(10, 10, 10, 10),
                Orientation = StackOrientation.Vertical
            };

            return layoutAll;
        }

        /// <summary>
        /// Replacing the item after construction doesn't rebind the controls, whose BindingContext
        /// stays on the item passed to the constructor.
        /// </summary>
        public DeadlineItem Deadline {
            get { return _deadline; }
            set { _deadline = value; }
        }

        /// <summary>
        /// Save awaits these, so the list reloads after the request has finished.
        /// </summary>
        private async Task UpdateDeadlineRequest(DeadlineItem updatedDeadline) {
            await MideTec.Services.Business.MideTec.UpdateDeadline(updatedDeadline);
        }

        /// <summary>
        /// Same shape as the update wrapper; Save awaits it in the New state.
        /// </summary>
        private async Task CreateDeadlineRequest(DeadlineItem createdDeadline) {
            await MideTec.Services.Business.MideTec.CreateDeadline(createdDeadline);
        }

        /// <summary>
        /// Gives the service's success flag back to the delete dialog's handler.
        /// </summary>
        private async Task<bool> DeleteDeadlineRequest(DeadlineItem deletedDeadline) {
            return await MideTec.Services.Business.MideTec.DeleteDeadline(deletedDeadline);
        }

    }
}
