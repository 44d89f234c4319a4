/*
 * Declares a handler delegate receiving a sender and ProfileFieldViewEventArgs, whose arguments
 * carry a ProfileFieldView.
 */
namespace Morph.FSContracts.Profiling.Views
{
    using System;

    public delegate void ProfileFieldViewCountsUpdatedEventHandler(object sender, ProfileFieldViewEventArgs e);

    public partial class ProfileFieldViewEventArgs : EventArgs
    {
        /// <summary>
        /// Internal, so only code within this assembly can set or read the view.
        /// </summary>
        internal ProfileFieldView fieldView;
    }
}
