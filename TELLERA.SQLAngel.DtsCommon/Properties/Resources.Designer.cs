namespace TELLERA.SQLAngel.DtsCommon.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TELLERA.SQLAngel.DtsCommon.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AvailablePlans {
            get {
                return ResourceManager.GetString("AvailablePlans", resourceCulture);
            }
        }
        
        public static string ExecutableTypeIsNotSupported {
            get {
                return ResourceManager.GetString("ExecutableTypeIsNotSupported", resourceCulture);
            }
        }
        
        public static string FailedToParseTaskType {
            get {
                return ResourceManager.GetString("FailedToParseTaskType", resourceCulture);
            }
        }
        
        public static string HostTypeIsNotSupported {
            get {
                return ResourceManager.GetString("HostTypeIsNotSupported", resourceCulture);
            }
        }
        
        public static string LoadingOfPackageDailed {
            get {
                return ResourceManager.GetString("LoadingOfPackageDailed", resourceCulture);
            }
        }
        
        public static string MaintenanceTaskTypeIsNotSupported {
            get {
                return ResourceManager.GetString("MaintenanceTaskTypeIsNotSupported", resourceCulture);
            }
        }
        
        public static string NoTaskObjectFoundAtHost {
            get {
                return ResourceManager.GetString("NoTaskObjectFoundAtHost", resourceCulture);
            }
        }
        
        public static string PackageIsNotFound {
            get {
                return ResourceManager.GetString("PackageIsNotFound", resourceCulture);
            }
        }
        
        public static string ParsingOfPackageFailedDueTo {
            get {
                return ResourceManager.GetString("ParsingOfPackageFailedDueTo", resourceCulture);
            }
        }
        
        public static string ParsingOfTaskFailedDueTo {
            get {
                return ResourceManager.GetString("ParsingOfTaskFailedDueTo", resourceCulture);
            }
        }
        
        public static string ShowUsage_CallFormat {
            get {
                return ResourceManager.GetString("ShowUsage_CallFormat", resourceCulture);
            }
        }
        
        public static string ShowUsage_CmdHeader {
            get {
                return ResourceManager.GetString("ShowUsage_CmdHeader", resourceCulture);
            }
        }
        
        public static string ShowUsage_CmdL {
            get {
                return ResourceManager.GetString("ShowUsage_CmdL", resourceCulture);
            }
        }
        
        public static string ShowUsage_CmdP {
            get {
                return ResourceManager.GetString("ShowUsage_CmdP", resourceCulture);
            }
        }
        
        public static string ShowUsage_Usage {
            get {
                return ResourceManager.GetString("ShowUsage_Usage", resourceCulture);
            }
        }
    }
}
