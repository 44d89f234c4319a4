namespace Morph.Properties
{
	/// <summary>
	/// Texts of the Microsoft Dataverse connector editor, in the resource set (Resources.resx; each text read off its
	/// name), where the editor's Localize(nameof(...)) finds them too.
	/// </summary>
	public partial class Resources
	{
		/// <summary>The id of the one access scope the editor lists (the Dataverse URL's user_impersonation).</summary>
		public static string scope_default_user_impersonation => ResourceManager.GetString(nameof(scope_default_user_impersonation), resourceCulture);

		public static string scope_default_user_impersonation_require_admin => ResourceManager.GetString(nameof(scope_default_user_impersonation_require_admin), resourceCulture);

		public static string the_dataverse_url_must_be_specified => ResourceManager.GetString(nameof(the_dataverse_url_must_be_specified), resourceCulture);

		public static string the_azure_app_client_id_reminder => ResourceManager.GetString(nameof(the_azure_app_client_id_reminder), resourceCulture);

		public static string the_azure_app_client_id_must_be_a_valid_guid => ResourceManager.GetString(nameof(the_azure_app_client_id_must_be_a_valid_guid), resourceCulture);

		public static string test_aborted_as_the_connector_is_not_yet_authorized => ResourceManager.GetString(nameof(test_aborted_as_the_connector_is_not_yet_authorized), resourceCulture);

		public static string testing_the_connection => ResourceManager.GetString(nameof(testing_the_connection), resourceCulture);

		public static string testing_the_connection_succeeded => ResourceManager.GetString(nameof(testing_the_connection_succeeded), resourceCulture);

		public static string testing_the_connection_failed => ResourceManager.GetString(nameof(testing_the_connection_failed), resourceCulture);

		public static string authorization_failed => ResourceManager.GetString(nameof(authorization_failed), resourceCulture);

		public static string reset_failed => ResourceManager.GetString(nameof(reset_failed), resourceCulture);

		/// <summary>The status line: {0} is the user name, {1} the date of the sign-in.</summary>
		public static string you_are_signed_in_as_x_x => ResourceManager.GetString(nameof(you_are_signed_in_as_x_x), resourceCulture);

		/// <summary>The status line when no sign-in date is known: {0} is the user name.</summary>
		public static string you_are_signed_in_as_x => ResourceManager.GetString(nameof(you_are_signed_in_as_x), resourceCulture);

		public static string you_are_signed_out => ResourceManager.GetString(nameof(you_are_signed_out), resourceCulture);

		// The status box's brushes: the editor reads only their names (the keys of the brushes in its page's resources).
		public static string DataverseStatus_Ok_Background => nameof(DataverseStatus_Ok_Background);

		public static string DataverseStatus_Ok_BorderBrush => nameof(DataverseStatus_Ok_BorderBrush);

		public static string DataverseStatus_None_Background => nameof(DataverseStatus_None_Background);

		public static string DataverseStatus_None_BorderBrush => nameof(DataverseStatus_None_BorderBrush);
	}
}
