/*
 * Shows the signed-in account's details and its cloud disk binding in a borderless window. Each
 * activation copies the account fields from the shared LocketDataCenter into bindable properties.
 * Only the first activation after the window is opened or reset also starts a background thread
 * that queries the cloud disk bind status and user name, with IsBusy set while it runs. Closing
 * the window or clearing the data re-arms that query, and sign-out, kick-out and a sign-in from
 * another device close the window and clear everything it shows.
 */
using LOCKet.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Threading;

namespace LOCKet
{
	/// <summary>
	/// Interaction logic for LocketUserInfoWindow.xaml
	/// </summary>
	public partial class LocketUserInfoWindow : LocketBoardlessWindow
	{
		private AccountServiceType _serviceType;
		public AccountServiceType ServiceType
		{
			get { return _serviceType; }
			set
			{
				_serviceType = value;
				OnPropertyChanged("ServiceType");
			}
		}

		private string _phoneNumber;
		public string PhoneNumber
		{
			get { return _phoneNumber; }
			set
			{
				_phoneNumber = value;
				OnPropertyChanged("PhoneNumber");
			}
		}

		private string _userName;
		public string UserName
		{
			get { return _userName; }
			set
			{
				_userName = value;
				OnPropertyChanged("UserName");

				// Derives the one-letter initial from the name: "alice" gives "A", and a null or
				// empty name gives an empty string instead of letting Substring throw.
				NameCap = string.IsNullOrEmpty(_userName) ? string.Empty : _userName.Substring(0, 1).ToUpper();
			}
		}

		private string _nameCap;
		public string NameCap
		{
			get { return _nameCap; }
			set
			{
				_nameCap = value;
				OnPropertyChanged("NameCap");
			}
		}

		private string _mailAddress;
		public string MailAddress
		{
			get { return _mailAddress; }
			set
			{
				_mailAddress = value;
				OnPropertyChanged("MailAddress");
			}
		}

		private string _serviceDue;
		public string ServiceDue
		{
			get { return _serviceDue; }
			set
			{
				_serviceDue = value;
				OnPropertyChanged("ServiceDue");
			}
		}

		private bool _hasBindCloudDisk = false;
		public bool HasBindCloudDisk
		{
			get { return _hasBindCloudDisk; }
			set
			{
				_hasBindCloudDisk = value;
				OnPropertyChanged("HasBindCloudDisk");
			}
		}

		private string _vdiskName;
		public string VdiskName
		{
			get { return _vdiskName; }
			set
			{
				_vdiskName = value;
				OnPropertyChanged("VdiskName");
			}
		}

		/// <summary>
		/// True while the next activation should query the cloud disk, and false once that query
		/// has started, so that later activations only refresh the account fields.
		/// </summary>
		private bool _isActivated = true;

		public LocketUserInfoWindow() : base("LocketUserInfoWindow", false)
		{
			InitializeComponent();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{

		}

		private void OnActivated(object sender, EventArgs e)
		{
			ServiceType = LocketDataCenter.Instance.AccountInfo.AccountType;
			PhoneNumber = LocketDataCenter.Instance.AccountInfo.PhoneNumber;
			UserName = LocketDataCenter.Instance.AccountInfo.UserName;
			MailAddress = LocketDataCenter.Instance.AccountInfo.UserMail;
			ServiceDue = LocketDataCenter.Instance.AccountInfo.AccountServiceDue;

			// Activation fires each time the window regains focus, so this flag keeps the slow
			// cloud disk calls to one per open.
			if (_isActivated)
			{
				_isActivated = false;

				// The cloud disk calls run off the UI thread, and IsBackground keeps this thread
				// from holding the process open on exit.
				new Thread(new ThreadStart(delegate
				{
					IsBusy = true;

					HasBindCloudDisk = LocketDataCenter.Instance.VDiskServer.CheckVDiskBindStatus();
					VdiskName = LocketDataCenter.Instance.VDiskServer.GetVDiskUserName();

					IsBusy = false;
				})) { IsBackground = true }.Start();
			}
		}

		private void PromoteMsg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			string url = "https://www.minelin.com/service";
			System.Diagnostics.Process.Start(url);
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			string url = @"https://www.minelin.com/service";
			System.Diagnostics.Process.Start(url);
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Dismiss(false);
			// Re-arms the query so that the next time the window is opened the cloud disk data is
			// read again.
			_isActivated = true;
		}

		private void CloudDisk_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// When the disk is not bound, authorization runs on the calling thread and the status
			// and name are read again afterwards. When it is already bound, the click unbinds it
			// on a background thread.
			if (!LocketDataCenter.Instance.VDiskServer.CheckVDiskBindStatus())
			{
				LocketDataCenter.Instance.VDiskServer.VDiskAutho();
				HasBindCloudDisk = LocketDataCenter.Instance.VDiskServer.CheckVDiskBindStatus();
				VdiskName = LocketDataCenter.Instance.VDiskServer.GetVDiskUserName();
			}
			else
			{
				new Thread(new ThreadStart(delegate
				{
					// The local binding is removed only after the server reports a successful
					// unbind. If the server call fails, local state is left as it was and a
					// failure message is shown.
					if (LocketDataCenter.Instance.Server.UnbindCloudDisk(CloudDiskTypeEnum.DISK_V))
					{
						LocketDataCenter.Instance.VDiskServer.UnBindVDisk();
						HasBindCloudDisk = false;
						SendDesktopMsg(LocketMsgType.LKT_CLOUD_VDISK, LocketString.LoadLktString("IDR_STR_PROMOT_UNBIND_VDISK_SUCCEEDED"));
					}
					else
						SendDesktopMsg(LocketMsgType.LKT_CLOUD_VDISK, LocketString.LoadLktString("IDR_STR_PROMOT_UNBIND_VDISK_FAILED"));
				})) { IsBackground = true }.Start();
			}
		}

		public override void OnSignedOut()
		{
			Dismiss(true);
			CleanInfo();
		}

		public override void OnKickOut()
		{
			Dismiss(true);
			CleanInfo();
		}

		public override void OnDistanceSignedIn(string device)
		{
			Dismiss(true);
			CleanInfo();
		}

		public override void OnBindedCloudDisk()
		{
			HasBindCloudDisk = true;

			// The name is read five seconds after the bind notification, on a background thread so
			// that the wait does not block the caller.
			new Thread(new ThreadStart(delegate
			{
				Thread.Sleep(5000);

				VdiskName = LocketDataCenter.Instance.VDiskServer.GetVDiskUserName();
			})) { IsBackground = true }.Start();
		}

		public override void OnRemovedCloudDisk()
		{
			CleanInfo();
		}

		/// <summary>
		/// Resets every displayed field to its default and re-arms the activation flag, so the next
		/// open starts from an empty state.
		/// </summary>
		private void CleanInfo()
		{
			ServiceType = AccountServiceType.Standard;
			PhoneNumber = string.Empty;
			UserName = string.Empty;
			MailAddress = string.Empty;
			ServiceDue = string.Empty;
			VdiskName = string.Empty;
			HasBindCloudDisk = false;
			_isActivated = true;
		}
	}
}
