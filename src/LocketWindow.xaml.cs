/*
 * Acts as the hidden main window that owns the tray icon and its context menu. Once loaded it
 * hides itself, shows the tutorial if the settings file asks for it, and starts a sign-in with
 * default values. Most menu handlers first check the sign-in flag, which is read and written under
 * a static ReaderWriterLock and mirrored into LocketApp.SignedIn. The sign-in callbacks fill in
 * the user name and a localized account type label, and the sign-out, kick-out and remote sign-in
 * callbacks clear them. ExitApp removes the temporary directory, disposes the app and ends the
 * process.
 */
using LOCKet.Controls;
using LOCKet.View;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace LOCKet
{
	/// <summary>
	/// Interaction logic for LocketWindow.xaml
	/// </summary>
	public partial class LocketWindow : LocketBoardlessWindow
	{
		/// <summary>
		/// Guards SignedIn together with LocketApp.SignedIn. Each acquire waits up to 10000 ms, and
		/// ReaderWriterLock throws ApplicationException if that timeout runs out.
		/// </summary>
		private static ReaderWriterLock _mutex = new ReaderWriterLock();

		private string _userName;
		public string UserName
		{
			get { return _userName; }
			set
			{
				_userName = value;
				OnPropertyChanged("UserName");
			}
		}

		private string _serviceType;
		public string ServiceType
		{
			get { return _serviceType; }
			set
			{
				_serviceType = value;
				OnPropertyChanged("ServiceType");
			}
		}

		private bool _signedIn = false;
		public bool SignedIn
		{
			get { return _signedIn; }
			set
			{
				_signedIn = value;
				OnPropertyChanged("SignedIn");
			}
		}

		public LocketWindow()
		{
			InitializeComponent();
			// Publishes the tray icon declared in the XAML so that other code can reach it through
			// LocketApp.
			LocketApp.NotifyIcon = trayIcon;
			// Hiding on Loaded leaves the tray icon as the only visible part of this window.
			Loaded += delegate { Hide(); Startup(); };
		}

		private void MenuItem_DisplayUserInfo_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				LocketDataCenter.Instance.UserInfoWindow.Open();
			}
		}

		private void MenuItem_Profile_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				LocketDataCenter.Instance.UserInfoWindow.Open();
			}
		}

		private void MenuItem_ChangePassword_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				LocketPasswordWindow pd = new LocketPasswordWindow();
				pd.Launch();
			}
		}

		private void MenuItem_ModifyPasscode_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				// Two dialogs run in sequence: the first verifies the current passcode, and only
				// if it is confirmed does a second window receive that passcode for the change.
				// Cancelling the first dialog ends the flow without showing any message.
				LocketPasscodeWindow pc = new LocketPasscodeWindow();
				pc.VerifyPasscode();
				pc.ShowDialog();
				if (pc.HasConfirmed)
				{
					string passcode = pc.GetPasscode();
					pc = new LocketPasscodeWindow();
					pc.ModifyPasscode(passcode);
					pc.ShowDialog();

					if (pc.HasConfirmed)
					{
						SendDesktopMsg(LocketMsgType.LKT_PASSCODE, LocketString.LoadLktString("IDR_STR_PROMOT_PASSCODE_CHANGED"));
					}
					else
						SendDesktopMsg(LocketMsgType.LKT_PASSCODE, LocketString.LoadLktString("IDR_STR_PROMOT_PASSCODE_NOT_CHNAGED"));
				}
			}
		}

		private void MenuItem_ShareCenter_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				LocketDataCenter.Instance.ShareCenterWindow.Open();
			}
		}

		private void MenuItem_LocketBBS_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start(LocketString.LoadLktString("IDR_LOCKET_BBS"));
		}

		private void MenuItem_SignOut_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				SignOut();
			}
		}

		private void MenuItem_Repair_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				string appDir = LocketProgram.GetAppDirectory();
				Process p = new Process();
				string batchFile = Path.Combine(appDir, "Repair.bat");

				if (File.Exists(batchFile))
				{
					p.StartInfo = new ProcessStartInfo(batchFile);
					// The "runas" verb asks Windows to start the batch file elevated, which brings
					// up the UAC prompt.
					p.StartInfo.Verb = "runas";
					p.StartInfo.CreateNoWindow = true;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
					p.Start();
				}
				else
				{
					SendDesktopMsg(LocketMsgType.LKT_GENERAL, LocketString.LoadLktString("IDR_STR_ERROR_REPAIR_MISS"));
				}
			}
		}

		private void MenuItem_PromoCode_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				string url = @"https://www.minelin.com/index/userinfo/promoCode";
				System.Diagnostics.Process.Start(url);
			}
		}

		private void MenuItem_About_Click(object sender, RoutedEventArgs e)
		{
			if (CheckSignInStatus())
			{
				LocketAboutWindow about = new LocketAboutWindow();
				about.Show();
			}
		}

		private void MenuItem_Exit_Click(object sender, RoutedEventArgs e)
		{
			ExitApp();
		}

		private void SetSignedInStatus(bool signedIn)
		{
			// Taking the writer lock makes the two flags change together as far as
			// CheckSignInStatus readers can see.
			_mutex.AcquireWriterLock(10000);

			SignedIn = signedIn;
			LocketApp.SignedIn = signedIn;

			_mutex.ReleaseWriterLock();
		}

		private bool CheckSignInStatus()
		{
			bool signedIn = false;
			_mutex.AcquireReaderLock(10000);

			signedIn = SignedIn;

			_mutex.ReleaseReaderLock();
			return signedIn;
		}

		private void Startup()
		{
			// ShowDialog blocks here, so the tutorial must be closed before the default sign-in
			// begins.
			if (LocketDataCenter.Instance.IniReader.GetFieldBoolValue(LocketConstant.LKT_INI_SETTINGS, LocketConstant.LKT_INI_TUTORIAL))
			{
				LocketTutorial tutorial = new LocketTutorial();
				tutorial.ShowDialog();
			}

			LocketDataCenter.Instance.SignInWindow.SignInWithDefaults();
		}

		private void UpdateCheck()
		{
		}

		/// <summary>
		/// A kick-out is handled in the same way as an ordinary sign-out.
		/// </summary>
		public override void OnKickOut()
		{
			OnSignedOut();
		}

		public override void OnSignedOut()
		{
			// The chained assignment clears both labels before the signed-in flag is dropped.
			UserName = ServiceType = string.Empty;
			SetSignedInStatus(false);
		}

		public override void OnDistanceSignedIn(string device)
		{
			OnSignedOut();
		}

		public override void OnSignedIn()
		{
			SetSignedInStatus(true);
			UserName = LocketDataCenter.Instance.AccountInfo.UserName;

			// Any other account type leaves ServiceType unchanged, which after a sign-out is the
			// empty string.
			switch (LocketDataCenter.Instance.AccountInfo.AccountType)
			{
				case AccountServiceType.Standard:
					ServiceType = LocketString.LoadLktString("IDR_STR_LABEL_ACC_STANDARD");
					break;
				case AccountServiceType.MINELIN:
					ServiceType = LocketString.LoadLktString("IDR_STR_LABEL_ACC_MINELIN");
					break;
				case AccountServiceType.Internal:
					ServiceType = LocketString.LoadLktString("IDR_STR_LABEL_ACC_INTERNAL");
					break;
				case AccountServiceType.LIFETIME:
					ServiceType = LocketString.LoadLktString("IDR_STR_LABEL_ACC_LIFETIME");
					break;
			}
		}

		public static void ExitApp()
		{
			LocketCacheManager.RemoveTempDirectory();

			if (null != LocketApp.GetApp())
				LocketApp.GetApp().Dispose();

			// Killing the current process ends it immediately, so the cleanup above has to come
			// first.
			System.Diagnostics.Process.GetCurrentProcess().Kill();
		}
	}
}
