/*
 * Tests the security context that A5WServerContext exposes, with one test each for users, sign-in,
 * details, password resets, lock-out, roles and the security macros. xUnit makes a fresh instance
 * per test, so each test gets its own server over a temp document root. It also gets a context
 * built from a raw GET request and one new user with a random name, and Dispose deletes that user
 * before disposing the context and the server. Most checks read the outcome of the call just made
 * from Security.CallResult.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using A5INETServerIntegration;
using A5XbasicAppServer;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// The security context as A5WServerContext builds it, over the sign-in stand-in.
    /// </summary>
    public class SecurityTests : IDisposable
    {
        readonly A5WebServer Server;
        readonly A5WServerContext Context;
        readonly IA5WebSecurityContext Security;
        /// <summary>
        /// Eight hex characters from a new GUID give each test its own user, so tests and runs do
        /// not share one.
        /// </summary>
        readonly string Name = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SecurityTests()
        {
            string Root = TestHost.TempFolder();
            Server = new A5WebServer(TestHost.Settings(Root), -1);
            RequestContext RequestInfo;
            Server.GetRequestContext(out RequestInfo, "/");
            // The raw request ends with the blank line that closes the headers.
            var Request = new A5Request(TestHost.Request("GET / HTTP/1.1\r\nHost: shop.test\r\n\r\n"), RequestInfo, Server.Settings);
            Context = new A5WServerContext(Request, new A5ResponseWithLegacy(), Server.GetSession(), -1, Server.GridCache);
            Security = Context.Security;
            // The user's question is "Pet?" with the answer "Rex", which ResetPasswords relies on.
            Assert.True(Security.CreateUser(Name, "secret", "a@shop.test", "Pet?", "Rex"));
        }

        public void Dispose()
        {
            Security.DeleteUser(Name);
            Context.Dispose();
            Server.Dispose();
        }

        [Fact]
        public void CreateUserRefusesDuplicatesAndBadNames()
        {
            Assert.True(Security.IsActive);
            Assert.True(Security.UserExists(Name));
            // GetUsers gives one name per line; splitting on CR and LF separately leaves empty
            // entries that Contains ignores.
            Assert.Contains(Name, Security.GetUsers().Split('\r', '\n'));
            // A second CreateUser with a name already taken fails and leaves code 4101 in
            // CallResult.
            Assert.False(Security.CreateUser(Name, "other"));
            Assert.Equal(4101, Security.CallResult.Code);
            Assert.False(Security.TestUsername("has space"));
            Assert.True(Security.TestUsername("fine"));
            Assert.False(Security.TestPassword(""));
            Assert.True(Security.TestPassword("x"));
            // With false as the third argument the user starts locked out, as the next line
            // checks.
            Assert.True(Security.CreateUser(Name + "b", "pw", false));
            Assert.True(Security.UserIsLockedOut(Name + "b"));
            Assert.True(Security.DeleteUser(Name + "b"));
            Assert.False(Security.UserExists(Name + "b"));
        }

        [Fact]
        public void LoginLogoutAndCurrentUser()
        {
            Assert.False(Security.Login(Name, "wrong"));
            // The third argument comes back in CallResult.ReturnDataValue after a successful
            // login.
            Assert.True(Security.Login(Name, "secret", "/home.a5w"));
            Assert.Equal("/home.a5w", Security.CallResult.ReturnDataValue);
            Assert.Equal(Name, Security.CurrentUser);
            Assert.Equal("a@shop.test", Security.GetEMail());
            var Key = Security.GetUserProviderKey();
            Assert.Equal(Name, Security.GetUser(Key));
            Assert.True(Security.Logout());
            Assert.Equal("", Security.CurrentUser);
            // With nobody signed in, CurrentUser is the empty string and the provider key is null.
            Assert.Null(Security.GetUserProviderKey());
            // RedirectAfterLogin signs the user in by name alone, with no password.
            Assert.True(Security.RedirectAfterLogin(Name));
            Assert.Equal(Name, Security.CurrentUser);
            Security.Logout();
        }

        [Fact]
        public void ValidateAndChangeDetails()
        {
            Assert.True(Security.ValidateUser(Name, "secret"));
            Assert.False(Security.ValidateUser(Name, "nope"));
            Assert.False(Security.ValidateUser("nobody-" + Name, "secret"));
            // An unknown user gives code 2099, and the message argument shows CallResult.Text if
            // the check fails.
            Assert.True(2099 == Security.CallResult.Code, Security.CallResult.Text);
            Assert.True(Security.ChangeEmail(Name, "b@shop.test"));
            Assert.Equal("b@shop.test", Security.GetEMail(Name));
            Assert.False(Security.ChangePassword(Name, "wrong", "new"));
            Assert.True(Security.ChangePassword(Name, "secret", "new"));
            Assert.True(Security.ValidateUser(Name, "new"));
            // Changing the question needs the current password, which by now is "new", so "secret"
            // is refused.
            Assert.False(Security.ChangePasswordQuestionAndAnswer(Name, "secret", "Q", "A"));
            Assert.True(Security.ChangePasswordQuestionAndAnswer(Name, "new", "City?", "Oslo"));
            Assert.Equal("City?", Security.GetPasswordQuestion(Name));
            Assert.Contains("City?", Security.SecurityQuestionList);
            Assert.False(Security.PasswordHasExpired(Name));
            Assert.True(Security.PasswordResetAllowed);
            Assert.False(Security.PasswordRetrievalAllowed);
            Assert.False(Security.RequiresQuestionAndAnswer);
        }

        [Fact]
        public void ResetPasswords()
        {
            // A wrong answer returns an empty string and sets the error flag. The answer is
            // matched without regard to case, since "rex" succeeds against the stored "Rex".
            Assert.Equal("", Security.ResetPassword(Name, "Cat"));
            Assert.True(Security.CallResult.Error);
            string Reset = Security.ResetPassword(Name, "rex");
            Assert.True(Reset != "", Security.CallResult.Text);
            Assert.True(Security.ValidateUser(Name, Reset));
            // An administrative reset needs no answer, and it replaces the password set by the
            // earlier reset.
            string Admin = Security.AdministrativeResetPassword(Name);
            Assert.True(Security.ValidateUser(Name, Admin));
            Assert.False(Security.ValidateUser(Name, Reset));
        }

        [Fact]
        public void LockOutAndUnlock()
        {
            Assert.False(Security.UserIsLockedOut(Name));
            Assert.True(Security.LockOutUser(Name));
            Assert.True(Security.UserIsLockedOut(Name));
            Assert.False(Security.Login(Name, "secret"));
            Assert.True(Security.UnlockUser(Name));
            Assert.True(Security.Login(Name, "secret"));
            Security.Logout();
            // After Logout there is no current user, so locking out the current user fails with
            // code 4102.
            Assert.False(Security.LockOutUser());
            Assert.Equal(4102, Security.CallResult.Code);
        }

        [Fact]
        public void RolesAndTheirMembers()
        {
            // The role names carry the random user name, so each test makes its own roles.
            string Sales = "Sales" + Name, Admin = "Admin" + Name;
            Assert.True(Security.CreateRole(Sales));
            Assert.False(Security.CreateRole(Sales));
            Assert.True(Security.CreateRole(Admin));
            Assert.True(Security.RoleExists(Sales));
            Assert.True(Security.RolesAreEnabled);
            Assert.Contains(Admin, Security.GetRoles().Split('\r', '\n'));
            Assert.True(Security.AddUserToRole(Name, Sales));
            Assert.False(Security.AddUserToRole(Name, "missing" + Name));
            // Role names are matched without regard to case.
            Assert.True(Security.IsUserInRole(Name, Sales.ToUpper()));
            Assert.False(Security.IsUserInRole(Name, Admin));
            // AddUserToRoles takes roles separated by CR LF, and it succeeds even though the user
            // is already in Sales.
            Assert.True(Security.AddUserToRoles(Name, Sales + "\r\n" + Admin));
            // GetUserRoles joins the names with commas, expected here in the order Sales, Admin.
            Assert.Equal(Sales + "," + Admin, Security.GetUserRoles(Name));
            Assert.Equal(Name, Security.GetRoleUsers(Admin));
            // IsUserInRoles is true when any listed role matches, and "none" is not a role.
            Assert.True(Security.IsUserInRoles(Name, "none\r\n" + Admin));
            Assert.True(Security.Login(Name, "secret"));
            Assert.True(Security.IsCurrentUserInRole(Sales));
            Assert.True(Security.IsCurrentUserInRoles(Admin));
            Assert.Equal(Sales + "," + Admin, Security.GetUserRoles());
            Security.Logout();
            Assert.True(Security.RemoveUserFromRole(Name, Sales));
            Assert.False(Security.IsUserInRole(Name, Sales));
            Assert.True(Security.RemoveUserFromRoles(Name, Admin));
            Assert.Equal("", Security.GetRoleUsers(Admin));
            Assert.Equal("", Security.DefaultRoles);
            Assert.True(Security.DeleteRole(Sales));
            Assert.False(Security.RoleExists(Sales));
            // Deleting a role that is already gone fails.
            Assert.False(Security.DeleteRole(Sales));
        }

        [Fact]
        public void SecurityMacrosNameMembersOfTheSecurityContext()
        {
            string Macros = INETServerMacros.GetIISSecurityMacros();
            var Members = typeof(IA5WebSecurityContext).GetMembers().Select(Member => Member.Name).ToList();
            // Collects each distinct member name that the IIS macro text calls on
            // Context.Security, then checks that the interface declares every one, so renaming an
            // interface member shows up here.
            var Called = Regex.Matches(Macros, @"Context\.Security\.(\w+)").Cast<Match>().Select(Found => Found.Groups[1].Value).Distinct().ToList();
            Assert.NotEmpty(Called);
            Assert.All(Called, Name => Assert.Contains(Name, Members));
            // The A5 and IIS macro texts are loaded together into one variable frame, and its
            // CallResult says whether they were accepted.
            var Frame = new A5WVariableFrame(Path.GetTempPath(), INETServerMacros.GetA5SecurityMacros() + Macros);
            Assert.True(Frame.CallResult.Success, Frame.CallResult.Text);
            // Loaded on its own, the IIS text defines a5ws_get_user_assignments as a call to
            // GetUserRoles.
            Assert.StartsWith("Context.Security.GetUserRoles(a)", (string)new A5WVariableFrame(Path.GetTempPath(), Macros).Macros.GetMember("a5ws_get_user_assignments"));
        }
    }
}
