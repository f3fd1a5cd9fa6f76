using System.Windows;
using TSBackground.Common;
using TSBClasses.ADAuth;

namespace TSBackground.Windows
{
    /// <summary>
    /// Asks for the credentials that AdAuthenticator checks against the ADGroup setting.
    /// </summary>
    public partial class AuthBox : Window
    {
        /// <summary>
        /// Empty until OK is pressed.
        /// </summary>
        public CredsData CredsData { get; private set; } = new CredsData();

        public AuthBox()
        {
            InitializeComponent();
        }

        private void BtOk_Click(object sender, RoutedEventArgs e)
        {
            CredsData = new CredsData
            {
                LogonDomain = TbLogonDomain.Text,
                UserName = TbUserName.Text,
                Password = PbPassword.Password,
                Group = Global.Conf["ADGroup"]
            };
            DialogResult = true;
        }
    }
}
