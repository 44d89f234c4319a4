namespace Morph.CSContracts
{
    /// <summary>
    /// The change list the later editors fill (the same entries as PropertyChangeList, under the names those editors
    /// call). The forms without a target use the recorder's current target: the one given to the constructor or set
    /// through SetAction, SetChart, BeginObject, AddObject or AddT.
    /// </summary>
    public class ChangeRecorder : PropertyChangeList
    {
        public ChangeRecorder()
        {
        }

        public ChangeRecorder(object target) : base(target)
        {
        }

        /// <summary>A recorder that holds the one given change (the chart editors wrap each chart change so).</summary>
        public ChangeRecorder(ChangeItem item) : base(item)
        {
        }

        /// <summary>The object the editor belongs to (set by the editor base before the subclass adds its changes).</summary>
        public object Tag { get; set; }

        public void SetAction(object action) => Target = action;

        public void SetChart(object chart) => Target = chart;

        public void BeginObject(object target) => Target = target;

        public void AddObject(object target) => Target = target;

        public void AddT(object target) => Target = target;

        public bool IsEmpty() => !HasChanges();

        public void AddCAB(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddCAB(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AddAccessors(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AddClearOutput(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddModification(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddParameterUpdated(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddPropertyTupleWithSourceObject(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddPropertyWithDifferingValuesFormat(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddSetter(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddUiItemDiff(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void AddUiItemDiff(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void AssignItemToProperty(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void CheckProperty(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void HandleFieldDataChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void LogModified(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void LogSetProperty(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void LogValueChangeOfObject(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void LogVariableChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Record(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Record(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void RecordPropertyChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void RecordSaveChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Register(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void ReportPropertyChange(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void UpdateProps(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void Write(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void add(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void add(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void bzm(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void bzm(string propertyName, object oldValue, object newValue) => Add(propertyName, oldValue, newValue);

        public void cxd(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void cxn(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public void omh(object target, string propertyName, object oldValue, object newValue) => Add(target, propertyName, oldValue, newValue);

        public bool ipm() => HasChanges();
    }
}
