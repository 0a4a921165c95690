using CalleLio.Account;
namespace FenvaRix.Avalonia.IndependentRunner {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Markup.Xaml;
    
    
    public class LoadingPanel : UserControl {
        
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
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.2.0.0")]
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute()]
        public void InitializeComponent(bool loadXaml = true) {
            if (loadXaml) {
                global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
