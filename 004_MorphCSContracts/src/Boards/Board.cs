/*
 * Holds a board's id, code, display name and sections, and implements INotifyPropertyChanged. Only
 * DisplayName raises change events; Id, BoardCode and Sections change silently.
 */
using System.ComponentModel;

namespace Morph.CSContracts.Boards;

public class Board : INotifyPropertyChanged {
    public Board() {
    }

    public Board(
        Guid id,
        string displayName,
        string boardCode) {
        Id = id;
        DisplayName = displayName;
        // A null code becomes empty here, but a null display name is stored as given.
        BoardCode = boardCode ?? string.Empty;
    }

    public Guid Id { get; set; }
    public List<BoardSection> Sections { get; set; } = [];

    public string BoardCode { get; set; } = string.Empty;

    public string DisplayName {
        get => field;
        set {
            // Assigning an equal string raises no event, so listeners see only real changes.
            if (field == value) {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(DisplayName));
        }
    } = string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
        PropertyChanged?.Invoke(this, e);
    }

    protected void OnPropertyChanged(string propertyName) {
        OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }
}
