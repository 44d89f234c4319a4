/*
 * An editor for one name/value job parameter. The user picks a parameter of the current project in
 * a combo box, and a value control matching that parameter's type is created below it. The edited
 * NameValueSetting comes in through the two-way JobParameter dependency property or
 * SetJobParameter. SetProject supplies the list of parameters. Picking a parameter writes its name
 * into the setting, rebuilds the value control and copies the control's value back. Later value
 * edits update the setting through OnParameterValueChanged. The keep button raises
 * ParameterChanged with the current setting.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

/// <summary>
/// Ovladaci prvek pro zadani jednotlivych parametru projektu
/// </summary>
internal sealed class JobParameterEditor : UserControl
{
    #region Private fields

    /// <summary>
    /// Three columns (Auto, Star, Auto) and two rows. Row 0 holds label, combo and keep button. Row
    /// 1 is the parameter border spanning all three columns.
    /// </summary>
    private readonly Grid _mainGrid;
    private readonly ParameterComboBox _parameterComboBox;
    private readonly Border _outerBorder;
    private readonly Border _parameterBorder;
    /// <summary>
    /// Never left null once the constructor has run: CreateParameterValueControl either builds a
    /// typed editor or falls back to a disabled text control.
    /// </summary>
    private ParameterValueControl _valueControl;
    private Project _project;
    /// <summary>
    /// Filled by SetProject from the project's start-module parameters, and used both for the combo
    /// items and for looking up the parameter by name.
    /// </summary>
    private ParameterCollection _parameters;
    private NameValueSetting _jobParameter;

    #endregion

    #region Constructors

    /// <summary>
    /// Konstruktor
    /// </summary>
    public JobParameterEditor()
    {
        //Hlavni panel
        _mainGrid = new Grid();
        WpfUtil.AddGridColumns(_mainGrid, GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto);
        WpfUtil.AddGridRows(_mainGrid, GridLength.Auto, GridLength.Auto);

        //Popisek
        var label = ControlFactory.CreateTextBlock(Localize(ResourceStrings.aau(-1182743407)), new Thickness(5),
            HorizontalAlignment.Stretch, VerticalAlignment.Center, false, false, false, null, null);

        WpfUtil.AddToGrid(label, _mainGrid, 0, 0);

        _parameterComboBox = new ParameterComboBox
        {
            Margin = new Thickness(5),
            Width = 200,
            Height = 24,
            HorizontalAlignment = HorizontalAlignment.Left
        };

        // Subscribed before any project or setting is given. The handler ignores selections that
        // are cleared to null.
        _parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
        WpfUtil.AddToGrid(_parameterComboBox, _mainGrid, 1, 0);

        //Tlacitko pro uchovani
        var keepButton = ControlFactory.CreateImageButton(IconLoader.Load(ResourceStrings.aau(-1182736589)),
            Localize(ResourceStrings.aau(-1182731530)), 24, 24, 16d, 16d, new Thickness(5), (Thickness?)null,
            null, true, HorizontalAlignment.Left, VerticalAlignment.Top, null, (object)null,
            new RoutedEventHandler(OnKeepButtonClick));

        keepButton.ImageMargin = 0;
        
        WpfUtil.AddToGrid(keepButton, _mainGrid, 2, 0);

        //Border pro parametr
        _parameterBorder = ControlFactory.CreateBorder((UIElement)null, ResourceStrings.aau(-1182742828), ResourceStrings.aau(-1182743248),
            new Thickness(0, 1, 0, 0), null, null, null);
        // The value control is swapped in and out as this border's Child.
        WpfUtil.AddToGrid(_parameterBorder, _mainGrid, 0, 1, 3, 1);

        //Vnejsi border
        _outerBorder = ControlFactory.CreateBorder(_mainGrid, ResourceStrings.aau(-1182731569), ResourceStrings.aau(-1182743248),
            new Thickness(1, 1, 1, 0), new Thickness(0, 0, 5, 0), null, null);
        // The constructor builds the placeholder editor here, because no project or setting exists
        // yet.
        Content = _outerBorder;

        //Inicializace
        CreateParameterValueControl();
    }

    #endregion

    #region Dependency properties

    /// <summary>
    /// Binds two-way by default. Every change goes through OnJobParameterChanged to
    /// SetJobParameter, so the fields stay in step with the property.
    /// </summary>
    public static readonly DependencyProperty JobParameterProperty =
        DependencyProperty.Register(ResourceStrings.aau(-1182731989), typeof(NameValueSetting), typeof(JobParameterEditor),
            new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnJobParameterChanged));

    #endregion

    #region Event handlers

    private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_parameterComboBox.SelectedItem != null)
        {
            // The name is set before the rebuild because CreateParameterValueControl looks the
            // parameter up by _jobParameter.Name. The value is then read back, so it holds
            // whatever the new editor made of the old value.
            _jobParameter.Name = _parameterComboBox.SelectedItem.Name;
            CreateParameterValueControl();
            _jobParameter.Value = _valueControl.Value;
        }
    }

    /// <summary>
    /// Only typed editors are subscribed to this handler. The disabled fallback control never
    /// raises it.
    /// </summary>
    private void OnParameterValueChanged(object sender, System.EventArgs e)
    {
        if (_jobParameter != null)
        {
            _jobParameter.Value = _valueControl.Value;
        }
    }

    private void OnKeepButtonClick(object sender, RoutedEventArgs e)
    {
        // The current setting is sent as it stands, which may be null if none was given.
        RaiseParameterChanged(_jobParameter);
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Vytvori ovladaci prvek pro zadani hodnot parametru
    /// </summary>
    private void CreateParameterValueControl()
    {
        //Odstraneni puvodniho controlu
        if (_valueControl != null)
        {
            // The handler is removed before the control is dropped, so an old editor can no longer
            // write into the setting.
            _valueControl.RemoveValueChanged(OnParameterValueChanged);
            _parameterBorder.Child = null;
            _valueControl = null;
        }

        //Parametr existuje?
        if (_project != null && _jobParameter != null && !string.IsNullOrEmpty(_jobParameter.Name))
        {
            // A name that is not in the project's list leaves _valueControl null, and the fallback
            // below is used.
            var param = _parameters.FindByName(_jobParameter.Name);
            if (param != null)
            {
                _valueControl = CreateValueEditor(param);
                _valueControl.SetParameterForAdditionalData(param);
                _valueControl.SetLabel(param.DisplayName);
                _valueControl.SetProjectPath(_project.FilePath);
                _valueControl.Margin = new Thickness(10);
                _valueControl.SetNote(param.Note);
                // The stored value is given to the editor before the change handler is attached,
                // so this assignment is not written back through OnParameterValueChanged.
                _valueControl.Value = _jobParameter.Value;
                _valueControl.AddValueChanged(OnParameterValueChanged);
                _parameterBorder.Child = _valueControl;
            }
        }

        if (_valueControl == null)
        {
            // Fallback: a disabled text box that is only labelled with the stored name when a
            // setting exists.
            _valueControl = new TextParameterValueControl
            {
                IsEnabled = false,
                Margin = new Thickness(5)
            };

            if (_jobParameter != null)
            {
                _valueControl.SetLabel(_jobParameter.Name);
            }

            _parameterBorder.Child = _valueControl;
        }
    }

    /// <summary>
    /// Naplni _parameterComboBox
    /// </summary>
    private void InitializeParameterComboBox()
    {
        // Both a setting and a parameter list are needed to fill the combo. Otherwise the combo is
        // cleared.
        if (_jobParameter != null && _parameters != null)
        {
            _parameterComboBox.Initialize(_parameters, _jobParameter.Name);
        }
        else
        {
            _parameterComboBox.Clear(false);
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Nastavi, jestli maji byt zobrazeny okraje
    /// </summary>
    /// <param name="value"></param>
    public void SetBottomBorderVisible(bool value)
    {
        // Only the bottom edge changes: true gives Thickness(1,1,1,1) and false gives (1,1,1,0).
        _outerBorder.BorderThickness = new Thickness(1, 1, 1, value ? 1 : 0);
    }

    /// <summary>
    /// Zkontroluje, ze jsou Parameter A value zadane spravne
    /// </summary>
    public bool ValidateInput(global::System.Action problemCallback)
    {
        // Checked first and short-circuits, so the value is validated only after a parameter is
        // chosen.
        if (!_parameterComboBox.ValidateRequired(ResourceStrings.aau(-1182731972), problemCallback))
        {
            return false;
        }

        if (_valueControl != null && !_valueControl.Validate(problemCallback))
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Projekt
    /// </summary>
    public Project GetProject()
    {
        return _project;
    }

    public void SetProject(Project value)
    {
        _project = value;
        // A null project gives null parameters, and the combo is then cleared by
        // InitializeParameterComboBox.
        _parameters = _project?.StartModule.Parameters.OnlyWriteable();
        InitializeParameterComboBox();
    }

    /// <summary>
    /// Parametr, ktery je zadavan
    /// </summary>
    public NameValueSetting JobParameter
    {
        get { return (NameValueSetting)GetValue(JobParameterProperty); }
        set { SetValue(JobParameterProperty, value); }
    }

    private static void OnJobParameterChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        ((JobParameterEditor)obj).SetJobParameter((NameValueSetting)e.NewValue);
    }

    public void SetJobParameter(NameValueSetting param)
    {
        // Calling this directly updates the field and combo but not the JobParameter property
        // value.
        _jobParameter = param;
        InitializeParameterComboBox();
    }

    public event ObjectEventHandler<NameValueSetting> ParameterChanged;

    protected void RaiseParameterChanged(NameValueSetting param)
    {
        ParameterChanged?.Invoke(this, new ObjectEventArgs<NameValueSetting>(param));
    }

    #endregion

    #region Static methods

    public static ParameterValueControl CreateValueEditor(ParameterBase param)
    {
        // Checks run in this order and the first match wins. A type deriving from one listed
        // earlier gets that earlier editor. Unlisted types fall back to a text editor.
        if (param is TextParameter)
        {
            return new TextParameterValueControl();
        }

        if (param is FilePathParameter)
        {
            return new FilePathParameterValueControl();
        }

        if (param is FolderPathParameter)
        {
            return new FolderPathParameterValueControl();
        }

        if (param is DateParameter)
        {
            return new DateParameterValueControl();
        }

        if (param is CheckBoxParameter)
        {
            return new CheckBoxParameterValueControl();
        }

        if (param is FixedListParameter)
        {
            return new FixedListParameterValueControl();
        }

        if (param is MultipleChoiceParameter)
        {
            return new MultipleChoiceParameterValueControl();
        }

        if (param is ColumnSelectorParameter)
        {
            return new ColumnSelectorParameterValueControl(null);
        }

        return new TextParameterValueControl();
    }

    #endregion

    private string Localize(string text)
    {
        return Morph.CSContracts.Localization.Localizer.Localize(this, text);
    }
}
