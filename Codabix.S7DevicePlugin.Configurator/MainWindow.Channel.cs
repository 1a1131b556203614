using System.Windows.Data;

namespace Ui {
    public sealed partial class MainWindow {
        // a new, opened or imported channel: the buttons act on its variables until the tree's selection hands them another owner
        private void Tree_ChannelChanged(object sender, DataTransferEventArgs e) {
            var currentChannel = (DataContext as MainViewModel)?.CurrentChannel;

            PrimaryButton.DataContext = currentChannel;
            SecondaryButton.DataContext = currentChannel;
        }
    }
}
