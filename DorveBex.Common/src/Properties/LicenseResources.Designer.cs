namespace DorveBex.Common.Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LicenseResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal LicenseResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DorveBex.Common.Properties.LicenseResources", typeof(LicenseResources).Assembly);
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
        ///   Looks up a localized string similar to No license is available..
        /// </summary>
        internal static string MSG_NotAvailable {
            get {
                return ResourceManager.GetString("MSG_NotAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license has been tampered with: {0}.
        /// </summary>
        internal static string MSG_LicenseCracked {
            get {
                return ResourceManager.GetString("MSG_LicenseCracked", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license could not be read: {0}.
        /// </summary>
        internal static string MSG_LicenseUndefined {
            get {
                return ResourceManager.GetString("MSG_LicenseUndefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license is not valid: {0}.
        /// </summary>
        internal static string MSG_LicenseInvalid {
            get {
                return ResourceManager.GetString("MSG_LicenseInvalid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license is not activated..
        /// </summary>
        internal static string MSG_IsNotActive {
            get {
                return ResourceManager.GetString("MSG_IsNotActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license is active..
        /// </summary>
        internal static string MSG_IsActive {
            get {
                return ResourceManager.GetString("MSG_IsActive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The license has expired..
        /// </summary>
        internal static string MSG_Expired {
            get {
                return ResourceManager.GetString("MSG_Expired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} items of kind {1} available..
        /// </summary>
        internal static string MSG_ItemsAvailable {
            get {
                return ResourceManager.GetString("MSG_ItemsAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No items of kind {0} available..
        /// </summary>
        internal static string MSG_NoItemsAvailable {
            get {
                return ResourceManager.GetString("MSG_NoItemsAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Cannot add {0} items of kind {1}: only {2} available..
        /// </summary>
        internal static string MSG_NoEnoughtItemsAvailable {
            get {
                return ResourceManager.GetString("MSG_NoEnoughtItemsAvailable", resourceCulture);
            }
        }
    }
}
