using System.Runtime.InteropServices;	// DLLImport 
using UnityEngine;
using System.IO;		// Path
using Torteza.ea;


namespace ChartboostSDK
{
	/// <summary>
	/// The numbers must match the codes the native SDK sends. Value 7 is not used.
	/// </summary>
	public enum CBImpressionError  {
	    Internal = 0,               /// An internal error occurred.
	    InternetUnavailable = 1,    /// Needed resources were unavailable without an Internet connection.
	    TooManyConnections = 2,     /// There are an unsustainable amount of impressions being shown simultaneously.  Wait for one to be dismissed.
	    WrongOrientation = 3,       /// The Chartboost SDK does not allow impressions in this orientation (default orientation: landscape).
	    FirstSessionInterstitialsDisabled = 4, /// An interstitial impression request was made during the first session before the time limit imposed at first launch.
	    NetworkFailure = 5,         /// A recurring or unrecoverable network error occurred.
	    NoAdFound = 6,              /// No ad was found for this impression.  There may be an error with your setup with this ad unit.
	    ImpressionAlreadyVisible = 8, /// An impression is already visible on the screen
	    NoHostActivity = 9,			/// There is no Unity Activity supplied
	    UserCancellation = 10		/// User cancellation of the ad
	};

}
