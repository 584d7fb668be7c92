using System;

namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// A menu entry. Scripts create it and set OnExecute through onUICommandExecute; Roles holds the
    /// service codes that may see it, or null for every user.
    /// </summary>
    public class UICommand : ICommand<UIMenuCommandArgs>
    {
        public string Key { get; set; }

        public string Title { get; set; }

        public string Icon { get; set; }

        public string HomePageIcon { get; set; }

        public string[] Roles { get; set; }

        public Action<object, UIMenuCommandArgs> OnExecute { get; set; }

        public void Execute(object sender, UIMenuCommandArgs args)
        {
            OnExecute?.Invoke(sender, args);
        }
    }
}
