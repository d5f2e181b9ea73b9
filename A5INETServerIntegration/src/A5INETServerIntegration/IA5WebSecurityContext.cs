using System;

namespace A5INETServerIntegration {

	/// <summary>
	/// Every operation reports only success as a bool or returns a string; read CallResult before
	/// the next call, because it holds only the last method's result.
	/// </summary>
	public interface IA5WebSecurityContext : IDisposable {
		// Methods and properties from CurrentSecurityContext
		WelsaRex.CallResult	CallResult			{ get; }	// Returns result of last method performed on the security context
		bool					IsActive			{ get; }
		string					CurrentUser			{ get; }	// Returns name of the current authenticated user
		bool					PasswordResetAllowed{ get; }	// Returns true if resetting password is allowed
		bool					PasswordRetrievalAllowed { get; }// Returns true if retrieving a password is allowed
		bool					RequiresQuestionAndAnswer { get; }// Returns true if the server requires a password question and answer
		string					DefaultRoles		{ get; }	// Returns a list of roles assigned to users by default
		// User methods
		bool ChangeEmail(string UserName, string Email);
		bool ChangePassword(string UserName, string OldPassword, string NewPassword);
		bool ChangePasswordQuestionAndAnswer(string UserName, string Password, string Question, string Answer);
		/// <summary>
		/// The three overloads differ in parameter count; a call like CreateUser(id, pw, true)
		/// binds to this one.
		/// </summary>
		bool CreateUser(string UserName, string Password, bool IsApproved = true);
		bool CreateUser(string UserId, string Password, string EMail, bool IsApproved = true);
		bool CreateUser(string UserId, string Password, string EMail, string PasswordQuestion, string PasswordAnswer, bool IsApproved = true);
		bool DeleteUser(string UserId);
		string GetEMail(string UserName = null);
		string GetPasswordQuestion(string UserName = null);
		string GetUser(Object ProviderKey);
		string GetUsers();
		Object GetUserProviderKey(string UserName = null);
		bool LockOutUser(string UserName = null);
		/// <summary>
		/// Optional defaults are compiled into callers, so changing the default of 10 days means
		/// rebuilding every caller.
		/// </summary>
		bool Login(string UserName, string Password, string RedirectPage = null, bool ClientCookie = false, int DaysUntilExpiration = 10);
		bool Logout();
		string ResetPassword(string UserName, string PasswordAnswer = null);
		string AdministrativeResetPassword(string UserName);
		string SecurityQuestionList { get; }
		bool UnlockUser(string UserName);
		bool UserExists(string UserName);
		bool UserIsLockedOut(string UserName);
		bool ValidateUser(string UserName, string Password);
		// Password and Username methods
		bool TestPassword(string Password);
		bool PasswordHasExpired(string UserName = null);
		bool TestUsername(string UserName);
		// Role methods
		bool AddUserToRole(string UserName, string RoleName);
		/// <summary>
		/// RoleNames is a single string here, not a collection; its format is left to the
		/// implementation.
		/// </summary>
		bool AddUserToRoles(string UserName, string RoleNames);
		bool CreateRole(string RoleName);
		bool DeleteRole(string RoleName);
		bool IsUserInRole(string UserName, string RoleName);
		bool IsUserInRoles(string UserName, string RoleNames);
		bool IsCurrentUserInRole(string RoleName);
		bool IsCurrentUserInRoles(string RoleNames);
		bool RemoveUserFromRole(string UserName, string RoleName);
		bool RemoveUserFromRoles(string UserName, string RoleNames);
		bool RoleExists(string RoleName);
		bool RolesAreEnabled { get; }
		string GetRoles();
		string GetRoleUsers(string RoleName);
		string GetUserRoles(string UserName = null);

		bool RedirectAfterLogin(string UserName, bool ClientCookie = false, int DaysUntilExpiration = 10);
	}
}
