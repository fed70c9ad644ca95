/*
 * Asks for MES credentials, logs in through TqAutomationMesVM and remembers the last successful
 * login in user.ini in the working directory. The file holds the user name and a Base64 text of
 * the password protected for the current Windows user, joined by '&'. The constructor prefills
 * both fields from it, and the OK handler writes the same format back only after a successful
 * login.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using JalveMex.Common;

namespace JalveMex.View.Mes
{
    /// <summary>
    /// Interaction logic for LoginMes.xaml
    /// </summary>
    public partial class LoginMes : Window
    {
        public LoginMes()
        {
            InitializeComponent();
            string path=Environment.CurrentDirectory+"\\user.ini";
            if (File.Exists(path))
            {
                // A user name containing '&' splits into more than two parts, so nothing is
                // prefilled.
                string[] userinfo = File.ReadAllText(path).Split('&');
                if (userinfo.Length == 2)
                {
                    this.tb_username.Text = userinfo[0];
                    // 密码由当前Windows用户加密保存，无法解密（如旧版的明文）时不填
                    try
                    {
                        this.pd_pwd.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(userinfo[1]), null, DataProtectionScope.CurrentUser));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The window closes whether or not the login succeeded; only the saved file depends on the
        /// result.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(this.tb_username.Text) || string.IsNullOrEmpty(this.pd_pwd.Password))
            {
                MessageBox.Show("用户名或密码不能为空", "提示", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            bool success = ViewModelLocator.TqAutomationMesVM.LoginMes(this.tb_username.Text, this.pd_pwd.Password);
            if (success)
            {
                File.WriteAllText(Environment.CurrentDirectory + "\\user.ini", string.Format("{0}&{1}", this.tb_username.Text,
                    Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(this.pd_pwd.Password), null, DataProtectionScope.CurrentUser))));
            }
            this.Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
