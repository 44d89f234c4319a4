namespace Morph.FSContracts.Profiling.Views
{
    public partial class ProfileFieldViewEventArgs
    {
        public ProfileFieldViewEventArgs(ProfileFieldView fieldView)
        {
            this.fieldView = fieldView;
        }

        /// <summary>The field view whose counts were updated.</summary>
        public ProfileFieldView ProfileFieldView => fieldView;
    }
}
