using System;
using System.Collections.Generic;
using System.Linq;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.ComponentModel;
using System.DirectoryServices;
using CertificateHelper;
using WIN_911_Account_Editor.Log;
using WIN_911_Account_Editor.Helpers;


namespace WIN_911_Account_Editor.Validators
{
    public static class ValidateCharacters
    {
        private static WIN_911_Account_Editor.Log.Logger Logger = new WIN_911_Account_Editor.Log.Logger();
        /// <summary>
        /// The rules run in order on the first length characters, lower-cased. Any 'localhost' is
        /// rejected. A back-slash is required and may be neither first nor last. Once the first
        /// back-slash is removed, no character of validate may remain. Each rule's rejection logs,
        /// shows an error dialog and returns false.
        /// </summary>
        public static bool Validate(string szUsername, int length)
        {
            // length must not exceed szUsername's length. This Substring runs before the try, so
            // an out-of-range length or a null name throws to the caller instead of returning
            // false.
            szUsername = szUsername.Substring(0, length);

            // The back-slash is listed for the second pass: after one back-slash is stripped, any
            // further one counts as unsupported, so "dom\a\b" fails with the general message.
            char[] validate = {'\\', '/', '"', '[', ']', ':', '|', '<', '>', '+', '=', ';', ',', '?', '*', '@', '#', '$', '%', ' '};

            try
            {
                // Lower-casing makes the 'localhost' test case-insensitive, and the names logged
                // below are in this lower-cased form. The test matches any substring, so
                // "mylocalhost\bob" is rejected as well.
                szUsername = szUsername.ToLower();
                if (szUsername.Contains("localhost"))
                {
                    RadDialog.Show("User credentials cannot contain 'localhost' for system name syntax.", "TELTATRA Account Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    Logger.Log(LogType.FILE, "Attempted user credentials contained 'localhost' - invalid system name syntax");
                    return false;
                }
                else 
                {
                    if (szUsername.Contains("\\"))
                    {
                        if (szUsername.StartsWith("\\") || szUsername.EndsWith("\\"))
                        {
                            RadDialog.Show("The user credentials entered failed validation. Check your back-slash ('\\') syntax and try again.", "TELTATRA Account Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            Logger.Log(LogType.FILE, "The user credentials for '" + szUsername + "' contained a back-slash ('\\') with invalid syntax.");
                            return false;
                        }
                    }
                    else
                    {
                        RadDialog.Show("The user credentials must contain a back-slash ('\\') and valid syntax.", "TELTATRA Account Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        Logger.Log(LogType.FILE, "The user credentials for '" + szUsername + "' did not contain a back-slash ('\\')");
                        return false;
                    }

                }         

                string szUsernameBackslashRemoved = szUsername.Remove(szUsername.IndexOf('\\'), 1); //  Removing back-slash ('\') to check remaining user name string against illegal characters array

                // Worked case: "DOM\Bob" becomes "dom\bob", then "dombob", which holds none of the
                // listed characters and passes. "bob@dom" never reaches this point because it has
                // no back-slash.
                if(szUsernameBackslashRemoved.IndexOfAny(validate) == -1)
                {
                    Logger.Log(LogType.FILE, "User entered valid character(s) for 'User name'");
                    return true;
                }
                else
                {
                    Logger.Log(LogType.FILE, "User entered unsupported character(s) for 'User name'");
                    if (szUsernameBackslashRemoved.Contains(" ")) //  Get more specific for a space because user error can cause a possible mix that would be misleading
                    {
                        RadDialog.Show("The User name entered contains an unsupported 'space' character. Check your syntax and try again.\nTELTATRA cannot support a 'space' in a user name.", "TELTATRA Account Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        Logger.Log(LogType.FILE, "The user name for '" + szUsername + "' contained at least one 'space' character");
                    }
                    else
                    {
                        RadDialog.Show("User name entered contains one or more unsupported characters. Check your syntax and try again. Unsupported characters include:\n\n    \\ / \" [ ] : | < > + = ; , ? * @ # $ % and space", "TELTATRA Account Editor", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        Logger.Log(LogType.FILE, "The user name for '" + szUsername + "' contained unsupported character(s)");
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Only failures after the initial Substring are caught here; they are logged but
                // show no dialog.
                Logger.LogException(ex, 0, "Validating characters caused an EXCEPTION:  " + ex.Message);
                return false;
            }
        } 
    }

    public static class ValidateSQL
    {
        private static WIN_911_Account_Editor.Log.Logger Logger = new WIN_911_Account_Editor.Log.Logger();

        /// <summary>
        /// Logs both names, then delegates to SqlHelper.SqlValidator.ValidateDatabase with each
        /// string's full length and a 0 argument. On failure, the validator's errMsg is replaced
        /// with a fixed permissions message. On success, errMsg keeps whatever the validator wrote
        /// through its out argument.
        /// </summary>
        public static bool ValidateDatabase(string userName, string sqlInstance, out string errMsg)
        {
            errMsg = string.Empty;

            SqlHelper.SqlValidator validateSql = new SqlHelper.SqlValidator();

            Logger.Log(LogType.FILE, "SQLServer User Name: '" + userName + "'");
            Logger.Log(LogType.FILE, "SQLServer Instance Name: '" + sqlInstance + "'");

            if (validateSql.ValidateDatabase(userName, userName.Length, sqlInstance, sqlInstance.Length, 0, out errMsg) == false)
            {
                Logger.Log(LogType.FILE, "Validating selected login failed ");
                errMsg = "The username specified does not appear to be configured as a 'sysadmin' or 'dbcreator' or 'db_datareader' and 'db_datawriter' in SQL. Please grant such permissions or select a different user account.";
                return false;
            }

            return true;
        }
    }

    public static class ValidateUserAdmin
    {
        private static WIN_911_Account_Editor.Log.Logger Logger = new WIN_911_Account_Editor.Log.Logger();

        /// <summary>
        /// The five checks run in this order: local-machine authorization groups, domain
        /// authorization groups, membership of the local group found by SID, a machine context
        /// opened with the entered credentials, then the WinNT group enumeration. The first check
        /// that passes returns true. Only the fourth uses the password, so userPassword.Length is
        /// read only after the first three fail.
        /// </summary>
        public static bool ValidateAdmin(string userName, string userPassword)
        {
            bool bRetValue;

            //  Making sure user is admin
            bRetValue = ValidateUserAdmin1(userName, userName.Length);
            if (bRetValue)
                return (true);
            else
            {
                bRetValue = ValidateUserAdmin2(userName, userName.Length);
                if (bRetValue)
                    return (true);
                else
                {
                    bRetValue = ValidateUserAdmin3(userName, userName.Length);
                    if (bRetValue)
                        return (true);
                    else
                    {
                        bRetValue = ValidateUserAdmin4(userName, userName.Length, userPassword, userPassword.Length);
                        if (bRetValue)
                            return (true);
                        else
                        {
                            bRetValue = ValidateUserAdmin5(userName, userName.Length);
                            if (bRetValue)
                                return (true);
                            else
                            {
                                Logger.Log(LogType.FILE, "User name entered failed local 'Administrators' group check");                            
                            }
                        }
                    }
                }
            }

            // bRetValue is false here, since every true result has already returned above.
            return (bRetValue);
        }

        /// <summary>
        /// Looks the name up on the local machine; an unknown name returns false without a log
        /// entry. GetAuthorizationGroups yields the user's security groups including nested ones.
        /// SecurityIdentifier's == compares SID values, so membership through any chain that
        /// reaches BUILTIN\Administrators counts.
        /// </summary>
        public static bool ValidateUserAdmin1(string username, int nameLength)
        {
            // ValidateAdmin passes userName.Length, so the whole name is kept; a larger value
            // would throw here, outside the try.
            username = username.Substring(0, nameLength);

            try
            {
                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine, null))
                {
                    try
                    {
                        UserPrincipal result = UserPrincipal.FindByIdentity(principalContext, username);
                        if (result == null)
                        {
                            return false;
                        }

                        SecurityIdentifier adminsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        if (!result.GetAuthorizationGroups().Any(gp => gp.Sid == adminsGroupSid))
                        {
                            Logger.Log(LogType.FILE, "'User Name' entered failed Admin Level1 check");
                            return false;
                        }

                        Logger.Log(LogType.FILE, "'User Name' entered passed Admin Level1 check");
                        return true;
                    }
                    catch (Exception UPex)
                    {
                        // Lookup and group-enumeration failures are logged here as UserPrincipal
                        // errors; the outer catch only sees failures from creating or disposing
                        // the context.
                        Logger.LogException(UPex, 0, "Level1 Administrators Group UserPrincipal EXCEPTION:  " + UPex.Message);
                        return false;
                    }
                }
            }
            catch (Exception PCex)
            {
                Logger.LogException(PCex, 0, "Level1 Administrators Group PrincipalContext EXCEPTION:  " + PCex.Message);
                return false;
            }
        }

        /// <summary>
        /// Same test as ValidateUserAdmin1, but against a domain context with no domain named. If
        /// that context cannot be created, the outer catch logs the failure and returns false.
        /// </summary>
        public static bool ValidateUserAdmin2(string username, int nameLength)
        {
            username = username.Substring(0, nameLength);

            try
            {
                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain, null))
                {
                    try
                    {
                        UserPrincipal result = UserPrincipal.FindByIdentity(principalContext, username);
                        if (result == null)
                        {
                            return false;
                        }

                        SecurityIdentifier adminsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        if (!result.GetAuthorizationGroups().Any(gp => gp.Sid == adminsGroupSid))
                        {
                            Logger.Log(LogType.FILE, "'User Name' entered failed Admin Level2 check");
                            return false;
                        }

                        Logger.Log(LogType.FILE, "'User Name' entered passed Admin Level2 check");
                        return true;
                    }
                    catch (Exception UPex)
                    {
                        Logger.LogException(UPex, 0, "Level2 Administrators Group UserPrincipal EXCEPTION:  " + UPex.Message);
                        return false;
                    }
                }
            }
            catch (Exception PCex)
            {
                Logger.LogException(PCex, 0, "Level2 Administrators Group PrincipalContext EXCEPTION:  " + PCex.Message);
                return false;
            }
        }

        /// <summary>
        /// Resolves the Administrators group by its well-known SID string rather than by name, then
        /// asks whether the user principal is a member of it.
        /// </summary>
        public static bool ValidateUserAdmin3(string username, int nameLength)
        {
            username = username.Substring(0, nameLength);

            try
            {
                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine, null))
                {
                    try
                    {
                        UserPrincipal up = UserPrincipal.FindByIdentity(principalContext, username);

                        GroupPrincipal gp = GroupPrincipal.FindByIdentity(principalContext, "S-1-5-32-544"); // "Administrators" group can be changed to a different identity with the sid if it is different for language of OS

                        // If either the user or the group is not found, nothing is logged and
                        // control falls through to the final return false.
                        if (gp != null && up != null)
                        {
                            if (!up.IsMemberOf(gp))
                            {
                                Logger.Log(LogType.FILE, "'User Name' entered failed Admin Level3 check");
                                return false;
                            }

                            Logger.Log(LogType.FILE, "'User Name' entered passed Admin Level3 check");
                            return true;
                        }
                    }
                    catch (Exception UPex)
                    {
                        Logger.LogException(UPex, 0, "Level3 Administrators Group UserPrincipal EXCEPTION:  " + UPex.Message);
                        return false;
                    }
                }
            }
            catch (Exception PCex)
            {
                Logger.LogException(PCex, 0, "Level3 Administrators Group PrincipalContext EXCEPTION:  " + PCex.Message);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Same group test as ValidateUserAdmin1, but the machine context is opened with the
        /// entered name and password as its credentials, so the lookup runs as that account. Any
        /// exception from the context or the lookup ends in false.
        /// </summary>
        public static bool ValidateUserAdmin4(string username, int nameLength, string password, int passwordLength)
        {
            username = username.Substring(0, nameLength);
            password = password.Substring(0, passwordLength);

            try
            {
                // The name is passed as entered, including any "domain\" prefix, as the credential
                // user name.
                using (PrincipalContext principalContext = new PrincipalContext(ContextType.Machine, null, null, username, password))
                {
                    try
                    {
                        UserPrincipal result = UserPrincipal.FindByIdentity(principalContext, username);
                        if (result == null)
                        {
                            return false;
                        }

                        SecurityIdentifier adminsGroupSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                        if (!result.GetAuthorizationGroups().Any(gp => gp.Sid == adminsGroupSid))
                        {
                            Logger.Log(LogType.FILE, "'User Name' entered failed Admin Level4 check");
                            return false;
                        }

                        Logger.Log(LogType.FILE, "'User Name' entered passed Admin Level4 check");
                        return true;
                    }
                    catch (Exception UPex)
                    {
                        Logger.LogException(UPex, 0, "Level4 Administrators Group UserPrincipal EXCEPTION:  " + UPex.Message);
                        return false;
                    }
                }
            }
            catch (Exception PCex)
            {
                Logger.LogException(PCex, 0, "Level4 Administrators Group PrincipalContext EXCEPTION:  " + PCex.Message);
                return false;
            }
        }

        /// <summary>
        /// Lists the members of the local Administrators group through the WinNT provider and
        /// compares the name of each member of the entry's domain with the user part of the entry.
        /// </summary>
        public static bool ValidateUserAdmin5(string username, int nameLength)
        {
            try
            {
                // This Substring sits inside the try, so a bad nameLength is logged and returns
                // false here, unlike in the other levels.
                username = username.Substring(0, nameLength);
                // With no back-slash, IndexOf returns -1 and the whole string is kept; "dom\bob"
                // becomes "bob" and its domain "dom" (empty with no back-slash).
                string userNameNoDomain = username.Substring(username.IndexOf('\\') + 1);
                string userDomain = username.Substring(0, Math.Max(username.IndexOf('\\'), 0));

                DirectoryEntry localDirectory = new DirectoryEntry("WinNT://" + Environment.MachineName);
                // Find looks for a group literally named "administrators"; if none exists it
                // throws and the catch returns false.
                DirectoryEntry administrators = localDirectory.Children.Find("administrators", "group");
                // Invoking the ADSI "members" method returns a COM collection, which is enumerated
                // below through IEnumerable.
                object members = administrators.Invoke("members", null);

                // Holds only names from the entry's domain, so a same-named user from another
                // domain never matches.
                List<string> users = new List<string>();

                foreach (object groupMember in (System.Collections.IEnumerable)members)
                {
                    DirectoryEntry member = new DirectoryEntry(groupMember);
                    // A member's WinNT path ends in "<domain or machine>/<name>"; only members of
                    // the entry's domain are listed.
                    string[] memberPath = member.Path.Split('/');
                    if (string.Equals(memberPath[memberPath.Length - 2], userDomain, StringComparison.OrdinalIgnoreCase))
                        users.Add(member.Name);
                }

                // The name's comparison is ordinal and case-sensitive; the domain's ignores case,
                // so "dom\bob" matches "DOM\bob" but not a local "bob".
                if (!users.Contains(userNameNoDomain))
                {
                    Logger.Log(LogType.FILE, "'User Name' entered failed Admin Level5 check");
                    return false;
                }

                Logger.Log(LogType.FILE, "'User Name' entered passed Admin Level5 check");
                return true;
            }
            catch (Exception DEex)
            {
                Logger.LogException(DEex, 0, "Level5 Administrators Group DirectoryEntry EXCEPTION:  " + DEex.Message);
                return false;
            }
        }
    }
}
