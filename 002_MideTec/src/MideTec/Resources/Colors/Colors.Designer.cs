namespace MideTec.Resources.Colors {
    using System.Reflection;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Colors {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Colors() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MideTec.Resources.Colors.Colors", typeof(Colors).GetTypeInfo().Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Accent {
            get {
                return ResourceManager.GetString("Accent", resourceCulture);
            }
        }
        
        internal static string CoolGrayColor {
            get {
                return ResourceManager.GetString("CoolGrayColor", resourceCulture);
            }
        }
        
        internal static string GrayColor {
            get {
                return ResourceManager.GetString("GrayColor", resourceCulture);
            }
        }
        
        internal static string LabelTextColor {
            get {
                return ResourceManager.GetString("LabelTextColor", resourceCulture);
            }
        }
        
        internal static string LicensePlateLabelColor {
            get {
                return ResourceManager.GetString("LicensePlateLabelColor", resourceCulture);
            }
        }
        
        internal static string LightGrayColor {
            get {
                return ResourceManager.GetString("LightGrayColor", resourceCulture);
            }
        }
        
        internal static string PrimaryColor {
            get {
                return ResourceManager.GetString("PrimaryColor", resourceCulture);
            }
        }
        
        internal static string PrimaryLightColor {
            get {
                return ResourceManager.GetString("PrimaryLightColor", resourceCulture);
            }
        }
        
        internal static string WarningColor {
            get {
                return ResourceManager.GetString("WarningColor", resourceCulture);
            }
        }
        
        internal static string WinPhoneColor {
            get {
                return ResourceManager.GetString("WinPhoneColor", resourceCulture);
            }
        }
    }
}
