namespace Quarono.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Quarono.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap favicon {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("favicon")));
            }
        }
        
        internal static System.Drawing.Icon ico03 {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("ico03")));
            }
        }
        
        internal static System.Drawing.Icon ico04 {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("ico04")));
            }
        }
        
        internal static System.Drawing.Bitmap icon07 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("icon07")));
            }
        }
        
        internal static System.Drawing.Bitmap icon08 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("icon08")));
            }
        }
        
        internal static System.Drawing.Bitmap icon09 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("icon09")));
            }
        }
        
        internal static System.Drawing.Bitmap icon10 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("icon10")));
            }
        }
        
        internal static System.Drawing.Bitmap icon_alert {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("icon_alert")));
            }
        }
        
        internal static System.Drawing.Bitmap icon_success {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("icon_success")));
            }
        }
        
        internal static System.Drawing.Bitmap ajax_loader {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("ajax_loader")));
            }
        }
        
        internal static System.Drawing.Bitmap alertIcon2 {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("alertIcon2")));
            }
        }
        
        internal static System.Drawing.Icon icon_setting {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("icon_setting")));
            }
        }
        
        internal static System.Drawing.Icon icon_contacts {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("icon_contacts")));
            }
        }
    }
}
