using CalleLio.Account;
namespace FenvaRix.Avalonia.IndependentRunner {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Markup.Xaml;
    
    
    public partial class LoadingPanel : UserControl {
        
        public static readonly StyledProperty<AccountInfo?> AccountInfoProperty = AvaloniaProperty.Register<LoadingPanel, AccountInfo?>("AccountInfo");
        
        public static readonly StyledProperty<string?> MessageProperty = AvaloniaProperty.Register<LoadingPanel, string?>("Message");

        public LoadingPanel() {
            this.InitializeComponent();
        }

        public AccountInfo? AccountInfo {
            get {
                return GetValue<AccountInfo?>(AccountInfoProperty);
            }
            set {
                SetValue<AccountInfo?>(AccountInfoProperty, value);
            }
        }
        
        public string? Message {
            get {
                return GetValue<string?>(MessageProperty);
            }
            set {
                SetValue<string?>(MessageProperty, value);
            }
        }
    }
}
