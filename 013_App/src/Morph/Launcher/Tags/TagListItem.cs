/*
 * Wraps one tag string with an active flag that bindings can observe; only a real change of
 * IsActive raises PropertyChanged, and assigning the same value raises nothing.
 */
using System.ComponentModel;

namespace Morph.Launcher.Tags
{
	internal class TagListItem : INotifyPropertyChanged
	{
		public string Tag { get; set; } = string.Empty;

		public TagListItem( string tag )
		{
			this.Tag = tag;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private bool _isActive;

		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if( _isActive == value )
					return;

				_isActive = value;
				OnPropertyChanged( new PropertyChangedEventArgs( nameof( IsActive ) ) );
			}
		}

		protected virtual void OnPropertyChanged( PropertyChangedEventArgs e )
		{
			PropertyChanged?.Invoke( this, e );
		}
	}
}
