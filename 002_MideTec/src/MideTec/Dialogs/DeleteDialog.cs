/*
 * Frame-based delete confirmation with a warning title, a question, and cancel and delete buttons,
 * all built once in the constructor. Each button raises OnButtonClicked with a DeleteDialogEvents
 * value. Cancel first clears the frame's content, while delete leaves the layout in place.
 */
using System;


using DorteTia.Mobile;

using MideTec.Resources.Colors;
using Resources;

using Xamarin.Forms;

namespace MideTec.Dialogs
{
    class DeleteDialog:Frame
    {
        /// <summary>
        /// Signature of OnButtonClicked handlers; args.Target is DeleteClicked or CloseClicked.
        /// </summary>
        public delegate void DeleteDialogClickEventHandler(object sender, DeleteDialogEventArgs args);

        Label titleLabel, descriptionLabel;
        Button closeButton, deleteButton;
        StackLayout titleLayer, descriptionLayer, buttonsLayer, deleteDialogLayer;

        /// <summary>
        /// Raised only by the two button handlers; with no subscriber a delete tap does nothing and
        /// a cancel tap just empties the frame.
        /// </summary>
        public event DeleteDialogClickEventHandler OnButtonClicked;

        public DeleteDialog()
        {
            this.BorderColor = Color.Black;
            this.HasShadow = true;

            titleLabel = new Label
            {
                Text = MideTecResources.WarningTitle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            titleLayer = App.GetStackContainer(new View[] { titleLabel });
            titleLayer.HorizontalOptions = LayoutOptions.StartAndExpand;
            titleLayer.VerticalOptions = LayoutOptions.CenterAndExpand;
            titleLayer.Orientation = StackOrientation.Horizontal;

            descriptionLabel = new Label
            {
                Text = MideTecResources.DeleteQuestionStr,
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

            deleteButton = new Button
            {
                WidthRequest = 100,
                Text = MideTecResources.DeleteStr,
                TextColor = Color.White,
                BackgroundColor = Color.Red,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            deleteButton.Clicked += DeleteButton_Clicked;

            // Cancel comes before delete, and End alignment keeps the pair at the end of the
            // dialog's width instead of stretching across it.
            buttonsLayer = App.GetStackContainer(new View[] { closeButton, deleteButton });
            buttonsLayer.HorizontalOptions = LayoutOptions.End;
            buttonsLayer.VerticalOptions = LayoutOptions.CenterAndExpand;
            buttonsLayer.Orientation = StackOrientation.Horizontal;

            deleteDialogLayer = App.GetStackContainer(new View[] { titleLayer, descriptionLayer, buttonsLayer });
            deleteDialogLayer.HorizontalOptions = LayoutOptions.CenterAndExpand;
            deleteDialogLayer.VerticalOptions = LayoutOptions.Center;
            deleteDialogLayer.Orientation = StackOrientation.Vertical;
            deleteDialogLayer.Padding = new Thickness(10);
            deleteDialogLayer.BackgroundColor = Color.White;

            Content = deleteDialogLayer;
        }

        /// <summary>
        /// Leaves the dialog content in place; only the raised event reports the choice.
        /// </summary>
        void DeleteButton_Clicked(object sender, EventArgs e)
        {
            if (OnButtonClicked != null)
                OnButtonClicked(this, new DeleteDialogEventArgs(DeleteDialogEvents.DeleteClicked));
        }

        /// <summary>
        /// Clears Content before raising CloseClicked, so the frame is already empty when
        /// subscribers run; nothing rebuilds the layers, so this instance shows nothing if
        /// displayed again.
        /// </summary>
        void CloseButton_Clicked(object sender, EventArgs e)
        {
            Content = null;

            if (OnButtonClicked != null)
                OnButtonClicked(this, new DeleteDialogEventArgs(DeleteDialogEvents.CloseClicked));
        }
    }
}
