/*
 * Builds a Xamarin.Forms page that edits one vehicle maintenance item, either a new one or an
 * existing one, depending on NavigationController.CurrentMaintenanceState. The constructor loads
 * the alert offsets, stores the item in the static Maintenance property and binds every input to
 * that item. Event handlers keep the remaining-km and due-km entries in step, show or hide the
 * alert panels, and decide whether saving is allowed. Saving copies the controls back into the
 * item, rewrites its PreAllarmi lists from the alert checkboxes, starts a create or update request
 * and pops the page. Complete, repeat and delete go through dialogs laid over the page in a dimmed
 * AbsoluteLayout; each ends with a service request, the list page's ToRefresh flag and a pop.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Alrifen.Mobile.Controls;
using Alrifen.Mobile.Components;
using Xamarin.Forms.Xaml;
using Alrifen.Mobile.Utilities;
using MideTec.Dialogs;
using Alrifen.InfoSmartCity.Common.Model.Integration;
using Alrifen.Mobile.Converters;
using SkiaSharp;
using Resources;
using MideTec.Resources.Colors;
using MideTec.Resources.SvgIcons;
using MideTec.Behaviors;
using MideTec.Services.Business;

namespace MideTec.Views
{
    using App = DorteTia.Mobile.App;

    public class MaintenanceDetailPage : ContentPage
    {
        /// <summary>
        /// Chooses which of the two alert panels SetPreAlertOffsetLayout builds: Days builds the
        /// due-date panel around ddAlertOffsetLayer, and Kms builds the km panel around
        /// kmAlertOffsetLayer.
        /// </summary>
        public enum AlertsType
        {
            Days,
            Kms
        }
        /// <summary>
        /// Text of deleteDateButton, whose tap clears the due date.
        /// </summary>
        const string DELETE_CROSS = "\u274C";
        Grid _gridLayout;
        StackLayout _layout;
        Frame _layoutFrame;
        Image image;
        SvgDrawer icon;
        Label actionLabel;
        Label totalKmsLabel;
        Label modelLabel;
        Label typeLabel;
        Label emailLabel;
        Label smsLabel;
        Picker typePicker;
        Label noticeLabel;
        CustomCheckbox emailCheckBox;
        CustomCheckbox smsCheckBox;
        Label descriptionLabel;
        Entry descriptionEntry;
        Label dateLabel;
        CustomDatePicker datePicker;
        Button deleteDateButton;
        Label kmsLabel;
        Label atKmsLabel;
        Entry kmsEntry;
        Entry nextKmsEntry;
        Entry noteEntry;
        SvgDrawer deleteButton;
        SvgDrawer completeButton;
        Button saveButton;
        AbsoluteLayout dialogAbsoluteLayout;
        StackLayout dateLayer;
        StackLayout kmsLayer;
        StackLayout atKmsLayer;
        Label lblBase;
        SvgDrawer btnShowHideDays;
        SvgDrawer btnShowHideKms;

        StackLayout daysBaseLayout;
        StackLayout kmsBaseLayout;
        StackLayout daysBaseLayoutContainer;
        StackLayout kmsBaseLayoutContainer;
        StackLayout daysDetailsLayout;
        StackLayout kmsDetailsLayout;
        Grid kmAlertOffsetLayer;
        Grid ddAlertOffsetLayer;
        StackLayout layoutAll;
        /// <summary>
        /// Km alert offsets that are offered as checkboxes. GetAlertOffset replaces this initial
        /// list with the configured values sorted ascending. MaxRowNumber then appends any value
        /// from Maintenance.PreAllarmi.KM that is not already present, so the order is the sorted
        /// configuration followed by values that only the item has.
        /// </summary>
        List<float> kmOffsetValues = new List<float>();
        /// <summary>
        /// Day alert offsets, filled the same way as kmOffsetValues: from entries whose Type
        /// contains "DD", and from Maintenance.PreAllarmi.DD.
        /// </summary>
        List<float> ddOffsetValues = new List<float>();
        MaintenanceTypesList maintenanceTypesList;
        /// <summary>
        /// Non-null only while the complete dialog is open. The tap handler refuses to open another
        /// while it is set, and every button outcome of the dialog sets it back to null.
        /// </summary>
        CompleteDialog completeDialog = null;
        /// <summary>
        /// Open-dialog marker for the delete dialog, with the same rules as completeDialog.
        /// </summary>
        DeleteDialog deleteDialog = null;
        NotEmptyValidator behavior = new NotEmptyValidator();
        /// <summary>
        /// kmsEntryBehavior and nextKmsEntryBehavior are read by the km and date handlers. Saving
        /// is allowed when both report IsValid, or when a due date is set.
        /// </summary>
        NumericValidationBehavior kmsEntryBehavior = new NumericValidationBehavior();
        NumericValidationBehavior nextKmsEntryBehavior = new NumericValidationBehavior();
        /// <summary>
        /// Static, so every instance of this page shares one lazily created formatter. The km
        /// handlers create it on first use.
        /// </summary>
        static Alrifen.Mobile.Converters.NumberFormatter numberFormatter;
        /// <summary>
        /// Backing field of the static Maintenance property. Because it is static, it holds the
        /// item of the most recently constructed page, and every handler of any instance reads and
        /// writes that same item.
        /// </summary>
        private static VehicleMaintenanceItem _maintenance;

        /// <summary>
        /// Builds the whole form from top to bottom into _layout, then wraps it in a ScrollView
        /// inside a Frame over a background image. The order matters: the offsets must be loaded
        /// before SetPreAlertOffsetLayout runs, and kmsLayer and dateLayer must exist before their
        /// panels are built. The detail panels must exist before DatePicker_PropertyChanged is
        /// hooked and before the checkbox handlers run at the end.
        /// </summary>
        public MaintenanceDetailPage(VehicleMaintenanceItem maintenance)
        {
            // Runs before any layout is built, because MaxRowNumber and the offset loops in
            // SetPreAlertOffsetLayout read the lists it fills.
            GetAlertOffset();
            // Every binding below uses this item as its BindingContext, and the save, complete and
            // delete handlers write into it.
            Maintenance = maintenance;
            _gridLayout = new Grid
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            image = new Image()
            {
                Source = "sfondo_ra_fleet_app_quadrato.png",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill
            };

            _gridLayout.Children.Add(image);

            _layout = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                Opacity = 1.0
            };

            #region Header
            icon = new SvgDrawer { HeightRequest = 50, WidthRequest = 50 };
            icon.BindingContext = Maintenance;
            icon.SetBinding(SvgDrawer.PathStrProperty, "Icona");
            // Assigned after the binding is set. For a new item it replaces whatever icon the
            // passed item carried with the generic maintenance icon.
            if (NavigationController.CurrentMaintenanceState == NavigationController.MaintenanceState.New)
                Maintenance.Icona = SvgIcons.GenericMaintenanceIcon;
            actionLabel = new Label()
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // Only the New state gets the new-service caption; any other state shows the modify
            // caption.
            actionLabel.Text = NavigationController.CurrentMaintenanceState == NavigationController.MaintenanceState.New ? MideTecResources.NewServiceStr : MideTecResources.ModifyStr;

            Label vehicleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start
            };
            vehicleLabel.BindingContext = Maintenance;
            vehicleLabel.SetBinding(Label.TextProperty, new Binding("TestoIconaVeicolo", BindingMode.Default, null, null, "{0}"));

            Label plateLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Start
            };
            plateLabel.BindingContext = Maintenance;
            // The format puts a slash before the value, so the plate reads as a continuation of
            // the vehicle text that sits beside it in hLayout.
            plateLabel.SetBinding(Label.TextProperty, new Binding("Targa", BindingMode.Default, null, null, "/ {0}"));

            totalKmsLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.End
            };
            totalKmsLabel.BindingContext = Maintenance;
            // Shows the current odometer reading through NumberFormatter, wrapped as "[ value
            // suffix ]" with the km suffix resource.
            totalKmsLabel.SetBinding(Label.TextProperty, new Binding("KilometriAttuali", BindingMode.Default, new NumberFormatter(), null, "[ {0} " + MideTecResources.KmListItemSuffix + " ]"));
            Label brandLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            brandLabel.BindingContext = Maintenance;
            brandLabel.SetBinding(Label.TextProperty, new Binding("Brand", BindingMode.Default, null, null, "{0}"));
            // Evaluated once, right after SetBinding has applied Brand to Text, so later changes
            // to Brand do not change the visibility. A null or empty brand hides the label.
            brandLabel.IsVisible = brandLabel.Text != null && !brandLabel.Text.Equals("");
            modelLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            modelLabel.BindingContext = Maintenance;
            modelLabel.SetBinding(Label.TextProperty, new Binding("Modello", BindingMode.Default, null, null, "{0}"));

            Label yearLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            yearLabel.BindingContext = Maintenance;
            // The yyyy format shows only the year of DataImmatricolazione.
            yearLabel.SetBinding(Label.TextProperty, new Binding("DataImmatricolazione", BindingMode.Default, null, null, "{0:yyyy}"));
            Label powerTypeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            powerTypeLabel.BindingContext = Maintenance;
            powerTypeLabel.SetBinding(Label.TextProperty, new Binding("TipoAlimentazione", BindingMode.Default, null, null, "{0}"));

            StackLayout hLayout = App.GetStackContainer(new View[] { vehicleLabel, plateLabel, totalKmsLabel });
            hLayout.Orientation = StackOrientation.Horizontal;
            hLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            hLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            StackLayout vLayout = App.GetStackContainer(new View[] { brandLabel, modelLabel, yearLabel, powerTypeLabel });
            vLayout.Orientation = StackOrientation.Horizontal;
            vLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            vLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            StackLayout hvLayout = App.GetStackContainer(new View[] { actionLabel, hLayout, vLayout });
            hvLayout.Orientation = StackOrientation.Vertical;
            hvLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            hvLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            hvLayout.Padding = new Thickness(10, 10, 10, 10);

            StackLayout header = App.GetStackContainer(new View[] { icon, hvLayout });
            header.Orientation = StackOrientation.Horizontal;
            header.VerticalOptions = LayoutOptions.Start;
            header.HorizontalOptions = LayoutOptions.FillAndExpand;
            header.BackgroundColor = Color.FromHex(Colors.PrimaryColor);
            header.Padding = new Thickness(10, 10, 10, 10);
            _layout.Children.Add(header);
            #endregion

            #region Type
            typeLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.TypeStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };


            typePicker = new Picker
            {
                Title = MideTecResources.MaintenanceTypeStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The type list is read from a static on the list page, so it must be loaded there
            // before this page is constructed. The picker's items follow the list's order.
            maintenanceTypesList = VehicleMaintenancesListPage.MaintenanceTypesList;
            foreach (GetMaintenanceType maintenanceType in maintenanceTypesList.MaintenanceList)
            {
                typePicker.Items.Add(maintenanceType.Description);
            }
            // Selects the description of the type whose Id equals IdTipoManutenzione. This needs
            // that Id to be in the list: Find returns null when nothing matches, and reading
            // Description would then throw. It runs before the SelectedIndexChanged handler is
            // attached, so this first selection leaves the bound description alone.
            typePicker.SelectedItem = maintenanceTypesList.MaintenanceList.Find(mt => mt.Id == Maintenance.IdTipoManutenzione).Description;
            // A choice by the user swaps the header icon for the chosen type's icon and overwrites
            // the description with the type name. Types are matched by description, so when two
            // types share a description the first one in the list wins.
            typePicker.SelectedIndexChanged += delegate (object sender, EventArgs args)
            {
                if (typePicker.SelectedIndex != -1)
                {
                    var typeName = typePicker.Items[typePicker.SelectedIndex];

                    icon.PathStr = maintenanceTypesList.MaintenanceList.Find(mt => mt.Description == typeName).Icon;
                    // PathStr is set directly on the drawer, and the surface is invalidated so the
                    // SkiaSharp canvas repaints with the new path.
                    icon.InvalidateSurface();
                    // Writing Text raises DescriptionEntry_TextChanged, so picking a type with a
                    // non-empty name also enables the save button.
                    descriptionEntry.Text = typeName;
                }
            };
            StackLayout typeBoxContainer = App.GetStackContainer(new View[] { typeLabel });
            typeBoxContainer.WidthRequest = 70;
            typeBoxContainer.Orientation = StackOrientation.Horizontal;
            typeBoxContainer.BackgroundColor = Color.Transparent;
            typeBoxContainer.Padding = new Thickness(10, 10, 0, 10);
            StackLayout typeLayout = App.GetStackContainer(new View[] { typeBoxContainer, typePicker });
            typeLayout.Orientation = StackOrientation.Horizontal;
            typeLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            typeLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            typeLayout.BackgroundColor = Color.Transparent;
            typeLayout.Padding = new Thickness(10, 10, 20, 10);

            _layout.Children.Add(typeLayout);
            #endregion

            #region Description
            descriptionLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                TextColor = Color.Black,
                Text = MideTecResources.DescriptionStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            descriptionEntry = new Entry
            {
                Placeholder = MideTecResources.DescriptionStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };

            // Only the NotEmptyValidator is attached here. Whether the description allows saving
            // is decided separately, in DescriptionEntry_TextChanged.
            descriptionEntry.Behaviors.Add(behavior);
            descriptionEntry.BindingContext = Maintenance;
            descriptionEntry.SetBinding(Entry.TextProperty, new Binding("Descrizione", BindingMode.Default, null, null, null));
            // Attached after SetBinding, so the description loaded from the item does not run the
            // handler. The save button keeps its default enabled state until the text is first
            // edited.
            descriptionEntry.TextChanged += DescriptionEntry_TextChanged;

            StackLayout descriptionBoxContainer = App.GetStackContainer(new View[] { descriptionLabel });
            descriptionBoxContainer.WidthRequest = 70;
            descriptionBoxContainer.Orientation = StackOrientation.Horizontal;
            descriptionBoxContainer.BackgroundColor = Color.Transparent;
            descriptionBoxContainer.Padding = new Thickness(10, 10, 0, 10);
            StackLayout descriptionLayout = App.GetStackContainer(new View[] { descriptionBoxContainer, descriptionEntry });
            descriptionLayout.Orientation = StackOrientation.Horizontal;
            descriptionLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            descriptionLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            descriptionLayout.BackgroundColor = Color.Transparent;
            descriptionLayout.Padding = new Thickness(10, 10, 20, 10);

            _layout.Children.Add(descriptionLayout);
            #endregion
            #region Notice
            // typeLabel has not been laid out yet, so its Width is still the framework default of
            // -1. A WidthRequest of -1 asks for no explicit width.
            noticeLabel = new Label
            {
                WidthRequest = typeLabel.Width,
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.NoticeStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            emailCheckBox = new CustomCheckbox
            {
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            emailCheckBox.BindingContext = Maintenance;
            emailCheckBox.SetBinding(CustomCheckbox.CheckedProperty, new Binding("NotificaEmailAbilitata", BindingMode.Default, null, null, null, null));
            // Both checkbox handlers are attached after their bindings, so the first bound values
            // do not raise them. The constructor calls both by hand at its end instead.
            emailCheckBox.CheckedChanged += EmailCheckBox_CheckedChanged;

            emailLabel = new Label
            {
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.EmailStr,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            smsCheckBox = new CustomCheckbox
            {
                WidthRequest = 25,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            smsCheckBox.BindingContext = Maintenance;
            smsCheckBox.SetBinding(CustomCheckbox.CheckedProperty, new Binding("NotificaSmsAbilitata", BindingMode.Default, null, null, null, null));

            smsCheckBox.CheckedChanged += SmsCheckBox_CheckedChanged;

            smsLabel = new Label
            {
                FontAttributes = FontAttributes.None,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.SmsStr,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            StackLayout noticeBoxContainer = App.GetStackContainer(new View[] { noticeLabel });
            noticeBoxContainer.WidthRequest = 70;
            noticeBoxContainer.Orientation = StackOrientation.Horizontal;
            noticeBoxContainer.BackgroundColor = Color.Transparent;
            noticeBoxContainer.Padding = new Thickness(10, 10, 0, 10);
            StackLayout checkBoxesLayout = App.GetStackContainer(new View[] { emailCheckBox, emailLabel, smsCheckBox, smsLabel });
            checkBoxesLayout.Orientation = StackOrientation.Horizontal;
            checkBoxesLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            checkBoxesLayout.VerticalOptions = LayoutOptions.Center;
            checkBoxesLayout.BackgroundColor = Color.Transparent;
            checkBoxesLayout.Padding = new Thickness(30, 10, 30, 10);
            StackLayout noticeLayout = App.GetStackContainer(new View[] { noticeBoxContainer, checkBoxesLayout });
            noticeLayout.Orientation = StackOrientation.Horizontal;
            noticeLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            noticeLayout.VerticalOptions = LayoutOptions.Center;
            noticeLayout.BackgroundColor = Color.Transparent;
            noticeLayout.Padding = new Thickness(10, 10, 20, 10);

            _layout.Children.Add(noticeLayout);
            #endregion

            #region Kms Layout
            kmsLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black,
                Text = MideTecResources.InKmStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            kmsEntry = new Entry
            {
                Placeholder = MideTecResources.KmListItemSuffix,
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // kmsEntry holds the km remaining until the service, and nextKmsEntry holds the
            // absolute odometer reading at which the service is due. Their TextChanged handlers
            // keep the two in step relative to KilometriAttuali.
            kmsEntry.Behaviors.Add(kmsEntryBehavior);
            kmsEntry.BindingContext = Maintenance;
            // Entry.Text binds two-way by default. Formatted text that the handlers write here is
            // therefore pushed back toward KilometriRestanti through NumberFormatter, and
            // nextKmsEntry does the same for KilometriScadenza.
            kmsEntry.SetBinding(Entry.TextProperty, new Binding("KilometriRestanti", BindingMode.Default, new NumberFormatter(), null, null, null));
            kmsEntry.TextChanged += KmsEntry_TextChanged;

            atKmsLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black,
                Text = MideTecResources.AtKmStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            nextKmsEntry = new Entry
            {
                Placeholder = MideTecResources.KmListItemSuffix,
                Keyboard = Keyboard.Numeric,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            nextKmsEntry.Behaviors.Add(nextKmsEntryBehavior);
            nextKmsEntry.BindingContext = Maintenance;
            nextKmsEntry.SetBinding(Entry.TextProperty, new Binding("KilometriScadenza", BindingMode.Default, new NumberFormatter(), null, null, null));
            nextKmsEntry.TextChanged += NextKmsEntry_TextChanged;

            StackLayout kmsBoxContainer = App.GetStackContainer(new View[] { kmsLabel });
            kmsBoxContainer.WidthRequest = 70;
            kmsBoxContainer.Orientation = StackOrientation.Horizontal;
            kmsBoxContainer.BackgroundColor = Color.Transparent;
            kmsBoxContainer.Padding = new Thickness(10, 10, 0, 10);

            StackLayout atKmsBoxContainer = App.GetStackContainer(new View[] { atKmsLabel });
            atKmsBoxContainer.WidthRequest = 70;
            atKmsBoxContainer.Orientation = StackOrientation.Horizontal;
            atKmsBoxContainer.BackgroundColor = Color.Transparent;
            atKmsBoxContainer.Padding = new Thickness(10, 10, 0, 10);

            StackLayout kmsEntryContainer = App.GetStackContainer(new View[] { kmsBoxContainer, kmsEntry });
            kmsEntryContainer.Orientation = StackOrientation.Horizontal;
            kmsEntryContainer.BackgroundColor = Color.Transparent;
            kmsEntryContainer.Padding = new Thickness(0, 0, 0, 0);

            atKmsLayer = App.GetStackContainer(new View[] { atKmsBoxContainer, nextKmsEntry });
            atKmsLayer.Orientation = StackOrientation.Horizontal;
            atKmsLayer.BackgroundColor = Color.Transparent;
            atKmsLayer.Padding = new Thickness(0, 0, 0, 0);
            // The due-km row starts visible only when the item already has a remaining or a due km
            // value. KmsEntry_TextChanged shows it once a number is typed and hides it when the
            // entry is emptied.
            atKmsLayer.IsVisible = Maintenance.KilometriScadenza != null || Maintenance.KilometriRestanti != null;

            StackLayout kmsEntries = App.GetStackContainer(new View[] { kmsEntryContainer, atKmsLayer });
            kmsEntries.Orientation = StackOrientation.Vertical;
            kmsEntries.HorizontalOptions = LayoutOptions.FillAndExpand;
            kmsEntries.VerticalOptions = LayoutOptions.FillAndExpand;
            kmsEntries.BackgroundColor = Color.Transparent;
            kmsEntries.Padding = new Thickness(0, 0, 0, 0);

            kmsLayer = App.GetStackContainer(new View[] { kmsEntries });

            kmsLayer.Orientation = StackOrientation.Horizontal;
            kmsLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            kmsLayer.VerticalOptions = LayoutOptions.FillAndExpand;
            kmsLayer.BackgroundColor = Color.Transparent;
            kmsLayer.Padding = new Thickness(0, 0, 10, 0);

            // kmsLayer is complete at this point. SetPreAlertOffsetLayout places it in the km
            // panel's header row, next to the bell icon that toggles the km offsets.
            _layout.Children.Add(SetPreAlertOffsetLayout(AlertsType.Kms));
            #endregion

            #region Date Layout
            dateLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                TextColor = Color.Black,
                Text = MideTecResources.DateStr,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            datePicker = new CustomDatePicker
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            datePicker.BindingContext = Maintenance;
            // NullableDate lets the due date be absent. DeleteDateButton_Clicked sets it to null,
            // and in that case DatePicker_PropertyChanged hides the days panel and the clear
            // button.
            datePicker.SetBinding(CustomDatePicker.NullableDateProperty, new Binding("DataScadenza", BindingMode.Default, null, null, null, null));

            deleteDateButton = new Button
            {
                HeightRequest = 45,
                WidthRequest = 45,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.White,
                Text = DELETE_CROSS
            };
            deleteDateButton.Clicked += DeleteDateButton_Clicked;

            StackLayout dateBoxContainer = App.GetStackContainer(new View[] { dateLabel });
            dateBoxContainer.WidthRequest = 70;
            dateBoxContainer.Orientation = StackOrientation.Horizontal;
            dateBoxContainer.BackgroundColor = Color.Transparent;
            dateBoxContainer.Padding = new Thickness(10, 10, 0, 10);

            dateLayer = App.GetStackContainer(new View[] { dateBoxContainer, datePicker, deleteDateButton });
            dateLayer.Orientation = StackOrientation.Horizontal;
            dateLayer.HorizontalOptions = LayoutOptions.FillAndExpand;
            dateLayer.VerticalOptions = LayoutOptions.FillAndExpand;
            dateLayer.BackgroundColor = Color.Transparent;
            dateLayer.Padding = new Thickness(0, 0, 10, 0);

            // As with the km panel, this must come after dateLayer is built, because the header
            // row of the days panel holds dateLayer.
            _layout.Children.Add(SetPreAlertOffsetLayout(AlertsType.Days));
            #endregion

            #region Note
            noteEntry = new Entry
            {
                Placeholder = MideTecResources.NotesStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150
            };

            noteEntry.BindingContext = Maintenance;
            noteEntry.SetBinding(Entry.TextProperty, new Binding("Note", BindingMode.Default, null, null, null, null));

            StackLayout noteLayout = App.GetStackContainer(new View[] { noteEntry });
            noteLayout.Orientation = StackOrientation.Horizontal;
            noteLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            noteLayout.VerticalOptions = LayoutOptions.FillAndExpand;
            noteLayout.BackgroundColor = Color.Transparent;
            noteLayout.Padding = new Thickness(95, 10, 20, 10);

            _layout.Children.Add(noteLayout);
            #endregion

            #region Buttons

            // The delete and complete icons are SvgDrawers with tap recognizers, not buttons. Both
            // tap handlers open their dialog only while the save button is enabled.
            deleteButton = new SvgDrawer { WidthRequest = 30, HeightRequest = 30, PathStr = SvgIcons.TrashBucketIcon, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center };
            deleteButton.SetColor(SKColor.Parse(Colors.PrimaryColor));
            var tapDeleteGestureRecognizer = new TapGestureRecognizer();
            tapDeleteGestureRecognizer.Tapped += TapDeleteGestureRecognizer_Tapped;
            deleteButton.GestureRecognizers.Add(tapDeleteGestureRecognizer);

            completeButton = new SvgDrawer { WidthRequest = 30, HeightRequest = 30, PathStr = SvgIcons.CompleteActionIcon, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            completeButton.SetColor(SKColor.Parse(Colors.PrimaryColor));
            var tapCompleteGestureRecognizer = new TapGestureRecognizer();
            tapCompleteGestureRecognizer.Tapped += TapCompleteGestureRecognizer_Tapped;
            completeButton.GestureRecognizers.Add(tapCompleteGestureRecognizer);

            saveButton = new Button
            {
                HeightRequest = 40,
                BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                TextColor = Color.White,
                Text = MideTecResources.SaveStr,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            saveButton.Clicked += SaveButton_Clicked;
            // Hooked only now, after SetPreAlertOffsetLayout has created daysDetailsLayout and
            // after deleteDateButton and saveButton exist, because the handler touches all three.
            // PropertyChanged fires for any bindable property of the picker, including layout
            // changes, not only for the date.
            datePicker.PropertyChanged += DatePicker_PropertyChanged;

            StackLayout deleteBtnLayout = App.GetStackContainer(new View[] { deleteButton });
            deleteBtnLayout.HorizontalOptions = LayoutOptions.Start;
            deleteBtnLayout.Orientation = StackOrientation.Horizontal;
            deleteBtnLayout.BackgroundColor = Color.Transparent;
            deleteBtnLayout.Padding = new Thickness(10, 10, 10, 10);

            StackLayout completeBtnLayout = App.GetStackContainer(new View[] { completeButton });
            completeBtnLayout.HorizontalOptions = LayoutOptions.Start;
            completeBtnLayout.Orientation = StackOrientation.Horizontal;
            completeBtnLayout.BackgroundColor = Color.Transparent;
            completeBtnLayout.Padding = new Thickness(10, 10, 10, 10);

            StackLayout saveBtnLayout = App.GetStackContainer(new View[] { saveButton });
            saveBtnLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            saveBtnLayout.Orientation = StackOrientation.Horizontal;
            saveBtnLayout.BackgroundColor = Color.Transparent;
            saveBtnLayout.Padding = new Thickness(10, 10, 10, 10);

            StackLayout finalLayout = null;
            // New items get only the save button; Modify puts delete and complete in front of it.
            // Only these two states assign finalLayout, and the lines after the switch need it to
            // be set.
            switch (NavigationController.CurrentMaintenanceState)
            {
                case NavigationController.MaintenanceState.New:
                    finalLayout = App.GetStackContainer(new View[] { saveBtnLayout });
                    break;
                case NavigationController.MaintenanceState.Modify:
                    finalLayout = App.GetStackContainer(new View[] { deleteBtnLayout, completeBtnLayout, saveBtnLayout });
                    break;
            }
            finalLayout.HorizontalOptions = LayoutOptions.FillAndExpand;
            finalLayout.VerticalOptions = LayoutOptions.Center;
            finalLayout.Orientation = StackOrientation.Horizontal;
            finalLayout.BackgroundColor = Color.Transparent;
            finalLayout.Padding = new Thickness(10, 10, 10, 10);

            _layout.Children.Add(finalLayout);
            #endregion

            // The form scrolls as one piece. The dialog overlay added later sits outside the
            // ScrollView, so it stays in place.
            var contentContainer = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = _layout
            };

            // A half-transparent black overlay. It is not part of the page until a dialog opens.
            // It is then added to _gridLayout after the frame, and as the later child in the same
            // grid cell it draws over the whole form.
            dialogAbsoluteLayout = new AbsoluteLayout
            {
                BackgroundColor = new Color(0f, 0f, 0f, 0.5f),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            _layoutFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                HasShadow = false,
                Padding = new Thickness(10, 10, 10, 10),
                Content = contentContainer
            };

            // _gridLayout now holds the image and the frame in the same cell, so the form is drawn
            // over the background image.
            _gridLayout.Children.Add(_layoutFrame);

            Content = _gridLayout;

            // Applies the first checkbox state to the detail panels. Both handlers set the same
            // two panels, so the email call, made last, decides the result. For example, with a
            // date set and email unchecked, the days panel ends hidden whatever the SMS box says.
            SmsCheckBox_CheckedChanged(smsCheckBox, smsCheckBox.Checked);
            EmailCheckBox_CheckedChanged(emailCheckBox, emailCheckBox.Checked);
        }

        /// <summary>
        /// The bool argument is ignored; the handler reads Checked from the sender. A panel is
        /// changed only when its row has data: the days panel when a date is set, and the km panel
        /// when kmsEntry.Text is non-null, which includes the empty string. When that condition
        /// fails, the panel keeps its current visibility.
        /// </summary>
        private void SmsCheckBox_CheckedChanged(object sender, bool e)
        {
            var current = (sender as CustomCheckbox);
            if (current.Checked)
            {
                if (datePicker.NullableDate.HasValue)
                {
                    daysDetailsLayout.IsVisible = true;
                }
                if (kmsEntry.Text != null)
                {
                    kmsDetailsLayout.IsVisible = true;
                }
            }
            else
            {
                if (datePicker.NullableDate.HasValue)
                {
                    daysDetailsLayout.IsVisible = false;
                }
                if (kmsEntry.Text != null)
                {
                    kmsDetailsLayout.IsVisible = false;
                }
            }
        }
        /// <summary>
        /// Same logic as SmsCheckBox_CheckedChanged. Because both handlers write the same two
        /// panels, the box that changed last sets their visibility, regardless of the other box.
        /// </summary>
        private void EmailCheckBox_CheckedChanged(object sender, bool e)
        {
            var current = (sender as CustomCheckbox);
            if (current.Checked)
            {
                if (datePicker.NullableDate.HasValue)
                {
                    daysDetailsLayout.IsVisible = true;
                }
                if (kmsEntry.Text != null)
                {
                    kmsDetailsLayout.IsVisible = true;
                }
            }
            else
            {
                if (datePicker.NullableDate.HasValue)
                {
                    daysDetailsLayout.IsVisible = false;
                }
                if (kmsEntry.Text != null)
                {
                    kmsDetailsLayout.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Enables saving exactly when the description is non-empty. The km and date handlers also
        /// write saveButton.IsEnabled, each by its own rule, so the state left is the one set by
        /// whichever handler ran last.
        /// </summary>
        private void DescriptionEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            var current = (sender as Entry);
            if (current.Text.Equals(""))
                saveButton.IsEnabled = false;
            else
                saveButton.IsEnabled = true;
        }

        /// <summary>
        /// Runs on every property change of the picker, not only on the date, and looks only at the
        /// current NullableDate, so each run reapplies the same visibility. The days panel and the
        /// clear button appear together when a date is set and hide together when it is cleared.
        /// </summary>
        private void DatePicker_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var current = (sender as CustomDatePicker);
            if (current.NullableDate.HasValue)
            {
                daysDetailsLayout.IsVisible = true;
                deleteDateButton.IsVisible = true;
            }
            else
            {
                daysDetailsLayout.IsVisible = false;
                deleteDateButton.IsVisible = false;
            }

            // Nullable<DateTime>.Equals(null) is true only when there is no value, so the right
            // operand means a date is set. If a date is chosen, saving is enabled even when both
            // km entries are invalid; with no date, both km validators must report valid.
            saveButton.IsEnabled = (kmsEntryBehavior.IsValid && nextKmsEntryBehavior.IsValid) || !current.NullableDate.Equals(null);

        }

        /// <summary>
        /// Clearing the date raises PropertyChanged on the picker, and DatePicker_PropertyChanged
        /// then hides the days panel and this button.
        /// </summary>
        private void DeleteDateButton_Clicked(object sender, EventArgs e)
        {
            datePicker.NullableDate = null;
        }

        /// <summary>
        /// Returns how many rows of two offsets the taller panel needs. As a side effect it appends
        /// to the offset lists any PreAllarmi value not already listed, so offsets saved on the
        /// item stay selectable even when the configuration no longer holds them.
        /// </summary>
        private decimal MaxRowNumber()
        {

            if (Maintenance.PreAllarmi != null)
            {
                foreach (var d in Maintenance.PreAllarmi.DD)
                {
                    if (!ddOffsetValues.Contains(d))
                    {
                        ddOffsetValues.Add(d);
                    }
                }
                foreach (var d in Maintenance.PreAllarmi.KM)
                {
                    if (!kmOffsetValues.Contains(d))
                    {
                        kmOffsetValues.Add(d);
                    }
                }
            }

            // Each list count is halved and rounded up, and the larger result wins. For example, 3
            // km offsets and 4 day offsets give max(ceil(1.5), ceil(2)) = 2. Decimal division
            // keeps the fraction that integer division would drop.
            return Math.Max(Math.Ceiling(kmOffsetValues.Count / (Decimal)2), Math.Ceiling(ddOffsetValues.Count / (Decimal)2));
        }

        /// <summary>
        /// The bell icons toggle their detail panel directly. This is independent of the notify
        /// checkboxes and the date, whose handlers may set the same panel again later.
        /// </summary>
        private void CollapsibleDaysLayoutTapGesture_Tapped(object sender, EventArgs e)
        {
            if (daysDetailsLayout.IsVisible)
            {
                daysDetailsLayout.IsVisible = false;
            }
            else
            {
                daysDetailsLayout.IsVisible = true;
            }
        }

        private void CollapsibleKmsLayoutTapGesture_Tapped(object sender, EventArgs e)
        {
            if (kmsDetailsLayout.IsVisible)
            {
                kmsDetailsLayout.IsVisible = false;
            }
            else
            {
                kmsDetailsLayout.IsVisible = true;
            }
        }

        /// <summary>
        /// Opens the complete dialog unless one is already open or saving is disabled. The dialog
        /// is prefilled with the next due date and km, each moved forward by the defaults
        /// configured for this maintenance type.
        /// </summary>
        private void TapCompleteGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (completeDialog == null && saveButton.IsEnabled)
            {
                // Looks up the item's type in the configuration list. This needs
                // IdTipoManutenzione to be present there: FirstOrDefault returns null otherwise,
                // and reading the default would throw.
                float defDays = VehicleMaintenancesListPage.Configuration.MaintenanceList.Where(x => x.Id == Maintenance.IdTipoManutenzione).FirstOrDefault().DefaultNoticeDays;
                float defKm = VehicleMaintenancesListPage.Configuration.MaintenanceList.Where(x => x.Id == Maintenance.IdTipoManutenzione).FirstOrDefault().DefaultNoticeKilometers;

                completeDialog = new CompleteDialog();
                completeDialog.BackgroundColor = Color.White;

                // With a due date, the proposal counts from it; otherwise it counts from now. For
                // example, a due date plus 30 default days proposes the date 30 days after it.
                completeDialog.SelectedDate = Maintenance.DataScadenza.HasValue ? Maintenance.DataScadenza.Value.AddDays(defDays) : DateTime.Now.AddDays(defDays);
                // Counts from the remaining km typed in kmsEntry if there are any, otherwise from
                // KilometriAttuali. For example, kmsEntry "5000" with defKm 1000 gives 6000, while
                // an empty entry with KilometriAttuali "120000" gives 121000. float.Parse accepts
                // the current culture's group separators, so text formatted in that culture can be
                // read back.
                completeDialog.SelectedKm = (kmsEntry.Text == null || kmsEntry.Text == "") ? float.Parse(Maintenance.KilometriAttuali) + defKm : float.Parse(kmsEntry.Text) + defKm;
                completeDialog.OnButtonClicked += CompleteDialog_OnButtonClicked;

                // A proportional position of 0.5, 0.5 with AutoSize centers the dialog, at its own
                // size, inside the overlay.
                AbsoluteLayout.SetLayoutBounds(completeDialog, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(completeDialog, AbsoluteLayoutFlags.PositionProportional);

                // Both dialogs share the overlay, so its old child is cleared before the new
                // dialog goes in.
                dialogAbsoluteLayout.Children.Clear();
                dialogAbsoluteLayout.Children.Add(completeDialog);

                // Adding the overlay is queued to the main thread, so the dialog becomes visible
                // only when that queued call runs.
                Device.BeginInvokeOnMainThread(() =>
                {
                    _gridLayout.Children.Add(dialogAbsoluteLayout);
                });
            }
        }

        /// <summary>
        /// Every outcome removes the overlay and resets completeDialog, so that another dialog can
        /// be opened. Complete and repeat also send a request, mark the list page for refresh and
        /// pop this page; close only dismisses the dialog.
        /// </summary>
        private void CompleteDialog_OnButtonClicked(object sender, CompleteDialogEventArgs args)
        {
            // Parsed before the switch. Only the repeat case uses it, to tell whether the item
            // tracks km at all.
            float? km = kmsEntry.Text != null && kmsEntry.Text != "" ? float.Parse(kmsEntry.Text) : new float?();

            switch (args.Target)
            {
                case CompleteDialogEvents.CloseClicked:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _gridLayout.Children.Remove(dialogAbsoluteLayout);
                    });

                    completeDialog = null;

                    break;
                case CompleteDialogEvents.CompleteClicked:
                    // The request method is async void, so it is started but not awaited: the page
                    // is popped without waiting for the service call to finish.
                    CompleteVehicleMaintenanceRequest(Maintenance);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _gridLayout.Children.Remove(dialogAbsoluteLayout);
                    });

                    completeDialog = null;
                    // Sets the static ToRefresh flag on the list page before popping back to it.
                    VehicleMaintenancesListPage.ToRefresh = true;
                    Navigation.PopAsync();
                    break;
                case CompleteDialogEvents.RepeatConfirmationClicked:

                    // Takes the date proposed or edited in the dialog as the new due date, before
                    // the update request is sent.
                    Maintenance.DataScadenza = completeDialog.SelectedDate;
                    // The repeat stores an absolute due odometer: the current reading plus the km
                    // chosen in the dialog. For example, 120000 + 15000 gives 150000. A maintenance
                    // with no km keeps none.
                    Maintenance.KilometriScadenza = km == null ? km : (float.Parse(Maintenance.KilometriAttuali) + completeDialog.SelectedKm);
                    RepeatVehicleMaintenanceRequest(Maintenance);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _gridLayout.Children.Remove(dialogAbsoluteLayout);
                    });

                    completeDialog = null;
                    VehicleMaintenancesListPage.ToRefresh = true;
                    Navigation.PopAsync();
                    break;
            }
        }

        /// <summary>
        /// Opens the delete confirmation in the shared overlay, under the same guard as the
        /// complete dialog: no delete dialog is already open and saving is enabled.
        /// </summary>
        private void TapDeleteGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (deleteDialog == null && saveButton.IsEnabled)
            {
                deleteDialog = new DeleteDialog();
                deleteDialog.BackgroundColor = Color.White;
                deleteDialog.OnButtonClicked += DeleteDialog_OnButtonClicked;

                AbsoluteLayout.SetLayoutBounds(deleteDialog, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                AbsoluteLayout.SetLayoutFlags(deleteDialog, AbsoluteLayoutFlags.PositionProportional);

                dialogAbsoluteLayout.Children.Clear();
                dialogAbsoluteLayout.Children.Add(deleteDialog);

                Device.BeginInvokeOnMainThread(() =>
                {
                    _gridLayout.Children.Add(dialogAbsoluteLayout);
                });
            }
        }

        /// <summary>
        /// Close only dismisses the dialog and resets deleteDialog. Delete starts the delete
        /// request without awaiting it, removes the overlay, marks the list page for refresh and
        /// pops the page.
        /// </summary>
        private void DeleteDialog_OnButtonClicked(object sender, DeleteDialogEventArgs args)
        {
            switch (args.Target)
            {
                case DeleteDialogEvents.CloseClicked:
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _gridLayout.Children.Remove(dialogAbsoluteLayout);
                    });

                    deleteDialog = null;

                    break;
                case DeleteDialogEvents.DeleteClicked:
                    DeleteVehicleMaintenanceRequest(Maintenance);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _gridLayout.Children.Remove(dialogAbsoluteLayout);
                    });

                    deleteDialog = null;
                    VehicleMaintenancesListPage.ToRefresh = true;
                    Navigation.PopAsync();
                    break;
            }
        }

        /// <summary>
        /// Copies every control back into the static Maintenance item and rewrites its PreAllarmi
        /// lists from the alert checkboxes. It then starts a create request for a new item or an
        /// update request for an existing one, and pops the page. The two branches differ only in
        /// the request they start.
        /// </summary>
        private void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Missing or empty km text becomes null, so the item then keeps no due km.
            float? km = kmsEntry.Text != null && kmsEntry.Text != "" ? float.Parse(kmsEntry.Text): new float?();
            if (saveButton.IsEnabled)
            {
                switch (NavigationController.CurrentMaintenanceState)
                {
                    case NavigationController.MaintenanceState.New:
                        // The type id comes from the description selected in the picker, so a type
                        // must be selected: with SelectedIndex -1, the Items lookup throws.
                        Maintenance.IdTipoManutenzione = maintenanceTypesList.MaintenanceList.Find(mt => mt.Description == typePicker.Items[typePicker.SelectedIndex]).Id;
                        // The entry holds the km remaining, while the item stores the absolute due
                        // reading. For example, typing 15000 with KilometriAttuali "120000" stores
                        // 135000.
                        Maintenance.KilometriScadenza = km.HasValue ? km + float.Parse(Maintenance.KilometriAttuali) : null;
                        Maintenance.DataScadenza = datePicker.NullableDate;
                        Maintenance.Descrizione = descriptionEntry.Text;
                        Maintenance.Note = noteEntry.Text;
                        Maintenance.NotificaSmsAbilitata = smsCheckBox.Checked;
                        Maintenance.NotificaEmailAbilitata = emailCheckBox.Checked;
                        // Must run before the request, because it updates Maintenance.PreAllarmi
                        // in place and the request sends that same item.
                        SetPreAlertOffsets();

                        CreateVehicleMaintenanceRequest(Maintenance);
                        break;
                    case NavigationController.MaintenanceState.Modify:
                        Maintenance.IdTipoManutenzione = maintenanceTypesList.MaintenanceList.Find(mt => mt.Description == typePicker.Items[typePicker.SelectedIndex]).Id;
                        Maintenance.KilometriScadenza = km.HasValue ? km + float.Parse(Maintenance.KilometriAttuali) : null;
                        Maintenance.DataScadenza = datePicker.NullableDate;
                        Maintenance.Descrizione = descriptionEntry.Text;
                        Maintenance.Note = noteEntry.Text;
                        Maintenance.NotificaSmsAbilitata = smsCheckBox.Checked;
                        Maintenance.NotificaEmailAbilitata = emailCheckBox.Checked;

                        SetPreAlertOffsets();

                        UpdateVehicleMaintenanceRequest(Maintenance);
                        break;
                }

                // Runs as soon as the request has been started, without waiting for it to
                // complete.
                VehicleMaintenancesListPage.ToRefresh = true;
                Navigation.PopAsync();
            }
        }

        private void KmsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The other entry's handler is unhooked first because this handler writes
            // nextKmsEntry.Text, and that write would otherwise raise NextKmsEntry_TextChanged,
            // which writes kmsEntry.Text back; this handler is unhooked too, since it writes
            // kmsEntry.Text itself. Both are hooked again at the end of this method, so every path
            // through here must reach those lines.
            nextKmsEntry.TextChanged -= NextKmsEntry_TextChanged;
            kmsEntry.TextChanged -= KmsEntry_TextChanged;
            // Created on first use and kept in the static field for every later call, on any
            // instance.
            if (numberFormatter == null)
                numberFormatter = new NumberFormatter();
            // Only text that parses as a number updates the pair. Non-numeric text leaves both
            // entries and atKmsLayer as they are, but saving is still re-evaluated below.
            // double.TryParse uses the current culture and accepts its group separators, so
            // reformatted text parses again.
            if (!string.IsNullOrEmpty(e.NewTextValue) && double.TryParse(e.NewTextValue, out _))
            {
                atKmsLayer.IsVisible = true;
                double kms = Convert.ToDouble(e.NewTextValue);
                double actualKms = Convert.ToDouble(Maintenance.KilometriAttuali);
                // The due reading is the remaining km plus the current odometer. For example,
                // typing 15000 with KilometriAttuali "120000" puts the formatted 135000 into
                // nextKmsEntry.
                var result = numberFormatter.Convert(kms + actualKms, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                // Both handlers are unhooked, so writing the formatted value back into kmsEntry
                // raises neither.
                kmsEntry.Text = numberFormatter.Convert(kms, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
                nextKmsEntry.Text = result.ToString();

            }
            else if (string.IsNullOrEmpty(e.NewTextValue))
            {
                // Clearing the remaining km hides the due row, but nextKmsEntry keeps its last
                // text.
                atKmsLayer.IsVisible = false;
            }
            // Recomputed after every edit with the same rule as in DatePicker_PropertyChanged,
            // replacing whatever DescriptionEntry_TextChanged set last.
            saveButton.IsEnabled = (kmsEntryBehavior.IsValid && nextKmsEntryBehavior.IsValid) || !datePicker.NullableDate.Equals(null);

            kmsEntry.TextChanged += KmsEntry_TextChanged;
            nextKmsEntry.TextChanged += NextKmsEntry_TextChanged;

        }
        private void NextKmsEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This is the mirror of KmsEntry_TextChanged. Both handlers are unhooked so that the
            // two entries do not keep updating each other, and they are hooked again at the end.
            kmsEntry.TextChanged -= KmsEntry_TextChanged;
            nextKmsEntry.TextChanged -= NextKmsEntry_TextChanged;

            if (numberFormatter == null)
                numberFormatter = new NumberFormatter();
            if (!string.IsNullOrEmpty(e.NewTextValue) && double.TryParse(e.NewTextValue, out _))
            {
                double kms = Convert.ToDouble(e.NewTextValue);
                double actualKms = Convert.ToDouble(Maintenance.KilometriAttuali);
                // The reverse of KmsEntry_TextChanged: the remaining km are the due reading minus
                // the current odometer. For example, 135000 with KilometriAttuali "120000" writes
                // the formatted 15000 into kmsEntry. A due reading below the odometer gives a
                // negative remainder. Unlike the other handler, this one never changes atKmsLayer.
                var result = numberFormatter.Convert(kms - actualKms, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                nextKmsEntry.Text = numberFormatter.Convert(kms, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture) as string;
                kmsEntry.Text = result.ToString();

            }
            saveButton.IsEnabled = (kmsEntryBehavior.IsValid && nextKmsEntryBehavior.IsValid) || !datePicker.NullableDate.Equals(null);

            nextKmsEntry.TextChanged += NextKmsEntry_TextChanged;
            kmsEntry.TextChanged += KmsEntry_TextChanged;

        }

        /// <summary>
        /// Loads the offered offsets from the list page's static AlertOffsetModel. Entries are
        /// sorted by Value ascending and kept when their Type contains "KM" or "DD", so a Type
        /// containing both would land in both lists. The new lists replace the empty ones made by
        /// the field initializers.
        /// </summary>
        private void GetAlertOffset()
        {
            kmOffsetValues = VehicleMaintenancesListPage.AlertOffsetModel.OrderBy(x => x.Value)
                     .Where(a => a.Type.Contains("KM"))
                     .Select(km => km.Value)
                     .ToList();
            ddOffsetValues = VehicleMaintenancesListPage.AlertOffsetModel.OrderBy(x => x.Value)
                     .Where(a => a.Type.Contains("DD"))
                     .Select(dd => dd.Value)
                     .ToList();
        }

        /// <summary>
        /// Static, so every instance of the page shares it, and constructing a page replaces it for
        /// all of them.
        /// </summary>
        public static VehicleMaintenanceItem Maintenance
        {
            get { return _maintenance; }
            set
            {
                _maintenance = value;
            }
        }

        /// <summary>
        /// Writes the alert checkbox states back into Maintenance.PreAllarmi. A checked offset is
        /// added once, an unchecked one is removed, and offsets not shown in the grid are left
        /// untouched. When PreAllarmi is null nothing is written, so a new item keeps its
        /// selections only if it already carries those lists.
        /// </summary>
        private void SetPreAlertOffsets()
        {
            int kmRow = 0;
            // kmRow and kmColumn are only the bounds for the filter below, matching the cells
            // where SetPreAlertOffsetLayout starts placing offsets.
            int kmColumn = 2;
            // Every row is read, except columns 0 and 1 of row 0, which hold the fixed "notify"
            // checkbox and its label.
            List<View> kmOffsetViews = kmAlertOffsetLayer.Children.Where(c => Grid.GetRow(c) > kmRow || Grid.GetColumn(c) >= kmColumn).ToList();

            string[] separators = new string[] { " " };
            // Children come in checkbox/label pairs in the order they were added. The loop
            // advances by two, once in the header and once by the i++ at the bottom. It relies on
            // kmOffsetViews having an even count, because kmOffsetViews[i + 1] is always read.
            for (int i = 0; i < kmOffsetViews.Count; i++)
            {
                CustomCheckbox checkbox = (CustomCheckbox)kmOffsetViews[i];
                Label lbl = (Label)kmOffsetViews[i + 1];
                // The label text is the offset, a space and a suffix, so the first part is the
                // number. For example, "30" followed by a space and the suffix gives "30" and then
                // 30. Int32.Parse throws when that part is not a whole number.
                string[] labelParts = lbl.Text.Split(separators, StringSplitOptions.None);
                string offsetText = labelParts[0];
                int kmOffset = Int32.Parse(offsetText);
                if (checkbox.Checked)
                {
                    if (Maintenance.PreAllarmi != null && !Maintenance.PreAllarmi.KM.Contains(kmOffset))
                        Maintenance.PreAllarmi.KM.Add(kmOffset);


                }
                else
                {
                    if (Maintenance.PreAllarmi != null && Maintenance.PreAllarmi.KM.Contains(kmOffset))
                        Maintenance.PreAllarmi.KM.Remove(kmOffset);
                }
                i++;
            }
            int ddRow = 0;
            int ddColumn = 2;
            // The day offsets follow the same rule as the km offsets: every row but the notify
            // pair, checkbox/label pairs, and a whole-number value at the start of the label.
            List<View> ddOffsetViews = ddAlertOffsetLayer.Children.Where(c => Grid.GetRow(c) > ddRow || Grid.GetColumn(c) >= ddColumn).ToList();
            for (int i = 0; i < ddOffsetViews.Count; i++)
            {

                // Reads the label before the checkbox, unlike the km loop, but the pairing is the
                // same: index i is the checkbox and i + 1 is its label.
                Label lbl = (Label)ddOffsetViews[i + 1];
                string[] labelParts = lbl.Text.Split(separators, StringSplitOptions.None);
                string offsetText = labelParts[0];

                int ddOffset = Int32.Parse(offsetText);


                CustomCheckbox checkbox = (CustomCheckbox)ddOffsetViews[i];

                if (checkbox.Checked)
                {
                    if (Maintenance.PreAllarmi != null && !Maintenance.PreAllarmi.DD.Contains(ddOffset))
                        Maintenance.PreAllarmi.DD.Add(ddOffset);
                }
                else
                {
                    if (Maintenance.PreAllarmi != null && Maintenance.PreAllarmi.DD.Contains(ddOffset))
                        Maintenance.PreAllarmi.DD.Remove(ddOffset);
                }
                i++;
            }

        }

        /// <summary>
        /// Builds one collapsible panel. A white header row holds the entry row (kmsLayer or
        /// dateLayer) and a bell icon, inside a container in the primary color, above a hidden gray
        /// grid of offset checkboxes. It assigns the panel fields for its type and the shared
        /// layoutAll, which it returns; the Days and Kms calls each return their own new layout.
        /// </summary>
        private StackLayout SetPreAlertOffsetLayout(AlertsType alertType)
        {
            // Offsets start at column 2, because columns 0 and 1 of row 0 hold the fixed notify
            // pair.
            int kmColumn = 2;
            int ddColumn = 2;
            lblBase = new Label
            {
                Text = MideTecResources.ForewarningStr,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Called once for each panel. Its side effect of merging PreAllarmi into the offset
            // lists happens on the first call; the second call finds the values already present.
            decimal maxRow = MaxRowNumber();

            int currRow = 0;
            switch (alertType)
            {
                case AlertsType.Days:
                    currRow = 0;
                    ddAlertOffsetLayer = new Grid
                    {
                        BackgroundColor = Color.FromHex(Colors.LightGrayColor),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(10, 10, 10, 10)
                    };

                    // Adds maxRow - 1 Auto rows and four Auto columns for each of those rows. For
                    // example, maxRow 3 gives two rows and eight columns.
                    for (int i = 1; i < maxRow; i++)
                    {
                        ddAlertOffsetLayer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        ddAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                        ddAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                        ddAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                        ddAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    }

                    // The bell toggles daysDetailsLayout through
                    // CollapsibleDaysLayoutTapGesture_Tapped.
                    btnShowHideDays = new SvgDrawer { WidthRequest = 30, HeightRequest = 30, PathStr = SvgIcons.BellIcon, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };

                    btnShowHideDays.SetColor(SKColor.Parse(Colors.PrimaryColor));
                    var collapsibleDaysLayoutTapGesture = new TapGestureRecognizer();
                    collapsibleDaysLayoutTapGesture.Tapped += CollapsibleDaysLayoutTapGesture_Tapped;
                    btnShowHideDays.GestureRecognizers.Add(collapsibleDaysLayoutTapGesture);

                    // dateLayer goes into the header row here, so it must already be built when
                    // this case runs.
                    daysBaseLayout = new StackLayout
                    {
                        Children =
                        {
                            dateLayer,btnShowHideDays
                        },
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White,
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(0, 0, 0, 10)
                    };

                    daysBaseLayoutContainer = new StackLayout
                    {
                        Children =
                        {
                            daysBaseLayout
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                        Padding = new Thickness(0, 0, 0, 0)
                    };

                    // Row 0 starts with a fixed notify checkbox, checked and disabled, and its
                    // label in columns 0 and 1. SetPreAlertOffsets skips exactly these two cells.
                    ddAlertOffsetLayer.Children.Add(new CustomCheckbox
                    {
                        WidthRequest = 25,
                        HeightRequest = 25,
                        Checked = true,
                        IsEnabled = false,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center
                    }, 0, currRow);

                    ddAlertOffsetLayer.Children.Add(new Label
                    {
                        FontAttributes = FontAttributes.None,
                        FontSize = 12,
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextColor = Color.Black,
                        Text = MideTecResources.NotifyStr,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    }, 1, currRow);
                    

                    // Each offset takes two cells, checkbox then label, starting after the notify
                    // pair. Reaching column 4 wraps to column 0 of the next row, so row 0 holds
                    // one offset and later rows hold two. For offsets 7, 15 and 30: 7 goes to row
                    // 0, columns 2 and 3; 15 to row 1, columns 0 and 1; and 30 to row 1, columns 2
                    // and 3.
                    foreach (float offset in ddOffsetValues)
                    {
                        if (ddColumn >= 4)
                        {
                            ddColumn = 0;
                            currRow++;
                        }

                       
                             ddAlertOffsetLayer.Children.Add(new CustomCheckbox
                        {
                            WidthRequest = 25,
                            HeightRequest = 25,
                            Checked = Maintenance.PreAllarmi != null && Maintenance.PreAllarmi.DD.Contains(offset),
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center
                        }
                        , ddColumn, currRow);

                        
                      
                        // For a new item the saved selection is replaced: only the offset equal to
                        // the first list entry starts checked, which after GetAlertOffset's sort
                        // is the smallest configured value. The checkbox is the last child added,
                        // just above.
                        if (NavigationController.CurrentMaintenanceState == NavigationController.MaintenanceState.New)
                        {
                            var checkbox = ddAlertOffsetLayer.Children[ddAlertOffsetLayer.Children.Count - 1] as CustomCheckbox;

                            checkbox.Checked = ddOffsetValues != null && ddOffsetValues.IndexOf(offset) == 0;
                        }

                        ddColumn++;

                        // The label text begins with the offset value, which SetPreAlertOffsets
                        // parses back, so the format must keep the number first, followed by a
                        // space.
                        ddAlertOffsetLayer.Children.Add(new Label
                        {
                            FontAttributes = FontAttributes.None,
                            FontSize = 12,
                            LineBreakMode = LineBreakMode.NoWrap,
                            TextColor = Color.Black,
                            Text = offset + " " + MideTecResources.DaysStr,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        }, ddColumn, currRow);

                        ddColumn++;
                    }

                    //pannelli allerta aggiuntivi
                    daysDetailsLayout = new StackLayout
                    {
                        Children =
                        {
                            ddAlertOffsetLayer
                        },
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex(Colors.LightGrayColor),
                        IsVisible = false,
                        Spacing = 0,
                        Padding = new Thickness(10, 10, 10, 10)
                    };
                    ddAlertOffsetLayer.ColumnSpacing = 15;
                    ddAlertOffsetLayer.RowSpacing = 10;

                    // layoutAll is reassigned by each call, so after the constructor it refers to
                    // the panel built last, the days panel. The caller uses only the returned
                    // value.
                    layoutAll = new StackLayout
                    {
                        Children =
                        {
                            daysBaseLayoutContainer,daysDetailsLayout,
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Spacing = 0,
                        Padding = new Thickness(10, 10, 10, 10),
                        Orientation = StackOrientation.Vertical
                    };


                    break;
                // Mirrors the Days case, using kmAlertOffsetLayer, kmOffsetValues, kmsLayer and
                // the km suffix on the labels.
                case AlertsType.Kms:
                    currRow = 0;
                    kmAlertOffsetLayer = new Grid
                    {
                        BackgroundColor = Color.FromHex(Colors.LightGrayColor),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(10, 10, 10, 10)
                    };
                    for (int i = 1; i < maxRow; i++)
                    {
                        kmAlertOffsetLayer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                        kmAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                        kmAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                        kmAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                        kmAlertOffsetLayer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
                    }

                    btnShowHideKms = new SvgDrawer { WidthRequest = 30, HeightRequest = 30, PathStr = SvgIcons.BellIcon, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
                    btnShowHideKms.SetColor(SKColor.Parse(Colors.PrimaryColor));
                    var collapsibleKmsLayoutTapGesture = new TapGestureRecognizer();
                    collapsibleKmsLayoutTapGesture.Tapped += CollapsibleKmsLayoutTapGesture_Tapped;
                    btnShowHideKms.GestureRecognizers.Add(collapsibleKmsLayoutTapGesture);

                    kmsBaseLayout = new StackLayout
                    {
                        Children =
                        {
                            kmsLayer,btnShowHideKms
                        },
                        Spacing = 0,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.White,
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(0, 0, 0, 10)
                    };

                    kmsBaseLayoutContainer = new StackLayout
                    {
                        Children =
                        {
                            kmsBaseLayout
                        },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex(Colors.PrimaryColor),
                        Padding = new Thickness(0, 0, 0, 0)
                    };

                    kmAlertOffsetLayer.Children.Add(new CustomCheckbox
                    {
                        WidthRequest = 25,
                        HeightRequest = 25,
                        Checked = true,
                        IsEnabled = false,
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Center
                    }, 0, currRow);

                    kmAlertOffsetLayer.Children.Add(new Label
                    {
                        FontAttributes = FontAttributes.None,
                        FontSize = 12,
                        LineBreakMode = LineBreakMode.NoWrap,
                        TextColor = Color.Black,
                        Text = MideTecResources.NotifyStr,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.Center
                    }, 1, currRow);
                    

                    foreach (float offset in kmOffsetValues)
                    {
                        if (kmColumn >= 4)
                        {
                            kmColumn = 0;
                            currRow++;
                        }

                       kmAlertOffsetLayer.Children.Add(new CustomCheckbox
                        {
                            WidthRequest = 25,
                            HeightRequest = 25,
                            Checked = Maintenance.PreAllarmi != null && Maintenance.PreAllarmi.KM.Contains(offset),
                            HorizontalOptions = LayoutOptions.End,
                            VerticalOptions = LayoutOptions.Center
                        }
                        , kmColumn, currRow);


                        
                       
                        // Same default as for days: a new item starts with only the first km
                        // offset checked, which is the smallest configured one.
                        if (NavigationController.CurrentMaintenanceState == NavigationController.MaintenanceState.New)
                        {
                            var checkbox = kmAlertOffsetLayer.Children[kmAlertOffsetLayer.Children.Count-1] as CustomCheckbox;

                            checkbox.Checked = kmOffsetValues != null && kmOffsetValues.IndexOf(offset) == 0;
                        }

                        kmColumn++;

                        kmAlertOffsetLayer.Children.Add(new Label
                        {
                            FontAttributes = FontAttributes.None,
                            FontSize = 12,
                            LineBreakMode = LineBreakMode.NoWrap,
                            TextColor = Color.Black,
                            Text = offset + " " + MideTecResources.KmListItemSuffix,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions = LayoutOptions.Center
                        }, kmColumn, currRow);

                        kmColumn++;
                    }

                    //pannelli allerta aggiuntivi
                    kmsDetailsLayout = new StackLayout
                    {
                        Children =
                        {
                            kmAlertOffsetLayer
                        },
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        BackgroundColor = Color.FromHex(Colors.LightGrayColor),
                        IsVisible = false,
                        Spacing = 0,
                        Padding = new Thickness(10, 10, 10, 10)
                    };
                    kmAlertOffsetLayer.ColumnSpacing = 15;
                    kmAlertOffsetLayer.RowSpacing = 10;

                    layoutAll = new StackLayout
                    {
                        Children =
                        {
                            kmsBaseLayoutContainer,kmsDetailsLayout,
                        },
                        HorizontalOptions = LayoutOptions.Fill,
                        Spacing = 0,
                        Padding = new Thickness(10, 10, 10, 10),
                        Orientation = StackOrientation.Vertical
                    };
                    break;
                default:

                    break;
            }
            // For a value outside both cases nothing is built, and the previous layoutAll is
            // returned; that is null if no panel has been built yet.
            return layoutAll;
        }

        /// <summary>
        /// These wrappers are async void, so callers cannot await them and carry on at once. An
        /// exception from the service call is raised on the UI synchronization context rather than
        /// returned to the caller.
        /// </summary>
        private async void UpdateVehicleMaintenanceRequest(VehicleMaintenanceItem updatedMaintenance)
        {
            await global::MideTec.Services.Business.MideTec.UpdateVehicleMaintenance(updatedMaintenance);
        }

        private async void CreateVehicleMaintenanceRequest(VehicleMaintenanceItem updatedMaintenance)
        {
            await global::MideTec.Services.Business.MideTec.CreateVehicleMaintenance(updatedMaintenance);
        }

        private async void DeleteVehicleMaintenanceRequest(VehicleMaintenanceItem updatedMaintenance)
        {
            await global::MideTec.Services.Business.MideTec.DeleteVehicleMaintenance(updatedMaintenance);
        }

        private async void CompleteVehicleMaintenanceRequest(VehicleMaintenanceItem updatedMaintenance)
        {
            await global::MideTec.Services.Business.MideTec.CompleteVehicleMaintenance(updatedMaintenance);
        }

        /// <summary>
        /// A repeat is sent as an ordinary update of the item, after the dialog handler has moved
        /// its due date and km forward.
        /// </summary>
        private async void RepeatVehicleMaintenanceRequest(VehicleMaintenanceItem updatedMaintenance)
        {
            await global::MideTec.Services.Business.MideTec.UpdateVehicleMaintenance(updatedMaintenance);
        }
    }
}
