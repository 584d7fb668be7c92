/*
 * Builds a side-menu shell in which a MenuPanel of UICommand items is the master and the given
 * page, wrapped in a navigation page, is the detail. Choosing a menu item runs that item's
 * command. NavigateAsync and PopToPageAsync change the detail stack, and NavigateAsync always
 * clears the menu selection and closes the menu afterwards.
 */
using DorteTia.Mobile.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DorteTia.Mobile.Views
{
    public class NavigationMenuView : MasterDetailPage
    {
        MenuPanel _menuPanel;

        public NavigationMenuView(Page page, List<UICommand> commands, ListView listViewTemplate = null)
        {
            _menuPanel = new MenuPanel(commands, listViewTemplate);
            _menuPanel.MenuListView.ItemSelected += MenuListView_ItemSelected;

            Master = _menuPanel;
            Detail = new MyNavigationPage(page);
        }

        void MenuListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null below raises ItemSelected again with no item, and this
            // check stops that second event from running a command.
            if (_menuPanel.MenuListView.SelectedItem != null)
            {
                UICommand command = (UICommand)e.SelectedItem;
                _menuPanel.MenuListView.SelectedItem = null;
                command.Execute(sender, new UIMenuCommandArgs
                {
                    Command = command
                });
            }
        }

        public override bool ShouldShowToolbarButton()
        {
            return true;
        }

        /// <summary>
        /// With doPush, page is pushed onto the current detail stack, after first popping the top
        /// page when doOverride is set. Without doPush, the whole detail is replaced by page, which
        /// is used as it is when it is already a NavigationPage.
        /// </summary>
        public async void NavigateAsync(Page page, bool doPush = true, bool doOverride = false, string backButtonTitle = null)
        {
            try
            {

                if (doPush)
                {
                    if (doOverride)
                        await ((NavigationPage)Detail).PopAsync();

                    // A page already lower in the stack is moved to its top; one already on top stays.
                    if (Detail.Navigation.NavigationStack.LastOrDefault() != page)
                    {
                        if (Detail.Navigation.NavigationStack.Contains(page))
                            Detail.Navigation.RemovePage(page);
                        await ((NavigationPage)Detail).PushAsync(page);
                    }
                }
                else
                    Detail = page is NavigationPage
                        ? (NavigationPage)page
                        : new MyNavigationPage(page);


                if (backButtonTitle != null)
                    NavigationPage.SetBackButtonTitle(page, backButtonTitle);
            }
            catch (Exception e)
            {
                // A page that already has a parent can't be pushed again, so a new instance of the
                // same type is pushed in its place, which needs a public parameterless
                // constructor. Any other exception is dropped.
                if (e.Message == "Element is already the child of another element.")
                {
                    await ((NavigationPage)Detail).PushAsync((Page)Activator.CreateInstance(page.GetType()));
                }
            }
            finally
            {
                // This runs on every path, so the menu closes and loses its highlight even after
                // an exception.
                _menuPanel.MenuListView.SelectedItem = null;
                IsPresented = false;
            }
        }

        /// <summary>
        /// Pops the detail stack down to its root and then pushes page, leaving just the root and
        /// page.
        /// </summary>
        public async void PopToPageAsync(Page page)
        {
            var nav = Detail as NavigationPage;
            await nav.PopToRootAsync();
            await nav.PushAsync(page);
        }

        public void SetIsPresented(bool value)
        {
            IsPresented = value;
        }

        /// <summary>
        /// Wraps a root page, and its back-button override simply defers to the base class.
        /// </summary>
        class MyNavigationPage : NavigationPage
        {
            public MyNavigationPage(Page root)
                : base(root)
            {

            }

            protected override bool OnBackButtonPressed()
            {
                return base.OnBackButtonPressed();
            }
        }
    }
}
