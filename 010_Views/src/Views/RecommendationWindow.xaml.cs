using Morph;
using Morph.CSContracts.ReferenceBooks;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen.Model;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Views;

/// <summary>
/// Логика взаимодействия для RecommendationWindow.xaml
/// </summary>
internal sealed partial class RecommendationWindow : DialogWindowBase
{
	/// <summary>
	/// Этап работы с формой.
	/// </summary>
	private int _step;

	/// <summary>
	/// Конструктор.
	/// </summary>
	public RecommendationWindow()
	{
		InitializeComponent();

		List<StatusItem> stepItems =
		[
			new(RcGlobal.Res.Ctls.CopyText, true, false),
			new(RcGlobal.Res.Ctls.CopyHtmlText, false, false),
			new(RcGlobal.Res.Ctls.CopyRtf, false, false),
			new(RcGlobal.Res.Ctls.CopyXHtmlText, false, true)
		];

		ReasonList.SetItemLabels(["a1", "a2", "a3"]);
		ContactTypeList.SetItemLabels(["f", "g", "h", "d", "d2"]);

		wCmbReferrerCountry.ItemsSource = Countries.CountriesList.GetAll();
		// The year list holds the current year and the four before it, newest first, e.g. in 2024
		// it is 2024 to 2020; index 0 therefore selects the current year.
		int[] years = new int[5];
		for (int i = 0; i < years.Length; i++)
		{
			years[i] = DateTime.Now.Year - i;
		}
		YearPicker.ItemsSource = years;
		YearPicker.SelectedIndex = 0;
		string[] months = new string[12];
		for (int i = 0; i < months.Length; i++)
		{
			months[i] = DateTimeUtil.GetMonthName(i + 1);
		}
		MonthPicker.ItemsSource = months;
		// Month indexes are zero-based while DateTime.Month is 1 to 12, hence the minus one; the
		// picker starts on the current month.
		MonthPicker.SelectedIndex = DateTime.Now.Month - 1;

		// The step list must be rendered before StepSelect, which reads these items back to mark
		// their states.
		StepPanel.SetItemsAndRender(stepItems);

		// Every panel shares grid row 1, so StepSelect must run once here to leave only the first
		// panel visible.
		StepSelect(1);
	}

	/// <summary>
	/// Вызывается после инициализации окна WPF. Выполняет дополнительные настройки 
	/// окна. Необходимо для обеспечения корректного отображения окна.
	/// </summary>
	/// <param name="e">Данные события.</param>
	protected override void OnInitialized(EventArgs e)
	{
		base.OnInitialized(e);
		// These values are set after base initialization so they take the place of whatever the
		// base window applied there.
		ResizeMode = ResizeMode.CanResizeWithGrip;
		SizeToContent = SizeToContent.Manual;
	}

	/// <summary>
	/// Обработчик события изменения состояния переключателя, разрешающего переход к следующему этапу.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void OnEnableToggleChanged(object Sender, RoutedEventArgs e)
	{
		// IsChecked is forced non-null; the toggle is assumed never to enter the indeterminate
		// state.
		WpfUtil.EnableControls(EnableToggle.IsChecked!.Value, ContinueButton);
	}

	/// <summary>
	/// Обработчик событий, который выполняется по нажатию на кнопку "Далее" на этапе 1.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wBtnStep1Next_Click(object Sender, RoutedEventArgs e)
	{
		// показать этап 2
		StepSelect(2);
	}

	/// <summary>
	/// Обработчик событий, который выполняется по нажатию на кнопку "Далее" на этапе 2.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wBtnStep2Next_Click(object Sender, RoutedEventArgs e)
	{
		// перейти к следующему этапу
		StepSelect(3);
	}

	/// <summary>
	/// Обработчик нажатия на ссылку на этапе 2.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wHlkStep2Info_Click(object Sender, RoutedEventArgs e)
	{
		ProcessLauncher.OpenTarget(ResourceStrings.ResolveString(548417714), this);
	}

	/// <summary>
	/// Обработчик событий, который выполняется по нажатию на кнопку "Назад" на этапе 3.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wBtnStep3Back_Click(object Sender, RoutedEventArgs e)
	{
		// вернуться к этапу 2
		StepSelect(2);
	}

	/// <summary>
	/// Обработчик событий, который выполняется по нажатию на кнопку "Далее" на этапе 3.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wBtnStep3Next_Click(object Sender, RoutedEventArgs e)
	{
		// проверить данные рекомендателя
		if (!CheckStep1Data())
		{
			// выход
			return;
		}

		// перейти к следующему этапу
		StepSelect(4);
	}

	/// <summary>
	/// Обработчик событий, который выполняется по нажатию на кнопку "Назад" на этапе 4.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wBtnStep4Back_Click(object Sender, RoutedEventArgs e)
	{
		// вернуться к этапу 3
		StepSelect(3);
	}

	/// <summary>
	/// Обработчик события отправки рекомендации на этапе 4.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private async void wBtnStep4Submit_Click(object Sender, RoutedEventArgs e)
	{
		// проверить данные получателя рекомендации
		if (!CheckStep2Data())
		{
			// выход
			return;
		}

		// отправить рекомендацию и при успехе показать завершающий этап
		if (await SubmitRecommendation())
		{
			StepSelect(5);
		}
	}

	/// <summary>
	/// Обработчик нажатия на ссылку на завершающем этапе.
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wHlkStep5_Click(object Sender, RoutedEventArgs e)
	{
		ProcessLauncher.OpenWithPrefix(ResourceStrings.ResolveString(548525651), null);
	}

	/// <summary>
	/// Обработчик, выполняется при изменении состояния переключателя "указать месяц и год".
	/// </summary>
	/// <param name="Sender">Объект.</param>
	/// <param name="e">Данные события.</param>
	private void wTbtnIKnownDate_Checked(object Sender, RoutedEventArgs e)
	{
		// The same toggle drives both the visible input and dataIsKnown, which decides which of
		// the two date checks runs and which date fields are filled on submit.
		WpfUtil.SetVisibility(dataIsKnown, MonthPicker, YearPicker);
		WpfUtil.SetVisibility(!dataIsKnown, RecommendationDatePicker);
	}

	private string ReferrerFullName => ReferrerNameInput.Text.Trim();

	private string? ReferrerEmail => ReferrerEmailInput.Text.Trim();

	private string? ReferrerCountry => (wCmbReferrerCountry.SelectedItem as Countries.Country)?.Name;

	private string RecipientFullName => RecipientNameInput.Text.Trim();

	private string RecipientEmail => RecipientEmailInput.Text.Trim();

	private string RecipientCompany => RecipientCompanyInput.Text.Trim();

	/// <summary>
	/// Признак того, что дата рекомендации задаётся месяцем и годом.
	/// </summary>
	private bool dataIsKnown => UseMonthYearToggle.IsChecked!.Value;

	private string? RecommendationMonthYear
	{
		get
		{
			if (dataIsKnown)
			{
				if ((YearPicker.SelectedIndex != -1) && (MonthPicker.SelectedIndex != -1))
				{
					// InvariantCulture keeps the month abbreviation independent of the user's UI
					// language, so the service always receives the same spelling; SelectedIndex 0
					// maps to month 1, e.g. index 2 gives "Mar" and with year 2024 the result is
					// "Mar 2024".
					var month = global::System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(MonthPicker.SelectedIndex + 1);
					return $"{month} {YearPicker.SelectedValue}";
				}
			}
			else
			{
				if (RecommendationDatePicker.SelectedDate != null)
				{
					// The day-first "dd.MM.yyyy" form is fixed with InvariantCulture, so a date of
					// 5 March 2024 is sent as "05.03.2024" whatever the machine's regional
					// settings are.
					return ((DateTime)RecommendationDatePicker.SelectedDate).ToString("dd.MM.yyyy", global::System.Globalization.CultureInfo.InvariantCulture);
				}
			}
			// An empty string, not null, is returned when no month, year or date is selected.
			return string.Empty;
		}
	}

	private string? RecommendationDate
	{
		get
		{
			if (!dataIsKnown)
			{
				// This getter dereferences SelectedDate without a check, so it must only be read
				// after CheckStep2Data has confirmed a date is selected. The round-trip "O" format
				// keeps the time and kind of the value.
				return RecommendationDatePicker.SelectedDate!.Value.ToString("O");
			}
			// When the month-and-year mode is on, only RecommendationMonthYear carries the date
			// and this field is sent empty.
			return string.Empty;
		}
	}

	/// <summary>
	/// Признак того, что нужна демонстрация TordaNix.
	/// </summary>
	private bool TordaNixDemo => TordaNixDemoPicker.SelectedIndex == 0;

	/// <summary>
	/// Открыть диалог рекомендации.
	/// </summary>
	/// <param name="ParentWindow">Окно-владелец.</param>
	public static void OpenRecommendation(Window ParentWindow)
	{
		new RecommendationWindow() { Owner = ParentWindow }.ShowDialog();
	}

	/// <summary>
	/// Отобразить требуемый шаг итеративного процесса.
	/// </summary>
	/// <param name="Step">Номер этапа.</param>
	private void StepSelect(int Step)
	{
		// запомнить этап работы с формой
		_step = Step;

		// сбросить видимость шагов
		WpfUtil.SetVisibility(_step == 1, IntroPanel);
		WpfUtil.SetVisibility(_step == 2, DetailsPanel);
		WpfUtil.SetVisibility(_step == 3, ReviewPanel);
		WpfUtil.SetVisibility(_step == 4, SubmitPanel);
		WpfUtil.SetVisibility(_step == 5, ThankYouPanel);

		// обновляем состояние шагов
		for (int i = 0; i < StepPanel.GetItems().Count; i++)
		{
			// Step numbers start at 1 and item indexes at 0, so item i stands for step i + 1:
			// steps before the current one are marked completed and later ones uncompleted.
			if (i + 1 < Step)
			{
				StepPanel.GetItems()[i].SetKind(StatusItem.StatusKind.Completed);
			}
			else if (i + 1 == Step)
			{
				StepPanel.GetItems()[i].SetKind(StatusItem.StatusKind.Current);
			}
			else
			{
				StepPanel.GetItems()[i].SetKind(StatusItem.StatusKind.Uncompleted);
			}
		}

		// перерисовать элемент
		if (_step < 5)
		{
			// Step 5 hides the step panel, so redrawing it there is skipped.
			StepPanel.RefreshCells();
		}

		// скрыть панель этапов на завершающем этапе
		WpfUtil.SetVisibility(_step < 5, StepPanel);
	}

	/// <summary>
	/// Проверить корректность данных рекомендателя, введенных в пользовательском интерфейсе
	/// диалога. Предполагается, что проверка выполняется при переходе
	/// к четвертому шагу работы с UI диалога.
	/// </summary>
	/// <returns>
	/// Признак того, что данные корректны.
	/// </returns>
	private bool CheckStep1Data()
	{
		// проверяем данные ФИО рекомендателя
		if (!ReferrerNameInput.ValidateInput(Lib.Strings("LblFullName"), false, null, false))
		{
			// выход
			return false;
		}

		if (!ReferrerEmailInput.ValidateInput(Lib.Strings("LblEmail"), false, null, false))
		{
			// выход
			return false;
		}

		// The email format is checked only after the field has passed the non-empty check above,
		// so an empty field reports the missing value rather than a bad format.
		if (!ReferrerEmailInput.ValidateEmail(null))
		{
			// выход
			return false;
		}

		if (!wCmbReferrerCountry.ExecuteWithGrouping(Lib.Strings("LblCountry"), null))
		{
			// выход
			return false;
		}

		// вернуть признак
		return true;
	}

	/// <summary>
	/// Проверить корректность данных получателя рекомендации, введенных в пользовательском
	/// интерфейсе диалога. Предполагается, что проверка выполняется перед отправкой
	/// рекомендации.
	/// </summary>
	/// <returns>
	/// Признак того, что данные корректны.
	/// </returns>
	private bool CheckStep2Data()
	{
		// проверим ФИО
		if (!RecipientNameInput.ValidateInput(Lib.Strings("LblFullName"), false, null, false))
		{
			// выход
			return false;
		}

		// проверим Email
		if (!RecipientEmailInput.ValidateInput(Lib.Strings("LblEmail"), false, null, false))
		{
			// выход
			return false;
		}

		if (!RecipientEmailInput.ValidateEmail(null))
		{
			// выход
			return false;
		}

		if (!RecipientCompanyInput.ValidateInput(Lib.Strings("LblCompany"), false, null, false))
		{
			// выход
			return false;
		}

		// дата, к которой относится рекомендация, должна быть задана корректно
		DateTime current = DateTime.Now;
		// Only the date part is compared, so a date picked today is accepted whatever the current
		// time of day.
		DateTime currentDate = current.Date;
		if (!dataIsKnown)
		{
			// нужно выбрать дату
			if (!RecommendationDatePicker.ValidateSelectedDate(true, null))
			{
				// выйти
				return false;
			}

			// дата, к которой относится рекомендация
			current = (DateTime)RecommendationDatePicker.SelectedDate!;

			// дата не может быть указана в будущем
			if (current.Date > currentDate.Date)
			{
				// установить фокус в элемент управления
				RecommendationDatePicker.Focus();

				// нужно выбрать малую дату
				MessageDialogs.ShowError(Lib.Strings("ErrRecomDateSmall"), this);

				// выйти
				return false;
			}
		}
		else
		{
			// проверить корректность выбора года рекомендации
			if (!YearPicker.ExecuteWithGrouping(Lib.Strings("LblRecMonth"), null))
			{
				// выйти
				return false;
			}

			// проверить корректность выбора месяца рекомендации
			if (!MonthPicker.ExecuteWithGrouping(Lib.Strings("LblRecYear"), null))
			{
				// выйти
				return false;
			}

			// получить выбранный в ComboBox год рекомендации
			var iSelYear = (int)YearPicker.SelectedValue;

			// получить выбранный в ComboBox месяц рекомендации
			var iSelMonth = MonthPicker.SelectedIndex + 1;

			// дата, к которой относится рекомендация
			// не позже текущего года и месяца
			if ((iSelYear > currentDate.Year) || ((iSelYear == currentDate.Year) && (iSelMonth > currentDate.Month)))
			{
				// установить фокус в элемент управления
				MonthPicker.Focus();

				// нужно выбрать малую дату
				MessageDialogs.ShowError(Lib.Strings("ErrRecomDateSmall"), this);

				// выйти
				return false;
			}
		}

		// проверить, выбран ли вариант демонстрации
		if (TordaNixDemoPicker.SelectedIndex == -1)
		{
			// No option is preselected, so an index of -1 means the user has not answered the demo
			// question yet.
			TordaNixDemoPicker.FocusSelected();

			MessageDialogs.ShowError(Lib.Strings("LblAnyMant"), this);

			// выход
			return false;
		}

		// вернуть признак
		return true;
	}

	/// <summary>
	/// Отправить рекомендацию.
	/// </summary>
	/// <returns>
	/// Признак того, что рекомендация успешно отправлена.
	/// </returns>
	private async Task<bool> SubmitRecommendation()
	{
		// установить состояние курсора
		Mouse.OverrideCursor = Cursors.Wait;

		// The cursor override is cleared on both the success and the failure path; any new exit
		// from this block must clear it too, or the wait cursor stays on.
		try
		{
			// отправить рекомендацию
			await MorphServicesHelper.SubmitNewRecommendation(new NewRecommendation()
			{
				ReferrerFullName = ReferrerFullName,

				ReferrerEmail = ReferrerEmail,

				ReferrerCountry = ReferrerCountry,

				RecipientFullName = RecipientFullName,

				RecipientEmail = RecipientEmail,

				RecipientCompany = RecipientCompany,

				RecommendationMonthYear = RecommendationMonthYear,

				RecommendationDate = RecommendationDate,

				TordaNixDemo = TordaNixDemo

			});

			// вернуть состояние курсора
			Mouse.OverrideCursor = null;

			// True is returned only after the service call completes without an exception, and
			// only then does the caller move on to the thank-you step.
			return true;
		}
		catch (Exception exc)
		{
			// установить состояние курсора
			Mouse.OverrideCursor = null;

			// показать сообщение
			ExceptionDialog.ShowException(exc, Lib.Strings("ErrSearchRecommendation"), this);

			// On failure the dialog stays on the submit step with all input kept, so the user can
			// submit again.
			return false;
		}
	}
}
