// Stand-in for the maker's licence library under its other name (BSELicenseManagement), which the project cannot
// have. It always refuses: ValidateLicense answers that no licence is available.
namespace BSELicenseManagement
{
    public class DatabaseFunctions
    {
        // Answers a list of "[...]" entries as the licence server does; the one entry is "false;<reason>".
        public string ValidateLicense(string userName, string password, string appName)
        {
            return "[\"false;No licence is available\"]";
        }
    }

    public class Utilities
    {
    }
}
