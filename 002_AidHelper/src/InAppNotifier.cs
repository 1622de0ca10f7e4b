/*
 * Shows a toast from any thread by posting the work to a handler on the main looper. At most one
 * toast is tracked, in a shared static field, and each posted call cancels it before creating the
 * next. A string shows as text and an int as a string resource ID.
 */
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;

namespace Aid.Helper
{
    public static class InAppNotifier
    {
        private static readonly Handler _handler = new(Looper.MainLooper!);
        private static Toast? _currentToast = null;

        static void ShowToastCore(object? c, ToastLength d)
        {
            if (c is not { }) return;

            _handler.Post(() =>
            {
                _currentToast?.Cancel();

                // An empty string still cancels the current toast, then returns without creating
                // one. A null argument is dropped earlier and never reaches this code.
                if (c is string s && !string.IsNullOrEmpty(s))
                    _currentToast = Toast.MakeText(Android.App.Application.Context!, s, d);
                else if (c is int i)
                    _currentToast = Toast.MakeText(Android.App.Application.Context!, i, d);
                else return;

                _currentToast?.Show();
            });
        }

        public static void ShowToast(string? c, ToastLength d = ToastLength.Long) => ShowToastCore(c, d);
        public static void ShowToast(int? c, ToastLength d = ToastLength.Long) => ShowToastCore(c, d);
    }
}
