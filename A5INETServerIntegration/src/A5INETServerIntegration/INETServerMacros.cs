/*
 * Supplies Xbasic macro declarations as fixed verbatim text blocks and loads such text into a
 * macro variable frame. Each line in a block has the form "macro <call> as <replacement>", and
 * lines starting with an apostrophe are Xbasic comments. GetMacros joins an empty UI part to the
 * common block. The common, A5 security, IIS security and system getters each return one constant
 * string. LoadMacrosIntoFrame takes any such text and evaluates it in a short-lived XBasicSession
 * against the frame's "Macros" member. It reports a non-empty reply from the evaluator as error
 * 30060 on a CallResult. The class keeps no state, so the only ordering is that callers build and
 * combine the text before loading it.
 */
using System;
using System.Windows.Forms;
using A5DotNetReentry;
using WelsaRex;
using System.Reflection;
using System.Web;

namespace A5INETServerIntegration
{
	/// <summary>
	/// Static-only container with no fields. Every getter builds its string from a literal on each
	/// call, so calls never affect one another and may run in any order.
	/// </summary>
	public class INETServerMacros
	{
		/// <summary>
		/// Returns the macro text used for general loading. Because the UI part is empty, the
		/// result is exactly what GetCommonMacros returns. The security and system blocks are not
		/// included here, so a caller that wants them has to append GetA5SecurityMacros,
		/// GetIISSecurityMacros or GetSystemMacros itself before passing the text to
		/// LoadMacrosIntoFrame.
		/// </summary>
		public static string GetMacros()
		{
			// Empty string, so it adds nothing to the result. Anything placed here ends up in
			// front of the common declarations in the returned text.
			string uiMacros = "";
			string commonMacros = GetCommonMacros();

			// Plain concatenation with no separator. The common block's verbatim literal begins
			// with a line break right after the opening quote, so its first declaration still
			// starts on a new line even if uiMacros does not end with one.
			return uiMacros + commonMacros;
		}

		/// <summary>
		/// Declares replacements for calls that a web server context cannot honour in their desktop
		/// form. They fall into four groups: redirects that add server objects such as Request,
		/// Session, Response, ServerSetting or local_variables(); error_generate calls with a
		/// numbered error text; not_valid calls carrying the original call's name; and noop() for
		/// window and UI calls. Most dotted calls are declared twice, with and without a leading
		/// colon, so both spellings are mapped. Overloads are declared one entry per argument
		/// count.
		/// </summary>
		public static string GetCommonMacros ()
		{
			//return the A5 macro declarations to be used in room templates, appliance templates, user-defined data dictionary macros, the builders, etc.
			string macros = @"
			
			'macros that fake objects - these need to go away
			macro Server.ClearAEXCache()			as __hidden__Server.ClearAEXCache(Response)

			'functionality removed in V11 that should return specific errors
			macro a5w_load_aex(a)					as error_generate(error_text_get(30020))
			macro a5w_unload_aex(a)					as error_generate(error_text_get(30021))
			macro a5_count_websessions()			as error_generate(error_text_get(30021))
			macro Application.Path()				as error_generate(error_text_get(30030))
			macro Server.ClearA5ICache()			as error_generate(error_text_get(30040))
			macro Server.ClearGzipCache()			as error_generate(error_text_get(30041))
			macro Server.Reset()					as error_generate(error_text_get(30042))

			macro a5w_load_component(a)				as a5_loadwebcomponent(a,a5_default_path)
			macro a5w_run_Component(a)				as a5w_run_component(a,Request,Session,Response,ServerSetting,local_variables())

			macro table.open(a)						as table.local_open(a)
			macro table.open(a,b)					as table.local_open(a,b)
			macro table.open(a,b,c)					as table.local_open(a,b,c)
			macro table.open(a,b,c,d)				as table.local_open(a,b,c,d)

			macro httpd_server_restart()			as not_valid(""httpd_server_restart()"")
			macro httpd_server_start()				as not_valid(""httpd_server_start()"")
			macro httpd_server_stop()				as not_valid(""httpd_server_stop()"")
			macro httpd_server_toggle()				as not_valid(""httpd_server_toggle()"")
			
			'httpd_settings_get() is a security risk, particularly in a shared hosting environment
			macro httpd_settings_get()				as not_valid(""httpd_settings_get()"")
			macro httpd_settings_get(a)				as not_valid(""httpd_settings_get()"")

			'general-purpose macros
			macro a5.browse_enum()					as not_valid(""a5.browse_enum()"")
			macro :a5.browse_enum()					as not_valid(""a5.browse_enum()"")
			macro a5.browse_enum(a)					as not_valid(""a5.browse_enum()"")
			macro :a5.browse_enum(a)				as not_valid(""a5.browse_enum()"")
			macro a5.close()						as noop()
			macro :a5.close()						as noop()
			macro a5.close(a)						as noop(a)
			macro :a5.close(a)						as noop(a)
			macro a5.copy_enum()					as not_valid(""a5.copy_enum()"")
			macro :a5.copy_enum()					as not_valid(""a5.copy_enum()"")
			macro a5.copy_enum(a)					as not_valid(""a5.copy_enum()"")
			macro :a5.copy_enum(a)					as not_valid(""a5.copy_enum()"")
			macro a5.export_enum()					as not_valid(""a5.export_enum()"")
			macro :a5.export_enum()					as not_valid(""a5.export_enum()"")
			macro a5.export_enum(a)					as not_valid(""a5.export_enum()"")
			macro :a5.export_enum(a)				as not_valid(""a5.export_enum()"")
			macro a5.form_enum()					as not_valid(""a5.form_enum()"")
			macro :a5.form_enum()					as not_valid(""a5.form_enum()"")
			macro a5.form_enum(a)					as not_valid(""a5.form_enum()"")
			macro :a5.form_enum(a)					as not_valid(""a5.form_enum()"")
			macro a5.hide()							as noop()
			macro :a5.hide()						as noop()
			macro a5.import_enum()					as not_valid(""a5.import_enum()"")
			macro :a5.import_enum()					as not_valid(""a5.import_enum()"")
			macro a5.import_enum(a)					as not_valid(""a5.import_enum()"")
			macro :a5.import_enum(a)				as not_valid(""a5.import_enum()"")
			macro a5.join_enum()					as not_valid(""a5.join_enum()"")
			macro :a5.join_enum()					as not_valid(""a5.join_enum()"")
			macro a5.join_enum(a)					as not_valid(""a5.join_enum()"")
			macro :a5.join_enum(a)					as not_valid(""a5.join_enum()"")
			macro a5.label_enum()					as not_valid(""a5.label_enum()"")
			macro :a5.label_enum()					as not_valid(""a5.label_enum()"")
			macro a5.label_enum(a)					as not_valid(""a5.label_enum()"")
			macro :a5.label_enum(a)					as not_valid(""a5.label_enum()"")
			macro a5.letter_enum()					as not_valid(""a5.letter_enum()"")
			macro :a5.letter_enum()					as not_valid(""a5.letter_enum()"")
			macro a5.letter_enum(a)					as not_valid(""a5.letter_enum()"")
			macro :a5.letter_enum(a)				as not_valid(""a5.letter_enum()"")
			macro a5.location_enum()				as not_valid(""a5.location_enum()"")
			macro :a5.location_enum()				as not_valid(""a5.location_enum()"")
			macro a5.location_enum(a)				as not_valid(""a5.location_enum()"")
			macro :a5.location_enum(a)				as not_valid(""a5.location_enum()"")
			macro a5.Maximize()						as noop()
			macro :a5.Maximize()					as noop()
			macro a5.Minimize()						as noop()
			macro :a5.Minimize()					as noop()
			macro a5.Query_Enum(a)					as not_valid(""a5.query_enum()"")
			macro :a5.Query_Enum(a)					as not_valid(""a5.query_enum()"")
			macro a5.Restore()						as noop()
			macro :a5.Restore()						as noop()
			macro a5.show()							as noop()
			macro :a5.show()						as noop()
			macro a5.Table_Enum()					as not_valid(""a5.table_enum()"")
			macro :a5.Table_Enum()					as not_valid(""a5.table_enum()"")
			macro a5.Table_Enum(a)					as not_valid(""a5.table_enum()"")
			macro :a5.Table_Enum(a)					as not_valid(""a5.table_enum()"")
			macro a5.Table_Enum(a,b)				as not_valid(""a5.table_enum()"")
			macro :a5.Table_Enum(a,b)				as not_valid(""a5.table_enum()"")
			'
			macro a5_show_variable(a)				as not_valid(""a5_show_variable()"")
			macro a5_show_variable(a,b)				as not_valid(""a5_show_variable()"")
			macro showvar(a)						as not_valid(""showvar()"")
			macro showvar(a,b)						as not_valid(""showvar()"")
			'
			macro a5_table_enum_actual()			as not_valid(""a5_table_enum_actual()"")
			macro a5_table_enum_actual(a)			as not_valid(""a5_table_enum_actual()"")
			'
			macro controlpanel.show()				as noop()
			macro :controlpanel.show()				as noop()
			'
			macro label.saveas(a)					as not_valid(""label.saveas() without a specified filename"")
			macro :label.saveas(a)					as not_valid(""label.saveas() without a specified filename"")
			macro label.saveas(a,b)					as not_valid(""label.saveas() without a specified filename"")
			macro :label.saveas(a,b)				as not_valid(""label.saveas() without a specified filename"")
			macro label.saveas(a,b,c)				as not_valid(""label.saveas() without a specified filename"")
			macro :label.saveas(a,b,c)				as not_valid(""label.saveas() without a specified filename"")
			macro label.saveas(a,b,c,d)				as not_valid(""label.saveas() without a specified filename"")
			macro :label.saveas(a,b,c,d)			as not_valid(""label.saveas() without a specified filename"")
			macro label.saveas(a,b,c,d,e)			as a5w_label_saveas(a,b,c,d,e,global_variables())
			macro :label.saveas(a,b,c,d,e)			as a5w_label_saveas(a,b,c,d,e,global_variables())
			macro label.saveas(a,b,c,d,e,f)			as a5w_label_saveas(a,b,c,d,e,global_variables())
			macro :label.saveas(a,b,c,d,e,f)		as a5w_label_saveas(a,b,c,d,e,global_variables())
			macro label.saveas(a,b,c,d,e,f,g)		as a5w_label_saveas(a,b,c,d,e,global_variables(),g)
			macro :label.saveas(a,b,c,d,e,f,g)		as a5w_label_saveas(a,b,c,d,e,global_variables(),g)
			macro label.saveas(a,b,c,d,e,f,g,h)		as a5w_label_saveas(a,b,c,d,e,global_variables(),g,h)
			macro :label.saveas(a,b,c,d,e,f,g,h)	as a5w_label_saveas(a,b,c,d,e,global_variables(),g,h)
			macro label.saveas(a,b,c,d,e,f,g,h,i)	as a5w_label_saveas(a,b,c,d,e,global_variables(),g,h,i)
			macro :label.saveas(a,b,c,d,e,f,g,h,i)	as a5w_label_saveas(a,b,c,d,e,global_variables(),g,h,i)
			'
			macro letter.saveas(a)					as not_valid(""letter.saveas() without a specified filename"")
			macro :letter.saveas(a)					as not_valid(""letter.saveas() without a specified filename"")
			macro letter.saveas(a,b)				as not_valid(""letter.saveas() without a specified filename"")
			macro :letter.saveas(a,b)				as not_valid(""letter.saveas() without a specified filename"")
			macro letter.saveas(a,b,c)				as not_valid(""letter.saveas() without a specified filename"")
			macro :letter.saveas(a,b,c)				as not_valid(""letter.saveas() without a specified filename"")
			macro letter.saveas(a,b,c,d)			as not_valid(""letter.saveas() without a specified filename"")
			macro :letter.saveas(a,b,c,d)			as not_valid(""letter.saveas() without a specified filename"")
			macro letter.saveas(a,b,c,d,e)			as a5w_letter_saveas(a,b,c,d,e,global_variables())
			macro :letter.saveas(a,b,c,d,e)			as a5w_letter_saveas(a,b,c,d,e,global_variables())
			macro letter.saveas(a,b,c,d,e,f)		as a5w_letter_saveas(a,b,c,d,e,global_variables())
			macro :letter.saveas(a,b,c,d,e,f)		as a5w_letter_saveas(a,b,c,d,e,global_variables())
			macro letter.saveas(a,b,c,d,e,f,g)		as a5w_letter_saveas(a,b,c,d,e,global_variables(),g)
			macro :letter.saveas(a,b,c,d,e,f,g)		as a5w_letter_saveas(a,b,c,d,e,global_variables(),g)
			macro letter.saveas(a,b,c,d,e,f,g,h)	as a5w_letter_saveas(a,b,c,d,e,global_variables(),g,h)
			macro :letter.saveas(a,b,c,d,e,f,g,h)	as a5w_letter_saveas(a,b,c,d,e,global_variables(),g,h)
			macro letter.saveas(a,b,c,d,e,f,g,h,i)	as a5w_letter_saveas(a,b,c,d,e,global_variables(),g,h,i)
			macro :letter.saveas(a,b,c,d,e,f,g,h,i)	as a5w_letter_saveas(a,b,c,d,e,global_variables(),g,h,i)
			'
			macro report.saveas(a)					as not_valid(""report.saveas() without a specified filename"")
			macro :report.saveas(a)					as not_valid(""report.saveas() without a specified filename"")
			macro report.saveas(a,b)				as not_valid(""report.saveas() without a specified filename"")
			macro :report.saveas(a,b)				as not_valid(""report.saveas() without a specified filename"")
			macro report.saveas(a,b,c)				as not_valid(""report.saveas() without a specified filename"")
			macro :report.saveas(a,b,c)				as not_valid(""report.saveas() without a specified filename"")
			macro report.saveas(a,b,c,d)			as not_valid(""report.saveas() without a specified filename"")
			macro :report.saveas(a,b,c,d)			as not_valid(""report.saveas() without a specified filename"")
			macro report.saveas(a,b,c,d,e)			as a5w_report_saveas(a,b,c,d,e,global_variables())
			macro :report.saveas(a,b,c,d,e)			as a5w_report_saveas(a,b,c,d,e,global_variables())
			macro report.saveas(a,b,c,d,e,f)		as a5w_report_saveas(a,b,c,d,e,global_variables())
			macro :report.saveas(a,b,c,d,e,f)		as a5w_report_saveas(a,b,c,d,e,global_variables())
			macro report.saveas(a,b,c,d,e,f,g)		as a5w_report_saveas(a,b,c,d,e,global_variables(),g)
			macro :report.saveas(a,b,c,d,e,f,g)		as a5w_report_saveas(a,b,c,d,e,global_variables(),g)
			macro report.saveas(a,b,c,d,e,f,g,h)	as a5w_report_saveas(a,b,c,d,e,global_variables(),g,h)
			macro :report.saveas(a,b,c,d,e,f,g,h)	as a5w_report_saveas(a,b,c,d,e,global_variables(),g,h)
			macro report.saveas(a,b,c,d,e,f,g,h,i)	as a5w_report_saveas(a,b,c,d,e,global_variables(),g,h,i)
			macro :report.saveas(a,b,c,d,e,f,g,h,i)	as a5w_report_saveas(a,b,c,d,e,global_variables(),g,h,i)
			'
			macro statusbar.hide()					as noop()
			macro :statusbar.hide()					as noop()
			macro statusbar.isvisible()				as not_valid(""statusbar.isvisible()"")
			macro :statusbar.isvisible()			as not_valid(""statusbar.isvisible()"")
			macro statusbar.maximize()				as noop()
			macro :statusbar.maximize()				as noop()
			macro statusbar.minimize()				as noop()
			macro :statusbar.minimize()				as noop()
			macro statusbar.restore()				as noop()
			macro :statusbar.restore()				as noop()
			macro statusbar.show()					as noop()
			macro :statusbar.show()					as noop()
			'
			macro sys_focus_put()					as not_valid(""sys_focus_put()"")
			macro sys_id_hide()						as not_valid(""sys_id_hide()"")
			macro sys_id_hide(a)					as not_valid(""sys_id_hide()"")
			macro sys_id_maximize()					as not_valid(""sys_id_maximize()"")
			macro sys_id_maximize(a)				as not_valid(""sys_id_maximize()"")
			macro sys_id_minimize()					as not_valid(""sys_id_minimize()"")
			macro sys_id_minimize(a)				as not_valid(""sys_id_minimize()"")
			macro sys_id_move(a,b,c)				as not_valid(""sys_id_move()"")
			macro sys_id_restore()					as not_valid(""sys_id_restore()"")
			macro sys_id_restore(a)					as not_valid(""sys_id_restore()"")
			macro sys_id_show()						as not_valid(""sys_id_show()"")
			macro sys_id_show(a)					as not_valid(""sys_id_show()"")
			macro sys_id_size_get(a)				as not_valid(""sys_id_size_get()"")
			macro sys_id_size_get(a,b)				as not_valid(""sys_id_size_get()"")
			macro sys_resolve_url(a)				as not_valid(""sys_resolve_url()"")
			'
			macro ui_prompt_new_table()				as not_valid(""ui_prompt_new_table()"") 
			macro ui_shape_destroy()				as not_valid(""ui_shape_destroy()"")
";
			// Returns the literal unchanged. Being a verbatim string, it keeps the tabs and line
			// breaks, and each doubled quote becomes one double quote in the text. So not_valid
			// receives a quoted argument such as "httpd_server_restart()".
			return macros;
		}

		/// <summary>
		/// Maps the a5ws_ security calls onto same-named functions that take extra server objects.
		/// The extra objects are Request in most entries, plus Session and Response for login,
		/// logout and logged-in values. Omitted arguments get defaults. For example,
		/// a5ws_get_groups() and a5ws_get_groups(a) both become a5ws_get_groups(Request,.t.); only
		/// the two-argument form forwards the caller's b, and a is never forwarded.
		/// a5ws_login_user(a,b) passes an empty string as the third argument.
		/// a5ws_lockoutuserset(a) supplies a date in year 9999 through ctodt as the lock end.
		/// </summary>
		public static string GetA5SecurityMacros ()
		{
			//return the A5 macro declarations to be used in room templates, appliance templates, user-defined data dictionary macros, the builders, etc.
			string securityMacros = @" 
			macro a5ws_add_group(a)					as a5ws_add_group(a,Request)
			macro a5ws_delete_group(a,b)			as a5ws_delete_group(a,b,Request)
			macro a5ws_delete_user(a)				as a5ws_delete_user(a,Request)
			macro a5ws_get_group_assignments(a)		as a5ws_get_group_assignments(a,Request,.t.)
			macro a5ws_get_group_assignments(a,b)	as a5ws_get_group_assignments(a,Request,.t.)
			macro a5ws_get_group_assignments(a,b,c)	as a5ws_get_group_assignments(a,Request,c)
			macro a5ws_get_groups()					as a5ws_get_groups(Request,.t.)
			macro a5ws_get_groups(a)				as a5ws_get_groups(Request,.t.)
			macro a5ws_get_groups(a,b)				as a5ws_get_groups(Request,b)
			macro a5ws_get_guid_from_group(a)		as a5ws_get_guid_from_group(a,Request)
			macro a5ws_get_guid_from_ulink(a)		as if(.t., ""</t>, "")
			macro a5ws_get_guid_from_user(a)		as a5ws_get_guid_from_user(a,Request)
			macro a5ws_get_page_list()				as a5ws_get_page_list(Request)
			macro a5ws_get_security_ques()			as a5ws_get_security_ques(Request)
			macro a5ws_get_user_assignments(a)		as a5ws_get_user_assignments(a,Request)
			macro a5ws_get_user_from_guid(a)		as a5ws_get_user_from_guid(a,Request)
			macro a5ws_get_user_values(a)			as a5ws_get_user_values(a,Request)
			macro a5ws_get_user_values(a,b)			as a5ws_get_webuser_values(a,b,b)
			macro a5ws_get_users()					as a5ws_get_users(Request,.t.)
			macro a5ws_get_users(a)					as a5ws_get_users(Request,.t.)
			macro a5ws_get_users(a,b)				as a5ws_get_users(Request,b)
			macro a5ws_lockoutuserrelease(a)		as a5ws_lockoutuserrelease(a,Request)
			macro a5ws_lockoutuserset(a)			as a5ws_lockoutuserset(a,ctodt(""01/01/9999 00:00:00 00 pm""),Request)
			macro a5ws_lockoutuserset(a,b)			as a5ws_lockoutuserset(a,b,Request)
			macro a5ws_lockoutuserstatus(a)			as a5ws_lockoutuserstatus(a,Request)
			macro a5ws_login_user(a,b)				as a5ws_login_user(a,b,"""",Request,Session,Response)
			macro a5ws_login_user(a,b,c)			as a5ws_login_user(a,b,c,Request,Session,Response)
			macro a5ws_logged_in_user_values(a)		as a5ws_logged_in_user_values(a,Request,Session)
			macro a5ws_logged_in_user_values(a,b)	as a5ws_logged_in_user_values(a,Request,Session)
			macro a5ws_logoutuser()					as a5ws_logoutuser(Session,Request,Response)
			macro a5ws_logoutuser(a)				as a5ws_logoutuser(Session,Request,Response)
			macro a5ws_logoutuser(a,b)				as a5ws_logoutuser(Session,Request,Response)
			macro a5ws_save_user_values(a)			as a5ws_save_webuser_values(a,Request)
			macro a5ws_save_user_values(a,b)		as a5ws_save_webuser_values(a,b,b)
			macro a5ws_securityactive()				as a5ws_securityactive(Request)
			macro a5ws_user_file_field_list()		as a5ws_user_file_field_list("""",Request)
			macro a5ws_user_file_field_list(a)		as a5ws_user_file_field_list(a,Request)
			macro a5ws_Get_WebUser_Values(a)		as a5ws_Get_WebUser_Values(a,Request,Request)
			macro a5ws_Get_WebUser_Values(a,b)		as a5ws_Get_WebUser_Values(a,b,Request)
			macro a5ws_Save_WebUser_Values(a)		as a5ws_Save_WebUser_Values(a,Request,Request)
			macro a5ws_Save_WebUser_Values(a,b)		as a5ws_Save_WebUser_Values(a,b,Request)
			macro a5ws_Validate_WebUser_Values(a)	as a5ws_Validate_WebUser_Values(a,Request,Request)
			macro a5ws_Validate_WebUser_Values(a,b)	as a5ws_Validate_WebUser_Values(a,b,Request)
			macro a5ws_WebUser_Exists(a)			as a5ws_WebUser_Exists(a,Request)
";
			// Returns the constant block. Nothing here checks whether the named target functions
			// exist; that only shows up when the text is evaluated.
			return securityMacros;
		}
		/// <summary>
		/// An alternative security block that declares many of the same a5ws_ signatures as
		/// GetA5SecurityMacros but routes them to members of Context.Security. Examples are
		/// CreateRole, GetRoleUsers, LockOutUser, UnlockUser, Logout and UserExists. The trailing
		/// apostrophe comments record the Request-based call each entry stands in for. Arguments
		/// kept for call compatibility are dropped: a5ws_delete_group(a,b) and
		/// a5ws_lockoutuserset(a,b) ignore b, and every a5ws_logoutuser arity calls Logout(). It
		/// also adds user creation, validation, e-mail, password-question and password-change
		/// macros not found in the A5 block. Which of the two blocks a caller loads decides where
		/// these a5ws_ calls end up.
		/// </summary>
		public static string GetIISSecurityMacros()
		{
			//return the A5 macro declarations to be used in room templates, appliance templates, user-defined data dictionary macros, the builders, etc.
			string securityMacros = @" 
			'Sam's security functions
			macro a5ws_CreateUser(u, p, e, q, a, r)	as a5_WebIISCreateUser(Context.Security, u, p, e, q, a)
			macro a5ws_CreateUser(u, p, e, q, a)	as a5_WebIISCreateUser(Context.Security, u, p, e, q, a)
			macro a5ws_CreateUser(u, p, e, q)		as a5_WebIISCreateUser(Context.Security, u, p, e, q, """")
			macro a5ws_CreateUser(u, p, e)			as a5_WebIISCreateUser(Context.Security, u, p, e)
			macro a5ws_CreateUser(u, p)				as a5_WebIISCreateUser(Context.Security, u, p)
			macro a5ws_ValidateUser(u, p)			as Context.Security.ValidateUser(u, p)
			macro a5ws_GetEMail(u)					as Context.Security.GetEMail(u)
			macro a5ws_GetEMail()					as Context.Security.GetEMail()
			macro a5ws_GetPasswordQuestion(u)		as Context.Security.GetPasswordQuestion(u)
			macro a5ws_GetPasswordQuestion()		as Context.Security.GetPasswordQuestion()
			macro a5ws_ChangePassword(u, o, n)		as Context.Security.ChangePassword(u, o, n)
			macro a5ws_GetCurrentUser()				as if(.t., Context.Security.CurrentUser, Context.Security.CurrentUser)
			macro a5ws_CurrentUserRoles()			as Context.Security.GetUserRoles()

			macro a5ws_add_group(a)					as Context.Security.CreateRole(a)				' a5ws_add_group(a, request)
			macro a5ws_delete_group(a,b)			as Context.Security.DeleteRole(a)				' a5ws_delete_group(a,b,request)
			macro a5ws_delete_user(a)				as Context.Security.DeleteUser(a)				' a5ws_delete_user(a,request)
			macro a5ws_get_group_assignments(a)		as Context.Security.GetRoleUsers(a)				' a5ws_get_group_assignments(a,request,.t.)
			macro a5ws_get_group_assignments(a,b)	as Context.Security.GetRoleUsers(a)				' a5ws_get_group_assignments(a,request,.t.)
			macro a5ws_get_group_assignments(a,b,c)	as Context.Security.GetRoleUsers(a)				' a5ws_get_group_assignments(a,request,c)
			macro a5ws_get_groups()					as Context.Security.GetRoles()					' a5ws_get_groups(request,.t.)
			macro a5ws_get_groups(a)				as Context.Security.GetRoles()					' a5ws_get_groups(request,.t.)
			macro a5ws_get_groups(a,b)				as Context.Security.GetRoles()					' a5ws_get_groups(request,b)
			macro a5ws_get_guid_from_ulink(a)		as if(.t., ""</t>, "")							' a5ws_get_guid_from_ulink(a,request)
			macro a5ws_get_page_list()				as a5ws_get_page_list(request)
			macro a5ws_get_security_ques()			as Context.Security.SecurityQuestionList
			macro a5ws_get_user_assignments(a)		as Context.Security.GetUserRoles(a)				' a5ws_get_user_assignments(a,request)
			macro a5ws_get_user_values(a)			as a5ws_get_user_values(a,request)
			macro a5ws_get_users()					as Context.Security.GetUsers()					' a5ws_get_users(request,.t.)
			macro a5ws_get_users(a)					as Context.Security.GetUsers()					' a5ws_get_users(request,.t.)
			macro a5ws_get_users(a,b)				as Context.Security.GetUsers()					' a5ws_get_users(request,b)
			macro a5ws_lockoutuserrelease(a)		as Context.Security.UnlockUser(a)				' a5ws_lockoutuserrelease(a,request)
			macro a5ws_lockoutuserset(a)			as Context.Security.LockOutUser(a)				' a5ws_lockoutuserset(a,ctodt(""01/01/9999 00:00:00 00 pm""),request)
			macro a5ws_lockoutuserset(a,b)			as Context.Security.LockOutUser(a)				' a5ws_lockoutuserset(a,b,request) b = Until
			macro a5ws_lockoutuserstatus(a)			as Context.Security.UserIsLockedOut(a)			' a5ws_lockoutuserstatus(a,request)
			macro a5ws_logged_in_user_values(a)		as a5ws_logged_in_user_values(a,request,session)
			macro a5ws_logged_in_user_values(a,b)	as a5ws_logged_in_user_values(a,request,session)
			macro a5ws_logoutuser()					as Context.Security.Logout()					' a5ws_logoutuser()
			macro a5ws_logoutuser(a)				as Context.Security.Logout()					' a5ws_logoutuser(session)
			macro a5ws_logoutuser(a,b)				as Context.Security.Logout()					' a5ws_logoutuser(session,request)
			macro a5ws_logoutuser(a,b,c)			as Context.Security.Logout()					' a5ws_logoutuser(session,request,response)
			macro a5ws_save_user_values(a)			as a5ws_save_user_values(a,request)
			macro a5ws_securityactive()				as if(Context.Security.IsActive,.t.,.f.)		' a5ws_securityactive()
			macro a5ws_securityactive(a)			as if(Context.Security.IsActive,.t.,.f.)		' a5ws_securityactive(request)
			macro a5ws_user_file_field_list()		as a5ws_user_file_field_list("""",request)
			macro a5ws_user_file_field_list(a)		as a5ws_user_file_field_list(a,request)
			macro a5ws_Get_WebUser_Values(a)		as a5ws_Get_WebUser_Values(a,Request,Request)
			macro a5ws_Get_WebUser_Values(a,b)		as a5ws_Get_WebUser_Values(a,b,Request)
			macro a5ws_Save_WebUser_Values(a)		as a5ws_Save_WebUser_Values(a,Request,Request)
			macro a5ws_Save_WebUser_Values(a,b)		as a5ws_Save_WebUser_Values(a,b,Request)
			macro a5ws_Validate_WebUser_Values(a)	as a5ws_Validate_WebUser_Values(a,Request,Request)
			macro a5ws_Validate_WebUser_Values(a,b)	as a5ws_Validate_WebUser_Values(a,b,Request)
			macro a5ws_WebUser_Exists(a)			as Context.Security.UserExists(a)				' as a5ws_WebUser_Exists(a,Request)
";
			// Returns the constant block. Some entries, such as a5ws_get_page_list and the
			// WebUser_Values family, still call the Request-based functions, so this text is not
			// fully independent of them.
			return securityMacros;
		}
		/// <summary>
		/// Declares "macro system" entries, each preceded by PROTOTYPE, DESCRIPTION and LIMITATIONS
		/// comment lines. Most record-selection macros share one shape. The two-argument form tests
		/// a5_is_multi_expression(filter) and, if true, wraps the list in is_fetch_state_in;
		/// otherwise it uses is_recno_in. The list comes from table.pending_query_order(). The
		/// one-argument form passes an empty filter and always uses is_recno_in. The bottom
		/// variants reuse the top lists with the count negated; for example, bottom_records(10)
		/// expands to is_recno_in(top_records_list(table.pending_query_order(),-10,"")).
		/// </summary>
		public static string GetSystemMacros()
		{
			//return the A5 system macro declarations to be used in user-defined data dictionary macros
			string systemMacros = @"
'Date Created: 05/09/2001 04:30:02 45 pm
'Last Updated: 21-Jul-2006 01:29:09 PM
'Created By  : Alex Morgan
'Updated By  : Alex

'PROTOTYPE:C evaluate_string(string as c[,variableFrame as p])
'DESCRIPTION:Replaces all variables/expressions in a string with their actual values. Variables/expressions are enclosed in { }. Use \{ or \} to escape the soft brace character.
'LIMITATIONS:I
macro system evaluate_string(string) as a5_evaluate_string(string,local_variables())
macro system evaluate_string(string,ptr) as a5_evaluate_string(string,ptr)

'PROTOTYPE:L top_records(count as n[,filter as c])
'DESCRIPTION:Return the top  'count' records for a given sort order. 
'LIMITATIONS:I
macro system top_records(count,filter) as iif(a5_is_multi_expression(filter),is_fetch_state_in(top_records_list(table.pending_query_order(),count,filter)),is_recno_in(top_records_list(table.pending_query_order(),count,filter)))
macro system top_records(count) as is_recno_in(top_records_list(table.pending_query_order(),count,""""))

'PROTOTYPE:L bottom_records(count as n[,filter as c])
'DESCRIPTION:Return the bottom  'count' records for a given sort order. 
'LIMITATIONS:I
macro system bottom_records(count,filter) as iif(a5_is_multi_expression(filter),is_fetch_state_in(top_records_list(table.pending_query_order(),-count,filter)),is_recno_in(top_records_list(table.pending_query_order(),-count,filter)))
macro system bottom_records(count) as is_recno_in(top_records_list(table.pending_query_order(),-count,""""))

'PROTOTYPE:L sample_records(sample as n[,filter as c])
'DESCRIPTION:Select every Nth record in the table in the current sort order.
'LIMITATIONS:I
macro system sample_records(count,filter) as iif(a5_is_multi_expression(filter),is_fetch_state_in(every_record_list(table.pending_query_order(),count,filter)),is_recno_in(every_record_list(table.pending_query_order(),count,filter)))
macro system sample_records(count) as is_recno_in(every_record_list(table.pending_query_order(),count,""""))

'PROTOTYPE:L top_percent_records(percent as n[,filter as c])
'DESCRIPTION:Return the top N percent of records for a given sort order. 
'LIMITATIONS:I
macro system top_percent_records(percent,filter) as iif(a5_is_multi_expression(filter),is_fetch_state_in(top_records_pct_list(table.pending_query_order(),percent,filter)),is_recno_in(top_records_pct_list(table.pending_query_order(),percent,filter)))
macro system top_percent_records(percent) as is_recno_in(top_records_pct_list(table.pending_query_order(),percent,""""))

'PROTOTYPE:L bottom_percent_records(percent as n[,filter as c])
'DESCRIPTION:Return the bottom N percent of records for a given sort order. 
'LIMITATIONS:I
macro system bottom_percent_records(percent,filter) as iif(a5_is_multi_expression(filter),is_fetch_state_in(top_records_pct_list(table.pending_query_order(),-percent,filter)),is_recno_in(top_records_pct_list(table.pending_query_order(),-percent,filter)))
macro system bottom_percent_records(percent) as is_recno_in(top_records_pct_list(table.pending_query_order(),-percent,""""))

'PROTOTYPE:L random_records(count as n[,filter as c])
'DESCRIPTION:Return 'count' random records. 
'LIMITATIONS:I
macro system random_records(count,filter) as iif(a5_is_multi_expression(filter),is_fetch_state_in(random_record_list(count,filter)),is_recno_in(random_record_list(count,filter)))
macro system random_records(count) as is_recno_in(random_record_list(count,""""))

'PROTOTYPE:L random_percent_records(percent as n[,filter as c])
'DESCRIPTION:Return percent of the records, selected at random. 
'LIMITATIONS:I
macro system random_percent_records(percent,filter) as iif(a5_is_multi_expression(filter),is_fetch_state_in(random_pct_record_list(percent,filter)),is_recno_in(random_pct_record_list(percent,filter)))
macro system random_percent_records(percent) as is_recno_in(random_pct_record_list(percent,""""))

'PROTOTYPE:L current_filter_expn()
'DESCRIPTION:Returns the current filter expression.
'LIMITATIONS:I
macro system current_filter_expn() as iif(table.current().index_primary_get().filter_get()="""","".t."",table.current().index_primary_get().filter_get())

'PROTOTYPE:L current_order_expn()
'DESCRIPTION:Returns the current order expression.
'LIMITATIONS:I
macro system current_order_expn() as iif(table.current().index_primary_get().order_get()=""recno()"","""",table.current().index_primary_get().order_get())

'PROTOTYPE:L current_record_number()
'DESCRIPTION:Returns the current record number.
'LIMITATIONS:I
macro system current_record_number() as table.current().recno()

'PROTOTYPE:L current_highlighted_number()
'DESCRIPTION:Returns the record numbers of the currently highlighted records in a browse.
'LIMITATIONS:I
macro system current_highlighted_records() as ""is_recno_in(""+quote(stritran(topparent.Selected_Records(.t.),crlf(),"" ""))+"")""

'PROTOTYPE:L crosslevel(filter)
'DESCRIPTION:Returns the record numbers of the parent level tables for records found when querying a set with one-many links.
'LIMITATIONS:I
macro system crosslevel(filter) as is_recno_in(crosslevel_record_list(filter))
";
			// Returns the constant block, including its header comment lines. Those lines start
			// with an apostrophe and are therefore Xbasic comments.
			return systemMacros;
		}

		/// <summary>
		/// Evaluates a block of macro declarations, such as one returned by the getters above,
		/// against the "Macros" member of VariableFrames. VariableFrames must not be null and must
		/// expose that member. On success the returned CallResult keeps the constructor's zeros and
		/// nulls. If the evaluator replies with non-empty text, the result carries code 30060 and
		/// that text. An exception thrown by the session is not caught here and reaches the caller.
		/// </summary>
		public static CallResult LoadMacrosIntoFrame(XBasicObject VariableFrames, string MacroDefinitions)
		{
			// The starting value is the success result: only the failure branch below changes it,
			// so a caller can treat code 0 as a successful load.
			var result = new CallResult(0, null, 0, null, 0, null);
			// Declared dynamic because Invoke's reply is used as-is and cast to string only
			// afterwards. It stays null if Invoke throws, but then the method exits through the
			// exception before the check runs.
			dynamic returnMessage = null;
			// A fresh session is opened for every load and disposed when the using block ends,
			// including when Invoke throws. Only the frame object passed in outlives the call, so
			// it is the one place the loaded declarations can be reached afterwards.
			using (var XBasic = new XBasicSession(-1, true))
			{
				// Passes the whole declaration text in one call, with the frame's Macros member as
				// the evaluation target. A failure anywhere in the text therefore comes back as a
				// single reply, not per declaration.
				returnMessage = XBasic.Invoke("evaluate_with", MacroDefinitions, VariableFrames.GetMember("Macros"));
			}
			// Null and empty replies both count as success. The cast runs on a dynamic value at
			// run time, so a reply that is neither null nor a string makes the cast throw rather
			// than fall through to success.
			if (!String.IsNullOrEmpty((string)returnMessage))
			{
				// Fixed code for a failed macro load. The evaluator's message tells which
				// declaration or error caused it.
				result.Code = 30060;
				// Text gets the evaluator's message so callers that only show the error text still
				// see why the load failed.
				result.Text = (string)returnMessage;
				// ReturnDataValue holds the same reply object, so callers reading either field get
				// the same message.
				result.ReturnDataValue = returnMessage;				
			}
			// Returns the success or failure result. The session has already been disposed at this
			// point, whichever branch was taken.
			return result;
		}
	}
}
