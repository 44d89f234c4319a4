namespace Morph.Contracts.Resources
{
    /// <summary>
    /// Texts of the data connector messages; each name spells its text (an underscore at either end stands for a space
    /// there; the texts put after a name begin with a space), but data_connectors_title, the empty end of the section
    /// title.
    /// </summary>
    public static class TxtResources
    {
        public static string DataDefinitions => "Data definitions";
        public static string IsShared => "IsShared";
        public static string Name => "Name";
        public static string Type => "Type";
        /// <summary>
        /// Not a text: the name of the private member of the collection base that DataConnectorCollection.Update calls
        /// with the old name (KeyedCollection.RemoveKey, its one private method that takes a key alone).
        /// </summary>
        public static string _SendReset => "RemoveKey";
        public static string _defined_by_ => " defined by ";
        public static string _space => " ";
        public static string but_was_expecting_types => "but was expecting types ";
        public static string data_connector_ => "data connector ";
        public static string data_connector_definition_defined_by_a_parameter_must_have_an_associated_parameter_defined_ => "data connector definition defined by a parameter must have an associated parameter defined ";
        public static string data_connector_name_must_be_unique_ => "data connector name must be unique ";
        public static string data_connector_name_not_provided_ => "data connector name not provided ";
        public static string data_connectors_title => "";
        public static string does_not_exist_in_this_collection => " does not exist in this collection";
        public static string embedded_ => "embedded ";
        public static string embedded_data_connector_ => "embedded data connector ";
        public static string embedded_data_connectors_ => "embedded data connectors ";
        public static string has_type => " has type ";
        public static string is_not_defined_in_this_action_ => " is not defined in this action ";
        public static string is_not_defined_in_this_entity_ => " is not defined in this entity ";
        public static string is_not_defined_in_this_project_ => " is not defined in this project ";
        public static string is_not_of_the_specified_type => " is not of the specified type";
        public static string no_embedded_data_connectors_found_in_the_project_ => "no embedded data connectors found in the project ";
        public static string no_shared_data_connectors_found_in_the_project_ => "no shared data connectors found in the project ";
        public static string or => " or ";
        public static string parameter_ => "parameter ";
        public static string project_must_be_evaluated_before_you_can_save_it_ => "project must be evaluated before you can save it ";
        public static string shared_ => "shared ";
        public static string shared_data_connector_ => "shared data connector ";
        public static string shared_data_connectors_ => "shared data connectors ";
        public static string space_ => " ";
        public static string the_following_data_connectors_are_defined_in_the_project_ => "the following data connectors are defined in the project ";
        public static string the_following_data_connectors_are_defined_in_the_project_________but_are_only_shown_if_used_within_an_action_ => "the following data connectors are defined in the project but are only shown if used within an action ";
        public static string type_list_end => ".";
        public static string type_separator => ", ";
        public static string unevaluated_parameter_ => "unevaluated parameter ";
    }
}
