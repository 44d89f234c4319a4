/*
 * Text box whose action button lets the user pick a Salesforce field of a named object. The button
 * is enabled only when an object name with a value and an object explorer are both set. Pressing
 * it resolves the object name against module parameters and the optional dataset, describes the
 * object through the explorer behind a cancellable blocking dialog and wait cursor, builds one
 * item per field and per parent relationship, and shows a picker; the chosen item's field name
 * becomes the result. CancelDescribe signals an in-flight describe through the shared token
 * source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using static Morph.Global;
using Morph.DataDrivers.Salesforce;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Views
{
    internal sealed class SalesforceColumnSelectionTextBox : ActionTextBox
    {
        public TypifiedText ObjectName
        {
            get { return _objectName; }
            set
            {
                _objectName = value;
                CheckInitializationState();
            }
        } 
        
        SalesforceObjectExplorer _explorer;
        public SalesforceObjectExplorer GetObjectExplorer() { return _explorer; }
        public void SetObjectExplorer(SalesforceObjectExplorer explorer)
        {
            _explorer = explorer;
            CheckInitializationState();
        }

        /// <summary>
        /// Used only to resolve the object name text; setting it doesn't change whether the action
        /// is enabled.
        /// </summary>
        MetaDataset _dataset;
        public MetaDataset GetMetaDataset() { return _dataset; }
        public void SetMetaDataset(MetaDataset dataset) { _dataset = dataset; } 

        public SalesforceColumnSelectionTextBox()
        {
            SetActionEnabled(true);

            ConfigureAsyncAction(ResourceLoader.GetImage("FieldChooser"), "Field", ObjectNameAutoSuggestQueryProvider);

            // At construction the object name and explorer are both null, so this leaves the
            // action disabled until both setters have run.
            CheckInitializationState();            
        }        

        System.Threading.CancellationTokenSource _cts;

        TypifiedText _objectName;

        void CheckInitializationState()
        {
            SetActionEnabled(_objectName != null && _objectName.HasValue && _explorer != null);
        }                    

        /// <summary>
        /// Returns the picked field's name; an empty string when no fields are found, resolution
        /// fails or the picker is dismissed, and null when the picker returns something other than
        /// a FieldItem, such as the untouched input string.
        /// </summary>
        async Task<string> ObjectNameAutoSuggestQueryProvider(string userInput)
        {                
            var list = await GetSoqlFieldList();
            if (!CollectionUtil.IsListNullOrEmpty(list))
            {
                object selected = userInput;
                if (ItemPickerDialog.ShowPicker(list, ref selected, "Choose Salesforce Object", "Field", Window.GetWindow(this)))
                {
                    return (selected as FieldItem)?.GetFieldName();
                }
            }
            return string.Empty;
        }

        public void CancelDescribe()
        {
            if (_cts != null)
            {
                _cts.Cancel();
            }
        }

        /// <summary>
        /// Evaluation errors are shown to the user and turned into an empty string, which
        /// GetSoqlFieldList treats as nothing to look up.
        /// </summary>
        string GetObjectNameText()
        {
            try
            {
                if (_objectName != null)
                {
                    return _objectName.GetTextValue(Morph.Global.Module.Parameters, GetMetaDataset());
                }
            }
            catch (Exception ex)
            {
                MessageDialogs.ShowError("An unexpected error occurred when processing the specified object name.  " + ex.Message, this);
            }

            return string.Empty;
        }

        async Task<List<FieldItem>> GetSoqlFieldList()
        {
            if (GetObjectExplorer() == null || _objectName == null)
            {
                return null;
            }

            string name = GetObjectNameText();
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            try
            {
                // Signals any earlier describe to stop before its token source is replaced.
                CancelDescribe();
                _cts = new System.Threading.CancellationTokenSource();

                Mouse.OverrideCursor = Cursors.Wait;

                DialogLauncher.ShowBlockingDialog("Retrieving fields", _cts, null, 200);

                // The explorer's descriptor always carries the object's relationships; a cached
                // description may serve, as for the object tree.
                var descriptor = await GetObjectExplorer().DescribeObject(name, true, _cts.Token);

                var fieldNames = descriptor?.FieldNames;
                
                // If FieldNames is null the whole chain, including the relationship part, is
                // skipped and an empty list results. Relationship items keep the plain field name
                // but show the target objects, e.g. field OwnerId with objects User and Group
                // displays as "OwnerId (User, Group)".
                List<FieldItem> list = fieldNames?.Select(fieldName =>
                    {
                        var item = new FieldItem();
                        item.SetFieldName(fieldName);
                        item.DisplayName = fieldName;
                        return item;
                    })
                    .Concat(descriptor.ParentRelationships?.Select(r =>
                    {
                        var item = new FieldItem();
                        item.SetFieldName(r.FieldName);
                        item.DisplayName = r.FieldName + " (" + string.Join(", ", r.QualifiedObjectNames) + ")";
                        return item;
                    }) ?? new List<FieldItem>())
                    .ToList() ?? new List<FieldItem>();
                                                                
                DialogLauncher.OnDialogClosed();

                Mouse.OverrideCursor = null;

                // An empty list is still returned after the error, and the caller then skips the
                // picker.
                if (CollectionUtil.IsListNullOrEmpty(list))
                {                    
                    MessageDialogs.ShowError("No matching fields were found.", this);
                }

                return list;
            }
            catch (OperationCanceledException)
            {
                // A cancelled describe only closes the dialog and restores the cursor, returning
                // null without a message.
                DialogLauncher.OnDialogClosed();
                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                DialogLauncher.OnDialogClosed();
                Mouse.OverrideCursor = null;
                MessageDialogs.ShowError("An error occurred while retrieving fields from Salesforce." + ex.Message, this);
            }

            return null;
        }        

        /// <summary>
        /// Keeps the value returned to the caller separate from the text built for display.
        /// </summary>
        public sealed class FieldItem
        {
            string _fieldName = string.Empty;
            string _displayName = string.Empty;

            public string GetFieldName()
            {
                return _fieldName;
            }

            public void SetFieldName(string fieldName)
            {
                _fieldName = fieldName;
            }

            public string DisplayName
            {
                get { return _displayName; }
                set { _displayName = value; }
            }
        }
    }
}
