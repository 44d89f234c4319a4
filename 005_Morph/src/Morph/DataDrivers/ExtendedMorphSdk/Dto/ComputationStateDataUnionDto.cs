using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Morph.DataDrivers.ExtendedMorphSdk.Dto
{
    /// <summary>
    /// Contains state of the computation.
    /// 
    /// <a name="StateValues">Possible values of 'type' field:</a>
    /// 
    /// <table border="1" cellpadding="5">
    ///     <tbody>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Value</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Associated type of the 'Data' field as a JSON object</p></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Waiting</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // Not used. Note! The member may have a null value
    ///                 "data": null
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Running</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // Not used. Note! The member may have a null value
    ///                 "data": null
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Succeeded</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // The string of the result obtaining token. The token is used to obtain the result
    ///                 // by calling the method '/api/.../computation/result/getParquet/:resultObtainingToken'
    ///                 // and ...getXlsx etc.
    ///                 "resultObtainingToken": "resultObtainingToken_string",
    ///
    ///                 // Rows count in the result table
    ///                 "rows": count,
    ///
    ///                 // Columns count in the result table
    ///                 "cols": count
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Failed</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // An error message
    ///                 "message": "error message",
    ///
    ///                 // An array of errors
    ///                 "errors": [
    ///                     {
    ///                         // A node of the flow in which the error was thrown.
    ///                         // This string has a format of 'key_of_node:name_of_node',
    ///                         // for example "Ru3UMN5OBimXtA3325-1TQ:Input"
    ///                         "nodeId": "node_id_string",
    ///
    ///                         // A 'severity' member indicates a type of the event associated with current
    ///                         // error item. The value of the member is one of the following:
    ///                         //   "ThrowEvent",
    ///                         //   "Test",
    ///                         //   "SuccessChecked",
    ///                         //   "ExpectationFailed",
    ///                         //   "Check",
    ///                         //   "Assert",
    ///                         //   "RuntimeFailure",
    ///                         //   "FatalError",
    ///                         //   "Deadlock",
    ///                         //   "WorkflowRuntimeFatalError",
    ///                         //   "AbortedByUser",
    ///                         //   "Cancelled",
    ///                         //   "SchedulingError"
    ///                         //
    ///                         // The "Assert" and "FatalError" mean that the flow was terminated due to an error
    ///                         // in the flow. The "Cancelled" means that the flow got cancelled by command
    ///                         // from outside (e.g. by user or scheduler).
    ///                         // The other events are for information only and don't mean that the flow has failed.
    ///                         "severity": "event_type",
    ///
    ///                         // A message (from a node in which the error occurred)
    ///                         "message": "error_message"
    ///                     }
    ///                 ]
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Interrupted</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // A timestamp of the computation interruption
    ///                 "finishTimestamp": "timestamp_string"
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Aborted</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // Not used. Note! The member may have a null value
    ///                 "data": null
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Promoted</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // The string of the result obtaining token. The token is used to obtain the result
    ///                 // by calling the method '/api/.../computation/result/getParquet/:resultObtainingToken'
    ///                 // and ...getXlsx etc.
    ///                 "resultObtainingToken": "resultObtainingToken_string"
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>Routed</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // Not used. Note! The member may have a null value
    ///                 "data": null
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>TrackingPaused</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // Type of object, which has been paused
    ///                 // Currently only "TrackingObservationJobState" type is allowed
    ///                 "itemType": "item_type",
    ///                 "trackingId": "tracking_id"
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     <tr>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content"><p>ResultCached</p></div>
    ///         </td>
    ///         <td style="width: 50.0%; vertical-align: top;">
    ///             <div class="content">
    ///             <pre>
    ///             {
    ///                 // The string of the result obtaining token. The token is used to obtain the result
    ///                 // by calling the method '/api/.../computation/result/getParquet/:resultObtainingToken'
    ///                 // and ...getXlsx etc.
    ///                 "resultObtainingToken": "resultObtainingToken_string"
    ///             }
    ///             </pre></div>
    ///         </td>
    ///     </tr>
    ///     </tbody>
    /// </table>
    /// 
    /// </summary>
    [DataContract]
    public class ComputationStateDataUnionDto
    {
        /// <summary>
        /// The string of the result obtaining token.
        /// </summary>
        [DataMember(Name = "resultObtainingToken")]
        public string ResultObtainingToken { get; set; }
        
        /// <summary>
        /// Timestamp of completion of the computation.
        /// </summary>
        [DataMember(Name = "finishTimestamp")]
        public string FinishTimestamp { get; set; }
        
        /// <summary>
        /// Identifier of the journal entry.
        /// </summary>
        [DataMember(Name = "journalEntryId")]
        public string JournalEntryId { get; set; }
        
        /// <summary>
        /// A value.
        /// </summary>
        [DataMember(Name = "value")]
        public string Value { get; set; }
        
        /// <summary>
        /// Type of the data.
        /// </summary>
        [DataMember(Name = "dataType")]
        public string DataType { get; set; }
        
        /// <summary>
        /// Count of rows in the result table.
        /// </summary>
        [DataMember(Name = "rows")]
        public int? RowCount { get; set; }
        
        /// <summary>
        /// Count of columns in the result table.
        /// </summary>
        [DataMember(Name = "cols")]
        public int? ColumnCount { get; set; }

        /// <summary>
        /// An array of occurred errors.
        /// </summary>
        [DataMember(Name = "errors")]
        public List<WorkflowResultErrorInfoDto> Errors { get; set; }
        
        // Type of object, which has been paused
        // Currently only "TrackingObservationJobState" type is allowed
        [DataMember(Name = "itemType")]
        public string TrackingItemType { get; set; }
        
        /// <summary>
        /// Tracking identifier of the paused object, set only with the "TrackingPaused" state.
        /// Every member here is optional because each state fills only its own subset; the rest
        /// stay null, and "rows" and "cols" are nullable so an absent count is not read as zero.
        /// </summary>
        [DataMember(Name = "trackingId")]
        public string TrackingId { get; set; }
    }
}
