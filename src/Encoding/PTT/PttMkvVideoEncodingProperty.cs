namespace Ellemex.Recode.Encoding.PTT
{
	/// <summary>
	/// MKV properties for video Tracks
	/// </summary>
	internal class PttMkvVideoEncodingProperty : PttMp4VideoEncodingProperty
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PttMkvVideoEncodingProperty"/> class.
		/// </summary>
		/// <param name="propertyWrapper">The property wrapper.</param>
		/// <param name="encoder">The encoder.</param>
		public PttMkvVideoEncodingProperty(PttProfilePropertyWrapper propertyWrapper, PttEncoder encoder)
			: base(propertyWrapper, encoder)
		{
		}
	}
}
