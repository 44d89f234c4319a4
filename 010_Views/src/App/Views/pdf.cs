using System;
using System.Collections;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace App.Views
{
    internal sealed class CrossTableEditorView : ReportObjectFactory, System.Windows.Markup.IComponentConnector
    {
        Morph.CSContracts.PdfReporting.ReportCrossTable reportCrossTable;
        internal dje_z8N9ESCTRLUN7S9JEA375WULYCEQMXHGTBZ_ejd crossTableSelector;
        internal DragCheckBox showTitleCheckBox;
        internal DragCheckBox showAnnotationCheckBox;
        bool _contentLoaded;

        public CrossTableEditorView(Morph.CSContracts.PdfReporting.ReportCrossTable e)
        {
            InitializeComponent();
            reportCrossTable = e;
        }

        public override string GetReportName()
        {
            return StringResources.bcp(1620319018);
        }

        public override string MiniHelp
        {
            get { return StringResources.bcp(1620409316); }
        }

        public override Morph.CSContracts.PdfReporting.ReportObject GetReportObject()
        {
            return reportCrossTable;
        }

        public override void LoadData()
        {
            if (reportCrossTable.IsModelObjectMissing)
            {
                crossTableSelector.hwa(fii().CrossTables, reportCrossTable.ModelObjectName, null, true, null);
            }
            else
            {
                crossTableSelector.hwa(fii().CrossTables, reportCrossTable.CrossTable, null, null);
            }

            SetShowTitle(reportCrossTable.ShowTitle);
            SetShowAnnotation(reportCrossTable.ShowAnnotation);
        }

        void dje_zUXLFPPPY8UNA9KDUAZD4F_ejd(object e, System.Windows.Controls.SelectionChangedEventArgs s)
        {
            if (!fia && GetSelectedCrossTable() != reportCrossTable.CrossTable)
            {
                fil(StringResources.bcp(1620408916), reportCrossTable.ModelObject, GetSelectedCrossTable());
            }
        }

        void dje_z85MC9TN2W8QK62V2HTV6F_ejd(object e, System.Windows.RoutedEventArgs s)
        {
            if (!fia && GetShowTitle() != reportCrossTable.ShowTitle)
            {
                fil(StringResources.bcp(1620408954), reportCrossTable.ShowTitle, GetShowTitle());
            }
        }

        void dje_zMBDEYK4G4PRW5NQNWD8JR_ejd(object e, System.Windows.RoutedEventArgs s)
        {
            if (!fia && GetShowAnnotation() != reportCrossTable.ShowAnnotation)
            {
                fil(StringResources.bcp(1620408938), reportCrossTable.ShowAnnotation, GetShowAnnotation());
            }
        }

        Morph.CSContracts.CrossTable GetSelectedCrossTable()
        {
            return crossTableSelector.qdn();
        }

        public bool GetShowTitle()
        {
            return showTitleCheckBox.IsChecked.Value;
        }

        public void SetShowTitle(bool e)
        {
            showTitleCheckBox.IsChecked = e;
        }

        public bool GetShowAnnotation()
        {
            return showAnnotationCheckBox.IsChecked.Value;
        }

        public void SetShowAnnotation(bool e)
        {
            showAnnotationCheckBox.IsChecked = e;
        }

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringResources.bcp(1620409175), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        internal System.Delegate CreateDelegate(System.Type e, string s)
        {
            return System.Delegate.CreateDelegate(e, this, s);
        }

        void System.Windows.Markup.IComponentConnector.Connect(int e, object s)
        {
            switch (e)
            {
                case 1:
                    crossTableSelector = (dje_z8N9ESCTRLUN7S9JEA375WULYCEQMXHGTBZ_ejd)s;
                    break;
                case 2:
                    showTitleCheckBox = (DragCheckBox)s;
                    break;
                case 3:
                    showAnnotationCheckBox = (DragCheckBox)s;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }

    internal sealed class ServerTaskParametersView :
             System.Windows.Controls.UserControl, System.IDisposable, System.Windows.Markup.IComponentConnector
    {
        dje_z8CFQF9XKDTZ2L9DA6TR79RAXT2UA_ejd owner;
        Morph.CSContracts.Actions.MorphServerCommandAction action;
        ServerSession serverSession;
        Morph.Server.Sdk.Model.SpaceTask loadedTask;
        bool isInitial;
        CancellationTokenSource cancellationTokenSource;
        internal BorderedImageView headerImage;
        internal HeaderedItemsControl parameterList;
        internal dje_zFCMAUD2ETDL3CWUXG7TRU23THQQA_ejd addButton;
        bool _contentLoaded;

        public ServerTaskParametersView()
        {
            InitializeComponent();
            parameterList.ItemContainerGenerator.StatusChanged +=
                 new System.EventHandler((object e, System.EventArgs s) =>
                  {
                      if (parameterList.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                      {
                          foreach (Morph.CSContracts.Commands.MorphServerTaskParameter taskParameter in (IEnumerable)parameterList.Items)
                          {
                              ColumnNameSelector view = Morph.CSContracts.Util.WpfUtil.FindItemControl<ColumnNameSelector>(parameterList, taskParameter, StringResources.bcp(1620377340), true);
                              if (loadedTask == null)
                              {
                                  if (isInitial)
                                  {
                                      view.wqu(null, taskParameter.Name, false);
                                  }
                                  else
                                  {
                                      view.wqu(new[] { taskParameter.Name }, taskParameter.Name, false);
                                  }
                              }
                              else
                              {
                                  view.wqu(loadedTask.TaskParameters.Select(a => a.Name), taskParameter.Name, false);
                              }

                              dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd editor = Morph.CSContracts.Util.WpfUtil.FindItemControl<dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd>(parameterList, taskParameter, StringResources.bcp(1620350903), true);
                              editor.HideChoiceMode();
                              editor.RefreshChoicesFromMetaData(Action?.FirstInput);
                          }
                      }
                  });
            ((System.Collections.Specialized.INotifyCollectionChanged)parameterList.Items).CollectionChanged +=
                 new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnItemsCollectionChanged);
        }

        public dje_z8CFQF9XKDTZ2L9DA6TR79RAXT2UA_ejd GetOwner()
        {
            return owner;
        }

        public void SetOwner(dje_z8CFQF9XKDTZ2L9DA6TR79RAXT2UA_ejd e)
        {
            owner = e;
        }

        public Morph.CSContracts.Actions.MorphServerCommandAction Action
        {
            get { return action; }
            set { action = value; }
        }

        void dje_zH448GXPAGCCJKFA_ejd(object e, System.Windows.Controls.SelectionChangedEventArgs s)
        {
            ColumnNameSelector comboBox = (ColumnNameSelector)e;
            Morph.CSContracts.Commands.MorphServerTaskParameter commandTaskParameter = (Morph.CSContracts.Commands.MorphServerTaskParameter)comboBox.Tag;
            dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd editor = Morph.CSContracts.Util.WpfUtil.FindItemControl<dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd>(parameterList, commandTaskParameter, StringResources.bcp(1620350903), true);
            if (editor != null)
            {
                editor.ParameterName = comboBox.SelectedValue;
            }

            UpdateParameterNote(comboBox);
            OnParametersChanged(System.EventArgs.Empty);
        }

        void dje_zHVGCA6KFBSN59XRRWDMXA_ejd(object e, System.EventArgs s)
        {
            OnParametersChanged(System.EventArgs.Empty);
        }

        void OnItemsCollectionChanged(object e, System.Collections.Specialized.NotifyCollectionChangedEventArgs s)
        {
            if (s.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add || s.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                UpdateAddButton();
                OnParametersChanged(System.EventArgs.Empty);
            }
        }

        void UpdateAddButton()
        {
            addButton.IsEnabled = loadedTask != null && parameterList.Items.Count < loadedTask.TaskParameters.Count;
        }

        void dje_zS5SETGJPPBVCJZA_ejd(object e, System.Windows.RoutedEventArgs s)
        {
            ((System.Collections.ObjectModel.Collection<Morph.CSContracts.Commands.MorphServerTaskParameter>)GetParameters()).Add(
                 new Morph.CSContracts.Commands.MorphServerTaskParameter());
            GetOwner()?.pxt();
        }

        void dje_zSKHYZMAUYNXGLZ2_ejd(object e, System.Windows.RoutedEventArgs s)
        {
            Morph.Controls.ImageButton button = (Morph.Controls.ImageButton)e;
            ((System.Collections.ObjectModel.Collection<Morph.CSContracts.Commands.MorphServerTaskParameter>)GetParameters()).Remove(
                 (Morph.CSContracts.Commands.MorphServerTaskParameter)button.Tag);
            GetOwner()?.pxt();
        }

        /// <summary>       
        /// サーバーセッションを設定し、実行中のタスク取得を取り消します。
        /// </summary>
        /// <param name="session">サーバーセッション。</param>
        public void SetServerSession(ServerSession session)
        {
            serverSession = session;
            cancellationTokenSource?.Cancel();
        }

        /// <summary>       
        /// コマンドタスクに対応するタスクをサーバーから非同期に取得します。
        /// </summary>
        /// <param name="commandTask">コマンドタスク。</param>
        public async System.Threading.Tasks.Task LoadTaskAsync(Morph.CSContracts.Commands.MorphServerTask commandTask)
        {
            if (serverSession == null || serverSession.dxl() == false || Morph.CSContracts.Commands.MorphServerTask.IsNullOrEmpty(commandTask))
            {
                loadedTask = null;
                return;
            }

            try
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                cancellationTokenSource?.Cancel();
                cancellationTokenSource = new CancellationTokenSource();
                loadedTask = await ((Morph.Server.Sdk.Client.MorphServerApiClient)serverSession.dxc()).GetTaskAsync(serverSession.dxe(), commandTask.Id, cancellationTokenSource.Token);
                System.Windows.Input.Mouse.OverrideCursor = null;
                OnTaskLoaded(System.EventArgs.Empty);
            }
            catch (System.OperationCanceledException)
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (Morph.Server.Sdk.Exceptions.MorphApiNotFoundException)
            {
                loadedTask = null;
                System.Windows.Input.Mouse.OverrideCursor = null;
            }
            catch (System.Exception e)
            {
                loadedTask = null;
                System.Windows.Input.Mouse.OverrideCursor = null;
                OnErrorOccurred(StringResources.bcp(1620334911) + e.Message);
            }
        }

        /// <summary>       
        /// 取得したタスクのパラメータでパラメータ一覧を初期化します。
        /// </summary>
        public void ResetParameters()
        {
            Morph.CSContracts.Commands.MorphServerTaskParameterCollection taskParameters = new Morph.CSContracts.Commands.MorphServerTaskParameterCollection();
            if (loadedTask != null)
            {
                foreach (Morph.Server.Sdk.Model.TaskParameterBase taskParameter in loadedTask.TaskParameters)
                {
                    taskParameters.Add(new Morph.CSContracts.Commands.MorphServerTaskParameter(taskParameter.Name, taskParameter.Value));
                }
            }

            SetParameters(taskParameters, true);
        }

        void UpdateParameterNote(ColumnNameSelector comboBox)
        {
            Morph.CSContracts.Commands.MorphServerTaskParameter taskParameter = (Morph.CSContracts.Commands.MorphServerTaskParameter)comboBox.Tag;
            ConnectorNotePanel description = Morph.CSContracts.Util.WpfUtil.FindItemControl<ConnectorNotePanel>(
                parameterList, taskParameter, StringResources.bcp(1620350730), true);
            description.Note = string.Empty;
            if (loadedTask != null)
            {
                Morph.Server.Sdk.Model.TaskParameterBase parameter = loadedTask.TaskParameters.SingleOrDefault(e => e.Name == taskParameter.Name);
                if (parameter != null)
                {
                    description.Note = parameter.Note;
                }
            }

            Morph.CSContracts.Util.WpfUtil.SetVisibility(!string.IsNullOrEmpty(description.Note), description);
            GetOwner()?.pxt();
        }

        /// <summary>       
        /// パラメータ設定を検証します。
        /// </summary>
        /// <returns>検証に成功した場合は true。</returns>
        public bool Validate()
        {
            foreach (Morph.CSContracts.Commands.MorphServerTaskParameter commandTaskParameter in GetParameters())
            {
                if (string.IsNullOrWhiteSpace(commandTaskParameter.Name))
                {
                    ControlFinder.jls(parameterList, commandTaskParameter, StringResources.bcp(1620377340));
                    MessageDialogs.fae(StringResources.bcp(1620316721), this);
                    return false;
                }
            }

            if (!Confirmations.fhu(GetParameters().Names, e =>
            {
                Morph.CSContracts.Commands.MorphServerTaskParameter p = GetParameters().First(s => s.Name == e);
                return Morph.CSContracts.Util.WpfUtil.FindItemControl<ColumnNameSelector>(parameterList, p, StringResources.bcp(1620377340), false);
            }, StringResources.bcp(1620335355), StringResources.bcp(1620349347), null))
            {
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            cancellationTokenSource?.Cancel();
        }

        public Morph.CSContracts.Commands.MorphServerTaskParameterCollection GetParameters()
        {
            return (Morph.CSContracts.Commands.MorphServerTaskParameterCollection)parameterList.ItemsSource;
        }

        public void SetParameters(Morph.CSContracts.Commands.MorphServerTaskParameterCollection parameters, bool initial)
        {
            isInitial = initial;
            parameterList.ItemsSource = null;
            parameterList.ItemsSource = parameters;
            UpdateAddButton();
            GetOwner()?.pxt();
        }

        private event System.EventHandler parametersChanged;

        public void AddParametersChangedHandler(System.EventHandler handler)
        {
            parametersChanged += handler;
        }

        public void RemoveParametersChangedHandler(System.EventHandler handler)
        {
            parametersChanged -= handler;
        }

        /// <summary>
        /// タスクの取得時に発生するイベントです。                      
        /// </summary>
        public event System.EventHandler TaskLoaded;

        /// <summary>
        /// エラーの発生を通知します。                      
        /// </summary>
        public event Morph.CSContracts.StringEventHandler ErrorOccurred;

        /// <summary>
        /// パラメータの変更を通知するイベントを発生させます。
        /// </summary>
        /// <param name="eventArgs">イベントオブジェクト</param>
        protected void OnParametersChanged(EventArgs eventArgs)
        {
            parametersChanged?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// TaskLoaded イベントを発生させます。
        /// </summary>
        /// <param name="eventArgs">イベントオブジェクト</param>
        protected void OnTaskLoaded(EventArgs eventArgs)
        {
            TaskLoaded?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// ErrorOccurred イベントを発生させます。
        /// </summary>
        /// <param name="eventArgs">イベントオブジェクト</param>
        protected void OnErrorOccurred(Morph.CSContracts.StringEventArgs eventArgs)
        {
            ErrorOccurred?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// ErrorOccurred イベントを発生させます。
        /// </summary>
        /// <param name="message">通知するメッセージ</param>
        protected void OnErrorOccurred(string message)
        {
            OnErrorOccurred(new Morph.CSContracts.StringEventArgs(message));
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringResources.bcp(1620335341), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateDelegate(System.Type e, string s)
        {
            return System.Delegate.CreateDelegate(e, this, s);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int e, object s)
        {
            switch (e)
            {
                case 1:
                    headerImage = (BorderedImageView)s;
                    break;
                case 2:
                    parameterList = (System.Windows.Controls.HeaderedItemsControl)s;
                    break;
                case 3:
                    addButton = (dje_zFCMAUD2ETDL3CWUXG7TRU23THQQA_ejd)s;
                    break;
                default:
                    _contentLoaded = true;
                    break;
            }
        }
    }
}
