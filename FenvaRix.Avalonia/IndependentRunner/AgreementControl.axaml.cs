using CalleLio.Account;
namespace FenvaRix.Avalonia.IndependentRunner {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Markup.Xaml;
    using System.Diagnostics;
    using global::Avalonia.Interactivity;
    
    
    public partial class AgreementControl : UserControl {
        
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
    }
}
