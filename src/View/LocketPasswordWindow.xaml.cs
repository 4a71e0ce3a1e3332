using LOCKet.Controls;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LOCKet.View
{
    /// <summary>
    /// Interaction logic for LocketPasswordWindow.xaml
    /// </summary>
    public partial class LocketPasswordWindow : LocketBoardlessWindow
    {
		string _originalPasscode;

		public LocketPasswordWindow() : base("LocketPasswordWindow", false)
		{
			InitializeComponent();
		}

		public static readonly DependencyProperty IsPwdsValidProperty = DependencyProperty.Register("IsPwdsValid", typeof(bool), typeof(LocketPasswordWindow));
		public bool IsPwdsValid
		{
			get { return (bool)GetValue(IsPwdsValidProperty); }
			set { SetValue(IsPwdsValidProperty, value); }
		}

		private void PasswordChanged(object sender, RoutedEventArgs e)
		{
			var oldPwd = pwd1.Password;
			var newPwd = pwd2.Password;
			var confirmPwd = pwd3.Password;

			if (oldPwd.Length >= 6 && newPwd.Length >= 6 && newPwd.Equals(confirmPwd))
			{
				IsPwdsValid = true;
			}
			else
			{
				IsPwdsValid = false;
			}
		}

		private void ChangePwd_Click(object sender, RoutedEventArgs e)
		{
			
			if (!LocketValidation.IsPasswordValid(pwd2.Password))
			{
				SendDesktopMsg(LocketMsgType.LKT_PASSWORD, LocketString.LoadLktString("IDR_STR_PROMOT_PWD_RULE"));
				return;
			}

			IsBusy = true;
			var t = new Thread(Change)
			{
				IsBackground = true
			};
			t.Start();
		}

		protected override void OnClose(object sender, System.EventArgs e)
		{
			this.pwd1.Password = this.pwd2.Password = this.pwd3.Password;
			base.Dismiss(true);
		}

		public void Launch()
		{
			var window = new LocketPasscodeWindow();
			window.VerifyPasscode();
			window.ShowDialog();
			if (window.HasConfirmed)
			{
				_originalPasscode = window.GetPasscode();
				LocketDataCenter.Instance.Server.SetTempPasscode(_originalPasscode);
				ShowDialog();
			}
			else
				Dismiss(true);
		}

		private void Change()
		{
			var oldPwd = Dispatcher.Invoke(() => pwd1.Password);
			var newPwd = Dispatcher.Invoke(() => pwd2.Password);
			var oldPrv = LocketCryptor.DecrytpUsrPrivateKey(LocketDataCenter.Instance.AccountInfo.UserPrivateKey, _originalPasscode);
			var encPrv = LocketCryptor.EncryptUserPrivateKey(oldPrv, newPwd);
			var newPrv = LocketCryptor.DecrytpUsrPrivateKey(encPrv, newPwd);
			var retStatus = LocketDataCenter.Instance.Server.ResetPassword(LocketCryptor.GetStrSHA1(oldPwd), LocketCryptor.GetStrSHA1(newPwd), encPrv);
			switch (retStatus)
			{
				case HttpStatusCode.NoContent:
					SendDesktopMsg(LocketMsgType.LKT_PASSWORD, LocketString.LoadLktString("IDR_STR_PROMOT_CHANGE_PWD"));
					SignOut();
					Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
					{
						Close();
					}));
					break;
				case HttpStatusCode.BadRequest:
					SendDesktopMsg(LocketMsgType.LKT_PASSCODE, LocketString.LoadLktString("IDR_STR_ERROR_PASSWORD"));
					break;
			}
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(() =>
			{
				IsBusy = false;
			}));
		}
	}
}
