/*
 * Button sets, results and button labels for message boxes; InAppBillingHelper passes YesNo to
 * MessageBoxHelper.Show.
 */
using Android.Content;
using Android.Content.Res;
using AlertDialog = Android.App.AlertDialog;

namespace com.brilavan.volcanoes
{
	public enum MessageBoxButton {
        OK, OKCancel, YesNo, YesNoCancel
    }
	public enum MessageBoxResult {
            None, OK, Cancel, Yes, No
    }
	public enum MessageBoxButtonText { Ok, Cancel, Yes, No };
}
