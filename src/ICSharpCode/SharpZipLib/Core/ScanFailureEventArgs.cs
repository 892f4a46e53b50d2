using System;

namespace ICSharpCode.SharpZipLib.Core
{
	/// <summary>
	/// Event arguments for scanning.
	/// </summary>
	public class ScanFailureEventArgs : EventArgs
	{
		#region Constructors
		
		/// <summary>
		/// Initialise a new instance of <see cref="ScanFailureEventArgs"/>
		/// </summary>
		/// <param name="name">The name to apply.</param>
		/// <param name="e">The exception to use.</param>
		public ScanFailureEventArgs(string name, Exception e)
		{
			// name and e are kept as given, and either may be null.
			name_ = name;
			exception_ = e;
			// Defaults to true, so scanning carries on past this failure unless a handler sets
			// ContinueRunning to false.
			continueRunning_ = true;
		}		
		#endregion

		#region Properties

		/// <summary>
		/// The applicable name.
		/// </summary>
		public string Name
		{
			get { return name_; }
		}

		/// <summary>
		/// The applicable exception.
		/// </summary>
		public Exception Exception
		{
			get { return exception_; }
		}
		
		/// <summary>
		/// Get / set a value indicating wether scanning should continue.
		/// </summary>
		public bool ContinueRunning
		{
			get { return continueRunning_; }
			set { continueRunning_ = value; }
		}
		#endregion

		#region Instance Fields

		string name_;
		Exception exception_;
		bool continueRunning_;

		#endregion
	}

}
