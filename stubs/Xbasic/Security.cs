// STAND-IN for the host's web security system (a sign-in service), which cannot be had here. It keeps
// users, passwords, e-mail addresses, security questions and answers, roles, role members, lock-outs
// and the logged-in user in memory, seeded by nothing but the calls that the security context makes.
// a5ws_* functions answer with a result object, A5WS_* with a bare bool or string.
using System;
using System.Collections.Generic;
using System.Linq;
using A5DotNetReentry;

namespace Xbasic
{
	public static partial class Interpreter
	{
		class WebUser
		{
			public string Name, Password, Email, Question, Answer, Guid = System.Guid.NewGuid().ToString();
			public bool LockedOut;
			public readonly List<string> Roles = new List<string>();
		}

		static readonly Dictionary<string, WebUser> Users = new Dictionary<string, WebUser>(StringComparer.OrdinalIgnoreCase);
		static readonly List<string> Roles = new List<string>();
		static string LoggedInUser = "";
		const int NotFound = 2099, CreateUserFailed = 4101, NoUser = 4102;

		static string Text(object[] Args, int Index)
		{
			return Args.Length > Index ? Convert.ToString(Args[Index]) : "";
		}

		static string[] Lines(string List)
		{
			return List.Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Line => Line.Trim()).ToArray();
		}

		/// <summary>
		/// Runs a call on a named user; a missing one gives a not-found result.
		/// </summary>
		static XBasicValue OnUser(object[] Args, Func<WebUser, XBasicValue> Call)
		{
			lock (Users)
			{
				WebUser User;
				return Users.TryGetValue(Text(Args, 0), out User) ? Call(User) : Result(NotFound, "User " + Text(Args, 0) + " not found");
			}
		}

		static XBasicValue CheckPassword(WebUser User, string Password, Func<XBasicValue> Then)
		{
			if (User.LockedOut) return Result(NoUser, "User " + User.Name + " is locked out");
			return User.Password == Password ? Then() : Result(NoUser, "Wrong password for " + User.Name);
		}

		static XBasicValue TestUsername(string Name)
		{
			return String.IsNullOrWhiteSpace(Name) || Name.Any(char.IsWhiteSpace) ? Result(CreateUserFailed, "Invalid user name '" + Name + "'") : Result(0, "");
		}

		static XBasicValue TestPassword(string Password)
		{
			return String.IsNullOrEmpty(Password) ? Result(CreateUserFailed, "A password is required") : Result(0, "");
		}

		static string NewPassword()
		{
			return System.Guid.NewGuid().ToString("N").Substring(0, 10);
		}

		static XBasicValue LoginResult(WebUser User, string Redirect)
		{
			LoggedInUser = User.Name;
			XBasicValue Value = Result(0, "");
			Value.Members["RedirectURL"] = Redirect;
			return Value;
		}

		static bool ChangeRoles(WebUser User, string RoleNames, bool Add)
		{
			foreach (string Role in Lines(RoleNames))
			{
				if (!Roles.Contains(Role, StringComparer.OrdinalIgnoreCase)) return false;
				User.Roles.RemoveAll(Had => String.Equals(Had, Role, StringComparison.OrdinalIgnoreCase));
				if (Add) User.Roles.Add(Roles.First(Known => String.Equals(Known, Role, StringComparison.OrdinalIgnoreCase)));
			}
			return true;
		}

		static readonly Dictionary<string, Func<object[], object>> SecurityFunctions = new Dictionary<string, Func<object[], object>>(StringComparer.OrdinalIgnoreCase)
		{
			{ "A5WS_SecurityActive", Args => true },
			{ "a5ws_CurrentUser", Args => Result(0, "", LoggedInUser) },
			{ "a5ws_PasswordResetAllowed", Args => Result(0, "", true) },
			{ "a5ws_PasswordRetrievalAllowed", Args => Result(0, "", false) },
			{ "a5ws_RequiresQuestionAndAnswer", Args => Result(0, "", false) },
			{ "a5ws_TestUsername", Args => TestUsername(Text(Args, 0)) },
			{ "a5ws_TestPassword", Args => TestPassword(Text(Args, 0)) },
			{ "a5ws_CreateUser", Args =>
				{
					lock (Users)
					{
						string Name = Text(Args, 0);
						XBasicValue Test = TestUsername(Name);
						if ((bool)Test.Members["Error"]) return Test;
						if (Users.ContainsKey(Name)) return Result(CreateUserFailed, "User " + Name + " already exists");
						Test = TestPassword(Text(Args, 1));
						if ((bool)Test.Members["Error"]) return Test;
						Users[Name] = new WebUser { Name = Name, Password = Text(Args, 1), Email = Text(Args, 2), Question = Text(Args, 3), Answer = Text(Args, 4) };
						return Result(0, "");
					}
				} },
			{ "A5WS_DeleteUser", Args => { lock (Users) return Users.Remove(Text(Args, 0)); } },
			{ "A5WS_WebUser_Exists", Args => { lock (Users) return Users.ContainsKey(Text(Args, 0)); } },
			{ "A5WS_Get_Users", Args => { lock (Users) return String.Join("\r\n", Users.Keys); } },
			{ "a5ws_Get_GUID_From_User", Args => { lock (Users) { WebUser User; return Users.TryGetValue(Text(Args, 0), out User) ? User.Guid : null; } } },
			{ "a5ws_Get_User_From_GUID", Args => { lock (Users) return Users.Values.Where(User => User.Guid == Text(Args, 0)).Select(User => User.Name).FirstOrDefault() ?? ""; } },
			{ "a5ws_GetEMail", Args => OnUser(Args, User => Result(0, "", User.Email)) },
			{ "a5ws_GetPasswordQuestion", Args => OnUser(Args, User => Result(0, "", User.Question)) },
			{ "A5WS_get_security_ques", Args => { lock (Users) return String.Join("\r\n", Users.Values.Select(User => User.Question).Where(Question => Question != "").Distinct()); } },
			{ "a5ws_PasswordHasExpired", Args => OnUser(Args, User => Result(0, "", false)) },
			{ "a5ws_ChangeEmail", Args => OnUser(Args, User => { User.Email = Text(Args, 1); return Result(0, ""); }) },
			{ "a5ws_ChangePassword", Args => OnUser(Args, User => CheckPassword(User, Text(Args, 1), () =>
				{
					XBasicValue Test = TestPassword(Text(Args, 2));
					if (!(bool)Test.Members["Error"]) User.Password = Text(Args, 2);
					return Test;
				})) },
			{ "a5ws_ChangePasswordQuestionAndAnswer", Args => OnUser(Args, User => CheckPassword(User, Text(Args, 1), () => { User.Question = Text(Args, 2); User.Answer = Text(Args, 3); return Result(0, ""); })) },
			{ "a5ws_ResetPassword", Args => OnUser(Args, User =>
				{
					if (User.Answer != "" && !String.Equals(User.Answer, Text(Args, 1), StringComparison.OrdinalIgnoreCase)) return Result(NoUser, "Wrong answer for " + User.Name);
					User.Password = NewPassword();
					return Result(0, "", User.Password);
				}) },
			{ "a5ws_AdministrativeResetPassword", Args => OnUser(Args, User => { User.Password = NewPassword(); return Result(0, "", User.Password); }) },
			{ "A5WS_LockOutUserStatus", Args => { lock (Users) { WebUser User; return Users.TryGetValue(Text(Args, 0), out User) && User.LockedOut; } } },
			{ "A5WS_LockOutUserSet", Args => { lock (Users) { WebUser User; if (!Users.TryGetValue(Text(Args, 0), out User)) return false; User.LockedOut = true; return true; } } },
			{ "A5WS_LockOutUserRelease", Args => { lock (Users) { WebUser User; if (!Users.TryGetValue(Text(Args, 0), out User)) return false; User.LockedOut = false; return true; } } },
			{ "a5ws_ValidateUser", Args => OnUser(Args, User => CheckPassword(User, Text(Args, 1), () => Result(0, ""))) },
			{ "a5ws_LoginUser", Args => OnUser(Args, User => CheckPassword(User, Text(Args, 1), () => LoginResult(User, Text(Args, 2)))) },
			{ "a5ws_RedirectAfterLogin", Args => OnUser(Args, User => User.LockedOut ? Result(NoUser, "User " + User.Name + " is locked out") : LoginResult(User, "")) },
			{ "A5WS_LogoutUser", Args => { lock (Users) { bool Was = LoggedInUser != ""; LoggedInUser = ""; return Was; } } },
			{ "A5WS_Add_Group", Args => { lock (Users) { if (Text(Args, 0) == "" || Roles.Contains(Text(Args, 0), StringComparer.OrdinalIgnoreCase)) return false; Roles.Add(Text(Args, 0)); return true; } } },
			{ "A5WS_Delete_Group", Args =>
				{
					lock (Users)
					{
						if (Roles.RemoveAll(Role => String.Equals(Role, Text(Args, 0), StringComparison.OrdinalIgnoreCase)) == 0) return false;
						foreach (WebUser User in Users.Values) User.Roles.RemoveAll(Role => String.Equals(Role, Text(Args, 0), StringComparison.OrdinalIgnoreCase));
						return true;
					}
				} },
			{ "A5WS_Get_Groups", Args => { lock (Users) return String.Join("\r\n", Roles); } },
			{ "A5WS_Get_Group_Assignments", Args => { lock (Users) return String.Join("\r\n", Users.Values.Where(User => User.Roles.Contains(Text(Args, 0), StringComparer.OrdinalIgnoreCase)).Select(User => User.Name)); } },
			{ "A5WS_Get_User_Assignments", Args => { lock (Users) { WebUser User; return Users.TryGetValue(Text(Args, 0), out User) ? String.Join("\r\n", User.Roles) : ""; } } },
			{ "a5ws_GetUserRoles", Args => OnUser(new object[] { Text(Args, 0) == "" ? LoggedInUser : Text(Args, 0) }, User => Result(0, "", String.Join(",", User.Roles))) },
			{ "a5ws_DefaultRoles", Args => Result(0, "", "") },
			{ "a5ws_AddUserToRoles", Args => OnUser(Args, User => ChangeRoles(User, Text(Args, 1), true) ? Result(0, "") : Result(NotFound, "Unknown role in " + Text(Args, 1))) },
			{ "a5ws_RemoveUserFromRole", Args => OnUser(Args, User => ChangeRoles(User, Text(Args, 1), false) ? Result(0, "") : Result(NotFound, "Unknown role " + Text(Args, 1))) },
			{ "a5ws_RemoveUserFromRoles", Args => OnUser(Args, User => ChangeRoles(User, Text(Args, 1), false) ? Result(0, "") : Result(NotFound, "Unknown role in " + Text(Args, 1))) },
		};
	}
}
