namespace AppStart.Properties {
    /// <summary>
    ///   ÓÃÓÚËÑË÷±¾µØ»¯×Ö·û´®µÈµÄÇ¿ÀàÐÍ×ÊÔ´¡£
    /// </summary>
    // ÓÉÀàËÆÓÚ StronglyTypedResourceBuilder µÄ¹¤¾ß
    // Í¨¹ý Microsoft.Resources.Tools.StronglyTypedResourceBuilder
    // ÀàÉú³ÉµÄÒ»¸öÀà¡£
    // Òª¼ÓÈë»ò×¢ÏúÒ»¸ö³ÉÔ±£¬ÇëÑ¡Ôñ ResX ÎÄ¼þ£¬È»ºóÐÞ¸Ä
    // VS ÏîÄ¿ÖÐµÄÉú³ÉÆ÷¼ ResGen£¬È»ºóÖØÐÂÉú³ÉÄãµÄ .cs/.vb ÎÄ¼þ
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        /// <summary>
        ///   ·µ»Ø´Ë Resources  ËùÊ¹ÓÃµÄ»º´æ ResourceManager ÊµÀý¡£
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AppStart.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        /// <summary>
        ///   Ê¹ÓÃ´ËÇ¿ÀàÐÍ×ÊÔ´Àà£¬Îªµ±Ç°Ïß³ÌÉèÖÃ CurrentUICulture ÊôÐÔ¡£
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
    }
}
