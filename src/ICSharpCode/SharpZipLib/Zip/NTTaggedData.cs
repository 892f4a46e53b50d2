using System;
using System.IO;

namespace ICSharpCode.SharpZipLib.Zip
{
	/// <summary>
	/// Class handling NT date time values.
	/// </summary>
	public class NTTaggedData : ITaggedData
	{
		/// <summary>
		/// Get the ID for this tagged data value.
		/// </summary>
		public short TagID
		{
			get { return 10; }
		}

		/// <summary>
		/// Set the data from the raw values provided.
		/// </summary>
		/// <param name="data">The raw data to extract values from.</param>
		/// <param name="index">The index to start extracting values from.</param>
		/// <param name="count">The number of bytes available.</param>
		public void SetData(byte[] data, int index, int count)
		{
			using (MemoryStream ms = new MemoryStream(data, index, count, false)) {
				using (ZipHelperStream helperStream = new ZipHelperStream(ms)) {
					helperStream.ReadLEInt(); // Reserved

					while ( helperStream.Position < helperStream.Length ) {
						int ntTag = helperStream.ReadLEShort();
						int ntLength = helperStream.ReadLEShort();
						
						if ( ntTag == 0x0001 ) {
							if ( ntLength < 24 ) {
								break;
							}
							long lastModificationTicks = helperStream.ReadLELong();
							_lastModificationTime = DateTime.FromFileTime(lastModificationTicks);

							long lastAccessTicks = helperStream.ReadLELong();
							_lastAccessTime = DateTime.FromFileTime(lastAccessTicks);

							long createTimeTicks = helperStream.ReadLELong();
							_createTime = DateTime.FromFileTime(createTimeTicks);
							break;
						}
						else {
							helperStream.Seek(ntLength, SeekOrigin.Current);
						}
					}
				}
			}
		}

		/// <summary>
		/// Get the binary data representing this instance.
		/// </summary>
		/// <returns>The raw binary data representing this instance.</returns>
		public byte[] GetData()
		{
			using ( MemoryStream ms = new MemoryStream() ) {
				using ( ZipHelperStream helperStream = new ZipHelperStream(ms) ) {
					helperStream.IsStreamOwner = false;
					helperStream.WriteLEInt(0);
					helperStream.WriteLEShort(1);
					helperStream.WriteLEShort(24);
					helperStream.WriteLELong(_lastModificationTime.ToFileTime());
					helperStream.WriteLELong(_lastAccessTime.ToFileTime());
					helperStream.WriteLELong(_createTime.ToFileTime());
					return ms.ToArray();
				}
			}
		}
		
		/// <summary>
		/// Test a <see cref="DateTime">valuie</see> to see if is valid and can be represented here.
		/// </summary>
		/// <param name="value">The <see cref="DateTime">value</see> to test.</param>
		/// <returns>Returns true if the value is valid and can be represented; false if not.</returns>
		/// <remarks>
		/// NTFS filetimes are 64-bit unsigned integers, stored in Intel
		/// (least significant byte first) byte order. They determine the
		/// number of 1.0E-07 seconds (1/10th microseconds!) past WinNT "epoch",
		/// which is "01-Jan-1601 00:00:00 UTC". 28 May 60056 is the upper limit
		///</remarks>
		public static bool IsValidValue(DateTime value)
		{
			bool result = true;
			try {
				value.ToFileTimeUtc();
			}
			catch {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Get/set the <see cref="DateTime">last modification time</see>.
		/// </summary>
		/// <remarks>Value should be representable as per <see cref="IsValidValue(System.DateTime)"/></remarks>
		public DateTime LastModificationTime 
		{
			get { return _lastModificationTime; }
			set { 
				if ( !IsValidValue(value) ) {
					throw new ArgumentOutOfRangeException("value");
				}
				_lastModificationTime = value; 
			}
		}

		/// <summary>
		/// Get /set the <see cref="DateTime">create time</see>.
		/// </summary>
		/// <remarks>Value should be representable as per <see cref="IsValidValue(System.DateTime)"/></remarks>
		public DateTime CreateTime
		{
			get { return _createTime; }
			set {
				if ( !IsValidValue(value) ) {
					throw new ArgumentOutOfRangeException("value");
				}
				_createTime = value;
			}
		}

		/// <summary>
		/// Get/set the <see cref="DateTime">last access time</see>.
		/// </summary>
		/// <remarks>Value should be representable as per <see cref="IsValidValue(System.DateTime)"/></remarks>
		public DateTime LastAccessTime
		{
			get { return _lastAccessTime; }
			set { 
				if ( !IsValidValue(value) ) {
					throw new ArgumentOutOfRangeException("value");
				}
                _lastAccessTime = value;
			}
		}

		DateTime _lastAccessTime = DateTime.FromFileTime(0);
        DateTime _lastModificationTime = DateTime.FromFileTime(0);
		DateTime _createTime = DateTime.FromFileTime(0);
	}
}
