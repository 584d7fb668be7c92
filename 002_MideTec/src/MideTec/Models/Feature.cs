namespace MideTec.Models
{
    /// <summary>
    /// Functionality feature.
    /// </summary>
    public class Feature
    {
        public Feature()
        { }

        /// <summary>
        /// Positional shortcut that sets all three properties; the parameterless constructor leaves
        /// them null.
        /// </summary>
        public Feature(string name, string icon, string clickCommand)
        {
            this.Name = name;
            this.Icon = icon;
            this.ClickCommand = clickCommand;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string Icon { get; set; }
        /// <summary>
        /// Stored as a string, not a command object, so whoever handles the click must interpret
        /// it.
        /// </summary>
        public string ClickCommand { get; set; }
    }
}
