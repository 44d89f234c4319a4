/*
 * Holds one access scope for a selection list and raises PropertyChanged whenever a value actually
 * changes. CombinedDisplayName is computed from DisplayName and ScopeId, so setters for either of
 * those also announce it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Morph.DataConnectors;

public class AccessScopeVm : INotifyPropertyChanged
{
    private string _displayName;
    private string _description;
    private bool _isAvailable;
    private bool _isSelected;
    private string _scopeId;

    public string ScopeId
    {
        get => _scopeId;
        set
        {
            // Uses object.Equals, so a null value equals a null field and strings compare by
            // value.
            if (Equals(_scopeId, value)) return;
            _scopeId = value;
            OnPropertyChanged(nameof(ScopeId));
            // CombinedDisplayName has no setter and includes the scope id, so bindings to it are
            // told to refresh.
            OnPropertyChanged(nameof(CombinedDisplayName));
        }
    }

    public string DisplayName
    {
        get => _displayName;
        set
        {
            if (Equals(_displayName, value)) return;
            _displayName = value;
            OnPropertyChanged(nameof(DisplayName));
            OnPropertyChanged(nameof(CombinedDisplayName));
        }
    }

    public string Description
    {
        get => _description;
        set => SetField(ref _description, value);
    }

    public bool IsAvailable
    {
        get => _isAvailable;
        set => SetField(ref _isAvailable, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value == _isSelected) return;
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    /// <summary>
    /// For example, DisplayName "Read" with ScopeId "r1" gives "Read (r1)". A null, empty or
    /// whitespace ScopeId gives just "Read".
    /// </summary>
    public string CombinedDisplayName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.ScopeId))
                return $"{this.DisplayName} ({this.ScopeId})";
            else
                return this.DisplayName;
        }
    }

    #region INotifyPropertyChanged

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Compares with the type's default equality comparer. It returns false without raising an
    /// event when the value is unchanged; otherwise it stores the value, raises the event under the
    /// calling property's name and returns true.
    /// </summary>
    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion INotifyPropertyChanged
}
