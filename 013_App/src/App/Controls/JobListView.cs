using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Localization;

namespace App.Controls
{
    /// <summary>
    /// The job list of the main window (MainWindow.xaml): the jobs of the tasks repository in a grid view, several
    /// selectable. A job row runs its job from its run button (RunRequested), shows its run tab from its status link
    /// while it has one (ShowRunRequested), and is edited on a double click (EditRequested); a file dropped on the
    /// list is handed on by path (FileDropped). ItemsRefreshed tells that the rows were made anew.
    /// </summary>
    internal sealed class JobListView : ListView
    {
        private readonly HashSet<ScheduledJob> jobsWithRunTab = new HashSet<ScheduledJob>();
        private event EventHandler itemsRefreshed;

        public event ObjectEventHandler RunRequested;
        public event ObjectEventHandler ShowRunRequested;
        public event ObjectEventHandler EditRequested;
        public event StringEventHandler FileDropped;

        public JobListView()
        {
            SelectionMode = SelectionMode.Extended;
            AllowDrop = true;
            var view = new GridView();
            view.Columns.Add(CreateButtonColumn());
            view.Columns.Add(CreateTextColumn(nameof(ScheduledJob.DisplayName)));
            view.Columns.Add(CreateStatusColumn());
            view.Columns.Add(CreateTextColumn(nameof(ScheduledJob.Description)));
            view.Columns.Add(CreateTextColumn(nameof(ScheduledJob.Note)));
            View = view;
            ItemContainerGenerator.StatusChanged += (sender, e) =>
            {
                if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                    itemsRefreshed?.Invoke(this, EventArgs.Empty);
            };
        }

        public IEnumerable<ScheduledJob> GetJobs() => Items.Cast<ScheduledJob>().ToList();

        public void AddItemsRefreshedHandler(EventHandler handler) => itemsRefreshed += handler;

        public void RemoveItemsRefreshedHandler(EventHandler handler) => itemsRefreshed -= handler;

        /// <summary>
        /// Marks whether the job has a run tab open: only then does its status link show the tab.
        /// </summary>
        public void SetHasRunTab(ScheduledJob job, bool hasRunTab)
        {
            if (hasRunTab)
                jobsWithRunTab.Add(job);
            else
                jobsWithRunTab.Remove(job);
        }

        /// <summary>
        /// Makes the row of the job anew, after the job was edited.
        /// </summary>
        public void RefreshItem(ScheduledJob job)
        {
            int index = Items.IndexOf(job);
            if (index < 0)
                return;
            bool selected = SelectedItems.Contains(job);
            Items.RemoveAt(index);
            Items.Insert(index, job);
            if (selected)
                SelectedItems.Add(job);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (ItemsControl.ContainerFromElement(this, (DependencyObject)e.OriginalSource) is ListViewItem item)
                EditRequested?.Invoke(this, new ObjectEventArgs(item.Content));
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files)
            {
                foreach (string file in files)
                    FileDropped?.Invoke(this, new StringEventArgs(file));
            }
        }

        private GridViewColumn CreateTextColumn(string propertyName)
        {
            return new GridViewColumn { Header = Localizer.Localize(propertyName), DisplayMemberBinding = new Binding(propertyName) };
        }

        private GridViewColumn CreateButtonColumn()
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, Localizer.Localize("Run"));
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
                RunRequested?.Invoke(this, new ObjectEventArgs(((FrameworkElement)sender).DataContext))));
            return new GridViewColumn { CellTemplate = new DataTemplate { VisualTree = button } };
        }

        private GridViewColumn CreateStatusColumn()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding(nameof(ScheduledJob.StatusText)));
            text.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) =>
            {
                object job = ((FrameworkElement)sender).DataContext;
                if (job is ScheduledJob scheduledJob && jobsWithRunTab.Contains(scheduledJob))
                    ShowRunRequested?.Invoke(this, new ObjectEventArgs(job));
            }));
            return new GridViewColumn { Header = Localizer.Localize(nameof(ScheduledJob.StatusText)), CellTemplate = new DataTemplate { VisualTree = text } };
        }
    }
}
