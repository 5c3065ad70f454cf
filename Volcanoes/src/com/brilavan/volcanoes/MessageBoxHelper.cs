/*
 * Shows a titled Android alert dialog with OK, OK and Cancel, or Yes and No buttons, and reports
 * the choice to a callback. The positive button passes true and the negative button passes false.
 * Two shorter overloads show an OK-only dialog with a callback that does nothing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Util;

namespace com.brilavan.volcanoes
{
	public static class MessageBoxHelper
	{
		public static void Show(Context context, Action<bool> callback, string messageBoxText, string caption, MessageBoxButton buttonType)
		{
			var alertDialog = new AlertDialog.Builder(context);
			alertDialog.SetTitle(caption);
			alertDialog.SetMessage(messageBoxText);
			// A button type outside these three cases adds no button.
			switch (buttonType)
			{
				case MessageBoxButton.OK:
					alertDialog.SetPositiveButton(Resource.String.ok, (sender, e) => callback(true));
					break;
				case MessageBoxButton.OKCancel:
					alertDialog.SetPositiveButton(Resource.String.ok, (sender, e) => callback(true));
					alertDialog.SetNegativeButton(Resource.String.cancel, (sender, e) => callback(false));
					break;
				case MessageBoxButton.YesNo:
					alertDialog.SetPositiveButton(Resource.String.yes, (sender, e) => callback(true));
					alertDialog.SetNegativeButton(Resource.String.no, (sender, e) => callback(false));
					break;
			}
			alertDialog.Show();
		}

		public static void Show(Context context, string messageBoxText)
		{
			// The caption is left empty in this overload.
			Show(context, b => { }, messageBoxText, "", MessageBoxButton.OK);
		}

		public static void Show(Context context, string messageBoxText, string caption)
		{
			Show(context, b => { }, messageBoxText, caption, MessageBoxButton.OK);
		}
	}
}
