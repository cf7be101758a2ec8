/*
 * Drives the login dialog. The constructor prefills the user name from the last saved login.
 * OnLogon validates the "user@booth" form, looks up the public IP, computes a time-based one-time
 * password, fills LogonDetails, lets the environment manager check it and sends a "Logon" request.
 * GetServerResponse interprets the reply and, if the user confirms, retries an already-logged-in
 * session as "HardLogin". ProcessResponse copies the returned user data into StaticData. The view
 * reads the outcome from DialogResult and AllowClose.
 */
using Client.Communication;
using Client.Communication.DTOs;
using Client.Providers.Utilities;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using NLog;
using OtpNet;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class LoginViewModel
    {
        /// <summary>
        /// Created once per view model with a new QueryKey GUID, and reused for every attempt,
        /// including HardLogin retries.
        /// </summary>
        public LogonRequestDTO LogonDetails { get; set; }
        public virtual string UserName { get; set; }
        public virtual ImageSource BrandImage { get; set; }
        public virtual string AppVersion { get; set; }
        /// <summary>
        /// OK means success, Cancel means the user declined, and None together with AllowClose
        /// false means the user asked to retry.
        /// </summary>
        public virtual MessageBoxResult DialogResult { get; set; } = MessageBoxResult.OK;
        public virtual bool AllowClose { get; set; } = true;
        private readonly Logger _logger = LogManager.GetLogger("ClientUILogger");
        private string PublicIp { get; set; } = "0.0.0.0";
        public LoginViewModel()
        {
            AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            BrandImage = BrandManager.BrandImgPath;
            LogonDetails = new LogonRequestDTO();
            LogonDetails.RequestType = "SoftLogin";
            LogonDetails.QueryKey = Guid.NewGuid().ToString();
            ProfilePersistenceManager.Instance.DeserializeLastLogin();
            // Both parts are needed to rebuild the entry form; user "trader1" and booth "B7" give
            // "trader1@B7".
            if (!string.IsNullOrEmpty(ProfilePersistenceManager.loginData.User) && !string.IsNullOrEmpty(ProfilePersistenceManager.loginData.Booth))
            {
                UserName = ProfilePersistenceManager.loginData.User + "@" + ProfilePersistenceManager.loginData.Booth;
            }
        }
        private void GetPublicIP()
        {
            try
            {
                // The download is synchronous and blocks the caller. Any failure is only logged,
                // and PublicIp keeps its previous value.
                var client = new WebClient();
                var resp = client.DownloadString("http://ipinfo.io/ip");
                var ipAddress = resp.Replace("\\r\\n", "").Replace("\\n", "").Trim();
                // Parsing validates the reply; text that is not an IP address throws and is caught
                // below.
                PublicIp = IPAddress.Parse(ipAddress).ToString();
            }
            catch (Exception ex) 
            {
                _logger.Error(ex,ex.Message);
            }
        }
        public static LoginViewModel Create()
        {
            // ViewModelSource builds the POCO proxy, which implements the virtual properties with
            // change notification and injects service properties; a plain new would lose both.
            return ViewModelSource.Create(() => new LoginViewModel());
        }
        [ServiceProperty(SearchMode = ServiceSearchMode.PreferParents)]
        protected virtual ICustomMessageBoxService MessageBox { get { return null; } }
        public void OpenChat()
        {
            WindowManager.Instance.ShowWindow("ChatWindow");
        }
        private string ValidateUsername(string username)
        {
            // Only checks that an '@' is present: "trader1@B7" passes, while "trader1" or null
            // returns the message.
            if (username==null || !username.ToString().Contains("@"))
                return "Please enter valild Username with Company ID!";

            return null;
        }
        public void OnLogon()
        {
            // Checked first so that no IP lookup or request is attempted while offline.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                ShowError("Please check your internet connection");
                return;
            }
            GetPublicIP();
            // Resets AllowClose, because an earlier retry from ShowError may have set it to false.
            AllowClose = true;
            string stError = ValidateUsername(UserName);
            if (string.IsNullOrEmpty(stError))
            {
                // Splits on every '@': "a@b@c" gives booth "b" and ignores "c", and "@B7" gives an
                // empty user.
                var SplitValues = UserName.Split('@');
                //Now updating static object according to the User Input
                StaticData.Instance.BoothID = SplitValues[1];
                StaticData.Instance.OriginatingUserDesc = SplitValues[0];
                //-------------------- TOTP Generation
                const string secretToken = "<TOTP_SECRET>";
                // The secret's UTF-8 bytes are the TOTP key, and the code is computed for the
                // current UTC time, so it is valid only for the time step in which the request is
                // built.
                var totp = new Totp(UTF8Encoding.UTF8.GetBytes(secretToken));
                var _otp = totp.ComputeTotp(DateTime.UtcNow);
                //--------------------


                LogonDetails.OTP = _otp;
                LogonDetails.BoothID = StaticData.Instance.BoothID;
                LogonDetails.UserName = StaticData.Instance.OriginatingUserDesc;
                LogonDetails.PublicIp = PublicIp;
                LogonDetails.AppVersion = AppVersion;
                LogonDetails.ComputerIdentifier = StaticData.Instance.ComputerIdentifierUserDesc;
                LogonDetails.TimeStamp = DateTime.UtcNow;
                LogonDetails.Agent = "ixneVex";
                // A non-empty result is an error message; it is shown and the logon stops before
                // anything is sent.
                string envData = EnvironmentManager.Instance.GetEnvironmentAndLoadLogon(LogonDetails);
                if (!string.IsNullOrEmpty(envData))
                {
                    ShowError(envData);
                    return;
                }
                // The cast yields null for any other reply type, and ProcessResponse reports that
                // as a time out.
                var response = Helper.SendDatatoServiceProvider("Logon", LogonDetails) as LogonResponseDTO;
                GetServerResponse(response, LogonDetails);
            }
            else ShowError(stError);
        }

        private void GetServerResponse(LogonResponseDTO response, LogonRequestDTO LogonnDetails)
        {
            string stError = "";
            if (!ProcessResponse(response, ref stError))
            {
                if (response != null && response.Status == Status.ALREADY_LOGGED_IN)
                {
                    if (MessageBox.ShowMessage((stError + " \r\nDo you want to continue?"), "Logon", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
                    {
                        _logger.Info("{Class} : {Method}, User Already logged In: {UserName} : {Address}",
                             nameof(LoginViewModel), nameof(GetServerResponse), (LogonDetails.UserName), Dns.GetHostByName(Dns.GetHostName()).AddressList[0]);

                        // Mutating the shared DTO makes every later send in this attempt a
                        // HardLogin.
                        LogonnDetails.RequestType = "HardLogin";
                        response = Helper.SendDatatoServiceProvider("Logon", LogonnDetails) as LogonResponseDTO;
                        GetServerResponse(response, LogonnDetails);
                    }
                    else
                        DialogResult = MessageBoxResult.Cancel;
                    
                }
                else
                {
                    _logger.Info("{Class} : {Method}, Invalid Login Attempt: {UserName} : {Address}",
                            nameof(LoginViewModel), nameof(GetServerResponse), (LogonDetails.UserName), Dns.GetHostByName(Dns.GetHostName()).AddressList[0]);
                    ShowError(stError);
                }
            }
            else
            {
                // Success; the view can close with OK.
                DialogResult = MessageBoxResult.OK;
            }
        }
        private void ShowError(string stError)
        {
            // Yes keeps the dialog open for another attempt, and No cancels it.
            if (MessageBox.ShowMessage((stError + "\r\nDo you wish to retry?"), "Logon", MessageButton.YesNo, MessageIcon.Question) == MessageResult.Yes)
            {
                AllowClose = false;
                DialogResult = MessageBoxResult.None;
            }
            else
                DialogResult = MessageBoxResult.Cancel;
        }
        private bool ProcessResponse(LogonResponseDTO logonResponse, ref string stError)
        {
            if (logonResponse == null)
            {
                stError = "Request time out";
                return false;
            }
            if (logonResponse.Status != Status.OK)
            {
                stError = logonResponse.Reason;
                return false;
            }
            if (logonResponse.Data == null)
            {
                return false;
            }
            if (logonResponse.Data.EventData == null)
            {
                return false;
            }
            // User fields are copied only when the payload is a list of UserDTO, and only the
            // first entry is used; the server's booth and user name replace what was typed.
            // Environment is set in every successful case.
            if (logonResponse.Data.EventData.Value is IList<UserDTO> user)
            {
                StaticData.Instance.BoothID = user[0].BoothID;
                StaticData.Instance.OriginatingUserDesc = user[0].UserName;
                StaticData.Instance.AllowedTraders = user[0].Traders;
                StaticData.Instance.JWTToken = logonResponse.JWTToken;
                // A missing or empty period is parsed as "0"; for example, "30" becomes 30.0.
                StaticData.Instance.ClientLogoutTimePeriod = double.Parse(!String.IsNullOrEmpty(logonResponse.ClientLogoutTimePeriod) ? (logonResponse.ClientLogoutTimePeriod): "0");
            }
            StaticData.Instance.Environment = logonResponse.Environment;
            return true;
        }

    }
}
