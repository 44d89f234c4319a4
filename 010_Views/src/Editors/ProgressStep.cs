/*
 * Holds one step of a progress display: its title, a DialogStatus and whether it can be cancelled.
 */
namespace Editors
{
    internal sealed class ProgressStep
    {
        private bool isCancelable;

        public ProgressStep(
          string d,
          bool e = false,
          bool s = false)
        {
            this.Title = d;
            // A step starts Active when e is true and NotCompleted otherwise; the constructor
            // never sets Completed.
            this.Status = e ? ProgressStep.DialogStatus.Active : ProgressStep.DialogStatus.NotCompleted;
            this.SetCancelable(s);
        }

        public string Title { get; set; }

        public ProgressStep.DialogStatus Status 
        { 
            get; set; 
        }

        public bool IsCancelable() => this.isCancelable;

        public void SetCancelable(bool d) => this.isCancelable = d;

        public enum DialogStatus
        {
            NotCompleted,
            Active,
            Completed,
        }
    }
}
