/*
 * Panel code-behind that passes the clicked button's bound AccountInfo to the shared start-record
 * command and forwards QR button clicks to a hint command.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using CalleLio.Account;

namespace FenvaRix.Avalonia.IndependentRunner;

public partial class ToBeStartedPanel : UserControl
{
    public ToBeStartedPanel()
    {
        InitializeComponent();
    }

    void StartButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Control button)
        {
            // Only a button bound to an AccountInfo starts anything; other contexts are ignored.
            if (button.DataContext is AccountInfo accountInfo)
            {
                // Nothing runs if the command is unset.
                UICommands.StartClassRecord?.Execute(new StartClassRecordCommandArgs
                {
                    AccountInfo = accountInfo,
                    Source = UICommandsSource.StartFromClickButton
                });
            }
        }
    }

    void QrCodeButton_OnClick(object? sender, RoutedEventArgs e)
    {
        UICommands.ShowQrCodeHintClick?.Execute(null);
    }
}
