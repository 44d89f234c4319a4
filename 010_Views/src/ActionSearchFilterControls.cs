/// <summary>
/// Shows search filter conditions as selectable rows: the base row wraps one condition in a
/// focusable bordered horizontal panel, and subclasses fill that panel and move values between
/// their controls and the condition. Callers fill the controls with LoadFromCondition, check them
/// with Validate and write them back with SaveToCondition. Clicking or focusing a row selects it,
/// copies the flag onto the condition, swaps the border background and raises Selected.
/// </summary>
internal abstract class SearchConditionRowBase : System.Windows.Controls.UserControl
{
	private Morph.CSContracts.FindActions.ActionSearchConditionBase _condition;

	private System.Windows.Controls.Border _mainBorder;

	private System.Windows.Controls.StackPanel _mainStackPanel;

	private bool _isSelected;

	private System.EventHandler Selected;

	/// <summary>
	/// SetCondition must stay before InitializeComponent, because InitializeComponent calls the
	/// virtual BuildContent and AnnotationConditionRow's override reads the condition's Name there.
	/// </summary>
	public SearchConditionRowBase(Morph.CSContracts.FindActions.ActionSearchConditionBase condition)
	{
		SetCondition(condition);
		InitializeComponent();
		base.Height = 36.0;
	}

	public Morph.CSContracts.FindActions.ActionSearchConditionBase GetCondition()
	{
		return _condition;
	}

	private void SetCondition(Morph.CSContracts.FindActions.ActionSearchConditionBase condition)
	{
		_condition = condition;
	}

	/// <summary>
	/// The panel and border exist before BuildContent runs, so overrides can call AddLabel and
	/// AddElement. The border is focusable so that OnMouseDown can give it keyboard focus.
	/// </summary>
	private void InitializeComponent()
	{
		_mainStackPanel = ControlFactory.CreateStackPanel(System.Windows.Controls.Orientation.Horizontal, null, null, System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Stretch);
		_mainBorder = ControlFactory.CreateBorder(_mainStackPanel, ResourceStrings.ResolveString(548578770), ResourceStrings.ResolveString(548603512), null, null, new System.Windows.CornerRadius(2.0), null);
		_mainBorder.Focusable = true;
		_mainBorder.FocusVisualStyle = null;
		BuildContent();
		base.Content = _mainBorder;
	}

	/// <summary>
	/// Selected is raised only on the change from unselected to selected, and the event is marked
	/// handled before the base call.
	/// </summary>
	protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
	{
		if (!IsSelected)
		{
			IsSelected = true;
			OnSelected(System.EventArgs.Empty);
		}
		e.Handled = true;
		base.OnGotKeyboardFocus(e);
	}

	protected void AddLabel(string text)
	{
		var textBlock = ControlFactory.CreateTextBlock(text, new System.Windows.Thickness(5.0, 0.0, 5.0, 0.0), System.Windows.HorizontalAlignment.Left, System.Windows.VerticalAlignment.Center, false, false, false, null, null);
		_mainStackPanel.Children.Add(textBlock);
	}

	/// <summary>
	/// Any margin the element already had is replaced by 5 on every side.
	/// </summary>
	protected void AddElement(System.Windows.FrameworkElement element)
	{
		element.Margin = new System.Windows.Thickness(5.0);
		_mainStackPanel.Children.Add(element);
	}

	protected virtual void BuildContent()
	{
	}

	public virtual void LoadFromCondition()
	{
	}

	public virtual bool Validate()
	{
		return true;
	}

	public virtual void SaveToCondition()
	{
	}

	/// <summary>
	/// Focusing the border can already select the row through OnGotKeyboardFocus; the check below
	/// then keeps Selected from being raised twice.
	/// </summary>
	protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
	{
		base.OnMouseDown(e);
		_mainBorder.Focus();
		if (!IsSelected)
		{
			IsSelected = true;
			OnSelected(System.EventArgs.Empty);
		}
		e.Handled = true;
	}

	/// <summary>
	/// Setting this never raises Selected. The setter uses _mainBorder, so it only works after
	/// InitializeComponent has run.
	/// </summary>
	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			_isSelected = value;
			if (GetCondition() != null)
			{
				GetCondition().IsSelected = value;
			}
			_mainBorder.Background = (_isSelected ? ((System.Windows.Media.Brush)base.FindResource(ResourceStrings.ResolveString(548578715))) : ((System.Windows.Media.Brush)base.FindResource(ResourceStrings.ResolveString(548578770))));
		}
	}

	/// <summary>
	/// Adds the handler without a lock: it combines the handler into a snapshot of the field and
	/// stores the result only if the field still holds that snapshot, retrying otherwise.
	/// RemoveSelectedChanged does the same with Delegate.Remove.
	/// </summary>
	public void AddSelectedChanged(System.EventHandler handler)
	{
		System.EventHandler eventHandler = Selected;
		System.EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			System.EventHandler value = (System.EventHandler)System.Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref Selected, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	public void RemoveSelectedChanged(System.EventHandler handler)
	{
		System.EventHandler eventHandler = Selected;
		System.EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			System.EventHandler value = (System.EventHandler)System.Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref Selected, value, eventHandler2);
		}
		while (eventHandler != eventHandler2);
	}

	protected virtual void OnSelected(System.EventArgs e)
	{
		Selected?.Invoke(this, e);
	}
}

/// <summary>
/// The condition passed in must be an ActionSearchConditionAnnotationContains; otherwise
/// GetCondition2 returns null and BuildContent fails on Name.
/// </summary>
internal sealed class AnnotationConditionRow : SearchConditionRowBase
{
	private Morph.Controls.EnumComboBox _criteriaComboBox;

	private Views.ActionTextBox _textBox;

	public AnnotationConditionRow(Morph.CSContracts.FindActions.ActionSearchConditionBase condition) : base(condition)
	{
	}

	public Morph.CSContracts.FindActions.ActionSearchConditionAnnotationContains GetCondition2()
	{
		return GetCondition() as Morph.CSContracts.FindActions.ActionSearchConditionAnnotationContains;
	}

	protected override void BuildContent()
	{
		AddLabel(GetCondition2().Name);
		// A change of criteria only toggles the text box; the condition is untouched until
		// SaveToCondition.
		_criteriaComboBox = ControlFactory.CreateEnumComboBox(200.0, new System.Windows.Thickness(5.0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, _criteriaComboBox_SelectionChanged);
		AddElement(_criteriaComboBox);
		_textBox = ControlFactory.CreateActionTextBox(null, 200.0, 24.0, new System.Windows.Thickness(5.0), System.Windows.HorizontalAlignment.Stretch, System.Windows.VerticalAlignment.Center, null, false);
		AddElement(_textBox);
	}

	private void _criteriaComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
	{
		SetTextBoxVisibility();
	}

	private void SetTextBoxVisibility()
	{
		Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(GetCriteria() == Morph.CSContracts.FindActions.AnnotationConditionType.Contains, new System.Windows.UIElement[] { _textBox });
	}

	public override void LoadFromCondition()
	{
		SetCriteria(GetCondition2().ConditionType);
		SetText(GetCondition2().Text);
		SetTextBoxVisibility();
	}

	/// <summary>
	/// Only Contains needs text, so any other criteria passes without checking the box.
	/// </summary>
	public override bool Validate()
	{
		if (GetCriteria() != Morph.CSContracts.FindActions.AnnotationConditionType.Contains)
		{
			return true;
		}
		return _textBox.ValidateInput(ResourceStrings.ResolveString(548639935), false, null, false);
	}

	public override void SaveToCondition()
	{
		GetCondition2().ConditionType = GetCriteria();
		// For other criteria the condition keeps its previous Text.
		if (GetCriteria() == Morph.CSContracts.FindActions.AnnotationConditionType.Contains)
		{
			GetCondition2().Text = GetUserText();
		}
	}

	private Morph.CSContracts.FindActions.AnnotationConditionType GetCriteria()
	{
		return _criteriaComboBox.SelectedEnumValue<Morph.CSContracts.FindActions.AnnotationConditionType>();
	}

	private void SetCriteria(Morph.CSContracts.FindActions.AnnotationConditionType criteria)
	{
		_criteriaComboBox.Initialize(criteria, null);
	}

	private string GetUserText()
	{
		return _textBox.Text;
	}

	private void SetText(string text)
	{
		_textBox.Text = text;
	}
}
