/*
 * Shows the about window: the constructor puts the entry assembly's version into the text block,
 * the OK button closes the dialog, and clicked web links open outside the application.
 */
namespace MIDIKeyboard
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Navigation;

    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
            this.txtVersion.Text = string.Format("Version {0}", Assembly.GetEntryAssembly().GetName().Version.ToString());
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it and hands true
            // back to the caller.
            this.DialogResult = true;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {

        }

        private void MailTo_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the system open the address in its default handler; e.Handled
            // keeps the hyperlink from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        private void MailHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
        }
    }
}
