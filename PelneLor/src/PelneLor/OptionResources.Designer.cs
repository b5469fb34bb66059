namespace PelneLor {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは ResGen または Visual Studio のようなツールを使用して StronglyTypedResourceBuilder
    // クラスから自動的に生成されました。
    // メンバーを追加または削除するには .ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class OptionResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal OptionResources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PelneLor.OptionResources", typeof(OptionResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの現在のスレッドの CurrentUICulture
        ///   プロパティをオーバーライドします。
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

        public static string BOption1 => ResourceManager.GetString("BOption1", resourceCulture);

        public static string BOption10 => ResourceManager.GetString("BOption10", resourceCulture);

        public static string BOption11 => ResourceManager.GetString("BOption11", resourceCulture);

        public static string BOption12 => ResourceManager.GetString("BOption12", resourceCulture);

        public static string BOption13 => ResourceManager.GetString("BOption13", resourceCulture);

        public static string BOption14 => ResourceManager.GetString("BOption14", resourceCulture);

        public static string BOption15 => ResourceManager.GetString("BOption15", resourceCulture);

        public static string BOption16 => ResourceManager.GetString("BOption16", resourceCulture);

        public static string BOption17 => ResourceManager.GetString("BOption17", resourceCulture);

        public static string BOption18 => ResourceManager.GetString("BOption18", resourceCulture);

        public static string BOption19 => ResourceManager.GetString("BOption19", resourceCulture);

        public static string BOption2 => ResourceManager.GetString("BOption2", resourceCulture);

        public static string BOption20 => ResourceManager.GetString("BOption20", resourceCulture);

        public static string BOption21 => ResourceManager.GetString("BOption21", resourceCulture);

        public static string BOption22 => ResourceManager.GetString("BOption22", resourceCulture);

        public static string BOption23 => ResourceManager.GetString("BOption23", resourceCulture);

        public static string BOption3 => ResourceManager.GetString("BOption3", resourceCulture);

        public static string BOption4 => ResourceManager.GetString("BOption4", resourceCulture);

        public static string BOption5 => ResourceManager.GetString("BOption5", resourceCulture);

        public static string BOption6 => ResourceManager.GetString("BOption6", resourceCulture);

        public static string BOption7 => ResourceManager.GetString("BOption7", resourceCulture);

        public static string BOption8 => ResourceManager.GetString("BOption8", resourceCulture);

        public static string BOption9 => ResourceManager.GetString("BOption9", resourceCulture);

        public static string IOption1 => ResourceManager.GetString("IOption1", resourceCulture);

        public static string IOption10 => ResourceManager.GetString("IOption10", resourceCulture);

        public static string IOption11 => ResourceManager.GetString("IOption11", resourceCulture);

        public static string IOption2 => ResourceManager.GetString("IOption2", resourceCulture);

        public static string IOption3 => ResourceManager.GetString("IOption3", resourceCulture);

        public static string IOption4 => ResourceManager.GetString("IOption4", resourceCulture);

        public static string IOption5 => ResourceManager.GetString("IOption5", resourceCulture);

        public static string IOption6 => ResourceManager.GetString("IOption6", resourceCulture);

        public static string IOption7 => ResourceManager.GetString("IOption7", resourceCulture);

        public static string IOption8 => ResourceManager.GetString("IOption8", resourceCulture);

        public static string IOption9 => ResourceManager.GetString("IOption9", resourceCulture);
    }
}
