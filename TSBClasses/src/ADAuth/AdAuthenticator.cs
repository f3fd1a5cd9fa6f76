/*
 * Checks whether an account is listed as a member of the Active Directory group named by the
 * distinguished name in CredsData.Group. Both public methods take the same path: derive the server
 * host and search base from that DN, bind, find exactly one person by SAMAccountName, search for
 * groups whose member attribute matches that person's DN, and return true only when one of them
 * has the given DN. They differ only in the bind credential.
 */
using System;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Net;
using System.Text;

namespace TSBClasses.ADAuth
{
    public static class AdAuthenticator
    {
        /// <summary>
        /// Binds with the supplied user name, password and domain; a rejected bind throws, every
        /// exception ends in false, and the finally block disposes the connection on each path.
        /// </summary>
        public static bool AuthenticateServer(CredsData credsData)
        {
            LdapConnection ldap = null;

            try
            {
                // The group DN supplies the server, so DC=corp,DC=example,DC=com becomes host
                // corp.example.com.
                ldap = new LdapConnection(new LdapDirectoryIdentifier(GetDCFromDN(credsData.Group)))
                {
                    SessionOptions = { SecureSocketLayer = false },
                    AuthType = AuthType.Negotiate,
                    Credential = new NetworkCredential(credsData.UserName, credsData.Password, credsData.LogonDomain)
                };

                ldap.Bind();

                string dnroot = GetRootFromDN(credsData.Group);
                // Escaping keeps characters such as * or ( in the user name from changing the
                // filter.
                string queryFilter = "(&(objectCategory=person)(SAMAccountName=" + EscapeLdapFilterValue(credsData.UserName) + "))";
                string[] attributesToReturn = new string[] { "SAMAccountName", "memberOf", "cn" };

                var searchRequest = new SearchRequest(dnroot, queryFilter, SearchScope.Subtree, attributesToReturn);
                var searchResponse = (SearchResponse)ldap.SendRequest(searchRequest);

                // No account, or several accounts with that name, gives false.
                if (searchResponse.Entries.Count == 1)
                {
                    var tsbUser = searchResponse.Entries[0];
                    // The user's DN is escaped too, since DNs can contain parentheses or
                    // backslashes.
                    string ldapgroup = string.Format("(member:1.2.840.113556.1.4.1941:={0})", EscapeLdapFilterValue(tsbUser.DistinguishedName));
                    var groupRequest = new SearchRequest(dnroot, ldapgroup, SearchScope.Subtree, attributesToReturn);
                    var groupResponse = (SearchResponse)ldap.SendRequest(groupRequest);
                    if (groupResponse.Entries.Count > 0)
                    {
                        foreach (SearchResultEntry group in groupResponse.Entries)
                        {
                            // CredsData.Group must be the group's full DN; only letter case may
                            // differ.
                            if (group.DistinguishedName.ToLower().Equals(credsData.Group.ToLower()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                ldap?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Same steps as AuthenticateServer, but no Credential is set, so the bind uses the current
        /// process identity and Password and LogonDomain go unused.
        /// </summary>
        public static bool AuthenticateClient(CredsData credsData)
        {
            LdapConnection ldap = null;

            try
            {
                ldap = new LdapConnection(new LdapDirectoryIdentifier(GetDCFromDN(credsData.Group)))
                {
                    SessionOptions = { SecureSocketLayer = false },
                    AuthType = AuthType.Negotiate
                };

                ldap.Bind();

                string dnroot = GetRootFromDN(credsData.Group);
                string queryFilter = "(&(objectCategory=person)(SAMAccountName=" + EscapeLdapFilterValue(credsData.UserName) + "))";
                string[] attributesToReturn = new string[] { "SAMAccountName", "memberOf", "cn" };

                var searchRequest = new SearchRequest(dnroot, queryFilter, SearchScope.Subtree, attributesToReturn);
                var searchResponse = (SearchResponse)ldap.SendRequest(searchRequest);

                if (searchResponse.Entries.Count == 1)
                {
                    var tsbUser = searchResponse.Entries[0];
                    string ldapgroup = string.Format("(member:1.2.840.113556.1.4.1941:={0})", EscapeLdapFilterValue(tsbUser.DistinguishedName));
                    var groupRequest = new SearchRequest(dnroot, ldapgroup, SearchScope.Subtree, attributesToReturn);
                    var groupResponse = (SearchResponse)ldap.SendRequest(groupRequest);
                    if (groupResponse.Entries.Count > 0)
                    {
                        foreach (SearchResultEntry group in groupResponse.Entries)
                        {
                            if (group.DistinguishedName.ToLower().Equals(credsData.Group.ToLower()))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            finally
            {
                ldap?.Dispose();
            }
            return false;
        }

        /// <summary>
        /// Joins the DC= values with dots, so CN=Ops,OU=G,DC=corp,DC=com gives corp.com. The test
        /// is case-sensitive; a DN with no uppercase DC= part makes Aggregate throw, which callers
        /// turn into false.
        /// </summary>
        private static string GetDCFromDN(string dn)
        {
            return dn.Split(',').Where(i => i.Contains("DC=")).Select(i => i.Replace("DC=", string.Empty)).ToList().Aggregate((a, b) => a + "." + b);
        }


        private static string GetRootFromDN(string dn)
        {
            // Keeps the DC= parts comma-joined as the search base, e.g. DC=corp,DC=com for the
            // same DN.
            return dn.Split(',').Where(i => i.Contains("DC=")).ToList().Aggregate((a, b) => a + "," + b);
        }

        /// <summary>
        /// Encodes backslash, *, (, ) and NUL as a backslash plus two hex digits, so a*b becomes
        /// a\2ab; null comes back unchanged.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return value;
            }

            var sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }


    }
}
