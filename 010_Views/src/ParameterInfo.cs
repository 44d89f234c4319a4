internal sealed class ParameterInfo {
    private string parameterName = string.Empty;
    private string defaultValue = string.Empty;
    private string currentValue = string.Empty;
    public ParameterInfo(string parameterName, string defaultValue, string currentValue) {
        ParameterName = parameterName;
        DefaultValue = defaultValue;
        CurrentValue = currentValue;
    }
    public string ParameterName {
        get {
            return parameterName;
        }
        set {
            parameterName = value;
        }
    }
    public string DefaultValue {
        get {
            return defaultValue;
        }
        set {
            defaultValue = value;
        }
    }
    public string CurrentValue {
        get {
            return currentValue;
        }
        set {
            currentValue = value;
        }
    }
}
