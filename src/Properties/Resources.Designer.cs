namespace PRIROLOR.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PRIROLOR.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        private static byte[] GetBytes(string name)
        {
            object obj = ResourceManager.GetObject(name, resourceCulture);
            return (byte[])obj;
        }

        internal static byte[] app20220915 { get { return GetBytes("app20220915"); } }
        internal static byte[] ChipModel { get { return GetBytes("ChipModel"); } }
        internal static byte[] F1021E6M6 { get { return GetBytes("F1021E6M6"); } }
        internal static byte[] F1021F6M6 { get { return GetBytes("F1021F6M6"); } }
        internal static byte[] F1021F6U6 { get { return GetBytes("F1021F6U6"); } }
        internal static byte[] F1021H6M6 { get { return GetBytes("F1021H6M6"); } }
        internal static byte[] F1021H6S6 { get { return GetBytes("F1021H6S6"); } }
        internal static byte[] F1022E6M6 { get { return GetBytes("F1022E6M6"); } }
        internal static byte[] F1022E8M6 { get { return GetBytes("F1022E8M6"); } }
        internal static byte[] F1022F6U6 { get { return GetBytes("F1022F6U6"); } }
        internal static byte[] F1022F8U6 { get { return GetBytes("F1022F8U6"); } }
        internal static byte[] F1022H6S6 { get { return GetBytes("F1022H6S6"); } }
        internal static byte[] F1022H8S6 { get { return GetBytes("F1022H8S6"); } }
        internal static byte[] F1023A6D6 { get { return GetBytes("F1023A6D6"); } }
        internal static byte[] F1023A6M6 { get { return GetBytes("F1023A6M6"); } }
        internal static byte[] F1023A8D6 { get { return GetBytes("F1023A8D6"); } }
        internal static byte[] F1023A8M6 { get { return GetBytes("F1023A8M6"); } }
        internal static byte[] F1023E6M6 { get { return GetBytes("F1023E6M6"); } }
        internal static byte[] F1023E8M6 { get { return GetBytes("F1023E8M6"); } }
        internal static byte[] F1023F6U6 { get { return GetBytes("F1023F6U6"); } }
        internal static byte[] F1023F8U6 { get { return GetBytes("F1023F8U6"); } }
        internal static byte[] F1023H6S6 { get { return GetBytes("F1023H6S6"); } }
        internal static byte[] F1023H8S6 { get { return GetBytes("F1023H8S6"); } }
        internal static byte[] F103XXXX { get { return GetBytes("F103XXXX"); } }
        internal static byte[] F1101C6F6 { get { return GetBytes("F1101C6F6"); } }
        internal static byte[] F1101C6T6 { get { return GetBytes("F1101C6T6"); } }
        internal static byte[] F1101C8F6 { get { return GetBytes("F1101C8F6"); } }
        internal static byte[] F1101C8T6 { get { return GetBytes("F1101C8T6"); } }
        internal static byte[] F1101C8T61 { get { return GetBytes("F1101C8T61"); } }
        internal static byte[] F1101K6T6 { get { return GetBytes("F1101K6T6"); } }
        internal static byte[] F1101K8T6 { get { return GetBytes("F1101K8T6"); } }
        internal static byte[] F1102C6T6 { get { return GetBytes("F1102C6T6"); } }
        internal static byte[] F1102C6U6 { get { return GetBytes("F1102C6U6"); } }
        internal static byte[] F1102C8T6 { get { return GetBytes("F1102C8T6"); } }
        internal static byte[] F1102C8U6 { get { return GetBytes("F1102C8U6"); } }
        internal static byte[] F1102K6T6 { get { return GetBytes("F1102K6T6"); } }
        internal static byte[] F1102K6U6 { get { return GetBytes("F1102K6U6"); } }
        internal static byte[] F1102K8T6 { get { return GetBytes("F1102K8T6"); } }
        internal static byte[] F1102K8U6 { get { return GetBytes("F1102K8U6"); } }
        internal static byte[] F1103C6F6 { get { return GetBytes("F1103C6F6"); } }
        internal static byte[] F1103C6T6 { get { return GetBytes("F1103C6T6"); } }
        internal static byte[] F1103C6U6 { get { return GetBytes("F1103C6U6"); } }
        internal static byte[] F1103C8F6 { get { return GetBytes("F1103C8F6"); } }
        internal static byte[] F1103C8T6 { get { return GetBytes("F1103C8T6"); } }
        internal static byte[] F1103C8U6 { get { return GetBytes("F1103C8U6"); } }
        internal static byte[] F1103G6M6 { get { return GetBytes("F1103G6M6"); } }
        internal static byte[] F1103G8M6 { get { return GetBytes("F1103G8M6"); } }
        internal static byte[] F1103K6T6 { get { return GetBytes("F1103K6T6"); } }
        internal static byte[] F1103K6U6 { get { return GetBytes("F1103K6U6"); } }
        internal static byte[] F1103K8T6 { get { return GetBytes("F1103K8T6"); } }
        internal static byte[] F1103K8U6 { get { return GetBytes("F1103K8U6"); } }
        internal static byte[] F1104C6F6 { get { return GetBytes("F1104C6F6"); } }
        internal static byte[] F1104C6T6 { get { return GetBytes("F1104C6T6"); } }
        internal static byte[] F1104C8F6 { get { return GetBytes("F1104C8F6"); } }
        internal static byte[] F1104C8T6 { get { return GetBytes("F1104C8T6"); } }
        internal static byte[] F1104C8T61 { get { return GetBytes("F1104C8T61"); } }
        internal static byte[] F1104K6T6 { get { return GetBytes("F1104K6T6"); } }
        internal static byte[] F1104K6U6 { get { return GetBytes("F1104K6U6"); } }
        internal static byte[] F1104K8T6 { get { return GetBytes("F1104K8T6"); } }
        internal static byte[] F1104K8U6 { get { return GetBytes("F1104K8U6"); } }
        internal static byte[] F171F6M6 { get { return GetBytes("F171F6M6"); } }
        internal static byte[] F171F8M6 { get { return GetBytes("F171F8M6"); } }
        internal static byte[] F171G6M6 { get { return GetBytes("F171G6M6"); } }
        internal static byte[] F171G8M6 { get { return GetBytes("F171G8M6"); } }
        internal static byte[] F171H6S6 { get { return GetBytes("F171H6S6"); } }
        internal static byte[] F171H8S6 { get { return GetBytes("F171H8S6"); } }
        internal static byte[] F171K6T6 { get { return GetBytes("F171K6T6"); } }
        internal static byte[] F171K6U6 { get { return GetBytes("F171K6U6"); } }
        internal static byte[] F171K8T6 { get { return GetBytes("F171K8T6"); } }
        internal static byte[] F171K8U6 { get { return GetBytes("F171K8U6"); } }
        internal static byte[] F172G4M6 { get { return GetBytes("F172G4M6"); } }
        internal static byte[] F172G6M6 { get { return GetBytes("F172G6M6"); } }
        internal static byte[] F172H4S6 { get { return GetBytes("F172H4S6"); } }
        internal static byte[] F172H6S6 { get { return GetBytes("F172H6S6"); } }
        internal static byte[] F172K4T6 { get { return GetBytes("F172K4T6"); } }
        internal static byte[] F172K6T6 { get { return GetBytes("F172K6T6"); } }
        internal static byte[] gdp20220915 { get { return GetBytes("gdp20220915"); } }
        internal static byte[] phder20211129 { get { return GetBytes("phder20211129"); } }
        internal static byte[] S003F7P6 { get { return GetBytes("S003F7P6"); } }
        internal static byte[] S003F8PT { get { return GetBytes("S003F8PT"); } }
        internal static byte[] 用户手册 { get { return GetBytes("用户手册"); } }
    }
}
