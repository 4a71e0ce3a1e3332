/*
 * Static checks that ask the user for a passcode or a key before a protected action. Each check
 * first reads the account settings in LocketDataCenter and passes at once when the matching
 * feature is off. Otherwise it runs a window synchronously on the WPF application dispatcher, so
 * callers on worker threads block until the window returns. The window's outcome is then copied
 * back through captured locals.
 */
using System;

namespace LOCKet.Task{
    public class LocketTaskHelper{
        /// <summary>
        /// validate passcode before unlock
        /// </summary>
        /// <param name="passcode">output the passcode</param>
        public static bool ValidatePasscode(out string passcode){
            passcode = string.Empty;
            if (LocketDataCenter.Instance.AccountInfo.UsePasscode == false) return true;
            string psd = string.Empty;
            bool result = false;
            // Out parameters cannot be used inside an anonymous method, so the results go through
            // the locals psd and result and are copied to passcode afterwards.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new Action(delegate{
                LocketPasscodeWindow passcodeWin = new LocketPasscodeWindow();
                passcodeWin.VerifyPasscode();
                passcodeWin.ShowDialog();
                psd = passcodeWin.GetPasscode();
                result = passcodeWin.HasConfirmed;
            }));
            passcode = psd;
            return result;
        }
        /// <summary>
        /// validate passcode withtitle and promot
        /// </summary>
        public static string ValidatePasscode(string title, string promot) {
            string passcode = string.Empty;
            // Returns only the text from GetPasscode; with passcodes off this is the empty string.
            if (LocketDataCenter.Instance.AccountInfo.UsePasscode == false) return passcode;
            bool result = false;
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate {
                LocketPasscodeWindow passcodeWin = new LocketPasscodeWindow(title, promot);
                passcodeWin.VerifyPasscode();
                passcodeWin.Open();
                result = passcodeWin.HasConfirmed;
                passcode=passcodeWin.GetPasscode();
            }));
            return passcode;
        }

        /// <summary>
        /// Returns true without any window when the key feature is off. Otherwise the answer is the
        /// window's HasValidateKey after its dialog closes.
        /// </summary>
        public static bool ValidateKeyIdentity(string fileID, string fileName, LocketAuthenticationType authoType) {
            if (LocketDataCenter.Instance.AccountInfo.UseZKey == false) return true;
            bool validKeyId = false;
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate {
                LocketKeyValidationWindow keyVW = new LocketKeyValidationWindow(fileID, fileName, authoType);
                keyVW.ShowDialog();
                validKeyId = keyVW.HasValidateKey;
            }));
            return validKeyId;
        }
    }
}
