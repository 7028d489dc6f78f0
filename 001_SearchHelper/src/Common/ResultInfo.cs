using System.Windows.Media;
using System.Windows.Threading;

namespace Common
{
	/// <summary>
	/// The UI entry of one found item; it lives on the UI thread that created it.
	/// </summary>
	public class ResultInfo : DispatcherObject
	{
		private bool _memorizedDeleteState;
		private object _iconImage;

		public bool? Delete { get; set; }

		/// <summary>
		/// Kept in an object field: a field of a WPF type would keep this class from loading where WPF is missing (Mono).
		/// </summary>
		public ImageSource IconImage
		{
			get { return (ImageSource)_iconImage; }
			set { _iconImage = value; }
		}

		public string PathToFolder { get; set; }

		public long Size { get; set; }

		/// <summary>
		/// The size of the ticked part of this entry.
		/// </summary>
		public long SelectedSize
		{
			get { return Delete == false ? 0 : Size; }
		}

		/// <summary>
		/// Remembers the Delete state the user chose, while Delete is changed for him (a running browser's items).
		/// </summary>
		public void MemorizeDeleteState(bool state)
		{
			_memorizedDeleteState = state;
		}
	}

	public interface ICleanController
	{
		void ReportUncheckedItemsSize(long size);
	}
}
