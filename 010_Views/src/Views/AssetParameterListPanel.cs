/*
 * Builds a vertical list of AssetParameterEditor children for an asset parameter collection and
 * relays their edits as events. LoadWithDefinitions adopts the given collection and adds one
 * editor per definition, creating and appending any parameter the collection lacks. It then adds
 * summary editors for entries that no definition names, while LoadParameters shows every entry in
 * detail instead. Both loaders first replace the collection and clear the old editors, unhooking
 * their handlers. Editor value changes are forwarded as ValueChanged, and an editor's action
 * request removes its parameter and control and raises both events.
 */
namespace Views {
    using Morph.CSContracts;
    using Morph.CSContracts.Actions;
    using Morph.CSContracts.Parameters;
    using Morph.CSContracts.Util;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    
    
    internal sealed class AssetParameterListPanel : StackPanel {
        
        /// <summary>
        /// Handed to each editor as it is created; setting it later does not update editors already
        /// shown.
        /// </summary>
        private MetaDataset dataset;
        
        /// <summary>
        /// Raised only when an editor's action request removes a parameter; subscribers attach
        /// through AddParameterChangedHandler rather than an event.
        /// </summary>
        private System.EventHandler parameterChanged;
        
        private System.EventHandler valueChanged;
        
        /// <summary>
        /// Replaced by the collection passed to each load; LoadWithDefinitions adds missing
        /// parameters to it and editor action requests remove from it.
        /// </summary>
        private AssetParameterCollection parameters = new AssetParameterCollection();
        
        public AssetParameterListPanel() {
        }
        
        public Morph.CSContracts.Actions.AssetParameterCollection GetParameters() {
            return this.parameters;
        }
        
        private void SetParameters(AssetParameterCollection value) {
            this.parameters = value;
        }
        
        public MetaDataset GetDataset() {
            return this.dataset;
        }
        
        public void SetDataset(MetaDataset value) {
            this.dataset = value;
        }
        
        /// <summary>
        /// Example: definitions A and B with a collection holding B and C give editors for A (new
        /// parameter appended) and B, then a summary for C. When IsListNullOrEmpty reports no
        /// definitions, a resource text is shown and every entry gets a summary.
        /// </summary>
        public void LoadWithDefinitions(Morph.CSContracts.Actions.AssetParameterCollection assetParameters, Morph.CSContracts.Parameters.ParameterBase[] definitions) {
            this.SetParameters(assetParameters);
            this.ClearEditors();
            if ((CollectionUtil.IsListNullOrEmpty(((IList)(definitions))) == false)) {
                Morph.CSContracts.Actions.AssetParameter parameter;
                foreach (Morph.CSContracts.Parameters.ParameterBase definition in definitions) {
                    // Lookup is by name; a missing entry becomes an Explicit parameter seeded from
                    // the definition's name, note and value.
                    parameter = this.GetParameters().FindByName(definition.Name);
                    if ((parameter == null)) {
                        parameter = new Morph.CSContracts.Actions.AssetParameter() {
                            Name = definition.Name, 
                            Type = AssetParameterType.Explicit, 
                            Note = definition.Note, 
                            Value = definition.Value};
                        // Appended before the second pass, so that pass finds its definition and
                        // gives it no summary editor.
                        this.GetParameters().Add(parameter);
                    }
                    this.AddEditor().ShowParameter(parameter, definition);
                }
            }
            else {
                base.Children.Add(ControlFactory.CreateTextBlock(ResourceStrings.ResolveString(548610165), new Thickness?(new Thickness(0, 5, 0, 5)), HorizontalAlignment.Stretch, VerticalAlignment.Center, true, false, false, null, null));
            }
            // Second pass over the whole collection, including parameters just appended, so
            // summaries always follow the definition editors.
            System.Collections.Generic.IEnumerator<Morph.CSContracts.Actions.AssetParameter> enumerator = this.GetParameters().GetEnumerator();
            {
                ParameterNameMatcher matcher;
                // The finally block disposes the enumerator even if building an editor throws.
                try {
                    while (enumerator.MoveNext()) {
                        matcher = new ParameterNameMatcher();
                        matcher.Parameter = enumerator.Current;
                        // The || short-circuit keeps an empty definitions array away from
                        // SingleOrDefault, which throws InvalidOperationException if two
                        // definitions share this parameter's name.
                        if ((CollectionUtil.IsListNullOrEmpty(((IList)(definitions))) || (System.Linq.Enumerable.SingleOrDefault(definitions, new System.Func<Morph.CSContracts.Parameters.ParameterBase, bool>(matcher.MatchesName)) == null))) {
                            this.AddEditor().ShowAssetSummary(matcher.Parameter);
                        }
                    }
                }
                finally {
                    if ((enumerator != null)) {
                        enumerator.Dispose();
                    }
                }
            }
        }
        
        /// <summary>
        /// No definitions are involved here; an empty collection leaves the panel with no children
        /// at all.
        /// </summary>
        public void LoadParameters(Morph.CSContracts.Actions.AssetParameterCollection assetParameters) {
            this.SetParameters(assetParameters);
            this.ClearEditors();
            if ((CollectionUtil.IsListNullOrEmpty(((IList)(assetParameters))) == false)) {
                foreach (Morph.CSContracts.Actions.AssetParameter parameter in assetParameters) {
                    this.AddEditor().ShowAssetDetails(parameter);
                }
            }
        }
        
        /// <summary>
        /// Appends the editor at the end of the panel and subscribes to both of its events;
        /// ClearEditors is where these subscriptions are undone.
        /// </summary>
        private AssetParameterEditor AddEditor() {
            AssetParameterEditor created = new AssetParameterEditor();
            created.SetMetaDataset(this.GetDataset());
            AssetParameterEditor editor = created;
            base.Children.Add(editor);
            editor.AddValueChangedHandler(this.OnEditorValueChanged);
            editor.AddActionRequestedHandler(this.OnEditorActionRequested);
            return editor;
        }
        
        private void ClearEditors() {
            // Only editor children have handlers to detach; other children, such as the text
            // block, are simply cleared below.
            foreach (AssetParameterEditor editor in System.Linq.Enumerable.OfType<AssetParameterEditor>(base.Children)) {
                editor.RemoveValueChangedHandler(this.OnEditorValueChanged);
                editor.RemoveActionRequestedHandler(this.OnEditorActionRequested);
            }
            base.Children.Clear();
        }
        
        /// <summary>
        /// Passes the editor's EventArgs on unchanged, but subscribers see this panel as the
        /// sender.
        /// </summary>
        private void OnEditorValueChanged(object sender, EventArgs e) {
            this.OnValueChanged(e);
        }
        
        /// <summary>
        /// The sender must be an AssetParameterEditor or the cast throws. The parameter leaves the
        /// collection before the editor leaves the panel, and ValueChanged fires before the
        /// parameter-changed event.
        /// </summary>
        private void OnEditorActionRequested(object sender, EventArgs e) {
            AssetParameterEditor editor = ((AssetParameterEditor)(sender));
            this.GetParameters().Remove(editor.GetAssetParameter());
            base.Children.Remove(editor);
            this.OnValueChanged(EventArgs.Empty);
            this.OnParameterChanged(EventArgs.Empty);
        }
        
        /// <summary>
        /// Delegate.Combine builds a new list, and CompareExchange stores it only if the field
        /// still holds the list that was read; otherwise the loop retries with the newer value, so
        /// concurrent adds are not lost.
        /// </summary>
        public void AddParameterChangedHandler(System.EventHandler handler) {
            System.EventHandler expected;
            System.EventHandler current = parameterChanged;
            do {
                expected = current;
                System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref parameterChanged, combined, expected);
            }
            while ((current != expected));
        }
        
        /// <summary>
        /// Same retry loop with Delegate.Remove; removing a handler that was never added leaves the
        /// list unchanged.
        /// </summary>
        public void RemoveParameterChangedHandler(System.EventHandler handler) {
            System.EventHandler expected;
            System.EventHandler current = parameterChanged;
            do {
                expected = current;
                System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(expected, handler)));
                current = System.Threading.Interlocked.CompareExchange(ref parameterChanged, remaining, expected);
            }
            while ((current != expected));
        }
        
        /// <summary>
        /// Uses the same compare-and-swap loops as the parameter-changed methods, here as event
        /// accessors.
        /// </summary>
        public event System.EventHandler ValueChanged {
            add {
                System.EventHandler expected;
                System.EventHandler current = valueChanged;
                do {
                    expected = current;
                    System.EventHandler combined = ((System.EventHandler)(System.Delegate.Combine(expected, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, expected);
                }
                while ((current != expected));
            }
            remove {
                System.EventHandler expected;
                System.EventHandler current = valueChanged;
                do {
                    expected = current;
                    System.EventHandler remaining = ((System.EventHandler)(System.Delegate.Remove(expected, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, remaining, expected);
                }
                while ((current != expected));
            }
        }
        
        protected void OnParameterChanged(
                    System.EventArgs e) {
            // The ?. operator reads the field once, so a concurrent removal cannot null it between
            // the check and the call.
            this.parameterChanged?.Invoke(this, e);
        }
        
        protected void OnValueChanged(
                    System.EventArgs e) {
            this.valueChanged?.Invoke(this, e);
        }
        
        /// <summary>
        /// Holds the parameter that MatchesName compares against, letting a name-equality test be
        /// passed as a Func to SingleOrDefault.
        /// </summary>
        private sealed class ParameterNameMatcher {
            
            public Morph.CSContracts.Actions.AssetParameter Parameter;
            
            public ParameterNameMatcher() {
            }
            
            internal bool MatchesName(Morph.CSContracts.Parameters.ParameterBase definition) {
                return (definition.Name == this.Parameter.Name);
            }
        }
    }
}
