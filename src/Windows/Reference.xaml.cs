/*
 * Builds an about box by putting version text into a rich text box and then adding a paragraph
 * with a clickable link. The software version comes from the assembly version, while the
 * controller and programming-head versions are read from the names of properties on the resources
 * class. The link is wired to open through the shell.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;

namespace PRIROLOR.Windows
{
    /// <summary>
    /// Reference.xaml 的交互逻辑
    /// </summary>
    public partial class Reference : Window
    {
        public Reference()
        {
            InitializeComponent();

            string dllVersion = $"V{Assembly.GetExecutingAssembly().GetName().Version.Major}" +
                $".{Assembly.GetExecutingAssembly().GetName().Version.Minor}" +
                $".{Assembly.GetExecutingAssembly().GetName().Version.Build}" +
                $".{Assembly.GetExecutingAssembly().GetName().Version.Revision}";

            var res = new PRIROLOR.Properties.Resources();
            // Lists the non-public properties of the resources class; each version is taken from a
            // property name rather than its value, for example app2_1 yields "2_1".
            PropertyInfo[] props = res.GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
            // At least one property name must start with each prefix, otherwise indexing [0] on
            // the empty array throws and the window fails to build.
            string FWVersion = props.Where(x => x.Name.StartsWith("app")).ToArray()[0].Name.Replace("app", string.Empty);
            string HeadVersion = props.Where(x => x.Name.StartsWith("phder")).ToArray()[0].Name.Replace("phder", string.Empty);
            string reference = $"示例烧录器软件\r\n软件版本 {dllVersion}\r\n主控版本 {FWVersion}\r\n编程头版本 {HeadVersion}" + "\r\n©2021 Sample Corporation.All rights reserved.\r\n";
            ReferenceRTBx.AppendText(reference);

            AddHyperlinkText("http://www.vendor.example/", "www.vendor.example", "官网: ", "\r\n");
        }

        private void AddHyperlinkText(string linkURL, string linkName,
            string TextBeforeLink, string TextAfterLink)
        {
            Paragraph p = new Paragraph();
            // A zero margin keeps the link paragraph directly under the appended text, without
            // extra spacing.
            p.Margin = new Thickness(0);

            Hyperlink aLink = new Hyperlink();
            aLink.IsEnabled = true;
            aLink.Inlines.Add(linkName);
            aLink.NavigateUri = new Uri(linkURL);
            // The RequestNavigate handler passes the link's URI straight to Process.Start.
            aLink.RequestNavigate += new RequestNavigateEventHandler(
                    (sender, args) =>
                        System.Diagnostics.Process.Start(args.Uri.ToString())
                    );

            p.Inlines.Add(TextBeforeLink);
            p.Inlines.Add(aLink);
            p.Inlines.Add(new Run(TextAfterLink));

            // MouseDown is also hooked to OpenLink, which starts the URI with UseShellExecute set.
            aLink.MouseDown += OpenLink;
            aLink.Cursor = Cursors.Hand;

            ReferenceRTBx.Document.Blocks.Add(p);
        }

        private void OpenLink(object sender, MouseButtonEventArgs e)
        {
            // The sender is cast to Hyperlink to read its absolute URI; any exception from
            // starting the process is swallowed, so a failed open leaves the window unchanged.
            string target = (sender as Hyperlink).NavigateUri.AbsoluteUri;
            try
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                startInfo.FileName = target;
                // will open the uri
                startInfo.UseShellExecute = true;
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception)
            {

            }
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
