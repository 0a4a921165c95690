using CalleLio.Account;
namespace FenvaRix.Avalonia.IndependentRunner {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Markup.Xaml;
    using System.Diagnostics;
    using global::Avalonia.Interactivity;
    
    
    public class AgreementControl : UserControl {
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.0.0")]
        internal global::Avalonia.Controls.UserControl? TheAgreementControl;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.0.0")]
        internal global::Avalonia.Controls.StackPanel? NoticeStackPanel;
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.0.0")]
        internal global::Sytazo.GurnetUi.Controls.CheckBox? AgreementCheckBox;
        
        public static readonly StyledProperty<bool> IsAgreementProperty = AvaloniaProperty.Register<AgreementControl, bool>("IsAgreement", false, defaultBindingMode: global::Avalonia.Data.BindingMode.TwoWay);

        public AgreementControl() {
            this.InitializeComponent();
        }
        
        public virtual string LegalNoticeUrl {
            get {
                return "https://docs.example/legal-notice.html";
            }
        }
        
        public virtual string PrivacyNoticeUrl {
            get {
                return "https://docs.example/privacy-notice.html";
            }
        }
        
        public bool IsAgreement {
            get {
                return GetValue<bool>(IsAgreementProperty);
            }
            set {
                SetValue<bool>(IsAgreementProperty, value);
            }
        }
        
        private void PrivacyNoticeButtonOnClick(object? sender, RoutedEventArgs e)
        {
            Start(PrivacyNoticeUrl);
        }
        
        private void LegalNoticeButtonOnClick(object? sender, RoutedEventArgs e)
        {
            Start(LegalNoticeUrl);
        }

        private static Process? Start(string fileName, string args = "", bool useShellExecute = true)
        {
            var processStartInfo = new ProcessStartInfo(fileName, args)
            {
                UseShellExecute = useShellExecute,
            };
            return Process.Start(processStartInfo);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.0.0")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml) {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
            var nameScope = this.FindNameScope();
            TheAgreementControl = nameScope?.Find<global::Avalonia.Controls.UserControl>("TheAgreementControl");
            NoticeStackPanel = nameScope?.Find<global::Avalonia.Controls.StackPanel>("NoticeStackPanel");
            AgreementCheckBox = nameScope?.Find<global::Sytazo.GurnetUi.Controls.CheckBox>("AgreementCheckBox");
        }
    }
}
