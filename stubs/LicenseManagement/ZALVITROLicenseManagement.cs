// Stand-in for the maker's licence library (ZALVITROLicenseManagement, the licence server's client), which the
// project cannot have. It always refuses: the licence server cannot be reached, no user is authorised, no licence
// is checked out and no borrowed licence is stored. Only the machine name and MAC address are real.
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace ZALVITROLicenseManagement
{
    public class ValidateUserResult
    {
        public HttpStatusCode HttpStatusCode { get; set; }
    }

    public class DatabaseFunctions
    {
        public ValidateUserResult ValidateUser(string userName, string password, string clientAppId)
        {
            return new ValidateUserResult { HttpStatusCode = HttpStatusCode.Unauthorized };
        }

        // Answers "status,licenseId,error" as the licence server does; the status is always false.
        public string UpdateLicenseManagement(long licenseId, string companyId, string userId, string appName, string licenseType, int checkoutType, int borrowDays, string computerName, string macAddress)
        {
            return "false,0,No licence is available";
        }
    }

    public class Utilities
    {
        public bool CheckForInternetConnection()
        {
            return false;
        }

        // The stored (borrowed) licence: none, so an empty table with the columns of a stored licence.
        public DataTable LoadDataTable(string tableName)
        {
            DataTable table = new DataTable(tableName);
            table.Columns.Add("LicenseTypeName", typeof(string));
            table.Columns.Add("AppName", typeof(string));
            table.Columns.Add("ExpDate", typeof(string));
            table.Columns.Add("ComputerName", typeof(string));
            return table;
        }

        // No borrowed licence is stored, so the log-in fails (error code 3).
        public bool CheckTempLoginValidation(DataTable tempLogin, ref int errorCode, string userName, string password, ref string daysLeft, ref string licenseType)
        {
            errorCode = 3;
            return false;
        }

        public string GetComputerName()
        {
            return System.Environment.MachineName;
        }

        public string getMacAddress()
        {
            NetworkInterface nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length > 0);
            return nic == null ? "" : nic.GetPhysicalAddress().ToString();
        }
    }
}
