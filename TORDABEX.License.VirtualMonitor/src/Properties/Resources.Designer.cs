namespace TORDABEX.License.VirtualMonitor.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TORDABEX.License.VirtualMonitor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Activated.
        /// </summary>
        internal static string ActivatedKey {
            get {
                return ResourceManager.GetString("ActivatedKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Temporary.
        /// </summary>
        internal static string TemporalKey {
            get {
                return ResourceManager.GetString("TemporalKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of panels.
        /// </summary>
        internal static string NumberOfPanelsKey {
            get {
                return ResourceManager.GetString("NumberOfPanelsKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of areas.
        /// </summary>
        internal static string NumberOfAreasKey {
            get {
                return ResourceManager.GetString("NumberOfAreasKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Number of zones.
        /// </summary>
        internal static string NumberOfZonesKey {
            get {
                return ResourceManager.GetString("NumberOfZonesKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Valid days.
        /// </summary>
        internal static string ValidDaysKey {
            get {
                return ResourceManager.GetString("ValidDaysKey", resourceCulture);
            }
        }
    }
}
