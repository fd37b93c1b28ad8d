namespace BelneLia.ExchangerDesign.UserInterface.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        internal Resources() {
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BelneLia.ExchangerDesign.UserInterface.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        public static string AcceptDesign {
            get {
                return ResourceManager.GetString("AcceptDesign", resourceCulture);
            }
        }
        public static string AcceptDesignDescription {
            get {
                return ResourceManager.GetString("AcceptDesignDescription", resourceCulture);
            }
        }
        public static string AcceptDesignHeader {
            get {
                return ResourceManager.GetString("AcceptDesignHeader", resourceCulture);
            }
        }
        public static string btn_Connected {
            get {
                return ResourceManager.GetString("btn_Connected", resourceCulture);
            }
        }
        public static string btn_Conversion {
            get {
                return ResourceManager.GetString("btn_Conversion", resourceCulture);
            }
        }
        public static string btn_Disconnected {
            get {
                return ResourceManager.GetString("btn_Disconnected", resourceCulture);
            }
        }
        public static string btn_ExcelSpecifiedTemplate {
            get {
                return ResourceManager.GetString("btn_ExcelSpecifiedTemplate", resourceCulture);
            }
        }
        public static string btn_Next {
            get {
                return ResourceManager.GetString("btn_Next", resourceCulture);
            }
        }
        public static string btn_PrintDlg {
            get {
                return ResourceManager.GetString("btn_PrintDlg", resourceCulture);
            }
        }
        public static string btn_Run {
            get {
                return ResourceManager.GetString("btn_Run", resourceCulture);
            }
        }
        public static string btn_RunStatus {
            get {
                return ResourceManager.GetString("btn_RunStatus", resourceCulture);
            }
        }
        public static string btn_Stop {
            get {
                return ResourceManager.GetString("btn_Stop", resourceCulture);
            }
        }
        public static string btn_Units {
            get {
                return ResourceManager.GetString("btn_Units", resourceCulture);
            }
        }
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        public static string CancelDescription {
            get {
                return ResourceManager.GetString("CancelDescription", resourceCulture);
            }
        }
        public static string CancelHeader {
            get {
                return ResourceManager.GetString("CancelHeader", resourceCulture);
            }
        }
        public static string CancelNag {
            get {
                return ResourceManager.GetString("CancelNag", resourceCulture);
            }
        }
        public static System.Drawing.Icon ConnectedStatus_APLUS_32 {
            get {
                object obj = ResourceManager.GetObject("ConnectedStatus_APLUS_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon ConnectedStatus_HYSYS_32 {
            get {
                object obj = ResourceManager.GetObject("ConnectedStatus_HYSYS_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static string EDRNavigation {
            get {
                return ResourceManager.GetString("EDRNavigation", resourceCulture);
            }
        }
        public static string ExchangerDesign {
            get {
                return ResourceManager.GetString("ExchangerDesign", resourceCulture);
            }
        }
        public static string grp_ConnectionStatus {
            get {
                return ResourceManager.GetString("grp_ConnectionStatus", resourceCulture);
            }
        }
        public static string grp_Export {
            get {
                return ResourceManager.GetString("grp_Export", resourceCulture);
            }
        }
        public static string grp_ModelSetup {
            get {
                return ResourceManager.GetString("grp_ModelSetup", resourceCulture);
            }
        }
        public static string grp_Print {
            get {
                return ResourceManager.GetString("grp_Print", resourceCulture);
            }
        }
        public static string grp_Results {
            get {
                return ResourceManager.GetString("grp_Results", resourceCulture);
            }
        }
        public static string grp_Run {
            get {
                return ResourceManager.GetString("grp_Run", resourceCulture);
            }
        }
        public static string grp_RunMode {
            get {
                return ResourceManager.GetString("grp_RunMode", resourceCulture);
            }
        }
        public static string grp_Units {
            get {
                return ResourceManager.GetString("grp_Units", resourceCulture);
            }
        }
        public static string HasGoodDesigns {
            get {
                return ResourceManager.GetString("HasGoodDesigns", resourceCulture);
            }
        }
        public static string lbl_SetUnits {
            get {
                return ResourceManager.GetString("lbl_SetUnits", resourceCulture);
            }
        }
        public static System.Drawing.Icon MSExcel_16 {
            get {
                object obj = ResourceManager.GetObject("MSExcel_16", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon MSExcel_32 {
            get {
                object obj = ResourceManager.GetObject("MSExcel_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon Next_32 {
            get {
                object obj = ResourceManager.GetObject("Next_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static string NoGoodDesigns {
            get {
                return ResourceManager.GetString("NoGoodDesigns", resourceCulture);
            }
        }
        public static System.Drawing.Icon NumericConversion_16 {
            get {
                object obj = ResourceManager.GetObject("NumericConversion_16", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon OfflineStatus_APLUS_32 {
            get {
                object obj = ResourceManager.GetObject("OfflineStatus_APLUS_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon OfflineStatus_HYSYS_32 {
            get {
                object obj = ResourceManager.GetObject("OfflineStatus_HYSYS_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static System.Drawing.Icon Run_32 {
            get {
                object obj = ResourceManager.GetObject("Run_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static string RunStarted {
            get {
                return ResourceManager.GetString("RunStarted", resourceCulture);
            }
        }
        public static System.Drawing.Icon RunStatus32 {
            get {
                object obj = ResourceManager.GetObject("RunStatus32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        public static string SaveDescription {
            get {
                return ResourceManager.GetString("SaveDescription", resourceCulture);
            }
        }
        public static string SaveHeader {
            get {
                return ResourceManager.GetString("SaveHeader", resourceCulture);
            }
        }
        public static string Size {
            get {
                return ResourceManager.GetString("Size", resourceCulture);
            }
        }
        public static string SizeDescription {
            get {
                return ResourceManager.GetString("SizeDescription", resourceCulture);
            }
        }
        public static string SizeHeader {
            get {
                return ResourceManager.GetString("SizeHeader", resourceCulture);
            }
        }
        public static string SizingCompleted {
            get {
                return ResourceManager.GetString("SizingCompleted", resourceCulture);
            }
        }
        public static string SizingCompletedNoDesigns {
            get {
                return ResourceManager.GetString("SizingCompletedNoDesigns", resourceCulture);
            }
        }
        public static string SizingCompletedSuccessfully {
            get {
                return ResourceManager.GetString("SizingCompletedSuccessfully", resourceCulture);
            }
        }
        public static string SizingNearFailMessage {
            get {
                return ResourceManager.GetString("SizingNearFailMessage", resourceCulture);
            }
        }
        public static string SizingNearMessage {
            get {
                return ResourceManager.GetString("SizingNearMessage", resourceCulture);
            }
        }
        public static System.Drawing.Icon Stop_32 {
            get {
                object obj = ResourceManager.GetObject("Stop_32", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        public static string tltp_Connected {
            get {
                return ResourceManager.GetString("tltp_Connected", resourceCulture);
            }
        }
        public static string tltp_Conversion {
            get {
                return ResourceManager.GetString("tltp_Conversion", resourceCulture);
            }
        }
        public static string tltp_Disconnected {
            get {
                return ResourceManager.GetString("tltp_Disconnected", resourceCulture);
            }
        }
        public static string tltp_ExcelSpecifiedTemplate {
            get {
                return ResourceManager.GetString("tltp_ExcelSpecifiedTemplate", resourceCulture);
            }
        }
        public static string tltp_Next {
            get {
                return ResourceManager.GetString("tltp_Next", resourceCulture);
            }
        }
        public static string tltp_PrintDlg {
            get {
                return ResourceManager.GetString("tltp_PrintDlg", resourceCulture);
            }
        }
        public static string tltp_Run {
            get {
                return ResourceManager.GetString("tltp_Run", resourceCulture);
            }
        }
        public static string tltp_RunStatus {
            get {
                return ResourceManager.GetString("tltp_RunStatus", resourceCulture);
            }
        }
        public static string tltp_Stop {
            get {
                return ResourceManager.GetString("tltp_Stop", resourceCulture);
            }
        }
        public static string UnitSetDescription {
            get {
                return ResourceManager.GetString("UnitSetDescription", resourceCulture);
            }
        }
        public static string UnitSetHeader {
            get {
                return ResourceManager.GetString("UnitSetHeader", resourceCulture);
            }
        }
    }
}
