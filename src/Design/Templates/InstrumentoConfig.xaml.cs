/*
 * Code-behind for the instrument settings control; on construction it shows the host's IPv4
 * address in lblIpAddress.
 */
using System.Windows;
using System.Windows.Controls;

namespace SelriVan.Design.Templates
{
    /// <summary>
    /// Interaction logic for InstrumentoConfig.xaml
    /// </summary>
    public partial class InstrumentoConfig : UserControl
    {
        public InstrumentoConfig()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            lblIpAddress.Content = LocalIPAddress();
        }

        /// <summary>
        /// Resolves the machine's own host name through DNS and takes the first IPv4 address. With
        /// none, the label gets an empty string, and a failed lookup throws out of the constructor.
        /// </summary>
        private string LocalIPAddress()
        {
            string localIP = "";

            foreach (System.Net.IPAddress ip in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                    break;
                }
            }

            return localIP;
        }

    }
}
