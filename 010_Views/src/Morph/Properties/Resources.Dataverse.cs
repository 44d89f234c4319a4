namespace Morph.Properties
{
	/// <summary>
	/// Texts of the Microsoft Dataverse connector editor (the resource set holds no entry for them; each text is read
	/// off its name).
	/// </summary>
	public partial class Resources
	{
		/// <summary>The id of the one access scope the editor lists (the Dataverse URL's user_impersonation).</summary>
		public static string scope_default_user_impersonation => "Access Dataverse as the signed-in user";

		public static string scope_default_user_impersonation_require_admin => "Access Dataverse as the signed-in user (may require admin consent)";

		public static string the_dataverse_url_must_be_specified => "The Dataverse URL must be specified";

		public static string the_azure_app_client_id_reminder => "The client ID of the Azure app";

		public static string the_azure_app_client_id_must_be_a_valid_guid => "The client ID of the Azure app must be a valid GUID";

		public static string test_aborted_as_the_connector_is_not_yet_authorized => "Test aborted, as the connector is not yet authorized";

		public static string testing_the_connection => "Testing the connection…";

		public static string testing_the_connection_succeeded => "Testing the connection succeeded";

		public static string testing_the_connection_failed => "Testing the connection failed";

		public static string authorization_failed => "Authorization failed";

		public static string reset_failed => "Reset failed";

		/// <summary>The status line: {0} is the user name, {1} the date of the sign-in.</summary>
		public static string you_are_signed_in_as_x_x => "You are signed in as {0} ({1})";

		/// <summary>The status line when no sign-in date is known: {0} is the user name.</summary>
		public static string you_are_signed_in_as_x => "You are signed in as {0}";

		public static string you_are_signed_out => "You are signed out";

		// The status box's brushes: the editor reads only their names (the keys of the brushes in its page's resources).
		public static string DataverseStatus_Ok_Background => nameof(DataverseStatus_Ok_Background);

		public static string DataverseStatus_Ok_BorderBrush => nameof(DataverseStatus_Ok_BorderBrush);

		public static string DataverseStatus_None_Background => nameof(DataverseStatus_None_Background);

		public static string DataverseStatus_None_BorderBrush => nameof(DataverseStatus_None_BorderBrush);
	}
}
