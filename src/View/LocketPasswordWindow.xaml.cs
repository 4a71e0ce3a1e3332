/*
 * Changes the account password after the passcode has been confirmed. Launch opens a passcode
 * prompt first, and only if it is confirmed does it keep the passcode, pass it to the server and
 * show this dialog. Edits in the password boxes update IsPwdsValid. The change button checks the
 * password rule and then runs Change on a background thread. Change decrypts the stored private
 * key with the kept passcode, re-encrypts it under the new password and sends it to the server. It
 * signs out and closes only when the server answers NoContent.
 */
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
		/// <summary>
		/// Set only in Launch. Change depends on it to decrypt the stored private key, so Launch
		/// must run first.
		/// </summary>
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
			var oldPwd = oldPwdBox.Password;
			var newPwd = newPwdBox.Password;
			var confirmPwd = confirmPwdBox.Password;

			// Checks only the minimum length of 6 and that the new and confirm entries match. For
			// example, "abc123", "xyz789" and "xyz789" give true, while a 5-character old password
			// gives false.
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
			
			if (!LocketValidation.IsPasswordValid(newPwdBox.Password))
			{
				SendDesktopMsg(LocketMsgType.LKT_PASSWORD, LocketString.LoadLktString("IDR_STR_PROMOT_PWD_RULE"));
				return;
			}

			// Change clears this on the UI thread, whatever status the server returns.
			IsBusy = true;
			var t = new Thread(Change)
			{
				IsBackground = true
			};
			t.Start();
		}

		protected override void OnClose(object sender, System.EventArgs e)
		{
			this.oldPwdBox.Password = this.newPwdBox.Password = this.confirmPwdBox.Password;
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
			// Change runs on a worker thread, so the boxes are read through the dispatcher.
			var oldPwd = Dispatcher.Invoke(() => oldPwdBox.Password);
			var newPwd = Dispatcher.Invoke(() => newPwdBox.Password);
			var oldPrv = LocketCryptor.DecryptUserPrivateKey(LocketDataCenter.Instance.AccountInfo.UserPrivateKey, _originalPasscode);
			var encPrv = LocketCryptor.EncryptUserPrivateKey(oldPrv, newPwd);
			var newPrv = LocketCryptor.DecryptUserPrivateKey(encPrv, newPwd);
			// The server receives SHA-1 hashes of both passwords and the private key re-encrypted
			// under the new password.
			var retStatus = LocketDataCenter.Instance.Server.ResetPassword(LocketCryptor.GetStrSHA1(oldPwd), LocketCryptor.GetStrSHA1(newPwd), encPrv);
			// Status codes other than NoContent and BadRequest show no message and leave the
			// window open.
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
