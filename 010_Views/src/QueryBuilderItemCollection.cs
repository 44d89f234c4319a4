using System.Collections.ObjectModel;
using System.ComponentModel;
using Morph.CSContracts;
using Morph.Queries;

#region Types
/// <summary>
/// A collection of <see cref="QueryBuilderItem"/> objects referenced by their field name.
/// </summary>
/// <seealso cref="System.Collections.ObjectModel.KeyedCollection&lt;TKey, TItem&gt;" />
internal sealed class QueryBuilderItemCollection :
    KeyedCollection<Tuple<string, SqlSelectItemType>, QueryBuilderItem>,
    INotifyPropertyChanged
{
    #region Fields
    private bool m_SuppressPropertyChanged;
    private PropertyChangedEventHandler? m_propertyChanged;
    #endregion
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="QueryBuilderItemCollection"/> class.
    /// </summary>
    public QueryBuilderItemCollection() : base()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="QueryBuilderItemCollection"/> class.
    /// </summary>
    /// <param name="values">The values to add to the collection.</param>
    public QueryBuilderItemCollection(IEnumerable<QueryBuilderItem> values)
    {
        foreach (var value in values)
        {
            Add(value);
        }
    }
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether the PropertyChanged events should be suppressed or not.
    /// </summary>
    /// <value>
    ///   <c>true</c> if PropertyChanged events should be suppressed; otherwise, <c>false</c>.
    /// </value>
    public bool SuppressPropertyChanged
    {
        get => m_SuppressPropertyChanged;
        set => m_SuppressPropertyChanged = value;
    }

    /// <summary>
    /// The key is the pair of name and item type, so a column and an expression may share a name,
    /// but two items of the same type may not.
    /// </summary>
    protected override Tuple<string, SqlSelectItemType>? GetKeyForItem(QueryBuilderItem item)
    {
        return new Tuple<string, SqlSelectItemType>(item.Name, item.Type);
    }

    /// <summary>
    /// Retrieves a source item by its field name - if any.
    /// </summary>
    /// <param name="fieldName">Name of the field.</param>
    /// <returns>The <see cref="QueryBuilderItem"/>; or <c>null</c> if it does not exist.</returns>
    public QueryBuilderItem? FindColumn(string? fieldName)
    {
        if (string.IsNullOrEmpty(fieldName))
        {
            return null;
        }
        // Only items typed as Column are searched; an expression with the same name is not
        // returned.
        var key = new Tuple<string, SqlSelectItemType>(fieldName, SqlSelectItemType.Column);
        if (Contains(key))
        {
            return this[key];
        }
        return null;
    }

    /// <summary>
    /// Retrieves a resulting item by its field name - if any.
    /// </summary>
    /// <param name="fieldName">Name of the field.</param>
    /// <returns>The <see cref="QueryBuilderItem"/>; or <c>null</c> if it does not exist.</returns>
    public QueryBuilderItem? FindExpression(string? fieldName)
    {
        if (string.IsNullOrEmpty(fieldName))
        {
            return null;
        }
        var key = new Tuple<string, SqlSelectItemType>(fieldName, SqlSelectItemType.Expression);
        if (Contains(key))
        {
            return this[key];
        }
        return null;
    }

    /// <summary>
    /// Gets all source <see cref="QueryBuilderItem"/> objects that are currently contained in the collection, sorted by their field ordinal.
    /// </summary>
    /// <value>
    /// The source fields.
    /// </value>
    public List<QueryBuilderItem> Columns =>
        [.. from j in this where j.Type == SqlSelectItemType.Column orderby j.Ordinal select j];

    /// <summary>
    /// Gets all <see cref="QueryBuilderItem"/> objects representing source fields that are currently included in the query, sorted by their described ordinal position. 
    /// </summary>
    /// <value>
    /// The included source fields.
    /// </value>
    public List<QueryBuilderItem> IncludedItems =>
        [.. from j in this where j.IsIncluded orderby j.ModelOrdinal select j];

    /// <summary>
    /// Gets all expression <see cref="QueryBuilderItem"/> objects that are currently contained in the collection, sorted by their field ordinal.
    /// </summary>
    /// <value>
    /// The extension fields.
    /// </value>
    public List<QueryBuilderItem> Expressions =>
        [.. from j in this where j.Type == SqlSelectItemType.Expression orderby j.Ordinal select j];
    #endregion
    #region Methods
    /// <summary>
    /// Adds a new expression <see cref="QueryBuilderItem"/> with the given name using an auto-generated unique ordinal.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="expression">The expression.</param>
    /// <returns>The new column.</returns>
    public QueryBuilderItem AddExpression(string name, string expression)
    {
        // The new ordinal is one past the highest existing expression ordinal, or 1 when there are
        // none. With ordinals 1, 2 and 5 the next is 6, so gaps are never filled.
        var ordinal = Expressions.Count > 0
            ? Expressions.Max(s => s.Ordinal) + 1
            : 1;
        QueryBuilderItem item = new()
        {
            Name = name,
            Type = SqlSelectItemType.Expression,
            Expression = expression,
            Ordinal = ordinal,
        };
        Add(item);
        return item;
    }

    /// <summary>
    /// Removes the expression item with the given name.
    /// </summary>
    /// <param name="name">The name.</param>
    public void RemoveExpression(string name)
    {
        // When no expression has this name, null is passed on to Remove.
        var removed = FindExpression(name);
        _ = Remove(removed!);
    }

    /// <summary>
    /// Updates the query builder result column with the specified new name and expression.
    /// </summary>
    /// <param name="name">The name of the column to update.</param>
    /// <param name="newName">The new name for the column.</param>
    /// <param name="expression">The new expression for the column.</param>
    public void RenameExpression(string? name, string? newName, string? expression)
    {
        var item = FindExpression(name);
        // The index is captured before the rename because the item's key changes with its name.
        var ndx = IndexOf(item!);
        if (name != newName)
        {
            ChangeItemKey(item!, new Tuple<string, SqlSelectItemType>(newName!, SqlSelectItemType.Expression));
        }
        item!.Name = newName;
        item.Expression = expression;
        // The stored key is moved to the new name before the rename. Removing and reinserting at
        // the same index keeps the position. Both steps also renumber the model ordinals.
        if (name != newName)
        {
            RemoveAt(ndx);
            Insert(ndx, item);
        }
    }

    /// <summary>
    /// An item that is not included, or a null item, counts as movable unless it equals the first
    /// included item.
    /// </summary>
    public bool CanMoveUp(QueryBuilderItem? item)
    {
        return !IsFirstIncluded(item);
    }

    public bool CanMoveDown(QueryBuilderItem? item)
    {
        return !IsLastIncluded(item);
    }

    public bool CanItemMoveUp(QueryBuilderItem? item)
    {
        return CanMoveUp(item);
    }

    public bool CanItemMoveDown(QueryBuilderItem? item)
    {
        return CanMoveDown(item);
    }

    public void MoveUp(QueryBuilderItem? item)
    {
        if (!CanMoveUp(item))
        {
            return;
        }
        var values = IncludedItems;
        var ndx = values.IndexOf(item!);
        if (ndx < 0)
        {
            return;
        }
        _ = values.Remove(item!);
        // After the removal the item goes back one slot earlier; the check above and CanMoveUp
        // guarantee the index is at least 1.
        values.Insert(ndx - 1, item!);
        // Every move ends by renumbering, so the included items' model ordinals stay 0 to N-1 in
        // list order.
        RenumberModelOrdinals(values);
    }

    public void MoveDown(QueryBuilderItem? item)
    {
        if (!CanMoveDown(item))
        {
            return;
        }
        var values = IncludedItems;
        var ndx = values.IndexOf(item!);
        _ = values.Remove(item!);
        values.Insert(ndx + 1, item!);
        RenumberModelOrdinals(values);
    }

    public void MoveToTop(QueryBuilderItem? item)
    {
        if (!CanMoveUp(item))
        {
            return;
        }
        var values = IncludedItems;
        _ = values.Remove(item!);
        values.Insert(0, item!);
        RenumberModelOrdinals(values);
    }

    public void MoveToBottom(QueryBuilderItem? item)
    {
        if (!CanMoveDown(item))
        {
            return;
        }
        var values = IncludedItems;
        _ = values.Remove(item!);
        values.Add(item!);
        RenumberModelOrdinals(values);
    }

    public void MoveItem(QueryBuilderItem? item, QueryBuilderItem? target)
    {
        if (item is null || target is null)
        {
            return;
        }
        var values = IncludedItems;
        var fromIndex = values.IndexOf(item);
        var toIndex = values.IndexOf(target);
        _ = values.Remove(item);
        // Moving downward, the removal shifts the target one place left, so inserting at its old
        // index puts the item just after the target. Moving upward, the increment puts the item
        // just after the target as well.
        if (fromIndex > toIndex)
        {
            toIndex++;
        }
        values.Insert(toIndex, item);
        RenumberModelOrdinals(values);
    }

    protected override void InsertItem(int index, QueryBuilderItem item)
    {
        //when an item is added to the list, we will listen to its PropertyChanged event.
        item.PropertyChanged += ItemPropertyChanged;
        base.InsertItem(index, item);
        // Renumbering runs on every insert and removal; an item that is not included keeps its
        // model ordinal.
        RenumberModelOrdinals(IncludedItems);
    }

    protected override void RemoveItem(int index)
    {
        //when an item is removed, make sure to unregister our PropertyChanged event.  this will allow the removed item to be GC'ed
        //when no outbound references exist
        this[index].PropertyChanged -= ItemPropertyChanged;
        base.RemoveItem(index);
        RenumberModelOrdinals(IncludedItems);
    }

    private void ItemPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        var item = (QueryBuilderItem)sender!;
        // An item that just became included and still carries the -1 ordinal is sent to the end of
        // the included order.
        if (e.PropertyName == ResourceStrings.ResolveString(548416911) && item.IsIncluded && item.ModelOrdinal == -1)
        {
            MoveToBottom(item);
        }
        // Suppression only hides the forwarded notification; the reorder above still runs.
        if (!SuppressPropertyChanged)
        {
            OnPropertyChanged(e);
        }
    }

    /// <summary>
    /// Reorganizes the existing items described ordinal positions so that the following condition is met: for each item with an index in the sequence [0,...,N), its described ordinal will equal its index value.
    /// </summary>
    public static void RenumberModelOrdinals(List<QueryBuilderItem> values)
    {
        // Renumbering gives the items ordinals in list order. For example, ordinals 3, 7 and 9
        // become 0, 1 and 2.
        for (var i = 0; i <= values.Count - 1; i++)
        {
            values[i].ModelOrdinal = i;
        }
    }

    public bool IsFirstIncluded(QueryBuilderItem? item)
    {
        return item == IncludedItems.FirstOrDefault();
    }

    public bool IsLastIncluded(QueryBuilderItem? item)
    {
        return item == IncludedItems.LastOrDefault();
    }

    /// <summary>
    /// Gets a value indicating whether the collection has more than 1 included item, for reordering purposes.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance's included item count is greater than 1; otherwise, <c>false</c>.
    /// </value>
    public bool CanReorder
    {
        get { return this.Count(j => j.IsIncluded) > 1; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance has defined aggregations.
    /// </summary>
    /// <value>
    /// 	<c>true</c> if this instance has aggregations; otherwise, <c>false</c>.
    /// </value>
    public bool HasAggregations
    {
        get { return this.Any(b => b.IsIncludedAndHasAggregation); }
    }

    public void ClearAggregations()
    {
        // Resets the aggregation on every item, whether included or not.
        foreach (var item in this)
        {
            item.Aggregation = SqlAggregationType.None;
        }
    }

    /// <summary>
    /// Creates a new instance of <see cref="QueryBuilderItemCollection"/>, containing cloned copies of the fields contained herein.
    /// </summary>
    public QueryBuilderItemCollection Clone() => new(from j in this select j.Clone());
    #endregion
    #region Additional interface implementations
    public event PropertyChangedEventHandler? PropertyChanged
    {
        add
        {
            // Lock-free add: the combined delegate is published only if no other thread changed
            // the field in the meantime; otherwise the loop retries.
            var spinWait = new SpinWait();
            while (true)
            {
                var propertyChanged = m_propertyChanged;
                var newEvent = (PropertyChangedEventHandler?)Delegate.Combine(propertyChanged, value);
                if (Interlocked.CompareExchange(ref m_propertyChanged, newEvent, propertyChanged) == propertyChanged)
                {
                    break;
                }
                spinWait.SpinOnce();
            }
        }
        remove
        {
            var spinWait = new SpinWait();
            while (true)
            {
                var propertyChanged = m_propertyChanged;
                var newEvent = (PropertyChangedEventHandler?)Delegate.Remove(propertyChanged, value);
                if (Interlocked.CompareExchange(ref m_propertyChanged, newEvent, propertyChanged) == propertyChanged)
                {
                    break;
                }
                spinWait.SpinOnce();
            }
        }
    }

    public void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // The field is read once, so a concurrent removal cannot null it between the check and the
        // invoke.
        m_propertyChanged?.Invoke(this, e);
    }
    #endregion
}
#endregion
