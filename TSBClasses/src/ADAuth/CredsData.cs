/*
 * Holds the account name, logon domain, password and group DN that AdAuthenticator checks.
 */
namespace TSBClasses.ADAuth
{
    public class CredsData
    {
        public string UserName { get; set; }
        public string LogonDomain { get; set; }
        public string Password { get; set; }
        public string Group { get; set; }
    }

}
