using System;
using System.Collections.Generic;

namespace DorteTia.Mobile.Model
{
    /// <summary>
    /// Marker shared by every command handler; the typed Execute is on ICommand&lt;T&gt;.
    /// </summary>
    public interface ICommand
    {
    }

    public class CommandArgs : EventArgs
    {
    }

    public class ShowMenuCommandArgs : CommandArgs
    {
        public List<UICommand> Commands { get; set; }
    }

    public class LoginCommandArgs : CommandArgs
    {
    }

    public class NavigateCommandArgs : CommandArgs
    {
        public NavigateCommandArgs(string target, object[] parameters)
        {
            Target = target;
            Parameters = parameters;
        }

        public string Target { get; }

        public object Parameters { get; }
    }

    public class EventCommandArgs : CommandArgs
    {
        public EventCommandArgs(string eventName, object[] parameters)
        {
            EventName = eventName;
            Parameters = parameters;
        }

        public string EventName { get; }

        public object Parameters { get; }
    }

    public class UIMenuCommandArgs : CommandArgs
    {
        public UICommand Command { get; set; }
    }

    /// <summary>
    /// Asks the map's renderer to draw the pins and shapes again.
    /// </summary>
    public class ForceMapRefresh : CommandArgs
    {
    }
}
